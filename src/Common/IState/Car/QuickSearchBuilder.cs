/*
 * Composes a navigator's index mapping up to the tree root, and builds a bit mask from an index
 * list.
 */
using System;
using Intel.DAL.Common.BinaryUtilities;

namespace Intel.DAL.Common.IState.Car
{
    public class QuickSearchBuilder
    {
        public static IndexList BuildIndexList(IStateNav navigator)
        {
            // Works on a clone so the caller's navigator isn't moved; a null or non-Car navigator
            // throws.
            Navigator nav = navigator == null ? null : navigator.Clone() as Navigator;
            if (nav == null)
            {
                throw new Exception("non-Car or null nav");
            }

            IndexList indices = nav.MapIntoParent.Copy();
            // Each step up passes the running indices through that level's map into its parent.
            while (nav.MoveToParent())
            {
                indices = nav.MapIntoParent.Slice(indices);
            }
            return indices;
        }

        public static BitData CreateMask(IndexList mask, int size)
        {
            BitData maskData = new BitData(size);
            maskData.Initialize(mask.First, mask.Count, uint.MaxValue);
            return maskData;
        }
    }
}
