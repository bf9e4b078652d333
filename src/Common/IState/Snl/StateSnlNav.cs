using System;
using System.Collections.Generic;
using System.Linq;
using Intel.DAL.Common.BinaryUtilities;
using Intel.DAL.Common.IState.Car;
using Intel.DAL.Common.Utils;

namespace Intel.DAL.Common.IState.Snl
{
    /// <summary>
    /// Searches up and down a tree for nodes whose name and instance match an ISnlNodeInfo.
    /// </summary>
    public static class StateSnlNav
    {
        /// <summary>
        /// The matching descendants of nav (not nav), depth first, every instance, up to maxResults in results.
        /// An empty name pattern matches every node only when emptyPatternMatchesAll.
        /// </summary>
        public static List<IStateNav> GenericFindDown(IStateNav nav, ISnlNodeInfo info, int maxResults, ISnlDownOptions down, bool leavesOnly, bool emptyPatternMatchesAll, List<IStateNav> results)
        {
            results = results ?? new List<IStateNav>();
            Func<IStateNav, bool> matches = Matcher(info, emptyPatternMatchesAll);
            results.AddRange(Descendants(nav, false).Where(d => (!leavesOnly || d.IsLeaf) && matches(d)).Take(maxResults - results.Count));
            return results;
        }

        /// <summary>
        /// The matching ancestors of nav, from its parent up; an empty name pattern matches every node.
        /// </summary>
        public static List<IStateNav> GenericFindUp(IStateNav nav, ISnlNodeInfo info, int maxResults, ISnlUpOptions up)
        {
            return Ancestors(nav).Where(Matcher(info, true)).Take(maxResults).ToList();
        }

        /// <summary>
        /// The matching ancestors, then the matching descendants, up to maxResults in all.
        /// </summary>
        public static List<IStateNav> GenericFindUpDown(IStateNav nav, ISnlNodeInfo info, int maxResults, ISnlDownOptions down, ISnlUpOptions up)
        {
            return GenericFindDown(nav, info, maxResults, down, false, true, GenericFindUp(nav, info, maxResults, up));
        }

        /// <summary>
        /// Splits a name pattern into its bare text and how that text must match.
        /// </summary>
        public static void DetermineStringMatch(string pattern, out string text, out EStrMatch match)
        {
            text = pattern.Trim('*');
            bool lead = pattern.StartsWith('*'), trail = pattern.EndsWith('*');
            match = text.Length == 0 && lead ? EStrMatch.Any
                  : lead && trail ? EStrMatch.Contains
                  : lead ? EStrMatch.EndsWith
                  : trail ? EStrMatch.StartsWith
                  : EStrMatch.Exact;
        }

        /// <summary>
        /// The Paths of the first maxResults matching descendants and the count of all of them;
        /// with excludeNonVisible a node tagged `hidden` and its subtree are skipped.
        /// </summary>
        public static void NewGenericFindDownPaths(IStateNav nav, string name, EStrMatch match, int maxResults, bool excludeNonVisible, out List<string> results, out int nodeCount)
        {
            List<IStateNav> found = Descendants(nav, excludeNonVisible).Where(d => IsMatch(d.Name, name, match)).ToList();
            nodeCount = found.Count;
            results = found.Take(maxResults).Select(d => d.Path).ToList();
        }

        /// <summary>
        /// The children of nav, every instance, each as a new navigator.
        /// </summary>
        internal static IEnumerable<IStateNav> Children(IStateNav nav)
        {
            if (nav.IsLeaf)
            {
                return Enumerable.Empty<IStateNav>();
            }
            return nav.GetNextGenUniqueNames().SelectMany(name => nav.GetNextGenNodes(name));
        }

        internal static Func<IStateNav, bool> Matcher(ISnlNodeInfo info, bool emptyPatternMatchesAll)
        {
            string text;
            EStrMatch match;
            DetermineStringMatch(info.NamePattern ?? "", out text, out match);
            if (string.IsNullOrEmpty(info.NamePattern) && emptyPatternMatchesAll)
            {
                match = EStrMatch.Any;
            }
            string instance = info.InstancePattern;
            bool anyInstance = string.IsNullOrEmpty(instance) || instance == "*";
            int wanted = anyInstance ? 0 : DalConvert.ToI32(instance);
            return nav => IsMatch(nav.Name, text, match) && (anyInstance || nav.Instance == wanted);
        }

        private static bool IsMatch(string name, string text, EStrMatch match)
        {
            return match switch
            {
                EStrMatch.Exact => name == text,
                EStrMatch.StartsWith => name.StartsWith(text, StringComparison.Ordinal),
                EStrMatch.EndsWith => name.EndsWith(text, StringComparison.Ordinal),
                EStrMatch.Contains => name.Contains(text, StringComparison.Ordinal),
                _ => true
            };
        }

        private static IEnumerable<IStateNav> Descendants(IStateNav nav, bool excludeHidden)
        {
            foreach (IStateNav child in Children(nav))
            {
                if (excludeHidden && child.GetAllInnateTags().Contains("hidden"))
                {
                    continue;
                }
                yield return child;
                foreach (IStateNav descendant in Descendants(child, excludeHidden))
                {
                    yield return descendant;
                }
            }
        }

        private static IEnumerable<IStateNav> Ancestors(IStateNav nav)
        {
            IStateNav cur = nav.Clone();
            while (cur.MoveToParent())
            {
                yield return cur.Clone();
            }
        }
    }

    /// <summary>
    /// Narrowing and filtering of the node lists that the Find methods return.
    /// </summary>
    public static class SnlNavListExtensions
    {
        /// <summary>
        /// Each nav narrowed to the bit positions (IndexList text, `3:0`) of its node, so that Read() returns just those bits.
        /// </summary>
        public static List<IStateNav> GetSlices(this List<IStateNav> navs, string slice)
        {
            if (string.IsNullOrEmpty(slice))
            {
                return navs;
            }
            IndexList positions = new IndexListStandard(slice, EIndexListFactorySide.Standard);
            return navs.Select(nav =>
            {
                Navigator n = (Navigator)nav.Clone();
                n.RefreshCurrentBinding();
                if (n.currentBinding != null)
                {
                    n.currentDistribution = n.currentMap.Slice(positions);
                    n.currentOffset = 0;
                }
                return (IStateNav)n;
            }).ToList();
        }

        /// <summary>
        /// The navs that pass the predicate; all of them when it is null.
        /// </summary>
        public static List<IStateNav> GetMatchPredicate(this List<IStateNav> navs, ISnlToken[] predicate)
        {
            return predicate == null ? navs : navs.Where(n => SnlParser.Test(n, predicate)).ToList();
        }
    }
}
