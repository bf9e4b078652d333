/*
 * Exercises the state tree end to end. Vertices are linked by offset, instance list, bit map or
 * borrowing. Navigators are created at the first instances and bound to BitData stores through a
 * container. They are then read, written, tested with value predicates, enumerated and printed.
 * Register and Dev build two fixtures whose bit layouts the expected hex values are worked from,
 * and DevValue fixes Dev's data. A navigator with no store bound on it or above it reads null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Intel.DAL.Common.BinaryUtilities;
using Intel.DAL.Common.IState;
using Intel.DAL.Common.IState.Car;
using Xunit;
using static IState.Car.Tests.TestTrees;

namespace IState.Car.Tests
{
    public class CarTests
    {
        /// <summary>
        /// An empty key type; each new instance is a distinct key for NavContext.
        /// </summary>
        private sealed class Key : IStateGateKey
        {
        }

        /// <summary>
        /// A nav list that is a List&lt;IStateNav&gt;, the kind UpdateNextGenNavList appends to.
        /// </summary>
        private sealed class AppendableNavList : List<IStateNav>, IStateNavList
        {
            public IStateNav GetNavAt(int index) { return this[index]; }
            /// <summary>
            /// Only GetNavAt and the inherited List members do anything; every other list operation
            /// here throws NotSupportedException.
            /// </summary>
            public IStateNav CreateMovableNav() { throw new NotSupportedException(); }
            public void MoveNavTo(IStateNav nav, int index) { throw new NotSupportedException(); }
            public IStateNavIterator CreateIteratorAt(int index) { throw new NotSupportedException(); }
            public IStateNavList Select(string snlPredicate, int startIndex, int endIndex) { throw new NotSupportedException(); }
            public int FindIndexNext(string snlPredicate, int fromIndex, int endIndex) { throw new NotSupportedException(); }
            public int FindIndexPrev(string snlPredicate, int fromIndex, int endIndex) { throw new NotSupportedException(); }
            public List<int> FindAllIndices(string snlPredicate, int startIndex, int endIndex) { throw new NotSupportedException(); }
            public IStateNavList Select(IStatePredicate predicate, int startIndex, int endIndex) { throw new NotSupportedException(); }
            public int FindIndexNext(IStatePredicate predicate, int fromIndex, int endIndex) { throw new NotSupportedException(); }
            public int FindIndexPrev(IStatePredicate predicate, int fromIndex, int endIndex) { throw new NotSupportedException(); }
            public List<int> FindAllIndices(IStatePredicate predicate, int startIndex, int endIndex) { throw new NotSupportedException(); }
        }

        /// <summary>
        /// reg (32 bits) with lo at 3:0 (by offset), hi mapped to 11:8 and scat mapped to 15,13,6, bound to 32 bits.
        /// </summary>
        private static IStateNav Register(out IStateContainer container)
        {
            IStateVertex reg = Vertex(32, "reg");
            // lo is placed by offset 0, while hi and scat pass a bit map instead of an offset, so
            // they occupy bits 11:8 and 15,13,6 of reg.
            F.AddChild(reg, Vertex(4, "lo"), "lo", 0);
            F.AddChild(reg, Vertex(4, "hi"), "hi", null, List("11:8"), null, null);
            F.AddChild(reg, Vertex(3, "scat"), "scat", null, List("15,13,6"), null, null);
            IStateNav nav = F.CreateNavAtFirstInstances(reg);
            // The container is made from the navigator, and the 32-bit store is then bound at
            // offset 0.
            container = F.CreateContainer(nav);
            F.SetDataStoreBinding(nav, new BitData(32), 0);
            return nav;
        }

        /// <summary>
        /// dev (32 bits) holds lane[0] and lane[1] (8 bits each from 0; each holds lo 3:0 and lo borrowed as hi at 4)
        /// and stat (16 bits at 16) holding en (borrowed at 4) and cnt[0] and cnt[1] (4 bits each from 8).
        /// </summary>
        private static IStateNav Dev()
        {
            IStateVertex dev = Vertex(32, "dev");
            IStateVertex lane = Vertex(8, "lane");
            IStateVertex lo = Vertex(4, "lo");
            IStateVertex stat = Vertex(16, "stat");
            IStateVertex borrowed;
            F.AddChild(lane, lo, "lo", 0);
            // lo is added once and then borrowed as hi at offset 4, so both names share lo's
            // vertex.
            F.AddChildByBorrowing(lane, lo, out borrowed, "hi", 4);
            F.AddChildByBorrowing(stat, Vertex(4, "en"), out borrowed, "en", 4);
            // Instance list "1:0" gives cnt[0] and cnt[1], 4 bits each, starting at offset 8
            // within stat.
            F.AddChild(stat, Vertex(4, "cnt"), "cnt", List("1:0"), 8);
            F.AddChild(dev, lane, "lane", List("1:0"), 0);
            F.AddChild(dev, stat, "stat", 16);
            return F.CreateNavAtFirstInstances(dev);
        }

        private const string DevValue = "0xFEDCBA98"; // lane[0] 0x98, lane[1] 0xBA, stat 0xFEDC: en 0xD, cnt[0] 0xE, cnt[1] 0xF

        [Fact]
        public void BuildTree_PlacesChildrenByOffsetInstancesMapsAndBorrowing()
        {
            // The root takes its 16 bits from the NodeProps indices rather than from a width.
            IStateVertex reg = F.CreateVertex(new NodeProps(List("15:0"), "a register", null, null, 0), "reg");
            IStateVertex low = Vertex(4, "low", "kind=rw");
            F.AddChild(reg, low, "low", 0);
            F.AddChild(reg, Vertex(2, "pair"), "pair", List("1:0"), 4);
            F.AddChild(reg, Vertex(3, "scat"), "scat", null, List("15,13,6"), null, null);
            F.AddChild(reg, Vertex(4, "hi"), "hi", null, List("11:8"), null, null);
            // With no offset and no map, adopted prints only its indices and no braces.
            F.AddChild(reg, Vertex(1, "adopted"), "adopted", null, null, null, null);
            IStateVertex alias;
            // alias borrows low at offset 12 and is renamed; the later tag change on low shows
            // through alias2 because the vertex is shared.
            F.AddChildByBorrowing(reg, low, out alias, "alias", 12);
            Factory.ForceVertexNameChange(alias, "alias2");
            Factory.ForcePropTagValueChange(low, "kind", "ro");

            // Each line shows a child's own indices and, in braces, where they land in reg; pair's
            // offset 4 gives 5:4, and alias2's offset 12 gives 15:12.
            string expected = "reg(15:0)\n  low(3:0){3:0}\n  pair(1:0){5:4}\n  scat(2:0){15,13,6}\n  hi(3:0){11:8}\n  adopted(0)\n  alias2(3:0){15:12}\n";
            Assert.Equal(expected, ((Vertex)reg)._PrettyPrint(new StringBuilder(), "").Replace("\r", ""));
            // A cloned vertex prints the same tree.
            Assert.Equal(expected, ((Vertex)F.CloneVertex(reg))._PrettyPrint(new StringBuilder(), "").Replace("\r", ""));
            // Changing a tag that low does not carry throws.
            Assert.Throws<Exception>(() => Factory.ForcePropTagValueChange(low, "missing", "x"));

            IStateNav nav = F.CreateNavAtFirstInstances(reg);
            Assert.True(nav.MoveToChild("alias2"));
            string kind;
            Assert.True(nav.TryGetTagValue("kind", out kind));
            Assert.Equal("ro", kind);
        }

        [Fact]
        public void Navigate_MovesByNameInstanceNumberAndClones()
        {
            IStateNav nav = Soc();
            // soc has two unit instances, and an instance id carries its number in brackets.
            Assert.True(nav.MoveToChild("unit[1]"));
            Navigator navigator = (Navigator)nav;
            Assert.Equal("soc.unit[1]", nav.Path);
            Assert.Equal("unit[1]", nav.Id);
            Assert.True(navigator.IsDimension);
            Assert.True(nav.MoveToChild(0));
            Assert.Equal(2, navigator.Depth);
            // Cloning with (0, {0}) yields the path soc.unit.ctrl with no bracketed instance,
            // while the original navigator stays under unit[1].
            IStateNav overridden = navigator.Clone(0, new[] { 0 });
            Assert.Equal("soc.unit.ctrl", overridden.Path);
            Assert.True(navigator.MoveToFirstChild());
            Assert.True(nav.IsLeaf);
            Assert.Equal("soc.unit[1].ctrl.en_a", nav.Path);

            IStateNav other = Soc();
            // MoveToNode with another navigator moves other to the node nav is at, giving the same
            // path.
            Assert.True(other.MoveToNode(nav));
            Assert.Equal(nav.Path, other.Path);
            Assert.True(navigator.MoveToRoot());
            Assert.True(navigator.IsRoot);
            // At the root MoveToParent fails, and unit[2] lies past the two instances.
            Assert.False(nav.MoveToParent());
            Assert.False(nav.MoveToChild("unit[2]"));
            int childNumber;
            Assert.True(navigator.GetChildNumber("unit", 1, out childNumber));
            Assert.Equal(1, childNumber);
            // Unique names and ChildCount each count unit once, even though it has two instances.
            Assert.Equal(new[] { "unit" }, navigator.GetNextGenUniqueNames());
            Assert.Equal(1, nav.ChildCount);
        }

        [Fact]
        public void BindReadWrite_ThroughOffsetContiguousAndScatteredMaps()
        {
            IStateContainer container;
            IStateNav nav = Register(out container);
            // In 0xB6C5, lo is bits 3:0 = 0x5 and hi is bits 11:8 = 0x6; scat takes bits 6, 13 and
            // 15, all set, which gives 0x7.
            nav.Write(Bits("0xB6C5"));
            Assert.Equal("0x5", nav.Read("lo").ToHex());
            Assert.Equal("0x6", nav.Read("hi").ToHex());
            Assert.Equal("0x7", nav.Read("scat").ToHex());
            // 0b101 sets bits 6 and 15 and clears bit 13, so byte 15:8 goes from 0xB6 to 0x96.
            nav.Write("scat", Bits("0b101"));
            Assert.Equal("0x000096C5", nav.Read().ToHex());
            // An index list reads reg's own bits, and bits 7:4 of 0xC5 are 0xC.
            Assert.Equal("0xC", ((Navigator)nav).Read(List("7:4")).ToHex());
            Assert.Equal("0x000096C5", container.Root.Read().ToHex());
            Assert.Null(container.GetSupplementaryTreeRoot("other"));
            Assert.Empty(container.GetSupplementaryTreeNames());

            // a field bound to a store of its own, then unbound again
            IStateNav hi = nav.Clone();
            hi.MoveToChild("hi");
            hi.Container = container;
            BitData own = new BitData(4);
            // The clone gets the container and then its own 4-bit store, so the write lands there
            // and reg's 0x96C5 stays untouched.
            F.SetDataStoreBinding(hi, own, 0, default(EPerm));
            hi.Write(Bits("0x9"));
            Assert.Equal("0x9", own.ToHex());
            Assert.Equal("0x000096C5", nav.Read().ToHex());
            // After RemoveBinding, hi still has a value and reads bits 11:8 of reg's store again,
            // 0x6.
            Assert.True(F.RemoveBinding(hi));
            Assert.True(((Navigator)hi).HasValue);
            Assert.Equal("0x6", hi.Read().ToHex());
            Assert.Null(F.CreateNavAtFirstInstances(Vertex(4, "unbound")).Read());
        }

        [Fact]
        public void Instances_ReadAndNameTheirOwnBits()
        {
            // stat is the top 16 bits of 0xFEDCBA98, and cnt[1] is its bits 15:12, 0xF.
            IStateNav stat = Bind(Dev(), Bits(DevValue));
            Assert.True(stat.MoveToNode("stat"));
            Assert.Equal("0xFEDC", stat.Read().ToHex());
            Assert.True(stat.MoveToChild("cnt[1]"));
            Assert.Equal("0xF", stat.Read().ToHex());

            Navigator lane = (Navigator)Bind(Dev(), Bits(DevValue));
            Assert.True(lane.MoveToChild("lane[1]"));
            // lane[1] covers bits 15:8, 0xBA, and the clone made with (0, null) reads 0x98,
            // lane[0]'s byte.
            Assert.Equal("0xBA", lane.Read().ToHex());
            Assert.Equal("0x98", lane.Clone(0, null).Read().ToHex());

            IStateVertex top = Vertex(8, "top");
            // Instances "3:2" give only u[2] and u[3], so u[0] does not exist.
            F.AddChild(top, Vertex(4, "u"), "u", List("3:2"), 0);
            Navigator nav = (Navigator)F.CreateNavAtFirstInstances(top);
            Assert.True(nav.Clone().MoveToChild("u[3]"));
            Assert.True(nav.Clone().MoveToNode("u[3]"));
            Assert.Equal("top.u[2]", nav.SelectSingleNode("u[2]").Path);
            Assert.False(nav.Clone().MoveToChild("u[0]"));

            // Instance list "3" with map "7,5" gives a single instance named v[3].
            F.AddChild(top, Vertex(2, "v"), "v", List("3"), List("7,5"), null, null);
            Assert.Equal("top.v[3]", nav.SelectSingleNode("v[3]").Path);
        }

        [Fact]
        public void BorrowedChildren_KeepTheirOffsetBelowAnInstance()
        {
            IStateNav dev = Bind(Dev(), Bits(DevValue));
            // Borrowed offsets count from the instance: en reads bits 7:4 of stat's 0xFEDC, 0xD,
            // and hi reads bits 7:4 of lane[1]'s 0xBA, 0xB.
            Assert.Equal("0xD", dev.Read("stat.en").ToHex());
            Assert.Equal("0xB", dev.Read("lane[1].hi").ToHex());
            Assert.True(dev.MoveToChild("lane[1]") && dev.MoveToChild("hi"));
            Assert.Equal("dev.lane[1].hi", dev.Path);
        }

        [Fact]
        public void Bindings_OnePerInstance_AndTheContainerRootStaysAtTheRoot()
        {
            IStateNav dev = Dev();
            IStateContainer container = F.CreateContainer(dev);
            // Each lane instance gets its own 8-bit store at offset 0, and neither binding
            // replaces the other.
            foreach (string lane in new[] { "lane[0]", "lane[1]" })
            {
                IStateNav at = dev.Clone();
                Assert.True(at.MoveToChild(lane));
                F.SetDataStoreBinding(at, Bits(lane == "lane[0]" ? "0x11" : "0x22"), 0);
            }
            Assert.Equal("0x11", dev.Read("lane[0]").ToHex());
            Assert.Equal("0x22", dev.Read("lane[1]").ToHex());
            // Moving dev does not move the container's root, which was taken from dev before the
            // move.
            Assert.True(dev.MoveToNode("stat"));
            Assert.Equal("dev", container.Root.Path);
        }

        [Fact]
        public void Test_ComparesValuesByOperatorMaskAndIndices()
        {
            IStateContainer container;
            IStateNav nav = Register(out container);
            // The 32-bit 0x000000A5 compares equal to the 8-bit 0xA5 below, so the widths need not
            // match.
            nav.Write(Bits("0x000000A5"));
            Func<ESnlBinaryOperator, string, bool> test = (op, value) => nav.Test(new ValuePredicate { ComparisonOperator = op, ComparisonValue = value == null ? null : Bits(value) });
            Assert.True(test(ESnlBinaryOperator.Equals, "0xA5"));
            Assert.True(test(ESnlBinaryOperator.NotEquals, "0xA4"));
            Assert.True(test(ESnlBinaryOperator.GreaterThan, "0xA4"));
            Assert.False(test(ESnlBinaryOperator.LessThan, "0xA5"));
            Assert.True(test(ESnlBinaryOperator.GreaterThanOrEqual, "0xA5"));
            Assert.True(test(ESnlBinaryOperator.LessThanOrEqual, "0xA6"));
            // With a null comparison value, Equals fails and NotEquals holds.
            Assert.False(test(ESnlBinaryOperator.Equals, null));
            Assert.True(test(ESnlBinaryOperator.NotEquals, null));
            // Under mask 0x05, both 0xA5 and 0x0F reduce to 0x05 and match; under 0x0F they become
            // 0x5 and 0xF and differ.
            Assert.True(nav.Test(new ValuePredicate { ComparisonOperator = ESnlBinaryOperator.Equals, ComparisonValue = Bits("0x0F"), ComparisonMask = Bits("0x05") }));
            Assert.False(nav.Test(new ValuePredicate { ComparisonOperator = ESnlBinaryOperator.Equals, ComparisonValue = Bits("0x0F"), ComparisonMask = Bits("0x0F") }));
            Assert.True(nav.Test(new ValuePredicate { Indices = List("7:4"), ComparisonOperator = ESnlBinaryOperator.Equals, ComparisonValue = Bits("0xA") }));

            IStateNav unbound = F.CreateNavAtFirstInstances(Vertex(4, "unbound"));
            // With no store, Equals against no value holds, but an ordering comparison throws.
            Assert.True(unbound.Test(new ValuePredicate { ComparisonOperator = ESnlBinaryOperator.Equals }));
            Assert.Throws<Exception>(() => unbound.Test(new ValuePredicate { ComparisonOperator = ESnlBinaryOperator.GreaterThan }));

            // Compares bits 7:4 of the data, 0xA, with 0x9: the result is greater, so not less or
            // equal.
            ValuePredicateComparisonOffsetSize field = new ValuePredicateComparisonOffsetSize(4, 4, Bits("0x9"));
            BitData data = Bits("0xA5");
            Assert.True(field.Compare(data, 0, ESnlBinaryOperator.binop_gt));
            Assert.False(field.Compare(data, 0, ESnlBinaryOperator.binop_lte));
        }

        [Fact]
        public void EnumerateChildren_ThroughIteratorsAndBothListKinds()
        {
            IStateNav ctrl = Soc();
            F.CreateContainer(ctrl);
            // The whole tree is bound to 64 bits at offset 0 before the navigator walks down to
            // the first unit's ctrl.
            F.SetDataStoreBinding(ctrl, new BitData(64), 0);
            ctrl.MoveToChild("unit");
            ctrl.MoveToChild("ctrl");
            // 0x0953 puts 0x3 in en_a, 0x5 in en_b and 0x9 in mode, as the reads below confirm.
            ctrl.Write(Bits("0x0953"));

            IStateNavIterator it = ctrl.GetNextGenNodes();
            Assert.Equal(new[] { "en_a", "en_b", "mode" }, it.Select(n => n.Name + "").ToArray());
            // After Reset, the first MoveNext lands on en_a and the second on en_b; PeekNextNodeId
            // from en_a then reports en_b.
            it.Reset();
            Assert.True(it.MoveNext() && it.MoveNext());
            Assert.Equal("0x5", it.Current.Read().ToHex());
            Assert.True(it.MovePrev());
            Assert.Equal("0x3", it.Current.Read().ToHex());
            string name;
            int instance;
            Assert.True(it.PeekNextNodeId(out name, out instance));
            Assert.Equal("en_b", name);
            Assert.True(it.MoveTo(2));
            Assert.Equal("0x9", it.Current.Read().ToHex());
            Assert.False(it.MoveNext());

            // Both iterator kinds start before the first child, so MovePrev fails at once; after
            // running off the end, MovePrev comes back to the last child, mode.
            foreach (IStateNavIterator ends in new[] { ctrl.GetNextGenNodes(), ((Navigator)ctrl).GetNextGenNavListStandard().CreateIteratorAt(0) })
            {
                Assert.False(ends.MovePrev());
                Assert.True(ends.MoveNext());
                Assert.Equal("en_a", ends.Current.Name);
                while (ends.MoveNext()) { }
                Assert.False(ends.MoveNext());
                Assert.True(ends.MovePrev());
                Assert.Equal("mode", ends.Current.Name);
            }

            // The list starts with en_a, and after the update it holds the three children once
            // each.
            AppendableNavList appendable = new AppendableNavList { ((Navigator)ctrl).GetNextGenNavList().GetNavAt(0) };
            ((Navigator)ctrl).UpdateNextGenNavList(appendable);
            Assert.Equal(new[] { "en_a", "en_b", "mode" }, appendable.Select(n => n.Name).ToArray());

            ChildIterator matching = (ChildIterator)ctrl.GetNextGenNodes();
            // The predicate tests each child's own bits 3:0; en_a holds 0x3 and is the first
            // match.
            Assert.True(matching.MoveNext(new ValuePredicate { Indices = List("3:0"), ComparisonOperator = ESnlBinaryOperator.Equals, ComparisonValue = Bits("0x3") }));
            Assert.Equal("en_a", matching.Current.Name);

            IStateNav soc = Soc();
            // Naming a child that has instances yields one navigator per instance, in instance
            // order.
            Assert.Equal(new[] { "soc.unit[0]", "soc.unit[1]" }, ((Navigator)soc).GetNextGenNodes("unit").Select(n => n.Path).ToArray());

            // Both list kinds behave alike: a movable navigator moved to index 1 reads en_b, and
            // an iterator created at 2 yields mode on its first MoveNext.
            foreach (IStateNavList list in new[] { ((Navigator)ctrl).GetNextGenNavListStandard(), ((Navigator)ctrl).GetNextGenNavListChildren() })
            {
                Assert.Equal(3, list.Count);
                Assert.Equal("mode", list.GetNavAt(2).Name);
                IStateNav movable = list.CreateMovableNav();
                list.MoveNavTo(movable, 1);
                Assert.Equal("0x5", movable.Read().ToHex());
                IStateNavIterator at = list.CreateIteratorAt(2);
                Assert.True(at.MoveNext());
                Assert.Equal("0x9", at.Current.Read().ToHex());
                Assert.Equal(new[] { "en_a", "en_b", "mode" }, list.Select(n => n.Name + "").ToArray());
            }
        }

        [Fact]
        public void SelectChildrenByValue_MatchesWholeOrMaskedValues()
        {
            IStateVertex reg = Vertex(12, "reg");
            F.AddChild(reg, Vertex(4, "a"), "a", 0);
            F.AddChild(reg, Vertex(4, "b"), "b", 4);
            F.AddChild(reg, Vertex(4, "c"), "c", 8);
            // 0x353 gives a = 0x3, b = 0x5 and c = 0x3.
            Navigator nav = (Navigator)Bind(F.CreateNavAtFirstInstances(reg), Bits("0x353"));

            Assert.Equal(new[] { "a", "c" }, nav.SelectChildrenByValue(0, Bits("0x3"), null).Select(n => n.Name).ToArray());
            // Under mask 0x4, only b (0x5) has bit 2 set, matching 0x4.
            Assert.Equal(new[] { "b" }, nav.SelectChildrenByValue(0, Bits("0x4"), Bits("0x4")).Select(n => n.Name).ToArray());
        }

        [Fact]
        public void SelectChildrenByValue_ReadsFromTheBindingOffsetAndTheBitList()
        {
            Navigator reg = Reg();
            F.CreateContainer(reg);
            // The store holds RegValue with "00" appended and is bound at offset 8, and selection
            // still finds reg.b as the only child equal to 0x3.
            F.SetDataStoreBinding(reg, Bits(RegValue + "00"), 8);
            Assert.Equal(new[] { "reg.b" }, reg.SelectChildrenByValue(0, Bits("0x3"), null).Select(n => n.Path).ToArray());

            Navigator q = (Navigator)Bind(Reg(), Bits(RegValue));
            Assert.True(q.MoveToNode("q[1]"));
            Assert.Equal("0xB", q.Read().ToHex());
            // Under q[1], which reads 0xB, only lo equals 0b11.
            Assert.Equal(new[] { "reg.q[1].lo" }, q.SelectChildrenByValue(0, Bits("0b11"), null).Select(n => n.Path).ToArray());
        }

        [Fact]
        public void ChildNavigators_EachHaveTheirOwnAncestry()
        {
            Navigator reg = (Navigator)Bind(Reg(), Bits(RegValue));
            // Each returned navigator is separate: moving qs[0] up leaves qs[1] at reg.q[1].
            List<IStateNav> qs = reg.GetNextGenNodes("q").ToList();
            Assert.True(qs[0].MoveToParent());
            Assert.Equal("reg.q[1]", qs[1].Path);
            Assert.Equal("0xB", qs[1].Read().ToHex());

            IStateNavList list = reg.GetNextGenNavListChildren();
            IStateNav first = list.GetNavAt(0), second = list.GetNavAt(1);
            IStateNav movable = list.CreateMovableNav(), other = list.CreateMovableNav();
            list.MoveNavTo(movable, 0);
            list.MoveNavTo(other, 1);
            // Navigators from GetNavAt and from CreateMovableNav are likewise independent of one
            // another.
            Assert.True(first.MoveToParent() && movable.MoveToParent());
            Assert.Equal("reg.b", second.Path);
            Assert.Equal("reg.b", other.Path);
        }

        [Fact]
        public void MoveNextByValue_TestsEachChildsOwnValue()
        {
            foreach (var (op, value) in new[] { (ESnlBinaryOperator.Equals, "0x3"), (ESnlBinaryOperator.LessThan, "0x4") })
            {
                // With either predicate, b is the first child whose own bits 3:0 match, so any
                // child before it fails.
                ChildIterator it = (ChildIterator)Bind(Reg(), Bits(RegValue)).GetNextGenNodes();
                Assert.True(it.MoveNext(new ValuePredicate { Indices = List("3:0"), ComparisonOperator = op, ComparisonValue = Bits(value) }));
                Assert.Equal("b", it.Current.Name);
            }
        }

        [Fact]
        public void NextGenViews_FormatReadAndMapEachChild()
        {
            IStateContainer container;
            Navigator nav = (Navigator)Register(out container);
            nav.Write(Bits("0xB6C5"));

            // An end of -1 runs to the last child, and a range such as (1, 2) includes both ends.
            Assert.Equal(new object[] { "lo=0x5", "hi=0x6", "scat=0x7" }, nav.GetNextGenFormatted(n => n.Name + "=" + n.Read().ToHex(), 0, -1));
            Assert.Equal(new[] { "hi", "scat" }, nav.GetNextGenVertices(1, 2).Select(v => v.Name).ToArray());
            DataStore[] data;
            nav.GetNextGenVertices(out data, 0, -1);
            Assert.Equal(new[] { "0x5", "0x6", "0x7" }, data.Select(d => d.ToHex()).ToArray());
            // An index list reads the children in the order given, here scat before lo.
            nav.GetNextGenVertices(out data, new List<int> { 2, 0 });
            Assert.Equal(new[] { "0x7", "0x5" }, data.Select(d => d.ToHex()).ToArray());
            IndexList[] maps;
            int min, max;
            // min and max are the lowest and highest mapped positions over all children: 0 from lo
            // and 15 from scat.
            nav.GetNextGenVertices(out maps, out min, out max, 0, -1);
            Assert.Equal(new[] { "3:0", "11:8", "15,13,6" }, maps.Select(m => m.ToString()).ToArray());
            Assert.Equal(0, min);
            Assert.Equal(15, max);
        }

        [Fact]
        public void TextViews_ShowTheTreeAndItsValues()
        {
            IStateContainer container;
            Navigator nav = (Navigator)Register(out container);
            nav.Write(Bits("0xB6C5"));

            Assert.Equal("reg._bits('31:0')", nav.ToString());
            Assert.Equal("reg('31:0'){0} = 0x0000B6C5\n  lo('3:0'){0} = 0x5\n  hi('3:0'){8} = 0x6\n  scat('2:0'){0} = 0x7", nav.__repr__().Replace("\r", ""));
            Assert.Equal("Node:        reg\nPath:        reg\nChildren:    \n  lo\n  hi\n  scat\n", nav.Show().Replace("\r", ""));
            nav.MoveToChild("hi");
            // INDICES and MAP together print the child's own bits, then where they sit in reg.
            Assert.Equal("hi(3:0) {11:8}", nav.GetFormattedId(EShowFormat.INDICES | EShowFormat.MAP));
            Assert.StartsWith("hi\n\nDescription: hi\nBits:        3:0\nCustomId:    0x00000000", nav.GetSummary().Replace("\r", ""));
        }

        [Fact]
        public void PacketDecode_PicksTheChildTaggedWithTheKeyValue()
        {
            // The parent tag names the key bits 3:0, and each child tag gives the key value that
            // selects that child.
            IStateVertex packet = Vertex(8, "packet", DecodeNode.ISTATEDECODE_PARENT_KEY_TAG + "=3:0");
            F.AddChild(packet, Vertex(8, "read", DecodeNode.ISTATEDECODE_CHILD_VALUE_TAG + "=0x1"), "read", 0);
            F.AddChild(packet, Vertex(8, "write", DecodeNode.ISTATEDECODE_CHILD_VALUE_TAG + "=0x2"), "write", 0);
            DecodeNode decode = DecodeNode.BuildDecodeTreeOverlay(packet);

            IStateVertex found;
            // 0x52 has key 0x2 and selects write; read at offset 8, 0x0100 has key 0x1 and selects
            // read; 0x57's key 0x7 matches no child.
            Assert.True(decode.TryDecode(Bits("0x52"), 0, out found));
            Assert.Equal("write", found.Name);
            Assert.True(decode.TryDecode(Bits("0x0100"), 8, out found));
            Assert.Equal("read", found.Name);
            Assert.False(decode.TryDecode(Bits("0x57"), 0, out found));

            IStateNav nav = decode.DecodeCreateNavigator();
            // TryDecodeNavigation moves the given navigator to the decoded child.
            Assert.True(decode.TryDecodeNavigation(Bits("0x52"), nav));
            Assert.Equal("packet.write", nav.Path);
            Assert.Equal("\npacket keyBits='3:0'\n  read value=1\n  write value=2", decode.__repr__().Replace("\r", ""));
        }

        [Fact]
        public void QuickSearch_MapsAFieldIntoTheRootAndMasksIt()
        {
            IStateVertex top = Vertex(64, "top");
            IStateVertex block = Vertex(32, "block");
            IStateVertex reg = Vertex(16, "reg");
            // Offsets add up along the chain, 4 + 8 + 32, placing field's four bits at 47:44 of
            // top.
            F.AddChild(reg, Vertex(4, "field"), "field", 4);
            F.AddChild(block, reg, "reg", 8);
            F.AddChild(top, block, "block", 32);
            IStateNav nav = F.CreateNavAtFirstInstances(top);
            nav.MoveToNode("block.reg.field");

            IndexList indices = QuickSearchBuilder.BuildIndexList(nav);
            Assert.Equal("47:44", indices.ToString());
            // The 64-bit mask has ones only at bits 47:44, hex digit 11 counting from the right.
            Assert.Equal("0x0000F00000000000", QuickSearchBuilder.CreateMask(indices, 64).ToHex());
        }

        [Fact]
        public void NavContext_AddsRemovesAndClearsNavKeys()
        {
            Key a = new Key(), b = new Key(), c = new Key();
            NavContext context = new NavContext("ctx");
            // Removing a key that was never added returns false.
            Assert.False(context.RemoveNavKey(a));
            context.AddNavKey(a);
            context.AddNavKeys(new[] { b, c });
            Assert.True(context.ContainsNavKey(c));
            Assert.True(context.RemoveNavKey(b));
            Assert.False(context.ContainsNavKey(b));
            // ClearNavKeys removes every key.
            context.ClearNavKeys();
            Assert.False(context.ContainsNavKey(a));
        }
    }
}
