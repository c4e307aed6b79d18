/*
 * Maps a parsed pubspec onto the standard canonical package metadata through default interface
 * members, so an implementer supplies only Pubspec plus Name and Version. Download path and file
 * name are both built from name and version as a .tar.gz. Dependencies form one group, and
 * homepage and repository become HTML display properties.
 */
using YamlDotNet.Serialization;

namespace Privobex.AlreFen.Feeds.Pub;

public interface IPubPackage : IStandardCanonicalPackageMetadata
{
    Pubspec Pubspec { get; }

    string IStandardCanonicalPackageMetadata.DownloadUrl => $"packages/{this.Name}/versions/{this.Version}.tar.gz";
    string IStandardCanonicalPackageMetadata.FileName => $"{this.Name}-{this.Version}.tar.gz";
    IReadOnlyCollection<BrowsablePackageDependencyGroup> IStandardCanonicalPackageMetadata.DependencyGroups
    {
        get
        {
            return
            [
                new BrowsablePackageDependencyGroup(
                    "Dependencies",
                    this.Pubspec.Dependencies.Select(d => new Dependency(d.Key, d.Value))
                )
            ];
        }
    }
    IReadOnlyList<TitledItem<FormattedText>> IStandardCanonicalPackageMetadata.DisplayProperties
    {
        get
        {
            var result = new List<TitledItem<FormattedText>>();

            // The value is HTML-encoded before use; only absolute http or https URIs become links,
            // anything else is shown as encoded text.
            TitledItem<FormattedText> url(string name, string value)
            {
                var encoded = System.Text.Encodings.Web.HtmlEncoder.Default.Encode(value);
                if (System.Uri.TryCreate(value, System.UriKind.Absolute, out var uri) && (uri.Scheme == System.Uri.UriSchemeHttp || uri.Scheme == System.Uri.UriSchemeHttps))
                    return new(name, new FormattedText($"<a href=\"{encoded}\" target=\"_blank_\">{encoded}</a>", TextFormat.Html));
                return new(name, new FormattedText(encoded, TextFormat.Html));
            }

            // Null or empty entries are skipped, so the list can be empty.
            if (!string.IsNullOrEmpty(this.Pubspec.Homepage))
                result.Add(url("Homepage", this.Pubspec.Homepage));

            if (!string.IsNullOrEmpty(this.Pubspec.Repository))
                result.Add(url("Repository", this.Pubspec.Repository));

            return result;
        }
    }
    IReadOnlyList<TitledItem<FormattedText>> IStandardCanonicalPackageMetadata.DisplayBlocks => [];

    private sealed class Dependency(string name, string version) : BrowsablePackageDependency
    {
        public override string DisplayName { get; } = name;
        public override string DisplayVersion { get; } = version;
    }
}
