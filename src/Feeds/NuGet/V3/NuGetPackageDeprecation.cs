using System.Collections.Generic;

namespace Privobex.AlreFen.Feeds.NuGet.V3
{
    /// <summary>
    /// Provides metadata about a NuGet package version deprecation.
    /// </summary>
    public sealed class NuGetPackageDeprecation(IReadOnlyList<string> reasons, string message, NuGetPackageDependencyV3 alternatePackage)
    {
        /// <summary>
        /// Gets the reasons.
        /// </summary>
        public IReadOnlyList<string> Reasons { get; } = reasons;
        /// <summary>
        /// Gets the message.
        /// </summary>
        public string Message { get; } = message;
        /// <summary>
        /// Gets the alternate package.
        /// </summary>
        public NuGetPackageDependencyV3 AlternatePackage { get; } = alternatePackage;
    }
}
