using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Intel.DAL.Common.BinaryUtilities;
using Intel.DAL.Common.IState.Snl;

namespace Intel.DAL.Common.IState.Lib
{
    /// <summary>
    /// Tree walks shared by the navigators: bulk reads and tree comparison.
    /// </summary>
    public static class StateNav
    {
        /// <summary>
        /// Adds to values what every node generation levels below nav reads (0: nav itself), depth first.
        /// </summary>
        public static void ReadGen(IStateNav nav, int generation, List<DataStore> values)
        {
            if (generation < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(generation), "The generation must not be negative.");
            }
            if (generation == 0)
            {
                values.Add(nav.Read());
                return;
            }
            foreach (IStateNav child in StateSnlNav.Children(nav))
            {
                ReadGen(child, generation - 1, values);
            }
        }

        /// <summary>
        /// Walks a and b side by side and writes one line per leaf whose values differ
        /// ("path: 0x… != 0x…") and one per node whose child counts (instances included) differ.
        /// </summary>
        public static void DiffPrintLeavesWorker(IStateNav a, IStateNav b, StringBuilder sb)
        {
            List<IStateNav> aChildren = StateSnlNav.Children(a).ToList(), bChildren = StateSnlNav.Children(b).ToList();
            if (aChildren.Count != bChildren.Count)
            {
                sb.Append(a.Path).Append(": ").Append(aChildren.Count).Append(" children != ")
                  .Append(bChildren.Count).AppendLine(" children");
                return;
            }
            if (aChildren.Count == 0)
            {
                string aValue = Hex(TryRead(a)), bValue = Hex(TryRead(b));
                if (aValue != bValue)
                {
                    sb.Append(a.Path).Append(": ").Append(aValue).Append(" != ").AppendLine(bValue);
                }
                return;
            }
            for (int i = 0; i < aChildren.Count; i++)
            {
                DiffPrintLeavesWorker(aChildren[i], bChildren[i], sb);
            }
        }

        /// <summary>
        /// What nav (or, given a path, the node the path names from nav) reads, or null when it reads
        /// nothing (no such node, no container, or no binding at or above it).
        /// </summary>
        internal static DataStore TryRead(IStateNav nav, string path = null)
        {
            try
            {
                return path == null ? nav.Read() : nav.Read(path);
            }
            catch (NotImplementedException)
            {
                return null;
            }
        }

        private static string Hex(DataStore value)
        {
            return value == null ? "(none)" : value.ToHex();
        }
    }
}
