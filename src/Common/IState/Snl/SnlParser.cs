using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Intel.DAL.Common.BinaryUtilities;
using Intel.DAL.Common.IState.Lib;
using Intel.DAL.Common.Utils;

namespace Intel.DAL.Common.IState.Snl
{
    /// <summary>
    /// Follows paths (steps joined by '.', each `name` or `name[instance]`, relative to a navigator)
    /// and tests predicates on nodes.
    /// </summary>
    public class SnlParser
    {
        private static readonly Regex StepSyntax = new Regex(@"^([^\[\]\s]+)(?:\[(\*|0x[0-9a-fA-F]+|\d+)\])?$");

        /// <summary>
        /// Whether nav passes the predicate that parsePredicate returned.
        /// </summary>
        public static bool TestPredicate(IStateNav nav, SnlToken[] tokens)
        {
            return Test(nav, tokens);
        }

        /// <summary>
        /// The nodes that the path names and the value that the first one reads.
        /// </summary>
        public ISnlResult Evaluate(IStateNav nav, string expr)
        {
            List<IStateNav> nodes = Select(nav, expr);
            return new SnlResult(nodes, nodes.Count > 0 ? nodes[0].Read() : null);
        }

        public IStateNav SelectSingleNode(IStateNav nav, string expr)
        {
            return Select(nav, expr).FirstOrDefault();
        }

        /// <summary>
        /// Every node that the path names, each as a new navigator; empty when none.
        /// </summary>
        public List<IStateNav> Select(IStateNav nav, string expr)
        {
            List<IStateNav> current = new List<IStateNav> { nav };
            foreach (SnlNodeInfo step in ParsePath(expr))
            {
                current = current.SelectMany(n => Step(n, step)).ToList();
            }
            return current;
        }

        /// <summary>
        /// Moves nav to the first node that the path names; false (and nav stays) when there is none.
        /// </summary>
        public bool MoveToNode(IStateNav nav, string expr)
        {
            IStateNav found = SelectSingleNode(nav, expr);
            return found != null && nav.MoveToNode(found);
        }

        internal static bool Test(IStateNav nav, ISnlToken[] tokens)
        {
            Stack<bool> results = new Stack<bool>();
            foreach (SnlToken token in tokens)
            {
                if (token.Kind == ESnlTokenKind.Comparison)
                {
                    results.Push(Compare(nav, token));
                }
                else
                {
                    bool b = results.Pop(), a = results.Pop();
                    results.Push(token.Kind == ESnlTokenKind.And ? a && b : a || b);
                }
            }
            return results.Pop();
        }

        private static bool Compare(IStateNav nav, SnlToken token)
        {
            int order;
            if (token.Name != null)
            {
                order = Math.Sign(string.CompareOrdinal(nav.Name, token.Name));
            }
            else
            {
                DataStore left = token.Left switch
                {
                    "_value" => StateNav.TryRead(nav),
                    "_customid" => Number(nav.CustomId),
                    "_instance" => Number(nav.Instance),
                    _ => StateNav.TryRead(nav, token.Left)
                };
                if (left == null)
                {
                    return false; // no value: no comparison holds
                }
                order = left.Compare(0, left.BitSize, token.Number, 0, token.Number.BitSize);
            }
            return token.Operator switch
            {
                ESnlBinaryOperator.Equals => order == 0,
                ESnlBinaryOperator.NotEquals => order != 0,
                ESnlBinaryOperator.GreaterThan => order > 0,
                ESnlBinaryOperator.LessThan => order < 0,
                ESnlBinaryOperator.GreaterThanOrEqual => order >= 0,
                _ => order <= 0
            };
        }

        private static BitData Number(int value)
        {
            BitData data = new BitData(32);
            data.Initialize(0, 32, (uint)value);
            return data;
        }

        /// <summary>
        /// The steps of a path. Without brackets an exact name means instance 0 (as MoveToChild(name)),
        /// a name with '*' every instance.
        /// </summary>
        private static List<SnlNodeInfo> ParsePath(string expr)
        {
            return (expr ?? "").Split('.').Select(step =>
            {
                Match m = StepSyntax.Match(step);
                if (!m.Success)
                {
                    throw new ArgumentException("Malformed path '" + expr + "'.");
                }
                string name = m.Groups[1].Value;
                return new SnlNodeInfo(name, m.Groups[2].Success ? m.Groups[2].Value : name.Contains('*') ? "*" : "0");
            }).ToList();
        }

        /// <summary>
        /// The children of nav that a step names, each as a new navigator.
        /// </summary>
        private static IEnumerable<IStateNav> Step(IStateNav nav, SnlNodeInfo step)
        {
            if (!step.NamePattern.Contains('*') && step.InstancePattern != "*")
            {
                IStateNav child = nav.Clone();
                return child.MoveToChild(step.NamePattern, DalConvert.ToI32(step.InstancePattern)) ? new[] { child } : new IStateNav[0];
            }
            return StateSnlNav.Children(nav).Where(StateSnlNav.Matcher(step, false));
        }
    }
}
