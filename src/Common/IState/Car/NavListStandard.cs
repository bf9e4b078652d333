/*
 * Holds an ordered list of IStateNav objects and offers two ways over it. NavIterator is a
 * lockable cursor whose position starts at -1; MoveNext and MovePrev keep it between -1 and Count.
 * NavListStandard selects, searches and indexes navs by SNL text, ValuePredicate, IStatePredicate
 * or a masked custom id. NavListStandard.CreateIteratorAt hands its own List to the NavIterator
 * constructor that keeps the given List, so the iterator and the nav list share one backing list
 * and additions through either are seen by both. The Select methods and some FindAllIndices
 * overloads treat an end index of -1 as the last nav and scan backwards when start is greater than
 * end.
 */
namespace Intel.DAL.Common.IState.Car
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using Intel.DAL.Common.IState.Snl;
    using BinaryUtilities;

    /// <summary>
    /// A NavIterator that implements the IEnumerable interface.
    /// </summary>
    [Serializable]
    public class NavIterator : MarshalByRefObject, IStateNavIterator, IEnumerable<IStateNav>, IEnumerator<IStateNav>
    {
        #region public data
        /// <summary>
        /// THIS MUST NEVER BE NULL.
        /// </summary>
        private List<IStateNav> list;
        /// <summary>
        /// Cursor index into list: -1 means before the first nav and list.Count means past the
        /// last. MoveNext and MovePrev clamp to these bounds, but MoveTo stores whatever value it
        /// is given.
        /// </summary>
        private int position = -1;
        #endregion public data

        #region constructors
        public NavIterator()
        {
            this.list = new List<IStateNav>();
        }

        public NavIterator(IEnumerable<IStateNav> navs)
        {
            // Copies the sequence into a new list, so later changes to the caller's collection are
            // not seen by this iterator.
            this.list = new List<IStateNav>(navs);
        }

        public NavIterator(List<IStateNav> navs)
        {
            // Keeps the caller's list itself rather than a copy. NavListStandard.CreateIteratorAt
            // uses this overload, so appending, prepending or removing through the iterator
            // changes the owning nav list too.
            this.list = navs;
        }
        #endregion constructors

        #region overrides
        public override string ToString()
        {
            return DebugText();
        }

        /// <summary>
        /// Builds text such as "[3] (b) a  *b  c  ": the count, the Current id or (null), then
        /// every id, with a star before each entry that is the same object as Current. Current
        /// takes the same lock again, which Monitor allows on the holding thread.
        /// </summary>
        private string DebugText()
        {
            StringBuilder b = new StringBuilder();
            lock (this.list)
            {
                b.AppendFormat("[{0}] ", list.Count);

                if (Current == null)
                {
                    b.Append("(null) ");
                }
                else
                {
                    b.Append("(").Append(Current.Id).Append(") ");
                }

                foreach (IStateNav n in list)
                {
                    //since iterator points not necessarily at current navigator, just some other
                    if (n == Current) b.Append("*");
                    b.Append(n.Id).Append("  ");
                }
            }
            return b.ToString();
        }
        #endregion overrides

        #region public interface
        /// <summary>
        /// Does an isValid check first and returns null if invalid.
        /// </summary>
        public IStateNav Current
        {
            get
            {
                /* Handle empty Lists here will go through properly, 
                 * returning null if empty or indexOutofBounds.
                 * Locking sufficient to ensure thread couldn't be in middle of traversing next
                 * when Prev is being determined.
                 */
                lock (this.list)
                {
                    // Position -1 before the first MoveNext, Count after the last one, and any
                    // value MoveTo stored beyond the list all come back as null here.
                    return (position >= 0 && position < list.Count) ? list[position] : null;
                }
            }
        }

        /// <summary>
        /// Raw position with no range check, so it may be -1, Count, or anything MoveTo stored.
        /// </summary>
        public int CurrentPosition
        {
            get
            {
                return this.position;
            }
        }

        public bool MoveNext()
        {
            bool r = false;
            lock (this.list)
            {
                // Once past the end the position is pinned at Count, so repeated calls keep
                // returning false and a following MovePrev lands on the last nav. Example: with 2
                // navs, successive calls give positions 0 (true), 1 (true), 2 (false), 2 (false).
                position++;
                r = position < list.Count;
                if (!r) position = list.Count;
            }
            return r;
        }

        /// <summary>
        /// Reports the name and instance of the nav after the cursor without moving it. From
        /// position -1 this is the first nav; at or past the last nav it returns false with null
        /// and 0.
        /// </summary>
        public bool PeekNextNodeId(out string name, out int instance)
        {
            int p = position + 1;
            if (p < list.Count)
            {
                name = list[p].Name;
                instance = list[p].Instance;
                return true;
            }
            else
            {
                name = null;
                instance = 0;
                return false;
            }
        }

        public bool MoveNextVertex()
        {
            throw new NotImplementedException();
        }

        public bool MoveTo(int newposition)
        {
            bool r = false;
            lock (this.list)
            {
                r = newposition < list.Count && newposition >= 0;
                // The position is stored even when the result is false. For example, after
                // MoveTo(10) on a 3-nav list, Current is null and the next MoveNext goes to 11 and
                // then clamps to 3.
                position = newposition;
            }
            return r;
        }

        /// <summary>
        /// Return true if prev node exists within list, else false.
        /// Will at most move back one position.
        /// </summary>
        public bool MovePrev()
        {
            bool r = false;

            lock (this.list)
            {
                // From 0 this goes to -1 and returns false; any lower value is pinned at -1, so
                // the cursor never sits further before the start.
                position--;
                r = position >= 0;
                if (!r) position = -1;
            }
            return r;
        }

        /// <summary>
        /// Returns list count.
        /// </summary>
        public int Count
        {
            get
            {
                lock (this.list)
                {
                    return list.Count;
                }
            }
        }

        public bool IsEmpty
        {
            get
            {
                return list.Count <= 0;
            }
        }

        /// <summary>
        /// Indexes the list directly, so an index outside 0..Count-1 throws
        /// ArgumentOutOfRangeException. The cursor position is left untouched.
        /// </summary>
        public IStateNav GetNavAt(int index)
        {
            return list[index];
        }

        public IStateNav[] ToArray()
        {
            // Returns a new array, so later changes to the list do not affect it, though it holds
            // the same nav objects.
            return list.ToArray();
        }

        public void Clear()
        {
            this.list.Clear();
            // Resetting after the clear puts the cursor back at -1, so Current returns null and
            // the next MoveNext starts at index 0 of whatever is added later.
            this.Reset();
        }

        public void AppendNodes(IEnumerable<IStateNav> navs)
        {
            this.list.AddRange(navs);
        }
        #endregion public interface

        internal void Add(IStateNav nav)
        {
            lock (this.list)
            {
                this.list.Add(nav);
            }
        }

        #region IEnumerable interface
        public void Dispose()
        {
            //does nothing, but doesn't hurt
        }

        object System.Collections.IEnumerator.Current
        {
            get
            {
                return this.Current;
            }
        }

        public void Reset()
        {
            lock (this.list)
            {
                position = -1;
            }
        }

        public System.Collections.Generic.IEnumerator<Intel.DAL.Common.IState.IStateNav> GetEnumerator()
        {
            // Resets the cursor and returns this same object rather than a fresh enumerator. A
            // foreach therefore restarts the shared cursor, and two loops over one iterator at the
            // same time move the same position.
            Reset();
            return this;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            Reset();
            return this;
        }
        #endregion

        public void AppendNode(IStateNav node)
        {
            this.list.Add(node);
        }

        public void PrependNode(IStateNav node)
        {
            // Inserting at 0 shifts every nav up by one while position stays the same. Afterwards
            // Current is the nav that used to sit one before it, or the new node when the cursor
            // was at 0.
            this.list.Insert(0, node);
        }

        public bool RemoveNode(IStateNav node)
        {
            // Removes only the first nav equal to node and reports whether one was found; the
            // cursor position is not adjusted.
            return this.list.Remove(node);
        }

        public int RemoveAll(Predicate<IStateNav> victimNodePredicate)
        {
            // Returns the number of navs that matched the predicate and were removed.
            return this.list.RemoveAll(victimNodePredicate);
        }

        internal void AddNavigators(List<Navigator> pList)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Wraps a list of navs with range-checked indexing, predicate selection and index searches.
    /// Every Select returns a new NavListStandard over a newly built list.
    /// </summary>
    public class NavListStandard : MarshalByRefObject, IStateNavList, IEnumerable<IStateNav>
    {
        private List<IStateNav> navigators;

        public NavListStandard(List<IStateNav> navigators)
        {
            // Keeps the given list itself, so changes the caller makes to it show up here.
            this.navigators = navigators;
        }

        public NavListStandard()
        {
            this.navigators = new List<IStateNav>();
        }

        public void AddNavigator(Navigator nav)
        {
            this.navigators.Add(nav);
        }

        /// <summary>
        /// Leaves the iterator one before index, so its next MoveNext lands on index: for index 3
        /// it calls MoveNext three times and ends at position 2. Index 0 or any negative index
        /// leaves it at -1, index equal to Count is accepted with position Count-1, and anything
        /// larger throws.
        /// </summary>
        public IStateNavIterator CreateIteratorAt(int index)
        {
            NavIterator i = new NavIterator(this.navigators);
            for (int j = 0; j < index; j++)
            {
                if (!i.MoveNext()) throw new Exception("Could not position iterator at given index: " + index);
            }

            return i;
        }

        /// <summary>
        /// Returns a new <see cref="IStateNav"/> of the first nav in the list. This is an unpositioned IStateNav.
        /// </summary>
        public IStateNav CreateMovableNav()
        {
            // Clones the first nav, so an empty list throws ArgumentOutOfRangeException. The clone
            // is independent of the list and is the nav MoveNavTo expects.
            return this.navigators[0].Clone();
        }

        /// <param name="nav">Unpositioned movable nav CreateMovableNav()</param>
        public void MoveNavTo(IStateNav nav, int index)
        {
            Navigator nn = nav as Navigator;
            if (nn == null) throw new ArgumentException("Movable nav is null or not NavList movable --call CreateMovableNav off this list!");
            // Only a Navigator passes the check above; it is then handed the nav at index through
            // Become. The error text gives the valid range from high to low, e.g. "index 7 out of
            // range (4:0)" for 5 navs.
            if (index >= 0 && index < this.navigators.Count)
                nn.Become(this.navigators[index] as Navigator);
            else throw new IndexOutOfRangeException("index " + index + " out of range (" + (this.navigators.Count - 1).ToString() + ":0)");
        }

        public int Count
        {
            get
            {
                return this.navigators.Count;
            }
        }

        public IStateNav GetNavAt(int index)
        {
            if (index >= 0 && index < this.navigators.Count) return this.navigators[index];
            else throw new IndexOutOfRangeException("index " + index + " out of range (" + (this.navigators.Count - 1).ToString() + ":0)");
        }

        public IStateNavList Select(string snlPredicate, int startIndex, int endIndex)
        {
            // Only -1 is replaced by the last index; other negative values are kept as they are.
            if (endIndex == -1) endIndex = this.navigators.Count - 1;

            List<IStateNav> navs = new List<IStateNav>();
            // The predicate is parsed once, and the same tokens are tested against every nav in
            // the range.
            SnlToken[] tokens = GetTokens(snlPredicate);

            // When start is greater than end the scan runs backwards and matches are added in scan
            // order. Start 5 and end 2 test 5, 4, 3, 2, so the result lists matches from high to
            // low index.
            if (startIndex <= endIndex)
            {
                for (int index = startIndex; index <= endIndex; index++)
                {
                    // An exception from indexing or testing one nav skips that nav. A range
                    // running past the list end therefore gives a shorter result instead of an
                    // error.
                    try
                    {
                        IStateNav nav = this.navigators[index];
                        if (SnlParser.TestPredicate(nav, tokens))
                        {
                            // Clones go into the result, so the returned list does not share nav
                            // objects with this one.
                            navs.Add(nav.Clone());
                        }
                    }
                    catch
                    {
                    }
                }
            }
            else
            {
                for (int index = startIndex; index >= endIndex; index--)
                {
                    try
                    {
                        IStateNav nav = this.navigators[index];
                        if (SnlParser.TestPredicate(nav, tokens))
                        {
                            navs.Add(nav.Clone());
                        }
                    }
                    catch
                    {
                    }
                }
            }
            return new NavListStandard(navs);

        }

        private SnlToken[] GetTokens(string snlPredicate)
        {
            SnlPredicateParser p = new SnlPredicateParser();
            // The predicate text is wrapped in double quotes before it reaches parsePredicate.
            snlPredicate = "\"" + snlPredicate + "\"";
            return p.parsePredicate(snlPredicate);
        }

        /// <summary>
        /// Same range and direction rules as the SNL Select, but with no exception handling, so an
        /// index outside the list throws ArgumentOutOfRangeException.
        /// </summary>
        public IStateNavList Select(ValuePredicate valuePredicate, int startIndex, int endIndex)
        {
            if (endIndex == -1) endIndex = this.navigators.Count - 1;
            List<IStateNav> navs = new List<IStateNav>();
            if (startIndex <= endIndex)
            {
                for (int index = startIndex; index <= endIndex; index++)
                {
                    if (this.navigators[index].Test(valuePredicate))
                        navs.Add(this.navigators[index].Clone());
                }
            }
            else
            {
                for (int index = startIndex; index >= endIndex; index--)
                {
                    if (this.navigators[index].Test(valuePredicate))
                        navs.Add(this.navigators[index].Clone());
                }
            }
            return new NavListStandard(navs);
        }

        /// <summary>
        /// Each nav is checked by testNav against the predicates stored under its masked custom id.
        /// Unlike the other Select overloads, the matched navs are added themselves rather than
        /// cloned, so the result shares objects with this list. Any exception during a test skips
        /// that nav.
        /// </summary>
        public IStateNavList SelectWithCustomId(Dictionary<int, List<ValuePredicate>> valuePredicates, int customIdMask, int startIndex, int endIndex)
        {
            if (endIndex == -1) endIndex = this.navigators.Count - 1;
            List<IStateNav> navs = new List<IStateNav>();
            if (startIndex <= endIndex)
            {
                for (int index = startIndex; index <= endIndex; index++)
                {
                    try {
                        if (testNav(this.navigators[index],valuePredicates, customIdMask))
                        {
                            navs.Add(this.navigators[index]);
                        }
                    } catch 
                    {
                    }
                }
            }
            else
            {
                for (int index = startIndex; index >= endIndex; index--)
                {
                    try {
                        if (testNav(this.navigators[index],valuePredicates, customIdMask))
                        {
                            navs.Add(this.navigators[index]);
                        }
                    } catch
                    {
                    }
                }
            }
            return new NavListStandard(navs);
        }
        
        /// <summary>
        /// Searches strictly after fromIndex, so pass -1 to start at index 0; any negative endIndex
        /// means the last nav. Returns the first matching index, or -1 when none match; navs whose
        /// test throws are skipped.
        /// </summary>
        public int FindIndexNext(string snlPredicate, int fromIndex, int endIndex)
        {
            if (endIndex < 0) endIndex = this.navigators.Count - 1;
            SnlToken[] tokens = GetTokens(snlPredicate);

            for (int index = fromIndex + 1; index <= endIndex; index++)
            {
                try
                {
                    if (SnlParser.TestPredicate(this.navigators[index], tokens))
                    {
                        return index;
                    }
                }
                catch
                {
                }
            }
            return -1;
        }

        /// <summary>
        /// Same search as the SNL form, with the test done by the nav's Test against a
        /// ValuePredicate.
        /// </summary>
        public int FindIndexNext(ValuePredicate valuePredicate, int fromIndex, int endIndex)
        {
            if (endIndex < 0) endIndex = this.navigators.Count - 1;
            for (int index = fromIndex + 1; index <= endIndex; index++)
            {
                try
                {
                    if (this.navigators[index].Test(valuePredicate))
                    {
                        return index;
                    }
                }
                catch
                {
                }
            }
            return -1;
        }

        public int FindIndexPrev(string snlPredicate, int fromIndex, int endIndex)
        {
            // Searches strictly before fromIndex, down to endIndex inclusive. A negative fromIndex
            // becomes Count, so the scan starts at the last nav, and a negative endIndex becomes
            // 0. Example: fromIndex 4 and endIndex 1 test 3, 2, 1 and return the first hit.
            if (endIndex < 0) endIndex = 0;
            if (fromIndex < 0) fromIndex = this.navigators.Count;
            SnlToken[] tokens = GetTokens(snlPredicate);
            for (int index = fromIndex - 1; index >= endIndex; index--)
            {
                try
                {
                    if (SnlParser.TestPredicate(this.navigators[index], tokens))
                    {
                        return index;
                    }
                }
                catch
                {
                }
            }
            return -1;
        }

        public int FindIndexPrev(ValuePredicate valuePredicate, int fromIndex, int endIndex)
        {
            // ValuePredicate counterpart of the backward SNL search, with the same defaults and
            // the same skipping of navs whose test throws.
            if (endIndex < 0) endIndex = 0;
            if (fromIndex < 0) fromIndex = this.navigators.Count;
            for (int index = fromIndex - 1; index >= endIndex; index--)
            {
                try
                {
                    if (this.navigators[index].Test(valuePredicate))
                    {
                        return index;
                    }
                }
                catch
                {
                }
            }
            return -1;
        }

        public List<int> FindAllIndices(string snlPredicate, int startIndex, int endIndex)
        {
            List<int> indices = new List<int>();
            
            // Forward only: when startIndex is greater than endIndex nothing is tested and the
            // list comes back empty. A negative endIndex means the last nav, and indices whose
            // test throws are left out.
            SnlToken[] tokens = GetTokens(snlPredicate);
            
            if (endIndex < 0) endIndex = this.navigators.Count - 1;
            for (int index = startIndex; index <= endIndex; index++)
            {
                try
                {
                    if (SnlParser.TestPredicate(this.navigators[index], tokens))
                    {
                        indices.Add(index);
                    }
                }
                catch
                {
                }
            }
            return indices;
        }

        public List<int> FindAllIndices(ValuePredicate valuePredicate, int startIndex, int endIndex)
        {
            // Only -1 is replaced by the last index here. A start above the end scans backwards
            // and returns indices in descending order; with no exception handling, out-of-range
            // indices throw.
            if (endIndex == -1) endIndex = this.navigators.Count - 1;

            List<int> indices = new List<int>();
            if (startIndex <= endIndex)
            {
                for (int index = startIndex; index <= endIndex; index++)
                {
                    if (this.navigators[index].Test(valuePredicate))
                        indices.Add(index);
                }
            }
            else
            {
                for (int index = startIndex; index >= endIndex; index--)
                {
                    if (this.navigators[index].Test(valuePredicate))
                        indices.Add(index);
                }
            }
            return indices;
        }

        /// <summary>
        /// Reports that this list offers no asynchronous calling; the property is virtual, so
        /// derived classes may override it.
        /// </summary>
        public virtual bool SupportsAsyncCalling
        {
            get
            {
                return false;
            }
        }

        public virtual void Select(string snl, out IAsyncStatus<IStateNavList> status)
        {
            throw new NotImplementedException();
        }

        public virtual void Select(ValuePredicate valuePredicate, out IAsyncStatus<IStateNavList> status)
        {

            throw new NotImplementedException();
        }

        public virtual void FindIndexNext(string snl, int fromIndex, int endIndex, out IAsyncStatus<int> status)
        {

            throw new NotImplementedException();
        }

        public virtual void FindIndexNext(ValuePredicate valuePredicate, int fromIndex, int endIndex, out IAsyncStatus<int> status)
        {

            throw new NotImplementedException();
        }

        public virtual void FindIndexPrev(string snl, int fromIndex, int endIndex, out IAsyncStatus<int> status)
        {

            throw new NotImplementedException();
        }

        public virtual void FindIndexPrev(ValuePredicate valuePredicate, int fromIndex, int endIndex, out IAsyncStatus<int> status)
        {

            throw new NotImplementedException();
        }

        public virtual void FindAllIndices(string snl, int startIndex, int endIndex, out IAsyncStatus<List<int>> results)
        {

            throw new NotImplementedException();
        }

        public virtual void FindAllIndices(ValuePredicate valuePredicate, int startIndex, int endIndex, out IAsyncStatus<List<int>> results)
        {

            throw new NotImplementedException();
        }

        /// <summary>
        /// Index counterpart of SelectWithCustomId, with the same direction rules; indices whose
        /// test throws are left out.
        /// </summary>
        public List<int> FindAllIndicesWithCustomId(Dictionary<int, List<ValuePredicate>> valuePredicates, int customIdMask, int startIndex, int endIndex)
        {
            List<int> indices = new List<int>();
            if (endIndex == -1) endIndex = this.navigators.Count - 1;
            if (startIndex <= endIndex)
            {
                for (int index = startIndex; index <= endIndex; index++)
                {
                    try {
                        if(testNav(this.navigators[index], valuePredicates, customIdMask))
                        {
                            indices.Add(index);
                        } }
                    catch 
                    {
                    }
                }
            }
            else
            {
                for (int index = startIndex; index >= endIndex; index--)
                {
                    try {
                    if (testNav(this.navigators[index], valuePredicates, customIdMask))
                    {
                        indices.Add(index);
                    } }
                    catch {
                    }
                }
            }
            return indices;

        }

        public IEnumerator<IStateNav> GetEnumerator()
        {
            // Hands out the backing list's own enumerator, so adding or removing navs during a
            // foreach makes the enumerator throw InvalidOperationException.
            return this.navigators.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.navigators.GetEnumerator();
        }

        internal static bool testNav(IStateNav nav, IDictionary<int, List<ValuePredicate>> valuePredicates, int customIdMask)
        {
            // Masks the nav's CustomId to choose a predicate list; the nav passes if any predicate
            // in that list passes. Example: CustomId 0x1234 with mask 0xFF00 gives key 0x1200. A
            // missing key, a null list or an empty list all give false.
            int key = nav.CustomId & customIdMask;
            List<ValuePredicate> predicateList;

            if (valuePredicates.TryGetValue(key, out predicateList) && predicateList != null)
            {
                foreach (var valuePredicate in predicateList)
                {
                    if (nav.Test(valuePredicate))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public IStateNavList Select(IStatePredicate predicate, int startIndex, int endIndex)
        {
            // Rejects a null predicate up front. Otherwise it follows the ValuePredicate Select:
            // -1 end means last, a start above the end scans backwards, clones are returned, and
            // bad indices throw.
            if (predicate == null) 
                throw new ArgumentNullException("predicate");

            if (endIndex == -1) 
                endIndex = this.navigators.Count - 1;

            var navs = new List<IStateNav>();

            if (startIndex <= endIndex)
            {
                for (int index = startIndex; index <= endIndex; index++)
                {
                    var nav = this.navigators[index];
                    if (predicate.Test(nav))
                        navs.Add(nav.Clone());
                }
            }
            else
            {
                for (int index = startIndex; index >= endIndex; index--)
                {
                    var nav = this.navigators[index];
                    if (predicate.Test(nav))
                        navs.Add(nav.Clone());
                }
            }

            return new NavListStandard(navs);
        }

        public int FindIndexNext(IStatePredicate predicate, int fromIndex, int endIndex)
        {
            // The scan starts after fromIndex and stops at endIndex, where a negative value means
            // the last nav. There is no exception handling around the test.
            if (predicate == null) throw new ArgumentNullException("predicate");
            if (endIndex < 0) endIndex = this.navigators.Count - 1;

            for (int index = fromIndex + 1; index <= endIndex; index++)
            {
                if (predicate.Test(this.navigators[index]))
                {
                    return index;
                }
            }

            return -1;
        }

        public int FindIndexPrev(IStatePredicate predicate, int fromIndex, int endIndex)
        {
            if (predicate == null) throw new ArgumentNullException("predicate");
            // Same defaults as the other FindIndexPrev overloads: a negative endIndex stops at 0,
            // and a negative fromIndex starts the scan at the last nav.
            if (endIndex < 0) endIndex = 0;
            if (fromIndex < 0) fromIndex = this.navigators.Count;

            for (int index = fromIndex - 1; index >= endIndex; index--)
            {
                if (predicate.Test(this.navigators[index]))
                {
                    return index;
                }
            }

            return -1;
        }

        public List<int> FindAllIndices(IStatePredicate predicate, int startIndex, int endIndex)
        {
            if (predicate == null) throw new ArgumentNullException("predicate");
            List<int> indices = new List<int>();
            
            // Forward only, like the SNL FindAllIndices; a start above the end returns an empty
            // list.
            if (endIndex < 0) endIndex = this.navigators.Count - 1;
            for (int index = startIndex; index <= endIndex; index++)
            {
                if (predicate.Test(this.navigators[index]))
                {
                    indices.Add(index);
                }
            }

            return indices;
        }

        public void Select(IStatePredicate predicate, int startIndex, int endIndex, out IAsyncStatus<IStateNavList> status)
        {
            throw new NotImplementedException();
        }

        public void FindIndexNext(IStatePredicate predicate, int fromIndex, int endIndex, out IAsyncStatus<int> status)
        {
            throw new NotImplementedException();
        }

        public void FindIndexPrev(IStatePredicate predicate, int fromIndex, int endIndex, out IAsyncStatus<int> status)
        {
            throw new NotImplementedException();
        }

        public void FindAllIndices(IStatePredicate predicate, int startIndex, int endIndex, out IAsyncStatus<List<int>> status)
        {
            throw new NotImplementedException();
        }
    }
}
