using System.Buffers.Text;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using Privobex.AlreFen.Licenses;

namespace Privobex.AlreFen.Feeds.Npm;

public partial interface INpmPackage : IStandardCanonicalPackageMetadata
{
    /// <summary>
    /// Every display and dependency member reads from this element, so it must be a JSON object;
    /// JsonElement.TryGetProperty throws InvalidOperationException on any other kind.
    /// </summary>
    JsonElement RawJson { get; }

    string IStandardCanonicalPackageMetadata.DownloadUrl
    {
        get
        {
            // Builds a relative path rather than an absolute URL, escaping each part on its own:
            // group "myscope", name "lib" and version "2.1.0" give "myscope/lib/-/lib-2.1.0.tgz".
            var packageVersion = this.PUrl;
            var name = Uri.EscapeDataString(packageVersion.Name.Name);
            var version = Uri.EscapeDataString(packageVersion.Version);

            var fileName = $"{name}/-/{name}-{version}.tgz";
            // The group is prepended after the name part is built, so it becomes the first path
            // segment; a null group leaves "lib/-/lib-2.1.0.tgz".
            if (packageVersion.Name.Group is not null)
                fileName = Uri.EscapeDataString(packageVersion.Name.Group) + "/" + fileName;

            return fileName;
        }
    }
    /// <summary>
    /// Uses the unescaped name and version and drops the group, giving "lib-2.1.0.tgz" for the
    /// example above.
    /// </summary>
    string IStandardCanonicalPackageMetadata.FileName => this.PUrl.Name.Name + "-" + this.PUrl.Version + ".tgz";

    IReadOnlyList<TitledItem<FormattedText>> IStandardCanonicalPackageMetadata.DisplayProperties
    {
        get
        {
            // The lazily yielded items are materialized here, so each read walks RawJson again and
            // returns a new list.
            var properties = new List<TitledItem<FormattedText>>();
            properties.AddRange(AddDisplayProperties());
            return properties;
        }
    }

    IReadOnlyList<TitledItem<FormattedText>> IStandardCanonicalPackageMetadata.DisplayBlocks
    {
        get
        {
            var blocks = new List<TitledItem<FormattedText>>();
            blocks.AddRange(AddDisplayBlocks());
            return blocks;
        }
    }
    IReadOnlyCollection<BrowsablePackageDependencyGroup> IStandardCanonicalPackageMetadata.DependencyGroups
    {
        get
        {
            var groups = new List<BrowsablePackageDependencyGroup>();
            // Each pair maps a JSON property to its group title, and this order fixes the order of
            // the groups.
            groups.AddRange(ExtractDependencies([
                ("dependencies", "Dependencies"),
                ("devDependencies", "Development Dependencies"),
                ("optionalDependencies", "Optional Dependencies"),
                ("bundleDependencies", "Bundled Dependencies"),
                ("peerDependencies", "Peer Dependencies")
            ]));
            return groups;
        }
    }

    /// <summary>
    /// A present "license" property always wins: "licenses" is read only when "license" is missing,
    /// even if "license" yields None.
    /// </summary>
    internal static PackageLicenseDeclaration GetLicenseDeclaration(JsonElement rawJson)
    {
        // Accepts a string or an object carrying "type"; any other kind, or blank text, yields
        // None.
        static PackageLicenseDeclaration extractLicense(JsonElement element)
        {
            string? data = null;
            if (element.ValueKind == JsonValueKind.String)
            {
                data = element.GetString();
            }
            else if (element.ValueKind == JsonValueKind.Object && element.TryGetProperty("type", out var attributeValue))
            {
                data = attributeValue.ToString();
            }

            if (!string.IsNullOrWhiteSpace(data))
            {
                if (data.StartsWith("SEE LICENSE IN ", StringComparison.OrdinalIgnoreCase))
                {
                    // The prefix "SEE LICENSE IN " is 15 characters, so the span keeps just the
                    // file name; the check ignores case, so "see license in LICENSE.md" becomes
                    // File("package/LICENSE.md").
                    var fileInPackage = data.AsSpan(15);
                    return new PackageLicenseDeclaration.File($"package/{fileInPackage}");
                }
                else
                {
                    return new PackageLicenseDeclaration.Spdx(data);
                }
            }

            return new PackageLicenseDeclaration.None();
        }

        if (rawJson.TryGetProperty("license", out var licenseElement))
        {
            return extractLicense(licenseElement);
        }
        else
        if (rawJson.TryGetProperty("licenses", out var licensesArray) && licensesArray.ValueKind == JsonValueKind.Array)
        {
            List<string> spdx = [];

            foreach (var child in licensesArray.EnumerateArray())
            {
                // The first entry naming a file ends the scan and is returned alone, discarding
                // codes gathered so far; None entries add nothing.
                switch (extractLicense(child))
                {
                    case PackageLicenseDeclaration.File file:
                        return file;

                    case PackageLicenseDeclaration.Spdx s:
                        spdx.AddRange(s.SpdxCodes);
                        break;
                };
            }

            // An empty array, or one with no usable entries, falls through to None.
            if (spdx.Count > 0)
                return new PackageLicenseDeclaration.Spdx(spdx.ToArray());
        }

        return new PackageLicenseDeclaration.None();
    }
    /// <summary>
    /// Gives the property's text as an object: a JSON string yields its value, any other kind its
    /// raw JSON text.
    /// </summary>
    internal static bool TryGetProperty(JsonElement rawJson, string name, [MaybeNullWhen(false)] out object value)
    {
        if (rawJson.TryGetProperty(name, out var element))
        {
            value = element.ToString();
            return true;
        }
        else
        {
            value = null;
            return false;
        }
    }

    /// <summary>
    /// Yields at most one item each for Homepage, Bugs, Repository and Author, in that order,
    /// skipping absent fields and unused shapes.
    /// </summary>
    private IEnumerable<TitledItem<FormattedText>> AddDisplayProperties()
    {
        if (RawJson.TryGetProperty("homepage", out var homepage))
        {
            yield return new TitledItem<FormattedText>("Homepage", ConvertToHtmlLink(homepage.ToString()));
        }

        // Only the object form with a "url" member is shown; a plain string for bugs produces
        // nothing.
        if (RawJson.TryGetProperty("bugs", out var bugs) && bugs.ValueKind == JsonValueKind.Object)
        {
            if (bugs.TryGetProperty("url", out var bugsUrl))
            {
                yield return new TitledItem<FormattedText>("Bugs", ConvertToHtmlLink(bugsUrl.ToString()));
            }
        }

        if (RawJson.TryGetProperty("repository", out var repository))
        {
            string? repoUrl = null;
            if (repository.ValueKind == JsonValueKind.Object && repository.TryGetProperty("url", out var urlValue))
            {
                repoUrl = urlValue.ToString();
            }
            else if (repository.ValueKind == JsonValueKind.String)
            {
                var match = AbbreviatedRepoRegex().Match(repository.ToString());
                if (match.Success)
                {
                    var span = match.Groups[1].ValueSpan;

                    repoUrl = span switch
                    {
                        "bitbucket" => $"git+https://bitbucket.org/{match.Groups[2].ValueSpan}.git",
                        "gitlab" => $"git+https://gitlab.com/{match.Groups[2].ValueSpan}.git",
                        "gist" => $"git+https://gist.github.com/{match.Groups[2].ValueSpan}.git",
                        _ => $"git+https://github.com/{match.Groups[2].ValueSpan}.git"
                    };
                }
            }

            if (!string.IsNullOrEmpty(repoUrl) && repoUrl.StartsWith("git+") && repoUrl.EndsWith(".git"))
            {
                repoUrl = repoUrl["git+".Length..^".git".Length];
                yield return new TitledItem<FormattedText>("Repository", ConvertToHtmlLink(repoUrl));
            }
        }

        if (RawJson.TryGetProperty("author", out var author))
        {
            // A string author is shown whole as plain text; an object uses its "name" member, and
            // other shapes yield nothing.
            if (author.ValueKind == JsonValueKind.String)
            {
                yield return new TitledItem<FormattedText>("Author", new FormattedText(author.ToString(), TextFormat.Text));
            }
            else if (author.ValueKind == JsonValueKind.Object && author.TryGetProperty("name", out var authorName))
            {
                yield return new TitledItem<FormattedText>("Author", new FormattedText(authorName.ToString(), TextFormat.Text));
            }
        }
    }
    private IEnumerable<TitledItem<FormattedText>> AddDisplayBlocks()
    {
        // Only a non-empty array produces the block; each keyword is HTML-encoded, wrapped in a
        // span, and the spans are joined by spaces inside one tags paragraph.
        if (RawJson.TryGetProperty("keywords", out var keywords) && keywords.ValueKind == JsonValueKind.Array && keywords.GetArrayLength() > 0)
        {
            yield return new TitledItem<FormattedText>(
                "Keywords",
                new FormattedText("<p class=\"tags\" >" + string.Join(" ", keywords.EnumerateArray().Select(t => "<span>" + System.Web.HttpUtility.HtmlEncode(t.ToString()) + "</span>")) + "</p>", TextFormat.Html)
            );
        }
    }

    /// <summary>
    /// The URL is attribute-encoded for href and HTML-encoded for the visible text, and the link
    /// opens in a new window or tab.
    /// </summary>
    internal static FormattedText ConvertToHtmlLink(string url)
    {
        return new FormattedText($"<a href=\"{System.Web.HttpUtility.HtmlAttributeEncode(url)}\" target=\"_blank\">{System.Web.HttpUtility.HtmlEncode(url)}</a>", TextFormat.Html);
    }

    /// <summary>
    /// An object maps each name to its version text, e.g. {"left-pad": "^1.0.0"}; an array of names
    /// gets empty versions; other kinds, and groups left empty, are skipped.
    /// </summary>
    private IEnumerable<BrowsablePackageDependencyGroup> ExtractDependencies((string PropertyName, string Title)[] groups)
    {
        foreach (var (propName, title) in groups)
        {
            var listOfDependencies = new List<BrowsablePackageDependency>();

            if (RawJson.TryGetProperty(propName, out var depsElement))
            {
                if (depsElement.ValueKind == JsonValueKind.Object)
                {
                    foreach (var rawDep in depsElement.EnumerateObject())
                    {
                        listOfDependencies.Add(new Dependency(rawDep.Name, rawDep.Value.ToString()));
                    }
                }
                else if (depsElement.ValueKind == JsonValueKind.Array)
                {
                    foreach (var rawDep in depsElement.EnumerateArray())
                    {
                        listOfDependencies.Add(new Dependency(rawDep.ToString(), string.Empty));
                    }
                }
            }

            if (listOfDependencies.Count > 0)
                yield return new BrowsablePackageDependencyGroup(title, listOfDependencies);
        }
    }

    private sealed class Dependency(string name, string version) : BrowsablePackageDependency
    {
        public override string DisplayName => name;
        public override string DisplayVersion => version;
    }

    /// <summary>
    /// Explicit capture keeps only the named groups: 1 is an optional run of lowercase letters
    /// before a colon, 2 the whole remainder.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"^((?<1>[a-z]+):)?(?<2>.+)$", System.Text.RegularExpressions.RegexOptions.ExplicitCapture)]
    private static partial System.Text.RegularExpressions.Regex AbbreviatedRepoRegex();
}
