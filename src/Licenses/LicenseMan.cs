using System.Collections.Frozen;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Privobex.Data;
using Privobex.Serialization;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.TableTypes;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Feeds;

namespace Privobex.AlreFen.Licenses;

public static partial class LicenseMan
{
    public static void InvalidateCache() => lookups.Invalidate();

    public static DB.Outputs.Licenses_GetAllLicenseData AllLicenseData => lookups.Value.AllData;


    public static LicenseDefinition GetLicenseDefinition(int licenseId)
    {
        // An unknown id throws ArgumentException instead of returning null.
        return lookups.Value.IdLookup.GetValueOrDefault(licenseId) ?? throw new ArgumentException($"License (ID={licenseId}) not found.");
    }
    public static bool TryGetLicenseDefinition(
        string externalId,
        [MaybeNullWhen(false), NotNullWhen(true)] out LicenseDefinition lic
    )
    {
        return lookups.Value.SpdxLookup.TryGetValue(externalId, out lic)
            || lookups.Value.CodeLookup.TryGetValue(externalId, out lic);
    }
    /// <summary>
    /// Returns a new list on each call, ordered by Code with the default string comparer.
    /// </summary>
    public static IReadOnlyList<LicenseDefinition> GetLicenseDefinitions() => [.. lookups.Value.IdLookup.Values.OrderBy(l => l.Code)];

    /// <summary>
    /// Tries the exact version with its qualifier stripped, then the package name, then a synthetic
    /// URL key. The first hit decides the detection code: "P", "N" or "U".
    /// </summary>
    public static FoundLicense? FindLicenseFromPurl(PackageVersionId pUrl)
    {
        if (lookups.Value.VersionLookup.TryGetValue(pUrl.WithoutQualifier(), out var lic))
        {
            return new(pUrl, "P", lic);
        }

        if (lookups.Value.NameLookup.TryGetValue(pUrl.Name, out lic))
        {
            return new(pUrl, "N", lic);
        }

        if (lookups.Value.UrlLookup.TryGetValue($"packageid://{pUrl.Name.Name}/{pUrl.Version}", out lic))
        {
            return new(pUrl, "U", lic);
        }

        return null;
    }

    public static IAsyncEnumerable<FoundLicense> FindLicensesAsync(
        IStandardPackageMetadata package,
        IStandardPackageFeed.GetFileWithinPackageHandler? getFileHandler = null,
        CancellationToken cancellationToken = default)
    {
        return FindLicensesAsync(package.PUrl, package.GetLicenseDeclaration(), getFileHandler, cancellationToken);
    }
    public static async IAsyncEnumerable<FoundLicense> FindLicensesAsync(
        PackageVersionId purl,
        PackageLicenseDeclaration? licenseDeclaration,
        IStandardPackageFeed.GetFileWithinPackageHandler? getFileHandler = null,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // A match on package identity ends the sequence, so the declaration is never consulted.
        if (FindLicenseFromPurl(purl) is { } l)
        {
            yield return l;
            yield break;
        }

        // None yields nothing. A null declaration matches none of the branches below and also
        // yields nothing.
        if (licenseDeclaration is PackageLicenseDeclaration.None)
            yield break;

        if (licenseDeclaration is PackageLicenseDeclaration.Url url)
        {
            if(lookups.Value.UrlLookup.TryGetValue(url.LicenseUrl, out var lic) || lookups.Value.UrlLookup.TryGetValue(TrimLicenseUrl(url.LicenseUrl), out lic))
            {
                yield return new(purl, "U", lic);
                yield break;
            }

            var match = lookups.Value.UrlLookup.FirstOrDefault(l => string.Equals(TrimLicenseUrl(l.Key), TrimLicenseUrl(url.LicenseUrl), StringComparison.OrdinalIgnoreCase)).Value;
            if (match is not null)
                yield return new(purl, "U", match);
        }
        else if (licenseDeclaration is PackageLicenseDeclaration.Spdx spdx)
        {
            // Yields one result per known code, so one declaration can produce several licenses.
            // Unknown codes are skipped.
            foreach (var spdxCode in spdx.SpdxCodes)
            {
                if (lookups.Value.SpdxLookup.TryGetValue(spdxCode, out var lic))
                    yield return new(purl, "S", lic, DetectedSpdxCode: spdxCode);
            }
        }
        else if (licenseDeclaration is PackageLicenseDeclaration.File licenseFile && getFileHandler is not null)
        {
            if (lookups.Value.UrlLookup.TryGetValue($"package://{purl.Name.Name}/{purl.Version}/{licenseFile.FileName}", out var lic))
            {
                yield return new(purl, "U", lic);
                yield break;
            }

            HexString detectedHash;
            // C# forbids yield return inside a try with a catch, so the hash is stored in a local
            // and looked up after the block. Any exception from fetching or hashing ends the
            // sequence with no result, including cancellation.
            try
            {
                using var fileInfo = await getFileHandler(purl, licenseFile.FileName, cancellationToken).ConfigureAwait(false);
                if (fileInfo is null)
                    yield break;

                using var licenseFileStream = fileInfo.Open();
                detectedHash = new HexString(CalculateLicenseFileHash(licenseFileStream));
            }
            catch
            {
                yield break;
            }

            // The hash is wrapped in HexString for the lookup, and the result carries it back as
            // raw bytes.
            if (lookups.Value.FileLookup.TryGetValue(detectedHash, out lic))
                yield return new(purl, "F", lic, detectedHash.ToByteArray());
        }
    }

    public static byte[] CalculateLicenseFileHash(Stream licenseFileStream)
    {
        using var licenseReader = new StreamReader(licenseFileStream, PrivobexLib.UTF8Encoding, leaveOpen: true);
        using var ms = new MemoryStream();
        bool contentFound = false;

        // The writer is disposed before hashing so its buffered bytes reach the memory stream.
        // leaveOpen keeps that stream usable afterward.
        using (var licenseWriter = new StreamWriter(ms, PrivobexLib.UTF8Encoding, leaveOpen: true))
        {
            string? text;
            while ((text = licenseReader.ReadLine()) != null)
            {
                if (string.IsNullOrWhiteSpace(text))
                    continue;

                if (!contentFound)
                {
                    if (text.Length < 80 && (
                        text.Equals("All rights reserved.", StringComparison.OrdinalIgnoreCase) ||
                        LicenseTitleRegex().IsMatch(text) ||
                        CopyrightRegex().IsMatch(text)
                    )
                    )
                        continue;

                    contentFound = true;
                }

                licenseWriter.Write(WhiteSpaceRegex().Replace(text.ToLowerInvariant().Trim(), " "));
                licenseWriter.Write(' ');
            }
        }

        // The stream must be rewound, or the hash would cover zero bytes.
        ms.Position = 0;
        using var sha = SHA256.Create();
        return sha.ComputeHash(ms);
    }

    /// <summary>
    /// A null array gives an empty result, and null or empty entries are skipped. An expression
    /// made only of codes joined by OR, with balanced parentheses, is split into its codes: "(MIT
    /// OR Apache-2.0)" gives "MIT" and "Apache-2.0". Anything else, such as "MIT AND BSD-3-Clause",
    /// is kept whole.
    /// </summary>
    public static string[] ParseSpdxExpressions(params string?[]? spdxExpressions)
    {
        if (spdxExpressions is null)
            return [];

        var unfolded = new List<string>();
        foreach (var expression in spdxExpressions)
        {
            if (string.IsNullOrEmpty(expression))
                continue;

            var match = SpdxRegex().Match(expression);
            if (match.Success && match.Captures.Count > 0)
            {
                // Each repetition of the pattern adds one capture to the "code" group, in the
                // order the codes appear.
                foreach (var capture in match.Groups["code"].Captures.Cast<Capture>())
                {
                    if (!string.IsNullOrEmpty(capture.Value))
                        unfolded.Add(capture.Value);
                }
            }
            else
            {
                // use original if spdx couldn't be parsed
                unfolded.Add(expression);
            }
        }

        // Duplicates are removed ignoring case, and the first spelling seen is kept.
        return [.. unfolded.Distinct(StringComparer.OrdinalIgnoreCase)];
    }

    [return: NotNullIfNotNull(nameof(url))]
    public static string? TrimLicenseUrl(string? url)
    {
        url = url?.Trim();
        if (string.IsNullOrEmpty(url))
            return null;

        // http/https listed as redundant
        if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
            url = url["http://".Length..];
        else if (url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            url = url["https://".Length..];

        // www listed as redundant
        if (url.StartsWith("www.", StringComparison.OrdinalIgnoreCase))
            url = url["www.".Length..];

        return url;
    }


    #region Private

    /// <summary>
    /// An immutable snapshot of all license data plus the indexes built from it.
    /// </summary>
    private sealed class LicLookups
    {
        /// <summary>
        /// These are filled on first access through ??= without locking, so concurrent first
        /// accesses may each build one, and the last assignment stays.
        /// </summary>
        private FrozenDictionary<PackageVersionId, LicenseDefinition>? versionLookup;
        private FrozenDictionary<PackageNameId, LicenseDefinition>? nameLookup;
        private FrozenDictionary<string, LicenseDefinition>? spdxLookup;
        private FrozenDictionary<HexString, LicenseDefinition>? fileLookup;
        private FrozenDictionary<string, LicenseDefinition>? urlLookup;

        public DB.Outputs.Licenses_GetAllLicenseData AllData { get; }
        public FrozenDictionary<int, LicenseDefinition> IdLookup { get; }
        public FrozenDictionary<PackageVersionId, LicenseDefinition> VersionLookup => this.versionLookup ??= Build(static l => l.VersionIds);
        public FrozenDictionary<PackageNameId, LicenseDefinition> NameLookup => this.nameLookup ??= Build(static l => l.NameIds);
        public FrozenDictionary<string, LicenseDefinition> SpdxLookup => this.spdxLookup ??= Build(static l => l.SpdxCodes, StringComparer.OrdinalIgnoreCase);
        public FrozenDictionary<HexString, LicenseDefinition> FileLookup => this.fileLookup ??= Build(static l => l.FileHashes);
        public FrozenDictionary<string, LicenseDefinition> UrlLookup => this.urlLookup ??= Build(static l => l.LicenseUrls);
        /// <summary>
        /// Unlike the other indexes, this one is rebuilt on every access.
        /// </summary>
        public FrozenDictionary<string, LicenseDefinition> CodeLookup => IdLookup.Values.ToFrozenDictionary(l => l.Code, StringComparer.OrdinalIgnoreCase);

        private LicLookups()
        {
            this.AllData = DB.Licenses_GetAllLicenseData();

            // Every child row must reference a license row; otherwise the indexer throws
            // KeyNotFoundException. If license ids repeat, the later row replaces the earlier
            // builder.
            var lookups = new SortedList<int, LicenseLookupBuilder>(this.AllData.Licenses.Count);
            foreach (var row in this.AllData.Licenses)
            {
                lookups[row.License_Id] = new LicenseLookupBuilder(row.External_Id, row.Title_Text);
            }

            foreach (var row in this.AllData.LicensePackageVersionIds_Extended)
            {
                lookups[row.License_Id].VersionIds.Add(PackageVersionId.FromTable(row));
            }

            foreach (var row in this.AllData.LicensePackageNameIds_Extended)
            {
                lookups[row.License_Id].NameIds.Add(PackageNameId.FromTable(row));
            }

            foreach (var row in this.AllData.LicenseSpdxIds)
            {
                lookups[row.License_Id].SpdxCodes.Add(row.SpdxId_Text);
            }

            foreach (var row in this.AllData.LicenseFiles)
            {
                lookups[row.License_Id].FileHashes.Add(row.FileHash);
            }

            foreach (var row in this.AllData.LicenseUrls)
            {
                lookups[row.License_Id].LicenseUrls.Add(row.License_Url);
            }

            // Converts each builder into a definition, which copies its lists into immutable
            // arrays.
            this.IdLookup = lookups.ToFrozenDictionary(
                l => l.Key,
                l => new LicenseDefinition(
                    l.Key,
                    l.Value.Code,
                    l.Value.Title,
                    l.Value.VersionIds,
                    l.Value.NameIds,
                    l.Value.SpdxCodes,
                    l.Value.FileHashes,
                    l.Value.LicenseUrls
                )
            );
        }

        public static LicLookups Create() => new();

        /// <summary>
        /// Maps every key of every definition to that definition. Passing a null comparer means the
        /// default comparer is used.
        /// </summary>
        private FrozenDictionary<TKey, LicenseDefinition> Build<TKey>(
            Func<LicenseDefinition, ImmutableArray<TKey>> getKeys,
            IEqualityComparer<TKey>? comparer = null
        )
            where TKey : notnull
        {
            var dictionary = new Dictionary<TKey, LicenseDefinition>(comparer);
            foreach (var definition in this.IdLookup.Values)
            {
                foreach (var key in getKeys(definition))
                {
                    // A key shared by several licenses ends up pointing to whichever definition is
                    // enumerated last.
                    dictionary[key] = definition;
                }
            }

            return dictionary.ToFrozenDictionary(comparer);
        }

        /// <summary>
        /// A mutable accumulator used only while the constructor groups child rows by license id.
        /// </summary>
        private sealed class LicenseLookupBuilder(string code, string title)
        {
            public string Code { get; } = code;
            public string Title { get; } = title;
            public List<PackageVersionId> VersionIds { get; } = [];
            public List<PackageNameId> NameIds { get; } = [];
            public List<string> SpdxCodes { get; } = [];
            public List<HexString> FileHashes { get; } = [];
            public List<string> LicenseUrls { get; } = [];
        }
    }

    /// <summary>
    /// Created on first use through LicLookups.Create and shared by all callers.
    /// </summary>
    private static readonly LazyCached<LicLookups> lookups = new(LicLookups.Create);

    /// <summary>
    /// Each repetition matches an optional " OR ", any number of "(", one code, and any number of
    /// ")". The balancing group c pushes on "(" and pops on ")", so an extra ")" cannot match. The
    /// final conditional fails if any "(" is left open.
    /// </summary>
    [GeneratedRegex(@"^(?>((\s+OR\s+)?(?<c>\()*(?<code>[0-z-_\.]+)(?<-c>\))*)+)(?(c)(?!))$", RegexOptions.CultureInvariant | RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase | RegexOptions.Compiled)]
    private static partial Regex SpdxRegex();
    /// <summary>
    /// Matches a line ending in the word LICENSE or LICENCE, such as "MIT License".
    /// </summary>
    [GeneratedRegex(@"\bLICEN[SC]E$", RegexOptions.CultureInvariant | RegexOptions.Compiled | RegexOptions.IgnoreCase)]
    private static partial Regex LicenseTitleRegex();
    [GeneratedRegex(@"^\s*Copyright\s+(\(c\)|\u00A9)", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant)]
    private static partial Regex CopyrightRegex();
    /// <summary>
    /// Only runs of two or more whitespace chars are replaced, so a single tab stays a tab.
    /// </summary>
    [GeneratedRegex(@"\s{2,}", RegexOptions.Compiled)]
    private static partial Regex WhiteSpaceRegex();

    #endregion

    #region Types

    /// <summary>
    /// Equality and hashing use only Id. Each list is copied into a new array by the collection
    /// expression and wrapped without another copy, so later changes to the builder lists are not
    /// seen.
    /// </summary>
    public sealed class LicenseDefinition(int id, string code, string title, List<PackageVersionId> versionIds, List<PackageNameId> nameIds, List<string> spdxCodes, List<HexString> fileHashes, List<string> licenseUrls)
    {
        public int Id { get; } = id;
        public string Code { get; } = code;
        public string Title { get; } = title;
        public ImmutableArray<PackageVersionId> VersionIds { get; } = ImmutableCollectionsMarshal.AsImmutableArray([.. versionIds]);
        public ImmutableArray<PackageNameId> NameIds { get; } = ImmutableCollectionsMarshal.AsImmutableArray([.. nameIds]);
        public ImmutableArray<string> SpdxCodes { get; } = ImmutableCollectionsMarshal.AsImmutableArray([.. spdxCodes]);
        public ImmutableArray<HexString> FileHashes { get; } = ImmutableCollectionsMarshal.AsImmutableArray([.. fileHashes]);
        public ImmutableArray<string> LicenseUrls { get; } = ImmutableCollectionsMarshal.AsImmutableArray([.. licenseUrls]);

        public override string ToString() => $"{Code} ({Title})";
        public override bool Equals(object? obj) => obj is LicenseDefinition def && this.Id == def.Id;
        public override int GetHashCode() => this.Id.GetHashCode();
    }

    public sealed record FoundLicense(PackageVersionId PUrl, string DetectionTypeCode, LicenseDefinition Definition, byte[]? DetectedHash = null, string? DetectedSpdxCode = null) : IPackageLicenseEntry
    {
        string IPackageLicenseEntry.License_Type => "SPDX";
        string IPackageLicenseEntry.Value_Text => Definition.Code;
    }
    #endregion
}
