using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.AlreFen.Licenses;

#nullable enable

namespace Privobex.AlreFen.Feeds.RubyGems;

public interface ISlimRubyGemVersionInfo : IStandardPackageMetadata
{
    /// <summary>
    /// These redeclare the base members with gem-specific types.
    /// </summary>
    new string Name { get; }
    new RubyGemVersion Version { get; }
    string? Platform { get; }
    string? Authors { get; }
    DateTimeOffset BuiltAt { get; }
    DateTimeOffset CreatedAt { get; }
    string? PublishedBy { get; }
    string? Description { get; }
    long DownloadCount { get; }
    IReadOnlyDictionary<string, string> Metadata { get; }
    string Summary { get; }
    string RubyGemsVersion { get; }
    string RubyVersion { get; }
    bool Prerelease { get; }
    IEnumerable<string> Licenses { get; }
    string SHA { get; }
    bool IsLocal { get; }
    bool IsCached { get; }
    bool IsYanked { get; }
    int? PackageVersionId { get; }
    IEnumerable<SlimRubyGemDependency> DevelopmentDependencies { get; }
    IEnumerable<SlimRubyGemDependency> RuntimeDependencies { get; }

    /// <summary>
    /// Licenses is enumerated twice here, once to test for entries and once to copy them.
    /// </summary>
    PackageLicenseDeclaration IStandardPackageMetadata.GetLicenseDeclaration()
        => this.Licenses.Any() ? new PackageLicenseDeclaration.Spdx([.. this.Licenses]) : new PackageLicenseDeclaration.None();
    /// <summary>
    /// The platform qualifier is left empty when Platform is null, which LocalRubyGemVersionInfo
    /// allows when the qualifier has no platform.
    /// </summary>
    PackageVersionId IStandardPackageMetadata.PUrl => new(new PackageNameId("gem", this.Name), this.Version.ToString(), this.Platform is null ? string.Empty : "platform=" + Uri.EscapeDataString(this.Platform));
}
