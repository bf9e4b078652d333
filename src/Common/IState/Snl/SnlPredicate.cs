using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Intel.DAL.Common.BinaryUtilities;

namespace Intel.DAL.Common.IState.Snl
{
    internal enum ESnlTokenKind
    {
        Comparison,
        And,
        Or
    }

    /// <summary>
    /// One token of a predicate in postfix order: a comparison, or an && / || of the two results before it.
    /// </summary>
    public class SnlToken : ISnlToken
    {
        internal ESnlTokenKind Kind;
        internal string Left;              // _value, _name, _customid, _instance or a relative path
        internal ESnlBinaryOperator Operator;
        internal string Name;              // the right side when it is a 'quoted' name
        internal BitData Number;           // the right side when it is a number
    }

    /// <summary>
    /// Parses a predicate: comparisons `left op right` joined by && and || (&& binds tighter).
    /// </summary>
    public class SnlPredicateParser
    {
        private static readonly Regex Lexer = new Regex(@"'[^']*'|&&|\|\||[=!<>]=|[<>]|[^\s'&|=!<>]+|\S");
        private static readonly Dictionary<string, ESnlBinaryOperator> Operators = new Dictionary<string, ESnlBinaryOperator>
        {
            { "==", ESnlBinaryOperator.Equals }, { "!=", ESnlBinaryOperator.NotEquals },
            { ">", ESnlBinaryOperator.GreaterThan }, { "<", ESnlBinaryOperator.LessThan },
            { ">=", ESnlBinaryOperator.GreaterThanOrEqual }, { "<=", ESnlBinaryOperator.LessThanOrEqual }
        };

        private string source;
        private List<string> lexemes;
        private int next;
        private List<SnlToken> output;

        /// <summary>
        /// Parses the text inside double quotes into postfix tokens; throws ArgumentException when it is malformed.
        /// </summary>
        public SnlToken[] parsePredicate(string text)
        {
            source = (text ?? "").Trim();
            if (source.Length >= 2 && source[0] == '"' && source[source.Length - 1] == '"')
            {
                source = source.Substring(1, source.Length - 2);
            }
            lexemes = Lexer.Matches(source).Select(m => m.Value).ToList();
            next = 0;
            output = new List<SnlToken>();
            ParseOr();
            if (next < lexemes.Count)
            {
                throw Malformed();
            }
            return output.ToArray();
        }

        private void ParseOr()
        {
            ParseAnd();
            while (Accept("||"))
            {
                ParseAnd();
                output.Add(new SnlToken { Kind = ESnlTokenKind.Or });
            }
        }

        private void ParseAnd()
        {
            ParseComparison();
            while (Accept("&&"))
            {
                ParseComparison();
                output.Add(new SnlToken { Kind = ESnlTokenKind.And });
            }
        }

        private void ParseComparison()
        {
            string left = Take(), op = Take(), right = Take();
            ESnlBinaryOperator oper;
            if (!IsWord(left) || op == null || !Operators.TryGetValue(op, out oper) || right == null)
            {
                throw Malformed();
            }
            SnlToken token = new SnlToken { Kind = ESnlTokenKind.Comparison, Left = left, Operator = oper };
            bool quoted = right.Length >= 2 && right[0] == '\'' && right[right.Length - 1] == '\'';
            if ((left == "_name") != quoted || !(quoted || IsWord(right)))
            {
                throw Malformed();
            }
            if (quoted)
            {
                token.Name = right.Substring(1, right.Length - 2);
            }
            else
            {
                token.Number = new BitData(right); // throws ArgumentException when not a number
            }
            output.Add(token);
        }

        private bool Accept(string lexeme)
        {
            if (next < lexemes.Count && lexemes[next] == lexeme)
            {
                next++;
                return true;
            }
            return false;
        }

        private string Take()
        {
            return next < lexemes.Count ? lexemes[next++] : null;
        }

        private static bool IsWord(string lexeme)
        {
            return lexeme != null && "'&|=!<>".IndexOf(lexeme[0]) < 0;
        }

        private ArgumentException Malformed()
        {
            return new ArgumentException("Malformed predicate \"" + source + "\".");
        }
    }
}
