/*
 * Shell whose parent offset lives in a separate long field while the base offset stays 0.
 * LongOffsetIntoParent and Clone read that field, and ParentStoredInShell reports true.
 */
using System;

using Intel.DAL.Common.BinaryUtilities;

namespace Intel.DAL.Common.IState.Car
{
  [Serializable]
  public class ShellWithLongOffset : Shell
  {
    protected long longOffsetIntoParent;

    internal ShellWithLongOffset(Vertex vertex, long longOffsetIntoParent)
      : base(vertex, 0)
    {
      this.longOffsetIntoParent = longOffsetIntoParent;
    }

    public override long LongOffsetIntoParent { get { return this.longOffsetIntoParent; } }

    internal override bool ParentStoredInShell { get { return true; } }

    internal override Shell Clone(bool keepMap)
    {
      return new ShellWithLongOffset(this.ShellVertex, (keepMap ? this.longOffsetIntoParent : 0));
    }
  }
}
