/*
 * A named navigation context holding an optional list of gate keys and its own per-shell table of
 * data bindings. The binding methods follow Container's rules. SetBinding stores a copy of the
 * ancestry with the instance pushed, replacing the first entry whose ancestry equals its top.
 * TryGetDataBinding briefly pushes the instance onto the caller's ancestry to find the first
 * matching entry. The key list is created lazily, and each key method treats a missing list as
 * empty.
 */
using System;
using System.Collections.Generic;
using Intel.DAL.Common.BinaryUtilities;

namespace Intel.DAL.Common.IState.Car
{
    [Serializable]
    public class NavContext : IStateContext
    {

        private string name;

        /// <summary>
        /// Null until a key is added or the three-argument constructor runs.
        /// </summary>
        private List<IStateGateKey> navKeys;

        internal Dictionary<Shell, List<BindingEntry>> bindingTable = new Dictionary<Shell, List<BindingEntry>>();

        public string Name
        {
            get { return this.name; }
        }

        public NavContext()
        {
            this.name = "";
        }

        public NavContext(string contextName)
        {
            this.name = contextName;
        }

        public NavContext(string contextName, IEnumerable<IStateGateKey> contextNavKeys)
        {
            this.name = contextName;
            this.navKeys = new List<IStateGateKey>(contextNavKeys);
        }

        internal bool TryGetDataBinding(Shell shell, int instance, AncestralShells tmpAncestry, out BindDescriptorDataStore dataBinding)
        {
            dataBinding = null;
            List<BindingEntry> bindingEntries;
            if (this.bindingTable.TryGetValue(shell, out bindingEntries))
            {
                // The push and pop bracket the scan, so the caller's ancestry is unchanged on
                // return; instance 0 skips both.
                if (instance != 0) //rather test bool instance sensitive outside loop
                {
                    tmpAncestry.PushCurrentInstance(instance);
                }

                foreach (var entry in bindingEntries)
                {
                    // The first match ends the scan; a binding that is not a
                    // BindDescriptorDataStore yields false.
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

        internal void SetBinding(Shell shell, int instance, AncestralShells ancestralShells, BindDescriptor binding)
        {
            List<BindingEntry> list;
            // Copied so the stored entry stays independent of the caller's later pushes and pops.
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
                    // The first entry whose ancestry equals the top of the new ancestry is
                    // overwritten; otherwise the new entry is appended.
                    if (newAncestry.EqualitySubsetTestFromTop(list[i].Ancestry))
                    {
                        list[i] = entry;
                        return;
                    }
                }
                list.Add(entry);
            }
        }

        #region IStateContext Members

        public void AddNavKey(IStateGateKey key)
        {
            if (this.navKeys == null)
            {
                this.navKeys = new List<IStateGateKey>(1);
            }
            navKeys.Add(key);
        }

        public void AddNavKeys(IEnumerable<IStateGateKey> keys)
        {
            // The first batch becomes the list directly, and later batches are appended.
            if (this.navKeys == null)
                this.navKeys = new List<IStateGateKey>(keys);
            else
                navKeys.AddRange(keys);
        }

        public bool RemoveNavKey(IStateGateKey key)
        {
            if (this.navKeys == null)
            {
                return false;
            }
            else
            {
                return navKeys.Remove(key);
            }
        }

        public void ClearNavKeys()
        {
            if (null != this.navKeys)
            {
                navKeys.Clear();
            }
        }

        public bool ContainsNavKey(IStateGateKey key)
        {
            if (this.navKeys == null)
            {
                return false;
            }
            else
            {
                return navKeys.Contains(key);
            }
        }


        #endregion

    }
}
