using System;

namespace Intel.DAL.Common.IState
{
    /// <summary>
    /// The comparison operators of the state navigation language: the parser names (binop_eq2, ...) and their descriptive aliases (Equals, ...).
    /// </summary>
    public enum ESnlBinaryOperator
    {
        binop_eq2,
        binop_neq,
        binop_gt,
        binop_lt,
        binop_gte,
        binop_lte,
        /// <summary>
        /// Aliases share the parser names' values, so both spellings compare equal and cannot be
        /// separate switch cases.
        /// </summary>
        Equals = binop_eq2,
        NotEquals = binop_neq,
        GreaterThan = binop_gt,
        LessThan = binop_lt,
        GreaterThanOrEqual = binop_gte,
        LessThanOrEqual = binop_lte
    }

    [Flags]
    public enum EShowFormat
    {
        /// <summary>
        /// Zero, so it simply means no other flag is set.
        /// </summary>
        AsString = 0,
        Instance = 1,
        ClassName = 2,
        ShortDescription = 4,
        INDICES = 8,
        MAP = 16
    }

    public enum EPerm
    {
    }

    public enum EAccessEvents
    {
    }

    public enum ECustomAccessEvents
    {
    }

    public enum ETreeCopyDepRes
    {
    }
}
