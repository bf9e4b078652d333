using System;
using Intel.DAL.Common.BinaryUtilities;

namespace Intel.DAL.Common.IState
{
    /// <summary>
    /// What a node is bound to in a container.
    /// </summary>
    [Serializable]
    public class BindDescriptor
    {
    }

    /// <summary>
    /// A binding of a node to a data store, starting at a bit offset.
    /// </summary>
    [Serializable]
    public class BindDescriptorDataStore : BindDescriptor
    {
        public DataStore Data { get; set; }
        public int Offset { get; set; }
        public EPerm Perms { get; set; }
    }

    [Serializable]
    public class NodeEdge : IStateEdge
    {
        public static readonly NodeEdge STANDARD = new NodeEdge();
    }

    /// <summary>
    /// A test of a node's value: the value (at the given bit indices, or whole) compared with ComparisonValue,
    /// only on the bits that ComparisonMask sets when there is a mask.
    /// </summary>
    [Serializable]
    public class ValuePredicate
    {
        public IndexList Indices { get; set; }
        public ESnlBinaryOperator ComparisonOperator { get; set; }
        public BitData ComparisonValue { get; set; }
        public BitData ComparisonMask { get; set; }
    }
}
