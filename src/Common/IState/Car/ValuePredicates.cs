/*
 * A predicate that compares a fixed bit field, given by offset and size, inside BitData against a
 * stored comparison value of the same size. Each Compare method reads the sign of a single
 * BitData.Compare call, and Compare(…, operator) dispatches to the matching one.
 */
using System;
using Intel.DAL.Common.BinaryUtilities;

namespace Intel.DAL.Common.IState.Car
{
    public class ValuePredicateComparisonOffsetSize
    {
        int offset;
        int size;
        BitData comparisonValue;
        IndexListOffsetSize indices;

        public ValuePredicateComparisonOffsetSize(int offset, int size, BitData comparisonValue)
        {
            this.offset = offset;
            this.size = size;
            this.comparisonValue = comparisonValue;
        }
        public IndexList RawIndices
        {
            get
            {
                // The index list is built lazily on first access and cached for later calls.
                if (indices == null)
                {
                    indices = new IndexListOffsetSize(offset, size);
                }
                return indices;
            }
        }
        public BitData ComparisonValue
        {
            get { return comparisonValue; }
        }
        public bool CompareEqual(BitData data, int dataOffset)
        {
            // The field is read starting at dataOffset + offset, so the same predicate works on
            // records at any position. For example, offset 4 with dataOffset 32 compares bits 36
            // onward. The comparison value is read from its own bit 0 over the same size.
            return (0 == data.Compare(dataOffset + offset, size, comparisonValue, 0, size));
        }
        public bool CompareNotEqual(BitData data, int dataOffset)
        {
            return (0 != data.Compare(dataOffset + offset, size, comparisonValue, 0, size));
        }
        public bool CompareGreaterThan(BitData data, int dataOffset)
        {
            // A positive Compare result means the data field is greater than the comparison value.
            return (0 < data.Compare(dataOffset + offset, size, comparisonValue, 0, size));
        }
        public bool CompareGreaterEqual(BitData data, int dataOffset)
        {
            return (0 <= data.Compare(dataOffset + offset, size, comparisonValue, 0, size));
        }
        public bool CompareLessThan(BitData data, int dataOffset)
        {
            return (0 > data.Compare(dataOffset + offset, size, comparisonValue, 0, size));
        }
        public bool CompareLessEqual(BitData data, int dataOffset)
        {
            return (0 >= data.Compare(dataOffset + offset, size, comparisonValue, 0, size));
        }

        /// <summary>
        /// Only the six relational operators are handled.
        /// </summary>
        public bool Compare(BitData data, int dataOffset, ESnlBinaryOperator compareOperator)
        {
            switch (compareOperator)
            {
                case ESnlBinaryOperator.binop_eq2:
                    return CompareEqual(data, dataOffset);
                case ESnlBinaryOperator.binop_neq:
                    return CompareNotEqual(data, dataOffset);
                case ESnlBinaryOperator.binop_gt:
                    return CompareGreaterThan(data, dataOffset);
                case ESnlBinaryOperator.binop_lt:
                    return CompareLessThan(data, dataOffset);
                case ESnlBinaryOperator.binop_gte:
                    return CompareGreaterEqual(data, dataOffset);
                case ESnlBinaryOperator.binop_lte:
                    return CompareLessEqual(data, dataOffset);
                default:
                    // Any other operator throws ArgumentOutOfRangeException.
                    throw new ArgumentOutOfRangeException(compareOperator.ToString() + " not support as a compareOperator");
            }
        }

    }
}
