using System;

namespace Privobex.AlreFen.Feeds
{
    /// <summary>
    /// Identifies a package version together with its modification date and content hash.
    /// </summary>
    public interface IExtendedPackageIdentifier : Privobex.Feeds.IPackageIdentifier
    {
        /// <summary>
        /// Gets the date when the package was last modified, if known.
        /// </summary>
        DateTimeOffset? Modified { get; }

        /// <summary>
        /// Gets the hash of the package using the specified algorithm.
        /// </summary>
        /// <param name="algorithm">Hash algorithm to use.</param>
        /// <returns>The package hash.</returns>
        byte[] GetPackageHash(PackageHashAlgorithm algorithm);
    }
}
