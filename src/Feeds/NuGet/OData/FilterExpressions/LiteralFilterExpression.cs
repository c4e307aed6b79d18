/*
 * Holds one constant parsed from a filter. It converts to a typed LINQ constant, ignoring the
 * context and the flag, and prints itself back in filter syntax.
 */
using System;
using System.Linq.Expressions;

namespace Privobex.AlreFen.Feeds.NuGet.OData.FilterExpressions
{
    internal sealed class LiteralFilterExpression<TValue> : FilterExpression
    {
        public LiteralFilterExpression(TValue value)
        {
            this.Value = value;
        }

        public TValue Value { get; }

        public override Type GetResultType(Type contextType)
        {
            return typeof(TValue);
        }
        public override Expression ConvertToExpression(Expression context, bool legacyVersioning)
        {
            return Expression.Constant(this.Value, typeof(TValue));
        }
        public override string ToString()
        {
            // Embedded quotes are doubled, so O'Neil prints as 'O''Neil'; a DateTime is written
            // with its default ToString format inside datetime'...'.
            if (typeof(TValue) == typeof(string)) return string.Format("'{0}'", this.Value.ToString().Replace("'", "''"));
            else if (typeof(TValue) == typeof(DateTime)) return string.Format("datetime'{0}'", this.Value.ToString());
            return this.Value.ToString();
        }
    }
}
