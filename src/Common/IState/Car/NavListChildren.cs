/*
 * Presents the child shells of one navigator position as an indexed list. The constructor captures
 * four things that every later lookup reuses: a copy of the parent navigator, the parent vertex's
 * child list, the ancestry seen from the first child, and the container. Searches and selections
 * build one movable navigator. For each index they reset it to the parent's binding, offset and
 * distribution, enter that child, and test it against an SNL predicate string or an
 * IStatePredicate. Matches come back as indices, or as clones gathered into a NavListStandard.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Intel.DAL.Common.IState;
using Intel.DAL.Common.IState.Snl;
using Intel.DAL.Common.BinaryUtilities;
using Intel.DAL.Common.Utils;

namespace Intel.DAL.Common.IState.Car
{
  public class NavListChildren : MarshalByRefObject, IStateNavList
  {
    /// <summary>
    /// Working copy of the parent navigator; its binding, offset and distribution are the base that
    /// every MoveNavTo restores before entering a child.
    /// </summary>
    internal Navigator parent;
    /// <summary>
    /// The parent vertex's own child list, held by reference, or a fresh empty list when the vertex
    /// has none; Count and every range check read it.
    /// </summary>
    List<Shell> children;
    /// <summary>
    /// Ancestry as seen from a navigator standing on the first child; GetNavAt hands it to each new
    /// Navigator, and CreateMovableNav copies it.
    /// </summary>
    AncestralShells ancestry; // The root really needs to hold this.
    Container container; // Same...

    public NavListChildren(IStateNav parentNav) 
    { 
      // The binding is refreshed on the clone, not on the caller's navigator; a clone that isn't a
      // Navigator gives null and the constructor throws.
      parent = parentNav.Clone() as Navigator;
      if (parent != null)
        parent.RefreshCurrentBinding();
      if (parent == null)
        throw new Exception("NavListChildren passed a null or non-CAR parentNavigator");
      // Go for broke instead of trying to see if it's already null
      this.children = parent.currentShell.ShellVertex.Children ?? new List<Shell>();

      // A separate copy steps to the first child so the captured ancestry is the one a child sees,
      // while parent stays on the parent node.
      Navigator tempnav = parent.Clone() as Navigator;
      tempnav.MoveToFirstChild();
      this.ancestry = tempnav.currentAncestry; // to make it shorter.

      container = parent.Container as Container;
    }

    public IStateNavIterator CreateIteratorAt(int index) 
    { 
      // Positions the iterator by calling MoveNext index times and throws as soon as MoveNext
      // reports no further child.
      ChildIterator ret = new ChildIterator(parent);
      for (int i = 0; i < index; i++)
      {
        if (!ret.MoveNext())
          throw new Exception("Could not position iterator at given index: " + index);
      }
      return ret;
    }

    public int Count 
    { 
      get { return children.Count; } 
    }

    public IStateNav GetNavAt(int index) 
    { 
      if (index >= 0 && index < children.Count)
      {
        // Each call builds a new Navigator on the child at instance 0, sharing this list's
        // ancestry and container.
        return new Navigator(children[index], ancestry, 0) { Container = this.container };
      }
      throw new Exception("index " + index + " out of range (" + (children.Count - 1).ToString() + ":0)");
    }

    public void MoveNavTo(IStateNav nav, int index) 
    { 
      if (index >= 0 && index < children.Count)
      {
        // Only navigators created by CreateMovableNav are accepted.
        NavigatorNavListMovable movableNav = nav as NavigatorNavListMovable;
        if (movableNav == null)
          throw new ArgumentException("Movable nav is null or not NavList movable --call CreateMovableNav!");
        // The parent's state must be restored first because EnterFromAbove adds the child's offset
        // to currentOffset. With a parent offset of 100, entering a child at 8 gives 108, and a
        // later move to a child at 16 gives 116; without the reset it would give 124.
        movableNav.currentBinding = parent.currentBinding;
        movableNav.currentDistribution = parent.currentDistribution;
        movableNav.currentOffset = parent.currentOffset;
        children[index].EnterFromAbove(movableNav, 0);
        return;
      }
      throw new Exception("index " + index + " out of range (" + (children.Count - 1).ToString() + ":0)");
    }

    private void ValidateStartEnd(ref int startIndex, ref int endIndex)
    {
      // A negative endIndex means the last child, and so does a negative startIndex, which makes
      // Select walk backward. With 5 children, (-1, 0) becomes (4, 0) and (-1, -1) becomes (4, 4).
      if (endIndex < 0)
        endIndex = this.children.Count - 1;
      else if (endIndex >= this.children.Count)
        throw new IndexOutOfRangeException("endIndex " + endIndex + " exceeds child count " + children.Count);
      if (startIndex < 0)
        startIndex = this.children.Count - 1; // searching in reverse...
      else if (startIndex >= this.children.Count)
        throw new IndexOutOfRangeException("startIndex " + startIndex + " exceeds child count " + children.Count);
    }

    private void ValidateFromEndNext(int fromIndex, ref int endIndex)
    {
      // fromIndex is exclusive, so -1 lets the search begin at child 0; a negative endIndex means
      // the last child. With 5 children, (-1, -1) tests 0 through 4 and (2, 3) tests only 3.
      if (endIndex < 0)
        endIndex = this.children.Count - 1;
      else if (endIndex >=  this.children.Count) // allow misses
        throw new IndexOutOfRangeException("endIndex " + endIndex + " exceeds child count " + children.Count);
      if (fromIndex < -1 || fromIndex >=  this.children.Count) // allowing missing at the beginning of the search
        throw new IndexOutOfRangeException("Invalid fromIndex " 
          + fromIndex
          + " does not fit in child count " + children.Count);
    }

    private void ValidateFromEndPrev(ref int fromIndex, int endIndex)
    {
      // A negative fromIndex becomes Count, so the downward search starts at the last child;
      // endIndex is inclusive and must name a real child. With 5 children, (-1, 0) tests 4 down to
      // 0 and (3, 1) tests 2 and 1.
      if (fromIndex < 0)
        fromIndex = children.Count;
      else if (fromIndex >= children.Count)
        throw new IndexOutOfRangeException("Invalid fromIndex " 
          + fromIndex
          + " exceeds child count " + children.Count);
      if (endIndex < 0 || endIndex >= children.Count)
        throw new IndexOutOfRangeException("Invalid endIndex " 
          + endIndex
          + " does not fit in child count " + children.Count);
    }

    public IStateNav CreateMovableNav()
    {
      NavigatorNavListMovable ret = this.parent.CloneAsNavListMovable();
      // Each movable nav gets its own copy of the ancestry rather than the object shared by
      // GetNavAt.
      ret.currentAncestry = this.ancestry.Copy();
      return ret;
    }

    public IStateNavList Select(string snlPredicate, int startIndex, int endIndex) 
    { 
      ValidateStartEnd(ref startIndex, ref endIndex);
      List<IStateNav> results = new List<IStateNav>();
      // The predicate is parsed once, and the same tokens are reused for every child tested.
      SnlToken[] predicateTokens = this.GetTokens(snlPredicate);
      // One nav is moved across all children, so each match is cloned before it is stored; storing
      // cur itself would leave every entry pointing at the last child visited.
      IStateNav cur = this.CreateMovableNav();
      // The direction follows the validated bounds: a start above the end walks downward, and
      // matches are returned in that order.
      if (startIndex <= endIndex)
      {
        for (int i = startIndex; i <= endIndex; i++)
        {
          this.MoveNavTo(cur, i);
          if (SnlParser.TestPredicate(cur, predicateTokens))
            results.Add(cur.Clone());
        }
      }
      else
      {
        for (int i = startIndex; i >= endIndex; i--)
        {
          this.MoveNavTo(cur, i);
          if (SnlParser.TestPredicate(cur, predicateTokens))
            results.Add(cur.Clone());
        }
      }
      return new NavListStandard(results);
    }

    private SnlToken[] GetTokens(string snlPredicate)
    {
      SnlPredicateParser parser = new SnlPredicateParser();
      snlPredicate = "\"" + snlPredicate + "\"";
      return parser.parsePredicate(snlPredicate);
    }

    /// <summary>
    /// Returns the first match strictly after fromIndex, up to endIndex inclusive, or -1 when none
    /// matches.
    /// </summary>
    public int FindIndexNext(string snlPredicate, int fromIndex, int endIndex) 
    { 
      this.ValidateFromEndNext(fromIndex, ref endIndex);
      SnlToken[] predicateTokens = this.GetTokens(snlPredicate);
      IStateNav cur = this.CreateMovableNav();
      for (int i = fromIndex + 1; i <= endIndex; i++)
      {
        this.MoveNavTo(cur, i);
        if (SnlParser.TestPredicate(cur, predicateTokens))
          return i;
      }
      return -1;
    }

    /// <summary>
    /// Returns the nearest match strictly below fromIndex, down to endIndex inclusive, or -1 when
    /// none matches.
    /// </summary>
    public int FindIndexPrev(string snlPredicate, int fromIndex, int endIndex) 
    { 
      this.ValidateFromEndPrev(ref fromIndex, endIndex);
      SnlToken[] predicateTokens = this.GetTokens(snlPredicate);
      IStateNav cur = this.CreateMovableNav();
      for (int i = fromIndex - 1; i >= endIndex; i--)
      {
        this.MoveNavTo(cur, i);
        if (SnlParser.TestPredicate(cur, predicateTokens))
          return i;
      }
      return -1;
    }

    public List<int> FindAllIndices(string snlPredicate, int startIndex, int endIndex) 
    { 
      ValidateStartEnd(ref startIndex, ref endIndex);
      List<int> results = new List<int>();
      SnlToken[] predicateTokens = this.GetTokens(snlPredicate);
      IStateNav cur = this.CreateMovableNav();
      // Walks upward only, so when validation leaves startIndex above endIndex, as (-1, 0) does on
      // several children, no index is tested and the list is empty.
      for (int i = startIndex; i <= endIndex; i++)
      {
        this.MoveNavTo(cur, i);
        if (SnlParser.TestPredicate(cur, predicateTokens))
          results.Add(i);
      }
      return results;
    }

    public virtual bool SupportsAsyncCalling { get { return false; } }

    public IEnumerator<IStateNav> GetEnumerator()
    {
      // Enumeration starts from an iterator positioned by CreateIteratorAt(0).
      return this.CreateIteratorAt(0).GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return this.CreateIteratorAt(0).GetEnumerator();
    }

    public IStateNavList Select(IStatePredicate predicate, int startIndex, int endIndex)
    {
      // The walk matches the string-predicate Select, with predicate.Test in place of parsed SNL
      // tokens; a null predicate is rejected before the bounds are touched.
      if (predicate == null)
        throw new ArgumentNullException("predicate");
      this.ValidateStartEnd(ref startIndex, ref endIndex);
      List<IStateNav> results = new List<IStateNav>();
      IStateNav cur = this.CreateMovableNav();
      if (startIndex <= endIndex)
      {
        for (int i = startIndex; i <= endIndex; i++)
        {
          this.MoveNavTo(cur, i);
          if (predicate.Test(cur))
            results.Add(cur.Clone());
        }
      }
      else
      {
        for (int i = startIndex; i >= endIndex; i--)
        {
          this.MoveNavTo(cur, i);
          if (predicate.Test(cur))
            results.Add(cur.Clone());
        }
      }
      return new NavListStandard(results);
    }

    /// <summary>
    /// The search is the same as FindIndexNext with an IStatePredicate.
    /// </summary>
    public int FindIndexNext1(IStatePredicate predicate, int fromIndex, int endIndex)
    {
      if (predicate == null)
        throw new ArgumentNullException("predicate");
      this.ValidateFromEndNext(fromIndex, ref endIndex);
      IStateNav cur = this.CreateMovableNav();
      for (int i = fromIndex + 1; i <= endIndex; i++)
      {
        this.MoveNavTo(cur, i); 
        if (predicate.Test(cur))
          return i;
      }
      return -1;
    }

    public int FindIndexNext(IStatePredicate predicate, int fromIndex, int endIndex)
    {
      if (predicate == null)
        throw new ArgumentNullException("predicate");
      this.ValidateFromEndNext(fromIndex, ref endIndex);
      IStateNav cur = this.CreateMovableNav();
      for (int i = fromIndex + 1; i <= endIndex; i++)
      {
        this.MoveNavTo(cur, i); 
        if (predicate.Test(cur))
          return i;
      }
      return -1;
    }

    public int FindIndexPrev(IStatePredicate predicate, int fromIndex, int endIndex)
    {
      if (predicate == null)
        throw new ArgumentNullException("predicate");
      this.ValidateFromEndPrev(ref fromIndex, endIndex);
      IStateNav cur = this.CreateMovableNav();
      for (int i = fromIndex - 1; i >= endIndex; i--)
      {
        this.MoveNavTo(cur, i); 
        if (predicate.Test(cur))
          return i;
      }
      return -1;
    }

    public List<int> FindAllIndices(IStatePredicate predicate, int startIndex, int endIndex)
    {
      // Ascending only, like the string-predicate FindAllIndices.
      this.ValidateStartEnd(ref startIndex, ref endIndex);
      List<int> results = new List<int>();
      IStateNav cur = this.CreateMovableNav();
      for (int i = startIndex; i <= endIndex; i++)
      {
        this.MoveNavTo(cur, i);
        if (predicate.Test(cur))
          results.Add(i);
      }
      return results;
    }
  }
}
