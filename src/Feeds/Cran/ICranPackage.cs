/*
 * Presents CRAN package metadata through the standard canonical metadata view: display properties
 * and blocks are empty, and dependency groups are rebuilt on each read from the Depends, Imports
 * and Suggests entries of Data. Each entry's comma-separated list becomes Dependency items that
 * split a package name from an optional parenthesized version constraint.
 */
using System.Text.RegularExpressions;

namespace Privobex.AlreFen.Feeds.Cran
{
    /// <summary>
    /// Represents a CRAN package.
    /// </summary>
    public partial interface ICranPackage : IStandardCanonicalPackageMetadata
    {
        /// <summary>
        /// Path to the package file.
        /// </summary>
        string Path { get; }
        /// <summary>
        /// The file extension of the package.
        /// </summary>
        string Extension { get; }
        /// <summary>
        /// Package metadata.
        /// </summary>
        Dictionary<string, string> Data { get; }

        IReadOnlyList<TitledItem<FormattedText>> IStandardCanonicalPackageMetadata.DisplayProperties => [];
        IReadOnlyList<TitledItem<FormattedText>> IStandardCanonicalPackageMetadata.DisplayBlocks => [];
        IReadOnlyCollection<BrowsablePackageDependencyGroup> IStandardCanonicalPackageMetadata.DependencyGroups
        {
            get
            {
                BrowsablePackageDependencyGroup fromProperty(string property)
                {
                    // A missing property yields an empty group; splitting drops empty pieces and
                    // trims spaces, so "a, b (>= 1.0)," gives two items, "a" and "b (>= 1.0)".
                    return new BrowsablePackageDependencyGroup(property, (this.Data.GetValueOrDefault(property) ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(v => new Dependency(v)));
                }

                return
                [
                    fromProperty("Depends"),
                    fromProperty("Imports"),
                    fromProperty("Suggests")
                ];
            }
        }

        private sealed partial class Dependency : BrowsablePackageDependency
        {
            public Dependency(string value)
            {
                // Group 1 takes the text before the first space or parenthesis and group 2 takes
                // the text inside the parentheses, so "b (>= 1.0)" gives name "b" and version ">=
                // 1.0".
                var match = DependencyRegex().Match(value);
                if (match.Success)
                {
                    this.DisplayName = match.Groups[1].Value;
                    this.DisplayVersion = match.Groups[2].Value ?? string.Empty;
                }
                else
                {
                    // Text the pattern rejects, such as a name followed by other words, is shown
                    // whole as the name with no version.
                    this.DisplayName = value;
                    this.DisplayVersion = string.Empty;
                }
            }

            public override string DisplayName { get; }
            public override string DisplayVersion { get; }

            [GeneratedRegex(@"^(?<1>[^\(\s]+)\s*(\((?<2>[^\)]+)\))?$", RegexOptions.ExplicitCapture | RegexOptions.Compiled)]
            private static partial Regex DependencyRegex();
        }
    }
}
