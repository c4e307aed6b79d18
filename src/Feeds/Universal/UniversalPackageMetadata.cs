/*
 * Wraps a package manifest JSON object and exposes its fields as typed metadata. An instance comes
 * either from a database row or from reading a package archive, stream or text reader. For a
 * database row, the group, name and version columns overwrite the manifest values. For a package
 * or reader, the name and version must be present or reading fails. Contents, metacontents and
 * tags are parsed once in the constructor. Dependencies are parsed on first access. Every other
 * property rereads the JSON each time it is read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Executer;
using Privobex.Feeds;
using Privobex.Serialization;
using Privobex.UPack;
using Privobex.UPack.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Privobex.AlreFen.Feeds.Universal
{
    public sealed class UniversalPackageMetadata : IStandardPackageMetadata, IWebhookPackageInfo, IPackageIdentifier
    {
        private readonly JObject obj;
        private readonly Lazy<ReadOnlyCollection<UniversalPackageDependency>> getDependencies;

        /// <summary>
        /// AllowDownloadOverride is set only on this path. The JObject constructor leaves it null.
        /// </summary>
        public UniversalPackageMetadata(Data.Tables.UniversalFeedPackageVersions_Extended p)
            : this(GetObject(p))
        {
            this.AllowDownloadOverride = p.Allow_Indicator;
        }
        internal UniversalPackageMetadata(JObject obj)
        {
            this.obj = obj;
            // With PublicationOnly, concurrent first reads may each run ReadDependencies, and the
            // first result is stored. Exceptions are not cached, so a FormatException is thrown
            // again on every later read.
            this.getDependencies = new Lazy<ReadOnlyCollection<UniversalPackageDependency>>(this.ReadDependencies, LazyThreadSafetyMode.PublicationOnly);
            this.Contents = this.ReadVirtualContent("contents");
            this.Metacontents = this.ReadVirtualContent("metaContents");
            // "tags" may be an array, which is deduplicated ignoring case but not trimmed, or a
            // single string, which becomes one trimmed tag. A missing or blank value gives no
            // tags.
            var tags = (JToken)obj.Property("tags")?.Value;
            if (tags is JArray tarr)
                this.Tags = Array.AsReadOnly(tarr.Select(t => (string)t).Distinct(StringComparer.OrdinalIgnoreCase).ToArray());
            else
            {
                var ts = (string)tags;
                if (!string.IsNullOrWhiteSpace(ts))
                    this.Tags = Array.AsReadOnly(new[] { ts.Trim() });
                else
                    this.Tags = new(PrivobexLib.EmptyArray<string>());
            }
        }

        /// <summary>
        /// Never null: a missing or blank group gives an empty string, and any other value is
        /// trimmed.
        /// </summary>
        public string Group { get { return NullIfEmpty((string)this.obj.Property("group")) ?? string.Empty; } }
        /// <summary>
        /// The ReadMetadata paths check that a name is present before building the object.
        /// </summary>
        public string Name => ((string)this.obj.Property("name")).Trim();
        /// <summary>
        /// The version is parsed again on every read.
        /// </summary>
        public UniversalPackageVersion Version => UniversalPackageVersion.Parse((string)this.obj.Property("version"));
        public string Title => NullIfEmpty((string)this.obj.Property("title"));
        public string Description => NullIfEmpty((string)this.obj.Property("description"));
        public string ShortDescription => NullIfEmpty((string)this.obj.Property("shortDescription"));
        public string IconUrl => NullIfEmpty((string)this.obj.Property("icon"));
        public ReadOnlyCollection<UniversalPackageDependency> Dependencies => this.getDependencies.Value;
        public ReadOnlyCollection<VirtualPackageContent> Contents { get; }
        public ReadOnlyCollection<VirtualPackageContent> Metacontents { get; }
        public ReadOnlyCollection<string> Tags { get; }
        public bool? AllowDownloadOverride { get; }

        /// <summary>
        /// The package type is "upack". An empty group is passed as null, and the version uses its
        /// unique string form.
        /// </summary>
        public PackageVersionId PUrl => new(new PackageNameId("upack", this.Name, AH.NullIf(this.Group, string.Empty)), this.Version.ToUniqueString());

        /// <summary>
        /// Group "tools" with name "cli" gives "tools/cli". With no group, the id is just "cli".
        /// </summary>
        string IWebhookPackageInfo.Id => !string.IsNullOrEmpty(this.Group) ? (this.Group + "/" + this.Name) : this.Name;

        string IPackageIdentifier.Group => this.Group;
        string IPackageIdentifier.Name => this.Name;
        object IPackageIdentifier.Version => this.Version;
        bool IPackageIdentifier.FromConnector => false;
        bool IPackageIdentifier.LocallyStored => true;
        IEnumerable<DeclaredPackageLicense> IStandardPackageMetadata.Licenses => Enumerable.Empty<DeclaredPackageLicense>();

        /// <summary>
        /// leaveOpen is true, so the caller still owns the stream. An archive without an upack.json
        /// entry returns null. Invalid JSON or a missing name or version throws.
        /// </summary>
        public static UniversalPackageMetadata ReadMetadataFromPackage(Stream package)
        {
            if (package == null)
                throw new ArgumentNullException(nameof(package));

            using (var archive = new ZipArchive(package, ZipArchiveMode.Read, true))
            {
                var uproj = archive.GetEntry("upack.json");
                if (uproj == null)
                    return null;

                using var stream = uproj.Open();
                return ReadMetadata(stream);
            }
        }
        /// <summary>
        /// Opens the file read-only and closes it once the metadata has been read.
        /// </summary>
        public static UniversalPackageMetadata ReadMetadataFromPackage(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentNullException(nameof(fileName));

            using var stream = File.OpenRead(fileName);
            return ReadMetadataFromPackage(stream);
        }
        public static UniversalPackageMetadata ReadMetadata(TextReader metadata)
        {
            if (metadata == null)
                throw new ArgumentNullException(nameof(metadata));

            var reader = new JsonTextReader(metadata);
            var obj = JObject.Load(reader);
            // Validation runs before construction, so Name and Version have text on this path.
            ValidateJson(obj);
            return new UniversalPackageMetadata(obj);
        }
        public static UniversalPackageMetadata ReadMetadata(Stream metadata)
        {
            if (metadata == null)
                throw new ArgumentNullException(nameof(metadata));

            return ReadMetadata(new StreamReader(metadata, PrivobexLib.UTF8Encoding));
        }

        /// <summary>
        /// Removes group, name and version from a deep copy, so the wrapped object stays unchanged.
        /// GetObject adds these three back from the row columns.
        /// </summary>
        internal byte[] GetCompactMetadata()
        {
            var clone = (JObject)this.obj.DeepClone();

            clone.Remove("group");
            clone.Remove("name");
            clone.Remove("version");

            var ms = new MemoryStream();
            using (var writer = new JsonTextWriter(new StreamWriter(ms, PrivobexLib.UTF8Encoding)))
            {
                // The writer is disposed before ToArray, so all buffered text reaches the stream.
                // A MemoryStream still returns its bytes after it is closed.
                clone.WriteTo(writer);
                writer.Flush();
            }

            return ms.ToArray();
        }
        /// <summary>
        /// Returns a deep copy, so callers cannot change the wrapped object.
        /// </summary>
        public JObject GetJObject()
        {
            return (JObject)this.obj.DeepClone();
        }

        private static JObject GetObject(Data.Tables.UniversalFeedPackageVersions_Extended p)
        {
            using var ms = new MemoryStream(p.Manifest_Bytes, false);
            using var sr = new StreamReader(ms, PrivobexLib.UTF8Encoding);
            using var reader = new JsonTextReader((sr));
            var obj = JObject.Load(reader);
            // When the group column is empty, any "group" already in the manifest is left as it
            // is. The name and version are always overwritten.
            if (!string.IsNullOrEmpty(p.PackageGroup_Name))
                obj["group"] = p.PackageGroup_Name;
            obj["name"] = p.Package_Name;
            obj["version"] = p.Package_Version;
            return obj;
        }
        /// <summary>
        /// Whitespace-only values count as missing. The version format is not checked here.
        /// </summary>
        private static void ValidateJson(JObject obj)
        {
            if (string.IsNullOrWhiteSpace((string)obj.Property("name")))
                throw new FormatException("Missing \"name\" property.");

            if (string.IsNullOrWhiteSpace((string)obj.Property("version")))
                throw new FormatException("Missing \"version\" property.");
        }
        /// <summary>
        /// "  x " gives "x", and "  " or null gives null.
        /// </summary>
        private static string NullIfEmpty(string s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();
        /// <summary>
        /// A JSON null entry raises FormatException. Parse errors come from
        /// UniversalPackageDependency.Parse. A missing array gives no dependencies.
        /// </summary>
        private System.Collections.ObjectModel.ReadOnlyCollection<UniversalPackageDependency> ReadDependencies()
        {
            if (this.obj.Property("dependencies")?.Value is JArray array)
            {
                var dependencies = new List<UniversalPackageDependency>(array.Count);
                foreach (var token in array)
                {
                    var value = (string)token;
                    if (value == null)
                        throw new FormatException("Invalid dependency value; expected string.");

                    dependencies.Add(UniversalPackageDependency.Parse(value));
                }

                return dependencies.AsReadOnly();
            }
            else
                return Array.AsReadOnly(PrivobexLib.EmptyArray<UniversalPackageDependency>());
        }
        /// <summary>
        /// Object entries and string entries become contents. Any other token, such as a number,
        /// null or nested array, is skipped without error.
        /// </summary>
        private ReadOnlyCollection<VirtualPackageContent> ReadVirtualContent(string propertyName)
        {
            if (this.obj.Property(propertyName)?.Value is JArray array)
            {
                var contents = new List<VirtualPackageContent>(array.Count);
                foreach (var token in array)
                {
                    if (token is JObject jobj)
                        contents.Add(new(jobj));
                    else if (token is JValue jv && jv.Type == JTokenType.String)
                        contents.Add(new(jv.Value<string>()));
                }
                return contents.AsReadOnly();
            }
            else
                return Array.AsReadOnly(PrivobexLib.EmptyArray<VirtualPackageContent>());
        }

        /// <summary>
        /// Looks up the name ignoring case and returns its value as a string. A missing property
        /// gives PrivobexLib.NullTask.
        /// </summary>
        Task<object> IWebhookPackageInfo.GetPropertyAsync(string name, CancellationToken cancellationToken)
        {
            return this.obj.TryGetValue(name, StringComparison.OrdinalIgnoreCase, out var value)
                ? Task.FromResult((object)value.Value<string>())
                : PrivobexLib.NullTask;
        }
    }
}
