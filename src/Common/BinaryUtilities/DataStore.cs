using System;

namespace Intel.DAL.Common.BinaryUtilities
{
    /// <summary>A store of bits addressed by position; BitData is the implementation.</summary>
    [Serializable]
    public abstract class DataStore
    {
        public abstract int BitSize { get; }

        /// <summary>The bits offset..offset+length-1.</summary>
        public abstract DataStore Read(long offset, long length);

        /// <summary>The bits at the list's indices, in position order.</summary>
        public abstract DataStore Read(IndexList indices);

        /// <summary>Same as Read(indices).</summary>
        public virtual DataStore Copy(IndexList indices)
        {
            return Read(indices);
        }

        /// <summary>Puts data's bits 0..length-1 at offset (bits beyond data's size are 0).</summary>
        public abstract void Write(DataStore data, long offset, int length);

        /// <summary>Puts data's bit i at the list's position-i index.</summary>
        public abstract void Write(DataStore data, IndexList indices);

        /// <summary>Compares the two fields as unsigned numbers: -1, 0 or 1.</summary>
        public abstract int Compare(long offset, int length, DataStore other, int otherOffset, int otherLength);

        /// <summary>True when the field and value agree on every bit that mask sets.</summary>
        public abstract bool MaskedMatch(int offset, int length, DataStore value, DataStore mask);

        /// <summary>True when the bits at indices and value agree on every bit that mask sets.</summary>
        public abstract bool MaskedMatch(IndexList indices, DataStore value, DataStore mask);

        /// <summary>Writes (a op b) into this store's field; a and b may be this store.</summary>
        public abstract void BitwiseOp(long dstOffset, int dstLength, DataStore a, int aOffset, int aLength, DataStore b, int bOffset, int bLength, EBitwiseOperation op);

        /// <summary>"0x" and ceil(BitSize/4) upper-case hex digits, most significant first.</summary>
        public abstract string ToHex();
    }
}
