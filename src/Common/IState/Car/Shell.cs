/*
 * Pairs a tree Vertex with the place its data sits inside the parent's data, and drives how a
 * Navigator's binding, offset, distribution and ancestry change as it crosses this node. Name,
 * element, instances and node properties pass through to the vertex. Going down, EnterFromAbove
 * adds the offset or slices the distribution, and LeaveGoingDown pushes the node onto the
 * ancestry. Going up, LeaveGoingUp undoes a plain offset or drops the binding, then pops the
 * ancestry. TryGetDataBinding climbs through parents or the ancestry stack until the Container
 * holds a binding, building the distribution on the way.
 */
using System;
using System.Text;
using System.Collections;
using System.IO;
using System.Collections.Generic;

using Intel.DAL.Common.IState.Lib;
using Intel.DAL.Common.BinaryUtilities;


namespace Intel.DAL.Common.IState.Car
{
  /// <summary>
  /// A negative offsetIntoParent marks a node with no place in its parent's data: EnterFromAbove
  /// then drops the binding, and TryGetDataBinding stops climbing.
  /// </summary>
  [Serializable]
  public class Shell : IStateVertex, IStateNodeProps
  {
    /// <summary>
    /// The vertex may be shared with other shells, since Clone passes the same one, so setting Name
    /// changes it for every shell that holds it.
    /// </summary>
    internal Vertex ShellVertex;
    internal long offsetIntoParent;

    // IStateVertex props and accessors:
    public virtual string Name
    {
      get { return ShellVertex.Name; }
      set { ShellVertex.Name = value; }
    }

    public virtual string Element
    { 
      get { return ShellVertex.Element; }
    }

    public virtual IndexList Instances
    {
      get { return ShellVertex.Instances; }
    }

    public virtual IStateNodeProps Properties
    { 
      get { return ShellVertex.props; }
    }

    public IStateFactory DefaultFactory 
    { 
      get { return Factory.CommonFactory; }
    }

    public IStateVertex[] ChildVertices
    {
      get
      {
        if (ShellVertex.Children != null)
        {
          // Builds a new array on each call, and an empty one when the vertex has no children.
          IStateVertex[] results = new IStateVertex[ShellVertex.Children.Count];
          for (int ii = 0; ii < ShellVertex.Children.Count; ++ii)
          {
            results[ii] = ShellVertex.Children[ii];
          }
          return results;
        }
        else
        {
          return new IStateVertex[] { };
        }
      }
    }

    // IStateNodeProps props and accessors:
    public virtual IndexList BitIndices { get { return ShellVertex.props.BitIndices; } }
    public virtual string Description { get { return ShellVertex.props.Description; } }
    public virtual int CustomId { get { return ShellVertex.props.CustomId; } }
    public virtual EPerm Perms { get { return ShellVertex.props.Perms; } }
    
    public virtual bool HasTag(string tag)
    {
      return ShellVertex.props.HasTag(tag);
    }
    public virtual bool TryGetTagValue(string tag, out string value)
    {
      return ShellVertex.props.TryGetTagValue(tag, out value);
    }
    public virtual ICollection<string> GetAllInnateTags()
    {
      return ShellVertex.props.GetAllInnateTags();
    }
    public virtual IEnumerable<KeyValuePair<string, string>> GetAllTagPairs()
    {
      return ShellVertex.props.GetAllTagPairs();
    }
    
    public virtual IStateValEnums ValEnums
    {
      get { return ShellVertex.props.ValEnums; }
    }
    public virtual bool IsVirtual
    { 
      get { return ShellVertex.props.IsVirtual; }
    }
    public virtual string VirtualValueRef
    {
      get { return ShellVertex.props.VirtualValueRef; }
    }
    public virtual bool IsDeviceNode
    {
      get { return false; }
    }
    // Car-specific (not base-class'd) properties and more:
    public virtual long LongOffsetIntoParent { get { return this.offsetIntoParent; } }
    public virtual int OffsetIntoParent { get { return (int)this.offsetIntoParent; } }
    internal virtual IndexList DistributionIntoParent { get { return null; } }


    public virtual IndexList Map 
    { 
      get 
      {
        // Offset plus bit width: an offset of 8 with 4 bit indices gives IndexListOffsetSize63(8,
        // 4), and the width falls to 0 without a vertex or bit indices.
        return new IndexListOffsetSize63(this.offsetIntoParent, this.ShellVertex != null 
        && this.ShellVertex.props.BitIndices != null ? this.ShellVertex.props.BitIndices.Count : 0);
      }
    }

    /// <summary>
    /// A base shell holds a single instance; its spread is the bit width, or 0 when there is none.
    /// </summary>
    internal virtual int InstanceCount { get { return 1; } }
    internal virtual int InstanceSpread 
    { 
      get 
      {
        if (ShellVertex == null || ShellVertex.props.BitIndices == null)
          return 0;
        return ShellVertex.props.BitIndices.Count;
      }
    }

    internal virtual IStateEdge Edge { get { return NodeEdge.STANDARD; } }

    // moved to NodePropsBase:
    public virtual string GetSummary()
    {
      return NodePropsBase.GetSummary(this);
    }

    internal virtual IndexList TryAgainForBitIndices(NodeMarker navigator)
    {
      // Base hook with no bit indices to offer; subclasses may override it.
      return null;
    }

    #region Constructors:

    // You can't actually construct this one.
    internal Shell()
    {
      // An offset of -1 marks the shell as having no data mapping.
      this.offsetIntoParent = -1;
    }

    internal Shell(Vertex vertex, long offsetIntoParent)
    {
      this.ShellVertex = vertex;
      this.offsetIntoParent = offsetIntoParent;
    }
    #endregion

    #region Core Navigation Tasks:

    internal virtual Shell Clone(bool keepMap)
    {
      // The clone keeps the same vertex; without keepMap its offset becomes 0 rather than -1, so
      // it still takes part in offset binding, at the parent's start.
      return new Shell(this.ShellVertex, (keepMap ? this.offsetIntoParent : 0));
    }

    internal virtual void EnterFromAbove(Navigator nav, int instance)
    {
      nav.currentShell = this;
      nav.currentInstance = instance;
      // The shell and instance are already recorded before this check, so the nav has changed by
      // the time the exception is thrown.
      if (instance != 0)
        throw new Exception("internal error --can't enter this shell with non-0 instance (this shell doesn't support instances)");
      // Without a binding nothing else changes. With a distribution, the parent's is cut to this
      // node's bits: offset 8 with 4 bit indices gives Slice(8, 11). Otherwise the offset is
      // added, so a parent offset of 100 becomes 108. A negative offset drops the binding.
      if (nav.currentBinding != null)
      {
        if (this.offsetIntoParent >= 0)
        {
          if (this.ShellVertex != null && this.ShellVertex.props.BitIndices != null && nav.currentDistribution != null)
            nav.currentDistribution = nav.currentDistribution.Slice(this.offsetIntoParent, this.offsetIntoParent + this.ShellVertex.props.BitIndices.Count - 1);
          else
            nav.currentOffset += this.offsetIntoParent;
        }
        else
          nav.currentBinding = null;
      }
    }

    internal virtual void EnterFromBelow(Navigator nav, int instance)
    {
      nav.currentShell = this;
      nav.currentInstance = instance;
    }

    internal virtual void LeaveGoingDown(Navigator nav)
    {
      // Pushes this shell with the nav's instance so nodes below can climb back through the
      // ancestry.
      nav.currentAncestry.Push(nav.currentShell, nav.Instance);
    }

    internal virtual void LeaveGoingUp(Navigator nav)
    {
      // See if we can fix our data binding ONE generation further up:
      if (nav.Container != null)
      {
        BindDescriptorDataStore bounceUpOneGenerationBinding;
        // When the container keeps a binding of its own for this node, the inherited binding is
        // dropped; the binding found here is not used.
        if (((Container)nav.Container).TryGetDataBinding(this, nav.currentInstance, nav.CurrentAncestry, out bounceUpOneGenerationBinding))
        {
          nav.currentBinding = null;
        }
        else if (nav.currentBinding != null && nav.currentDistribution == null && this.offsetIntoParent >= 0)
        {
          nav.currentOffset -= this.offsetIntoParent;
        }
        else
        {
          nav.currentBinding = null;
        }
      }
      else if (nav.currentBinding != null && nav.currentDistribution == null && this.offsetIntoParent >= 0)
      {
        nav.currentOffset -= offsetIntoParent;
      }
      else
        nav.currentBinding = null;

      // Pops the entry that LeaveGoingDown pushed.
      nav.currentAncestry.TossTopIfNotEmpty();
    }

    #endregion

    #region Navigating by Data

    // To be overriden by subtypes:

    // unless IsLongOffsetType, the Parent offset is stord in the regular offsetIntoParent:
    internal virtual bool ParentStoredInShell { get { return false; } }

    internal virtual bool TryGetParent(out Shell parent, out int instance)
    {
      // The base shell stores no parent, so TryGetDataBinding falls back to popping the ancestry.
      parent = null;
      instance = 0;
      return false;
    }

    // Set currentBinding in a nav when we're coming back down the tree, not going up to a parent.
    internal virtual bool TryGetDataBinding(Container container, int instance, AncestralShells ancestry, out BindDescriptorDataStore dataBinding, out long offset, out IndexList distribution)
    {
      Shell cur = this;
      Shell curParent = null;
      // Clone the ancestry that we've been snd given:
      AncestralShells curAncestry = new AncestralShells(ancestry);
      offset = 0;
      distribution = null;
      int curInstance = 0;

      // Each pass asks the container about the current shell, folds that shell into the
      // distribution, and moves to its parent with the parent's instance. For child C of P of R
      // where only R is bound: C's Map becomes the distribution, it is then copied with P's
      // offset, and R matches, returning true.
      while (true)
      {
        if (container.TryGetDataBinding(cur, instance, curAncestry, out dataBinding))
        {
          return true;
        }

        // A node with no data mapping ends the climb with nothing found.
        if (cur != null
          && cur.offsetIntoParent < 0) // no data or distribution -- return false
        {
          break;
        }

        if (cur != null && !cur.TryGetParent(out curParent, out curInstance))
        {
          // Try ancestry...
          if (curAncestry.GenerationCount > 0)
          {
            curParent = curAncestry.Pop(out curInstance);
          }
          else
            break;
        }

        if (cur != null) 
          cur.HelperForTryGetDataBinding (instance, ref offset, ref distribution);
          
        if (cur != null)
          cur = curParent;

        instance = curInstance;
      }

      // On failure every out value is reset, discarding any partial distribution.
      offset = 0;
      distribution = null;
      dataBinding = null;
      return false;
    }
        
    internal virtual void HelperForTryGetDataBinding (int instance, ref long offset, ref IndexList distribution)
    {
      // The first step takes the node's own Map; later steps copy the accumulated list with this
      // node's offset. The offset argument is left untouched here.
      if (distribution == null)
        distribution = this.Map;
      else
        distribution = distribution.Copy(this.offsetIntoParent);
    }

    #endregion // Navigating by Data

    #region Id/Path

    public override string ToString()
    {
      return _DebugText();
    }

    private string _DebugText()
    {
      StringBuilder buf = new StringBuilder(base.ToString());
      buf.Append(" '").Append(this.Name);
      // Instances are shown only when they are something other than the single instance 0.
      if (this.Instances != null && (this.Instances.Count != 1 || this.Instances.First != 0))
        buf.Append("(").Append(this.Instances.ToString()).Append(")' ");
      else
        buf.Append("' ");
      return buf.ToString();
    }

    /// <summary>
    /// Recurses with two more spaces per level; because sb is shared, each return holds everything
    /// appended so far, not just this subtree.
    /// </summary>
    public string _PrettyPrint(StringBuilder sb, string indent)
    {
      sb.Append(indent);
      sb.Append(this.Name);
      sb.Append("(").Append(this.Properties.BitIndices).Append(")");
      if (this.Map != null)
        sb.Append("{").Append(this.Map.ToString()).Append("}");
      sb.AppendLine();
      if (this.ShellVertex.Children != null)
      {
        indent += "  ";
        for (int i = 0; i < this.ShellVertex.Children.Count; ++i)
        {
          this.ShellVertex.Children[i]._PrettyPrint(sb, indent);
        }
      }
      return sb.ToString();
    }

    /// <summary>
    /// The instance argument is ignored; the result is the vertex's name field.
    /// </summary>
    internal virtual string GetId(int instance) { return this.ShellVertex.name; }
    
    internal virtual string GetId(EShowFormat format)
    {
      StringBuilder buf = new StringBuilder(this.ShellVertex.Name);
      // Brackets appear when there are several instances or the only one isn't 0, indices only
      // when there is more than one bit, and the map only for a non-negative offset.
      if (this.ShellVertex.Instances.Count > 1 || this.ShellVertex.Instances.First != 0)
      {
        buf.Append("[").Append(this.ShellVertex.Instances).Append("]");
      }
      if ((format & EShowFormat.INDICES) != 0 && this.ShellVertex.props.BitIndices != null && this.ShellVertex.props.BitIndices.Count > 1)
      {
        buf.Append("(").Append(this.ShellVertex.props.BitIndices.ToString()).Append(")");
      }
      if ((format & EShowFormat.MAP) != 0)
      {
        if (this.ShellVertex.props.BitIndices != null && this.offsetIntoParent >= 0)
          buf.Append(" {")
            .Append(new IndexListOffsetSize63(this.offsetIntoParent, this.ShellVertex.props.BitIndices.Count))
            .Append("}");
      }
      return buf.ToString();
    }

    internal virtual string GetId(EShowFormat format, int navInstance)
    {
      StringBuilder buf = new StringBuilder(this.Name);
      // Rejects an instance outside the vertex's list; the bracket shows the requested instance
      // and is skipped only for instance 0 of a single-instance vertex.
      if (!this.Instances.ContainsIndex(navInstance))
      {
        throw new ArgumentException("instance requested [" + navInstance + "] is not in vertex instances " + this.Instances);
      }
      if (this.Instances.Count > 1 || navInstance != 0)
      {
        buf.Append("[").Append(navInstance).Append("]");
      }
      if ((format & EShowFormat.INDICES) != 0 && this.ShellVertex.props.BitIndices != null && this.ShellVertex.props.BitIndices.Count > 1)
      {
        buf.Append("(").Append(this.ShellVertex.props.BitIndices.ToString()).Append(")");
      }
      if ((format & EShowFormat.MAP) != 0)
      {
        if (this.offsetIntoParent >= 0 && this.ShellVertex.props.BitIndices != null)
          buf.Append(" {")
            .Append(new IndexListOffsetSize63(this.offsetIntoParent, this.ShellVertex.props.BitIndices.Count))
            .Append("}");
      }
      return buf.ToString();
    }


    /// <summary>
    /// A base shell has only instance 0, at position 0.
    /// </summary>
    internal virtual bool TryGetInstancePosition(int instance, out int position)
    {
      if (instance == 0)
      {
        position = 0;
        return true;
      }
      else
      {
        position = -1;
        return false;
      }
    }


    #endregion // Id/Path
  }
}
