/*
 * Turns OData orderby text such as "Id desc, Version" into a compiled delegate that sorts a
 * sequence with LINQ's OrderBy, ThenBy and their descending forms. The text is split on top-level
 * commas, and each part is parsed with ExpressionBuilder into a key selector over T. The calls are
 * chained into one expression tree, which is compiled once. Two caches, keyed by text and element
 * type, hold delegates for a fresh sort and for extending an existing ordering, because the two
 * take different parameter types.
 */
namespace Privobex.AlreFen.Feeds.NuGet.OData
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using Privobex.AlreFen.Feeds.NuGet.OData.FilterExpressions;

    /// <summary>
    /// Compiles an OData OrderBy expression into a delegate.
    /// </summary>
    internal static class OrderByParser
    {
        private static readonly SimpleCache<ExpressionKey, Delegate> cachedOrderByDelegates = new();
        private static readonly SimpleCache<ExpressionKey, Delegate> cachedThenByDelegates = new();

        private static readonly MethodInfo OrderByMethod;
        private static readonly MethodInfo ThenByMethod;
        private static readonly MethodInfo OrderByDescendingMethod;
        private static readonly MethodInfo ThenByDescendingMethod;

        /// <summary>
        /// Matches one single-quoted OData string starting exactly at the given position (\G),
        /// where '' is an escaped quote; from 'it''s' it takes all seven characters.
        /// </summary>
        private static readonly Regex QuotedStringRegex = new(@"\G'(''|[^'])*'", RegexOptions.ExplicitCapture | RegexOptions.Compiled);

        static OrderByParser()
        {
            // The delegate with string placeholders only selects the right overload.
            // GetGenericMethodDefinition strips those types so MakeGenericMethod can later apply T
            // and the key type.
            OrderByMethod = new Func<IEnumerable<string>, Func<string, string>, IOrderedEnumerable<string>>(Enumerable.OrderBy).Method.GetGenericMethodDefinition();
            ThenByMethod = new Func<IOrderedEnumerable<string>, Func<string, string>, IOrderedEnumerable<string>>(Enumerable.ThenBy).Method.GetGenericMethodDefinition();
            OrderByDescendingMethod = new Func<IEnumerable<string>, Func<string, string>, IOrderedEnumerable<string>>(Enumerable.OrderByDescending).Method.GetGenericMethodDefinition();
            ThenByDescendingMethod = new Func<IOrderedEnumerable<string>, Func<string, string>, IOrderedEnumerable<string>>(Enumerable.ThenByDescending).Method.GetGenericMethodDefinition();
        }

        /// <summary>
        /// Converts an OData OrderBy into a delegate applied to the specified source.
        /// </summary>
        public static IEnumerable<T> ApplyODataOrderBy<T>(this IEnumerable<T> source, string orderBy)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (string.IsNullOrWhiteSpace(orderBy))
                return source;

            // The compiled lambda returns IOrderedEnumerable<T>. Delegate variance lets it be cast
            // to this Func, since that result is also an IEnumerable<T>.
            var del = (Func<IEnumerable<T>, IEnumerable<T>>)cachedOrderByDelegates.GetOrAdd(
                new ExpressionKey(orderBy, typeof(T)),
                k => GenerateOrderingDelegate<T>(k.Expression, false));

            return del(source);
        }
        /// <summary>
        /// Converts an OData OrderBy into a delegate applied to the specified source.
        /// </summary>
        public static IOrderedEnumerable<T> ThenApplyODataOrderBy<T>(this IOrderedEnumerable<T> source, string thenBy)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (string.IsNullOrWhiteSpace(thenBy))
                return source;

            // ThenBy delegates take the existing ordering as their parameter, so every segment,
            // the first included, becomes a ThenBy call.
            var del = (Func<IOrderedEnumerable<T>, IOrderedEnumerable<T>>)cachedThenByDelegates.GetOrAdd(
                new ExpressionKey(thenBy, typeof(T)),
                k => GenerateOrderingDelegate<T>(k.Expression, true));

            return del(source);
        }

        private static Delegate GenerateOrderingDelegate<T>(string orderBy, bool startWithThenBy)
        {
            // parameter needs to match the sequence being sorted, whether its IEnumerable<T> or IOrderedEnumerable<T>
            var arg = Expression.Parameter(startWithThenBy ? typeof(IOrderedEnumerable<T>) : typeof(IEnumerable<T>));
            // Leaving exp null makes the first segment an OrderBy call. Seeding it with the
            // parameter makes all segments chain ThenBy onto the given ordering.
            Expression exp = startWithThenBy ? arg : null;

            foreach (string seg in SplitOrderBy(orderBy))
            {
                bool isDescending = false;
                // A trailing "asc" or "desc" word sets the direction; the text before it is the
                // expression, which may itself contain spaces.
                string exprText = seg.Trim();
                int lastSpace = exprText.LastIndexOf(' ');
                // For "Id desc", lastSpace is 2, the direction is "desc" and the expression
                // becomes "Id". For "concat(A, B)", the last word "B)" is no direction, so the
                // text is kept whole and sorted ascending.
                if (lastSpace > 0)
                {
                    string direction = exprText.Substring(lastSpace + 1);
                    isDescending = direction.Equals("desc", StringComparison.OrdinalIgnoreCase);
                    if (isDescending || direction.Equals("asc", StringComparison.OrdinalIgnoreCase))
                        exprText = exprText.Substring(0, lastSpace).TrimEnd();
                }

                var expression = ExpressionBuilder.Parse(exprText);

                var param = Expression.Parameter(typeof(T));
                Expression body = expression.ConvertToExpression(param, false);

                if (exp == null)
                {
                    // The generic arguments are the element type and the key type taken from the
                    // parsed expression, so a key of any type picks the matching instantiation.
                    exp = Expression.Call(
                        (isDescending ? OrderByDescendingMethod : OrderByMethod).MakeGenericMethod(typeof(T), body.Type),
                        arg,
                        Expression.Lambda(body, param)
                    );
                }
                else
                {
                    exp = Expression.Call(
                        (isDescending ? ThenByDescendingMethod : ThenByMethod).MakeGenericMethod(typeof(T), body.Type),
                        exp,
                        Expression.Lambda(body, param)
                    );
                }
            }

            // With startWithThenBy false the result is a Func<IEnumerable<T>,
            // IOrderedEnumerable<T>>; with true it is a Func<IOrderedEnumerable<T>,
            // IOrderedEnumerable<T>>.
            return Expression.Lambda(exp, arg).Compile();
        }

        /// <summary>
        /// Splits only on commas outside parentheses and quoted strings, so "Id, concat(A, 'x,y')
        /// desc" gives "Id" and "concat(A, 'x,y') desc".
        /// </summary>
        private static IEnumerable<string> SplitOrderBy(string orderBy)
        {
            if (string.IsNullOrWhiteSpace(orderBy))
                yield break;

            var m = orderBy.Trim();

            int start = 0;
            int nestingLevel = 0;
            for (int i = 0; i < m.Length; i++)
            {
                if (nestingLevel == 0 && m[i] == ',')
                {
                    yield return m.Substring(start, i - start).Trim();
                    start = i + 1;
                }
                else if (m[i] == '\'')
                {
                    var quotedStringMatch = QuotedStringRegex.Match(m, i);
                    if (!quotedStringMatch.Success)
                    {
                        // An unterminated quote ends the split. The text from the quote onward
                        // becomes the last part, and no trailing part is produced below.
                        yield return m.Substring(i).Trim();
                        yield break;
                    }
                    else
                    {
                        // Moves to the closing quote; the loop's increment then moves past it.
                        i += quotedStringMatch.Length - 1;
                    }
                }
                else if (m[i] == '(')
                    nestingLevel++;
                else if (m[i] == ')')
                    nestingLevel--;
            }

            // The final part has no comma after it. An orderby ending in a comma yields an empty
            // last part here.
            yield return m.Substring(start, m.Length - start).Trim();
        }

        private readonly struct ExpressionKey : IEquatable<ExpressionKey>
        {
            public readonly string Expression;
            public readonly Type Type;

            public ExpressionKey(string expression, Type type)
            {
                this.Expression = expression ?? string.Empty;
                this.Type = type;
            }

            public bool Equals(ExpressionKey other) => this.Expression == other.Expression && this.Type == other.Type;
            public override bool Equals(object obj) => obj is ExpressionKey && this.Equals((ExpressionKey)obj);
            /// <summary>
            /// Hashes only the text, so keys with the same text and different element types share a
            /// hash, and Equals separates them.
            /// </summary>
            public override int GetHashCode() => this.Expression.GetHashCode();
        }
    }
}
