/*
 * Builds and walks a decode tree laid over the shell tree. In it, a parent node reads a value from
 * data at its key bits and picks the child registered under that value. BuildDecodeTreeOverlay
 * makes the tree breadth-first from vertex tags: a parent-key tag gives the key bit indices, and a
 * child-value tag gives the value that selects each child. TryDecode follows the tree from this
 * node to the vertex the data selects. TryDecodeNavigation makes the same walk while moving a Car
 * navigator into each chosen child.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Intel.DAL.Common.BinaryUtilities;


namespace Intel.DAL.Common.IState.Car
{
    public class DecodeNode : IStateDecodeNode
    {
        /// <summary>
        /// Tag on a parent vertex; its value is parsed into the IndexList of key bits read when
        /// decoding.
        /// </summary>
        public const string ISTATEDECODE_PARENT_KEY_TAG = "_decodeparentkey";
        /// <summary>
        /// Tag on a child's properties; its value is parsed as BitData and converted to uint to key
        /// the child in its parent's table.
        /// </summary>
        public const string ISTATEDECODE_CHILD_VALUE_TAG = "_decodechildvalue";

        //instance member data
        Dictionary<uint, IStateDecodeNode> children = null;
        /// <summary>
        /// Set only on nodes linked as a decode child; IsDecodeChild tests it.
        /// </summary>
        IStateDecodeNode parent = null;

        /// <summary>
        /// Null on a node without decode children, which makes TryDecode and TryDecodeNavigation
        /// return false at once.
        /// </summary>
        IndexList parentKeyBits = null;
        uint childValue = 0;
        Shell shell = null;

        // instance property
        public int Instance { get { return 0; } }

        // new instance constructor
        public DecodeNode(IStateVertex vertex, IndexList parentKeyBits, Dictionary<uint,IStateDecodeNode> parentChildren, IStateDecodeNode childParent, BitData childValue)
        {
            // Only Car shells are accepted; null or any other vertex type throws.
            Shell shell = vertex as Shell;
            if (shell == null)
                throw new Exception("Can't create a DecodeNode with a null or non-Car based vertex");
            this.shell = shell;

            this.parentKeyBits = parentKeyBits;
            this.children = parentChildren;

            this.parent = childParent;
            // The BitData value is converted to uint, the key type of the parent's children table.
            this.childValue = (uint)childValue; // this is really presently either 0 (isroot == true) or setup for a child


        }

        // new instance constructor, stubs parent and value juice for basic creation
        public DecodeNode(IStateVertex vertex)
        {
            Shell shell = vertex as Shell;
            if (shell == null)
                throw new Exception("Can't create a DecodeNode with a null or non-Car based vertex");
            this.shell = shell;
            
        }

        // parent-initialization, using nested children
        public void InitializeAsParent(IndexList keyBits, Dictionary<uint, IStateDecodeNode> parentChildren)
        {
            // Called once the children table is filled; from then on IsDecodeParent is true.
            parentKeyBits = keyBits;
            children = parentChildren;
        }

        // child initialization --working use for overlay building
        public void InitializeAsChild(IStateDecodeNode pParent, uint value)
        {
            parent = pParent;
            childValue = value; 
        }

        public static DecodeNode BuildDecodeTreeOverlay(IStateVertex vertex)
        {
            // create shell if we have to

            Shell oldShell = null;
            // A Vertex is decoded through its root shell, which is created and stored on the
            // vertex the first time it is needed.
            if (vertex is Shell)
            {
                oldShell = (Shell)vertex;
            }
            else if (vertex is Vertex)
            {
                if (((Vertex)vertex).rootShell == null)
                {
                    ((Vertex)vertex).rootShell = new ShellForRoot((Vertex)vertex);
                }
                oldShell = ((Vertex)vertex).rootShell;
            }
            if (oldShell == null)
            {
                throw new Exception("Can't build a DecodeTreeOverlay with a null or non-Car based vertex (failed to get shell)");
            }

            DecodeNode theRoot = new DecodeNode(oldShell);

            // do BFS
            Queue<DecodeNode> todo = new Queue<DecodeNode>();
            // Breadth-first: each dequeued node's children that carry a child-value tag become
            // decode children and are queued in turn, while untagged children are neither linked
            // nor visited.
            todo.Enqueue(theRoot);
            while (todo.Count > 0)
            {
                DecodeNode childParent = todo.Dequeue();
                string tmpParentKeyBitsStr = "";
                // Only a node whose vertex has the parent-key tag gets decode children; all others
                // stay leaves of the overlay.
                if (childParent == null || (childParent.shell.ShellVertex.props.Tags != null && childParent.shell.ShellVertex.props.Tags.TryGetValue(ISTATEDECODE_PARENT_KEY_TAG, out tmpParentKeyBitsStr)))
                {
                   
                    IndexList myParentKeyBits = new IndexListStandard(tmpParentKeyBitsStr, EIndexListFactorySide.Standard);


                    Dictionary<uint, IStateDecodeNode> childParentChildren = new Dictionary<uint, IStateDecodeNode>();
                        foreach (Shell child in childParent.shell.ShellVertex.Children)
                        {
                            string tmpChildBitsString;
                            if (child.Properties.TryGetTagValue(ISTATEDECODE_CHILD_VALUE_TAG, out tmpChildBitsString))
                            {
                                BitData tmpValue = new BitData(tmpChildBitsString);
                                DecodeNode innerNode = new DecodeNode(child);
                                innerNode.InitializeAsChild(childParent, (uint)tmpValue);
                                // Two children tagged with the same value share a key, and the
                                // later one in Children order replaces the earlier in the table,
                                // though both are still queued.
                                childParentChildren[(uint)tmpValue] = innerNode;
                                todo.Enqueue(innerNode);
                            }
                        }
                        // A tagged parent with no tagged children stays a leaf, so its key bits
                        // are not stored.
                        if (childParentChildren.Count > 0 && childParent != null)
                        {
                            childParent.InitializeAsParent(myParentKeyBits, childParentChildren);
                            
                        }
                }
            }

            return theRoot;
        }



        // create debug text
        public String __repr__()
        {
            var sb = new StringBuilder();
            // Recursive text dump, indenting two spaces per level and showing each node's value
            // and key bits.
            _DebugText(sb, "");
            return sb.ToString();
        }

        private void _DebugText(StringBuilder sb, String indent)
        {
            sb.AppendLine();
            sb.Append(indent).Append(shell.Name);
            if (IsDecodeChild)
            {
                sb.Append(" value=").Append(childValue.ToString());
            }

            if (IsDecodeParent)
            {
                sb.Append(" keyBits='").Append(parentKeyBits.ToString()).Append("'");
                foreach (DecodeNode value in children.Values)
                {
                    value._DebugText(sb, indent + "  ");
                }
            }
        }

        // vertexInterface
        public IStateVertex Vertex { get { return shell; } }
        public bool IsDecodeParent { get { return (children != null); } }
        public bool IsDecodeChild { get { return (parent != null); } }

        public IndexList DecodeParentKeyBits { get { return parentKeyBits; } }
        public uint DecodeChildValue { get { return childValue; } }

        public IStateDecodeNode DecodeParent { get { return parent; } }


        public IEnumerable<IStateDecodeNode> DecodeChildren
        {
            get
            {
                if (children != null)
                    return children.Values;
                else
                    return null;
            }
        }

        public int DecodeChildCount { get
            {
                if (children != null)
                    return children.Count;
                else
                    return 0;
            }
        }

        public bool TryGetDecodeChild(DataStore data, out IStateDecodeNode child)
        {
            // The data is cast to BitData and converted to uint to match the table's keys.
            uint dataAsUint = (uint)(data as BitData);
            return children.TryGetValue(dataAsUint, out child);

        }

        public bool TryDecode(DataStore data, int offset, out IStateVertex vertex)
        {
            vertex = null;

            IStateDecodeNode node = this;

            if (parentKeyBits == null) return false; //no children, so bail --node has nothing to say or interpret

            while (node != null && node.IsDecodeParent)
            {
                // The key bits are copied with offset before reading, so the same tree can decode
                // data placed at different offsets.
                IndexList indices = node.DecodeParentKeyBits.Copy(offset);
                BitData tmpBits = (BitData)data.Read(indices);
                //retrieve child at that slot and return it recursively
                if (!node.TryGetDecodeChild(tmpBits, out node))
                {
                    break;
                }
            }
            if(node != null)
            {
                vertex = node.Vertex;
                return true;
            } else return false;
            
        }

        public bool TryDecodeNavigation(DataStore data, IStateNav navigator)
        {
            bool returnValBool = false;

            if (parentKeyBits == null) return false; //no children, so bail --node has nothing to say or interpret

            Navigator nav = navigator as Navigator;
            if (nav == null)
            {
                throw new NotSupportedException("null or non-Car navigator used in TryDecodeNavigation");
            }

            IStateDecodeNode node = this;
            // Unlike TryDecode, key bits are read without an offset, and each matched child moves
            // nav one level down with instance 0.
            while (node.IsDecodeParent)
            {
                // the ?internal? interface for IStateSnl is to call NavigateToChild() on a Navigator or its successor
                BitData tmpBits = (BitData)data.Read(node.DecodeParentKeyBits);
                if (tmpBits == null)
                {
                    throw new Exception("IStateDecode navigation trouble --can't Read value for parent " + node.Vertex.Name + 
                        " at '" + (node.DecodeParentKeyBits).ToString() + "'" );
                }
                // On a value with no child, the loop ends and nav stays at the deepest child
                // reached.
                if (!node.TryGetDecodeChild(tmpBits, out node))
                {
                    break;
                }
                Shell tmpShell = node.Vertex as Shell;
                if (tmpShell == null)
                {
                    throw new Exception("IStateDecode navigation trouble --vertex/shell issues for node " + node.Vertex.Name + 
                        ".  Can't get to child with value " + tmpBits.ToString());
                }
                nav.NavigateToChild(tmpShell, node.Instance);

                // The result is true once at least one step was taken, even if a later value had
                // no child.
                returnValBool = true;
            }

            
            return returnValBool;
        }

        public bool TryDecodeCreateMask(out DataStore mask, out DataStore value)
        {
            throw new NotImplementedException();
        }

        public IStateNav DecodeCreateNavigator()
        {
            // Creates a navigator at the first instances of this node's shell through the common
            // factory.
            return Factory.CommonFactory.CreateNavAtFirstInstances(this.shell);
        }

    }
}
