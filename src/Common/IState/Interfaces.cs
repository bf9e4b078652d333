/*
 * Declares the contracts of the state-tree API. A factory creates vertices from bit indices, a
 * description, tags, a custom id and a default name. It links them as named children and then
 * makes an IStateNav cursor over them. The cursor moves by SNL expression, by id, by name and
 * instance or by child number. It reads and writes DataStore values, searches downward, and saves
 * or loads. Nav lists and iterators hold sequences of cursors, and IStatePredicate lets callers
 * supply their own test to the list searches. Many of these interfaces declare no members.
 */
using System.Collections.Generic;
using System.IO;
using Intel.DAL.Common.BinaryUtilities;
using Intel.DAL.Common.IState.Snl;

namespace Intel.DAL.Common.IState
{
    /// <summary>
    /// A cursor on a tree of state: it moves over the nodes and reads and writes their values.
    /// </summary>
    public interface IStateNav : IStateNodeProps
    {
        IStateNav Clone();
        bool Test(ValuePredicate predicate);
        string Id { get; }
        string Name { get; }
        string Path { get; }
        int Instance { get; }
        int CurrentFrame { get; }
        IStateContainer Container { get; set; }
        bool IsLeaf { get; }
        int ChildCount { get; }
        /// <summary>
        /// Takes an SNL expression; the example passes a plain child name, "mode" or "en", to move
        /// down from the root.
        /// </summary>
        bool MoveToNode(string snlExpr);
        bool MoveToNode(IStateNav nav);
        bool MoveToChild(string id);
        /// <summary>
        /// Picks a child by name together with an instance number, which pairs with the instances
        /// list that IStateFactory.AddChild takes.
        /// </summary>
        bool MoveToChild(string name, int instance);
        bool MoveToChild(int childNumber);
        bool MoveToParent();
        IStateNavIterator GetNextGenNodes();
        IStateNavIterator GetNextGenNodes(string nodeName);
        string[] GetNextGenUniqueNames();
        /// <summary>
        /// Returns the current node's value as a DataStore; the example turns it into text with
        /// ToHex.
        /// </summary>
        DataStore Read();
        DataStore Read(string snlNavExpr);
        void Write(DataStore data);
        void Write(string state, DataStore data);
        string ToXml();
        /// <summary>
        /// Returns one cursor per match as a list; the example passes an SnlNodeInfo whose name
        /// pattern is "e*".
        /// </summary>
        List<IStateNav> FindAllDown(ISnlNodeInfo nodesToFind);
        List<DataStore> ReadGen(int nthGeneration);
        string DiffPrintLeaves(IStateNav nav);
        void ToVcd(string fileName);
        void Save(Stream stream, string format);
        IStateNav Load(Stream stream, string format);
        void SaveToFile(string filepath, string format);
        IStateNav LoadFile(string filepath, string format);
        void SerializeMbr(Stream stream);
        object DeserializeMbr(Stream stream);
    }

    /// <summary>
    /// A node definition: its name and its properties.
    /// </summary>
    public interface IStateVertex
    {
        string Name { get; }
        IStateNodeProps Properties { get; }
    }

    /// <summary>
    /// The properties of a node: bits, custom id and tags.
    /// </summary>
    public interface IStateNodeProps
    {
        /// <summary>
        /// The example's root vertex is built with IndexListOffsetSize(0, 32), which gives bits
        /// 0..31.
        /// </summary>
        IndexList BitIndices { get; }
        string Description { get; }
        int CustomId { get; }
        bool TryGetTagValue(string tag, out string value);
        ICollection<string> GetAllInnateTags();
        IEnumerable<KeyValuePair<string, string>> GetAllTagPairs();
        string GetSummary();
    }

    /// <summary>
    /// Both an enumerable and an enumerator, so it can drive a foreach or be stepped by hand.
    /// MovePrev and MoveTo add backward and direct moves.
    /// </summary>
    public interface IStateNavIterator : IEnumerable<IStateNav>, IEnumerator<IStateNav>
    {
        void AppendNode(IStateNav node);
        bool MovePrev();
        bool MoveTo(int newposition);
        /// <summary>
        /// Reports the next node's name and instance through out parameters.
        /// </summary>
        bool PeekNextNodeId(out string name, out int instance);
    }

    /// <summary>
    /// Each search comes in two forms, an SNL predicate string or an IStatePredicate object.
    /// startIndex and endIndex bound the list indices searched, and FindIndexNext and FindIndexPrev
    /// search forward or backward from fromIndex.
    /// </summary>
    public interface IStateNavList : IEnumerable<IStateNav>
    {
        int Count { get; }
        IStateNav GetNavAt(int index);
        IStateNav CreateMovableNav();
        void MoveNavTo(IStateNav nav, int index);
        IStateNavIterator CreateIteratorAt(int index);
        IStateNavList Select(string snlPredicate, int startIndex, int endIndex);
        int FindIndexNext(string snlPredicate, int fromIndex, int endIndex);
        int FindIndexPrev(string snlPredicate, int fromIndex, int endIndex);
        List<int> FindAllIndices(string snlPredicate, int startIndex, int endIndex);
        IStateNavList Select(IStatePredicate predicate, int startIndex, int endIndex);
        int FindIndexNext(IStatePredicate predicate, int fromIndex, int endIndex);
        int FindIndexPrev(IStatePredicate predicate, int fromIndex, int endIndex);
        List<int> FindAllIndices(IStatePredicate predicate, int startIndex, int endIndex);
    }

    /// <summary>
    /// A test on a node, supplied by the caller of the nav list searches.
    /// </summary>
    public interface IStatePredicate
    {
        bool Test(IStateNav nav);
    }

    /// <summary>
    /// Holds the data bindings of the trees bound to it.
    /// </summary>
    public interface IStateContainer
    {
        IStateNav Root { get; }
        IStateNav GetSupplementaryTreeRoot(string name);
        ICollection<string> GetSupplementaryTreeNames();
        string[] GetSerializationFormats();
        void SerializeContainer(string format, Stream destStream);
        IStateContainer DeserializeContainer(string format, Stream srcStream);
    }

    public interface IStateFactory
    {
        /// <summary>
        /// The example passes either a tags dictionary or null.
        /// </summary>
        IStateVertex CreateVertex(IndexList bitIndices, string description, Dictionary<string, string> tags, int customId, string defaultName);
        void AddChild(IStateVertex parent, IStateVertex child, string name, IndexList instances, IndexList map2Parent, int? perInstanceMapSpan, IStateEdge edge);
        /// <summary>
        /// The example makes the cursor first, then passes it to CreateContainer and
        /// SetDataStoreBinding before any Read or Write.
        /// </summary>
        IStateNav CreateNavAtFirstInstances(IStateVertex vertex);
    }

    public interface IStateContext
    {
    }

    public interface IStateTreeFactory
    {
    }

    public interface IStateBind
    {
    }

    public interface IStateFrameNav
    {
    }

    public interface IStateAccess
    {
    }

    public interface IStateEvents
    {
    }

    public interface IStateMorphNav
    {
    }

    public interface IStateSnlNav
    {
    }

    public interface IStateCopy
    {
    }

    public interface IStateSerialize
    {
    }

    public interface IStateEdge
    {
    }

    public interface IStateGateKey
    {
    }

    public interface IStateValEnums
    {
    }

    public interface IAsyncStatus<T>
    {
    }

    public interface IMorphBehavior
    {
    }

    public interface IMorphDependencyResolution
    {
    }
}
