// Moved here from the older Feeds/NuGet/OData copy and fitted to the V2 filter: one-argument ConvertToExpression, versions as PackageVersion<NuGetVersion>.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Privobex.AlreFen.Feeds.NuGet.V2.OData.FilterExpressions
{
    /// <summary>
    /// Each operator is a nested class whose lowercased name is the operator word. Logical
    /// operators build their result through Coerce, while arithmetic ones pass both operands to the
    /// LINQ factory unchanged.
    /// </summary>
    internal abstract class BinaryFilterExpression : FilterExpression
    {
        /// <summary>
        /// Because the constructor is private, only the nested classes can derive from this base.
        /// </summary>
        private BinaryFilterExpression(FilterExpression left, FilterExpression right)
        {
            this.Left = left;
            this.Right = right;
        }

        /// <summary>
        /// Taken from the runtime type name, so a Ge node prints "(Left ge Right)"; renaming a
        /// nested class changes the printed operator.
        /// </summary>
        public string Operator => this.GetType().Name.ToLower();
        public FilterExpression Left { get; }
        public FilterExpression Right { get; }

        /// <summary>
        /// Both operands are converted against the same context, left first, and the subclass then
        /// combines them. The method is sealed, so every operator follows this order.
        /// </summary>
        public sealed override Expression ConvertToExpression(Expression context)
        {
            var left = this.Left.ConvertToExpression(context);
            var right = this.Right.ConvertToExpression(context);
            return this.ConvertToBinaryExpression(left, right);
        }
        public sealed override string ToString()
        {
            return string.Format("({0} {1} {2})", this.Left, this.Operator, this.Right);
        }

        protected abstract Expression ConvertToBinaryExpression(Expression left, Expression right);

        /// <summary>
        /// Comparison and boolean operators; the result type is bool whatever the operand types
        /// are.
        /// </summary>
        public abstract class LogicalBinaryFilterExpression : BinaryFilterExpression
        {
            protected LogicalBinaryFilterExpression(FilterExpression left, FilterExpression right)
                : base(left, right)
            {
            }

            public sealed override Type GetResultType(Type contextType)
            {
                return typeof(bool);
            }
            /// <summary>
            /// Adjusts mismatched operand types before applying the operator. The side that is not
            /// PackageVersion<NuGetVersion> is parsed with PackageVersion<NuGetVersion>.Parse. In any other mismatch, both sides
            /// are compared as strings, with null becoming "".
            /// </summary>
            protected static Expression Coerce(Func<Expression, Expression, Expression> factory, Expression left, Expression right)
            {
                Expression expr;

                // Matching types go straight to the factory, as with an int compared with an int.
                if (left.Type == right.Type)
                {
                    expr = factory(left, right);
                }
                else if (left.Type == typeof(PackageVersion<NuGetVersion>))
                {
                    // For example, with a PackageVersion<NuGetVersion> on the left and the literal
                    // "1.0.0" on the right, the string goes through ToString and Parse, so both
                    // sides are versions. A null right side becomes "" before Parse.
                    expr = factory(
                        left,
                        Expression.Call(
                            new Func<string, PackageVersion<NuGetVersion>>(PackageVersion<NuGetVersion>.Parse).Method,
                            Expression.Call(
                                Expression.Coalesce(Expression.TypeAs(right, typeof(object)), Expression.Constant(string.Empty)),
                                typeof(object).GetMethod("ToString")
                            )
                        )
                    );
                }
                else if (right.Type == typeof(PackageVersion<NuGetVersion>))
                {
                    expr = factory(
                        Expression.Call(
                            new Func<string, PackageVersion<NuGetVersion>>(PackageVersion<NuGetVersion>.Parse).Method,
                            Expression.Call(
                                Expression.Coalesce(Expression.TypeAs(left, typeof(object)), Expression.Constant(string.Empty)),
                                typeof(object).GetMethod("ToString")
                            )
                        ),
                        right
                    );
                }
                else
                {
                    // For example, an int 5 and the string "5" both become "5", so Eq matches
                    // them.
                    expr = factory(
                        Expression.Call(
                            Expression.Coalesce(Expression.TypeAs(left, typeof(object)), Expression.Constant(string.Empty)),
                            typeof(object).GetMethod("ToString")
                        ),
                        Expression.Call(
                            Expression.Coalesce(Expression.TypeAs(right, typeof(object)), Expression.Constant(string.Empty)),
                            typeof(object).GetMethod("ToString")
                        )
                    );
                }

                // Version operators can return a type other than bool. The result is
                // converted so that and/or can take it.
                if (expr.Type != typeof(bool))
                    expr = Expression.Convert(expr, typeof(bool));

                return expr;
            }
        }
        /// <summary>
        /// Arithmetic operands are not converted, so mismatched types, such as an int add a long,
        /// make the LINQ factory throw InvalidOperationException.
        /// </summary>
        public abstract class ArithmeticBinaryFilterExpression : BinaryFilterExpression
        {
            protected ArithmeticBinaryFilterExpression(FilterExpression left, FilterExpression right)
                : base(left, right)
            {
            }

            /// <summary>
            /// Reports string when either side is a string; otherwise it reports the left type, so
            /// an int add a long reports int.
            /// </summary>
            public sealed override Type GetResultType(Type contextType)
            {
                var left = this.Left.GetResultType(contextType);
                var right = this.Right.GetResultType(contextType);

                if (left == typeof(string) || right == typeof(string))
                    return typeof(string);

                return left;
            }
        }

        public class Eq : LogicalBinaryFilterExpression
        {
            public Eq(FilterExpression left, FilterExpression right) : base(left, right) { }

            protected override Expression ConvertToBinaryExpression(Expression left, Expression right)
            {
                return Coerce(Expression.Equal, left, right);
            }
        }
        /// <summary>
        /// Derives from Eq, so a type check for Eq also matches Ne; only the LINQ operator differs.
        /// </summary>
        public sealed class Ne : Eq
        {
            public Ne(FilterExpression left, FilterExpression right) : base(left, right) { }

            protected override Expression ConvertToBinaryExpression(Expression left, Expression right)
            {
                return Coerce(Expression.NotEqual, left, right);
            }
        }
        public sealed class Gt : LogicalBinaryFilterExpression
        {
            public Gt(FilterExpression left, FilterExpression right) : base(left, right) { }
            protected override Expression ConvertToBinaryExpression(Expression left, Expression right)
            {
                return Coerce(Expression.GreaterThan, left, right);
            }
        }
        public sealed class Ge : LogicalBinaryFilterExpression
        {
            public Ge(FilterExpression left, FilterExpression right) : base(left, right) { }
            protected override Expression ConvertToBinaryExpression(Expression left, Expression right)
            {
                return Coerce(Expression.GreaterThanOrEqual, left, right);
            }
        }
        public sealed class Lt : LogicalBinaryFilterExpression
        {
            public Lt(FilterExpression left, FilterExpression right) : base(left, right) { }
            protected override Expression ConvertToBinaryExpression(Expression left, Expression right)
            {
                return Coerce(Expression.LessThan, left, right);
            }
        }
        public sealed class Le : LogicalBinaryFilterExpression
        {
            public Le(FilterExpression left, FilterExpression right) : base(left, right) { }
            protected override Expression ConvertToBinaryExpression(Expression left, Expression right)
            {
                return Coerce(Expression.LessThanOrEqual, left, right);
            }
        }
        public sealed class And : LogicalBinaryFilterExpression
        {
            public And(FilterExpression left, FilterExpression right) : base(left, right) { }

            /// <summary>
            /// A property that either side requires is required by the whole conjunction: the union
            /// of both sides, with duplicates removed.
            /// </summary>
            public override IEnumerable<string> GetRequiredProperties()
            {
                return this.Left
                    .GetRequiredProperties()
                    .Concat(this.Right.GetRequiredProperties())
                    .Distinct();
            }
            protected override Expression ConvertToBinaryExpression(Expression left, Expression right)
            {
                // AndAlso short-circuits and needs both operands to be bool expressions, which
                // Coerce guarantees for comparison children.
                return Expression.AndAlso(left, right);
            }
        }
        public sealed class Or : LogicalBinaryFilterExpression
        {
            public Or(FilterExpression left, FilterExpression right) : base(left, right) { }
            /// <summary>
            /// Only properties that both branches require are kept, because a row can satisfy one
            /// branch without the other's properties. A left side needing {A, B} and a right side
            /// needing {A} give {A}.
            /// </summary>
            public override IEnumerable<string> GetRequiredProperties()
            {
                return this.Left
                    .GetRequiredProperties()
                    .Intersect(this.Right.GetRequiredProperties())
                    .Distinct();
            }
            protected override Expression ConvertToBinaryExpression(Expression left, Expression right)
            {
                // OrElse skips the right side when the left is already true.
                return Expression.OrElse(left, right);
            }
        }
        public sealed class Add : ArithmeticBinaryFilterExpression
        {
            public Add(FilterExpression left, FilterExpression right) : base(left, right) { }
            protected override Expression ConvertToBinaryExpression(Expression left, Expression right)
            {
                return Expression.Add(left, right);
            }
        }
        public sealed class Sub : ArithmeticBinaryFilterExpression
        {
            public Sub(FilterExpression left, FilterExpression right) : base(left, right) { }
            protected override Expression ConvertToBinaryExpression(Expression left, Expression right)
            {
                return Expression.Subtract(left, right);
            }
        }
        public sealed class Mul : ArithmeticBinaryFilterExpression
        {
            public Mul(FilterExpression left, FilterExpression right) : base(left, right) { }
            protected override Expression ConvertToBinaryExpression(Expression left, Expression right)
            {
                return Expression.Multiply(left, right);
            }
        }
        public sealed class Div : ArithmeticBinaryFilterExpression
        {
            public Div(FilterExpression left, FilterExpression right) : base(left, right) { }
            protected override Expression ConvertToBinaryExpression(Expression left, Expression right)
            {
                // With int operands this is integer division, so 7 div 2 gives 3.
                return Expression.Divide(left, right);
            }
        }
        public sealed class Mod : ArithmeticBinaryFilterExpression
        {
            public Mod(FilterExpression left, FilterExpression right) : base(left, right) { }
            protected override Expression ConvertToBinaryExpression(Expression left, Expression right)
            {
                // With int operands, 7 mod 2 gives 1.
                return Expression.Modulo(left, right);
            }
        }
    }
}
