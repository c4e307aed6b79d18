/*
 * Abstract base for a package shown from any feed type. Name, group and version are read from a
 * CommonPackageId, while licenses, summary, metadata, dependencies and local or cached state are
 * left to subclasses. File listings, tags, usage and repackage history return null or default
 * unless a subclass overrides them. GetBlockedMessageAsync runs license rules, vulnerabilities,
 * connector filters and the access policy in that order, and later checks run only while no
 * earlier check has produced a message. The generic subclass exposes the feed as its concrete
 * type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privobex.Extensibility.PackageAccessRules;
using Privobex.Feeds;
using static Privobex.AlreFen.Data.Tables;
using Privobex.UPack.Packaging;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.AlreFen.Feeds;

public abstract class CommonPackageInfo : IPackageIdentifier
{
    protected CommonPackageInfo(Feed feed, CommonPackageId id)
    {
        this.Feed = feed;
        // A null id is rejected because Group, Name, Version and the titles all read through it;
        // the feed is not checked.
        this.Id = id ?? throw new ArgumentNullException(nameof(id));
    }

    public CommonPackageId Id { get; }
    /// <summary>
    /// Gets the package group.
    /// </summary>
    public string Group => this.Id.Group;
    /// <summary>
    /// Gets the name of the package.
    /// </summary>
    public string Name => this.Id.Name;
    /// <summary>
    /// Gets the full name of the package, typically including the group and name.
    /// </summary>
    public virtual string GroupAndName => this.Id.FullName;
    /// <summary>
    /// Gets the version of the package.
    /// </summary>
    public CommonPackageVersion Version => this.Id.Version;

    public virtual bool IsVirtual => false;

    /// <summary>
    /// Gets the URL of the package's icon.
    /// </summary>
    public virtual string IconUrl => null;

    public virtual string Title => this.Name + " " + this.DisplayVersion;
    /// <summary>
    /// The group prefix is added only when the group is not blank, so group "g" with Title "n 1.0"
    /// gives "g/n 1.0".
    /// </summary>
    public virtual string GroupAndTitle => (string.IsNullOrWhiteSpace(this.Id.Group) ? string.Empty : this.Id.Group + "/") + this.Title;

    public virtual bool ShowVulnerabilities => true;
    public virtual bool ShowFileBrowser => true;
    public virtual bool ShowTitleInsteadOfName => false;
    public virtual PackageFilterStatus FilterStatus => PackageFilterStatus.Unfiltered;
    public abstract IReadOnlyCollection<DeclaredPackageLicense> Licenses { get; }

    public virtual string PackageTitle => null;
    public virtual string DisplayVersion => this.Version.ToString();
    public abstract FormattedText Summary { get; }
    public Feed Feed { get; }

    /// <summary>
    /// Through the interface the version is the underlying raw value, not the CommonPackageVersion
    /// wrapper.
    /// </summary>
    object IPackageIdentifier.Version => this.Version.RawVersion;
    /// <summary>
    /// A cached package counts both as coming from a connector and as stored locally; a local
    /// package that is not cached counts only as stored locally.
    /// </summary>
    bool IPackageIdentifier.FromConnector => !this.IsLocal || this.IsCached;
    bool IPackageIdentifier.LocallyStored => this.IsLocal || this.IsCached;
    public abstract bool IsLocal { get; }
    public abstract bool IsCached { get; }

    public abstract ValueTask<CommonPackageMetadata> GetMetadataAsync();
    public abstract ValueTask<IReadOnlyCollection<CommonPackageDependencyGroup>> GetDependenciesAsync();
    /// <summary>
    /// default for this ValueTask completes with a null collection, the same as the Task-based
    /// members below that return null.
    /// </summary>
    public virtual ValueTask<IReadOnlyCollection<CommonPackageFileInfo>> GetPackageFilesAsync() => default;
    public virtual Task<IReadOnlyList<string>> GetTagsAsync() => Task.FromResult<IReadOnlyList<string>>(null);
    public virtual Task<IReadOnlyCollection<PackageUsage>> GetUsageAsync() => Task.FromResult<IReadOnlyCollection<PackageUsage>>(null);
    public virtual ValueTask<IReadOnlyCollection<RepackageHistory>> GetRepackageHistoryAsync() => default;
    
    protected static TitledItem<FormattedText> TitledText(string title, string text, TextFormat format = TextFormat.Text) 
        => new(title, new FormattedText(text, format));
    protected static TitledItem<FormattedText> TitledUrl(string title, string url) => new(title, new FormattedText(new A(url, url).ToString(), TextFormat.Html));

    /// <summary>
    /// Returns null when nothing blocks the package, otherwise the first blocking reason found;
    /// bypassFree is passed on to the feed's license and vulnerability checks.
    /// </summary>
    public virtual async Task<string> GetBlockedMessageAsync(bool bypassFree = false)
    {
        string error = null;

        if (this.Feed.SupportsLicenseFilters)
        {
            // if multiple licenses have to check each in case one has a rule but the others don't
            foreach (var license in (this.Licenses ?? []).Select(l => l.Value).DefaultIfEmpty("packageid://" + this.Id.Name + "/" + this.Version))
            {
                var message = await this.Feed.GetLicenseRuleBlockReasonAsync(license, bypassFree);
                if (message == null)
                {
                    // it's allowed, so reset message and break
                    error = null;
                    break;
                }
                
                // set message, in case the rule is the only match
                if (error == null)
                    error = message;
            }
        }

        // Runs only if the license step left no message; the id string comes from Id.ToString,
        // such as "g/n 1.0".
        if (this.Feed.SupportsVulnerabilities && string.IsNullOrEmpty(error))
        {
            if (await this.Feed.IsBlockedDueToVulnerabilityAsync(this.Id.ToString(), this.Version, this.Name ?? this.Id.Name, this.Group, bypassFree, false))
            {
                error = this.Feed.PackageTypeName + " has a known security vulnerability.";
            }
        }

        // Connector filters apply only to packages obtained through a connector (cached or not
        // local), and both explicit and implicit denial block.
        if (this.Feed.SupportsConnectors && (this.IsCached || !this.IsLocal) && string.IsNullOrEmpty(error))
        {
            if (this.FilterStatus is PackageFilterStatus.ExplicitlyDenied or PackageFilterStatus.ImplicitlyDenied)
            {
                error = this.Feed.PackageTypeName + " is blocked due to a connector filter.";
            }
        }
        
        if (string.IsNullOrEmpty(error))
        {
            // The access policy is consulted last, and only when no earlier step produced a
            // message.
            var result = await this.Feed.GetPackageAccessPolicyAsync(this);
            if (!result.CanDownload)
            {
                error = AH.CoalesceString(result.Description, this.Feed.PackageTypeName  +" access policy is preventing download.");
            }
        }

        return error;
    }
}

public abstract class CommonPackageInfo<TFeed> : CommonPackageInfo
    where TFeed : Feed
{
    protected CommonPackageInfo(TFeed feed, CommonPackageId id) : base(feed, id)
    {
    }

    /// <summary>
    /// Hides the base property; the cast holds because the only constructor accepts a TFeed.
    /// </summary>
    public new TFeed Feed => (TFeed)base.Feed;
}
