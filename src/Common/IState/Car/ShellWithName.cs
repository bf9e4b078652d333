/*
 * A shell that adds only a settable name to the base shell's vertex and offset into the parent.
 */
using System;
using Intel.DAL.Common.IState;
using Intel.DAL.Common.BinaryUtilities;

namespace Intel.DAL.Common.IState.Car
{
    [Serializable]
    public class ShellWithName : Shell
    {
        internal string name;

        internal ShellWithName(Vertex vertex, string name, long offset2Parent)
            : base(vertex, offset2Parent)
        {
            this.name = name;
        }
        internal override Shell Clone(bool keepMap)
        {
            // Without keepMap, the clone's offset into its parent resets to 0.
            return new ShellWithName(ShellVertex, name, keepMap ? offsetIntoParent : 0);
        }

        public override string Name
        {
            get { return name; }
            set { name = value; }
        }
    }
}
