/*
 * A named tree node with properties, an instance list and an ordered list of child shells.
 * childNodeCount tracks the total number of child instances as children are added and removed.
 * Petrify freezes the node against removal. Tag queries read the props' tag dictionary, and
 * cloning copies props, with a deep clone also copying the children's shells.
 */
using System.Collections.Generic;
using System;
using System.Text;
using Intel.DAL.Common.IState;
using Intel.DAL.Common.BinaryUtilities;

namespace Intel.DAL.Common.IState.Car
{
    [Serializable]
    public class Vertex : IStateVertex
    {
        internal string name;
        internal IndexList instances;
        internal NodePropsBase props;
        internal Shell rootShell;
        protected EStatus status;
        protected List<Shell> children;
        protected bool containsMultiInstanceChildren = false;
        /// <summary>
        /// This is the sum of InstanceCount over the children. AddChild and both remove methods
        /// keep it up to date.
        /// </summary>
        protected int childNodeCount = 0;

        // implements IStateVertex
        public string Name { get { return name; } set { name = value; } }
        public string Element { get { return Name; } }
        public IndexList Instances { get { return instances; } }
        public IStateNodeProps Properties { get { return props; } }
        /// <summary>
        /// A bare vertex has no placement of its own. Maps are reported by the shells that place it
        /// in a parent.
        /// </summary>
        public IndexList Map { get { return null; } }
        public IStateFactory DefaultFactory { get { return Factory.CommonFactory; } }
        public override string ToString() { return _DebugText(); }
        // computes debug text result
        private string _DebugText() 
        {
            StringBuilder sbuilder = new StringBuilder("{IState.Car.Vertex} '");
            sbuilder.Append(name);
            sbuilder.Append("' rootShell=");
            if (rootShell == null)
            {
                sbuilder.Append("null");
            }
            else
            {
                sbuilder.Append(rootShell.GetType().ToString());
            }
            return sbuilder.ToString();
        }

        /// <summary>
        /// The method recurses through the children, adding two spaces of indent per level. Because
        /// every call shares one builder, the returned string holds the whole subtree, and the
        /// inner calls' return values are not used.
        /// </summary>
        public string _PrettyPrint(StringBuilder sb, string indent)
        {
            sb.Append(indent);
            sb.Append(Name); sb.Append("(").Append(Properties.BitIndices).AppendLine(")");
            if (Children != null)
            {
                indent = indent + "  ";
                for (int childNdx = 0; childNdx < Children.Count; childNdx++)
                {
                    Children[childNdx]._PrettyPrint(sb,indent);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// The values are bit flags, so a status can combine petrified and hasNaturalChildren.
        /// </summary>
        [Flags]
        public enum EStatus
        {
            petrified = 1,
            hasNaturalChildren = 2,
        }

        internal EPerm AccessPerms { get { return props.Perms; } }
        internal virtual List<Shell> Children { get { return children; } }
        internal virtual int ChildCount
        {
            get
            {
                if (children == null)
                {
                    return 0;
                }
                return children.Count;
            }
        }
        /// <summary>
        /// The method returns the first child whose name matches and whose instance list contains
        /// the requested instance, or null if none does.
        /// </summary>
        internal virtual Shell GetChild(string pName, int instance)
        {
            if (children == null)
            {
                return null;
            }
            foreach (Shell cur in children)
            {
                if (cur.Name == pName)
                {
                    if (cur.Instances.ContainsIndex(instance))
                    {
                        return cur;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// The method returns false with instance -1 only when there is no child list. It throws
        /// when multi-instance children are flagged or when childNumber is not below the child
        /// count.
        /// </summary>
        internal virtual bool GetChild(Int32 childNumber, out Shell child, out Int32 instance)
        {
            if (children != null)
            {
                if (containsMultiInstanceChildren == true)
                {
                    throw new NotSupportedException("CAR not yet fully supporting multiInstance children --GetChild with child number is one case");
                }
                else
                {
                    if (containsMultiInstanceChildren == false)
                    {
                        if (childNumber < children.Count)
                        {
                            child = children[childNumber];
                            instance = 0;
                            return true;
                        }
                    }
                    throw new Exception("Never should have got here because CAR doesn't support instances anyway.");
                }
            }
            child = null;
            instance = -1;
            return false;
        }
    
        internal NodePropsBase Props { get { return props; } }
        internal virtual bool IsLeaf
        {
            get
            {
                return (children == null) || (children.Count == 0);
            }
        }
        internal bool IsPetrified
        {
            get
            {
                return (status & EStatus.petrified) != 0;
            }
        }
        /// <summary>
        /// Once petrified, RemoveChildAt and RemoveChild refuse to remove and return false. Only
        /// removal checks this flag.
        /// </summary>
        internal void Petrify()
        {
            status |= EStatus.petrified;
        }
        internal virtual bool IsPolymorphic
        {
            get { return false; }
        }

        internal virtual bool IsDeviceNode
        {
            get { return false; }
        }


        internal virtual ICollection<string> TagsToString()
        {
            List<string> rv = new List<string>();
            if (props.Tags != null)
            {
                foreach (KeyValuePair<string, string> cur in props.Tags)
                {
                    if (cur.Value == null)
                    {
                        rv.Add(cur.Key);
                    }
                    else
                    {
                        rv.Add(cur.Key + ":" + cur.Value);
                    }
                }
            }
            return rv;
        }

        /// <summary>
        /// A tag stored with a null value counts as missing here and in TagsHave, although
        /// TagsToString lists it as a bare key.
        /// </summary>
        internal virtual bool TagsTryGetValue(string tag, out string value)
        {
            if (props.Tags != null)
            {
                props.Tags.TryGetValue(tag, out value);
                return value != null;
            }
            value = null;
            return false;
        }
        internal virtual bool TagsHave(string tag)
        {
            if (props.Tags != null)
            {
                string value;
                props.Tags.TryGetValue(tag, out value);
                return value != null;
            }
            return false;
        }
        internal virtual ICollection<string> TagsGetAll()
        {
            if (props.Tags == null)
            {
                return new System.Collections.ObjectModel.Collection<string>();
            }
            // This returns the dictionary's live key collection rather than a copy made here.
            return props.Tags.Keys;
        }

        public Vertex()
        {
            // The default vertex has no name or instances, only the shared empty properties.
            this.props = NodeProps.EMPTY_PROPERTIES;
        }
        public Vertex(string name, NodePropsBase props)
        {
            this.name = name;
            this.instances = IndexListConsts.SINGLE_0;
            this.props = props;
        }
        public Vertex(string name, IndexList instances, NodePropsBase props)
        {
            this.name = name;
            this.instances = instances;
            this.props = props;
        }

        public Vertex Clone(bool deep)
        {
            // The properties are cloned and rootShell is not copied. childNodeCount is rebuilt
            // through AddChild.
            Vertex rv = new Vertex(name, instances, props.Clone());
            if (deep && (children != null))
            {
                foreach (Shell child in children)
                {
                    // Child shells are cloned with keepMap true, so their positions in the parent
                    // are preserved.
                    Shell curClone = child.Clone(true);
                    rv.AddChild(curClone);
                }
            }
            return rv;
        }


        internal void AddChild(Shell child)
        {
            if (children == null)
            {
                children = new List<Shell>();
            }
            children.Add(child);
            // For example, a child with four instances raises the count by 4.
            childNodeCount += child.InstanceCount;
        }

        public virtual bool RemoveChildAt(int index)
        {
            if (!IsPetrified)
            {
                childNodeCount -= children[index].InstanceCount;
                children.RemoveAt(index);
                return true;
            }
            return false;
        }

        public virtual bool RemoveChild(Shell victim)
        {
            if (!IsPetrified)
            {
                if (children != null && children.Remove(victim))
                {
                    childNodeCount -= victim.InstanceCount;
                    return true;
                }
            }
            return false;
        }
        
        public IStateVertex[] ChildVertices
        {
            get
            {
                if (children != null)
                {
                    // A new array is built on each access, so changing it does not affect the
                    // child list.
                    IStateVertex[] rv = new IStateVertex[children.Count];
                    for (int i = 0; i < children.Count; i++)
                    {
                        rv[i] = children[i];
                    }
                    return rv;
                }
                // A vertex with no child list returns an empty array instead of null.
                return new IStateVertex[0];
            }
        }
        internal virtual Shell[] GetChildren()
        {
            return children == null ? new Shell[0] : children.ToArray();
        }


        internal System.Collections.Generic.IEnumerable<KeyValuePair<string, string>> GetAllTagPairs()
        {
            return props.GetAllTagPairs();
        }

    }
}
