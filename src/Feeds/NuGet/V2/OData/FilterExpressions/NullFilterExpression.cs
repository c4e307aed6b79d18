/*
 * Represents the OData null literal as an object-typed null constant, so the string functions'
 * coercion and other operands see a null reference.
 */
using System;
using System.Linq.Expressions;

namespace Privobex.AlreFen.Feeds.NuGet.V2.OData.FilterExpressions;

/// <summary>
/// Models a null literal expression.
/// </summary>
internal sealed class NullFilterExpression : FilterExpression
{
    public override Type GetResultType(Type contextType) => typeof(object);

    public override Expression ConvertToExpression(Expression context)
    {
        return Expression.Constant(null, typeof(object));
    }

    public override string ToString() => "null";
}
