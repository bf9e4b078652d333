/*
 * Writes a Value Change Dump of the subtree under nav to a file. CreateVcd builds two buffers, the
 * definitions and the values at time 0, and fills them by one depth-first walk over a clone of
 * nav. Each node with children opens a scope, each leaf with bits becomes a wire with its own
 * short identifier, and that wire's value line is written as the wire is declared. The buffers are
 * then joined, definitions first, and written to the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Intel.DAL.Common.BinaryUtilities;
using Intel.DAL.Common.IState.Snl;

namespace Intel.DAL.Common.IState.Lib
{
    /// <summary>
    /// Writes a Value Change Dump (IEEE 1364) of a subtree: one scope per inner node, one wire per
    /// leaf with bits, and every wire's current value at time 0.
    /// </summary>
    public class VcdBuilder
    {
        private readonly IStateNav nav;
        private readonly string fileName;

        public VcdBuilder(IStateNav nav, string fileName)
        {
            this.nav = nav;
            this.fileName = fileName;
        }

        public void CreateVcd()
        {
            StringBuilder definitions = new StringBuilder("$timescale 1ns $end\n");
            StringBuilder values = new StringBuilder("#0\n");
            int count = 0;
            // count is passed by ref through the whole recursion, so each wire gets a distinct
            // identifier in walk order.
            Dump(nav.Clone(), definitions, values, ref count);
            definitions.Append("$enddefinitions $end\n");
            // The values section comes after $enddefinitions, and any existing file is
            // overwritten.
            File.WriteAllText(fileName, definitions.Append(values).ToString());
        }

        private static void Dump(IStateNav node, StringBuilder definitions, StringBuilder values, ref int count)
        {
            // A node with children is always written as a scope, so its own bits, if any, get no
            // wire.
            List<IStateNav> children = StateSnlNav.Children(node).ToList();
            if (children.Count > 0)
            {
                definitions.Append("$scope module ").Append(node.Id).Append(" $end\n");
                foreach (IStateNav child in children)
                {
                    Dump(child, definitions, values, ref count);
                }
                definitions.Append("$upscope $end\n");
                return;
            }
            // A null BitIndices counts as width 0, and such a leaf gets no wire and uses up no
            // identifier.
            int width = node.BitIndices == null ? 0 : node.BitIndices.Count;
            if (width == 0)
            {
                return;
            }
            // Post-increment: the first wire gets Identifier(0), which is "!".
            string id = Identifier(count++);
            definitions.Append("$var wire ").Append(width).Append(' ').Append(id).Append(' ').Append(node.Id).Append(" $end\n");
            // A node that reads nothing is written as a run of x's, one per bit.
            values.Append('b').Append(Binary(StateNav.TryRead(node), width)).Append(' ').Append(id).Append('\n');
        }

        // The n-th identifier code, written in base 94 over the printable characters '!'..'~'.
        private static string Identifier(int n)
        {
            StringBuilder id = new StringBuilder();
            do
            {
                id.Append((char)('!' + n % 94));
                // The digits come out least significant first, and subtracting 1 gives every
                // length its own range. For example, 93 gives "~"; 94 gives '!', then n = 0 adds
                // another '!', giving "!!".
                n = n / 94 - 1;
            }
            while (n >= 0);
            return id.ToString();
        }

        // The value's bits, most significant first, or x's when there is no value.
        private static string Binary(DataStore value, int width)
        {
            if (value == null)
            {
                return new string('x', width);
            }
            StringBuilder bits = new StringBuilder();
            string hex = value.ToHex();
            // Starts at index 2 to skip the two-character prefix of ToHex.
            for (int i = 2; i < hex.Length; i++)
            {
                int digit = Convert.ToInt32(hex[i].ToString(), 16);
                // Each hex digit becomes exactly four bits, so the string is always a multiple of
                // four long.
                bits.Append(Convert.ToString(digit, 2).PadLeft(4, '0'));
            }
            // Keeps the last BitSize bits and drops the padding of the leading digit. For example,
            // hex "0x1A" with BitSize 5 gives "00011010" and then "11010".
            return bits.ToString(bits.Length - value.BitSize, value.BitSize);
        }
    }
}
