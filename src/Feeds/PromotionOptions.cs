using System.Diagnostics.CodeAnalysis;

namespace Privobex.AlreFen.Feeds;
#nullable enable annotations

/// <summary>
/// Contains options for <see cref="IPromotionFeed.PromoteAsync"/> and <see cref="IPromotionFeed.UnpromoteAsync"/>.
/// </summary>
public sealed class PromotionOptions
{
    /// <summary>
    /// Gets a <see cref="PackageId"/> that contains the package name and version for the package that should be promoted or un-promoted.
    /// </summary>
    public BrowsablePackageId PackageId { get; init; } = null!;

    /// <summary>
    /// Gets the promotion or un-promotion comments.
    /// </summary>
    public string? Comments { get; init; }

    /// <summary>
    /// Gets the user or machine that is promoting or un-promoting the package.
    /// </summary>
    public string? PromotedBy { get; init; }

    /// <summary>
    /// Tells the compiler PackageId is non-null after this returns, because the Name check below
    /// also throws when PackageId itself is null.
    /// </summary>
    [MemberNotNull(nameof(PackageId))]
    internal void ValidateArguments()
    {
        // A null PackageId fails here with the Name message; an empty name counts as missing.
        if (string.IsNullOrEmpty(this.PackageId?.Name))
            throw new ArgumentException("Missing required PackageId.Name property on PromotionOptions.");
        if (this.PackageId.Version is null)
            throw new ArgumentException("Missing required PackageId.Version property on PromotionOptions.");
    }
}
