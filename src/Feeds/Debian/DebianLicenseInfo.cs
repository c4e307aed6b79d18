using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Privobex.AlreFen.Feeds.Debian;

/// <summary>
/// Represents license information parsed from debian/copyright file.
/// </summary>
[Undisclosed]
public sealed class DebianLicenseInfo
{
    public DebianLicenseInfo(
        HeaderInfo header,
        List<LicenseDefinition> licenseDefinitions,
        List<FilesInfo> files
    )
    {
        this.Header = header;
        this.LicenseDefinitions = licenseDefinitions.AsReadOnly();
        this.Files = files.AsReadOnly();
    }

    public HeaderInfo Header { get; }
    public IReadOnlyList<LicenseDefinition> LicenseDefinitions { get; }
    public IReadOnlyList<FilesInfo> Files { get; }
    /// <summary>
    /// Each Files entry contributes its alternatives, with a single-license entry counting as one
    /// alternative of one name, and CombineLicenseInfo folds them pairwise. For example, files
    /// under "A or B" and "C" give {A, C} and {B, C}. Aggregate has no seed, so an empty Files list
    /// throws; Read returns null rather than build such an instance.
    /// </summary>
    public IEnumerable<IEnumerable<string>> Combined
    {
        get
        {
            return this.Files.Select(
                f => (f.License.Name != null)
                    ? (IEnumerable<IEnumerable<string>>)new[] { new[] { f.License.Name } }
                    : f.License.Alternatives!.Select(
                        a1 => a1.Select(a2 => a2.Name)
                    )
            ).Aggregate(LicenseInfo.CombineLicenseInfo);
        }
    }

    public static DebianLicenseInfo? Read(Stream packageStream)
    {
        var (dataReader, controlReader) = ArReader.Read(packageStream);
        // Both archive readers are disposed on every exit, including the early returns inside the
        // loop.
        using (dataReader)
        using (controlReader)
        {
            while (dataReader.MoveToNextEntry())
            {
                if (dataReader.Entry.Key == "./copyright")
                {
                    using var reader = new DebianControlReader(dataReader.OpenEntryStream());
                    if (!reader.MoveNext())
                        return null;

                    var header = new HeaderInfo(reader.Current);
                    var licenseDefinitions = new List<LicenseDefinition>();
                    var files = new List<FilesInfo>();

                    while (reader.MoveNext())
                    {
                        // A paragraph with neither Files nor License goes to LicenseDefinition and
                        // throws there.
                        if (reader.Current.ContainsKey("Files"))
                            files.Add(new(reader.Current));
                        else
                            licenseDefinitions.Add(new(reader.Current));
                    }

                    if (files.Count == 0)
                        return null;

                    return new(header, licenseDefinitions, files);
                }
            }
        }

        return null;
    }

    public sealed class LicenseInfo
    {
        private LicenseInfo(string name, string? body)
        {
            this.Name = name;
            this.Body = body;
        }
        /// <summary>
        /// This form leaves Name unassigned, so a null Name marks an expression and tells Combined
        /// to read Alternatives instead.
        /// </summary>
        private LicenseInfo(IReadOnlyList<IReadOnlyList<LicenseInfo>> alternatives)
        {
            this.Alternatives = alternatives;
        }

        internal static LicenseInfo Parse(string license)
        {
            if (string.IsNullOrWhiteSpace(license))
                throw new InvalidDataException("Invalid license specification.");

            // Text after the first newline becomes Body and the whole first line becomes Name, so
            // a first line "A or B" followed by a body is not split into alternatives.
            string[] parts = license.Split(['\n'], 2);
            if (parts.Length == 2)
                return new LicenseInfo(parts[0], parts[1]);

            string[] words = parts[0].Split([' ']);
            if (words.Length == 1)
                return new(words[0], null);

            return new(ParseAlternatives(words));
        }
        internal static LicenseInfo? TryParse(string? license)
        {
            if (string.IsNullOrWhiteSpace(license))
                return null;
            return Parse(license);
        }

        private static IReadOnlyList<IReadOnlyList<LicenseInfo>> ParseAlternatives(string[] words)
        {
            // A valid expression alternates names and operators, so its word count is odd: "A or
            // B" has 3 words, while "A or" has 2 and is rejected.
            if ((words.Length % 2) != 1)
                throw new InvalidDataException("Invalid license specification.");
            for (int i = 1; i < words.Length; i += 2)
            {
                if ((words[i] != "and") && (words[i] != "or"))
                    throw new InvalidDataException("Invalid license specification.");
            }

            var andSets = new List<ArraySegment<string>>();
            int start = 0;
            for (int i = 1; i < words.Length; i += 2)
            {
                // An "and" whose preceding word ends in a comma binds loosest and splits the
                // expression into groups, while a plain "and" binds tighter than "or" and stays
                // inside its case.
                if ((words[i] == "and") && words[i - 1].EndsWith(","))
                {
                    // The comma is trimmed in place so the name stored in the segment has no
                    // trailing comma.
                    words[i - 1] = words[i - 1][..^1];
                    andSets.Add(new(words, start, i - start));
                    start = i + 1;
                }
            }
            andSets.Add(new(words, start, words.Length - start));

            var distinctWords = new List<List<ArraySegment<string>>>();
            foreach (var andSet in andSets)
            {
                List<ArraySegment<string>> cases = [];
                start = 0;
                for (int i = 1; i < andSet.Count; i += 2)
                {
                    // Within each comma-separated group, "or" splits the cases, so "A and B or C"
                    // gives the cases [A and B] and [C].
                    if (andSet[i] == "or")
                    {
                        cases.Add(new(andSet.Array!, andSet.Offset + start, i - start));
                        start = i + 1;
                    }
                }
                cases.Add(new ArraySegment<string>(andSet.Array!, andSet.Offset + start, andSet.Count - start));
                distinctWords.Add(cases);
            }

            IEnumerable<IEnumerable<string>>? combined = null;
            foreach (var collection in distinctWords)
            {
                // Even positions of a case hold the names and odd positions the plain "and" words,
                // so [A and B] becomes {A, B}, and Distinct turns "A and A" into {A}.
                var caseWords = collection.Select(s => s.Where((_, i) => (i % 2) == 0).Distinct());
                if (combined == null)
                    combined = caseWords;
                else
                    combined = CombineLicenseInfo(combined, caseWords);
            }

            // For example, "A or B, and C" gives the groups [A or B] and [C], which are crossed
            // into the alternatives [A, C] and [B, C].
            return Array.AsReadOnly(
                combined!.Select(
                    l => (IReadOnlyList<LicenseInfo>)Array.AsReadOnly(l.Select(s => new LicenseInfo(s, null)).ToArray())
                ).ToArray()
            );
        }
        /// <summary>
        /// Pairs every set of a with every set of b and unions each pair into a sorted set, so 2
        /// sets and 3 sets give 6 unions before Distinct.
        /// </summary>
        internal static IEnumerable<IEnumerable<string>> CombineLicenseInfo(IEnumerable<IEnumerable<string>> a, IEnumerable<IEnumerable<string>> b)
        {
            return a.SelectMany(a1 => b.Select(b1 => a1.Union(b1).ToSortedSet())).Distinct();
        }


        public string Name { get; }
        public string? Body { get; }
        public IReadOnlyList<IReadOnlyList<LicenseInfo>>? Alternatives { get; }
    }
    public sealed class HeaderInfo
    {
        internal HeaderInfo(IReadOnlyDictionary<string, string> paragraph)
        {
            if (!paragraph.ContainsKey("Format"))
                throw new InvalidDataException("Invalid Debian license information file");
            if (paragraph["Format"] != "https://www.debian.org/doc/packaging-manuals/copyright-format/1.0/" &&
                paragraph["Format"] != "http://www.debian.org/doc/packaging-manuals/copyright-format/1.0/")
                throw new InvalidDataException("Invalid Debian license information file");

            this.UpstreamName = paragraph.GetValueOrDefault("Upstream-Name");
            this.UpstreamContact = paragraph.GetValueOrDefault("Upstream-Contact");
            this.Source = paragraph.GetValueOrDefault("Source");
            this.Disclaimer = paragraph.GetValueOrDefault("Disclaimer");
            this.Comment = paragraph.GetValueOrDefault("Comment");
            // License is optional in the header, so TryParse turns a missing or blank value into
            // null instead of throwing.
            this.License = LicenseInfo.TryParse(paragraph.GetValueOrDefault("License"));
            this.Copyright = paragraph.GetValueOrDefault("Copyright");
        }

        public string? UpstreamName { get; }
        public string? UpstreamContact { get; }
        public string? Source { get; }
        public string? Disclaimer { get; }
        public string? Comment { get; }
        public LicenseInfo? License { get; }
        public string? Copyright { get; }
    }
    public sealed class LicenseDefinition
    {
        internal LicenseDefinition(IReadOnlyDictionary<string, string> paragraph)
        {
            if (!paragraph.ContainsKey("License"))
                throw new InvalidDataException("Invalid Debian license information file");

            this.License = LicenseInfo.Parse(paragraph["License"]);
            this.Comment = paragraph.GetValueOrDefault("Comment");
        }

        public LicenseInfo License { get; }
        public string? Comment { get; }
    }
    public sealed class FilesInfo
    {
        internal FilesInfo(IReadOnlyDictionary<string, string> paragraph)
        {
            if (!paragraph.ContainsKey("Files") || !paragraph.ContainsKey("Copyright") || !paragraph.ContainsKey("License"))
                throw new InvalidDataException("Invalid Debian license information file");

            this.Mask = paragraph["Files"];
            this.Copyright = paragraph["Copyright"];
            this.License = LicenseInfo.Parse(paragraph["License"]);
            this.Comment = paragraph.GetValueOrDefault("Comment");
        }

        public string Mask { get; }
        public string Copyright { get; }
        public LicenseInfo License { get; }
        public string? Comment { get; }
    }
}
