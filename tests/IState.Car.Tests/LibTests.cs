/*
 * Checks the library helpers through navigators on a bound soc tree: XML export and reimport,
 * saving and loading a navigator or a container, VCD output, reading whole generations, and
 * printing differing leaves. BoundSoc binds SOC_DATA across the whole tree. At clones a navigator
 * and walks the clone down by child ids. TempFile names a fresh file, which each test that uses it
 * deletes in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Intel.DAL.Common.BinaryUtilities;
using Intel.DAL.Common.IState;
using Xunit;

namespace IState.Car.Tests
{
    /// <summary>
    /// Intel.DAL.Common.IState.Lib through the navigators: XML, save and load, VCD, ReadGen, DiffPrintLeaves.
    /// </summary>
    public class LibTests
    {
        // unit[0] = 0x12340C21 (en_a 1, en_b 2, mode 0xC, status 0x1234); unit[1] = 0xBEEF0A53 (3, 5, 0xA, 0xBEEF).
        private const string SOC_DATA = "0xBEEF0A5312340C21";

        private static IStateNav BoundSoc()
        {
            return TestTrees.Bind(TestTrees.Soc(), TestTrees.Bits(SOC_DATA));
        }

        private static IStateNav At(IStateNav nav, params string[] ids)
        {
            // Cloning leaves the caller's navigator in place, and a failed move reports the id
            // that failed.
            IStateNav moved = nav.Clone();
            foreach (string id in ids)
            {
                Assert.True(moved.MoveToChild(id), id);
            }
            return moved;
        }

        private static string TempFile()
        {
            // A new GUID in the name keeps files from separate runs apart.
            return Path.Combine(Path.GetTempPath(), "LibTests_" + Guid.NewGuid().ToString("N"));
        }

        [Fact]
        public void XmlRoundTrip_GivesTheSameXmlBack()
        {
            IStateVertex top = TestTrees.Vertex(64, "top", "kind=chip", "flag");
            IStateVertex unit = TestTrees.Vertex(32, "unit");
            // reg gets a description, an access tag and custom id 0x1234, which the XML writes as
            // 0x00001234.
            IStateVertex reg = TestTrees.F.CreateVertex(new IndexListOffsetSize(0, 16), "a register",
                new Dictionary<string, string> { { "access", "rw" } }, 0x1234, "reg");
            TestTrees.F.AddChild(reg, TestTrees.Vertex(3, "lo"), "lo", null, new IndexListStandard("15,13,6", EIndexListFactorySide.Standard), null, null);
            TestTrees.F.AddChild(unit, reg, "reg", 8);
            TestTrees.F.AddChild(top, unit, "unit", new IndexListStandard("1:0", EIndexListFactorySide.Standard), 0);
            string xml = TestTrees.F.CreateNavAtFirstInstances(top).ToXml();
            Assert.Contains("_instances='1:0'", xml);
            Assert.Contains("_map='15,13,6'", xml);
            Assert.Contains("_customid='0x00001234'", xml);
            // A tag with no value is written as a bare key.
            Assert.Contains("<_tag key='flag'/>", xml);

            // Rebuilding from the string or from a reader must reproduce exactly the same text.
            Assert.Equal(xml, TestTrees.F.CreateTreeFromXml(xml).ToXml());
            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
            {
                Assert.Equal(xml, TestTrees.F.CreateTreeFromXml(reader).ToXml());
            }
        }

        [Fact]
        public void CreateTreeFromXml_ReadsJustTheElementAtAPositionedReader()
        {
            string xml = "<trees><other/><V _name='r' _indices='7:0'><V _name='f' _indices='3:0' _map='7:4'/></V></trees>";
            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
            {
                // The reader is left on the first V, so only r and its child are read and <other/>
                // is skipped.
                Assert.True(reader.ReadToFollowing("V"));
                IStateNav tree = TestTrees.F.CreateTreeFromXml(reader);
                Assert.True(tree.MoveToChild("f"));
                Assert.Equal("r.f", tree.Path);
            }
        }

        [Fact]
        public void SavedNavigator_ReadsWhatItReadBefore()
        {
            IStateNav nav = At(BoundSoc(), "unit[1]", "ctrl");
            string file = TempFile();
            // Three round trips: a binary stream, a file whose format name is given in another
            // case on load, and the Mbr serializer.
            var roundTrips = new List<Func<IStateNav, IStateNav>>
            {
                n => { var s = new MemoryStream(); n.Save(s, "binary"); s.Position = 0; return n.Load(s, "binary"); },
                n => { n.SaveToFile(file, "binary"); return n.LoadFile(file, "BINARY"); },
                n => { var s = new MemoryStream(); n.SerializeMbr(s); s.Position = 0; return (IStateNav)n.DeserializeMbr(s); },
            };
            List<IStateNav> loaded;
            try
            {
                // The file is deleted even if a round trip throws.
                loaded = roundTrips.Select(roundTrip => roundTrip(nav)).ToList();
            }
            finally
            {
                File.Delete(file);
            }
            At(nav, "mode").Write(TestTrees.Bits("0x7")); // the loaded navigators read their own containers
            foreach (IStateNav n in loaded)
            {
                Assert.Equal("soc.unit[1].ctrl", n.Path);
                // unit[1]'s ctrl is 0x0A53, and mode stays 0xA in every copy even though the
                // original's mode is now 0x7.
                Assert.Equal("0x0A53", n.Read().ToHex());
                Assert.Equal("0xA", At(n, "mode").Read().ToHex());
            }
            // xml is not a save format.
            Assert.Throws<NotSupportedException>(() => nav.Save(new MemoryStream(), "xml"));
        }

        [Fact]
        public void SavedContainer_RootReadsWhatItReadBefore()
        {
            IStateContainer container = BoundSoc().Container;
            // binary is the only listed format; the reloaded container is a new object whose root
            // reads all 64 bits of SOC_DATA.
            Assert.Equal(new[] { "binary" }, container.GetSerializationFormats());
            var stream = new MemoryStream();
            container.SerializeContainer("binary", stream);
            stream.Position = 0;
            IStateContainer loaded = container.DeserializeContainer("binary", stream);
            Assert.NotSame(container, loaded);
            Assert.Equal(SOC_DATA, loaded.Root.Read().ToHex());
            Assert.Throws<NotSupportedException>(() => container.SerializeContainer("json", new MemoryStream()));
        }

        [Fact]
        public void ToVcd_DeclaresEachLeafWithItsWidthAndValue()
        {
            string file = TempFile();
            try
            {
                BoundSoc().ToVcd(file);
                string[] lines = File.ReadAllLines(file);
                Assert.Equal("$timescale 1ns $end", lines[0]);
                // Five scopes: soc, both units, and each unit's ctrl.
                Assert.Equal(5, lines.Count(l => l.StartsWith("$scope module ")));
                // Splitting a $var line by spaces gives $var, wire, width, identifier and name.
                string[][] vars = lines.Where(l => l.StartsWith("$var wire ")).Select(l => l.Split(' ')).ToArray();
                Assert.Equal(new[] { "en_a", "en_b", "mode", "status", "en_a", "en_b", "mode", "status" }, vars.Select(v => v[4]));
                Assert.Equal(new[] { "4", "4", "4", "16", "4", "4", "4", "16" }, vars.Select(v => v[2]));
                // Each line after #0 holds b, the bits high first, then a space and the
                // identifier; en_a = 1 is b0001, and status 0x1234 is b0001001000110100.
                string[] values = lines.SkipWhile(l => l != "#0").Skip(1).ToArray();
                Assert.Equal(new[] { "b0001", "b0010", "b1100", "b0001001000110100", "b0011", "b0101", "b1010", "b1011111011101111" },
                    values.Select(v => v.Split(' ')[0]));
                Assert.Equal(vars.Select(v => v[3]), values.Select(v => v.Split(' ')[1]));
                Assert.True(Array.IndexOf(lines, "$enddefinitions $end") < Array.IndexOf(lines, "#0"));

                TestTrees.Soc().ToVcd(file);
                // An unbound tree prints an x for each bit of its first leaf.
                Assert.Equal("bxxxx", File.ReadAllLines(file).SkipWhile(l => l != "#0").ElementAt(1).Split(' ')[0]);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ReadGen_ReadsEveryNodeThatManyGenerationsDown()
        {
            IStateNav soc = BoundSoc();
            // Generation 0 is soc itself, 1 the two units, and 2 each unit's ctrl followed by its
            // status.
            Assert.Equal(new[] { SOC_DATA }, soc.ReadGen(0).Select(d => d.ToHex()));
            Assert.Equal(new[] { "0x12340C21", "0xBEEF0A53" }, soc.ReadGen(1).Select(d => d.ToHex()));
            Assert.Equal(new[] { "0x0C21", "0x1234", "0x0A53", "0xBEEF" }, soc.ReadGen(2).Select(d => d.ToHex()));
        }

        [Fact]
        public void DiffPrintLeaves_PrintsOnlyTheFieldThatDiffers()
        {
            IStateNav a = BoundSoc(), b = BoundSoc();
            // Equal trees print nothing; a single differing leaf prints its path and both values,
            // this side's value first.
            Assert.Equal("", a.DiffPrintLeaves(b));
            At(b, "unit[1]", "ctrl", "mode").Write(TestTrees.Bits("0x7"));
            Assert.Equal("soc.unit[1].ctrl.mode: 0xA != 0x7" + Environment.NewLine, a.DiffPrintLeaves(b));
        }
    }
}
