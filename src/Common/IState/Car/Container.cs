/*
 * Holds a primary navigation tree, optional named supplementary trees, and a table of data
 * bindings keyed by shell. Each shell maps to a list of BindingEntry records pairing an ancestry
 * path with a binding. SetBinding adds or replaces entries, and TryGetDataBinding finds the first
 * entry whose ancestry matches the top of a caller's current path. Tree roots are handed out as
 * clones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Intel.DAL.Common.BinaryUtilities;
using Intel.DAL.Common.IState.Lib;

namespace Intel.DAL.Common.IState.Car
{
    [Serializable]
    public class Container: IStateContainer
    {
        /// <summary>
        /// Per shell, entries keep insertion order, and lookups take the first match.
        /// </summary>
        internal Dictionary<Shell, List<BindingEntry>> bindingTable;

        internal IStateNav primaryTreeRoot;

        /// <summary>
        /// Null until set; the accessors treat null as having no supplementary trees.
        /// </summary>
        internal Dictionary<string, IStateNav> supplementaryTrees;


        internal Container()
        {
            this.bindingTable = new Dictionary<Shell, List<BindingEntry>>();
        }

        #region IStateCarContainer Members

        internal bool TryGetDataBinding(Shell shell, int instance, AncestralShells tmpAncestry, out BindDescriptorDataStore dataBinding)
        {
            dataBinding = null;
            List<BindingEntry> bindingEntries;
            if (this.bindingTable.TryGetValue(shell, out bindingEntries))
            {
                // The instance is pushed onto the caller's ancestry only for the scan and popped
                // afterwards, so tmpAncestry is unchanged on return; instance 0 pushes nothing.
                if (instance != 0) //rather test bool instance sensitive outside loop
                {
                    tmpAncestry.PushCurrentInstance(instance);
                }

                foreach (var entry in bindingEntries)
                {
                    // The first entry whose ancestry equals the top of tmpAncestry ends the scan,
                    // even if its binding is not a BindDescriptorDataStore, in which case the
                    // result is false.
                    if (tmpAncestry.EqualitySubsetTestFromTop(entry.Ancestry))
                    {
                        dataBinding = entry.Binding as BindDescriptorDataStore;
                        break;
                    }
                }

                if (instance != 0)
                {
                    tmpAncestry.PopCurrentInstance();
                }
            }
            return (dataBinding != null);
        }

        #endregion

        #region IStateContainer Members
        public string ImplementationType
        {
            get { return "BitData"; }
        }

        public IStateNav Root
        {
            // A clone, so moving the returned navigator never moves the stored root.
            get { return this.primaryTreeRoot.Clone(); }
        }

        public IStateNav GetSupplementaryTreeRoot(string name)
        {
            IStateNav tree;
            if (this.supplementaryTrees != null && this.supplementaryTrees.TryGetValue(name, out tree))
            {
                return tree.Clone();
            }
            return null;
        }

        public System.Collections.Generic.ICollection<String> GetSupplementaryTreeNames()
        {
            if (this.supplementaryTrees == null)
            {
                return new List<string>();
            }
            else
            {
                return this.supplementaryTrees.Keys;
            }
        }

        #region Serialization
        public string[] GetSerializationFormats()
        {
            return SerializationUtils.GetDeserializationFormats();
        }

        public void SerializeContainer(string format, Stream destStream)
        {
            SerializationUtils.SerializeContainer(destStream, format, this);
        }

        public IStateContainer DeserializeContainer(string format, Stream srcStream)
        {
            return SerializationUtils.DeserializeContainer(srcStream, format);
        }

        #endregion

        #endregion

        #region Internal APIs for IState.Car impelmentation use
        internal void SetBinding(Shell shell, int instance, AncestralShells ancestralShells, BindDescriptor binding)
        {
            List<BindingEntry> list;
            // Copied so later pushes and pops on the caller's ancestry don't alter the stored
            // entry.
            AncestralShells newAncestry = new AncestralShells(ancestralShells);
            if (instance != 0)
            {
                newAncestry.PushCurrentInstance(instance);
            }
            BindingEntry entry = new BindingEntry { Ancestry = newAncestry, Binding = binding };
            if (!this.bindingTable.TryGetValue(shell, out list))
            {
                list = new List<BindingEntry>();
                list.Add(entry);
                this.bindingTable[shell] = list;
            }
            else
            {
                for (int i = 0; i < list.Count; i++)
                {
                    // An existing entry whose ancestry equals the top of the new one is replaced
                    // in place. For example, an entry stored under A.B is replaced by a new
                    // binding under X.A.B. Only the first such entry is replaced, and with no
                    // match the new entry is appended.
                    if (newAncestry.EqualitySubsetTestFromTop(list[i].Ancestry))
                    {
                        list[i] = entry;
                        return;
                    }
                }
                list.Add(entry);
            }
        }

        internal bool RemoveBinding(Shell shell)
        {
            if (shell != null)
            {
                List<BindingEntry> bindings;
                if (this.bindingTable.TryGetValue(shell, out bindings))
                {
                    // The list is emptied before the key is removed, so any code still holding
                    // this list sees no entries.
                    bindings.Clear();
                }

                return this.bindingTable.Remove(shell);
            }
            else
            {
                return false;
            }
        }
        #endregion
    }
}
