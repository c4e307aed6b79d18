/*
 * Derives the standard package metadata for a Composer package from its `Manifest`: a download
 * path, a file name, dependency groups, and HTML display properties and blocks. Each default
 * member reads `Manifest` on every access and builds a new collection, so results follow the
 * current manifest. A null manifest gives empty dependency groups and empty property and block
 * lists instead of failing. Manifest text is HTML-encoded before being placed in HTML fragments.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;

#nullable disable

namespace Privobex.AlreFen.Feeds.Composer;

public interface IComposerPackage : IStandardCanonicalPackageMetadata
{
  ComposerManifest Manifest { get; }
    /// <summary>
    /// For Name "acme/log" and Version "1.2.0" this gives "download/acme/log/1.2.0.zip", so a slash
    /// in the name becomes an extra path segment.
    /// </summary>
    string IStandardCanonicalPackageMetadata.DownloadUrl => $"download/{this.Name}/{this.Version}.zip";
    /// <summary>
    /// Same inputs give "acme/log-1.2.0.zip"; the slash from the name is kept as is.
    /// </summary>
    string IStandardCanonicalPackageMetadata.FileName => this.Name + "-" + this.Version + ".zip";
    IReadOnlyCollection<BrowsablePackageDependencyGroup> IStandardCanonicalPackageMetadata.DependencyGroups
    {
      get
      {
        // Always returns six groups in this fixed order; a null manifest or null list becomes an
        // empty array, so every group is present even when it has no entries.
        return (IReadOnlyCollection<BrowsablePackageDependencyGroup>) new BrowsablePackageDependencyGroup[6]
        {
          new BrowsablePackageDependencyGroup("Dependencies", this.Manifest?.Dependencies ?? Array.Empty<ComposerManifest.ComposerDependency>()),
          new BrowsablePackageDependencyGroup("Dev Dependencies", this.Manifest?.DevDependencies ?? Array.Empty<ComposerManifest.ComposerDependency>()),
          new BrowsablePackageDependencyGroup("Provides", this.Manifest?.ProvideDependencies ?? Array.Empty<ComposerManifest.ComposerDependency>()),
          new BrowsablePackageDependencyGroup("Conflicts", this.Manifest?.ConflictDependencies ?? Array.Empty<ComposerManifest.ComposerDependency>()),
          new BrowsablePackageDependencyGroup("Replace", this.Manifest?.ReplaceDependencies ?? Array.Empty<ComposerManifest.ComposerDependency>()),
          new BrowsablePackageDependencyGroup("Suggested Dependencies", this.Manifest?.SuggestedDependencies ?? Array.Empty<ComposerManifest.ComposerDependency>())
        };
      }
    }

    IReadOnlyList<TitledItem<FormattedText>> IStandardCanonicalPackageMetadata.DisplayProperties
    {
      get
      {
        static string GetEnumDescription(Enum value)
        {
          // Looks up the `DescriptionAttribute` on the enum field named by the value; when no
          // field has that name, `GetField` returns null and the code falls back to `ToString`.
          DescriptionAttribute[] attributes = value.GetType().GetField(value.ToString())?.GetCustomAttributes(typeof(DescriptionAttribute), false) as DescriptionAttribute[] ?? Array.Empty<DescriptionAttribute>();
          return attributes.Length != 0 ? attributes.First().Description : value.ToString();
        }

        List<TitledItem<FormattedText>> properties = new List<TitledItem<FormattedText>>();
        if (this.Manifest == null)
          return (IReadOnlyList<TitledItem<FormattedText>>) properties;
        properties.Add(new TitledItem<FormattedText>("Type", new FormattedText(GetEnumDescription((Enum) this.Manifest.PackageType) ?? "library")));
        if (this.Manifest.Bin != null && this.Manifest.Bin.Length != 0)
          properties.Add(new TitledItem<FormattedText>("Bin", new FormattedText("[" + string.Join(',', (IEnumerable<object>) this.Manifest.Bin) + "]")));
        if (!string.IsNullOrWhiteSpace(this.Manifest.Homepage))
          properties.Add(new TitledItem<FormattedText>("Homepage", new FormattedText($"<a href=\"{WebUtility.HtmlEncode(this.Manifest.Homepage)}\" target=\"_blank\" >{WebUtility.HtmlEncode(this.Manifest.Homepage)}</a>", TextFormat.Html)));
        return (IReadOnlyList<TitledItem<FormattedText>>) properties;
      }
    }

    IReadOnlyList<TitledItem<FormattedText>> IStandardCanonicalPackageMetadata.DisplayBlocks
    {
      get
      {
        List<TitledItem<FormattedText>> displayBlocks = new List<TitledItem<FormattedText>>();
        if (this.Manifest == null)
          return (IReadOnlyList<TitledItem<FormattedText>>) displayBlocks;
        // Each keyword is encoded and wrapped in its own span inside a paragraph with the class
        // "tags".
        if (this.Manifest.Keywords.Length != 0)
          displayBlocks.Add(new TitledItem<FormattedText>("Keywords", new FormattedText("<p class=\"tags\" >" + string.Join(" ", ((IEnumerable<string>) this.Manifest.Keywords).Select<string, string>((Func<string, string>) (t => "<span>" + WebUtility.HtmlEncode(t) + "</span>"))) + "</p>", TextFormat.Html)));
        if (this.Manifest.Authors != null && this.Manifest.Authors.Length != 0)
          displayBlocks.Add(new TitledItem<FormattedText>("Authors", new FormattedText("<div class=\"ah-table\" ><table><tbody>" + string.Join("", ((IEnumerable<ComposerManifest.ComposerAuthor>) this.Manifest.Authors).Select<ComposerManifest.ComposerAuthor, string>((Func<ComposerManifest.ComposerAuthor, string>) (f => string.Format("<tr><td>{0}{1}</td><td>{2}</td><td>{3}</td></tr>", (object) WebUtility.HtmlEncode(f.Name), string.IsNullOrWhiteSpace(f.Role) ? (object) string.Empty : (object) ("(" + WebUtility.HtmlEncode(f.Role) + ")"), (object) WebUtility.HtmlEncode(f.Email), f.Homepage == null ? (object) string.Empty : (object) IComposerPackage.CreateLink(f.Homepage))))) + "</tbody></table></div>", TextFormat.Html)));

        // Emits rows only for non-blank channels, in the listed order; titles are constants and
        // are not encoded, while URLs go through `CreateLink`.
        static string formatSupport(ComposerManifest.ComposerSupport support)
        {
          (string Title, string Url)[] entries =
          {
            ("Email", support.Email),
            ("Issues", support.Issues),
            ("Forums", support.Forum),
            ("Wiki", support.Wiki),
            ("IRC", support.Irc),
            ("Source", support.Source),
            ("Docs", support.Docs),
            ("RSS", support.Rss),
            ("Chat", support.Chat),
            ("Security", support.Security)
          };
          return string.Concat(entries.Where(e => !string.IsNullOrWhiteSpace(e.Url)).Select(e => "<tr><td>" + e.Title + "</td><td>" + IComposerPackage.CreateLink(e.Url) + "</td></tr>"));
        }

        // The block is added whenever `Support` is non-null, so a support object with every
        // channel blank still produces an empty table.
        if (this.Manifest.Support != null)
          displayBlocks.Add(new TitledItem<FormattedText>("Support", new FormattedText("<div class=\"ah-table\" ><table><tbody>" + formatSupport(this.Manifest.Support) + "</tbody></table></div>", TextFormat.Html)));
        return (IReadOnlyList<TitledItem<FormattedText>>) displayBlocks;
      }
    }

    /// <summary>
    /// Shared by author homepages and support entries; the URL is encoded in the attribute and the
    /// text, and the link opens in a new tab.
    /// </summary>
    internal static string CreateLink(string url) => $"<a href=\"{WebUtility.HtmlEncode(url)}\" target=\"_blank\">{WebUtility.HtmlEncode(url)}</a>";

}
