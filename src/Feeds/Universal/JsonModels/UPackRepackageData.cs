using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Privobex.AlreFen.Feeds.Universal.JsonModels;

/// <summary>
/// Contains metadata about repackaging.
/// </summary>
public sealed record UPackRepackageData
{
    /// <summary>
    /// Gets the PURL string for the original package version entity.
    /// </summary>
    public required string Id { get; init; }

    /// <summary>
    /// Gets the date that the package was repackaged.
    /// </summary>
    [JsonConverter(typeof(UPackDateTimeConverter))]
    public DateTime? Date { get; init; }

    /// <summary>
    /// Gets the reason why the package was repackaged.
    /// </summary>
    public string? Reason { get; init; }

    /// <summary>
    /// Gets the name of the build that performed the repackaging.
    /// </summary>
    public string? Using { get; init; }

    /// <summary>
    /// Gets the user or API key that created the repackaged version.
    /// </summary>
    public string? By { get; init; }

    /// <summary>
    /// Gets the URL that contains a full explanation of why the package was repackaged.
    /// </summary>
    public string? Url { get; init; }

    /// <summary>
    /// Attempts to retrieve the package entity that was repackaged.
    /// </summary>
    /// <param name="purl"><see cref="PackageVersionId"/> that was created.</param>
    /// <returns><c>true</c> if successfully created; otherwise, <c>false</c>.</returns>
    public bool TryGetPurl([MaybeNullWhen(false)] out PackageVersionId purl)
    {
        // Any exception while parsing is swallowed and reported as false, so callers only ever see
        // true with a value or false with null.
        try
        {
            // rely on the intenral format of 'id' (e.g. maven:com.company.application:1.0.0 or maven:com.company.application/1.0.0)
            // to provide the original name and version for non-entity versions
            var pieces = this.Id.Split(':', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (pieces.Length == 3)
            {
                // A third piece that is exactly 40 hex characters is kept apart as the version;
                // any other third piece means the first colon belonged to the name, so pieces 0
                // and 1 are rejoined. Example: "maven:com.company.application:1.0.0" becomes
                // ["maven:com.company.application", "1.0.0"].
                if (pieces[2].Length != 40 || !HexString.TryParse(pieces[2], out _))
                {
                    pieces = [pieces[0] + ':' + pieces[1], pieces[2]];
                }
            }
            else if (pieces.Length != 2)
            {
                purl = null;
                return false;
            }

            // Reject the id unless the version piece parses as a valid package version; no
            // PackageVersionId is built for it.
            if (!PackageVersion<SemanticVersion2>.Parse(pieces[1], null).Valid)
            {
                purl = null;
                return false;
            }

            // Everything before the last slash is the group and the rest is the name, so "a/b/c"
            // gives group "a/b" and name "c"; with no slash the group stays null.
            var nameAndGrp = pieces[0].AsSpan();
            var grpEndIndex = nameAndGrp.LastIndexOf('/');
            var group = grpEndIndex == -1 ? null : nameAndGrp[..grpEndIndex];
            var name = grpEndIndex == -1 ? nameAndGrp : nameAndGrp[(grpEndIndex + 1)..];

            purl = new PackageVersionId(new PackageNameId(FeedType.Universal, name.ToString(), group.ToString()), pieces[1]);

            return true;
        }
        catch
        {
        }

        purl = null;
        return false;
    }

    /// <summary>
    /// Returns null whenever the id cannot be parsed, so a malformed history entry is dropped
    /// instead of throwing.
    /// </summary>
    internal RepackageHistory? ToRepackageHistory()
    {
        if (!TryGetPurl(out var purl))
        {
            return null;
        }

        var name = purl.Name.ToReadableName();
        var version = purl.Version;
        var date = this.Date;
        var repackagedBy = this.By;
        var repackagedWithBuild = this.Using;
        var reason = this.Reason;

        return new RepackageHistory(name, version, date, repackagedBy, repackagedWithBuild, reason);
    }
}
