/*
 * A shell that stores a direct reference to its parent instead of relying on the navigator's
 * ancestry stack.
 */
using System;
using Intel.DAL.Common.IState;
using Intel.DAL.Common.BinaryUtilities;

namespace Intel.DAL.Common.IState.Car
{
    [Serializable]
    public class ShellWithParent : Shell
    {
        protected Shell parentShell;

        internal ShellWithParent(Vertex vertex, long offsetIntoParent, Shell parentShell)
            : base(vertex, offsetIntoParent)
        {
            this.parentShell = parentShell;
        }

        internal override bool ParentStoredInShell
        {
            get { return true; }
        }

        /// <summary>
        /// The stored parent is always reported at instance 0, and a false result means that no
        /// parent was stored. In that case ShellWithEverything.TryGetDataBinding falls back to
        /// popping the ancestry.
        /// </summary>
        internal override bool TryGetParent(out Shell parent, out int instance)
        {
            parent = parentShell;
            instance = 0;
            return (parent != null);
        }

        internal override Shell Clone(bool keepMap)
        {
            // Without keepMap the offset resets to 0, but the parent link is kept.
            return new ShellWithParent(ShellVertex, keepMap ? offsetIntoParent : 0, parentShell);
        }

    }
}
