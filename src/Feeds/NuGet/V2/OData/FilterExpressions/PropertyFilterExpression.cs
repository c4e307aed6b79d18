/*
 * Stands for a bare property name in a filter: it converts to a property access on the context
 * expression, takes its result type from the context type by reflection, and reports itself as the
 * one required property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Privobex.AlreFen.Feeds.NuGet.V2.OData.FilterExpressions;

/// <summary>
/// Represents a type property.
/// </summary>
internal sealed class PropertyFilterExpression(string property) : FilterExpression
{
    public string PropertyName { get; } = property;

    public override string ToString() => this.PropertyName;
    /// <summary>
    /// GetProperty is case-sensitive and returns null for an unknown name, which makes this access
    /// throw NullReferenceException.
    /// </summary>
    public override Type GetResultType(Type contextType) => contextType.GetProperty(this.PropertyName)!.PropertyType;

    public override Expression ConvertToExpression(Expression context)
    {
        return Expression.Property(context, this.PropertyName);
    }

    public override IEnumerable<string> GetRequiredProperties() => Enumerable.Repeat(this.PropertyName, 1);
}
