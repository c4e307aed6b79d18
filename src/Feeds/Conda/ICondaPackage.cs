/*
 * Derives a Conda package's standard canonical metadata from its Manifest through default
 * interface implementations. Each property is rebuilt from the manifest on every access, so
 * nothing is cached. Dependency strings are split by the nested CondaDependency class into a name
 * and a version constraint, and grouped under the manifest's subdir.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Privobex.AlreFen.Feeds.Conda;

public interface ICondaPackage : IStandardCanonicalPackageMetadata
{
    CondaPackageManifest Manifest { get; }

    FormattedText IStandardCanonicalPackageMetadata.Description
    {
        get
        {
            if (Manifest.Description == null)
                return null;
            return new(Manifest.Description, TextFormat.Markdown);
        }
    }
    /// <summary>
    /// Name, version and build are joined with hyphens, then the extension is appended: name
    /// "numpy", version "1.26.0", build "py312_0" and extension ".conda" give
    /// "numpy-1.26.0-py312_0.conda".
    /// </summary>
    string IStandardCanonicalPackageMetadata.FileName => $"{Manifest.Name}-{Manifest.Version}-{Manifest.Build}{Manifest.Extension}";
    /// <summary>
    /// The download path is that same file name prefixed with the subdir.
    /// </summary>
    string IStandardCanonicalPackageMetadata.DownloadUrl => $"{Manifest.Subdir}/{Manifest.Name}-{Manifest.Version}-{Manifest.Build}{Manifest.Extension}";
    string IStandardCanonicalPackageMetadata.IconUrl
    {
        get
        {
            // A remote icon URL wins over a hashed local icon, and an empty string falls through
            // to the hash.
            if (!string.IsNullOrEmpty(Manifest.RemoteIconUrl))
                return Manifest.RemoteIconUrl;
            if (Manifest.IconHash != null)
                return "icons/" + Manifest.IconHash.FormatHex(false) + ".png";
            return null;
        }
    }

    IReadOnlyCollection<BrowsablePackageDependencyGroup> IStandardCanonicalPackageMetadata.DependencyGroups
    {
        get
        {
            // All dependencies share one group keyed by the subdir; with none, an empty collection
            // is returned instead of an empty group.
            if (Manifest.Dependencies.Length > 0)
                return [new BrowsablePackageDependencyGroup(Manifest.Subdir, Manifest.Dependencies.Select(d => new CondaDependency(d)))];
            return [];
        }
    }
    IReadOnlyList<TitledItem<FormattedText>> IStandardCanonicalPackageMetadata.DisplayProperties
    {
        get
        {
            var properties = new List<TitledItem<FormattedText>>();
            AddUrlProperty("Home", Manifest.Home);
            AddUrlsProperty("Dev", Manifest.DevUrl);
            AddUrlProperty("Doc", Manifest.DocUrl);

            return properties;

            void AddUrlProperty(string title, string url)
            {
                // Both href and link text are HTML-encoded, and whitespace-only URLs are skipped.
                if (!string.IsNullOrWhiteSpace(url))
                    properties.Add(new(title, new FormattedText($"<a href=\"{HttpUtility.HtmlAttributeEncode(url)}\" target=\"_blank\">{HttpUtility.HtmlEncode(url)}</a>", TextFormat.Html)));
            }
            void AddUrlsProperty(string title, System.Collections.Immutable.ImmutableArray<string> urls)
            {
                // Several dev URLs become a single property, joined by a line-break tag.
                if (urls.Length > 0)
                    properties.Add(new(title, new FormattedText(string.Join("</br> ", urls.Select(url => $"<a href=\"{HttpUtility.HtmlAttributeEncode(url)}\" target=\"_blank\">{HttpUtility.HtmlEncode(url)}</a>")), TextFormat.Html)));
            }
        }
    }
    IReadOnlyList<TitledItem<FormattedText>> IStandardCanonicalPackageMetadata.DisplayBlocks => [];

    private sealed class CondaDependency : BrowsablePackageDependency
    {
        public CondaDependency(string s)
        {
            // The name ends at the first space or comparison character: "python >=3.8" splits at
            // index 6 into "python" and ">=3.8".
            int versionIndex = s.AsSpan().IndexOfAny([' ', '<', '>', '=']);
            if (versionIndex == -1)
            {
                // Without a separator there is no constraint, so the version is empty.
                this.DisplayName = s;
                this.DisplayVersion = string.Empty;
            }
            else
            {
                this.DisplayName = s[..versionIndex].Trim();
                this.DisplayVersion = s[versionIndex..].Trim();
            }
        }

        public override string DisplayName { get; }
        public override string DisplayVersion { get; }
    }
}
