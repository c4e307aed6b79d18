/*
 * Parses an OData filter string into a tree of FilterExpression nodes. Token.Tokenize splits the
 * text into literals, parentheses, commas and words. Parse queues those tokens, and
 * BuildExpression runs them through an operand stack and an operator stack, reducing operators by
 * precedence. A word followed by "(" goes to ParseMethod, which splits the call's arguments at
 * top-level commas and builds each argument by a recursive call to BuildExpression. Binary
 * operators and methods become nested types of BinaryFilterExpression and MethodFilterExpression,
 * matched by case-insensitive name and created by reflection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Privobex.AlreFen.Feeds.NuGet.V2.OData.FilterExpressions
{
    internal sealed class ExpressionBuilder
    {
        /// <summary>
        /// The set is case-sensitive, so only these lower-case words count as operators and "EQ" is
        /// read as a property name. When an operator is reduced, membership here decides that it
        /// takes two operands; anything else popped is treated as unary.
        /// </summary>
        private static readonly HashSet<string> BinaryOperators = new HashSet<string>
        {
            "eq",
            "ne",
            "gt",
            "ge",
            "lt",
            "le",
            "and",
            "or",
            "add",
            "sub",
            "mul",
            "div",
            "mod"
        };

        /// <summary>
        /// Converts a filter text into a filter expression tree.
        /// .NET-supported types are boolean, int, long, decimal, string and DateTime.
        /// </summary>
        /// <param name="filter">String representing the filter expression.</param>
        /// <returns>Filter expression.</returns>
        public static FilterExpression Parse(string filter)
        {            
            // Filter should follow infix notation
            // Convert to postfix notation using shunting-yard algorithm
            // http://en.wikipedia.org/wiki/Shunting-yard_algorithm
            return BuildExpression(new Queue<Token>(Token.Tokenize(filter)));
        }

        /// <summary>
        /// Dequeues every token in the queue, which ParseMethod relies on. It throws
        /// InvalidOperationException unless exactly one operand is left at the end; for example, "a
        /// b" leaves two.
        /// </summary>
        private static FilterExpression BuildExpression(Queue<Token> tokens)
        {
            var expr = new Stack<FilterExpression>();
            var opr = new Stack<string>();
            // The right operand is popped first because the stack is last-in, first-out: for "a
            // sub b", b becomes right and a becomes left.
            Action evaluateTop = () =>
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
                    // If there is no matching "(", the operator stack runs empty and Peek throws
                    // InvalidOperationException.
                    while (opr.Peek() != "(")
                        evaluateTop();
                    // pop "("
                    opr.Pop();
                }
                else if (token.Value == "(")
                {
                    opr.Push(token.Value);
                }
                else if (BinaryOperators.Contains(token.Value) || token.Value == "not")
                {
                    // Because of ">=", equal precedence is evaluated first, so "a sub b sub c"
                    // groups as "(a sub b) sub c". Here a larger number binds tighter, so "not"
                    // (10) groups before comparisons (7).
                    while (opr.Count > 0 && opr.Peek() != "(" && GetPrecedence(opr.Peek()) >= GetPrecedence(token.Value))
                        evaluateTop();
                    // For "a eq 1 and b eq 2", the arrival of "and" (6) reduces the "eq" (7) on
                    // top first, so the result is and(eq(a,1), eq(b,2)).
                    opr.Push(token.Value);
                }
                else
                {
                    // ParseMethod consumes everything through the call's matching ")", so the main
                    // loop resumes after the call.
                    if (tokens.Count > 0 && tokens.Peek().Value == "(")
                        expr.Push(ParseMethod(token.Value, tokens));
                    else
                        expr.Push(new PropertyFilterExpression(token.Value));
                }
            }
            // The remaining operators are reduced from the top down, so the loosest binding
            // operator is applied last.
            while (opr.Count > 0)
                evaluateTop();
            if (expr.Count != 1)
                throw new InvalidOperationException();
            return expr.Pop();
        }

        private static FilterExpression CreateUnaryOperatorExpression(string op, FilterExpression operand)
        {
            if (op == "not")
                return new UnaryFilterExpression.Not(operand);
            throw new ArgumentException("Unknown unary operator.");
        }

        private static FilterExpression CreateBinaryOperatorExpression(string op, FilterExpression left, FilterExpression right)
        {
            // Activator.CreateInstance chooses the constructor of the matched type that accepts
            // the two operands.
            var opExprType = typeof(BinaryFilterExpression).GetNestedTypes()
                .Where(t => t.Name.Equals(op, StringComparison.OrdinalIgnoreCase))
                .FirstOrDefault();
            if (opExprType == null)
                throw new ArgumentException("Unknown binary operator.");
            return (FilterExpression)Activator.CreateInstance(opExprType, left, right);
        }

        private static FilterExpression ParseMethod(string methodName, Queue<Token> tokens)
        {
            // Pop "("
            tokens.Dequeue();
            
            var args = new List<FilterExpression>();
            var nested = new Queue<Token>();
            var token = tokens.Dequeue();
            // Depth counts open parentheses, and only a "," or ")" at depth 1 belongs to this
            // call. For substringof('a', tolower(Id)), the comma splits off 'a', "tolower(" raises
            // depth to 2, the first ")" lowers it back to 1, and the last ")" ends the call with
            // two arguments.
            var depth = 1;
            while (true)
            {
                if (token.Value == "(")
                {
                    ++depth;
                    nested.Enqueue(token);
                }
                else if (depth == 1 && token.Value == ",")
                {
                    args.Add(BuildExpression(nested));
                    nested.Clear();
                }
                else if (depth == 1 && token.Value == ")")
                {
                    // An empty argument list, as in "f()", gives BuildExpression no operand, so it
                    // throws.
                    args.Add(BuildExpression(nested));
                    break;
                }
                else if (token.Value == ")")
                {
                    --depth;
                    nested.Enqueue(token);
                }
                else
                    nested.Enqueue(token);
                // If the text ends before the matching ")", Dequeue on the empty queue throws
                // InvalidOperationException.
                token = tokens.Dequeue();
            }

            var methodExprType = typeof(MethodFilterExpression).GetNestedTypes()
                .Where(t => t.Name.Equals(methodName, StringComparison.OrdinalIgnoreCase))
                .FirstOrDefault();
            if (methodExprType == null)
                throw new ArgumentException("Unknown method.");
            // The whole argument list is passed to the constructor as a single argument.
            return (FilterExpression)Activator.CreateInstance(methodExprType, args);
        }

        private static FilterExpression ParseLiteral(string value)
        {
            // Only the outer quotes are removed from the token text.
            if (value.StartsWith("'"))
                return new LiteralFilterExpression<string>(value.Substring(1, value.Length - 2));
            if (value.StartsWith("datetime'", StringComparison.OrdinalIgnoreCase))
            {
                // The text between "datetime'" and the closing quote is parsed, and any offset it
                // carries is converted to UTC.
                return new LiteralFilterExpression<DateTime>(
                    DateTimeOffset.Parse(value.Substring("datetime'".Length, value.Length - "datetime'".Length - 1)).UtcDateTime
                );
            }
            if (string.Equals(value, "null", StringComparison.OrdinalIgnoreCase))
                return new NullFilterExpression();

            // "3000000000" exceeds int.MaxValue (2147483647), so it becomes a long. "1.5" fails
            // both integer parses and becomes a decimal.
            if (int.TryParse(value, out int intNumber))
                return new LiteralFilterExpression<int>(intNumber);
            if (long.TryParse(value, out long longNumber))
                return new LiteralFilterExpression<long>(longNumber);

#pragma warning disable BCL0009 // Avoid using inexact floats
            if (decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal number))
                return new LiteralFilterExpression<decimal>(number);

            // bool.TryParse ignores case, so a "TRUE" matched by BooleanRegex is accepted.
            if (bool.TryParse(value, out bool boolean))
                return new LiteralFilterExpression<bool>(boolean);
#pragma warning restore BCL0009 // Avoid using inexact floats

            // Text that fits none of these forms becomes a null operand on the stack.
            return null;
        }

        /// <summary>
        /// A larger number binds tighter. "(" never reaches this method because the caller stops at
        /// it. Any other unknown word throws ArgumentException.
        /// </summary>
        private static int GetPrecedence(string op)
        {
            // http://www.odata.org/developers/protocols/json-format#PrecedenceRules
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
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// The private constructor means instances come only from Tokenize.
        /// </summary>
        private sealed class Token
        {
            /// <summary>
            /// Matches digits with an optional fraction, such as "42", "3.5" or ".5". There is no
            /// sign, so "-1" matches no pattern and Tokenize throws InvalidDataException.
            /// </summary>
            private static readonly Regex NumericRegex = new Regex("^\\d*\\.?\\d+", RegexOptions.Compiled);
            /// <summary>
            /// A doubled '' inside the quotes is kept as part of the same string.
            /// </summary>
            private static readonly Regex StringRegex = new Regex("^(?i:datetime)?'(''|[^'])*'", RegexOptions.Compiled);
            /// <summary>
            /// The trailing \b keeps "trueValue" from splitting into the boolean "true" and the
            /// word "Value".
            /// </summary>
            private static readonly Regex BooleanRegex = new Regex("^(true|false)\\b", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
            private static readonly Regex SymbolRegex = new Regex("^\\w+\\b", RegexOptions.Compiled);

            private Token()
            {
            }

            public string Value { get; private set; }
            public bool IsLiteral { get; private set; }

            /// <summary>
            /// The results are produced lazily, but Parse copies them into a Queue. The whole text
            /// is therefore tokenized, and any error is thrown, before building starts. Whitespace
            /// between tokens is trimmed.
            /// </summary>
            public static IEnumerable<Token> Tokenize(string expression)
            {
                var remaining = expression.Trim();
                while (remaining != "")
                {
                    var match = NumericRegex.Match(remaining);
                    if (!match.Success)
                        match = StringRegex.Match(remaining);
                    if (!match.Success)
                        match = BooleanRegex.Match(remaining);
                    // first pass is for known-valid literals, second pass to handle inputs like `(a)`
                    if (match.Success)
                    {
                        var value = match.Value;

                        remaining = remaining.Substring(value.Length).Trim();
                        yield return new Token { IsLiteral = true, Value = value };
                    }
                    else if (remaining.IndexOfAny(new[] { '(', ')', ',' }) == 0)
                    {
                        // Parentheses and commas are always single-character tokens.
                        var value = remaining[0].ToString();
 
                        remaining = remaining.Substring(1).Trim();
                        yield return new Token { Value = value };
                    }
                    else
                    {
                        // Operator words, method names and property names all arrive here. Words
                        // are tried only after the literal patterns, so "true" stays a boolean.
                        match = SymbolRegex.Match(remaining);
                        if (match.Success)
                        {
                            var value = match.Value;

                            remaining = remaining.Substring(value.Length).Trim();
                            // 'null' literals are represented as strings because of the precedence ('null' could be treated as a property name, like 'false')
                            yield return new Token { Value = value, IsLiteral = value.Equals("null", StringComparison.OrdinalIgnoreCase) };
                        }
                        else
                            throw new System.IO.InvalidDataException("Could not parse " + remaining);
                    }
                }
            }

            public override string ToString()
            {
                return Value;
            }
        }
    }
}
