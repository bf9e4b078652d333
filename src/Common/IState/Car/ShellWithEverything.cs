/*
 * A shell that carries its own name, instance list, parent link and an optional scatter of bit
 * positions into the parent. Its offsetIntoParent and distributionIntoParent describe where its
 * bits sit inside the parent, and a negative offset marks the shell as unmapped. TryGetDataBinding
 * climbs from this shell toward the root until the container reports a binding, and
 * HelperForTryGetDataBinding folds each level's placement into a running offset or distribution.
 * EnterFromAbove and LeaveGoingUp make the matching changes to a Navigator's offset, distribution
 * and binding as it moves down into the shell and back up.
 */
using System;
using Intel.DAL.Common.IState;
using Intel.DAL.Common.BinaryUtilities;

namespace Intel.DAL.Common.IState.Car
{
    [Serializable]
    public class ShellWithEverything : Shell
    {
        internal string name;
        internal IndexList instances;
        internal Shell parentShell;
        internal IndexList distributionIntoParent;

        /// <summary>
        /// Instance 0 reuses the shared SINGLE_0 list; any other instance gets its own single-entry
        /// list.
        /// </summary>
        internal ShellWithEverything(Vertex vertex, string name, int instance, int offsetIntoParent)
            : base(vertex, offsetIntoParent)
        {
            this.name = name;
            instances = (instance == 0)
                        ? IndexListConsts.SINGLE_0
                        : new IndexListSingle(instance);
        }
        internal ShellWithEverything(
            Vertex vertex,
            string name,
            IndexList instances,
            Shell parentShell,
            IndexList mapIntoParent)
            : base(vertex, 0)
        {
            this.name = name;
            // A null instance list falls back to the single instance 0.
            this.instances = instances ?? IndexListConsts.SINGLE_0;
            this.parentShell = parentShell;
            if (mapIntoParent != null)
            {
                // The lowest mapped index becomes the offset, and the distribution is rebased by
                // the negated offset. The Map getter reverses this with Copy(offsetIntoParent).
                offsetIntoParent = mapIntoParent.GetMinIndex();
                distributionIntoParent = mapIntoParent.Copy(-offsetIntoParent);
            }
            else
            {
                // With no map the offset is -1, which marks the shell as unmapped. Map then
                // returns null, EnterFromAbove drops the navigator binding, and TryGetDataBinding
                // stops climbing here.
                offsetIntoParent = -1;
            }
        }
        internal ShellWithEverything(
            Vertex vertex,
            string name,
            IndexList instances,
            Shell parentShell,
            long offsetIntoParent,
            IndexList distributionIntoParent
            )
            : base(vertex, offsetIntoParent)
        {
            this.name = name;
            this.instances = instances ?? IndexListConsts.SINGLE_0;
            this.parentShell = parentShell;
            this.distributionIntoParent = distributionIntoParent;
        }

        internal override Shell Clone(bool keepMap)
        {
            Shell rv;
            if (keepMap)
            {
                rv = new ShellWithEverything(this.ShellVertex, this.name, this.instances, this.parentShell, this.offsetIntoParent, this.distributionIntoParent);
            }
            else
            {
                // Without keepMap the clone sits at offset 0 with no distribution, so it covers a
                // contiguous run starting at the parent's first bit.
                rv = new ShellWithEverything(this.ShellVertex, this.name, this.instances, this.parentShell, 0, null);
            }
            return rv;
        }
        internal override IndexList DistributionIntoParent
        {
            get { return distributionIntoParent; }
        }
        public override IndexList Map
        {
            get
            {
                // A vertex without BitIndices, or an unmapped shell, has no map.
                if ((ShellVertex.props.BitIndices == null) || (this.offsetIntoParent < 0))
                    return null;

                if (distributionIntoParent != null)
                {
                    return distributionIntoParent.Copy(offsetIntoParent);
                }
                // With no distribution the map is a contiguous run of BitIndices.Count positions
                // starting at offsetIntoParent.
                return new IndexListOffsetSize63(this.offsetIntoParent, this.ShellVertex.props.BitIndices.Count);
            }
        }
        public override string Name
        {
            get { return name; }
            set { name = value; }
        }
        public override IndexList Instances
        {
            get { return instances; }
        }
        internal override int InstanceCount
        {
            get { return instances.Count; }
        }
        internal override string GetId(int instance)
        {
            if (instances.ContainsIndex(instance))
            {
                // The bare name is used only when the single instance is 0. Every other case gets
                // an index suffix, such as "reg[2]" for instance 2.
                if ((instances.Count > 1) || (instance != 0))
                {
                    return String.Format("{0}[{1}]", name, instance);
                }
                return name;
            }
            // An instance that is not in the list has no ID and throws.
            throw new Exception("bad instance " + instance + " for ID for node " + this.name + " defined with instances '" + this.instances.ToString() + "'");
        }
        internal override bool TryGetInstancePosition(int instance, out int position)
        {
            // position is the instance's place in the list, not the instance number itself, and it
            // is negative when the instance is absent.
            position = instances.FindIndexPosition(instance);
            return position >= 0;
        }
        internal override bool TryGetDataBinding(Container container, int instance, AncestralShells ancestry, out BindDescriptorDataStore dataBinding, out long offset, out IndexList distribution)
        {
            Shell shell = this;
            Shell parent = null;
            AncestralShells ancestralShells = new AncestralShells(ancestry);
            offset = 0;
            distribution = null;
            int parentInstance = 0;
            // Each pass first asks the container for a binding at the current level. If there is
            // none, the pass adds this level's placement and moves up, using the stored parent or
            // else the next entry popped from the ancestry. A binding found on the first pass
            // returns offset 0 and a null distribution.
            do
            {
                if (container.TryGetDataBinding(shell, instance, ancestralShells, out dataBinding))
                {
                    return true;
                }
                else if ((shell != null) && (shell.offsetIntoParent < 0))
                {
                    // An unmapped shell cannot be placed within a parent, so the search ends.
                    break;
                }
                else if ((shell != null) && !shell.TryGetParent(out parent, out parentInstance))
                {
                    if (ancestralShells.GenerationCount > 0)
                    {
                        parent = ancestralShells.Pop(out parentInstance);
                    }
                    else
                    {
                        break;
                    }
                }
                if (shell != null)
                {
                    // This level's placement is folded in before moving up, so the offset and
                    // distribution stay expressed in the coordinates of whichever ancestor holds
                    // the binding.
                    shell.HelperForTryGetDataBinding(instance, ref offset, ref distribution);
                }
                // pop to next shell
                if (shell != null)
                {
                    shell = parent;
                }
                instance = parentInstance;
            } while (true);
            // On failure all out values are reset, so callers never see partial offsets.
            offset = 0;
            distribution = null;
            dataBinding = null;
            return false;
        }
        internal override void HelperForTryGetDataBinding(int instance, ref long offset, ref IndexList distribution)
        {
            // index is the instance's position in the list and is multiplied by InstanceSpread to
            // step between copies.
            int index = instances.FindIndexPosition(instance);
            if (index >= 0)
            {
                if (distribution == null)
                {
                    if (distributionIntoParent == null)
                    {
                        // For the first level, the range starts at offsetIntoParent +
                        // index*InstanceSpread and spans BitIndices.Count bits. For example,
                        // offset 8, position 2, spread 4 and 4 bits give bits 16 to 19.
                        distribution = new IndexListOffsetSize63(offsetIntoParent + (index * InstanceSpread), (this.ShellVertex != null && this.ShellVertex.props.BitIndices != null) ? this.ShellVertex.props.BitIndices.Count : 0);
                    }
                    else
                    {
                        if (offsetIntoParent != 0)
                        {
                            throw new Exception("something weird Dana, have both offset and distribution going on");
                        }
                        // Slice bounds are inclusive here, so the upper bound is BitIndices.Count
                        // - 1.
                        distribution = distributionIntoParent.Slice(offsetIntoParent, offsetIntoParent + ((this.ShellVertex != null && this.ShellVertex.props.BitIndices != null) ? this.ShellVertex.props.BitIndices.Count - 1 : 0));
                        if (index > 0)
                        {
                            throw new NotSupportedException("Haven't thought hard enough about distributions + instances, sorry");
                        }
                    }
                }
                else
                {
                    if (distributionIntoParent == null)
                    {
                        // A child's distribution is shifted by this level's offset plus the
                        // instance step.
                        distribution = distribution.Copy(offsetIntoParent + (index * InstanceSpread));
                    }
                    else
                    {
                        if (offsetIntoParent != 0)
                        {
                            throw new Exception("something weird Dana, have both offset and distribution going on");
                        }
                        // The child's distribution is mapped through this shell's own scattered
                        // positions.
                        distribution = distributionIntoParent.Slice(distribution);
                        if (index > 0)
                        {
                            throw new NotSupportedException("Haven't thought hard enough about distributions + instances, sorry");
                        }
                    }
                }
            }
            else
            {
                // An instance outside the list throws rather than returning a binding.
                throw new Exception("bad instance for binding computation for node " + this.name + ": " + instance);
            }
        }
        internal override void EnterFromAbove(Navigator nav, int instance)
        {
            // The current shell and instance are set before any binding adjustment, so the lookup
            // below uses the entered instance.
            nav.currentShell = this;
            nav.currentInstance = instance;
            if (nav.currentBinding != null)
            {
                if (offsetIntoParent >= 0)
                {
                    int index = instances.FindIndexPosition(nav.currentInstance);
                    if (nav.currentDistribution == null)
                    {
                        if (distributionIntoParent == null)
                        {
                            // While data is contiguous, entering only adds this level's start, and
                            // LeaveGoingUp subtracts the same amount.
                            nav.currentOffset += (offsetIntoParent + (index * InstanceSpread));
                        }
                        else
                        {
                            // A scattered child turns the contiguous offset into a distribution
                            // that absorbs the offset accumulated so far, so the offset is then
                            // reset to 0.
                            nav.currentDistribution = distributionIntoParent.Copy(nav.currentOffset + offsetIntoParent);
                            nav.currentOffset = 0;
                            if (index > 0)
                            {
                                throw new NotSupportedException("Haven't thought hard enough about distributions + instances, sorry");
                            }
                        }
                    }
                    else
                    {
                        if (distributionIntoParent == null)
                        {
                            // An existing distribution is narrowed to this shell's
                            // BitIndices.Count positions starting at its offset and instance step.
                            nav.currentDistribution = nav.currentDistribution.Slice(offsetIntoParent + (index * InstanceSpread), offsetIntoParent + (index * InstanceSpread) + ((this.ShellVertex != null && this.ShellVertex.props.BitIndices != null) ? this.ShellVertex.props.BitIndices.Count - 1 : 0));
                        }
                        else
                        {
                            nav.currentDistribution = nav.currentDistribution.Slice(distributionIntoParent.Copy(offsetIntoParent));
                        }
                    }
                }
                else
                {
                    // An unmapped shell cannot locate its bits in the parent's binding, so the
                    // binding is dropped.
                    nav.currentBinding = null;
                }
            }
        }
        internal override void LeaveGoingUp(Navigator nav)
        {
            BindDescriptorDataStore dataBinding;
            // If the container binds this shell directly, the navigator's binding belonged to this
            // level and is cleared when leaving it.
            if ((nav.Container != null) && ((Container)nav.Container).TryGetDataBinding(this, nav.currentInstance, nav.CurrentAncestry, out dataBinding))
            {
                nav.currentBinding = null;
            }
            else if ((nav.currentBinding != null) && (nav.currentDistribution == null) && (offsetIntoParent >= 0))
            {
                int index = instances.FindIndexPosition(nav.currentInstance);
                // This undoes the addition made in EnterFromAbove for the same instance position.
                nav.currentOffset -= (offsetIntoParent + (index * InstanceSpread));
            }
            else
            {
                // A distribution cannot be un-sliced, so leaving through one drops the binding.
                nav.currentBinding = null;
            }
            // The ancestry stack is popped on every exit, whichever branch ran.
            nav.currentAncestry.TossTopIfNotEmpty();
        }
    }
}
