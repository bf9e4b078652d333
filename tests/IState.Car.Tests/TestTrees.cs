using System.Collections.Generic;
using Intel.DAL.Common.BinaryUtilities;
using Intel.DAL.Common.IState;
using Intel.DAL.Common.IState.Car;

namespace IState.Car.Tests
{
    /// <summary>
    /// Builds the trees that the tests share, through Factory.CommonFactory as a user does.
    /// </summary>
    internal static class TestTrees
    {
        public static readonly Factory F = Factory.CommonFactory;

        public static IStateVertex Vertex(int bits, string name, params string[] tags)
        {
            Dictionary<string, string> tagTable = new Dictionary<string, string>();
            foreach (string tag in tags)
            {
                string[] pair = tag.Split('=');
                // A tag without '=' is stored with a null value, text after a second '=' is
                // dropped, and a repeated key keeps its last value.
                tagTable[pair[0]] = pair.Length > 1 ? pair[1] : null;
            }
            // The vertex spans bits 0 to bits-1, and its name is passed twice.
            return F.CreateVertex(new IndexListOffsetSize(0, bits), name, tagTable, 0, name);
        }

        /// <summary>
        /// soc (64 bits) holds unit[0] and unit[1] (32 bits each, at 0 and 32); a unit holds
        /// ctrl (16 bits at 0) with en_a (3:0), en_b (7:4) and mode (11:8), and status (16 bits at 16).
        /// </summary>
        public static IStateNav Soc()
        {
            IStateVertex soc = Vertex(64, "soc");
            IStateVertex unit = Vertex(32, "unit");
            IStateVertex ctrl = Vertex(16, "ctrl");
            F.AddChild(ctrl, Vertex(4, "en_a"), "en_a", 0);
            F.AddChild(ctrl, Vertex(4, "en_b"), "en_b", 4);
            // Bits 15:12 of ctrl are left without a field.
            F.AddChild(ctrl, Vertex(4, "mode"), "mode", 8);
            F.AddChild(unit, ctrl, "ctrl", 0);
            F.AddChild(unit, Vertex(16, "status"), "status", 16);
            // "1:0" makes two unit instances, 32 bits apart, so unit[1] sits at bit 32.
            F.AddChild(soc, unit, "unit", List("1:0"), 0);
            return F.CreateNavAtFirstInstances(soc);
        }

        /// <summary>
        /// reg (32 bits) holds a (3:0), b (7:4), q[0] and q[1] (4 bits each from bit 8, each holding lo 1:0
        /// and hi 3:2), s (on the scattered map 23,21,19,17) and al (a borrowed as al at 24).
        /// </summary>
        public static Navigator Reg()
        {
            IStateVertex reg = Vertex(32, "reg");
            IStateVertex a = Vertex(4, "a");
            IStateVertex q = Vertex(4, "q");
            F.AddChild(q, Vertex(2, "lo"), "lo", 0);
            F.AddChild(q, Vertex(2, "hi"), "hi", 2);
            F.AddChild(reg, a, "a", 0);
            F.AddChild(reg, Vertex(4, "b"), "b", 4);
            F.AddChild(reg, q, "q", List("1:0"), 8);
            // s takes bits 23,21,19,17 in that order; with 0x83 in bits 23:16 they read 1,0,0,1,
            // so s is 0x9.
            F.AddChild(reg, Vertex(4, "s"), "s", null, List("23,21,19,17"), null, null);
            IStateVertex al;
            // al reuses the vertex of a, so bits 27:24 of RegValue repeat a's 0x5.
            F.AddChildByBorrowing(reg, a, out al, "al", 24);
            return (Navigator)F.CreateNavAtFirstInstances(reg);
        }

        /// <summary>
        /// Reg's value: a 0x5, b 0x3, q[0] 0x5, q[1] 0xB, s 0x9, al 0x5.
        /// </summary>
        public const string RegValue = "0xC583B535";

        /// <summary>
        /// Binds the tree of root to a new container over data, and returns the root navigator.
        /// </summary>
        public static IStateNav Bind(IStateNav root, BitData data)
        {
            F.CreateContainer(root);
            F.SetDataStoreBinding(root, data, 0);
            return root;
        }

        public static BitData Bits(string value)
        {
            return new BitData(value);
        }

        public static IndexList List(string text)
        {
            return new IndexListStandard(text, EIndexListFactorySide.Standard);
        }
    }
}
