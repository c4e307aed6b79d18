/*
 * Abstract base for filter expression nodes, which report a result type for a context type and
 * build a LINQ expression from a context expression.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Privobex.AlreFen.OData.FilterExpressions
{
    internal abstract class FilterExpression
    {
        protected FilterExpression()
        {
        }

        public abstract Type GetResultType(Type contextType);

        public abstract Expression ConvertToExpression(Expression context);

        /// <summary>
        /// The default lists no required properties.
        /// </summary>
        public virtual IEnumerable<string> GetRequiredProperties()
        {
            return Enumerable.Empty<string>();
        }
    }
}
