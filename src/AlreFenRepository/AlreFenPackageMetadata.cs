using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Privobex.AlreFen.AlreFenRepository
{
    /// <summary>
    /// Contains metadata about a AlreFen package.
    /// </summary>
    public sealed class AlreFenPackageMetadata
    {
        private JObject obj;
        private Lazy<ReadOnlyCollection<AlreFenPackageDependency>> getDependencies;

        internal AlreFenPackageMetadata(JObject obj)
        {
            this.obj = obj;
            // PublicationOnly lets concurrent first readers each parse, and only one result is
            // kept. Exceptions are not cached, so a malformed dependency list throws again on
            // every access.
            this.getDependencies = new Lazy<ReadOnlyCollection<AlreFenPackageDependency>>(this.ReadDependencies, System.Threading.LazyThreadSafetyMode.PublicationOnly);
        }

        /// <summary>
        /// Package name group.
        /// </summary>
        public string Group => NullIfEmpty((string)this.obj.Property("group")) ?? string.Empty;
        /// <summary>
        /// Package name.
        /// </summary>
        public string Name => ((string)this.obj.Property("name")).Trim();
        /// <summary>
        /// Package version.
        /// </summary>
        public AlreFenPackageVersion Version => AlreFenPackageVersion.Parse((string)this.obj.Property("version"));
        /// <summary>
        /// Package title.
        /// </summary>
        public string Title => NullIfEmpty((string)this.obj.Property("title")); 
        /// <summary>
        /// Package description.
        /// </summary>
        public string Description => NullIfEmpty((string)this.obj.Property("description"));
        /// <summary>
        /// Package icon URL.
        /// </summary>
        public string IconUrl => NullIfEmpty((string)this.obj.Property("icon"));
        /// <summary>
        /// Parsed on first access, so a bad "dependencies" entry is only reported here, not when
        /// the metadata is read.
        /// </summary>
        public ReadOnlyCollection<AlreFenPackageDependency> Dependencies => this.getDependencies.Value;

        /// <summary>
        /// Extracts package metadata from the specified package stream.
        /// </summary>
        /// <param name="package">Stream containing package content.</param>
        /// <returns><see cref="AlreFenPackageMetadata"/> instance.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="package"/> is null.</exception>
        /// <exception cref="FormatException">Package metadata is not valid.</exception>
        public static AlreFenPackageMetadata ReadMetadataFromPackage(Stream package)
        {
            if (package == null)
                throw new ArgumentNullException(nameof(package));

            // IsStreamOwner is false so the caller's stream stays open.
            // InstallPackageInternalAsync rewinds that stream and copies and hashes it afterwards.
            using (var zipFile = new ZipFile(package) { IsStreamOwner = false })
            {
                // The manifest must be at the archive root under exactly this name.
                var jsonEntry = zipFile.GetEntry("alrefen.json");
                using (Stream stream = zipFile.GetInputStream(jsonEntry))
                    return ReadMetadata(stream);
            }
        }
        /// <summary>
        /// Extracts package metadata from the specified package stream.
        /// </summary>
        /// <param name="fileName">Name of a file containing package.</param>
        /// <returns><see cref="AlreFenPackageMetadata"/> instance.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="fileName"/> is null or empty.</exception>
        /// <exception cref="FormatException">Package metadata is not valid.</exception>
        public static AlreFenPackageMetadata ReadMetadataFromPackage(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentNullException(nameof(fileName));

            // The file is closed on return; the metadata keeps only the parsed JSON.
            using (var fs = File.OpenRead(fileName))
                return ReadMetadataFromPackage(fs);
        }
        /// <summary>
        /// Returns an instance of <see cref="AlreFenPackageMetadata"/> from a specified JSON string.
        /// </summary>
        /// <param name="metadata">Text reader containing metadata content.</param>
        /// <returns><see cref="AlreFenPackageMetadata"/> instance.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="metadata"/> is null.</exception>
        /// <exception cref="FormatException">Metadata is not valid.</exception>
        public static AlreFenPackageMetadata ReadMetadata(TextReader metadata)
        {
            if (metadata == null)
                throw new ArgumentNullException(nameof(metadata));

            var obj = JObject.Load(new JsonTextReader(metadata));
            // Only name and version are required; every other field may be missing and then reads
            // as null or empty.
            ValidateJson(obj);

            return new AlreFenPackageMetadata(obj);
        }
        /// <summary>
        /// Returns an instance of <see cref="AlreFenPackageMetadata"/> from a specified JSON string.
        /// </summary>
        /// <param name="metadata">Stream containing metadata content.</param>
        /// <returns><see cref="AlreFenPackageMetadata"/> instance.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="metadata"/> is null.</exception>
        /// <exception cref="FormatException">Metadata is not valid.</exception>
        public static AlreFenPackageMetadata ReadMetadata(Stream metadata)
        {
            if (metadata == null)
                throw new ArgumentNullException(nameof(metadata));

            // The reader is not disposed, so the stream stays open for its owner to close.
            return ReadMetadata(new StreamReader(metadata, Encoding.UTF8));
        }

        internal byte[] GetCompactMetadata()
        {
            // Works on a clone so that removing keys leaves Group, Name and Version on this
            // instance readable.
            var obj = (JObject)this.obj.DeepClone();
            // Group, name and version are stored in their own columns, so they are left out of the
            // blob. AlreFenPackageVersionInfo adds group and name back when it reads the blob.
            obj.Remove("group");
            obj.Remove("name");
            obj.Remove("version");

            var ms = new MemoryStream();
            // No byte-order mark, so the stored bytes begin with the JSON text itself.
            var writer = new JsonTextWriter(new StreamWriter(ms, new UTF8Encoding(false)));
            obj.WriteTo(writer);
            // Flushes both the JSON writer and the StreamWriter into ms; without this ToArray
            // could return missing or partial bytes.
            writer.Flush();
            return ms.ToArray();
        }

        private static void ValidateJson(JObject obj)
        {
            // Casting a property to string reads its value. A missing property gives null and
            // fails here just like blank text.
            if (string.IsNullOrWhiteSpace((string)obj.Property("name")))
                throw new FormatException("Missing \"name\" property.");

            if (string.IsNullOrWhiteSpace((string)obj.Property("version")))
                throw new FormatException("Missing \"version\" property.");
        }

        private static string NullIfEmpty(string s)
        {
            // Whitespace-only values count as absent, and other values are trimmed: "  Tools "
            // becomes "Tools".
            if (string.IsNullOrWhiteSpace(s))
                return null;

            return s.Trim();
        }

        private ReadOnlyCollection<AlreFenPackageDependency> ReadDependencies()
        {
            // A missing "dependencies" value, or one that is not an array, gives an empty list
            // rather than an error.
            var dependencies = this.obj.Property("dependencies")?.Value as JArray;
            if (dependencies != null)
            {
                var list = new List<AlreFenPackageDependency>(dependencies.Count);
                foreach (var value in dependencies)
                {
                    string s = (string)value;
                    if (s == null)
                        throw new FormatException("Invalid dependency value; expected string.");

                    // The limit of 3 keeps any further colons inside the version part.
                    // "grp:pkg:1.0" splits into three parts, "grp:pkg" has no version, and
                    // "a:b:c:d" gets the version text "c:d".
                    var parts = s.Split(new[] { ':' }, 3);
                    if (parts.Length < 2)
                        throw new FormatException("Invalid dependency value; expected group:package[:version].");

                    // An empty group or name, as in ":pkg", throws ArgumentNullException from the
                    // constructor rather than FormatException.
                    list.Add(new AlreFenPackageDependency(
                        parts[0],
                        parts[1],
                        AH.NullIf(parts.Length > 2 ? parts[2] : null, "*") != null ? AlreFenPackageVersion.Parse(parts[2]) : null
                    ));
                }

                return list.AsReadOnly();
            }

            return new ReadOnlyCollection<AlreFenPackageDependency>(new AlreFenPackageDependency[0]);
        }
    }
}
