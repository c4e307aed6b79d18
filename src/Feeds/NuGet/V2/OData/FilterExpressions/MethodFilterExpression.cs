/*
 * Turns OData filter function calls such as substringof or year into LINQ expression trees. Each
 * nested sealed class stands for one function and checks its argument count, while the base class
 * converts every parameter against the same context expression first and then hands the converted
 * list to that class. The function name that ToString prints is the lowercased class name. String
 * functions pass their operands through CoerceToString, so null or non-string values become
 * strings before the call, while the date functions read DateTime properties from the parameter as
 * it is.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Privobex.AlreFen.Feeds.NuGet.V2.OData.FilterExpressions;

/// <summary>
/// Parameters are copied into a read-only list when constructed, so later changes to the source
/// sequence have no effect.
/// </summary>
internal abstract class MethodFilterExpression : FilterExpression
{
    protected MethodFilterExpression(IEnumerable<FilterExpression> parameters)
    {
        this.Parameters = new List<FilterExpression>(parameters).AsReadOnly();
    }

    /// <summary>
    /// Derived from the runtime class name, so SubstringOf gives "substringof" and renaming a
    /// subclass changes the text ToString emits.
    /// </summary>
    public string MethodName => this.GetType().Name.ToLower();
    public IList<FilterExpression> Parameters { get; }

    /// <summary>
    /// Sealed so every function follows one order: all children are converted against the same
    /// context, then the subclass builds the call; a child that fails to convert throws before the
    /// argument count is ever checked.
    /// </summary>
    public sealed override Expression ConvertToExpression(Expression context)
    {
        return this.ConvertToMethodExpression(this.Parameters.Select(p => p.ConvertToExpression(context)).ToList());
    }
    protected abstract Expression ConvertToMethodExpression(IList<Expression> parameters);
    public sealed override string ToString()
    {
        // For example a ToLower over the property Id renders as "tolower(Id)", each child
        // supplying its own ToString.
        return $"{this.MethodName}({string.Join(", ", this.Parameters)})";
    }

    /// <summary>
    /// Three cases: a string is coalesced with "" so null becomes empty; a reference or Nullable
    /// type is boxed to object, coalesced with "" and then given ToString, so a null int? or the
    /// null literal also becomes ""; any other value type calls ToString directly, so an int 5
    /// becomes "5".
    /// </summary>
    protected static Expression CoerceToString(Expression expression)
    {
        return expression.Type == typeof(string)
            ? Expression.Coalesce(expression, Expression.Constant(string.Empty))
            : expression.Type.IsClass || Nullable.GetUnderlyingType(expression.Type) is not null
                ? Expression.Call(Expression.Coalesce(Expression.TypeAs(expression, typeof(object)), Expression.Constant(string.Empty)), typeof(object).GetMethod("ToString")!)
                : Expression.Call(expression, typeof(object).GetMethod("ToString")!);
    }

    public sealed class SubstringOf(IEnumerable<FilterExpression> parameters) : MethodFilterExpression(parameters)
    {
        public override Type GetResultType(Type contextType) => typeof(bool);

        /// <summary>
        /// The operands are reversed against the reading of the name: substringof(a, b) tests
        /// whether b contains a, so substringof('net', Id) builds Id.Contains("net").
        /// </summary>
        protected override Expression ConvertToMethodExpression(IList<Expression> parameters)
        {
            if (parameters.Count != 2)
            {
                throw new ArgumentException("Function 'substringof' requires two parameters.");
            }

            return Expression.Call(
                CoerceToString(parameters[1]),
                typeof(string).GetMethod("Contains", new[] { typeof(string) })!,
                CoerceToString(parameters[0])
            );
        }
    }

    public sealed class EndsWith(IEnumerable<FilterExpression> parameters) : MethodFilterExpression(parameters)
    {
        public override Type GetResultType(Type contextType) => typeof(bool);

        /// <summary>
        /// Here the first parameter is the instance: endswith(Id, 'x') builds Id.EndsWith("x"), and
        /// a null Id is treated as "", which is false for any non-empty suffix.
        /// </summary>
        protected override Expression ConvertToMethodExpression(IList<Expression> parameters)
        {
            if (parameters.Count != 2)
            {
                throw new ArgumentException("Function 'endswith' requires two parameters.");
            }

            return Expression.Call(
                CoerceToString(parameters[0]),
                typeof(string).GetMethod("EndsWith", new[] { typeof(string) })!,
                CoerceToString(parameters[1])
            );
        }
    }

    public sealed class StartsWith(IEnumerable<FilterExpression> parameters) : MethodFilterExpression(parameters)
    {
        public override Type GetResultType(Type contextType) => typeof(bool);

        /// <summary>
        /// Same shape as endswith; because both sides are coerced, startswith(Id, null) compares
        /// against "" and is true for every row.
        /// </summary>
        protected override Expression ConvertToMethodExpression(IList<Expression> parameters)
        {
            if (parameters.Count != 2)
            {
                throw new ArgumentException("Function 'startswith' requires two parameters.");
            }

            return Expression.Call(
                CoerceToString(parameters[0]),
                typeof(string).GetMethod("StartsWith", new[] { typeof(string) })!,
                CoerceToString(parameters[1])
            );
        }
    }

    public sealed class Length(IEnumerable<FilterExpression> parameters) : MethodFilterExpression(parameters)
    {
        /// <summary>
        /// The result is an int, so it can feed comparisons or the index arguments of substring.
        /// </summary>
        public override Type GetResultType(Type contextType) => typeof(int);

        /// <summary>
        /// A null string is coerced to "", so the length of a missing value is 0 rather than a null
        /// error.
        /// </summary>
        protected override Expression ConvertToMethodExpression(IList<Expression> parameters)
        {
            if (parameters.Count != 1)
            {
                throw new ArgumentException("Function 'length' requires one parameter.");
            }

            return Expression.Property(CoerceToString(parameters[0]), typeof(string).GetProperty("Length")!);
        }
    }

    public sealed class IndexOf(IEnumerable<FilterExpression> parameters) : MethodFilterExpression(parameters)
    {
        /// <summary>
        /// The declared result type is int, matching the built call, which returns the int position, with -1
        /// when not found.
        /// </summary>
        public override Type GetResultType(Type contextType) => typeof(int);

        /// <summary>
        /// The first parameter is searched and the second is sought, so indexof(Id, 'a') on "data"
        /// gives 1.
        /// </summary>
        protected override Expression ConvertToMethodExpression(IList<Expression> parameters)
        {
            if (parameters.Count != 2)
            {
                throw new ArgumentException("Function 'indexof' requires two parameters.");
            }

            return Expression.Call(
                CoerceToString(parameters[0]),
                typeof(string).GetMethod("IndexOf", new[] { typeof(string) })!,
                CoerceToString(parameters[1])
            );
        }
    }

    public sealed class Replace(IEnumerable<FilterExpression> parameters) : MethodFilterExpression(parameters)
    {
        public override Type GetResultType(Type contextType) => typeof(string);

        /// <summary>
        /// Replaces every occurrence of the second operand in the first with the third; a null
        /// replacement becomes "" and so deletes matches, while an empty search value makes
        /// string.Replace throw ArgumentException when the tree is evaluated.
        /// </summary>
        protected override Expression ConvertToMethodExpression(IList<Expression> parameters)
        {
            if (parameters.Count != 3)
            {
                throw new ArgumentException("Function 'replace' requires three parameters.");
            }

            return Expression.Call(
                CoerceToString(parameters[0]),
                typeof(string).GetMethod("Replace", new[] { typeof(string), typeof(string) })!,
                CoerceToString(parameters[1]),
                CoerceToString(parameters[2])
            );
        }
    }

    public sealed class Substring(IEnumerable<FilterExpression> parameters) : MethodFilterExpression(parameters)
    {
        public override Type GetResultType(Type contextType) => typeof(string);

        /// <summary>
        /// Only the source is coerced; start and length are passed as built, so they must already
        /// be int expressions or Expression.Call throws. On "data", substring(Id, 1) gives "ata"
        /// and substring(Id, 1, 2) gives "at".
        /// </summary>
        protected override Expression ConvertToMethodExpression(IList<Expression> parameters)
        {
            if (parameters.Count != 2 && parameters.Count != 3)
            {
                throw new ArgumentException("Function 'substring' requires two or three parameters.");
            }

            return parameters.Count == 2
                ? Expression.Call(
                        CoerceToString(parameters[0]),
                        typeof(string).GetMethod("Substring", new[] { typeof(int) })!,
                        parameters[1]
                    )
                : Expression.Call(
                        CoerceToString(parameters[0]),
                        typeof(string).GetMethod("Substring", new[] { typeof(int), typeof(int) })!,
                        parameters[1],
                        parameters[2]
                );
        }
    }

    public sealed class ToLower(IEnumerable<FilterExpression> parameters) : MethodFilterExpression(parameters)
    {
        public override Type GetResultType(Type contextType) => typeof(string);

        protected override Expression ConvertToMethodExpression(IList<Expression> parameters)
        {
            if (parameters.Count != 1)
            {
                throw new ArgumentException("Function 'tolower' requires one parameter.");
            }

            // Uses the parameterless overload, so casing follows the current culture.
            return Expression.Call(CoerceToString(parameters[0]), typeof(string).GetMethod("ToLower", Type.EmptyTypes)!);
        }
    }

    public sealed class ToUpper(IEnumerable<FilterExpression> parameters) : MethodFilterExpression(parameters)
    {
        public override Type GetResultType(Type contextType) => typeof(string);

        protected override Expression ConvertToMethodExpression(IList<Expression> parameters)
        {
            if (parameters.Count != 1)
            {
                throw new ArgumentException("Function 'toupper' requires one parameter.");
            }

            // As with tolower, the parameterless overload follows the current culture.
            return Expression.Call(CoerceToString(parameters[0]), typeof(string).GetMethod("ToUpper", Type.EmptyTypes)!);
        }
    }

    public sealed class Trim(IEnumerable<FilterExpression> parameters) : MethodFilterExpression(parameters)
    {
        public override Type GetResultType(Type contextType) => typeof(string);

        protected override Expression ConvertToMethodExpression(IList<Expression> parameters)
        {
            if (parameters.Count != 1)
            {
                throw new ArgumentException("Function 'trim' requires one parameter.");
            }

            // Strips leading and trailing white space; a null input yields "".
            return Expression.Call(CoerceToString(parameters[0]), typeof(string).GetMethod("Trim", Type.EmptyTypes)!);
        }
    }

    public sealed class Concat(IEnumerable<FilterExpression> parameters) : MethodFilterExpression(parameters)
    {
        public override Type GetResultType(Type contextType) => typeof(string);

        protected override Expression ConvertToMethodExpression(IList<Expression> parameters)
        {
            if (parameters.Count != 2)
            {
                throw new ArgumentException("Function 'concat' requires two parameters.");
            }

            // A static call, so the instance is null; both sides are coerced, so concat(Id, null)
            // yields Id's text unchanged.
            return Expression.Call(
                null,
                typeof(string).GetMethod("Concat", new[] { typeof(string), typeof(string) })!,
                CoerceToString(parameters[0]),
                CoerceToString(parameters[1])
            );
        }
    }

    public sealed class Day(IEnumerable<FilterExpression> parameters) : MethodFilterExpression(parameters)
    {
        public override Type GetResultType(Type contextType) => typeof(int);

        /// <summary>
        /// Date functions skip coercion: the parameter must be typed DateTime, since
        /// Expression.Property rejects an expression of any other type, DateTime? included, when
        /// the tree is built.
        /// </summary>
        protected override Expression ConvertToMethodExpression(IList<Expression> parameters)
        {
            if (parameters.Count != 1)
            {
                throw new ArgumentException("Function 'day' requires one parameter.");
            }

            return Expression.Property(parameters[0], typeof(DateTime).GetProperty("Day")!);
        }
    }

    public sealed class Hour(IEnumerable<FilterExpression> parameters) : MethodFilterExpression(parameters)
    {
        public override Type GetResultType(Type contextType) => typeof(int);

        protected override Expression ConvertToMethodExpression(IList<Expression> parameters)
        {
            if (parameters.Count != 1)
            {
                throw new ArgumentException("Function 'hour' requires one parameter.");
            }

            // Reads the hour, 0 to 23, of the DateTime parameter under the same rule as day.
            return Expression.Property(parameters[0], typeof(DateTime).GetProperty("Hour")!);
        }
    }

    public sealed class Minute(IEnumerable<FilterExpression> parameters) : MethodFilterExpression(parameters)
    {
        public override Type GetResultType(Type contextType) => typeof(int);

        protected override Expression ConvertToMethodExpression(IList<Expression> parameters)
        {
            if (parameters.Count != 1)
            {
                throw new ArgumentException("Function 'minute' requires one parameter.");
            }

            // Gives 0 to 59; the DateTime-only rule of day applies here too.
            return Expression.Property(parameters[0], typeof(DateTime).GetProperty("Minute")!);
        }
    }

    public sealed class Month(IEnumerable<FilterExpression> parameters) : MethodFilterExpression(parameters)
    {
        public override Type GetResultType(Type contextType) => typeof(int);

        protected override Expression ConvertToMethodExpression(IList<Expression> parameters)
        {
            if (parameters.Count != 1)
            {
                throw new ArgumentException("Function 'month' requires one parameter.");
            }

            // Gives the month as 1 to 12, again with no coercion of the parameter.
            return Expression.Property(parameters[0], typeof(DateTime).GetProperty("Month")!);
        }
    }

    public sealed class Second(IEnumerable<FilterExpression> parameters) : MethodFilterExpression(parameters)
    {
        public override Type GetResultType(Type contextType) => typeof(int);

        protected override Expression ConvertToMethodExpression(IList<Expression> parameters)
        {
            if (parameters.Count != 1)
            {
                throw new ArgumentException("Function 'second' requires one parameter.");
            }

            // Gives 0 to 59 from the DateTime parameter.
            return Expression.Property(parameters[0], typeof(DateTime).GetProperty("Second")!);
        }
    }

    public sealed class Year(IEnumerable<FilterExpression> parameters) : MethodFilterExpression(parameters)
    {
        public override Type GetResultType(Type contextType) => typeof(int);

        protected override Expression ConvertToMethodExpression(IList<Expression> parameters)
        {
            if (parameters.Count != 1)
            {
                throw new ArgumentException("Function 'year' requires one parameter.");
            }

            // Gives the full year number of the DateTime parameter.
            return Expression.Property(parameters[0], typeof(DateTime).GetProperty("Year")!);
        }
    }
}
