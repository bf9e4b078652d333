/*
 * Walks the children of a navigator's current shell one at a time, reusing one cloned navigator
 * that is re-entered into each child. The constructor takes two clones of the parent. parentNav
 * keeps the parent's binding, distribution and offset, and currentNav is reset from those before
 * every child entry. Position runs from -1 (before the first child) to Count (after the last), and
 * Current is null outside a successful move. The iterator is its own enumerator, so GetEnumerator
 * resets it and shares its position with any other enumeration of the same instance; the members
 * that would edit the list throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Intel.DAL.Common.BinaryUtilities;

namespace Intel.DAL.Common.IState.Car
{
    // child iterator for Car
    // If we end up needing this on the Snl side then it needs to move up to IState-land somewhere
    // That means a new interface that is needed for return values (because Car returns it)
    //    and the Snl iterator could return the "base" iterator like Car does

    [Serializable]
    public class ChildIterator : MarshalByRefObject, IStateNavIterator
    {
        /// <summary>
        /// Taken from the parent vertex's Children, or an empty list when that is null; every move
        /// locks on it.
        /// </summary>
        List<Shell> children;

        /// <summary>
        /// -1 means before the first child; a MoveNext past the end leaves it at Count.
        /// </summary>
        protected int currentPosition = -1;
        protected int currentOffset;
        protected Navigator currentNav;
        protected Navigator parentNav;

        public ChildIterator(Navigator parent)
        {
            // This clone of the caller's navigator holds the parent state that each child is
            // entered from, so later moves of the caller's navigator don't change it.
            parentNav = (Navigator)parent.Clone();

            // When the parent shell has bit indices but no binding yet, the binding is resolved
            // once here, so every child inherits it through parentNav.
            if (null != parentNav.currentShell.Properties.BitIndices && null == parentNav.currentBinding)
            {
                parentNav.RefreshCurrentBinding();
            }

            children = parent.currentShell.ShellVertex.Children;
            if (null == children)
            {
                children = new List<Shell>();
            }

            // currentNav starts at the first child but its shell is then cleared, so Current
            // returns null until a move succeeds.
            currentNav = (Navigator)parent.Clone();
            currentNav.MoveToFirstChild();
            currentNav.currentShell = null; //ensures automatic invalid semantic
        }

        public int CurrentPosition
        {
            get
            {
                return currentPosition;
            }
        }

        public bool MovePrev()
        {
            lock (children)
            {
                // Stepping below 0 parks the position at -1 and invalidates currentNav, so the
                // next MoveNext returns the first child.
                if (--currentPosition >= 0)
                {
                    // The binding, distribution and offset are reset to the parent's values before
                    // entering, because currentNav may still hold the previous child's state.
                    currentNav.currentBinding = parentNav.currentBinding;
                    currentNav.currentDistribution = parentNav.currentDistribution;
                    currentNav.currentOffset = parentNav.currentOffset;
                    children[currentPosition].EnterFromAbove(currentNav, 0);

                    return true;
                }
                else
                {
                    currentPosition = -1;
                    currentNav.currentShell = null; //ensures automatic invalid semantic
                    currentNav.currentBinding = null; // this also ensures "invalid" state

                    return false;
                }
            }
        }

        public virtual int Count
        {
            get { return children.Count; }
        }

        public bool IsEmpty
        {
            get { return 0 == children.Count; }
        }

        public IStateNav[] ToArray()
        {
            throw new NotImplementedException();
        }

        protected IStateNav[] MakeArray()
        {
            throw new NotImplementedException();
        }

        public List<IStateNav> ToList()
        {
            throw new NotImplementedException("no list yet...");
        }

        public void AppendNode(IStateNav node)
        {
            throw new NotSupportedException("Cannot add nodes to a child-base iterator --bad usage");
        }

        public void PrependNode(IStateNav node)
        {
            throw new NotSupportedException("Cannot add nodes to a child-base iterator --bad usage");
        }

        public bool RemoveNode(IStateNav node)
        {
            throw new NotSupportedException("Cannot remove nodes from a child-base iterator --bad usage");
        }

        public int RemoveAll(Predicate<IStateNav> victimNodePredicate)
        {
            throw new NotSupportedException("Cannot remove nodes from a child-base iterator --bad usage");
        }

        public void Clear()
        {
            throw new NotSupportedException("Cannot remove nodes from a child-base iterator --bad usage");
        }

        public void AppendNodes(IEnumerable<IStateNav> navs)
        {
            throw new NotSupportedException("Cannot add nodes to a child-base iterator --bad usage");
        }

        public bool MoveNextVertex()
        {
            return MoveNext();
        }

        #region IEnumerable<IStateNav> Members

        public IEnumerator<IStateNav> GetEnumerator()
        {
            // Returns this iterator after Reset, so two enumerations over the same instance share
            // one position.
            this.Reset();
            return this;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            this.Reset();
            return this;
        }

        #endregion IEnumerable<IStateNav> Members

        public IStateNav Current
        {
            // A null shell marks the before-first, after-last or failed-move state.
            get { return (this.currentNav.currentShell == null) ? null : this.currentNav; }
        }

        public void Dispose()
        {
        }

        object System.Collections.IEnumerator.Current
        {
            get { return Current; }
        }

        public bool MoveNext()
        {
            int count;
            lock (children)
            {
                count = children.Count;
                if (++currentPosition < count)
                {
                    // Same parent-state reset as in MovePrev, so each child is entered from the
                    // parent rather than from its sibling.
                    currentNav.currentBinding = parentNav.currentBinding;
                    currentNav.currentDistribution = parentNav.currentDistribution;
                    currentNav.currentOffset = parentNav.currentOffset;
                    children[currentPosition].EnterFromAbove(currentNav, 0);

                    return true;
                }
                else
                {
                    // For example, with 3 children the fourth call reaches position 3 and returns
                    // false; each later call bumps it to 4 and sets it back to 3.
                    currentPosition = count;
                    currentNav.currentShell = null; //ensures automatic invalid semantic
                    currentNav.currentBinding = null; // this also ensures "invalid" state

                    return false;
                }
            }
        }

        /// <summary>
        /// EXPERIMENTAL: do not use except for inserting code in representation
        /// </summary>
        /// <param name="name"></param>
        /// <param name="instance"></param>
        /// <returns></returns>
        public bool PeekNextNodeId(out string name, out int instance)
        {
            // Reads the next child's name and first instance without moving or entering it, and
            // unlike the moves it takes no lock.
            int nextPosition = this.currentPosition + 1;

            if (nextPosition < this.children.Count)
            {
                name = children[nextPosition].Name;
                instance = children[nextPosition].Instances.First;
                return true;
            }
            else
            {
                name = null;
                instance = 0;
                return false;
            }
        }

        public bool MoveTo(int newposition)
        {
            int count;
            lock (children)
            {
                count = children.Count;
                // An out-of-range target invalidates currentNav but leaves currentPosition
                // unchanged, so a later MoveNext continues from the old position.
                if (newposition < count && newposition >= 0)
                {
                    currentNav.currentBinding = parentNav.currentBinding;
                    currentNav.currentDistribution = parentNav.currentDistribution;
                    currentNav.currentOffset = parentNav.currentOffset;
                    children[newposition].EnterFromAbove(currentNav, 0);
                    this.currentPosition = newposition;
                    return true;
                }
                else
                {
                    currentNav.currentShell = null; //ensures automatic invalid semantic
                    currentNav.currentBinding = null; // this also ensures "invalid" state

                    return false;
                }
            }
        }

        public bool MoveNext(ValuePredicate predicate)
        {
            // Only a single ascending index range is handled, and only when the parent already has
            // a binding; every other case throws NotSupportedException.
            if (1 == predicate.Indices.RangeCount && predicate.Indices.IsAscending) //ready to support standard Read()-able case
            {
                if (parentNav.HasBinding)
                    return this.MoveNextAlreadyBound(predicate);
                else
                    throw new NotSupportedException("MoveNext() with predicate does not yet support having a parent without a binding");
            }
            throw new NotSupportedException("MoveNext() with predicate does not yet support a Read with distribution right now");
        }

        bool MoveNextAlreadyBound(ValuePredicate predicate)
        {
            // Advances until a child passes the predicate; when none does, the iterator ends past
            // the last child, as after a plain MoveNext that returned false.
            while (this.MoveNext())
            {
                if (currentNav.Test(predicate))
                {
                    return true;
                }
            }
            return false;
        }

        public void Reset()
        {
            lock (children)
            {
                currentPosition = -1;
                currentNav.currentShell = null; //ensures automatic invalid semantic
                currentNav.currentBinding = null; // this also ensures "invalid" state
            }
        }

    
    }
}
