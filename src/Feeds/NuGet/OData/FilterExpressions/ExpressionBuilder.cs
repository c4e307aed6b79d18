/*
 * Parses an OData $filter string into a FilterExpression tree. Token.Tokenize splits the text into
 * literal, punctuation and name tokens, and Parse queues them for BuildExpression. BuildExpression
 * runs an operator-precedence loop with one stack of operands and one of operators, ranked by
 * GetPrecedence. A name followed by "(" goes to ParseMethod, which splits the arguments at
 * top-level commas and builds each one by calling BuildExpression again. Operator and method words
 * become node types by matching them, ignoring case, against the nested type names of
 * BinaryFilterExpression and MethodFilterExpression.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace Privobex.AlreFen.Feeds.NuGet.OData.FilterExpressions
{
    internal sealed class ExpressionBuilder
    {
        /// <summary>
        /// Each word here takes two operands when popped and is ranked by GetPrecedence; "not" is
        /// handled separately as the only unary operator.
        /// </summary>
        private static readonly HashSet<string> BinaryOperators = new HashSet<string>() { "eq", "ne", "gt", "ge", "lt", "le", "and", "or", "add", "sub", "mul", "div", "mod" };

        /// <summary>
        /// A token is either a literal (number, quoted string, datetime, boolean or null) or
        /// something BuildExpression sorts out later: a parenthesis, a comma, an operator, or a
        /// property or method name.
        /// </summary>
        private sealed class Token
        {
            /// <summary>
            /// The literal patterns are tried in order: numbers, then quoted strings (a
            /// datetime'...' literal included), then booleans. A symbol is tried only after the single-character punctuation.
            /// </summary>
            private static readonly Regex NumericRegex = new Regex(@"^\d*\.?\d+", RegexOptions.Compiled);
            private static readonly Regex StringRegex = new Regex(@"^(?i:datetime)?'(''|[^'])*'", RegexOptions.Compiled);
            private static readonly Regex BooleanRegex = new Regex(@"^(true|false)\b", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
            private static readonly Regex SymbolRegex = new Regex(@"^\w+\b", RegexOptions.Compiled);

            private Token() { }

            public string Value { get; private set; }
            public bool IsLiteral { get; private set; }

            public static IEnumerable<Token> Tokenize(string expression)
            {
                // Whitespace is trimmed before each match, so the anchored patterns always start
                // at the next token; an empty or blank filter yields no tokens at all.
                var remaining = expression.Trim();
                while (remaining != "")
                {
                    // For example, "Version gt '1.0' and IsLatestVersion" yields Version, gt, the
                    // literal '1.0', and, IsLatestVersion.
                    var m = NumericRegex.Match(remaining);
                    if (!m.Success)
                        m = StringRegex.Match(remaining);
                    if (!m.Success)
                        m = BooleanRegex.Match(remaining);

                    if (m.Success)
                    {
                        var val = m.Value;
                        remaining = remaining.Substring(val.Length).Trim();
                        yield return new Token() { IsLiteral = true, Value = val };
                    }
                    else if (remaining.IndexOfAny(new[] { '(', ')', ',' }) == 0)
                    {
                        var val = remaining[0].ToString();
                        remaining = remaining.Substring(1).Trim();
                        yield return new Token { Value = val };
                    }
                    else
                    {
                        m = SymbolRegex.Match(remaining);
                        if (m.Success)
                        {
                            var val = m.Value;
                            remaining = remaining.Substring(val.Length).Trim();
                            // "null" is the only name flagged as a literal, ignoring case, so
                            // ParseLiteral makes a NullFilterExpression of it rather than a
                            // property.
                            yield return new Token() { Value = val, IsLiteral = val.Equals("null", StringComparison.OrdinalIgnoreCase) };
                        }
                        else
                        {
                            throw new InvalidDataException("Could not parse " + remaining);
                        }
                    }
                }
            }

            public override string ToString()
            {
                return Value;
            }
        }

        public static FilterExpression Parse(string filter)
        {
            return BuildExpression(new Queue<Token>(Token.Tokenize(filter)));
        }

        private static FilterExpression BuildExpression(Queue<Token> tokens)
        {
            var expr = new Stack<FilterExpression>();
            var opr = new Stack<string>();

            // A binary operator takes the right operand off first because it was pushed last: for
            // "a sub b" the stack holds a then b, which gives Sub(a, b).
            Action Pop = () =>
            {
                var op = opr.Pop();
                if (BinaryOperators.Contains(op))
                {
                    var right = expr.Pop();
                    var left = expr.Pop();
                    expr.Push(CreateBinaryOperatorExpression(op, left, right));
                }
                else
                {
                    var operand = expr.Pop();
                    expr.Push(CreateUnaryOperatorExpression(op, operand));
                }
            };

            while (tokens.Count > 0)
            {
                var token = tokens.Dequeue();
                if (token.IsLiteral)
                {
                    expr.Push(ParseLiteral(token.Value));
                }
                else if (token.Value == ")")
                {
                    // Operators are applied back to the matching "(", which is then dropped. If
                    // there is no "(" left, Peek on the emptied stack throws
                    // InvalidOperationException.
                    while (opr.Peek() != "(")
                        Pop();
                    opr.Pop();
                }
                else if (token.Value == "(")
                {
                    opr.Push(token.Value);
                }
                else if (BinaryOperators.Contains(token.Value) || token.Value == "not")
                {
                    // The >= test makes equal ranks group to the left, so "a sub b sub c" becomes
                    // (a sub b) sub c. Stopping at "(" keeps an outer operator from being applied
                    // inside the parentheses. Because "not" ranks highest, "not a eq b" pops "not"
                    // when "eq" arrives and groups as (not a) eq b.
                    while (opr.Count > 0 && opr.Peek() != "(" && GetPrecedence(opr.Peek()) >= GetPrecedence(token.Value))
                        Pop();
                    opr.Push(token.Value);
                }
                else
                {
                    // A name directly followed by "(" is a method call. ParseMethod consumes the
                    // whole argument list, so this loop resumes after its closing ")".
                    if (tokens.Count > 0 && tokens.Peek().Value == "(")
                        expr.Push(ParseMethod(token.Value, tokens));
                    else
                        expr.Push(new PropertyFilterExpression(token.Value));
                }
            }

            // Leftover operators are applied here. An unclosed "(" reaches Pop and is rejected by
            // CreateUnaryOperatorExpression as unknown.
            while (opr.Count > 0)
                Pop();

            // Exactly one tree must be left. Empty input leaves none, and "a b" leaves two
            // properties with no operator between them, so both cases throw.
            if (expr.Count != 1)
                throw new InvalidOperationException();

            return expr.Pop();
        }

        private static FilterExpression CreateUnaryOperatorExpression(string op, FilterExpression operand)
        {
            if (op != "not")
                throw new ArgumentException("Unknown unary operator.");

            return new UnaryFilterExpression.Not(operand);
        }
        private static FilterExpression CreateBinaryOperatorExpression(string op, FilterExpression left, FilterExpression right)
        {
            // Matching ignores case, so "ge" finds a nested type named Ge, which needs a public
            // constructor taking (left, right).
            var type = typeof(BinaryFilterExpression).GetNestedTypes()
                .Where(t => t.Name.Equals(op, StringComparison.OrdinalIgnoreCase))
                .FirstOrDefault();
            if (type == null)
                throw new ArgumentException("Unknown binary operator.");

            return (FilterExpression)Activator.CreateInstance(type, new object[] { left, right });
        }
        private static FilterExpression ParseMethod(string methodName, Queue<Token> tokens)
        {
            // The caller has already seen that the next token is "(", so it is discarded here;
            // depth starts at 1 for it.
            tokens.Dequeue(); // left paren

            var parameters = new List<FilterExpression>();
            var parameterTokens = new Queue<Token>();

            var token = tokens.Dequeue();
            var depth = 1;
            // Trace of "substringof('x',tolower(Id))": the top-level comma ends the argument 'x'.
            // Inside tolower the "(" raises depth to 2 and the inner ")" brings it back to 1, and
            // both stay in the argument. The last ")" at depth 1 ends the argument tolower ( Id ),
            // which is built recursively.
            while (true)
            {
                if (token.Value == "(")
                {
                    depth++;
                    parameterTokens.Enqueue(token);
                }
                else if (depth == 1 && token.Value == ",")
                {
                    parameters.Add(BuildExpression(parameterTokens));
                    parameterTokens.Clear();
                }
                else if (depth == 1 && token.Value == ")")
                {
                    parameters.Add(BuildExpression(parameterTokens));
                    break;
                }
                else if (token.Value == ")")
                {
                    depth--;
                    parameterTokens.Enqueue(token);
                }
                else
                {
                    parameterTokens.Enqueue(token);
                }

                // If the tokens run out before the closing ")", Dequeue throws
                // InvalidOperationException.
                token = tokens.Dequeue();
            }

            // The node's constructor receives the whole argument list, for example two entries for
            // the substringof trace above.
            var type = typeof(MethodFilterExpression).GetNestedTypes()
                .Where(t => t.Name.Equals(methodName, StringComparison.OrdinalIgnoreCase))
                .FirstOrDefault();
            if (type == null)
                throw new ArgumentException("Unknown method.");

            return (FilterExpression)Activator.CreateInstance(type, new object[] { parameters });
        }
        private static FilterExpression ParseLiteral(string value)
        {
            // A datetime literal starts with "d", so only plain quoted strings reach the first
            // branch, which removes the surrounding quotes. The datetime text is read with
            // DateTimeOffset.Parse and stored as UTC.
            if (value.StartsWith("'"))
                return new LiteralFilterExpression<string>(value.Substring(1, value.Length - 2));
            else if (value.StartsWith("datetime'", StringComparison.OrdinalIgnoreCase))
                return new LiteralFilterExpression<DateTime>(DateTimeOffset.Parse(value.Substring("datetime'".Length, value.Length - "datetime'".Length - 1)).UtcDateTime);
            else if (string.Equals(value, "null", StringComparison.OrdinalIgnoreCase))
                return new NullFilterExpression();

            // Numbers are tried from narrowest to widest: "42" becomes an int, "3000000000" is
            // above int.MaxValue and becomes a long, and "1.5" becomes a decimal read with the
            // invariant culture.
            int i;
            if (int.TryParse(value, out i))
                return new LiteralFilterExpression<int>(i);

            long l;
            if (long.TryParse(value, out l))
                return new LiteralFilterExpression<long>(l);

            decimal dec;
            if (decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out dec))
                return new LiteralFilterExpression<decimal>(dec);

            bool b;
            // bool.TryParse ignores case, like BooleanRegex, so "TRUE" becomes true.
            if (bool.TryParse(value, out b))
                return new LiteralFilterExpression<bool>(b);

            // Text that no parser accepts, such as a digit string beyond the decimal range, yields
            // null, and that null is pushed as an operand.
            return null;
        }

        private static int GetPrecedence(string op)
        {
            // Higher numbers bind tighter. Arithmetic ranks above comparison and "and" above "or",
            // so a add 1 mul 2 eq 3 groups as (a add (1 mul 2)) eq 3.
            switch (op)
            {
                case "not":
                    return 10;
                case "eq":
                case "ne":
                case "gt":
                case "ge":
                case "lt":
                case "le":
                    return 7;
                case "and":
                    return 6;
                case "or":
                    return 5;
                case "add":
                case "sub":
                    return 8;
                case "mul":
                case "div":
                case "mod":
                    return 9;
                // BuildExpression checks for "(" before comparing ranks, so only operator words
                // ever reach this switch.
                default:
                    throw new ArgumentException();
            }
        }
    }
}
