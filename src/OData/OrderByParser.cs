/*
 * Turns an OData $orderby string into a compiled LINQ-to-objects delegate that sorts a sequence,
 * and caches one delegate per expression text and element type. The two public methods look up or
 * build that delegate. GenerateOrderingDelegate splits the text on top-level commas with
 * SplitOrderBy, parses each clause with ExpressionBuilder, and chains Enumerable.OrderBy or ThenBy
 * calls into an expression tree that it then compiles. There are two caches because the same text
 * compiles to a different delegate signature when the chain starts from an already ordered
 * sequence.
 */
namespace Privobex.AlreFen.OData
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using Privobex.AlreFen.OData.FilterExpressions;

    /// <summary>
    /// Provides methods for parsing OData $orderby commands.
    /// </summary>
    internal static class OrderByParser
    {
        private static readonly SimpleCache<ExpressionKey, Delegate> cachedOrderByDelegates = new SimpleCache<ExpressionKey, Delegate>();
        private static readonly SimpleCache<ExpressionKey, Delegate> cachedThenByDelegates = new SimpleCache<ExpressionKey, Delegate>();

        /// <summary>
        /// Each lambda cast picks the Enumerable overload that takes a key selector and no
        /// comparer. Its generic definition is later closed over T and each clause's key type.
        /// </summary>
        private static readonly MethodInfo OrderByMethod = ((Func<IEnumerable<string>, Func<string, string>, IOrderedEnumerable<string>>)Enumerable.OrderBy).Method.GetGenericMethodDefinition();
        private static readonly MethodInfo ThenByMethod = ((Func<IOrderedEnumerable<string>, Func<string, string>, IOrderedEnumerable<string>>)Enumerable.ThenBy).Method.GetGenericMethodDefinition();
        private static readonly MethodInfo OrderByDescendingMethod = ((Func<IEnumerable<string>, Func<string, string>, IOrderedEnumerable<string>>)Enumerable.OrderByDescending).Method.GetGenericMethodDefinition();
        private static readonly MethodInfo ThenByDescendingMethod = ((Func<IOrderedEnumerable<string>, Func<string, string>, IOrderedEnumerable<string>>)Enumerable.ThenByDescending).Method.GetGenericMethodDefinition();

        /// <summary>
        /// \G anchors the match at the offset passed to Match, so a literal is recognized only
        /// where the scan stands. A doubled quote inside a literal counts as an escaped quote, not
        /// as its end.
        /// </summary>
        private static readonly Regex QuotedStringRegex = new Regex(@"\G'(''|[^'])*'", RegexOptions.ExplicitCapture | RegexOptions.Compiled);

        /// <summary>
        /// Applies an OData $orderby command.
        /// </summary>
        /// <typeparam name="T">The type of input and output collection elements.</typeparam>
        /// <param name="source">The input collection.</param>
        /// <param name="orderBy">The OData $orderby expression.</param>
        /// <returns>The order-by result.</returns>
        public static IEnumerable<T> ApplyODataOrderBy<T>(this IEnumerable<T> source, string orderBy)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            if (string.IsNullOrWhiteSpace(orderBy))
                return source;

            // The delegate was built for the T held in the key. It returns IOrderedEnumerable<T>,
            // and Func's covariant result lets this cast to a Func returning IEnumerable<T>
            // succeed.
            var func = (Func<IEnumerable<T>, IEnumerable<T>>)cachedOrderByDelegates.GetOrAdd(new ExpressionKey(orderBy, typeof(T)), k => GenerateOrderingDelegate<T>(k.Expression, false));
            return func(source);
        }
        /// <summary>
        /// Applies an OData $orderby command.
        /// </summary>
        /// <typeparam name="T">The type of input and output collection elements.</typeparam>
        /// <param name="source">The input collection.</param>
        /// <param name="thenBy">The OData $orderby expression.</param>
        /// <returns>The order-by result.</returns>
        public static IOrderedEnumerable<T> ThenApplyODataOrderBy<T>(this IOrderedEnumerable<T> source, string thenBy)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            if (string.IsNullOrWhiteSpace(thenBy))
                return source;

            // Here the built delegate takes an IOrderedEnumerable<T>, so even its first clause
            // extends the existing ordering with ThenBy.
            var func = (Func<IOrderedEnumerable<T>, IOrderedEnumerable<T>>)cachedThenByDelegates.GetOrAdd(new ExpressionKey(thenBy, typeof(T)), k => GenerateOrderingDelegate<T>(k.Expression, true));
            return func(source);
        }

        private static Delegate GenerateOrderingDelegate<T>(string orderBy, bool startWithThenBy)
        {
            var sourceParameter = Expression.Parameter(startWithThenBy ? typeof(IOrderedEnumerable<T>) : typeof(IEnumerable<T>));
            // In ThenBy mode the chain starts at the parameter, so every clause becomes ThenBy.
            // Otherwise null marks that the first clause still needs OrderBy.
            Expression queryExpr = startWithThenBy ? sourceParameter : null;

            foreach (var s in SplitOrderBy(orderBy))
            {
                bool descending = false;
                // A trailing "asc" or "desc" word sets the direction; the text before it is the
                // expression, which may itself contain spaces.
                var text = s;
                int lastSpace = text.LastIndexOf(' ');
                // For "Version desc", lastSpace is 7, direction is "desc" and text becomes
                // "Version". For "concat(Id, Title)", direction is "Title)", which matches neither
                // word, so the whole text is kept and sorts ascending.
                if (lastSpace > 0)
                {
                    var direction = text.Substring(lastSpace + 1);
                    descending = string.Equals(direction, "desc", StringComparison.OrdinalIgnoreCase);
                    if (descending || string.Equals(direction, "asc", StringComparison.OrdinalIgnoreCase))
                        text = text.Substring(0, lastSpace).TrimEnd();
                }

                var filter = ExpressionBuilder.Parse(text);
                var parameter = Expression.Parameter(typeof(T));
                var ordering = filter.ConvertToExpression(parameter);

                // The key type comes from the parsed expression's Type, so a clause yielding a
                // string closes the method over string.
                if (queryExpr == null)
                    queryExpr = Expression.Call(descending ? OrderByDescendingMethod.MakeGenericMethod(typeof(T), ordering.Type) : OrderByMethod.MakeGenericMethod(typeof(T), ordering.Type), sourceParameter, Expression.Lambda(ordering, parameter));
                else
                    queryExpr = Expression.Call(descending ? ThenByDescendingMethod.MakeGenericMethod(typeof(T), ordering.Type) : ThenByMethod.MakeGenericMethod(typeof(T), ordering.Type), queryExpr, Expression.Lambda(ordering, parameter));

            }

            // Nothing is checked before this line, but a non-blank orderBy always gives
            // SplitOrderBy at least one segment, so queryExpr is set here.
            return Expression.Lambda(queryExpr, sourceParameter).Compile();
        }
        private static IEnumerable<string> SplitOrderBy(string orderBy)
        {
            if (!string.IsNullOrWhiteSpace(orderBy))
            {
                orderBy = orderBy.Trim();
                int startOffset = 0;
                int nestingLevel = 0;

                // Only commas at nesting level zero split clauses. "Id, concat(A,B) desc" gives
                // "Id" and "concat(A,B) desc".
                for (int i = 0; i < orderBy.Length; i++)
                {
                    if (nestingLevel == 0 && orderBy[i] == ',')
                    {
                        yield return orderBy.Substring(startOffset, i - startOffset).Trim();
                        startOffset = i + 1;
                        continue;
                    }
                    else if (orderBy[i] == '\'')
                    {
                        var match = QuotedStringRegex.Match(orderBy, i);
                        if (!match.Success)
                        {
                            // With an unterminated quote, everything from it onward becomes one
                            // last segment and the scan stops.
                            yield return orderBy.Substring(i).Trim();
                            yield break;
                        }
                        else
                        {
                            // Jumps past the whole literal so that commas and parentheses inside
                            // it are ignored. The -1 offsets the loop's own increment.
                            i += match.Length - 1;
                        }
                    }
                    else if (orderBy[i] == '(')
                    {
                        nestingLevel++;
                    }
                    else if (orderBy[i] == ')')
                    {
                        nestingLevel--;
                    }
                }

                // The text after the last top-level comma is the final clause. It is empty if the
                // string ends with a comma.
                yield return orderBy.Substring(startOffset, orderBy.Length - startOffset).Trim();
            }
        }

        /// <summary>
        /// Cache key pairing the $orderby text with the element type. Equality compares both, but
        /// the hash uses only the text, so the same text for different types shares a hash value
        /// while staying separate entries.
        /// </summary>
        private struct ExpressionKey : IEquatable<ExpressionKey>
        {
            public string Expression;
            public Type Type;

            public ExpressionKey(string expression, Type type)
            {
                // Mapping null to empty keeps GetHashCode from dereferencing null.
                this.Expression = expression ?? string.Empty;
                this.Type = type;
            }

            public bool Equals(ExpressionKey other) => this.Expression == other.Expression && this.Type == other.Type;
            public override bool Equals(object obj) => obj is ExpressionKey && this.Equals((ExpressionKey)obj);
            public override int GetHashCode() => this.Expression.GetHashCode();
        }
    }
}
