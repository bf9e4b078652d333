using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Intel.DAL.Common.IState.Car
{
    /// <summary>
    /// Ancestry stack of shells from the root down to the current one. Each Push adds one
    /// generation: the shell and, when its instance is positive, a tracking entry right after it.
    /// GenerationCount counts generations, not list entries, so it differs from the entry count
    /// whenever tracking or current-instance entries are present.
    /// </summary>
    [Serializable]
    internal class AncestralShells
    {
        /// <summary>
        /// Tracking entry that keeps the instance number of the shell just below it in
        /// offsetIntoParent. It is equal only to another tracking entry with the same number.
        /// </summary>
        [Serializable]
        private class ShellForAncestralInstanceTracking : Shell
        {
            internal ShellForAncestralInstanceTracking(int instance)
            {
                offsetIntoParent = instance;
            }
            public override bool Equals(object obj)
            {
                ShellForAncestralInstanceTracking instanceShell = obj as ShellForAncestralInstanceTracking;
                if (instanceShell == null)
                {
                    return false;
                }
                return instanceShell.offsetIntoParent == this.offsetIntoParent;
            }
            public override int GetHashCode()
            {
                return (int)(this.offsetIntoParent);
            }
        }

        /// <summary>
        /// Entry pushed by PushCurrentInstance. It is not a generation and leaves GenerationCount
        /// alone. The type test in Equals keeps it unequal to a tracking entry holding the same
        /// number.
        /// </summary>
        [Serializable]
        private class ShellForCurrentInstanceTop : Shell
        {
            internal ShellForCurrentInstanceTop(int instance)
            {
                offsetIntoParent = instance;
            }
            public override bool Equals(object obj)
            {
                ShellForCurrentInstanceTop instanceShell = obj as ShellForCurrentInstanceTop;
                if (instanceShell == null)
                {
                    return false;
                }
                return instanceShell.offsetIntoParent == this.offsetIntoParent;
            }
            public override int GetHashCode()
            {
                return (int)(this.offsetIntoParent);
            }
        }

        List<Shell> shells;
        int generationCount;

        internal int GenerationCount
        {
            get
            {
                return generationCount;
            }
        }

        internal AncestralShells()
        {
            shells = new List<Shell>(1);
        }

        internal AncestralShells(AncestralShells ancestry)
        {
            // A new list, so pushes and pops on the copy leave the original alone. The Shell
            // objects themselves are shared.
            shells = new List<Shell>(ancestry.shells);
            generationCount = ancestry.generationCount;
        }

        internal void Become(AncestralShells ancestry)
        {
            shells.Clear();
            shells.AddRange(ancestry.shells);
            generationCount = ancestry.generationCount;
        }

        internal AncestralShells Copy()
        {
            return new AncestralShells(this);
        }

        //This is very tricky method
        // the ancestralInstancesOverrideFromTip must jive with the number of ShellMarkers in the shells at the same iteration level
        //   so, allows "logical" re-iterations instead of "equal" iterations when comparing ancestral "lists"
        internal AncestralShells Copy(int[] ancestralInstancesOverrideFromTip)
        {
            // Keeps the oldest generations as they are and re-pushes the newest ones with the
            // given instances, oldest first. Example: with 4 generations and 2 overrides, the
            // first 2 generations keep their tracking entries and the last 2 are re-pushed with
            // overrides[0] and overrides[1]. An override of 0 drops the tracking entry. There must
            // be at least as many overrides as non-tracking entries left in the tail, or the index
            // throws.
            AncestralShells newAncestry = new AncestralShells();
            int initialGenerationCount = generationCount - ancestralInstancesOverrideFromTip.Length;
            if (initialGenerationCount < 0)
            {
                throw new ArgumentException("ancestralInstancesOverrideFromTip has too many entries");
            }

            int overrideIndex = 0;
            int i = 0;
            //speed up the front until the count jives
            for (; i < shells.Count; i++)
            {
                if (newAncestry.generationCount >= initialGenerationCount)
                {
                    break;
                }

                newAncestry.shells.Add(shells[i]);
                newAncestry.generationCount++;

                //if the next one is a marker then it gets pushed also
                if (i + 1 < shells.Count && shells[i + 1] is ShellForAncestralInstanceTracking)
                {
                    newAncestry.shells.Add(shells[++i]);
                }
            }

            // Old tracking entries in the tail are dropped; Push adds new ones from the overrides.
            while (i < shells.Count)
            {
                if (!(shells[i] is ShellForAncestralInstanceTracking))
                {
                    newAncestry.Push(shells[i], ancestralInstancesOverrideFromTip[overrideIndex++]);
                }

                i++;
            }

            return newAncestry;
        }

        internal bool EqualitySubsetTestFromTop(AncestralShells possibleSubsetAncestry)
        {
            //ShellMarkers add to originalStack size, therefore, just because a stack size is bigger, doesn't mean it "is" bigger

            //shells = stack of new bindings

            //relax existing subset requirement

            /* there is no concept of "not pushed yet" in the new world.
             *    so instead I decided to allow logical stack positions to be equal to themselves.
             *    this gives the effect I need when compiling or writing state structures
             * */

            int offset = shells.Count - possibleSubsetAncestry.shells.Count;

            // Compares entry by entry against the top of this list, so both counts include
            // tracking entries, and an empty argument always matches. Example: for this = [A, B,
            // tracking 2], the argument [B, tracking 2] matches and [B] does not.
            if (offset < 0)
            {
                return false;
            }

            for (int i = possibleSubsetAncestry.shells.Count - 1; i >= 0; i--)
            {
                if (!object.Equals(shells[offset + i], possibleSubsetAncestry.shells[i]))
                {
                    return false;
                }
            }

            return true;
        }

        internal void Push(Shell shell, int instance)
        {
            // Only a positive instance gets a tracking entry. For 0 or a negative value none is
            // pushed, and Peek and Pop later report 0.
            shells.Add(shell);
            if (instance > 0)
            {
                shells.Add(new ShellForAncestralInstanceTracking(instance));
            }
            generationCount++;
        }

        internal Shell Peek(out int instance)
        {
            int head = shells.Count - 1;
            if (head < 0)
            {
                //this seems bad... SHOULD work like a stack per header docs
                throw new InvalidOperationException("Peek: ancestral list is empty");
            }

            Shell shell = shells[head];
            // Push always places a tracking entry right after its shell, so head - 1 is the shell
            // it belongs to.
            if (shell is ShellForAncestralInstanceTracking)
            {
                /* guaranteed to not run into a situation where we're at bottom here
                 *     generally, things only look for ancestral base because they have dependencies
                 *     when this happens, the rest of the list probably also has dependencies and will resolve it's own base
                 *  */
                instance = (int)(shell.offsetIntoParent);
                return shells[head - 1];
            }

            instance = 0; //make that compiler happy
            return shell;
        }


        internal Shell Pop(out int instance)
        {
            int head = shells.Count - 1;
            if (head < 0)
            {
                //this seems bad... SHOULD work like a stack per header docs
                throw new InvalidOperationException("Pop: ancestral list is empty");
            }

            Shell shell = shells[head];

            shells.RemoveAt(head);
            // GenerationCount drops once for the whole generation, even when a tracking entry is
            // removed too.
            generationCount--;

            if (shell is ShellForAncestralInstanceTracking)
            {
                /* guaranteed to not run into a situation where we're at bottom here
                 *     generally, things only look for ancestral base because they have dependencies
                 *     when this happens, the rest of the list probably also has dependencies and will resolve it's own base
                 *  */
                instance = (int)(shell.offsetIntoParent);
                shell = shells[--head];
                shells.RemoveAt(head);
                return shell;
            }

            instance = 0; //bad -- make compiler happy
            return shell;
        }

        internal int PopCurrentInstance()
        {
            int head = shells.Count - 1;
            if (head < 0)
            {
                //this seems bad... SHOULD work like a stack per header docs
                throw new InvalidOperationException("PopInstance: ancestral list is empty");
            }

            // Valid only while a PushCurrentInstance entry is on top. GenerationCount stays
            // unchanged to match that push.
            ShellForCurrentInstanceTop instanceShell = shells[head] as ShellForCurrentInstanceTop;
            if (instanceShell == null)
            {
                //this seems bad... SHOULD work like a stack per header docs
                throw new Exception("Trying to pop current instance off Ancestry when an instance is not at the top.");
            }

            shells.RemoveAt(head);

            return (int)(instanceShell.offsetIntoParent);
        }

        internal void PushCurrentInstance(int currentInstance)
        {
            shells.Add(new ShellForCurrentInstanceTop(currentInstance));
        }

        internal void TossTopIfNotEmpty()
        {
            int head = shells.Count - 1;
            if (head >= 0)
            {
                // Removes one generation together with its tracking entry. An empty list is left
                // as it is.
                if (shells[head] is ShellForAncestralInstanceTracking)
                {
                    shells.RemoveAt(head--);
                }

                shells.RemoveAt(head);
                generationCount--;
            }
        }

        public override bool Equals(object obj)
        {
            AncestralShells test = obj as AncestralShells;
            if (test == null)
            {
                return false;
            }

            // Raw entry counts must match, so the same shells with and without tracking entries
            // are unequal.
            if (shells.Count != test.shells.Count)
            {
                return false;
            }

            for (int i = 0; i < shells.Count; i++)
            {
                if (!object.Equals(shells[i], test.shells[i]))
                {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            int hash = 0;

            // Only entries at even positions count, and the last entry is left out. Equal lists
            // still hash equally. Empty and one-entry lists hash to 0.
            for (int i = 0; i < shells.Count - 1; i += 2)
            {
                hash ^= shells[i].GetHashCode();
            }

            return hash;
        }

        public string GetPath()
        {
            StringBuilder sb = new StringBuilder();
            // Example: [A, B, tracking 2] gives "A.B[2]". Current-instance entries are skipped,
            // and the leading dot is removed at the end.
            for (int i = 0; i < shells.Count; i++)
            {
                Shell s = shells[i];
                if (s is ShellForAncestralInstanceTracking)
                {
                    sb.Append("[").Append(s.OffsetIntoParent).Append("]");
                }
                else if (!(s is ShellForCurrentInstanceTop))
                {
                    sb.Append(".").Append(s.Name);
                }
            }
            if (sb.Length > 0) sb = sb.Remove(0, 1);
            return sb.ToString();
        }
    }
}
