/*
 * Base type for the nodes of a parsed filter tree. Each node reports the type it yields for a
 * context type and builds a LINQ expression from a context expression. By default, a node requires
 * no properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Privobex.AlreFen.Feeds.NuGet.V2.OData.FilterExpressions
{
    internal abstract class FilterExpression
    {
        protected FilterExpression()
        {
        }

        public abstract Type GetResultType(Type contextType);
        public abstract Expression ConvertToExpression(Expression context);

        public virtual IEnumerable<string> GetRequiredProperties()
        {
            return Enumerable.Empty<string>();
        }
    }
}
