/*
 * Builds and wires CAR state trees: containers, vertices, parent-child links, navigators,
 * data-store bindings and trees parsed from XML. A child is linked to a parent by wrapping it in a
 * Shell that carries its name, offset and optional instances or distribution map. Each Vertex
 * keeps one rootShell for its own placement, while the borrowing methods wrap the same Vertex in
 * extra Shells so it can sit under several parents. When the parent passed in is a Shell, the
 * child is added to the Vertex behind it. Navigators start at instance 0 with an empty ancestry.
 * Bindings need the navigator's Container to be a CAR Container first, as set by SetPrimaryTree,
 * CreateContainer(root) or CreateTreeFromXml with a container.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Intel.DAL.Common.BinaryUtilities;
using Intel.DAL.Common.DataTree;
using Intel.DAL.Common.IState.Lib;
using Intel.DAL.Common.Utils;

namespace Intel.DAL.Common.IState.Car
{
	public class Factory : IStateFactory, IStateTreeFactory, IStateBind
	{
		/// <summary>
		/// Shared instance for callers that do not need their own. It is a writable static field,
		/// so assigning it changes what every later reader of Factory.CommonFactory gets.
		/// </summary>
		public static Factory CommonFactory = new Factory();

    public const string IMPLEMENTATION_TYPE = "CAR";
    /// <summary>
    /// Name given by CreateVertex(props) when the caller supplies none.
    /// </summary>
    public const string DEFAULT_VERTEX_NAME = "root";

    #region IStateTypeInfo members

    public string ImplementationType
    {
      get
      {
        return IMPLEMENTATION_TYPE;
      }
    }

    /// <summary>
    /// Reports that CAR trees are not saved automatically. SupportsExplicitBinding below reports
    /// that data can be bound to nodes on request through the SetDataStoreBinding overloads.
    /// </summary>
    public bool SupportsAutoPersistence
    {
      get
      {
        return false;
      }
    }

    public bool SupportsExplicitBinding
    {
      get
      {
        return true;
      }
    }

    #endregion

		#region IStateFactory members

		#region IStateFactory.CreateContainer

		public IStateContainer CreateContainer()
		{
			return new Container();
		}

		/// <summary>
		/// SetPrimaryTree assigns this new container to the caller's root navigator, so bindings
		/// made through that navigator later can find the container.
		/// </summary>
		public IStateContainer CreateContainer(IStateNav primaryTreeRoot)
		{
      Container newContainer = new Container();
      SetPrimaryTree(newContainer, primaryTreeRoot);

      return newContainer;
		}

    public IStateContainer CreateContainerFromFile(string filePath)
    {
      throw new NotImplementedException();
    }

    #endregion

    #region IStateFactory.CreateContainer helpers

    /// <summary>
    /// Accepts only a CAR Container; any other container, including null, ends in the exception
    /// below, so this returns true or throws and never returns false. The container is assigned on
    /// the caller's navigator first, and then a clone of that navigator, not the navigator itself,
    /// is stored as the primary root.
    /// </summary>
    public bool SetPrimaryTree(IStateContainer container, IStateNav newTreeRoot)
    {
      Container carContainer = container as Container;

      if (carContainer != null)
      {
        newTreeRoot.Container = carContainer;
        carContainer.primaryTreeRoot = newTreeRoot.Clone();
        return true;
      }

      throw new Exception("non-Car based container");
    }

    public bool AddSupplementaryTree(IStateContainer container, IStateNav supplementaryTreeRoot, string name)
    {
      throw new NotImplementedException();
    }

    public bool RemoveSupplementaryTree(IStateContainer container, string name)
    {
      throw new NotImplementedException();
    }

    #endregion

		#region IStateFactory.CreateVertex

    public IStateVertex CloneVertex(IStateNav navigator, CloneVertexArgs args)
    {
      throw new NotImplementedException();
    }

		/// <summary>
		/// Only NodePropsBase-derived props are accepted; other IStateNodeProps implementations,
		/// and null, raise NotSupportedException. The vertex is named DEFAULT_VERTEX_NAME.
		/// </summary>
		public IStateVertex CreateVertex(IStateNodeProps props)
		{
			NodePropsBase carProps = props as NodePropsBase;

			if (carProps == null)
			{
				throw new NotSupportedException("non-NodeProps passed as IStateNodeProps --not supporting abstractions yet in CAR");
			}

			return new Vertex(DEFAULT_VERTEX_NAME, carProps);
		}

		public IStateVertex CreateVertex(IStateNodeProps props, string defaultName)
		{
			NodePropsBase carProps = props as NodePropsBase;

			if (carProps == null)
			{
				throw new NotSupportedException("non-NodeProps passed as IStateNodeProps --not supporting abstractions yet in CAR");
			}

			return new Vertex(defaultName, carProps);
		}

    public IStateVertex CreateVertex(IStateNodeProps props, string defaultName, IMorphBehavior morphBehavior)
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// elementName is not used, so this behaves the same as CreateVertex(props, defaultName).
    /// </summary>
    public IStateVertex CreateVertex(IStateNodeProps props, string defaultName, string elementName)
    {
      return CreateVertex(props, defaultName);
    }

    /// <summary>
    /// Wraps the loose pieces in a NodeProps, passing null as its fourth argument, and then goes
    /// through the NodePropsBase check of the two-argument overload.
    /// </summary>
    public IStateVertex CreateVertex(IndexList bitIndices, string description, Dictionary<string, string> tags, int customId, string defaultName)
    {
      NodeProps props = new NodeProps(bitIndices, description, tags, null, customId);
      return CreateVertex(props, defaultName);
    }

    public IStateVertex CreateVertex(IndexList bitIndices, string description, Dictionary<string, string> tags, int customId, string defaultName, string elementName)
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Deep clone: the true argument asks the Vertex to clone its children too. Anything that is
    /// not a CAR Vertex throws.
    /// </summary>
    public IStateVertex CloneVertex(IStateVertex vertex)
    {
      Vertex carVertex = vertex as Vertex;

      if (carVertex != null)
      {
        return carVertex.Clone(true /*clone children too*/ );
      }

      throw new Exception("non-CAR based vertex");
    }

    public IStateVertex CloneVertex(IStateVertex vertex, string name, IndexList instances, bool ignoreAdopted)
    {
      throw new NotImplementedException();
    }

    #endregion

    #region IStateFactory.CreateVertex helpers

    /// <summary>
    /// Chooses among the simpler AddChild overloads based on map2Parent; the edge argument is not
    /// used. A null map attaches the child at offset -1. Otherwise the child must have BitIndices
    /// whose count equals the map's count, and perInstanceMapSpan must be null or equal to that
    /// count.
    /// </summary>
    public void AddChild(IStateVertex parent, IStateVertex child, string name, IndexList instances, IndexList map2Parent, int? perInstanceMapSpan, IStateEdge edge)
		{
			if (map2Parent == null)
			{
				// shortest, easiest way to do this...
				this.AddChild(parent, child, name, -1);
				return;
			}

			// some perSize sanity checks

			// check the provided indices...
			if (child.Properties.BitIndices == null)
			{
				throw new Exception("trying to map a child which has no size");
			}

			// The same size is checked against the map count and against perInstanceMapSpan.
			int childSize = child.Properties.BitIndices.Count;

			if (childSize != map2Parent.Count)
			{
				throw new Exception("child bitIndices count " + childSize + " != bit count in the map " + map2Parent.Count);
			}

			// check if the provided perInstanceMapSpan
			if (perInstanceMapSpan != null && perInstanceMapSpan != childSize)
			{
				throw new NotImplementedException("not supporting true InstanceSpread yet in CAR; need to implement the Shell that supports it, if someone needs this");
			}

			// A map in one ascending range needs only its start: an 8-bit child mapped to parent
			// bits 16..23 goes to the instanced offset overload with offset 16. A map with two or
			// more ranges, or one that is not ascending, is stored as a distribution, and the root
			// shell is then given the instances, or SINGLE_0 when none are passed.
			if (map2Parent.RangeCount > 1 || !map2Parent.IsAscending)
			{
				this.AddChild(parent, child, name, map2Parent);
				((ShellWithEverything)((Vertex)child).rootShell).instances = instances ?? IndexListConsts.SINGLE_0;
				return;
			}
			else // we have contiguous, ascending map so we can call the simpler AddChild overload...
			{
				this.AddChild(parent, child, name, instances, map2Parent.First);
			}
		}

    public void AddChild(IStateVertex parent, IStateVertex child, string name, IndexList instances, int offsetIntoParent)
		{
			AddChild(parent, child, name, instances, (long)offsetIntoParent);
		}

    /// <summary>
    /// Always builds a new ShellWithEverything holding the name, instances and offset, and makes it
    /// the child's rootShell, replacing any shell the child had. The rootShell is replaced before
    /// the parent is checked, so an unsupported parent throws after the child has already changed.
    /// </summary>
    public void AddChild(IStateVertex parent, IStateVertex child, string name, IndexList instances, long offsetIntoParent)
    {
      Vertex carChild = child as Vertex;

      // The is-test also rejects a null child here, before carChild is used.
      if (!(child is Vertex))
      {
        throw new Exception("non-CAR based or null child vertex");
      }

      Shell newShell = new ShellWithEverything(carChild, name, instances, null, offsetIntoParent, null /*map2Parent*/);
      carChild.rootShell = newShell;

      // A Shell parent hands the child to the Vertex it wraps, so the child is added to that
      // Vertex rather than to the Shell.
      if (parent is Shell)
      {
        (parent as Shell).ShellVertex.AddChild(newShell);
      }
      else if (parent is Vertex)
      {
        (parent as Vertex).AddChild(newShell);
      }
      else
      {
        throw new Exception("non-CAR based parent vertex");
      }

    }

    /// <summary>
    /// Maps each child bit to a parent bit. A null map attaches the child at offset -1. The child
    /// must have BitIndices with the same count as the map, so an 8-bit child needs an 8-entry map.
    /// </summary>
    public void AddChild(IStateVertex parent, IStateVertex child, string name, IndexList map2Parent)
		{
			if (map2Parent == null)
			{
				// shortest, easiest way to do this...
				this.AddChild(parent, child, name, -1);
				return;
			}

			// some perSize sanity checks

			// check the provided indices...
			if (child.Properties.BitIndices == null)
			{
				throw new Exception("trying to map a child which has no size");
			}

			int childSize = child.Properties.BitIndices.Count;

			if (childSize != map2Parent.Count)
			{
				throw new Exception("child bitIndices count " + childSize + " != bit count in the map " + map2Parent.Count);
			}

			// Optimization:
			// if the map is ascending and contiguous...then there's no reason to
			// waste memory and processing (not useful to track instances values in this case)
			if (map2Parent.RangeCount == 1 && map2Parent.IsAscending)
			{
				this.AddChild(parent, child, name, map2Parent.First);
				return;
			}

			// regular case, start by creating the shell with the base instances...
			long offsetIntoParent = 0;
			// The map is stored through Copy() rather than as the caller's own IndexList object.
			IndexList distributionCopy = map2Parent.Copy();


			Shell newShell = null;

			if (child is Shell)
			{
				// A Shell is a borrowed placement and is refused here; AddChildByBorrowing takes
				// it.
				throw new Exception("Cannot use this AddChild method with a borrowed child, try AddChildByBorrowing...");
			}
			else if (child is Vertex)
			{
				Vertex carChild = child as Vertex;
				// The name goes on the Vertex, not on a shell, and the Vertex keeps it even if the
				// parent check below throws.
				carChild.name = name;

				// An existing root shell is reused only if it is a ShellForRoot; any other kind of
				// root shell is rejected below.
				if (carChild.rootShell == null)
				{
					carChild.rootShell = new ShellForRoot(carChild);
				}
				else if (!(carChild.rootShell is ShellForRoot))
				{
					throw new Exception("Internal Error or something; rootShell is not a ShellForRoot --probably a borrowing/regular AddChild combo problem");
				}

				// The offset is set to 0 here, and the map copy is stored beside it in
				// distributionIntoParent.
				carChild.rootShell.offsetIntoParent = offsetIntoParent;
				((ShellForRoot)carChild.rootShell).distributionIntoParent = distributionCopy;

				newShell = carChild.rootShell;
			}
			else
			{
				throw new Exception("non-Car based child vertex");
			}

			if (parent is Shell)
			{
				(parent as Shell).ShellVertex.AddChild(newShell);
			}
			else if (parent is Vertex)
			{
				(parent as Vertex).AddChild(newShell);
			}
			else
			{
				throw new Exception("non-Car based parent vertex");
			}

		}

		public void AddChild(IStateVertex parent, IStateVertex child, string name, int offsetIntoParent)
		{
			this.AddChild(parent, child, name, (long)offsetIntoParent);
		}

    /// <summary>
    /// Reuses the child's existing rootShell of any kind, creates a ShellForRoot only when there is
    /// none, and overwrites its offset. Adding the same Vertex twice this way puts the same shell
    /// object under both parents, and both then see the second offset.
    /// </summary>
    public void AddChild(IStateVertex parent, IStateVertex child, string name, long offsetIntoParent)
    {
      Shell newShell = null;

      // A Shell is a borrowed placement and is refused here; AddChildByBorrowing takes it.
      if (child is Shell)
      {
        throw new Exception("Cannot use this AddChild method with a borrowed child, try AddChildByBorrowing...");
      }
      else if (child is Vertex)
      {
        Vertex carChild = child as Vertex;
        carChild.name = name;

        if (carChild.rootShell == null)
        {
          carChild.rootShell = new ShellForRoot(carChild);
        }

        carChild.rootShell.offsetIntoParent = offsetIntoParent;

        newShell = carChild.rootShell;
      }
      else
      {
        throw new Exception("non-Car based child vertex");
      }

      if (parent is Shell)
      {
        (parent as Shell).ShellVertex.AddChild(newShell);
      }
      else if (parent is Vertex)
      {
        (parent as Vertex).AddChild(newShell);
      }
      else
      {
        throw new Exception("non-Car based parent vertex");
      }
    }

    public void AddChildByBorrowing(IStateVertex vertexParent, IStateVertex vertexToBorrow, out IStateVertex vertexChildAdded, string nameOverride, int offsetIntoParent)
    {
      this.AddChildByBorrowing(vertexParent, vertexToBorrow, out vertexChildAdded, nameOverride, (long)offsetIntoParent);
    }

    /// <summary>
    /// Places an existing Vertex under another parent without touching its name or rootShell: a new
    /// Shell wraps the same Vertex with its own offset. The name is nameOverride when given,
    /// otherwise the borrowed Shell's Name; a plain Vertex with no override gets a Shell with no
    /// name of its own. The new shell is returned through vertexChildAdded so the caller can adjust
    /// that placement.
    /// </summary>
    public void AddChildByBorrowing(IStateVertex vertexParent, IStateVertex vertexToBorrow, out IStateVertex vertexChildAdded, string nameOverride, long offsetIntoParent)
    {
      Shell newShell = null;
      Vertex carChild;

      if (vertexToBorrow is Shell)
      {
        carChild = ((Shell)vertexToBorrow).ShellVertex;

        if (nameOverride == null)
        {
          nameOverride = ((Shell)vertexToBorrow).Name;
        }
      }
      else if (vertexToBorrow is Vertex)
      {
        carChild = vertexToBorrow as Vertex;
      }
      else
      {
        throw new Exception("non-Car based child vertex");
      }

      if (nameOverride != null)
      {
        newShell = new ShellWithName(carChild, nameOverride, offsetIntoParent);
      }
      else
      {
        newShell = new Shell(carChild, offsetIntoParent);
      }

      if (vertexParent is Shell)
      {
        (vertexParent as Shell).ShellVertex.AddChild(newShell);
      }
      else if (vertexParent is Vertex)
      {
        (vertexParent as Vertex).AddChild(newShell);
      }
      else
      {
        throw new Exception("non-Car based parent vertex");
      }

      // have a "handle" on the newShell if we need to no-over-ride instances or a few other things...
      vertexChildAdded = newShell;
    }

    public void AddChildByBorrowing(IStateVertex vertexParent, IStateVertex vertexToBorrow, out IStateVertex vertexChildAdded, int offsetIntoParent)
    {
      this.AddChildByBorrowing(vertexParent, vertexToBorrow, out vertexChildAdded, (long)offsetIntoParent);
    }

    /// <summary>
    /// Same as the overload above, except that it always builds a plain Shell, so the Name of a
    /// borrowed Shell is not passed on to the new one.
    /// </summary>
    public void AddChildByBorrowing(IStateVertex vertexParent, IStateVertex vertexToBorrow, out IStateVertex vertexChildAdded, long offsetIntoParent)
    {
      Shell newShell = null;
      Vertex carChild;

      if (vertexToBorrow is Shell)
      {
        carChild = ((Shell)vertexToBorrow).ShellVertex;
      }
      else if (vertexToBorrow is Vertex)
      {
        carChild = vertexToBorrow as Vertex;
      }
      else
      {
        throw new Exception("non-Car based child vertex");
      }

      newShell = new Shell(carChild, offsetIntoParent);

      if (vertexParent is Shell)
      {
        (vertexParent as Shell).ShellVertex.AddChild(newShell);
      }
      else if (vertexParent is Vertex)
      {
        (vertexParent as Vertex).AddChild(newShell);
      }
      else
      {
        throw new Exception("non-Car based parent vertex");
      }

      // have a "handle" on the newShell if we need to no-over-ride instances or a few other things...
      vertexChildAdded = newShell;
    }

    /// <summary>
    /// Sets Name on whichever object is given, Shell or Vertex. Null throws ArgumentNullException,
    /// and any other type throws.
    /// </summary>
    public static void ForceVertexNameChange(IStateVertex vertex, string newName)
    {
      if (vertex == null)
      {
        throw new ArgumentNullException("vertex");
      }

      if (vertex is Shell)
      {
        ((Shell)vertex).Name = newName;
      }
      else if (vertex is Vertex)
      {
        ((Vertex)vertex).Name = newName;
      }
      else
      {
        throw new Exception("Cannot rename Vertex of type " + vertex.GetType().ToString());
      }
    }

    /// <summary>
    /// Changes only a tag that already exists; an unknown tag throws instead of being added.
    /// Properties is cast to NodeProps, so props of any other type fail with InvalidCastException.
    /// </summary>
    public static void ForcePropTagValueChange(IStateVertex vertex, string tag, string value)
    {
      Dictionary<string, string> innateTags = null;

      if (vertex == null)
      {
        throw new ArgumentNullException("vertex");
      }

      if (vertex is Shell)
      {
        innateTags = ((NodeProps)((Shell)vertex).Properties).Tags;
      }
      else if (vertex is Vertex)
      {
        innateTags = ((NodeProps)((Vertex)vertex).Properties).Tags;
      }
      else
      {
        throw new Exception("Cannot update tags for Object of type " + vertex.GetType().ToString());
      }

      if (!innateTags.ContainsKey(tag))
      {
        throw new Exception("Cannot update non-existent tag :" + tag + " for vertex : " + vertex.Name);
      }

      innateTags[tag] = value;
    }

    public void RenameChildVertex(IStateVertex parentVertex, IStateVertex childVertex, string nameOverride, IndexList instancesOverride)
    {
      throw new NotImplementedException();
    }

    public bool RemoveChild(IStateVertex parent, IStateVertex child)
    {
      throw new NotImplementedException();
    }

    public void ReplaceChild(IStateVertex parent, IStateVertex victim, IStateVertex child, string name, IndexList instances, IndexList map2Parent, int? perInstanceMapSpan, IStateEdge edge)
    {
      throw new NotImplementedException();
    }

		public void ResizeAndRemap(IStateVertex matchingVertex, IndexList indices, IndexList map)
		{
			throw new NotImplementedException();
		}

		#endregion

		#region IStateFactory.CreateNav

		/// <summary>
		/// Puts the navigator at instance 0 with an empty ancestry, so the given vertex acts as the
		/// top of the path. A Vertex without a rootShell gets a ShellForRoot here, which changes
		/// the vertex.
		/// </summary>
		public IStateNav CreateNavAtFirstInstances(IStateVertex vertex)
    {
      Navigator navigator;

      if (vertex is Shell)
      {
        navigator = new Navigator((Shell)vertex, new AncestralShells(), 0);
      }
      else if (vertex is Vertex)
      {
        Vertex carVertex = vertex as Vertex;

        if (carVertex.rootShell == null)
        {
          carVertex.rootShell = new ShellForRoot(carVertex);
        }

        navigator = new Navigator(carVertex.rootShell, new AncestralShells(), 0);
      }
      else
      {
        throw new Exception("non-Car based vertex");
      }

      return navigator;
    }

    public IStateNav CreateDataTreeWrapperNav(TreeNav nav)
    {
      throw new NotImplementedException();
    }

		public IStateNav CreateTreeFromDataTree(TreeNav nav)
		{
			throw new NotImplementedException();
		}

		public TreeNav CreateDataTreeFromTree(IStateNav nav)
		{
			throw new NotImplementedException();
		}

    #endregion

		#region IStateFactory.CreateContainer helper methods

    public IStateNav CreateTreeFromNav(IStateNav navigator, CloneVertexArgs args)
    {
      throw new NotImplementedException();
    }
    #endregion

		#region IStateFactory.Petrify

    public void Petrify(IStateVertex vertex)
    {
      throw new NotImplementedException();
    }

    #endregion

		#region IStateFactory.Binding Helper Methods

    /// <summary>
    /// Binds a data store at the navigator's current position, and only frame 0 is handled. The
    /// navigator's Container must already be a CAR Container. The container receives the current
    /// shell, instance and ancestry together with the descriptor. A null node fails on the frame
    /// check, before the navigator checks run.
    /// </summary>
    public void SetDataStoreBinding(IStateNav node, DataStore data, int offset, EPerm perms)
    {
      if (node.CurrentFrame != 0)
      {
        throw new Exception("This implementation doesn't handle frames yet!");
      }

      Navigator navigator = node as Navigator;
      
      if (navigator == null)
      {
        throw new Exception("null or non-Car-based navigator");
      }

      Container containerCar = navigator.Container as Container;

      if (containerCar == null)
      {
        throw new Exception("navigator does not have a non-null, CAR-based container");
      }

      BindDescriptorDataStore descriptor = new BindDescriptorDataStore() { Data = data, Offset = offset, Perms = perms };
      containerCar.SetBinding(navigator.currentShell, navigator.currentInstance, navigator.currentAncestry, descriptor);
    }

    /// <summary>
    /// Same as the overload above, except that Perms is left at the descriptor's default.
    /// </summary>
    public void SetDataStoreBinding(IStateNav node, DataStore data, int offset)
    {
      if (node.CurrentFrame != 0)
      {
        throw new Exception("This implementation doesn't handle frames yet!");
      }

      Navigator navigator = node as Navigator;

      if (navigator == null)
      {
        throw new Exception("null or non-Car-based navigator");
      }

      Container containerCar = navigator.Container as Container;

      if (containerCar == null)
      {
        throw new Exception("navigator does not have a non-null, CAR-based container");
      }

      BindDescriptorDataStore descriptor = new BindDescriptorDataStore() { Data = data, Offset = offset };
      containerCar.SetBinding(navigator.currentShell, navigator.currentInstance, navigator.currentAncestry, descriptor);
    }

    public void SetDataStoreBinding(IStateNav node, BindDescriptorDataStore descriptor)
    {
      throw new NotImplementedException();
    }

    public void SetBinding(IStateNav node, BindDescriptor descriptor)
    {
      throw new NotImplementedException();
    }

    public void SetObjectBinding(IStateNav node, object obj, EPerm perms)
    {
      throw new NotImplementedException();
    }

    public IStateNavIterator FindDataStoreBindingNodes(IStateNav node, out int direction)
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Returns false, without changing anything, for a non-CAR navigator or one that has no shell
    /// or container. Otherwise the navigator's cached binding is cleared whatever the container
    /// returns, and the container removes the binding by shell alone.
    /// </summary>
    public bool RemoveBinding(IStateNav navigator)
    {
      Navigator nav = navigator as Navigator;

      if (nav != null && nav.currentShell != null && nav.Container != null)
      {
        nav.currentBinding = null;
        return nav.currentContainer.RemoveBinding(nav.currentShell);
      }

      return false;
    }

    #endregion

    #region IStateTreeFactory members

    /// <summary>
    /// Parses with no container, so the tree's Container is set to null.
    /// </summary>
    public IStateNav CreateTreeFromXml(string xml)
    {
      return this.CreateTreeFromXml(xml, null);
    }

    public IStateNav CreateTreeFromXml(string xml, IStateContainer container)
    {
      XmlTextReader reader = new XmlTextReader(new StringReader(xml));
      // With no resolver, the reader does not fetch external resources, such as DTDs, that the XML
      // refers to.
      reader.XmlResolver = null;
      return this.CreateTreeFromXml(reader, container);
    }

    public IStateNav CreateTreeFromXml(XmlReader reader)
    {
      return CreateTreeFromXml(reader, null);
    }

    /// <summary>
    /// The parser is given this factory. The container, which may be null, is assigned to the
    /// parsed tree afterwards.
    /// </summary>
    public IStateNav CreateTreeFromXml(XmlReader reader, IStateContainer container)
    {
      // for now we'll keep using 63 BitMaps just to make sure that things work well.
      IStateNav tree = new Intel.DAL.Common.IState.Lib.TreeXmlParser(this) { Use63BitMaps = true }.CreateTreeFromXml(reader);
      tree.Container = container;
      return tree;
    }
    #endregion


    #region IStateAddChild members

    public void AddChild(IStateVertex parent, IStateVertex child, string name, IndexList instances, int offsetIntoParent, int? perInstanceMapSpan, IStateEdge edge)
    {
      throw new NotImplementedException();
    }

    public void AddChild(IStateVertex parent, IStateVertex child, string name, IndexList instances, long offsetIntoParent, int? perInstanceMapSpan, IStateEdge edge)
    {
      throw new NotImplementedException();
    }

    #endregion


    #region ILeftOverIStateMethodsFromExistingNonCar members

    public void AddChildByBorrowing(IStateVertex parent, IStateVertex child, out IStateVertex vertexChildAdded, string nameOverride, IndexList instancesOverride, IndexList mapIntoParent, int? perInstanceMapSpan, IStateEdge edge)
    {
      throw new NotImplementedException();
    }

    public void AddChildByBorrowing(IStateVertex parent, IStateVertex child, out IStateVertex vertexChildAdded, string nameOverride, IndexList instancesOverride, int offsetIntoParent, int? perInstanceMapSpan, IStateEdge edge)
    {
      throw new NotImplementedException();
    }

    public void AddChildByBorrowing(IStateVertex parent, IStateVertex child, out IStateVertex vertexChildAdded, string nameOverride, IndexList instancesOverride, long offsetIntoParent, int? perInstanceMapSpan, IStateEdge edge)
    {
      throw new NotImplementedException();
    }

    public void RenameRootVertex(IStateVertex vertex, string nameOverride, IndexList instancesOverride)
    {
      throw new NotImplementedException();
    }

		#endregion

		#endregion

	}
}
