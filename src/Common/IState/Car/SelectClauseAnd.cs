/*
 * Holds, with no behavior of its own, the parts of a two-sided test. The custom-id side and the
 * value side each have BitData fields and an EOperator, and the value side adds a distribution and
 * an offset.
 */
using System;
using Intel.DAL.Common.IState.Snl;
using Intel.DAL.Common.BinaryUtilities;

namespace Intel.DAL.Common.IState.Car
{
    public class SelectClauseAnd
    {
        /// <summary>
        /// Each member is a separate bit from 1 to 256, so several parts can be marked in one
        /// combined value with |.
        /// </summary>
        [Flags]
        public enum Flags
        {
            CustomIdMatch       = 1 << 0,
            CustomIdOperator    = 1 << 1,
            CustomIdOperand     = 1 << 2,
            CustomIdNot         = 1 << 3,
            ValueMatch          = 1 << 4, 
            ValueDistribution   = 1 << 5,
            ValueOperand        = 1 << 6,
            ValueOperator       = 1 << 7,
            ValueNot            = 1 << 8
        }

        public enum EOperator
        {
            Equals,
            GreaterThan,
            GreaterThanOrEquals,
            AndMaskEquals,
            OrMaskEquals,
            XorMaskEquals
        }

        public BitData CustomIdMatch;
        public EOperator CustomIdOperator;
        public BitData CustomIdOperand;
        public BitData ValueMatch;
        public IndexList ValueDistribution;
        public BitData ValueOperand;
        public EOperator ValueOperator;
        public int ValueOffset;
    }
}
