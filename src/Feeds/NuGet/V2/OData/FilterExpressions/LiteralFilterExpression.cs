/*
 * A parsed constant of type TValue. It yields TValue, becomes a typed constant expression, and
 * prints back in filter syntax.
 */
using System;
using System.Linq.Expressions;

namespace Privobex.AlreFen.Feeds.NuGet.V2.OData.FilterExpressions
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

        public override Expression ConvertToExpression(Expression context)
        {
            return Expression.Constant(this.Value, typeof(TValue));
        }

        public override string ToString()
        {
            if (typeof(TValue) == typeof(string))
                return string.Format("'{0}'", this.Value.ToString().Replace("'", "''"));
            if (typeof(TValue) == typeof(DateTime))
                return string.Format("datetime'{0}'", this.Value.ToString());
            return this.Value.ToString();
        }
    }
}
