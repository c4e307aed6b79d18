using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using Privobex.AlreFen.Licenses;
using Privobex.Web;

namespace Privobex.AlreFen.Feeds.Debian2;

/// <summary>
/// Interface for Debian packages.
/// </summary>
public partial interface IDebian2Package : IStandardCanonicalPackageMetadata
{
    /// <summary>
    /// Gets the package homepage.
    /// </summary>
    string? Homepage => TryGetProperty("Homepage", out string? value) ? value : null;

    /// <summary>
    /// Gets the Debian component.
    /// </summary>
    string Component { get; }
    /// <summary>
    /// Gets the Debian architecture identifier.
    /// </summary>
    string Architecture { get; }
    /// <summary>
    /// Gets the Debian distribution identifier.
    /// </summary>
    string Distro { get; }

    /// <summary>
    /// Gets a property from the package's control header.
    /// </summary>
    /// <param name="name">The property name.</param>
    /// <param name="value">The property value, if found.</param>
    /// <returns>True if the property was found; otherwise false.</returns>
    bool TryGetProperty(string name, [MaybeNullWhen(false)] out string value);

    /// <summary>
    /// All dependencies go into one group built from the "Depends" header only.
    /// </summary>
    IReadOnlyCollection<BrowsablePackageDependencyGroup> IStandardCanonicalPackageMetadata.DependencyGroups => [new BrowsablePackageDependencyGroup("Dependencies", GetDependencies())];

    /// <summary>
    /// Example: distro "stable", component "main", name "curl", version "8.0-1", architecture
    /// "amd64" gives "stable/main/curl_8.0-1_amd64.deb".
    /// </summary>
    string IStandardCanonicalPackageMetadata.FileName => $"{Distro}/{Component}/{Name}_{Version}_{Architecture}.deb";
    string IStandardCanonicalPackageMetadata.DownloadUrl => Debian2Feed.GetRelativeDownloadUrl(Distro, Component, Architecture, Name, Version.OriginalString);
    IReadOnlyList<TitledItem<FormattedText>> IStandardCanonicalPackageMetadata.DisplayProperties => [];
    IReadOnlyList<TitledItem<FormattedText>> IStandardCanonicalPackageMetadata.DisplayBlocks => [];
    PackageLicenseDeclaration IStandardCanonicalPackageMetadata.LicenseDeclaration => new PackageLicenseDeclaration.None();

    /// <summary>
    /// Gets the package summary.
    /// </summary>
    /// <param name="header">The package's control header.</param>
    /// <returns>Summary of the package content.</returns>
    public static string? GetSummary(Dictionary<string, string> header)
    {
        if (!header.TryGetValue("Description", out var description))
            return null;

        // The first line of a Debian description is the synopsis; if there is no newline the whole
        // value is the summary, and a leading newline means there is no synopsis.
        var j = description.IndexOf('\n');
        return j switch
        {
            -1 => description,
            0 => null,
            _ => description.AsSpan(0, j).Trim().ToString(),
        };
    }
    /// <summary>
    /// Gets the description stored in the control header as formatted text.
    /// </summary>
    /// <param name="header">The package's control header.</param>
    /// <returns>Description from the header's <c>Description</c> property.</returns>
    public static FormattedText? GetDescription(Dictionary<string, string> header)
    {
        if (header.TryGetValue("Description", out var description))
        {
            // Everything after the first newline is the extended description; a single-line
            // description yields null here.
            var j = description.IndexOf('\n');
            if (j >= 0)
                return new FormattedText(description.AsSpan(j + 1).Trim().ToString(), TextFormat.Text);
        }

        return null;
    }

    /// <summary>
    /// Matches a name optionally followed by a parenthesised constraint, e.g. "libc6 (&gt;= 2.34)"
    /// gives "libc6" and "&gt;= 2.34". Alternatives with "|" contain spaces and no parentheses
    /// after the name, so they fail and are skipped.
    /// </summary>
    [GeneratedRegex(@"^(?<1>[^\s(]+)\s*(\((?<2>[^)]+)\))?$", RegexOptions.ExplicitCapture)]
    private static partial Regex DependencyRegex();

    /// <summary>
    /// Casting to the base interface routes the call to its own implementation rather than to the
    /// string overload declared here.
    /// </summary>
    bool IStandardCanonicalPackageMetadata.TryGetProperty(string name, out object? value) { bool found = this.TryGetProperty(name, out string? s); value = s; return found; }

    private IEnumerable<BrowsablePackageDependency> GetDependencies()
    {
        if (TryGetProperty("Depends", out var dependsLine))
        {
            // Empty entries are dropped, so a trailing comma or doubled comma adds no dependency.
            var packageSpecs = dependsLine.Split([','], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

            foreach (var packageSpec in packageSpecs)
            {
                var match = DependencyRegex().Match(packageSpec);
                if (match.Success)
                    yield return new Dependency(match.Groups[1].Value, match.Groups[2].Value);
            }
        }
    }

    private sealed class Dependency : BrowsablePackageDependency
    {
        public Dependency(string name, string? version)
        {
            this.DisplayName = name;
            // An unmatched optional group gives an empty string rather than null, so unconstrained
            // dependencies show an empty version.
            this.DisplayVersion = version ?? string.Empty;
        }

        public override string DisplayName { get; }
        public override string DisplayVersion { get; }
    }
}
