using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using System.Xml;
using Intel.DAL.Common.BinaryUtilities;
using Intel.DAL.Common.IState.Lib;
using Intel.DAL.Common.IState.Snl;
using Intel.DAL.Common.Utils;

namespace Intel.DAL.Common.IState.Car {

    /// <summary>
    /// This class is used to traverse and manipulate the state of the processor hardware that is represented in a data container.
    /// <para>This is the implementation of IState for the Container Access Runtime implementation.</para>
    /// <para>IState unifies the data definition (DataTree) and behavior (Methods and Lambdas) packages into a single user access API.
    /// The IState API provides routines and data structures for programmatically traversing the state tree,
    /// get and set the underlying values in the container, test mask and value predicates,
    /// and many other capabilities.</para>
    /// <para>Sometimes less informative but terser aliases are included for common methods,
    /// like GetFirstChild/MoveFC, GetID/Id or ID, GetName/Name, or GetPath/Path.</para>
    /// </summary>
    [Serializable]
    public class Navigator : NodeMarker, IStateNav, IStateFrameNav, IStateNodeProps, IStateAccess, IStateEvents,
                             IStateMorphNav, IStateSnlNav, IStateCopy, IStateSerialize, IDisposable {
        /// <summary>
        /// The binding, offset and distribution are a cache resolved lazily from the container. A
        /// null binding means "not resolved yet", and Read, Write and HasValue call
        /// RefreshCurrentBinding before using it.
        /// </summary>
        internal Container currentContainer;
        internal BindDescriptorDataStore currentBinding;
        internal long currentOffset;
        internal IndexList currentDistribution;
        private bool disposed = false;

        internal IndexList currentMap {
            get {
                // With a distribution, its copy at currentOffset is returned. Otherwise an
                // offset/size list is built from currentOffset over the node's BitIndices.Count
                // bits.
                if (currentDistribution != null) { return currentDistribution.Copy(this.currentOffset); }
                return new IndexListOffsetSize63(this.currentOffset, this.currentShell.BitIndices.Count);
            }
        }

        /// <summary>
        /// The current Container for this cursor.
        /// </summary>
        public IStateContainer Container {
            get { return currentContainer; }
            set {
                // A value that is not a Container is stored as null, and Read then returns null.
                currentContainer = value as Container;
                // The cached binding belonged to the previous container. Clearing it makes the
                // next access resolve against the new one.
                currentBinding = null;
            }
        }
        /// <summary>
        /// The Factory that employs CAR and uses the DataTree data abstractions.
        /// </summary>
        public virtual IStateFactory DefaultFactory { get { return Factory.CommonFactory; } }

        /// <summary>
        /// The amount of memory per instance of this blob of state if it were sparcely represented in a blob
        /// <para>This is a primitive routine NOT meant for typical use.</para>
        /// </summary>
        public int PerInstanceMapSpan { get { throw new NotImplementedException(); } }

        internal AncestralShells CurrentAncestry { get { return currentAncestry; } }

        internal Navigator(NodeMarker marker) {
            currentShell = marker.currentShell;
            // The ancestry is copied so moves on this navigator do not alter the marker's
            // ancestry. Container and binding are not taken from the marker; Clone sets them
            // afterwards.
            this.currentAncestry = new AncestralShells(marker.currentAncestry);
            currentInstance = marker.currentInstance;
        }

        internal Navigator(Shell shell, AncestralShells ancestry, int instance) {
            currentShell = shell;
            this.currentAncestry = new AncestralShells(ancestry);
            // The instance must exist on the shell. An invalid one throws ArgumentException before
            // any field is set.
            if (!currentShell.Instances.ContainsIndex(instance)) throw new ArgumentException("cannot clone navigator with instance Override "
                                                                                           + instance
                                                                                           + " because it is not a valid instance for the current vertex "
                                                                                           + this.Name);
            currentInstance = instance;
        }

        /// <summary>
        /// Copies position and binding into this object in place, so references held to it stay
        /// valid. The ancestry object is reused through Become, and the distribution is copied so
        /// the two navigators do not share one. A null argument changes nothing.
        /// </summary>
        internal void Become(Navigator navigator) {
            if (navigator != null) {
                currentShell = navigator.currentShell;
                currentAncestry.Become(navigator.currentAncestry);
                currentInstance = navigator.currentInstance;
                currentContainer = navigator.currentContainer;
                currentBinding = navigator.currentBinding;
                currentOffset = navigator.currentOffset;
                currentDistribution = (navigator.currentDistribution == null) ? null : navigator.currentDistribution.Copy();
            }
        }

        /// <summary>
        /// Creates an "as if" clone of the current cursor.
        /// <para>This function is similar to Clone, but if other bindings are in place (like FrameId, or IO simulation),
        /// you get the regular state.</para>
        /// </summary>
        /// <returns>A clone of the current cursor</returns>
        public IStateNav Clone() {
            // The container and binding are shared by reference, and the distribution is copied.
            // Casts of Clone() results to Navigator elsewhere in this class rely on this concrete
            // type.
            return new Navigator(this) {
                                           currentContainer = this.currentContainer,
                                           currentBinding = this.currentBinding,
                                           currentOffset = this.currentOffset,
                                           currentDistribution = (currentDistribution == null) ? null : currentDistribution.Copy()
                                       };
        }

        /// <summary>
        /// Creates an "as if" clone of the current cursor, with an additional instance override.
        /// <para>This function is similar to Clone but supports placing an instance override in the cloned navigator,
        /// useful in a number of powerful and useful scenarios.</para>
        /// <para>For example, Renders/Overviews/Summaries can clone a navigator and override the instances
        /// all the way up a navigator's ancestral chain, such that the navigator is entirely
        /// yanked sideways into a different instance. Through this, the 'offset' of a traversal of a static model which starts at
        /// 0 and is defined by a single root would normally be 0 (assuming the InstanceOffset variable is properly set in Model yml),
        /// can be yanked by all the cloned parents into something like 101, allowing data from any vertex in a sibling branch to be returned
        /// instead.</para>
        /// </summary>
        /// <returns>A clone of the current cursor</returns>
        public virtual IStateNav Clone(int instance, int[] ancestralInstancesOverrideFromTip) {
            // The instance is checked here because the Navigator(this) path below does not check
            // it.
            if (!currentShell.Instances.ContainsIndex(instance))
                throw new ArgumentException("Trying to clone navigator with an instance " + instance
                                            + ", which doesn't exist at current spot: " + this.Name);
            Navigator res;
            if (ancestralInstancesOverrideFromTip != null) {
                // Create new navigator an copy over ancestral instances as well
                res = new Navigator(this.currentShell, this.currentAncestry.Copy(ancestralInstancesOverrideFromTip),
                                        instance);
            } else {
                // Create new navigator but ommit instance override of ancestors
                res = new Navigator(this);
                // Only this vertex's instance changes; the ancestors keep their instances.
                res.currentInstance = instance;
            }
            // Only the container is carried over. Binding, offset and distribution stay unset
            // because they depend on the instance, so the first Read resolves them for the new
            // instance.
            res.currentContainer = this.currentContainer;
            return res;
        }

        /// <summary>
        /// How many hops/generations deep is the vertex in the model.
        /// </summary>
        public int Depth { get { return currentAncestry.GenerationCount; } }

        /// <summary>
        /// Create a visualizer output file for this node, populate with current state.
        /// </summary>
        /// <param name="fileName">Name of the VCD file</param>
        public void ToVcd(string fileName) {
            VcdBuilder vb = new VcdBuilder(this, fileName);
            vb.CreateVcd();
        }

        /// <summary>
        /// Serializes the Node to XmlTextWriter.
        /// </summary>
        /// <param name="writer">Xml</param>
        /// <param name="includeValue">Indicated Whether Value of Node is to be included or not</param>
        /// <param name="includeMetadata">Indicated Whether Metadata of Node is to be included or not</param>
        public void ToXml(XmlWriter writer, bool includeValue, bool includeMetadata) {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Serializes the Node to specified File.
        /// </summary>
        /// <param name="fileName">File Name</param>
        /// <param name="includeValue">Indicated Whether Value of Node is to be included or not</param>
        /// <param name="includeMetadata">Indicated Whether Metadata of Node is to be included or not</param>
        public void ToXml(string fileName, bool includeValue, bool includeMetadata) {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Serializes the Node to generated String.
        /// </summary>
        /// <param name="includeValue">Indicated Whether Value of Node is to be included or not</param>
        /// <param name="includeMetadata">Indicated Whether Metadata of Node is to be included or not</param>
        /// <returns></returns>
        public string ToXmlString(bool includeValue, bool includeMetadata) {
            throw new NotImplementedException();
        }

        internal NavigatorNavListMovable CloneAsNavListMovable() {
            // Same field copying as Clone, but the result has the NavigatorNavListMovable type.
            return new NavigatorNavListMovable(this) {
                currentContainer = this.currentContainer,
                currentBinding = this.currentBinding,
                currentOffset = this.currentOffset,
                currentDistribution = (currentDistribution == null) ? null : currentDistribution.Copy()
            };
        }
        /// <summary>
        /// Attempt to locate the given IStateNav within the current model and, if found, move the current cursor to it.
        /// <para>This mechanism should be used in preference to the raw operation of setting the cursor to a different memory address,
        /// because it works across different (though sufficiently similar) models, not just copies of the current model.</para>
        /// </summary>
        /// <param name="nav">Node to move the current cursor to.</param>
        /// <returns>Whether the node was moved successfully.</returns>
        public virtual bool MoveToNode(IStateNav nav) {
            // Only the position is taken from nav, and this navigator keeps its own container.
            // Binding, offset and distribution are cleared so they are resolved again against that
            // container. Any other IStateNav type returns false and leaves the cursor unchanged.
            if (nav is Navigator n) {
                currentShell = n.currentShell;
                currentAncestry.Become(n.currentAncestry);
                currentInstance = n.currentInstance;
                currentBinding = null;
                currentOffset = 0L;
                currentDistribution = null;
                return true;
            }
            return false;
        }

        public bool IsPetrified { get { return this.currentShell.ShellVertex.IsPetrified; } }

        /// <summary>
        /// Whether the two vertices are on the same class, regardless of instance
        /// </summary>
        /// <param name="nav"></param>
        /// <returns></returns>
        public virtual bool IsColocatedWithNav(IStateNav nav) { throw new NotImplementedException(); }

        /// <summary>
        /// Returns a string defining the vertex id to the current depth.
        /// </summary>
        /// <param name="format">Which format is to be displayed, e.g. "ClassName:InstanceNumber"
        ///  or whether the class name and/or instance number is displayed.</param>
        public virtual string GetFormattedId(EShowFormat format) { return currentShell.GetId(format, this.currentInstance); }

        /// <summary>
        /// Summary with short values and brief field documentation
        /// </summary>
        public virtual string GetSummary() { return currentShell.GetId(EShowFormat.Instance | EShowFormat.ClassName | EShowFormat.ShortDescription, currentInstance) + Environment.NewLine + Environment.NewLine + currentShell.Properties.GetSummary(); }


        /// <summary>
        /// Gets the number of children at the current model node.
        /// If the node has no children, returns zero.
        /// </summary>
        public int ChildCount { get { return (currentShell.ShellVertex.Children == null) ? 0 : currentShell.ShellVertex.Children.Count; } }

        internal void RefreshCurrentBinding() {
            // Without a container nothing is resolved. The binding stays as it was, usually null,
            // and callers test it again afterwards.
            if (currentContainer == null) return;
            // Overwrites binding, offset and distribution together, so the three always describe
            // the same resolution.
            this.currentShell.TryGetDataBinding(currentContainer, currentInstance, this.currentAncestry,
                out currentBinding, out currentOffset, out currentDistribution);
        }

        /// <summary>
        /// Gets the current frame index of the SIH for the traversal as it is on the navigator.
        /// </summary>
        public int CurrentFrame { get { return 0; } }

        /// <summary>
        /// Change the SIH FrameID for this traversal to the specified value.
        /// <para>As long as the 'requested frame' satisfies the min/max bounds on the model and its family, this operation
        /// will return true, and behavior will morph as if that frame is the 'focus' for the model.</para>
        /// </summary>
        /// <param name="frame">The target frame index.</param>
        /// <returns>Whether the move was successful.</returns>
        public bool MoveToFrame(int frame) { throw new NotImplementedException(); }
        /// <summary>
        /// Change the SIH FrameID/index for this traversal to the specified value.
        /// <para>This routine allows finer control of this operation than MoveToFrame(int frame);</para>
        /// </summary>
        /// <param name="n">The target frame, or an offset from the current frame to move.</param>
        /// <param name="offset">Whether to treat the 'n' parameter as an offset from the current frame instead of an explicit desired frame.</param>
        /// <param name="withDataPresent">Whether to limit this operation to frames that have reportable data present.</param>
        /// <returns>Whether the move was successful.</returns>
        public bool MoveToFrame(int n, bool offset, bool withDataPresent) { throw new NotImplementedException(); }
        /// <summary>
        /// Change the SIH FrameID for this traversal to the NEXT valid frame.
        /// <para>As long as the 'requested frame' satisfies the min/max bounds on the model and its family, this operation
        /// will return true, and behavior will morph as if that frame is the 'focus' for the model.</para>
        /// </summary>
        /// <param name="withDataPresent">Whether to limit this operation to frames that have reportable data present.</param>
        /// <returns>Whether the move was successful.</returns>
        public bool MoveToNextFrame(bool withDataPresent) { throw new NotImplementedException(); }
        /// <summary>
        /// Change the SIH FrameID for this traversal to the PREVIOUS valid frame.
        /// <para>As long as the 'requested frame' satisfies the min/max bounds on the model and its family, this operation
        /// will return true, and behavior will morph as if that frame is the 'focus' for the model.</para>
        /// </summary>
        /// <param name="withDataPresent">Whether to limit this operation to frames that have reportable data present.</param>
        /// <returns>Whether the move was successful.</returns>
        public bool MoveToPreviousFrame(bool withDataPresent) { throw new NotImplementedException(); }

        /// <summary>
        /// Gets the Permissions settings (Read and/or Write and/or DisplayOnly) for the data in the current node.
        /// </summary>
        public EPerm Perms { get { return this.currentShell.ShellVertex.props.Perms; } }

        /// <summary>
        /// Read the underlying bit-mapped data in the container for this node.
        /// </summary>
        /// <returns>Data read; null if the cursor has no container.</returns>
        public DataStore Read() {
            // A navigator without a container reads as null instead of throwing.
            if (currentContainer == null) return null;
            if (currentBinding == null) RefreshCurrentBinding();
            if (currentBinding != null) {
                long len = this.currentShell.BitIndices.LongCount;
                if (currentDistribution != null) {
                    IndexList distrib = currentDistribution;
                    // The distribution is shifted only when the absolute offset is positive. For
                    // example, a node offset of 32 plus a binding offset of 128 shifts it by 160.
                    // With offset 0 it is used as is.
                    if (currentOffset + currentBinding.Offset > 0) { distrib = distrib.Copy(this.currentOffset + this.currentBinding.Offset); }
                    return currentBinding.Data.Copy(distrib);
                }
                // Contiguous case. For example, an absolute offset of 160 and 8 bits reads bits
                // 160 to 167.
                return currentBinding.Data.Read(currentOffset + this.currentBinding.Offset, len);
            }
            return RecurseRead();
        }

        /// <summary>
        /// Read the underlying bit-mapped data in the container for the node offset relative to current
        /// navigator location.
        /// </summary>
        /// <param name="snlNavExpr"></param>
        /// <returns></returns>
        public DataStore Read(string snlNavExpr) {
            // Works on a clone so this cursor does not move. If the expression cannot be reached,
            // null is returned.
            IStateNav nav = this.Clone();
            return nav.MoveToNode(snlNavExpr) ? nav.Read() : default(DataStore);
        }

        public bool TryReadRaw(IndexList indices, out DataStore data) {
            // With no container the refresh does nothing, and false is returned with null data.
            if (currentBinding == null) RefreshCurrentBinding();
            if (currentBinding != null) {
                long abs = this.currentOffset + this.currentBinding.Offset;
                IndexList il;
                if (currentDistribution != null) {
                    il = currentDistribution.Copy(abs);
                    // With a distribution, the indices pick positions within the node's own bit
                    // list. Without one, they are shifted by the absolute offset; for example, {0,
                    // 3} at offset 160 reads bits 160 and 163.
                    il = il.Slice(indices); // allows slicing
                }
                else
                    il = indices.Copy(abs); // no slicing, just positional substitution
                data = currentBinding.Data.Copy(il);
                return true;
            }
            data = null;
            return false;
        }

        public DataStore Read(IndexList absIndices) { DataStore res; return TryReadRaw(absIndices, out res) ? res : null; }

        public bool Test(ValuePredicate predicate)
        {
            //
            // Read the value for the container
            //
            DataStore readData = Read();

            //
            // If null, handle the search for equality or inequality
            //
            if (readData == null)
            {
                // A null read equals only a null comparison value and differs from any non-null
                // one. Every other operator throws.
                if (ESnlBinaryOperator.Equals == predicate.ComparisonOperator)
                    return predicate.ComparisonValue == null;

                if (ESnlBinaryOperator.NotEquals == predicate.ComparisonOperator)
                    return predicate.ComparisonValue != null;

                throw new Exception(
                    "null value was read; it cannot be tested for anything but equality with the value supplied.");
            }

            //
            // If null, handle the search for equality or inequality
            //
            if (predicate.ComparisonValue == null)
            {
                // A non-null read never equals a null comparison value. Relational operators
                // throw.
                if (ESnlBinaryOperator.Equals == predicate.ComparisonOperator)
                    return false;

                if (ESnlBinaryOperator.NotEquals == predicate.ComparisonOperator)
                    return true;

                throw new Exception(
                    "null value was supplied; it cannot be tested for anything but equality with the value read.");
            }

            //
            // Handle masked eq and neq
            //
            if ((predicate.ComparisonMask != null) && (ESnlBinaryOperator.Equals == predicate.ComparisonOperator ||
                                                      ESnlBinaryOperator.NotEquals == predicate.ComparisonOperator))
            {
                // The mask applies only to Equals and NotEquals. Without Indices, the first
                // ComparisonValue.BitSize bits of the read are compared. Relational operators
                // below ignore the mask.
                bool res = predicate.Indices == null
                    ? readData.MaskedMatch(0, predicate.ComparisonValue.BitSize, predicate.ComparisonValue,
                                           predicate.ComparisonMask)
                    : readData.MaskedMatch(predicate.Indices, predicate.ComparisonValue, predicate.ComparisonMask);

                return ESnlBinaryOperator.Equals == predicate.ComparisonOperator ? res : !res;
            }

            //
            // Perform this step before checking for size mismatch, so that this function can be used
            // to confirm bit values at a specified bit index
            //
            if (predicate.Indices != null)
            {
                // Narrowing first lets a short value test selected bits. For example, Indices {4,
                // 5} against a 2-bit value compares just those two bits, without a size mismatch
                // against the whole field.
                readData = readData.Copy(predicate.Indices);
            }
            
            //
            // compare the two states of the data
            //
            var cmp = readData.Compare(0, readData.BitSize, predicate.ComparisonValue, 0,
                predicate.ComparisonValue.BitSize);
            switch (predicate.ComparisonOperator)
            {
                case ESnlBinaryOperator.Equals:
                    return cmp == 0;
                case ESnlBinaryOperator.NotEquals:
                    return cmp != 0;
                case ESnlBinaryOperator.GreaterThan:
                    // Greater and less test for exactly 1 and -1, so Compare must return only -1,
                    // 0 or 1. The "or equal" cases are written as "not the opposite sign".
                    return 1 == cmp;
                case ESnlBinaryOperator.LessThan:
                    return -1 == cmp;
                case ESnlBinaryOperator.GreaterThanOrEqual:
                    return cmp != -1;
                case ESnlBinaryOperator.LessThanOrEqual:
                    return cmp != 1;
                default:
                    throw new Exception(string.Format("'{0}' is not a comparison operator.", predicate.ComparisonOperator));
            }
        }

        /// <summary>
        /// Clear all frames associated with this IStateContainer cursor.
        /// </summary>
        public void ClearAllFrames() { throw new NotImplementedException(); }

        /// <summary>
        /// Clear the IStateContainer data associated with this cursor.
        /// <para>This is the superset of ClearAllFrames(), so require less knowledge about the underlying semantics
        /// which are different in different environments.  For example, using the DalHw environment, most reads from
        /// a container return the contents of a hardware register, unless they are set to return the contents of a specific 'frame'.
        /// This Clear() function will clear any cached frames, but also restore the read behavior to read real hardware.
        /// <para/>
        /// Since this method works by restoring the container to pristine state, this method will return false if the operation
        /// results in the same state.  This can happen in IStateContainers that only read real data.
        /// <para/>
        /// Similarly, in a traditional instantiated hardware environment, if the user buys twice as many cpus in order to
        /// ramp up processing bandwidth, the user would clean up temporary written state using Clear(), such that the
        /// additional cpus would not operate with enhanced capability than the original purchase intended.  On the other
        /// hand, in a virtual Sim environment wired to actual executing software, the user may wish to clear IO operations
        /// modeled by Sim-Governed Processes (such performed by Execution Environment Components, or EECs) but not clear
        /// temporary processor state (including mode and other work-parameters, similar to internal (not frame based)
        /// but non-permanent state).</para>
        /// </summary>
        public void Clear() { throw new NotImplementedException(); }

        /// <summary>
        /// Determine whether the stored data in this node has an active binding with actual data.
        /// <para>Newly minted containers will return false, because no binding is in place.  In order
        /// to get an actual data binding in a container, read the state.  That read will force an
        /// actual allocation according the the model (and size), slice, and instance.</para>
        /// </summary>
        public bool HasValue {
            get {
                // Checking HasValue resolves and caches the binding as a side effect.
                if (currentBinding != null) return true;
                RefreshCurrentBinding();
                return currentBinding != null; // if this is still null, we couldn't build a data binding.
            }
        }

        private DataStore RecurseRead() {
            throw new NotImplementedException("No RecurseRead yet for CAR");
        }

        /// <summary>
        /// True if the current node has no data when retrieved from container.
        /// </summary>
        public bool IsSparse { get { throw new NotImplementedException(); } }


        /// <summary>
        /// List of frames which over which this data has been written during the current simulation session.
        /// </summary>
        public int[] FrameList { get { throw new NotImplementedException(); } }

        /// <summary>
        /// Write all bits in the node.
        /// <para>Note that some languages (like C) disambiguate passing the Data parameter to an overloaded "Write" function.</para>
        /// </summary>
        /// <param name="data">The value to write into this node</param>
        public void Write(DataStore data) {
            if (currentBinding == null) RefreshCurrentBinding();
            if (currentBinding != null) {
                long absOffset = this.currentOffset + this.currentBinding.Offset;
                int fieldSize = this.currentShell.BitIndices.Count;
                if (currentDistribution != null) {
                    var distribToUse = currentDistribution.Copy(absOffset);
                    // The shifted distribution is cut to positions 0 to fieldSize-1. For example,
                    // an 8-bit field takes Slice(0, 7), so a longer distribution is not written
                    // past the field.
                    distribToUse = distribToUse.Slice(0, fieldSize - 1); // because fields can also use slicing
                    currentBinding.Data.Write(data, distribToUse);
                } else currentBinding.Data.Write(data, absOffset, fieldSize); // somewhat more efficient for write; not needed for read
                return;
            }
            RecurseWrite((BitData)data);
        }
        internal DataStore RecurseWrite(DataStore data) { throw new NotImplementedException(); }

        public bool Write(string snlNavExpr, DataStore data, GrowTreeWithSnlArgs growTreeArgs) { throw new NotImplementedException(); }

        /// <summary>
        /// Indices must be within current node size, can't slice indices here
        /// </summary>
        public void Write(IndexList absIndices, DataStore data) { throw new NotSupportedException("Deprecated (not supported in CAR): no Write with absIndices"); }

        /// <summary>
        /// Works on a clone so this cursor does not move. Unlike Read(string), an unreachable node
        /// throws rather than returning quietly.
        /// </summary>
        public void Write(string state, DataStore data) { IStateNav nav = this.Clone(); if (nav.MoveToNode(state)) nav.Write(data); else throw new Exception("unable to write data to node"); }

        /// <summary>
        /// Attempt to get an outgoing edge based on the data passed in.
        /// Edges only need a class name since they are defined inline in the model.
        /// </summary>
        /// <param name="name">Name of the outgoing edge node</param>
        /// <param name="instance">Instance of the edge being searched for.</param>
        /// <param name="edge">If found, the edge for the requested segment</param>
        /// <returns>True if the edge is found, false if not.</returns>
        public bool GetChildEdge(string name, int instance, out IStateEdge edge) {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Attempt to get an outgoing edge based on the data passed in.
        /// Edges only need a class name since they are defined inline in the model.
        /// </summary>
        /// <param name="name">Name of the outgoing edge node</param>
        /// <param name="instance">Instance of the edge being searched for.</param>
        /// <param name="childNumber">If found, the order number of the asked child</param>
        /// <returns>True if the edge is found, false if not.</returns>
        public bool GetChildNumber(string name, int instance, out int childNumber) {
            childNumber = 0;
            int l;
            // Child numbers count every instance of every earlier child shell. For example, with
            // children A (3 instances) and B (2 instances), B at instance position 1 is child
            // number 3 + 1 = 4. If nothing matches, -1 is returned.
            foreach (Shell child in currentShell.ShellVertex.Children) {
                if (child.Name == name && child.TryGetInstancePosition(instance, out l)) {
                    childNumber += l;
                    return true;
                }
                else {
                    childNumber += child.InstanceCount;
                }
            }
            childNumber = -1;
            return false;
        }

        /// <summary>
        /// Gets the names of children one generation deeper in the model.
        /// </summary>
        /// <returns>Array of all unique names of the children</returns>
        public string[] GetNextGenUniqueNames() {
            List<string> l = new List<string>(currentShell.ShellVertex.Children.Count);
            foreach (Shell child in currentShell.ShellVertex.Children) {
                // Names are kept in first-seen order. The same name on several shells appears
                // once.
                if (!l.Contains(child.Name))
                    l.Add(child.Name);
            }
            return l.ToArray();
        }

        /// <summary>
        /// Gets the nodes at the next generation in the chip if they match the specified vertex type name.
        /// <para>If no matching node type is found, this function returns an empty list (rather than null).</para>
        /// </summary>
        /// <param name="nodeName">The name of the node to find and return in the list.  If you want to enumerate all nodes, use GetNextGenNavList() without a parameter.</param>
        /// <returns>The list of all stuff.</returns>
        public IStateNavIterator GetNextGenNodes(string nodeName) {
            NavIterator nl = new NavIterator();
            try {
                var count = currentShell.ShellVertex.ChildCount;
                // A vertex with no children gives an empty iterator, never null.
                if (count <= 0) return nl;

                AncestralShells shells = new AncestralShells(this.currentAncestry);
                // The current vertex is pushed onto the copied ancestry only when its shell does
                // not already hold the parent link, so each child can find its way back up.
                if (!currentShell.ParentStoredInShell)
                    shells.Push(currentShell, currentInstance);

                foreach (Shell child in currentShell.ShellVertex.Children) {
                    if (child.Name == nodeName) {
                        foreach (int childInstance in child.Instances) {
                            Navigator c = new Navigator(child, shells, childInstance);
                            // Each child gets the container but no binding, so it resolves its own
                            // binding on first access.
                            c.Container = this.currentContainer;
                            nl.AppendNode(c);
                        }
                    }
                }
            }
            catch (Exception) { nl.Dispose(); throw; }
            return nl;
        }

        public void Subscribe(EAccessEvents eve, EventHandler<AccessEventArgs> handler) { throw new NotImplementedException(); }

        public void Subscribe(EAccessEvents eve, EventHandler<AccessEventArgs> handler, AccessEventParameters p) { throw new NotImplementedException(); }

        public void Unsubscribe(EAccessEvents eve, EventHandler<AccessEventArgs> handler) { throw new NotImplementedException(); }

        public void Subscribe(ECustomAccessEvents eve, string accessor, EventHandler<AccessEventArgs> handler) { throw new NotImplementedException(); }

        public void Subscribe(ECustomAccessEvents eve, string accessor, EventHandler<AccessEventArgs> handler, object customParameters) { throw new NotImplementedException(); }

        public void Subscribe(ECustomAccessEvents eve, string accessor, EventHandler<AccessEventArgs> handler, object customParameters, AccessEventParameters p) { throw new NotImplementedException(); }

        public void Unsubscribe(ECustomAccessEvents eve, string accessor, EventHandler<AccessEventArgs> handler) { throw new NotImplementedException(); }

        /// <summary>
        /// Do a one-to-one comparison of all nodes beneath "nav" with our current node and print any non-match
        /// </summary>
        /// <returns>A string containing the output of the displayed non matches between the 2 navigator trees</returns>
        public string DiffPrintLeaves(IStateNav nav) {
            if (nav == null) new ArgumentNullException("nav");
            StringBuilder sb = new StringBuilder();
            // A null nav produces an empty string.
            if (nav != null) StateNav.DiffPrintLeavesWorker(this, nav, sb);
            return sb.ToString();
        }

        public IStateNav FindFirstDown(ISnlNodeInfo nodesToFind) {
            return FindFirstDown(nodesToFind, string.Empty, null, null);
        }

        public IStateNav FindFirstDown(ISnlNodeInfo nodesToFind, string slice, ISnlToken[] predicate,
                                       ISnlDownOptions down) {
            List<IStateNav> res;
            //
            // handle the basic case (for match predicate requiring match of ALL criteria (that instance is populated)
            // this is not typical of the real use case, where this function is looking for the things that mightExist.
            // that is, one should not assume the named instances have anyting in them .
            //
            if (!(string.IsNullOrEmpty(slice) && predicate == null)
                && !(string.IsNullOrEmpty(nodesToFind.NamePattern) && string.IsNullOrEmpty(nodesToFind.InstancePattern)))
                res = StateSnlNav.GenericFindDown(this, nodesToFind, int.MaxValue, down, false, true, null);
            else
                res = StateSnlNav.GenericFindDown(this, nodesToFind, 1, down, false, false, null);

            // Slices are applied before the match predicate. The first survivor is returned, or
            // null if none.
            res = res.GetSlices(slice);

            //
            // handle the case where we must search for a match predicate by a userDefinedIndexValue
            //
            res = res.GetMatchPredicate(predicate);

            return res.Count > 0 ? res[0] : null;
        }

        public List<IStateNav> FindAllDown(ISnlNodeInfo nodesToFind) {
            return FindAllDown(nodesToFind, string.Empty, null, null);
        }

        public List<IStateNav> FindAllDown(ISnlNodeInfo nodesToFind,
                                           string slice,
                                           ISnlToken[] predicate,
                                           ISnlDownOptions down) {
            List<IStateNav> res;
            if (string.IsNullOrEmpty(nodesToFind.NamePattern) && string.IsNullOrEmpty(nodesToFind.InstancePattern)) {
                res = StateSnlNav.GenericFindDown(this, nodesToFind, int.MaxValue, down, false, true, null);
            }
            else {
                res = StateSnlNav.GenericFindDown(this, nodesToFind, int.MaxValue, down, false, false, null);
            }
            res = res.GetSlices(slice);
            res = res.GetMatchPredicate(predicate);
            return res;
        }

        public void FindAllDownPathsForNodeName(string nodeName, int maxResults, out List<string> results, out int nodeCount) {
            FindAllDownPathsForNodeName(nodeName, maxResults, false, out results, out nodeCount);
        }
        public void FindAllDownPathsForNodeName(string nodeName, int maxResults, bool excludeNonVisible, out List<string> results, out int nodeCount) {
            // Only plain names are accepted. A '[' means an instance or slice and is rejected.
            if (string.IsNullOrEmpty(nodeName)) throw new ArgumentException("nodeName is null or empty");
            if (nodeName.Contains("[")) throw new NotSupportedException("This particular Find function does not accept instances or slicing, like that one found in: " + nodeName);
            EStrMatch matchType;
            // Derives the match type from the name and replaces nodeName with the rewritten
            // pattern used for the search.
            StateSnlNav.DetermineStringMatch(nodeName, out nodeName,out matchType);
            StateSnlNav.NewGenericFindDownPaths(this, nodeName, matchType, maxResults, excludeNonVisible, out results, out nodeCount);
        }

        public IStateNav FindFirstUp(ISnlNodeInfo nodesToFind) {
            return FindFirstUp(nodesToFind, string.Empty, null, null);
        }

        public IStateNav FindFirstUp(ISnlNodeInfo nodesToFind, string slice, ISnlToken[] predicate, ISnlUpOptions up) {
            // As in FindFirstDown, only one hit is collected unless a slice or predicate has to
            // filter the results.
            var res = StateSnlNav.GenericFindUp(this,
                                                nodesToFind,
                                                (string.IsNullOrEmpty(slice) && predicate == null)
                                                    ? 1
                                                    : int.MaxValue,
                                                up);
            res = res.GetSlices(slice);

            //
            // handle the case where we must search for a match predicate by a userDefinedIndexValue
            //
            res = res.GetMatchPredicate(predicate);

            return res.Count > 0 ? res[0] : null;
        }

        public List<IStateNav> FindAllUp(ISnlNodeInfo nodesToFind) {
            return FindAllUp(nodesToFind, string.Empty, null, null);
        }

        public List<IStateNav> FindAllUp(ISnlNodeInfo nodesToFind,
                                         string slice,
                                         ISnlToken[] predicate,
                                         ISnlUpOptions up) {
            return StateSnlNav.GenericFindUp(this,
                                             nodesToFind,
                                             int.MaxValue,
                                             up).GetSlices(slice).GetMatchPredicate(predicate);
        }

        public List<IStateNav> FindLeaves(ISnlNodeInfo nodesToFind) {
            return FindLeaves(nodesToFind, string.Empty, null);
        }

        /// <summary>
        /// Find matching child nodes (true leaf nodes) below the current node in a tree
        /// </summary>
        /// <remarks>
        /// Any node that doesn't have any children is considered a leaf node
        /// </remarks>
        /// <param name="nodesToFind">Name and instance patterns of nodes to search for.</param>
        /// <param name="slice">Slice definition within the found node</param>
        /// <param name="predicate">Match predicate to evaluate for nodes found</param>
        /// <returns>List of node cursors</returns>
        public List<IStateNav> FindLeaves(ISnlNodeInfo nodesToFind,
                                          string slice,
                                          ISnlToken[] predicate) {
            return
                StateSnlNav.GenericFindDown(this, nodesToFind, int.MaxValue, null, true, true, null)
                           .GetSlices(slice)
                           .GetMatchPredicate(predicate);
        }

        public IStateNav FindFirstUpDown(ISnlNodeInfo nodesToFind) {
            return FindFirstUpDown(nodesToFind, string.Empty, null, null, null);
        }

        public IStateNav FindFirstUpDown(ISnlNodeInfo nodesToFind,
                                         string slice,
                                         ISnlToken[] predicate,
                                         ISnlUpOptions up,
                                         ISnlDownOptions down) {
            // Same limit rule: one hit unless slicing or a predicate needs more candidates.
            var res = StateSnlNav.GenericFindUpDown(this,
                                                    nodesToFind,
                                                    (string.IsNullOrEmpty(slice) && predicate == null)
                                                        ? 1
                                                        : int.MaxValue,
                                                    down,
                                                    up);
            res = res.GetSlices(slice);

            //
            // handle the case where we must search for a match predicate by a userDefinedIndexValue
            //
            res = res.GetMatchPredicate(predicate);

            return res.Count > 0 ? res[0] : null;
        }

        public List<IStateNav> FindAllUpDown(ISnlNodeInfo nodesToFind) {
            return FindAllUpDown(nodesToFind, string.Empty, null, null, null);
        }

        /// <summary>
        /// Find matching nodes both up and down from the current node.
        /// </summary>
        /// <remarks>
        /// This function is the combination of the FindAllUp and FindAllDown methods.
        /// </remarks>
        /// <param name="nodesToFind">Name and instance patterns of nodes to search for.</param>
        /// <param name="slice">Slice pattern within the found node</param>
        /// <param name="predicate">Match predicate to evaluate for nodes found</param>
        /// <param name="up">Options for how to search up the tree</param>
        /// <param name="down">Options for how to search down the tree</param>
        /// <returns>List of node cursors</returns>
        public List<IStateNav> FindAllUpDown(ISnlNodeInfo nodesToFind,
                                             string slice,
                                             ISnlToken[] predicate,
                                             ISnlUpOptions up,
                                             ISnlDownOptions down) {
            return StateSnlNav.GenericFindUpDown(this,
                                                 nodesToFind,
                                                 int.MaxValue,
                                                 down,
                                                 up).GetSlices(slice).GetMatchPredicate(predicate);
        }

        /// <summary>
        /// Determine whether the named node exists as a child one generation deeper in the chip.
        /// </summary>
        /// <param name="name">The name of the node to search for in the next generation (children)</param>
        /// <returns>whether the named node exists as a child one generation deeper in the chip</returns>
        public bool HasChild(string name) { throw new NotImplementedException(); }

        public ISnlResult Evaluate(string snlExpr) { return new SnlParser().Evaluate(this, snlExpr); }

        public IStateNav SelectSingleNode(string snlExpr) { return new SnlParser().SelectSingleNode(this, snlExpr); }

        public IStateNavIterator Select(string snlExpr) {
            var res = new SnlParser().Select(this, snlExpr);
            // A null parser result becomes an empty iterator, so callers never get null.
            if (res != null) return new NavIterator(res);
            else return new NavIterator();
        }

        internal IStateNavIterator SelectChildren(string snlExpr) { throw new NotImplementedException(); }

        internal IStateNavIterator SelectChildrenByCustomId(int customIdValue, int andMask) {
            // Matching uses only the masked bits. For example, value 0x12 with mask 0xF0 gives
            // 0x10, and a child whose CustomId is 0x1A matches. Only instance 0 of each matching
            // shell is returned.
            int cid = customIdValue & andMask;
            IStateNavIterator res = new NavIterator();
            foreach (Shell s in currentShell.ShellVertex.Children) {
                if ((s.Properties.CustomId & andMask) == cid) {
                    var nav = (Navigator)(this.Clone());
                    nav.NavigateToChild(s, 0);
                    res.AppendNode(nav);
                }
            }
            return res;
        }

        /// <summary>
        /// Search current node for vertices that are child nodes and have a custom ID matching the preset IDvalue and their
        /// contents map *to* the given matching data correctly.
        /// </summary>
        /// <remarks>
        /// Same as SelectChildrenByCustomId, but can further constrain the match by checking child node contents against the given 
        /// match pattern Takes care of managing any instances that child shells may have.
        /// </remarks>
        /// <param name="customIdValue">Value to search for in the custom id field on a child node</param>
        /// <param name="customIdValueMask">Bitmask to test child's custom Id against</param>
        /// <param name="offset">TO BE DETERMINED</param>
        /// <param name="match">Data to use when comparing to data for each child</param>
        /// <param name="mask">Bitmask to use when comparing data from each child to match data</param>
        internal IStateNavIterator SelectChildrenByCustomId(int customIdValue, int customIdValueMask, int offset, BitData match, BitData mask) {
            int cid = customIdValue & customIdValueMask;
            IStateNavIterator res = new NavIterator();
            try {
                if (currentBinding == null) RefreshCurrentBinding();
                if (currentBinding != null && currentBinding.Data != null) {
                    var cont = currentBinding.Data;
                    // The base is offset plus node offset plus binding offset. When a distribution
                    // exists, only its first index is added.
                    long absOffset = offset + this.currentOffset + this.currentBinding.Offset + (currentDistribution == null ? 0 : currentDistribution.First);
                    int matchSize = match.BitSize;
                    if (mask != null) {
                        throw new NotImplementedException("not supporting masks quite yet");
                    }
                    else {
                        foreach (var c in currentShell.ShellVertex.Children) {
                            if ((c.Properties.CustomId & customIdValueMask) == cid) {
                                if (c.OffsetIntoParent >= 0) {
                                    // Each instance sits InstanceSpread bits after the previous
                                    // one. For example, base 100, child offset 8, spread 16 and 3
                                    // instances compare at bits 108, 124 and 140.
                                    long childOffset = absOffset + c.OffsetIntoParent;
                                    if (c.InstanceCount == 1) {
                                        if (cont.Compare(childOffset, matchSize, match, 0, matchSize) == 0) {
                                            var nav = (Navigator)(this.Clone());
                                            nav.NavigateToChild(c, 0);
                                            res.AppendNode(nav);
                                        }
                                    }
                                    else {
                                        int relOffset = 0;
                                        int instSpread = c.InstanceSpread;
                                        for (int i = 0; i < c.InstanceCount; i++) {
                                            if (cont.Compare(childOffset + relOffset, matchSize, match, 0, matchSize) == 0) {
                                                var nav = (Navigator)(this.Clone());
                                                nav.NavigateToChild(c, i);
                                                res.AppendNode(nav);
                                            }
                                            relOffset += instSpread;
                                        }
                                    }
                                }
                                else {
                                    throw new NotImplementedException("don't support adopted children in the SelectChildrenByValue yet :^)");
                                }
                            }
                        }
                    }
                }
                else {
                    throw new NotImplementedException("don't support looking for children when the currentBinding is not known --yet");
                }
            } catch (Exception ex) {
                res.Dispose(); throw ex;
            }
            return res;
        }

        /// <summary>
        /// Search current node for vertices that are child nodes and their contents match *to* the given matching data
        /// correctly.
        /// </summary>
        /// <remarks>
        /// Takes care of managing any instances that child shells may have.
        /// </remarks>
        /// <param name="offset">TO BE DETERMINED</param>
        /// <param name="match">Data to use when comparing to data for each child</param>
        /// <param name="mask">Bitmask to use when comparing data from each child to match data</param>
        public IStateNavIterator SelectChildrenByValue(int offset, BitData match, BitData mask) {
            // Result navigators are cloned from this entry-time copy, not from this object.
            Navigator n = (Navigator)(this.Clone());
            IStateNavIterator res = new NavIterator();
            try {
                if (currentBinding == null) RefreshCurrentBinding();
                if (currentBinding != null && currentBinding.Data != null) {
                    var cont = currentBinding.Data;
                    long absOffset = offset + this.currentOffset + this.currentBinding.Offset + (currentDistribution == null ? 0 : currentDistribution.First);
                    int matchSize = match.BitSize;
                    if (mask == null) {
                        foreach (var c in currentShell.ShellVertex.Children) {
                            if (c.OffsetIntoParent >= 0) {
                                long childOffset = absOffset + c.OffsetIntoParent;
                                if (c.InstanceCount == 1) {
                                    if (cont.Compare(childOffset, matchSize, match, 0, matchSize) == 0) {
                                        var nav = (Navigator)(n.Clone());
                                        nav.NavigateToChild(c, 0);
                                        res.AppendNode(nav);
                                    }
                                }
                                else {
                                    int relOffset = 0;
                                    int instSpread = c.InstanceSpread;
                                    for (int i = 0; i < c.InstanceCount; i++) {
                                        if (cont.Compare(childOffset + relOffset, matchSize, match, 0, matchSize) == 0) {
                                            var nav = (Navigator)(n.Clone());
                                            nav.NavigateToChild(c, i);
                                            res.AppendNode(nav);
                                        }
                                        relOffset += instSpread;
                                    }
                                }
                            }
                            else {
                                throw new NotImplementedException("don't support adopted children in the SelectChildrenByValue yet :^)");
                            }
                        }
                    }
                    else {
                        BitData mapped = new BitData(matchSize);
                        // mapped holds match AND mask, computed once. Each child's bits are masked
                        // the same way before comparing, so bits outside the mask are ignored. For
                        // example, mask 0x0F and match 0x35 give 0x05, and a child holding 0xA5
                        // matches.
                        mapped.BitwiseOp(0, matchSize, mask, 0, matchSize, match, 0, matchSize, EBitwiseOperation.AND);
                        foreach (var c in currentShell.ShellVertex.Children) {
                            if (c.OffsetIntoParent >= 0) {
                                if (c.InstanceCount == 1) {
                                    var childContents = cont.Read(absOffset + c.LongOffsetIntoParent, matchSize);
                                    childContents.BitwiseOp(0, matchSize, mask, 0, matchSize, childContents, 0, matchSize, EBitwiseOperation.AND);
                                    if (childContents.Compare(0, matchSize, mapped, 0, matchSize) == 0) {
                                        var nav = (Navigator)(n.Clone());
                                        nav.NavigateToChild(c, 0);
                                        res.AppendNode(nav);
                                    }
                                }
                                else {
                                    // Offsets are kept as long here, so large spreads times
                                    // instance counts do not wrap.
                                    long relOffset = 0;
                                    long instSpread = c.InstanceSpread;
                                    long childOffset = absOffset + c.OffsetIntoParent;
                                    for (int i = 0; i < c.InstanceCount; i++) {
                                        var childContents = cont.Read(childOffset + relOffset, matchSize);
                                        childContents.BitwiseOp(0, matchSize, mask, 0, matchSize, childContents, 0, matchSize, EBitwiseOperation.AND);
                                        if (childContents.Compare(0, matchSize, mapped, 0, matchSize) == 0) {
                                            var nav = (Navigator)(n.Clone());
                                            nav.NavigateToChild(c, i);
                                            res.AppendNode(nav);
                                        }
                                        relOffset += instSpread;
                                    }
                                }
                            }
                            else {
                                throw new NotImplementedException("don't support adopted children in the SelectChildrenByValue yet :^)");
                            }
                        }
                    }
                }
                else {
                    throw new NotImplementedException("don't support looking for children when the currentBinding is not known --yet");
                }
            }
            catch (Exception ex) {
                res.Dispose(); throw ex;
            }
            return res;
        }

        public bool MoveToNode(string snlExpr) {
            return new SnlParser().MoveToNode(this, snlExpr);
        }

        /// <summary>
        /// Navigate to the child node with the given state string name and position/instance,
        /// such that the current node pointer/cursor is the new desired child node.  If there
        /// are multiple sub-nodes with the same base name, you must indicate the position
        /// (aka "instance").
        /// </summary>
        /// <param name="id">Name+Instance of child node to go down to.
        /// This may be accomplished as a single conjoined string, like 'iommu_unit[0]',
        /// or as separated by any one of '.', '[', '(', or ':'.</param>
        public virtual bool MoveToChild(string id) {
            // Only "name[instance]" is split, and the id is assumed to end with ']'. For example,
            // "iommu_unit[2]" gives name "iommu_unit" and passes "2" to DalConvert.ToI32. Without
            // '[' the first child of that name is entered at instance 0.
            int bracketIndex = id.IndexOf('[');
            if (bracketIndex >= 0) {
                string name = id.Substring(0, bracketIndex);
                int instance = DalConvert.ToI32(id.Substring(bracketIndex + 1, id.Length - bracketIndex - 2));
                return MoveToChild(name, instance);
            }
            else return MoveToFirstChild(id);
        }

        /// <summary>
        /// Attempt to descend to the first child of this node matching the requested name.
        /// <para>If no map/distribution of child instances is present, this function trivially
        /// descends to instance zero, as though no multi-instance or sparse child enumerations might
        /// even be possible.</para>
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        internal virtual bool MoveToFirstChild(string name) {
            Shell child = currentShell.ShellVertex.GetChild(name, 0);
            if (child != null) {
                NavigateToChild(child, 0); return true;
            }
            return false;
        }

        /// <summary>
        /// Same as MoveToChild(string id) except you supply the class name (CLX enumeration)
        /// and instance number separately.
        /// </summary>
        /// <param name="name">Base enumeration string for the child in the traversal.
        /// </param>
        /// <param name="instance"></param>
        public virtual bool MoveToChild(string name, int instance) {
            Shell child = currentShell.ShellVertex.GetChild(name, instance);
            if (child != null) {
                NavigateToChild(child, instance); return true;
            }
            return false;
        }

        /// <summary>
        /// Move to the indexed child node of the current node.
        /// </summary>
        /// <param name="childNumber">Which child node to go down to.  Specify zero for the first child.</param>
        public virtual bool MoveToChild(int childNumber) {
            // Numbers outside 0 to ChildCount-1 return false without moving. GetChild turns the
            // number into a shell and instance.
            if (childNumber < 0 || childNumber >= ChildCount) return false;
            Shell child; int instance;
            if (currentShell.ShellVertex.GetChild(childNumber, out child, out instance)) {
                NavigateToChild(child, instance); return true;
            }
            return false;
        }

        /// <summary>
        /// Moves to the first node above the current position in the chip model that has an active DUnit.
        /// </summary>
        /// <returns></returns>
        public virtual bool MoveUpToFirstDeviceNode() { throw new NotImplementedException(); }

        /// <summary>
        /// Moves to the first child node of the current node.
        /// </summary>
        /// <returns></returns>
        public virtual bool MoveToFirstChild() { return MoveToChild(0); }

        /// <summary>
        /// Moves to the next sibling IStateVertex after the current instance.
        /// For example, a class that has 5 instances and is the third child of its parent, then
        /// the next sibling would be the fourth child of the parent.
        /// </summary>
        /// <returns></returns>
        public virtual bool MoveToNextSibling() { throw new NotImplementedException(); }

        /// <summary>
        /// Moves to the next sibling entry with the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public virtual bool MoveToNextSibling(string name) { throw new NotImplementedException(); }

        /// <summary>
        /// Navigate to the parent node of the current node, such that the current node pointer/cursor is the
        /// new desired parent node.
        /// </summary>
        public virtual bool MoveToParent() {
            Shell parent; int instance;
            // The parent comes from the shell when it holds one, otherwise from the top of the
            // ancestry. A root with no ancestry returns false and does not move.
            if (!currentShell.TryGetParent(out parent, out instance)) {
                if (currentAncestry.GenerationCount > 0) parent = currentAncestry.Peek(out instance);
                else return false;
            }
            NavigateToParent(parent, instance);
            return true;
        }

        /// <summary>
        /// Moves to the previous sibling IStateVertex before the current instance.
        /// For example, a class that has 5 instances and is the third child of its parent, then
        /// the previous sibling would be the second child of the parent.
        /// </summary>
        public virtual bool MoveToPreviousSibling() { throw new NotImplementedException(); }

        /// <summary>
        /// Moves to the previous sib entry with the given name
        /// </summary>
        /// <param name="name"></param>
        public virtual bool MoveToPreviousSibling(string name) {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Navigates as close as possible to the root node.
        /// </summary>
        /// <returns></returns>
        public bool MoveToRoot() {
            // Returns false if already at the root. Otherwise it climbs until MoveToParent fails
            // and returns true.
            if (IsRoot) return false;
            while (MoveToParent()) { }
            return true;
        }
        /// <summary>
        /// Leaves the current shell downwards and enters the given child shell at the given instance.
        /// </summary>
        internal virtual void NavigateToChild(Shell child, int instance) {
            // Leave runs before Enter, so the shell being left still sees the navigator at its own
            // vertex.
            currentShell.LeaveGoingDown(this);
            child.EnterFromAbove(this, instance);
        }

        internal virtual void NavigateToParent(Shell parent, int instance) {
            currentShell.LeaveGoingUp(this);
            parent.EnterFromBelow(this, instance);
        }

        /// <summary>
        /// Returns whether the polymorphs behavior should be used for the current vertex.
        /// </summary>
        public bool IsPolymorphicNode {
          get { throw new NotImplementedException(); }
        }

        public virtual List<DataStore> ReadGen(int nthGeneration) {
            List<DataStore> ret = new List<DataStore>();
            StateNav.ReadGen(this, nthGeneration, ret);
            return ret;
        }

        public object ReadObj() { throw new NotImplementedException(); }

        public object ReadObj(string snlNavExpr) { throw new NotImplementedException(); }

        public void WriteObj(object obj) { throw new NotImplementedException(); }
        public bool WriteObj(string snlNavExpr, object obj) { throw new NotImplementedException(); }

        public bool HasBinding {
            get {
                if (this.currentBinding != null) return true;
                RefreshCurrentBinding();
                return this.currentBinding != null;
            }
        }
        public string Element { get { return this.currentShell.Element; } }
        /// <summary>
        /// Preferred usage pattern for enumerating all of the children of the current vertex.
        /// </summary>
        /// <example>for (var l = nav.GetNextGenNavList(); l.MoveNext(); ) { Console.WriteLine(((Navigator)l.Current).Name); } </example>
        /// <returns></returns>
        public IStateNavList GetNextGenNavListChildren() {
            return new NavListChildren(this);
        }

        public IStateNavList GetNextGenNavList() {
            List<IStateNav> lnav;
            if (currentShell.ShellVertex.Children != null) {
                lnav = new List<IStateNav>(currentShell.ShellVertex.Children.Count);
                for (int i = 0; i < currentShell.ShellVertex.Children.Count; i++) {
                    Navigator c = (Navigator)(this.Clone());
                    // A child that cannot be entered is skipped, so list positions can fall behind
                    // child numbers.
                    if (c.MoveToChild(i)) lnav.Add(c);
                }
            }
            else
                lnav = new List<IStateNav>();
            return new NavListStandard(lnav);
        }

        public IStateNavList GetNextGenNavListStandard() {
            return GetNextGenNavList();
        }

        /// <summary>
        /// Allow new nodes to be appended to an existing nav list
        /// </summary>
        /// <param name="list"></param>
        public void UpdateNextGenNavList(IStateNavList list) {
            if (list == null) throw new ArgumentNullException("navList");
            List<IStateNav> lnav = list as List<IStateNav>;
            if (lnav == null) throw new NotSupportedException("UpdateNextGenNavList only works on List<IStateNav> lists right now");
            if (currentShell.ShellVertex.Children != null) {
                // Children are appended starting at the list's current count, which is taken as
                // the number already present. For example, a list of 3 with 5 children gains
                // children 3 and 4.
                for (int i = lnav.Count; i < currentShell.ShellVertex.Children.Count; i++) {
                    Navigator c = (Navigator)(this.Clone());
                    if (c.MoveToChild(i)) lnav.Add(c);
                }
            }
        }

        /// <summary>
        /// Gets the nodes one generation deeper in the chip.
        /// </summary>
        public IStateNavIterator GetNextGenNodes() { return new ChildIterator(this); }

        /// <summary>
        /// Gets a list of formatted strings and their respective object ids for each child under
        /// the current node using the delegate. Returns the list between the startChildNumber and endChildNumber
        /// <param name="formatter">User defined delegate that defines output fromatting for each child, Takes the destination navigator as its one parameter</param>
        /// <param name="startChildNumber">starting child number we're looking at in the model.</param>
        /// <param name="endChildNumber">upto what child number we're looking at in the model. Use -1 for model range.</param>
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Object> GetNextGenFormatted(DIStateNavFormatter formatter, int startChildNumber, int endChildNumber) {
            List<Shell> children = currentShell.ShellVertex.Children ?? new List<Shell>();

            // -1 or any negative end means the last child. The result has end-start+1 slots; for
            // example, children 2 to 4 give 3 entries.
            if (endChildNumber < 0) endChildNumber = children.Count - 1;

            Object[] objReturn = new Object[endChildNumber - startChildNumber + 1];

            // The parent's binding is resolved first so the worker navigator can start from it.
            if (currentShell.Properties.BitIndices != null && currentBinding == null) RefreshCurrentBinding();
            Navigator destNav = (Navigator)(this.Clone());
            destNav.MoveToFirstChild();
            // Each child is then entered directly with EnterFromAbove at instance 0, without a
            // matching LeaveGoingDown.
            destNav.currentShell = null;

            if (children.Count <= endChildNumber) throw new IndexOutOfRangeException();
            for (int i = startChildNumber; i <= endChildNumber; i++) {
                // The parent's binding, distribution and offset are restored before each entry, so
                // every child is positioned relative to the parent rather than the previous child.
                destNav.currentBinding = this.currentBinding;
                destNav.currentDistribution = this.currentDistribution;
                destNav.currentOffset = this.currentOffset;
                children[i].EnterFromAbove(destNav, 0);
                // The formatter receives the same worker navigator on every call. It must not keep
                // the reference, because the next child overwrites it.
                objReturn[i - startChildNumber] = formatter(destNav);
            }
            return objReturn;
        }

        public IStateVertex[] GetNextGenVertices(int startChildNumber, int endChildNumber) {
            List<Shell> children = currentShell.ShellVertex.Children;

            // With no children an empty array is returned. The shells themselves are returned, not
            // navigators.
            if (children == null) return new IStateVertex[0];

            if (endChildNumber < 0) endChildNumber = children.Count - 1;
            IStateVertex[] objReturn = new IStateVertex[endChildNumber - startChildNumber + 1];

            int j = 0;
            for (int i = startChildNumber; i <= endChildNumber; i++) {
                objReturn[j++] = children[i];
            }
            return objReturn;
        }

        /// <summary>
        /// Get a list of IStateVertices and DataBindings for the current Navigator's children
        /// </summary>
        /// <param name="data">List of DataBindings</param>
        /// <param name="startChildNumber">AKA startIndex</param>
        /// <param name="endChildNumber">AKA endIndex</param>
        /// <returns></returns>
        public IStateVertex[] GetNextGenVertices(out DataStore[] data, int startChildNumber, int endChildNumber) {
            List<Shell> children = this.currentShell.ShellVertex.Children;

            if (children == null) {
                data = new DataStore[0];
                return new IStateVertex[0];
            }

            if (endChildNumber < 0) endChildNumber = children.Count - 1;

            int size = endChildNumber - startChildNumber + 1;
            data = new DataStore[size];
            IStateVertex[] objReturn = new IStateVertex[size];
            if (currentShell.Properties.BitIndices != null && this.currentBinding == null) RefreshCurrentBinding();
            Navigator destNav = (Navigator)(this.Clone());

            // Use the zeroth child to pass in BitIndices and size from parent
            destNav.MoveToFirstChild();
            destNav.currentShell = null;

            int j = 0;
            for (int i = startChildNumber; i <= endChildNumber; i++) {
                destNav.currentBinding = this.currentBinding;
                destNav.currentDistribution = this.currentDistribution;
                destNav.currentOffset = this.currentOffset;
                // Instance 0 of each child is read. A null read leaves a null entry in data.
                children[i].EnterFromAbove(destNav, 0);
                objReturn[j] = children[i];
                data[j] = destNav.Read();
                j++;
            }
            return objReturn;
        }

        /// <summary>
        /// Get a list of IStateVertices and Databindings for the child numbers passed in.
        /// </summary>
        /// <param name="data">List of DataBindings</param>
        /// <param name="childNumbers">List of child numbers to be used</param>
        /// <returns></returns>
        public IStateVertex[] GetNextGenVertices(out DataStore[] data, List<int> childNumbers) {
            List<Shell> children = this.currentShell.ShellVertex.Children;

            if (children == null) {
                data = new DataStore[0];
                return new IStateVertex[0];
            }

            if (childNumbers == null) {
                throw new ArgumentNullException("childNumbers");
            }

            int size = childNumbers.Count;
            data = new DataStore[size];
            IStateVertex[] objReturn = new IStateVertex[size];
            if (currentShell.Properties.BitIndices != null && this.currentBinding == null) RefreshCurrentBinding();
            Navigator destNav = (Navigator)(this.Clone());

            // Use the zeroth child to pass in BitIndices and size from parent
            destNav.MoveToFirstChild();
            destNav.currentShell = null;

            int i = 0;
            for (int j = 0; j < size; j++) {
                destNav.currentBinding = this.currentBinding;
                destNav.currentDistribution = this.currentDistribution;
                destNav.currentOffset = this.currentOffset;
                i = childNumbers[j];

                // Each requested child number is checked against Size before use; numbers beyond
                // it throw IndexOutOfRangeException.
                if (i > this.Size - 1)
                    throw new IndexOutOfRangeException("Error the index list contains invalid indicies");

                children[i].EnterFromAbove(destNav, 0);
                objReturn[j] = children[i];
                data[j] = destNav.Read();
            }
            return objReturn;
        }

        public IStateVertex[] GetNextGenVertices(out IndexList[] maps, out int minIndex, out int maxIndex, int startChildNumber, int endChildNumber) {
            List<Shell> children = this.currentShell.ShellVertex.Children;

            if (children == null) {
                // With no children both bounds are -1.
                minIndex = maxIndex = -1;
                maps = new IndexList[0];
                return new IStateVertex[0];
            }

            if (endChildNumber < 0) endChildNumber = children.Count - 1;

            int size = endChildNumber - startChildNumber + 1;
            maps = new IndexList[size];
            IStateVertex[] objReturn = new IStateVertex[size];

            // maxIndex starts at 0, so it is never below 0. An empty range leaves minIndex at
            // int.MaxValue. For example, maps 4 to 7 and 0 to 3 give min 0 and max 7.
            minIndex = int.MaxValue;
            maxIndex = 0;
            int j = 0;
            for (int i = startChildNumber; i <= endChildNumber; i++) {
                objReturn[j] = children[i];
                maps[j] = children[i].Map;
                int min = maps[j].GetMinIndex();
                if (min < minIndex) minIndex = min;

                int max = maps[j].GetMaxIndex();
                if (max > maxIndex) maxIndex = max;
                j++;
            }
            return objReturn;
        }

        /// <summary>
        /// Gets the bit map of a descendent node into the current node.  The map is null where a descendent is adopted
        /// (has no map into its parent).
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="descendentMap"></param>
        /// <returns></returns>
        public bool TryGetDescendentMap(string nodeId, out IndexList descendentMap) {
            Navigator descendentNav = this.Clone() as Navigator;
            if (descendentNav != null && descendentNav.MoveToNode(nodeId)) {
                descendentMap = descendentNav.MapIntoParent;
                if (descendentMap != null) {
                    // The maps are composed one generation at a time up to this node. A direct
                    // child needs no step, and a grandchild needs one step that slices its
                    // parent's map by the child's map.
                    int gen2walk = descendentNav.currentAncestry.GenerationCount - this.currentAncestry.GenerationCount;
                    for (int i = 1; i < gen2walk; i++) {
                        if (!descendentNav.MoveToParent())
                            throw new Exception("IState internal error: worker navigator got lost in TryGetDescendentMapToHere");
                        if (descendentNav.MapIntoParent == null) {
                            descendentMap = null; // NULL because we got to an adopted child (no map into parent)
                            break;
                        }
                        // MapIntoParent is slicable with IndexList since its the whole node.
                        descendentMap = descendentNav.MapIntoParent.Slice(descendentMap);
                    }
                }
                // Returns true whenever the node is found, even when the map is null because some
                // hop on the way is adopted.
                return true;
            }
            else {
                descendentMap = null;
                return false;
            }
        }

        public bool TryGetDescendentMaps(IEnumerable<string> nodeIds, out List<IndexList> descendentMaps) {
            descendentMaps = new List<IndexList>();
            foreach (string s in nodeIds) {
                IndexList il;
                // Stops at the first id that cannot be found. descendentMaps then holds only the
                // maps found so far, and may contain nulls for adopted nodes.
                if (!TryGetDescendentMap(s, out il)) return false;
                descendentMaps.Add(il);
            }
            return true;
        }

        public List<string> GetDescendentNames(bool fullPaths) {
            List<string> list = new List<string>();
            // Full paths are prefixed with this node's Id and a dot.
            if (fullPaths) GetDescendentPaths(ref list, new StringBuilder(Id + "."));
            else GetDescendentNames(ref list);

            return list;
        }

        protected void GetDescendentNames(ref List<string> list) {
            // Pre-order walk of plain names, so names repeat once per instance.
            foreach (IStateNav nav in GetNextGenNodes()) {
                list.Add(nav.Name);
                ((Navigator)nav).GetDescendentNames(ref list);
            }
        }

        protected void GetDescendentPaths(ref List<string> list, StringBuilder pathBuilder) {
            foreach (IStateNav nav in GetNextGenNodes()) {
                pathBuilder.Append(nav.Id);
                // After recursing, the child Id and its dot are trimmed off, restoring the prefix
                // for the next sibling. For example, "r." becomes "r.x", is passed down as "r.x.",
                // and returns to "r.".
                int pathIncrement = (nav.Id.Length + 1);
                list.Add(pathBuilder.ToString());
                pathBuilder.Append(".");
                ((Navigator)nav).GetDescendentPaths(ref list, pathBuilder);
                pathBuilder.Remove(pathBuilder.Length - pathIncrement, pathIncrement);
            }
        }

        /// <summary>
        /// Retrieve a string representation of the class Instance and indices.  Shows full path down through nodes if any of them
        /// have indices that define custom slicing/position.
        /// </summary>
        public override string ToString() { return this.Vertex == null ? "(vertex is null)" : (this.Name + (this.BitIndices == null ? "" : "._bits('" + this.BitIndices + "')")); }

        /// <summary>
        /// Returns a string with interesting information about each node, useful mostly in debugging as an IDE
        /// might evaluate a number of the useful properties for you when stopped at a breakpoint, but hides them
        /// in the debug tooltips (mouse over in the context of checkout or assignment code).  This function returns
        /// a one-stop shop for that information ease of reading.
        /// </summary>
        /// <returns></returns>
        public string Show() {
            StringBuilder sb = new StringBuilder();
            sb.Append("Node:        ").AppendLine(this.GetFormattedId(EShowFormat.Instance | EShowFormat.ClassName | EShowFormat.ShortDescription));
            sb.Append("Path:        ").AppendLine(this.Path);
            sb.Append("Children:    ");
            var children = this.GetNextGenVertices(0, -1);
            if (children.Length == 0) sb.AppendLine("(None)");
            else {
                sb.AppendLine();
                foreach (var child in children) sb.AppendLine("  " + child.Name);
            }
            return sb.ToString();
        }

        public string ToXml() {
            StringBuilder sb = new StringBuilder();
            Navigator curNav = (Navigator)(this.Clone());
            ShellToXml(sb, new IndexListStandard(this.currentInstance), curNav);
            return sb.ToString();
        }

        /// <summary>
        /// Calls the protected/internal _DebugText function in the current vertex, and dumps the tree as could
        /// be useful in a diagnostic opertion.
        /// </summary>
        public string __repr__() {
            StringBuilder sb = new StringBuilder();
            _DebugText(sb, string.Empty);
            return sb.ToString();
        }

        /// <summary>
        /// Calls the protected/internal _DebugText function in the current vertex, and dumps the tree as could
        /// be useful in a diagnostic opertion.
        /// </summary>
        public string __repr__(EShowFormat format, int depth) {
            // The format and depth arguments are ignored; the full tree is always dumped.
            return __repr__();
        }

        private void _DebugText(StringBuilder sb, string indent) {
            // Single-instance vertices show the bare name, others the Id with instance. The bit
            // suffix is left out only for a one-bit field at index 0.
            sb.Append(indent).Append((this.currentShell.Instances != null && this.currentShell.Instances.Count == 1) ? this.Name : this.Id);
            if (this.BitIndices != null) {
                if (this.BitIndices.Count > 1 || this.BitIndices.First != 0)
                    sb.Append("('").Append(this.BitIndices.ToString()).Append("')");
            }
            sb.Append("{").Append(this.currentShell.OffsetIntoParent);
            sb.Append("}");

            string value = "";
            // Read failures are swallowed so one unreadable node does not stop the dump.
            try {
                var res = this.Read();
                if (res != null) {
                    value = res.ToHex();
                    sb.Append(" = ").Append(value);
                }
            }
            catch { value = ""; }
            // A single clone steps into each child and back up, so this navigator never moves.
            Navigator n = Clone() as Navigator;
            int cc = this.ChildCount;
            for (int i = 0; i < cc; i++) {
                sb.Append(Environment.NewLine);
                n.MoveToChild(i);
                n._DebugText(sb, indent + "  ");
                n.MoveToParent();
            }
        }

        private static void ShellToXml(StringBuilder sb, IndexList instances, Navigator worker) {
            sb.Append("<V _name='");
            sb.Append(worker.Name);
            // The instance list is written only when there is more than one instance or the only
            // one is not 0.
            if (worker.currentShell.Instances.Count > 1 || worker.currentShell.Instances.First != 0) {
                sb.Append("' _instances='").Append(instances.ToString());
            }
            if (worker.BitIndices != null) sb.Append("' _indices='").Append(worker.BitIndices);
            if (worker.MapIntoParent != null) {
                sb.Append("' _map='").Append(worker.MapIntoParent.ToString());
            }
            if (worker.CustomId != 0) {
                // The id is written as 8 hex digits; for example, 0x1A becomes 0x0000001A.
                sb.Append("' _customid='0x").Append(worker.CustomId.ToString("X8"));
            }
            if (worker.Container != null) {
                BitData valueBitData = null;
                try {
                    valueBitData = worker.Read() as BitData;
                }
                catch { valueBitData = null; } // node couldn't read, well fine that happens....
                if (valueBitData != null) {
                    sb.Append("' _value='").Append(valueBitData);
                }
            }
            sb.AppendLine("'>");
            foreach (var s in worker.GetAllTagPairs()) {
                sb.Append("<_tag key='").Append(s.Key);
                if (s.Value != null) sb.Append("' value='").Append(s.Value);
                sb.AppendLine("'/>");
            }
            IStateNavIterator nl = worker.GetNextGenNodes();
            Shell last = null;
            while (nl.MoveNext()) {
                Navigator n = (Navigator)(nl.Current);
                // skip most of it b/c instances are grouped, and therefore the
                // way to know if children should be skipped is to check the instance
                // which requires work when set up as a IndexListOffsetVector, but can be
                // done efficiently for a few cases...
                if (last != n.currentShell) {
                    ShellToXml(sb, n.currentShell.Instances, (Navigator)(n.Clone()));
                    last = n.currentShell;
                }
            }
            sb.Append("</V>");
        }

        public void Dispose() { Dispose(true); }

        // implementation of the protected Dispose Pattern
        protected virtual void Dispose(bool disposing) {
            // A second Dispose is a no-op. With disposing false nothing is released.
            if (disposed) return;
            if (disposing) { // managed and unmanaged resources
                // All references are dropped, so any later navigation or read on this navigator
                // fails.
                this.currentShell = null;
                this.currentBinding = null;
                this.currentAncestry = null;
                this.currentContainer = null;
                this.currentDistribution = null;
            }
            disposed = true;
        }

        #region IStateMorphNav members

        public IMorphBehavior MorphBehavior { get { throw new NotImplementedException(); } }

        public bool IsInMorphAsIfMode { get { throw new NotImplementedException(); } }

        /// <summary>
        /// Effectively an accessor/property type function; SPEC: if the dependency resolution function changes behavior, remorph.
        /// </summary>
        /// <remarks>
        /// <para>There are two kinds of dependencies which need to get resolved to morph/remorph the state:</para>
        /// <list type="bullet">
        /// <item><description>Property dependencies -- source needs to be measured, this is traditional "PolyFeature" stuff</description></item>
        /// <item><description>State dependencies -- the source state needs to be read.</description></item>
        /// </list>
        /// <para>Functions which according to the morph rules, in accordance with the needs of the inference engine, the Navigator will call
        /// the delegate as frequently as it needs to resolve its (and its sub nodes) dependencies.</para>
        /// <para>In order to resolve dependencies, the ultimate source of measurement and state needs to collaborate on dependency resolution.  Implicit in all of this is a pile of
        /// swirling conditional tests such as "if these components are on, read this state for this much.""If these components are off, use a value of 1"</para>
        /// <para>For this reason, this navigator will call-back to these delegates which are provided by the creator of the environment.</para>
        /// <para>Most concrete implementations will be delegate-to-Processor-Power-Modeling_Reference_Architecture classes, which will need to be constructed (only once) to map the
        /// base state (from the traditional default state core) into ingridient transformation into intent (or SCI) output.  Of course, this base state is the most
        /// basic generic example, but there are plenty of other use-cases for functionality where the only information needed is state, for example a "As-If-Sim" transform where
        /// the user wishes to toggle the 12th bit in the vcr cursor register in order to toggle some bit reading out as the state of a counter...  the counter is
        /// named as a dependency, and therefore delegates get called to find the counter.</para>
        /// </remarks>
        public IMorphDependencyResolution MorphDependencyResolution { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }

        public bool TryGetNavAsIf(string morphFunctionName, string morphEffectName, out IStateNav asIfNav) { throw new NotImplementedException(); }

        public bool TryGetNavAsIf(IEnumerable<string> morphFunctionName, IEnumerable<string> morphEffectName, out IStateNav asIfNav) { throw new NotImplementedException(); }

        #endregion      // IStateMorphNav

        #region IStateCopy members

        public void CopyTreeBindings(IStateContainer dstContainer, bool ignoreAdoptedNodes) { throw new NotImplementedException(); }

        public IStateNav CopyTreeVerticesAndBindings(IStateContainer dstContainer, bool ignoreAdoptedNodes, ETreeCopyDepRes resolveVirtualState, ETreeCopyDepRes resolvePolymorphism) { throw new NotImplementedException(); }

        public int CopyTreeBindingsFrom(IStateNav srcTree, bool ignoreAdoptedNodes, bool abortOnStructuralMismatch) { throw new NotImplementedException(); }

        #endregion      // IStateCopy

        #region IStateSerialize members

        public void Save(Stream stream, string format) {
            SerializationUtils.SerializatNavigator(stream, format, this);
        }

        public IStateNav Load(Stream stream, string format) {
            return SerializationUtils.DeserializeNavigator(stream, format);
        }

        public void LoadInto(Stream stream, string format) {
            throw new NotSupportedException("The Loadinto operation is not supported for car");
        }

        public void SaveToFile(string filepath, string format) {
            SerializationUtils.SerializatNavigatorToFile(filepath, format, this);
        }

        public IStateNav LoadFile(string filepath, string format) {
            return SerializationUtils.DeserializeNavigatorFromFile(filepath, format);
        }

        public void SerializeMbr(Stream stream) {
            BinarySerialization.SerializeLocalMbr(stream, this);
        }

        public object DeserializeMbr(Stream stream) {
            return BinarySerialization.DeserializeMbr(stream);
        }

        #endregion      // IStateSerialize

    }
}
