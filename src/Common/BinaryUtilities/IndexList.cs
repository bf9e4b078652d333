/*
 * Stores a sequence of bit indices as (first, last) ranges, each running up or down by one. A
 * prefix-sum array maps a position in the sequence to the range that holds it. Every constructor
 * passes raw pairs to the base constructor, which merges ranges that continue one another and
 * builds that array. Position lookups then binary-search the array, while index lookups scan the
 * ranges. Subclasses differ only in how they produce the raw pairs: by parsing the text form, from
 * a single index, or from an offset and size. Copies and slices come back as new IndexListStandard
 * objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Intel.DAL.Common.BinaryUtilities
{
    /// <summary>
    /// An ordered list of indices kept as ranges; text form "11:8,3:0" (most significant position first).
    /// </summary>
    [Serializable]
    public abstract class IndexList : IEnumerable<int>
    {
        // Pairs (first, last) in position order; positions within a pair run from first to last by +1 or -1.
        internal readonly long[] ranges;
        // Position of the first index of each range.
        internal readonly long[] starts;
        /// <summary>
        /// Total number of indices; each range contributes |last - first| + 1.
        /// </summary>
        private readonly long count;

        internal IndexList(long[] rawRanges)
        {
            // Ranges are merged as they are added, so (0,3) followed by (4,7) is stored as the
            // single range (0,7).
            List<long> merged = new List<long>(rawRanges.Length);
            for (int i = 0; i < rawRanges.Length; i += 2)
            {
                Append(merged, rawRanges[i], rawRanges[i + 1]);
            }
            ranges = merged.ToArray();
            // starts[k] is the position of range k's first index. For "11:8,3:0" the ranges are
            // (0,3) and (8,11), starts is [0,4] and count is 8.
            starts = new long[ranges.Length / 2];
            long total = 0;
            for (int k = 0; k < starts.Length; k++)
            {
                starts[k] = total;
                total += RangeLength(k);
            }
            count = total;
        }

        /// <summary>
        /// Throws OverflowException when there are more than int.MaxValue indices; LongCount does
        /// not.
        /// </summary>
        public int Count { get { return checked((int)count); } }

        public long LongCount { get { return count; } }

        /// <summary>The index at position 0.</summary>
        public int First { get { return checked((int)IndexAt(0)); } }

        public int RangeCount { get { return starts.Length; } }

        /// <summary>True when the indices strictly grow with position.</summary>
        public bool IsAscending
        {
            get
            {
                // A single-index range counts as ascending. Each range must run upward and start
                // above the previous range's end. An empty list is ascending.
                for (int k = 0; k < starts.Length; k++)
                {
                    if (ranges[2 * k + 1] < ranges[2 * k] || (k > 0 && ranges[2 * k] <= ranges[2 * k - 1]))
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public IndexList Copy()
        {
            // Passing the ranges back through the constructor gives a new list with its own
            // arrays.
            return new IndexListStandard(ranges);
        }

        /// <summary>A copy with offset added to every index.</summary>
        public IndexList Copy(long offset)
        {
            long[] shifted = new long[ranges.Length];
            for (int i = 0; i < ranges.Length; i++)
            {
                // checked makes an index pushed past long's range throw OverflowException instead
                // of wrapping.
                shifted[i] = checked(ranges[i] + offset);
            }
            return new IndexListStandard(shifted);
        }

        /// <summary>The indices at positions from..to inclusive (to = from - 1 gives an empty list).</summary>
        public IndexList Slice(long from, long to)
        {
            // to = from - 1 is accepted even when from equals count, so an empty slice can be
            // taken at the end.
            if (from < 0 || to < from - 1 || to >= count)
            {
                throw new ArgumentOutOfRangeException(nameof(from), "Slice " + from + ".." + to + " is outside positions 0.." + (count - 1) + ".");
            }
            List<long> result = new List<long>();
            if (to >= from)
            {
                // Example on "11:8,3:0": positions 2..5 take indices 2 and 3 from the first range
                // and 8 and 9 from the second, giving "9:8,3:2".
                AppendPositions(result, from, to);
            }
            return new IndexListStandard(result.ToArray());
        }

        /// <summary>The indices at the given positions, in their order.</summary>
        public IndexList Slice(IndexList positions)
        {
            if (positions == null)
            {
                throw new ArgumentNullException(nameof(positions));
            }
            List<long> result = new List<long>();
            for (int i = 0; i < positions.ranges.Length; i += 2)
            {
                // A position range may run either way, so (3,0) returns the indices at positions
                // 3, 2, 1 and 0 in that order. Checking the endpoints covers the positions between
                // them.
                long p = positions.ranges[i], q = positions.ranges[i + 1];
                if (p < 0 || q < 0 || p >= count || q >= count)
                {
                    throw new ArgumentOutOfRangeException(nameof(positions), "Position outside 0.." + (count - 1) + ".");
                }
                AppendPositions(result, p, q);
            }
            return new IndexListStandard(result.ToArray());
        }

        /// <summary>The position of index, or -1 when absent.</summary>
        public int FindIndexPosition(int index)
        {
            long position = FindPosition(index);
            // A position above int.MaxValue throws OverflowException.
            return position < 0 ? -1 : checked((int)position);
        }

        public bool ContainsIndex(int index)
        {
            return FindPosition(index) >= 0;
        }

        public int GetMinIndex()
        {
            CheckNotEmpty();
            long min = long.MaxValue;
            // Range endpoints are enough here because every index lies between the endpoints of
            // its range.
            for (int i = 0; i < ranges.Length; i++)
            {
                min = Math.Min(min, ranges[i]);
            }
            return checked((int)min);
        }

        public int GetMaxIndex()
        {
            CheckNotEmpty();
            long max = long.MinValue;
            for (int i = 0; i < ranges.Length; i++)
            {
                max = Math.Max(max, ranges[i]);
            }
            return checked((int)max);
        }

        public IEnumerator<int> GetEnumerator()
        {
            for (int i = 0; i < ranges.Length; i += 2)
            {
                long first = ranges[i], last = ranges[i + 1];
                // The step follows each range's direction. Stopping on index == last also ends a
                // single-index range after one value. The checked cast throws OverflowException
                // during enumeration for an index outside int.
                long step = last >= first ? 1 : -1;
                for (long index = first; ; index += step)
                {
                    yield return checked((int)index);
                    if (index == last)
                    {
                        break;
                    }
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>The text form, e.g. "11:8,3:0", "0:7", "5" or "".</summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Ranges are written from the last position back to the first, each as "last:first" or
            // as a lone index, because the text puts the most significant position first. Ranges
            // (0,3) and (8,11) print as "11:8,3:0", and a descending range (7,0) prints as "0:7".
            for (int i = ranges.Length - 2; i >= 0; i -= 2)
            {
                if (sb.Length > 0)
                {
                    sb.Append(',');
                }
                sb.Append(ranges[i + 1].ToString(CultureInfo.InvariantCulture));
                if (ranges[i] != ranges[i + 1])
                {
                    sb.Append(':').Append(ranges[i].ToString(CultureInfo.InvariantCulture));
                }
            }
            return sb.ToString();
        }

        /// <summary>Adds range first..last, merging it into the previous range when it continues it.</summary>
        internal static void Append(List<long> list, long first, long last)
        {
            int n = list.Count;
            if (n > 0)
            {
                // A range continues the previous one when its first index is one step past the
                // previous last index, and each of the two ranges either runs in that step's
                // direction or holds a single index. Example: (5,5) then (4,4) merges to (5,4),
                // and (3,3) then extends it to (5,3). (0,1) followed by (0,0) stays apart, since
                // step -1 reverses the direction.
                long prevFirst = list[n - 2], prevLast = list[n - 1];
                long step = first - prevLast;
                long prevDir = Math.Sign(prevLast - prevFirst), dir = Math.Sign(last - first);
                if ((step == 1 || step == -1) && (prevDir == 0 || prevDir == step) && (dir == 0 || dir == step))
                {
                    list[n - 1] = last;
                    return;
                }
            }
            list.Add(first);
            list.Add(last);
        }

        internal long RangeLength(int k)
        {
            return Math.Abs(ranges[2 * k + 1] - ranges[2 * k]) + 1;
        }

        private long IndexIn(int k, long position)
        {
            long first = ranges[2 * k];
            // The sign is 0 for a single-index range, whose only position is starts[k].
            return first + Math.Sign(ranges[2 * k + 1] - first) * (position - starts[k]);
        }

        private int RangeOf(long position)
        {
            // starts grows strictly because every range holds at least one index. On a miss, the
            // insertion point minus one is the range holding the position: starts [0,4] and
            // position 5 give ~2, so range 1.
            int k = Array.BinarySearch(starts, position);
            return k >= 0 ? k : ~k - 1;
        }

        private long IndexAt(long position)
        {
            if (position < 0 || position >= count)
            {
                throw new ArgumentOutOfRangeException(nameof(position), "Position " + position + " is outside 0.." + (count - 1) + ".");
            }
            return IndexIn(RangeOf(position), position);
        }

        // Appends the indices at positions p..q (either direction; both valid) to list.
        private void AppendPositions(List<long> list, long p, long q)
        {
            // Walks range by range in the step direction. Each range is cut at q or at its end (at
            // its start when going backward), and the part is added with Append, which may merge
            // it with the part before.
            int step = p <= q ? 1 : -1;
            int k = RangeOf(p);
            while (true)
            {
                long stop = step > 0 ? Math.Min(q, starts[k] + RangeLength(k) - 1) : Math.Max(q, starts[k]);
                Append(list, IndexIn(k, p), IndexIn(k, stop));
                if (stop == q)
                {
                    return;
                }
                p = stop + step;
                k += step;
            }
        }

        /// <summary>
        /// Linear scan, so when an index occurs more than once the earliest position is returned.
        /// Example: index 9 in "11:8,3:0" is at starts[1] + |9 - 8| = 5.
        /// </summary>
        private long FindPosition(long index)
        {
            for (int k = 0; k < starts.Length; k++)
            {
                long first = ranges[2 * k], last = ranges[2 * k + 1];
                if (index >= Math.Min(first, last) && index <= Math.Max(first, last))
                {
                    return starts[k] + Math.Abs(index - first);
                }
            }
            return -1;
        }

        private void CheckNotEmpty()
        {
            if (count == 0)
            {
                throw new InvalidOperationException("The index list is empty.");
            }
        }
    }

    /// <summary>A list parsed from the text form, or holding one index.</summary>
    [Serializable]
    public class IndexListStandard : IndexList
    {
        public IndexListStandard(int index)
            : base(new long[] { index, index })
        {
        }

        public IndexListStandard(string text, EIndexListFactorySide side)
            : base(Parse(text))
        {
        }

        internal IndexListStandard(long[] ranges)
            : base(ranges)
        {
        }

        private static long[] Parse(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }
            // Empty or blank text gives an empty list.
            if (text.Trim().Length == 0)
            {
                return new long[0];
            }
            string[] segments = text.Split(',');
            long[] result = new long[2 * segments.Length];
            for (int s = 0; s < segments.Length; s++)
            {
                // Each segment is "top:bottom" or a single index; a third part, an empty segment
                // or a non-number throws ArgumentException.
                string[] parts = segments[s].Split(':');
                if (parts.Length > 2)
                {
                    throw new ArgumentException("Malformed index list '" + text + "'.", nameof(text));
                }
                long top = ParseIndex(parts[0], text);
                long bottom = parts.Length == 2 ? ParseIndex(parts[1], text) : top;
                // Segments fill the result from the end, because the first segment in the text
                // holds the highest positions. Each is stored as (bottom, top), so "11:8" becomes
                // the range 8 up to 11, while "0:7" becomes 7 down to 0.
                int k = 2 * (segments.Length - 1 - s);
                result[k] = bottom;
                result[k + 1] = top;
            }
            return result;
        }

        private static long ParseIndex(string part, string text)
        {
            long value;
            // Whitespace around each number and a leading sign are accepted.
            if (!long.TryParse(part, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out value))
            {
                throw new ArgumentException("Malformed index list '" + text + "'.", nameof(text));
            }
            return value;
        }
    }

    /// <summary>The single index given.</summary>
    [Serializable]
    public class IndexListSingle : IndexList
    {
        public IndexListSingle(int index)
            : base(new long[] { index, index })
        {
        }
    }

    /// <summary>The contiguous ascending indices offset..offset+size-1.</summary>
    [Serializable]
    public class IndexListOffsetSize : IndexList
    {
        public IndexListOffsetSize(int offset, int size)
            : base(IndexListOffsetSize63.Contiguous(offset, size))
        {
        }
    }

    /// <summary>The contiguous ascending indices offset..offset+size-1, with 63-bit offset and size.</summary>
    [Serializable]
    public class IndexListOffsetSize63 : IndexList
    {
        public IndexListOffsetSize63(long offset, long size)
            : base(Contiguous(offset, size))
        {
        }

        internal static long[] Contiguous(long offset, long size)
        {
            if (size < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(size), "Size must not be negative.");
            }
            // Size 0 yields an empty list; otherwise the list is one ascending range, so (0, 32)
            // gives "31:0". checked arithmetic throws OverflowException when the last index would
            // pass long's range.
            return size == 0 ? new long[0] : new long[] { offset, checked(offset + size - 1) };
        }
    }

    /// <summary>
    /// Holds one shared list containing only index 0.
    /// </summary>
    public static class IndexListConsts
    {
        /// <summary>The list "0".</summary>
        public static readonly IndexList SINGLE_0 = new IndexListSingle(0);
    }
}
