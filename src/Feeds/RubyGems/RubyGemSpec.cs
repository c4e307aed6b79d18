/*
 * Models a Ruby gem specification and builds it from either of two encodings. The YAML path starts
 * in ReadAndParseMetadataFromPackage or ReadMetadataFromDataRow, which reach ReadCompressedYaml.
 * That method gunzips the text, strips tags before quoted strings, loads a YamlStream, and hands
 * it to the YAML constructor. The constructor decodes !binary scalars and reads fields through the
 * file-local lookup helpers. The Marshal path goes through SpecificationConverter: LoadRaw turns a
 * positional field list into the list constructor's input, and DumpRaw writes the same positions
 * back out. WriteCompressed deflates that dump.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Text.RegularExpressions;
using ICSharpCode.SharpZipLib.Tar;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using Privobex.AlreFen.Licenses;
using YamlDotNet.RepresentationModel;

#nullable enable

namespace Privobex.AlreFen.Feeds.RubyGems
{
    public sealed partial class RubyGemSpec : IPackageManifest<RubyGemSpec>
    {
        /// <summary>
        /// Shared converter that maps the Ruby class name Gem::Specification to RubyGemSpec;
        /// WriteCompressed passes it to RubyMarshal.Serialize.
        /// </summary>
        internal static readonly IRubyRawDumpConverter Marshaller = new SpecificationConverter();

        /// <summary>
        /// Set only by the Marshal constructor from index 16. DumpRaw prefers it and otherwise
        /// derives the value from Platform, so a YAML-loaded spec parses its platform only when
        /// dumped.
        /// </summary>
        private readonly RubyGemPlatform? parsedPlatform;

        /// <summary>
        /// Indices follow the order DumpRaw writes. Indices 0 to 8 are read and cast directly, so
        /// they must be present with the expected types. Index 9 onward goes through TryIndex, so a
        /// shorter list yields null or empty values. Index 15 is not read.
        /// </summary>
        private RubyGemSpec(IReadOnlyList<object?> marshaled)
        {
            ArgumentNullException.ThrowIfNull(marshaled);

            this.RubyGemsVersion = marshaled[0]!.ToString();
            this.SpecificationVersion = (int)marshaled[1]!;
            this.Name = marshaled[2]!.ToString()!;
            this.Version = new((RubyGemVersion)marshaled[3]!);
            this.CreatedDate = (DateTimeOffset)marshaled[4]!;
            this.Summary = marshaled[5]?.ToString();
            this.RequiredRubyVersion = (RubyGemRequirement)marshaled[6]!;
            this.RequiredRubyGemsVersion = (RubyGemRequirement)marshaled[7]!;
            this.Platform = AH.CoalesceString(marshaled[8]?.ToString(), "ruby");
            // EnsureSequence turns null into an empty list and wraps a lone value. Cast throws if
            // any element is not a RubyGemDependency.
            this.Dependencies = EnsureSequence(TryIndex(marshaled, 9)).Cast<RubyGemDependency>().ToArray().AsReadOnly();
            this.RubyForgeProject = TryIndex(marshaled, 10)?.ToString();
            // Email skips null elements, so a two-element list holding one null gives one entry;
            // Authors and Licenses apply no such filter.
            this.Email = (EnsureSequence(TryIndex(marshaled, 11)).Where(e => e != null).Select(e => e!.ToString()!).ToArray() ?? []).AsReadOnly();
            this.Authors = (EnsureSequence(TryIndex(marshaled, 12)).Select(a => a!.ToString()!).ToArray() ?? []).AsReadOnly();
            this.Description = TryIndex(marshaled, 13)?.ToString();
            this.Homepage = TryIndex(marshaled, 14)?.ToString();
            this.parsedPlatform = TryIndex(marshaled, 16) as RubyGemPlatform;
            this.Licenses = (EnsureSequence(TryIndex(marshaled, 17)).Select(l => l!.ToString()!).ToArray() ?? []).AsReadOnly();
            // Index 18, when present, must be a read-only dictionary. Keys and values are
            // stringified, and null values stay null. The resulting dictionary uses the default,
            // case-sensitive string comparer.
            this.Metadata = ((IReadOnlyDictionary<object?, object?>?)TryIndex(marshaled, 18))?.ToDictionary(p => p.Key!.ToString()!, b => b.Value?.ToString()).AsReadOnly() ?? new Dictionary<string, string?>().AsReadOnly();
        }

        /// <summary>
        /// The root of the first document must be a mapping, or the cast throws. Binary decoding
        /// runs before any field is read, so later Scalar calls see decoded text.
        /// </summary>
        private RubyGemSpec(YamlStream yaml)
        {
            var document = (YamlMappingNode)yaml.Documents.First().RootNode;
            document.Accept(new YamlBinaryDecoder());
            this.Name = document.Scalar("name") ?? throw new InvalidPackageException("Missing gem name");
            // The version sits one level down, as a mapping named version with its own version
            // scalar.
            this.Version = PackageVersion<RubyGemVersion>.Parse(document.Mapping("version")?.Scalar("version") ?? throw new InvalidPackageException("Missing gem version"), null);
            this.Platform = AH.CoalesceString(document.Scalar("platform"), "ruby");
            this.Authors = document.Sequence("authors").Select(a => a.ToString()!).ToArray().AsReadOnly();
            // A missing or blank date falls back to the current time, so two loads of the same
            // dateless spec give different CreatedDate values.
            this.CreatedDate = string.IsNullOrWhiteSpace(document.Scalar("date")) ? DateTimeOffset.Now : DateTimeOffset.Parse(document.Scalar("date")!);
            this.Description = document.Scalar("description");
            this.Homepage = document.Scalar("homepage");
            // Unlike the Marshal path, a missing summary becomes an empty string rather than null.
            this.Summary = document.Scalar("summary") ?? "";
            this.RubyForgeProject = document.Scalar("rubyforge_project");
            this.RubyGemsVersion = document.Scalar("rubygems_version");
            // The value is required and goes through int.Parse, so non-numeric text throws
            // FormatException.
            this.SpecificationVersion = int.Parse(document.Scalar("specification_version") ?? throw new InvalidPackageException("Missing gem specification version"));
            this.RequiredRubyGemsVersion = ReadRequirements(document.Mapping("required_rubygems_version"));
            this.RequiredRubyVersion = ReadRequirements(document.Mapping("required_ruby_version"));
            this.Licenses = document.Sequence("licenses").Select(a => a.ToString()!).ToArray().AsReadOnly();
            this.Email = document.Sequence("email").Select(a => a.ToString()!).ToArray().AsReadOnly();
            this.Metadata = document.Mapping("metadata")?.ToDictionary(n => n.Key.ToString()!, n => n.Value?.ToString()).AsReadOnly() ?? new Dictionary<string, string?>().AsReadOnly();
            var deps = new List<RubyGemDependency>();
            // Non-mapping entries are ignored. The type must read exactly ":runtime" or
            // ":development", or the entry is skipped. Entries without a usable requirement are
            // skipped too, while a missing name throws. Prerelease is true only for the text
            // "true" in any case.
            foreach (var dependency in document.Sequence("dependencies").OfType<YamlMappingNode>())
            {
                var type = dependency.Scalar("type");
                if (type != ":runtime" && type != ":development")
                    continue;
                var req = dependency.Mapping("requirement");
                if (req == null)
                    continue;
                var requirement = ReadRequirements(req);
                if (requirement == null)
                    continue;
                deps.Add(new RubyGemDependency(dependency.Scalar("name") ?? throw new InvalidPackageException("Missing gem dependency name"), type == ":runtime" ? RubyGemDependencyType.Runtime : RubyGemDependencyType.Development, string.Equals(dependency.Scalar("prerelease"), "true", StringComparison.OrdinalIgnoreCase), requirement));
            }

            this.Dependencies = deps.AsReadOnly();
        }

        /// <summary>
        /// The platform qualifier is left out only when Platform is null or whitespace.
        /// </summary>
        public PackageVersionId PUrl => new(
            new PackageNameId(FeedType.RubyGems, this.Name, null),
            this.Version.ToString(),
            string.IsNullOrWhiteSpace(this.Platform) ? null : (string)new PUrlQualifier("platform=" + this.Platform)
        );

        public string Name { get; }
        public PackageVersion<RubyGemVersion> Version { get; }
        public string Platform { get; }
        public ReadOnlyCollection<string> Authors { get; }
        public DateTimeOffset CreatedDate { get; }
        public string? Description { get; }
        public string? Homepage { get; }
        public string? Summary { get; }
        public string? RubyForgeProject { get; }
        public string? RubyGemsVersion { get; }
        public int SpecificationVersion { get; }
        public RubyGemRequirement? RequiredRubyGemsVersion { get; }
        public RubyGemRequirement? RequiredRubyVersion { get; }
        public ReadOnlyCollection<string> Email { get; }
        public ReadOnlyCollection<string> Licenses { get; }
        public ReadOnlyCollection<RubyGemDependency> Dependencies { get; }
        public IReadOnlyDictionary<string, string?> Metadata { get; }

        /// <summary>
        /// Both filters run lazily over Dependencies each time they are enumerated.
        /// </summary>
        public IEnumerable<RubyGemDependency> RuntimeDependencies => this.Dependencies.Where(d => d.DependencyType == RubyGemDependencyType.Runtime);
        public IEnumerable<RubyGemDependency> DevelopmentDependencies => this.Dependencies.Where(d => d.DependencyType == RubyGemDependencyType.Development);
        /// <summary>
        /// Stays null unless the byte-array overload of ReadCompressedYaml assigns it.
        /// </summary>
        public bool? AllowDownloadOverride { get; private set; }

        public PackageLicenseDeclaration LicenseDeclaration
        {
            get
            {
                if (this.Licenses.Count > 0)
                {
                    return new PackageLicenseDeclaration.Spdx([.. this.Licenses]);
                }
                else
                {
                    return new PackageLicenseDeclaration.None();
                }
            }
        }

        public static RubyGemSpec ReadMetadataFromDataRow(Data.IPackageVersionTable row)
        {
            // The stored manifest bytes are gzip-compressed YAML; true is recorded as
            // AllowDownloadOverride.
            return ReadCompressedYaml(row.Manifest_Bytes, true);
        }

        /// <summary>
        /// Walks the tar entries in order and stops at the first metadata.gz. It returns the parsed
        /// spec together with the compressed bytes, which are in the form the byte-array
        /// ReadCompressedYaml accepts. IsStreamOwner set to false leaves packageStream open.
        /// </summary>
        public static (RubyGemSpec, byte[]) ReadAndParseMetadataFromPackage(Stream packageStream, PackageInstallContext context)
        {
            using var output = new MemoryStream();
            using (var tarStream = new TarInputStream(packageStream, PrivobexLib.UTF8Encoding) { IsStreamOwner = false })
            {
                var entry = tarStream.GetNextEntry();
                while (entry != null)
                {
                    if (entry.Name == "metadata.gz")
                    {
                        // TarInputStream reads only the current entry's data, so this copies just
                        // the metadata.gz contents.
                        tarStream.CopyTo(output);
                        var manifestBytes = output.ToArray();
                        return (ReadCompressedYaml(manifestBytes, true), manifestBytes);
                    }

                    entry = tarStream.GetNextEntry();
                }

            }

            // Reached when the archive ends without a metadata.gz entry.
            throw new InvalidPackageException("metadata.gz was not found in the gem.");
        }

        /// <summary>
        /// Known names match in any case via ToLowerInvariant. Other names look up Metadata with
        /// the original casing. Authors comes back as a collection, licenses and email as ",
        /// "-joined text, and specification_version as a boxed int. The method returns false
        /// whenever the value is null, such as an absent description.
        /// </summary>
        public bool TryGetProperty(string name, [MaybeNullWhen(false)] out object? value)
        {
            value = name.ToLowerInvariant() switch
            {
                "name" => this.Name,
                "version" => this.Version.ToString(),
                "authors" => this.Authors,
                "date" => this.CreatedDate.ToString(),
                "description" => this.Description,
                "summary" => this.Summary,
                "rubyforge_project" => this.RubyForgeProject,
                "rubygems_version" => this.RubyGemsVersion,
                "specification_version" => this.SpecificationVersion,
                "required_rubygems_version" => this.RequiredRubyGemsVersion?.ToString(),
                "required_ruby_version" => this.RequiredRubyVersion?.ToString(),
                "licenses" => string.Join(", ", this.Licenses),
                "email" => string.Join(", ", this.Email),
                _ => this.Metadata.GetValueOrDefault(name),
            };

            return value != null;
        }

        internal static RubyGemSpec ReadCompressedYaml(byte[] rawData, bool? allow)
        {
            // A non-writable MemoryStream over the caller's array.
            using var input = new MemoryStream(rawData, false);
            var result = ReadCompressedYaml(input);
            result.AllowDownloadOverride = allow;
            return result;
        }

        internal static RubyGemSpec ReadCompressedYaml(Stream stream)
        {
            // leaveOpen is true, so disposing the gzip stream does not close the caller's stream.
            using var gzipStream = new GZipStream(stream, CompressionMode.Decompress, true);
            using var reader = new StreamReader(gzipStream);
            var yamlStr = reader.ReadToEnd();

            // Drops a "!" and any whitespace before a quote while keeping the quote, so "key: !
            // 'text'" becomes "key: 'text'".
            yamlStr = RubbishTagReplacerRegex().Replace(yamlStr, @"$1");

            using var yamlLReader = new StringReader(yamlStr);
            var yaml = new YamlStream();

            yaml.Load(yamlLReader);
            return new RubyGemSpec(yaml);
        }


        /// <summary>
        /// Writes zlib-deflated Marshal data. Disposing the deflater finishes the compressed output
        /// before returning, and IsStreamOwner set to false keeps the caller's stream open.
        /// </summary>
        public void WriteCompressed(Stream stream)
        {
            ArgumentNullException.ThrowIfNull(stream);

            using (var deflateStream = new DeflaterOutputStream(stream) { IsStreamOwner = false })
            {
                RubyMarshal.Serialize(this, deflateStream, Marshaller);
            }
        }

        private static object? TryIndex(IReadOnlyList<object?> list, int index) => index < list.Count ? list[index] : null;
        /// <summary>
        /// A string counts as one value here, because IEnumerable&lt;char&gt; is not an
        /// IEnumerable&lt;object?&gt;, so "MIT" becomes a one-element list.
        /// </summary>
        private static IEnumerable<object?> EnsureSequence(object? obj)
        {
            if (obj == null)
                return [];
            if (obj is IEnumerable<object?> sequence)
                return sequence;
            return [obj];
        }

        /// <summary>
        /// Each requirements entry must be a two-item sequence: an operator scalar and a mapping
        /// with a non-empty version. Anything else, or a null from TryCreate, is skipped. With no
        /// survivors the result is null, with one it is that requirement, and with several it is
        /// their combination, which may itself be null.
        /// </summary>
        private static RubyGemRequirement? ReadRequirements(YamlMappingNode? node)
        {
            if (node == null)
                return null;

            var requirements = new List<RubyGemRequirement>();
            foreach (var sequenceNode in node.Sequence("requirements"))
            {
                if ((sequenceNode as YamlSequenceNode)?.ToList() is not [YamlScalarNode { Value: var condition }, YamlMappingNode versionMapping])
                    continue;
                var version = versionMapping.Scalar("version");
                if (string.IsNullOrEmpty(version))
                    continue;
                var req = RubyGemRequirement.TryCreate(condition, RubyGemVersion.Parse(version));
                if (req != null)
                    requirements.Add(req);
            }

            RubyGemRequirement? requirement = null;
            if (requirements.Count == 1)
                requirement = requirements[0];
            else if (requirements.Count > 1)
                requirement = RubyGemRequirement.TryCreate(requirements);
            return requirement;
        }

        private RubyGemPlatform? GetParsedPlatform()
        {
            // "ruby" in any case, or a blank value, means no specific platform, so null is
            // returned.
            return string.IsNullOrWhiteSpace(this.Platform) || string.Equals(this.Platform, "ruby", StringComparison.OrdinalIgnoreCase)
                ? null
                : RubyGemPlatform.Parse(this.Platform);
        }

        /// <summary>
        /// Group 1 captures the opening quote so the replacement keeps it.
        /// </summary>
        [GeneratedRegex(@"!\s*(?<1>['""])", RegexOptions.Compiled | RegexOptions.ExplicitCapture)]
        private static partial Regex RubbishTagReplacerRegex();

        private sealed class SpecificationConverter : IRubyRawDumpConverter
        {
            public string ClassName => "Gem::Specification";
            public Type ManagedType { get; } = typeof(RubyGemSpec);

            /// <summary>
            /// Builds a 19-element array in the positional order the list constructor reads, with a
            /// literal true at index 15. It passes converters for the nested version, requirement,
            /// dependency and platform types.
            /// </summary>
            public byte[] DumpRaw(object value, IDictionary<string, object?> variables)
            {
                // https://github.com/rubygems/rubygems/blob/master/lib/rubygems/specification.rb#L3446
                using var output = new MemoryStream();
                var spec = (RubyGemSpec)value;
                RubyMarshal.Serialize(new object?[]
                {
                    spec.RubyGemsVersion,
                    spec.SpecificationVersion,
                    spec.Name,
                    spec.Version?.ParsedVersion,
                    spec.CreatedDate,
                    spec.Summary,
                    spec.RequiredRubyVersion,
                    spec.RequiredRubyGemsVersion,
                    spec.Platform,
                    spec.Dependencies,
                    spec.RubyForgeProject,
                    spec.Email,
                    spec.Authors,
                    spec.Description,
                    spec.Homepage,
                    true,
                    spec.parsedPlatform ?? spec.GetParsedPlatform(),
                    spec.Licenses,
                    spec.Metadata.ToDictionary(p => (object?)p.Key, p => (object?)p.Value)
                }, output, RubyGemVersionConverter.Instance, RubyGemRequirement.Marshaller, RubyGemDependency.Marshaller, RubyGemPlatform.Marshaller);
                return output.ToArray();
            }

            public object LoadRaw(byte[] data, IReadOnlyDictionary<string, object?> variables)
            {
                using var mem = new MemoryStream(data, false);
                // The deserialized root must be a read-only list, or the cast throws.
                var fields = (IReadOnlyList<object?>)RubyMarshal.Deserialize(mem, RubyGemVersionConverter.Instance, RubyGemRequirement.Marshaller, RubyGemDependency.Marshaller, RubyGemPlatform.Marshaller);
                return new RubyGemSpec(fields);
            }
        }
        private sealed class YamlBinaryDecoder : YamlVisitorBase
        {
            public override void Visit(YamlScalarNode scalar)
            {
                // Base64 scalars tagged !binary become UTF-8 text with no tag. Invalid Base64
                // throws FormatException.
                if (scalar.Tag == "!binary")
                {
                    scalar.Tag = (string?)null;
                    scalar.Value = PrivobexLib.UTF8Encoding.GetString(Convert.FromBase64String(scalar.Value!));
                }

                base.Visit(scalar);
            }
        }
    }

    /// <summary>
    /// Each helper scans the mapping's children linearly, matching scalar keys by ordinal equality.
    /// Scalar and Mapping return null when the first matching key holds a value of another node
    /// kind. Sequence keeps scanning past such a key and returns an empty list if no sequence is
    /// found.
    /// </summary>
    static file class YamlExtensions
    {
        public static string? Scalar(this YamlMappingNode node, string key)
        {
            foreach (var n in node.Children)
            {
                if (n.Key is YamlScalarNode { Value: var nodeKey } && nodeKey == key)
                {
                    return (n.Value as YamlScalarNode)?.Value;
                }
            }

            return null;
        }

        public static IEnumerable<YamlNode> Sequence(this YamlMappingNode node, string key)
        {
            foreach (var n in node.Children)
            {
                if (n.Key is YamlScalarNode { Value: var nodeKey } && nodeKey == key && n.Value is YamlSequenceNode seq)
                {
                    return seq;
                }
            }

            return [];
        }

        public static YamlMappingNode? Mapping(this YamlMappingNode node, string key)
        {
            foreach (var n in node.Children)
            {
                if (n.Key is YamlScalarNode { Value: var nodeKey } && nodeKey == key)
                {
                    return n.Value as YamlMappingNode;
                }
            }

            return null;
        }
    }
}
