using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Privobex.AlreFen.Feeds.NuGet.V2.OData.FilterExpressions
{
    /// <summary>
    /// The base class for unary operators; OData filters have one, "not".
    /// </summary>
    internal abstract class UnaryFilterExpression : FilterExpression
    {
        private UnaryFilterExpression(FilterExpression operand)
        {
            this.Operand = operand ?? throw new ArgumentNullException(nameof(operand));
        }

        public FilterExpression Operand { get; }

        /// <summary>
        /// Logical negation: true where the operand is false.
        /// </summary>
        public sealed class Not : UnaryFilterExpression
        {
            public Not(FilterExpression operand) : base(operand) { }

            public override Type GetResultType(Type contextType) => typeof(bool);
            public override Expression ConvertToExpression(Expression context)
            {
                var operand = this.Operand.ConvertToExpression(context);
                if (operand.Type != typeof(bool))
                    operand = Expression.Convert(operand, typeof(bool));

                return Expression.Not(operand);
            }
            /// <summary>
            /// A property needed for the operand to be true is not needed for it to be false, so none is required.
            /// </summary>
            public override IEnumerable<string> GetRequiredProperties() => [];
            public override string ToString() => $"(not {this.Operand})";
        }
    }
}
