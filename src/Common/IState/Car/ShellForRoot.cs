/*
 * Root shell built from a vertex alone, passing the vertex's own name and zeros to
 * ShellWithEverything. Clone always carries the instances over, and carries the offset and
 * distribution only when keepMap is set.
 */
using System;

using Intel.DAL.Common.IState;
using Intel.DAL.Common.BinaryUtilities;
using Intel.DAL.Common.IState.Lib;

namespace Intel.DAL.Common.IState.Car
{
  [Serializable]
  public class ShellForRoot : ShellWithEverything
  {
    #region Constructors:
    /// <summary>
    /// Fake an instance of root info
    /// </summary>
    internal ShellForRoot(Vertex vertex)
      : base(vertex, vertex.name, 0, 0){}
    #endregion

    internal override Shell Clone(bool keepMap)
    {
      ShellForRoot result = new ShellForRoot(this.ShellVertex);
      result.instances = this.instances;
      if (keepMap)
      {
        result.offsetIntoParent = this.offsetIntoParent;
        result.distributionIntoParent = this.distributionIntoParent;
      }
      return result;
    }
  }
}
