/*
 * Downloads OSV vulnerability data for one ecosystem as a zip from the storage service at RootUrl
 * and loads it into the database index. DownloadZipAsync buffers the archive in a TemporaryStream.
 * UpdateVulnerabilitiesAsync deserializes each JSON entry into an index row, plus one row per
 * affected package carrying a version range string built by TryGetVersionRange, and sends both
 * lists to the database in one call. DownloadVulnerabilitiesZipAsync fetches the same archive but
 * hands the raw bytes to the caller instead. All requests rely on the BaseAddress set in the
 * constructor.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Text.Json;
using Privobex.Extensibility.VulnerabilitySources;
using Privobex.IO;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.TableTypes;

namespace Privobex.AlreFen.Vulnerabilities;

internal sealed class OsvDownloader
{
    /// <summary>
    /// When a name is passed as the ecosystem argument, it forms the request path, for example
    /// "npm/all.zip".
    /// </summary>
    public static readonly string[] Ecosystems =
    [
        "Maven",
        "npm",
        "NuGet",
        "PyPI",
        "RubyGems"
    ];

    private const string RootUrl = "https://osv-vulnerabilities.storage.googleapis.com/";

    private readonly HttpClient client;

    public OsvDownloader() : this(Privobex.SDK.CreateHttpClient())
    {
    }

    public OsvDownloader(HttpClient httpClient)
    {
        this.client = httpClient;
        // The given client is changed in place: its BaseAddress makes the relative path ecosystem
        // + "/all.zip" resolve under RootUrl.
        this.client.BaseAddress = new Uri(RootUrl);
    }

    public async Task UpdateVulnerabilitiesAsync(string ecosystem, CancellationToken cancellationToken = default)
    {
        // Disposing the archive also disposes the temporary stream it reads from, since
        // DownloadZipAsync opens the archive without leaveOpen.
        using var zip = await this.DownloadZipAsync(ecosystem, cancellationToken).ConfigureAwait(false);
        await this.UpdateVulnerabilitiesAsync(ecosystem, zip, cancellationToken: cancellationToken).ConfigureAwait(false);
    }
    public async Task UpdateVulnerabilitiesAsync(string ecosystem, ZipArchive zip, bool deleteMissing = true, CancellationToken cancellationToken = default)
    {
        // All rows are collected in memory first, so the database sees the whole archive in a
        // single update.
        var indexEntries = new List<PgvcIndexEntry>();
        var packageEntries = new List<PgvcIndexPackageEntry>();
        foreach (var entry in zip.Entries)
        {
            if (!entry.FullName.EndsWith(".json"))
                continue;

            using var stream = entry.Open();
            // Entries that deserialize to null are skipped. An entry that fails to deserialize
            // throws and aborts the whole update before anything is written.
            var vuln = JsonSerializer.Deserialize<OsvVulnerability>(stream, OsvJsonContext.Default.OsvVulnerability);
            if (vuln == null)
                continue;

            // An index row is added for every vulnerability, even one with no affected packages.
            // CVSSScore_Text is null when there is no severity of type "CVSS_V3".
            indexEntries.Add(new PgvcIndexEntry
            {
                External_Id = vuln.Id,
                Modified_Date = vuln.Modified,
                Published_Date = vuln.Published,
                Summary_Text = vuln.Summary,
                Details_Text = vuln.Details,
                Withdrawn_Date = vuln.Withdrawn,
                CVSSScore_Text = vuln.Severity?.FirstOrDefault(s => s.Type == "CVSS_V3")?.Score
            });

            if (vuln.Affected == null)
                continue;

            // Affected blocks are grouped by package name ignoring case, so "Foo" and "foo" yield
            // one package row named by the first spelling seen. Blocks with a missing or empty
            // name are dropped.
            foreach (var package in vuln.Affected.Where(a => !string.IsNullOrEmpty(a.Package?.Name)).GroupBy(a => a.Package!.Name!, StringComparer.OrdinalIgnoreCase))
            {
                // A package whose blocks give no usable range gets no package row.
                if (TryGetVersionRange(package, out string? versionRange))
                {
                    packageEntries.Add(new PgvcIndexPackageEntry
                    {
                        External_Id = vuln.Id,
                        Package_Name = package.Key,
                        AffectedVersions_Text = versionRange
                    });
                }
            }
        }

        // deleteMissing is passed to the database call as a YNIndicator.
        await DB.PgvcVulnerabilities_UpdateIndexAsync(ecosystem, indexEntries, packageEntries, deleteMissing ? Privobex.Data.YNIndicator.Yes : Privobex.Data.YNIndicator.No).ConfigureAwait(false);
    }

    public async Task DownloadVulnerabilitiesZipAsync(string ecosystem, Stream stream, CancellationToken cancellationToken = default)
    {
        // Copies the archive bytes into the caller's stream, which stays open and is left
        // positioned at its end.
        using var responseStream = await this.client.GetStreamAsync(ecosystem + "/all.zip", cancellationToken).ConfigureAwait(false);
        await responseStream.CopyToAsync(stream, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Builds one range string for all the affected blocks of a package: the ranges and versions of
    /// every block are combined.
    /// </summary>
    private static bool TryGetVersionRange(IEnumerable<VulnAffected> affectedPackages, [MaybeNullWhen(false)] out string versions)
    {
        var list = new List<VulnerabilityPackageVersionRange>();
        foreach (var package in affectedPackages)
        {
            if (string.IsNullOrEmpty(package.Package?.Name))
                continue;

            if (package.Ranges is { Length: > 0 })
            {
                foreach (var range in package.Ranges)
                {
                    // Only ECOSYSTEM and SEMVER ranges are read; other range types add nothing.
                    if (range.Type != "ECOSYSTEM" && range.Type != "SEMVER")
                        continue;

                    string? introduced = null;

                    foreach (var evt in range.Events)
                    {
                        // order within events signifies what happened to the vuln list
                        // so if we were introduced and then got fixed in a single affected block
                        // it'll be in the order of introduced and then fixed; each such pair is one interval
                        if (!string.IsNullOrEmpty(evt.Introduced))
                        {
                            // A second introduced event before any fixed event replaces the first,
                            // and a fixed event with no pending introduced is ignored. For
                            // example, introduced "0", fixed "1.2", introduced "2.0", fixed "2.1"
                            // yields Maximum("1.2", true) and Range("2.0", false, "2.1", true).
                            introduced = evt.Introduced;
                        }
                        else if (!string.IsNullOrEmpty(evt.Fixed) && introduced != null)
                        {
                            // 0 is the magic version equivalent to "starting at the beginning of time"
                            if (introduced == "0")
                                list.Add(VulnerabilityPackageVersionRange.Maximum(evt.Fixed, true));
                            else
                                list.Add(VulnerabilityPackageVersionRange.Range(introduced, false, evt.Fixed, true));

                            introduced = null;
                        }
                    }

                    // An interval that is still open, with no fixed event, is not recorded.
                }
            }
            else if (package.Versions is { Length: > 0 })
            {
                // Explicit versions are used only when the block has no ranges, each becoming a
                // single-version entry.
                list.AddRange(package.Versions.Select(VulnerabilityPackageVersionRange.Single));
            }
        }

        if (list.Count > 0)
        {
            // Every interval from every block of the package is joined into one Multiple value and
            // stored in its string form.
            versions = VulnerabilityPackageVersionRange.Multiple(list).ToString();
            return true;
        }
        versions = null;
        return false;
    }
    public async Task<ZipArchive> DownloadZipAsync(string ecosystem, CancellationToken cancellationToken)
    {
        using var responseStream = await this.client.GetStreamAsync(ecosystem + "/all.zip", cancellationToken);

        var tempStream = new TemporaryStream();
        try
        {
            await responseStream.CopyToAsync(tempStream, cancellationToken);
            // The buffer is rewound so that the ZipArchive reads from the first byte.
            tempStream.Position = 0;

            return new ZipArchive(tempStream, ZipArchiveMode.Read);
        }
        catch
        {
            // On a failed download the temporary stream is disposed here; on success the returned
            // archive owns it.
            tempStream.Dispose();
            throw;
        }
    }
}
