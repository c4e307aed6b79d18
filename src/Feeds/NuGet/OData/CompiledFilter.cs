namespace Privobex.AlreFen.Feeds.NuGet.OData
{
    using System;
    using System.Linq;
    using System.Linq.Expressions;
    using Privobex.AlreFen.Feeds.NuGet.OData.FilterExpressions;

    /// <summary>
    /// Represents a compiled filter expression that can be reused without compiling it with every search.
    /// </summary>
    internal sealed class CompiledFilter
    {
        /// <summary>
        /// A default filter that always returns <c>true</c>.
        /// </summary>
        public static readonly CompiledFilter Default = new(p => true);

        /// <summary>
        /// Used only for Default, which carries no hint.
        /// </summary>
        private CompiledFilter(Func<AlreFenFeedPackage, bool> d) => this.Delegate = d;

        /// <summary>
        /// The hint lets callers narrow candidate versions before evaluating the delegate;
        /// IsLatestVersion takes priority when both flags are referenced.
        /// </summary>
        public CompiledFilter(FilterExpression expression, Func<AlreFenFeedPackage, bool> filterDelegate)
        {
            this.Delegate = filterDelegate;

            var requiredProperties = expression.GetRequiredProperties().ToHashSet();
            if (requiredProperties.Contains(nameof(AlreFenFeedPackage.IsLatestVersion)))
            {
                // can optimize query by applying the filter to versions before any package is returned
                this.Hint = FilterHint.LatestStableVersion;
            }
            else if (requiredProperties.Contains(nameof(AlreFenFeedPackage.IsAbsoluteLatestVersion)))
            {
                this.Hint = FilterHint.LatestVersion;
            }
        }

        /// <summary>
        /// A delegate that will apply the filter.
        /// </summary>
        public Func<AlreFenFeedPackage, bool> Delegate { get; }

        /// <summary>
        /// Gets a <see cref="FilterHint"/> with a hint of what the filter is looking for.
        /// </summary>
        public FilterHint Hint { get; }
    }
}
