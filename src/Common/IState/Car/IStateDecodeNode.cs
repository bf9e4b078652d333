using System.Collections.Generic;
using Intel.DAL.Common.BinaryUtilities;

namespace Intel.DAL.Common.IState.Car
{
    /// <summary>
    /// A node in a decode tree. A node can be a decode parent, a decode child, or both, each
    /// reported by its own flag.
    /// </summary>
    public interface IStateDecodeNode
    {
        // implementations should not throw exceptions. instead, they should always
        // "do the right thing" if they can. hesitate before throwing exception,
        // as it may shatter the averaging process.
        bool IsDecodeParent { get; }
        bool IsDecodeChild { get; }
        IndexList DecodeParentKeyBits { get; }
        uint DecodeChildValue { get; }
        IStateDecodeNode DecodeParent { get; }
        IEnumerable<IStateDecodeNode> DecodeChildren { get; }
        int DecodeChildCount { get; }
        /// <summary>
        /// Follow the no-throw rule above: return false when the data selects no child, rather than
        /// throwing.
        /// </summary>
        bool TryGetDecodeChild(
                DataStore data,
                out IStateDecodeNode child);
        bool TryDecode(DataStore data, int offset, out IStateVertex packetVertex);
        // Implementations that do not support decode-navigation
        // should always return false for this routine ... not throw exceptions.
        // operates on all or nothing basis -- doesn't change navigator state on error.
        bool TryDecodeNavigation(DataStore data, IStateNav navigator);
        string __repr__();
        /// <summary>
        /// Both masks come back through out parameters; a false result means they should not be
        /// used.
        /// </summary>
        bool TryDecodeCreateMask(out DataStore mask, out DataStore value);
        IStateNav DecodeCreateNavigator();
        IStateVertex Vertex { get; }
        int Instance { get; }
    }
}
