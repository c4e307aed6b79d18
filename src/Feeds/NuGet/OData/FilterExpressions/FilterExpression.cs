/*
 * Abstract node of a parsed filter tree: it reports its result type for a context type, converts
 * to a LINQ expression, and lists the properties it requires (none by default).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Privobex.AlreFen.Feeds.NuGet.OData.FilterExpressions
{
    internal abstract class FilterExpression
    {
        public abstract Type GetResultType(Type contextType);
        public abstract Expression ConvertToExpression(Expression context, bool legacyVersioning);
        public virtual IEnumerable<string> GetRequiredProperties() => Enumerable.Empty<string>();
    }
}
