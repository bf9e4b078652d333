/*
 * Exercises navigation, search and predicate evaluation over bit-mapped state trees that TestTrees
 * builds and binds to fixed values. BoundSoc and At build a fresh tree on every call, so no test
 * sees another test's navigator position. Expected paths and values come from slicing SocValue or
 * RegValue the way the tree maps its bits. Predicates are given either as text through Predicate
 * or as IStatePredicate objects such as NameStartsWith, and both forms are checked against the
 * same lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Intel.DAL.Common.BinaryUtilities;
using Intel.DAL.Common.IState;
using Intel.DAL.Common.IState.Car;
using Intel.DAL.Common.IState.Snl;
using Xunit;
using static IState.Car.Tests.TestTrees;

namespace IState.Car.Tests
{
    public class SnlTests
    {
        // unit[0]: status 0x1234, ctrl 0x0527 (mode 5, en_b 2, en_a 7); unit[1]: status 0xABCD, ctrl 0x0394 (mode 3, en_b 9, en_a 4).
        // A Path writes an ancestor at instance 0 without "[0]" (soc.unit.ctrl), which reads back as the same node.
        private const string SocValue = "0xABCD039412340527";

        /// <summary>
        /// Builds the soc tree and binds it to SocValue, returning a navigator at the root "soc".
        /// </summary>
        private static Navigator BoundSoc()
        {
            return (Navigator)Bind(Soc(), Bits(SocValue));
        }

        /// <summary>
        /// Paths are relative to soc. A path that names no node fails the test here, not later.
        /// </summary>
        private static Navigator At(string path)
        {
            Navigator nav = BoundSoc();
            Assert.True(nav.MoveToNode(path));
            return nav;
        }

        /// <summary>
        /// Projects full paths so that order and instance suffixes can be compared in one
        /// assertion.
        /// </summary>
        private static string[] Paths(IEnumerable<IStateNav> navs)
        {
            return navs.Select(n => n.Path).ToArray();
        }

        /// <summary>
        /// Caller-supplied predicate used beside text predicates. The comparison is ordinal and
        /// case-sensitive.
        /// </summary>
        private sealed class NameStartsWith : IStatePredicate
        {
            private readonly string prefix;

            public NameStartsWith(string prefix)
            {
                this.prefix = prefix;
            }

            public bool Test(IStateNav nav)
            {
                return nav.Name.StartsWith(prefix, StringComparison.Ordinal);
            }
        }

        /// <summary>
        /// The parser takes the predicate as quoted text, so the quotes are added here; the
        /// malformed-predicate test passes quoted strings directly.
        /// </summary>
        private static SnlToken[] Predicate(string text)
        {
            return new SnlPredicateParser().parsePredicate("\"" + text + "\"");
        }

        [Fact]
        public void NavListSearch_ByPredicateTextValueAndCaller_OnBothListKinds()
        {
            // Children are indexed en_a 0, en_b 1, mode 2.
            Navigator ctrl = At("unit[0].ctrl"); // en_a 7, en_b 2, mode 5
            foreach (IStateNavList list in new[] { ctrl.GetNextGenNavList(), ctrl.GetNextGenNavListChildren() })
            {
                Assert.Equal(new[] { "en_a", "mode" }, list.Select("_value > 0x3", 0, -1).Select(n => n.Name).ToArray());
                // The start index is skipped. en_a at 0 matches, yet the result is 2 (mode, 5),
                // and an end of -1 runs to the end of the list.
                Assert.Equal(2, list.FindIndexNext("_value > 0x3", 0, -1));
                // Searching back from 2 skips 2 itself, passes en_b (2, not over 3) and stops at
                // en_a.
                Assert.Equal(0, list.FindIndexPrev("_value > 0x3", 2, 0));
                Assert.Equal(new List<int> { 0, 2 }, list.FindAllIndices("_value > 0x3", 0, -1));

                IStatePredicate enables = new NameStartsWith("en");
                Assert.Equal(new[] { "en_a", "en_b" }, list.Select(enables, 0, -1).Select(n => n.Name).ToArray());
                Assert.Equal(1, list.FindIndexNext(enables, 0, -1));
                Assert.Equal(1, list.FindIndexPrev(enables, 2, 0));
                Assert.Equal(new List<int> { 0, 1 }, list.FindAllIndices(enables, 0, -1));
            }

            NavListStandard standard = (NavListStandard)ctrl.GetNextGenNavList();
            ValuePredicate over3 = new ValuePredicate { ComparisonOperator = ESnlBinaryOperator.GreaterThan, ComparisonValue = Bits("0x3") };
            Assert.Equal(new[] { "en_a", "mode" }, standard.Select(over3, 0, -1).Select(n => n.Name).ToArray());
            Assert.Equal(2, standard.FindIndexNext(over3, 0, -1));
            Assert.Equal(0, standard.FindIndexPrev(over3, 2, 0));
            Assert.Equal(new List<int> { 0, 2 }, standard.FindAllIndices(over3, 0, -1));
            // Keyed by custom id. The nodes here carry custom id 0, as the predicate test on
            // unit[1] shows, so the key 0 entry gives the same indices as the plain search.
            Dictionary<int, List<ValuePredicate>> byCustomId = new Dictionary<int, List<ValuePredicate>> { { 0, new List<ValuePredicate> { over3 } } };
            Assert.Equal(new List<int> { 0, 2 }, standard.FindAllIndicesWithCustomId(byCustomId, 0xFF, 0, -1));
            // No node has custom id 1, so the only entry applies to nothing and nothing is
            // selected.
            Assert.Empty(standard.SelectWithCustomId(new Dictionary<int, List<ValuePredicate>> { { 1, new List<ValuePredicate> { over3 } } }, 0xFF, 0, -1));
        }

        [Fact]
        public void FindIndexPrev_FromTheEnd_ReachesTheLastIndex()
        {
            Navigator reg = Reg(); // a, b, q, s, al
            IStatePredicate al = new NameStartsWith("al");
            // Children are indexed a 0, b 1, q 2, s 3, al 4. A start of -1 means past the end, so
            // the last index is searched rather than skipped.
            Assert.Equal(4, reg.GetNextGenNavListChildren().FindIndexPrev("_name == 'al'", -1, 0));
            Assert.Equal(4, reg.GetNextGenNavListChildren().FindIndexPrev(al, -1, 0));
            Assert.Equal(4, reg.GetNextGenNavList().FindIndexPrev(al, -1, 0));
        }

        [Fact]
        public void DescendentMaps_AtAnInstanceOtherThan0_AreShiftedToIt()
        {
            // core has three instances 16 bits apart; List("2:0") gives the instances, and 0
            // places instance 0 at bit 0.
            IStateVertex chip = Vertex(64, "chip");
            IStateVertex core = Vertex(16, "core");
            F.AddChild(core, Vertex(4, "lvl"), "lvl", 8);
            F.AddChild(core, Vertex(3, "sc"), "sc", null, List("15,13,6"), null, null);
            F.AddChild(chip, core, "core", List("2:0"), 0);
            Navigator nav = (Navigator)F.CreateNavAtFirstInstances(chip);
            IndexList map;
            Assert.True(nav.TryGetDescendentMap("core[1].lvl", out map));
            // lvl is at 11:8 inside core, and core[1] adds 16, giving 27:24.
            Assert.Equal("27:24", map.ToString());
            Assert.True(nav.TryGetDescendentMap("core[2].sc", out map));
            // The scattered map 15,13,6 shifted by 2 × 16 = 32 gives 47,45,38.
            Assert.Equal("47,45,38", map.ToString());
            Assert.True(nav.MoveToNode("core[1].lvl"));
            // A navigator moved onto the node builds the same shifted map as the descendent
            // lookup.
            Assert.Equal("27:24", QuickSearchBuilder.BuildIndexList(nav).ToString());
        }

        [Fact]
        public void DescendentMapsAndNames_FollowPathsBelowTheNode()
        {
            Navigator soc = BoundSoc();
            IndexList map;
            Assert.True(soc.TryGetDescendentMap("unit[0].ctrl.mode", out map));
            Assert.Equal("11:8", map.ToString());
            List<IndexList> maps;
            Assert.True(soc.TryGetDescendentMaps(new[] { "unit[0].status", "unit[0].ctrl.en_b" }, out maps));
            Assert.Equal(new[] { "31:16", "7:4" }, maps.Select(m => m.ToString()).ToArray());
            // A single unknown path fails the whole call.
            Assert.False(soc.TryGetDescendentMaps(new[] { "unit[0].status", "unit[0].nothing" }, out maps));
            // Each name appears once even though unit has two instances. Names are listed
            // depth-first from below soc, so ctrl's children come before status.
            Assert.Equal(new[] { "unit", "ctrl", "en_a", "en_b", "mode", "status" }, soc.GetDescendentNames(false).ToArray());
        }

        [Fact]
        public void Paths_MoveSelectAndEvaluate()
        {
            Navigator soc = BoundSoc();
            // Moves a clone so that soc stays at the root for the Select calls below.
            Navigator mode = (Navigator)soc.Clone();
            Assert.True(mode.MoveToNode("unit[1].ctrl.mode"));
            Assert.Equal("soc.unit[1].ctrl.mode", mode.Path);
            Assert.Equal("0x3", mode.Read().ToHex());

            string[] ctrls = { "soc.unit.ctrl", "soc.unit[1].ctrl" };
            Assert.Equal(ctrls, Paths(soc.Select("unit[*].ctrl")));
            Assert.Equal(ctrls, Paths(soc.Select("*.ctrl")));
            Assert.Equal("soc.unit[1].ctrl.en_b", soc.SelectSingleNode("unit[1].ctrl.en_b").Path);

            // Matches the status of both units.
            ISnlResult status = soc.Evaluate("*.status");
            Assert.Equal(2, status.Nodes.Count);
            // Value is 0x1234, the status of unit[0], the first matched node.
            Assert.Equal("0x1234", status.Value.ToHex());
        }

        [Fact]
        public void Find_DownUpAndBoth_WithSliceAndPredicate()
        {
            Navigator soc = BoundSoc();
            string[] enables = { "soc.unit.ctrl.en_a", "soc.unit.ctrl.en_b", "soc.unit[1].ctrl.en_a", "soc.unit[1].ctrl.en_b" };
            Assert.Equal(enables[0], soc.FindFirstDown(new SnlNodeInfo("en*")).Path);
            Assert.Equal(enables, Paths(soc.FindAllDown(new SnlNodeInfo("en*"))));

            // bit 0 is set in en_a of unit[0] (7) and en_b of unit[1] (9)
            List<IStateNav> set = soc.FindAllDown(new SnlNodeInfo("en*"), "0", Predicate("_value == 1"), null);
            Assert.Equal(new[] { enables[0], enables[3] }, Paths(set));
            // Reads 0x1, not en_b's full 9, so a returned node reads only the "0" slice.
            Assert.Equal("0x1", set[1].Read().ToHex());

            // Each unit has four leaves (en_a, en_b, mode, status), so two instances give the 8
            // counted next.
            Assert.Equal(new[] { "en_a", "en_b", "mode", "status" }, soc.FindLeaves(new SnlNodeInfo("")).Select(n => n.Name).Distinct().ToArray());
            Assert.Equal(8, soc.FindLeaves(new SnlNodeInfo("*")).Count);

            Navigator mode = At("unit[1].ctrl.mode");
            Assert.Equal("soc.unit[1]", mode.FindFirstUp(new SnlNodeInfo("unit")).Path);
            // Ancestors come nearest first, up to the root, without the starting node.
            Assert.Equal(new[] { "soc.unit[1].ctrl", "soc.unit[1]", "soc" }, Paths(mode.FindAllUp(new SnlNodeInfo(""))));

            Navigator ctrl = At("unit[1].ctrl");
            // "*n*" matches unit as well as en_a and en_b. The ancestor is returned, so the upward
            // search runs before the downward one.
            Assert.Equal("soc.unit[1]", ctrl.FindFirstUpDown(new SnlNodeInfo("*n*")).Path);
            // No ancestor is named mode, so the search falls through to the descendants.
            Assert.Equal("soc.unit[1].ctrl.mode", ctrl.FindFirstUpDown(new SnlNodeInfo("mode")).Path);
            Assert.Equal(new[] { "soc.unit[1]", "soc.unit[1].ctrl.en_a", "soc.unit[1].ctrl.en_b" }, Paths(ctrl.FindAllUpDown(new SnlNodeInfo("*n*"))));
            // On bit 0, unit[1] (…0394) and en_a (4) give 0, and en_b (9) gives 1.
            Assert.Equal(new[] { "soc.unit[1].ctrl.en_b" }, Paths(ctrl.FindAllUpDown(new SnlNodeInfo("*n*"), "0", Predicate("_value == 1"), null, null)));

            List<string> paths;
            int count;
            // The 1 caps how many paths are returned, while count still reports every match, here
            // both units' mode.
            soc.FindAllDownPathsForNodeName("*mode", 1, out paths, out count);
            Assert.Equal(new[] { "soc.unit.ctrl.mode" }, paths.ToArray());
            Assert.Equal(2, count);
        }

        [Fact]
        public void Predicate_Malformed_ThrowsArgumentException()
        {
            SnlPredicateParser parser = new SnlPredicateParser();
            // Covers an empty predicate, a missing operator, a missing operand, a single "=", a
            // dangling "&&", a name compared with a number and a non-numeric value.
            foreach (string text in new[] { "\"\"", "\"_value 3\"", "\"_value >\"", "\"_value = 3\"", "\"_value == 3 &&\"", "\"_name == 3\"", "\"_value == zz\"" })
            {
                Assert.Throws<ArgumentException>(() => parser.parsePredicate(text));
            }
        }

        [Fact]
        public void Path_NamingNoNode_ReturnsFalseAndStays()
        {
            Navigator unit = At("unit[1]");
            // Includes "ctrl[1]", since ctrl has one instance, and "*.ctrl", since no child of
            // unit[1] holds a ctrl.
            foreach (string path in new[] { "ctrl.nothing", "nothing", "ctrl[1]", "*.ctrl" })
            {
                Assert.False(unit.MoveToNode(path));
                // A failed move leaves the navigator where it was.
                Assert.Equal("soc.unit[1]", unit.Path);
                Assert.Empty(unit.Select(path));
                Assert.Null(unit.SelectSingleNode(path));
            }
        }

        [Fact]
        public void Predicate_AndBindsTighterThanOr()
        {
            IStateNav enA = At("unit[0].ctrl.en_a"); // 7
            // This holds as 7 == 7 || (1 && 2). Read left to right as (true || false) && false, it
            // would be false.
            Assert.True(SnlParser.TestPredicate(enA, Predicate("_value == 7 || _value == 1 && _value == 2")));
            // Grouped as (false && true) || false, which is false.
            Assert.False(SnlParser.TestPredicate(enA, Predicate("_value == 1 && _value == 7 || _value == 2")));
        }

        [Fact]
        public void Predicate_ComparesNameInstanceCustomIdAndRelativePaths()
        {
            IStateNav unit = At("unit[1]"); // ctrl.mode 3, status 0xABCD
            Assert.True(SnlParser.TestPredicate(unit, Predicate("_name == 'unit' && _instance == 1 && _customid == 0")));
            // 0b100 is 4, so binary literals are accepted beside hex and decimal.
            Assert.True(SnlParser.TestPredicate(unit, Predicate("ctrl.mode >= 3 && status != 0xABCC && ctrl.mode < 0b100")));
            // A path to no node fails its comparison. 'unit' > 'unit' is false because the names
            // are equal.
            Assert.False(SnlParser.TestPredicate(unit, Predicate("nothing == 0 || _name > 'unit'")));
        }

        [Fact]
        public void Predicate_OnANodeWithoutAValue_PassesNoComparison()
        {
            Navigator reg = Reg();
            F.AddChild(reg.Vertex, Vertex(4, "ad"), "ad", null, null, null, null); // adopted: no value
            // Binds again after adding the child, so the new container covers the changed tree.
            Bind(reg, Bits(RegValue));
            // The starting node reg is not listed. b (3) and every lo/hi (at most 3) fail > 0x3,
            // and ad, with no value, fails too.
            Assert.Equal(new[] { "reg.a", "reg.q[0]", "reg.q[1]", "reg.s", "reg.al" }, Paths(reg.FindAllDown(new SnlNodeInfo("*"), "", Predicate("_value > 0x3"), null)));
            Assert.False(SnlParser.TestPredicate(reg, Predicate("ad > 0x3")));
        }

        [Fact]
        public void NamePatterns_MatchStartEndContainedOrAnyText()
        {
            string text;
            EStrMatch match;
            // A trailing "*" gives StartsWith, a leading one gives EndsWith, both give Contains
            // and a lone "*" gives Any with empty text.
            StateSnlNav.DetermineStringMatch("en*", out text, out match);
            Assert.Equal(("en", EStrMatch.StartsWith), (text, match));
            StateSnlNav.DetermineStringMatch("*_b", out text, out match);
            Assert.Equal(("_b", EStrMatch.EndsWith), (text, match));
            StateSnlNav.DetermineStringMatch("*od*", out text, out match);
            Assert.Equal(("od", EStrMatch.Contains), (text, match));
            StateSnlNav.DetermineStringMatch("*", out text, out match);
            Assert.Equal(("", EStrMatch.Any), (text, match));

            Navigator ctrl = At("unit[0].ctrl");
            // Select applies the same patterns to ctrl's children.
            Assert.Equal(new[] { "en_a", "en_b" }, ctrl.Select("en*").Select(n => n.Name).ToArray());
            Assert.Equal(new[] { "en_b" }, ctrl.Select("*_b").Select(n => n.Name).ToArray());
            Assert.Equal(new[] { "mode" }, ctrl.Select("*od*").Select(n => n.Name).ToArray());
            Assert.Equal(new[] { "en_a", "en_b", "mode" }, ctrl.Select("*").Select(n => n.Name).ToArray());
        }
    }
}
