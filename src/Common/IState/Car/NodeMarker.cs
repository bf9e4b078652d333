/*
 * Holds one position in a CAR tree, namely a Shell, the ancestor shells above it and an instance
 * number, and answers node queries by reading through to that Shell or the Vertex it wraps. Path
 * joins the ancestry's path with this node's Id, while size, map, offset and tag queries come from
 * the shell or its vertex. Most members read currentShell without a check, so a marker made with
 * the parameterless constructor throws NullReferenceException from them until its fields are set.
 * VertexInstances returns null instead, and ValEnums throws with a message naming the missing
 * link.
 */
using System;
using Intel.DAL.Common.BinaryUtilities;

namespace Intel.DAL.Common.IState.Car
{
  [Serializable]
  public class NodeMarker : MarshalByRefObject // For supporting remoting
  {
    internal Shell currentShell;
    internal AncestralShells currentAncestry;
    /// <summary>
    /// Defaults to 0 when the two-argument constructor is used.
    /// </summary>
    internal int currentInstance;

    internal NodeMarker()
    {
    }

    internal NodeMarker(Shell shell, AncestralShells ancestry)
    {
      this.currentShell = shell;
      this.currentAncestry = ancestry;
    }

    internal NodeMarker(Shell shell, AncestralShells ancestry, int instance)
    {
      this.currentShell = shell;
      this.currentAncestry = ancestry;
      this.currentInstance = instance;
    }

    public IStateVertex Vertex
    {
      get
      {
        return this.currentShell.ShellVertex;
      }
    }

    public IndexList VertexInstances
    {
      get
      {
        return this.currentShell == null ? null : this.currentShell.Instances;
      }
    }

    public string Id
    {
      get
      {
        // The Id is formatted as a string for the current instance.
        return this.currentShell.GetId(EShowFormat.AsString, this.currentInstance);
      }
    }

    public string Name
    {
      get
      {
        return this.currentShell.Name;
      }
    }

    public int Instance
    {
      get
      {
        return this.currentInstance;
      }
    }

    public bool TrySetInstance(int instance)
    {
      throw new NotImplementedException();
    }

    public IndexList AllInstances
    {
      get
      {
        return this.currentShell.Instances;
      }
    }

    public string Path
    {
      get
      {
        return this.GetPath();
      }
    }

    /// <summary>
    /// Joins the parts with a dot: an ancestry path of a.b and an Id of c give a.b.c. An empty
    /// ancestry path gives just the Id, with no leading dot.
    /// </summary>
    private string GetPath()
    {
      string partialPath = this.currentAncestry.GetPath();
      if (partialPath == "")
      {
        return this.Id;
      }
      else
      {
        return partialPath + "." + this.Id;
      }
    }

    /// <summary>
    /// Size
    /// </summary>
    public int Size
    {
      get
      {
        IndexList list = this.currentShell.BitIndices;
        // A shell without BitIndices reports a size of 0.
        return (list != null ? list.Count : 0);
      }
    }

    /// <summary>
    /// Size
    /// </summary>
    public long LongSize
    {
      get
      {
        IndexList list = this.currentShell.BitIndices;
        // Uses LongCount, so sizes past the int range can be reported.
        return (list != null ? list.LongCount : 0);
      }
    }

    /// <summary>
    /// BitIndices
    /// </summary>
    public IndexList BitIndices
    {
      get
      {
        return this.currentShell.BitIndices;
      }
    }

    /// <summary>
    /// Relevant only if this is a Dimensionl node, i.e. may have Instances
    /// </summary>
    public IndexList MapIntoParent
    {
      get
      {
        int position;
        IndexList map = this.currentShell.Map;
        // When the shell has a map and the current instance has a known position, this returns
        // Copy(position × InstanceSpread); for example, position 2 with a spread of 8 passes 16.
        // Otherwise it returns the shell's Map object as is, which may be null.
        return (map != null && this.currentShell.TryGetInstancePosition(this.currentInstance, out position)) ? map.Copy(position * this.currentShell.InstanceSpread) : map;
      }
    }

    /// <summary>
    /// OffsetIntoParent
    /// </summary>
    public int OffsetIntoParent
    {
      get
      {
        return this.currentShell.OffsetIntoParent;
      }
    }

    /// <summary>
    /// LongOffsetIntoParent
    /// </summary>
    public long LongOffsetIntoParent
    {
      get
      {
        return this.currentShell.LongOffsetIntoParent;
      }
    }

    /// <summary>
    /// Edge
    /// </summary>
    public IStateEdge Edge
    {
      get
      {
        return this.currentShell.Edge;
      }
    }

    /// <summary>
    /// CustomId
    /// </summary>
    public int CustomId
    {
      get
      {
        return this.currentShell.CustomId;
      }
    }

    /// <summary>
    /// Description
    /// </summary>
    public string Description
    {
      get
      {
        return this.currentShell.Description;
      }
    }

    #region IStateNodeInfo members

    public bool IsLeaf
    {
      get
      {
        // A vertex with a null or empty child list counts as a leaf.
        return (this.currentShell.ShellVertex.Children == null || this.currentShell.ShellVertex.Children.Count == 0);
      }
    }

    public bool IsRoot
    {
      get
      {
        Shell parentShell;
        int parentInstance;

        // A node is a root only if the ancestry is empty and the shell itself reports no parent.
        return this.currentAncestry.GenerationCount <= 0 && !this.currentShell.TryGetParent(out parentShell, out parentInstance);
      }
    }

    public bool IsDimension
    {
			get
      {
        // Only more than one instance counts; a single-instance node is not a dimension.
        return this.currentShell.InstanceCount > 1;
      }
    }

    public bool IsDeviceNode
    {
      get
      {
        return this.currentShell.ShellVertex.IsDeviceNode;
      }
    }


    public bool HasTag(string tag)
    { 
      return currentShell.ShellVertex.TagsHave(tag);
    }

    public bool TryGetTagValue(string tag, out string value)
    { 
      return currentShell.ShellVertex.TagsTryGetValue(tag, out value);
    }

    public System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, string>> GetAllTagPairs()
    { 
      return currentShell.ShellVertex.GetAllTagPairs();
    }

    /// <summary>
    /// Not a very good idea to use this method if there are a lot of innate tags, because you will
    /// get a copy of all them, and if all you care about is an individual tag, this method will end
    /// up performing much worse than a combo of calls to HasTag and TryGetTagValue...
    /// </summary>
    public System.Collections.Generic.ICollection<string> GetAllInnateTags()
    { 
      return currentShell.ShellVertex.TagsGetAll();
    }

    public IStateValEnums ValEnums
    {
      get 
      {
        // Each check turns a missing link into a NullReferenceException that names it, instead of
        // a bare one.
        if (this.currentShell == null)
        {
          throw new NullReferenceException("currentShell is null");
        }

        if (this.currentShell.ShellVertex == null)
        {
          throw new NullReferenceException("currentShell.ShellVertex is null");
        }

        if (this.currentShell.ShellVertex.Props == null)
        {
          throw new NullReferenceException("currentShell.ShellVertex.Props is null");
        }

        return this.currentShell.ShellVertex.Props.ValEnums;
      }
    }

    public bool IsVirtual
    {
      get
      {
        // VirtualValueRef returns null here, so IsVirtual is always false.
        return VirtualValueRef != null;
      }
    }

    public string VirtualValueRef
    {
        get 
        {
            // not supported in Car yet.
            return null;
        }
    }

    #endregion 
  }
}
