/*
 * Parses a Docker or OCI image manifest from raw bytes once, in the constructor, and exposes its
 * schema version, media type, layers, config or sub-images. The raw bytes are kept unchanged for
 * saving and copying. The SHA-256 digest is computed over a form with any signatures property
 * removed. The Load overloads only gather their input into a byte array before calling the
 * constructor.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

#nullable enable

namespace Privobex.AlreFen.Feeds.Docker
{
    public sealed class DockerManifest
    {
        /// <summary>
        /// Owned by this instance: GetRawBytes hands out copies, so callers cannot change the bytes
        /// that Save writes and that the digest is computed from.
        /// </summary>
        private readonly byte[] rawManifest;

        public DockerManifest(byte[] rawManifest)
        {
            this.rawManifest = rawManifest ?? throw new ArgumentNullException(nameof(rawManifest));

            using var jsonReader = new JsonTextReader(new StreamReader(new MemoryStream(this.rawManifest, false), PrivobexLib.UTF8Encoding));
            var manifestObject = JObject.Load(jsonReader);
            var schemaVersion = this.SchemaVersion = (int)manifestObject.Property("schemaVersion")!;
            // Reads any version below 2 as the v1 layout. The media type depends on whether
            // signatures exist; for example, a signed v1 manifest gets the v1+prettyjws type.
            if (schemaVersion < 2)
            {
                this.Name = ((string?)manifestObject.Property("name"));
                this.Tag = ((string?)manifestObject.Property("tag"));
                this.MediaType = "application/vnd.docker.distribution.manifest.v1+" + (manifestObject.Property("signatures") != null ? "prettyjws" : "json");

                var fsLayerArr = (JArray?)(JContainer?)manifestObject.Property("fsLayers")?.Value;
                DockerLayer[] dockerLayers;

                if (fsLayerArr == null || fsLayerArr.Count == 0)
                {
                    dockerLayers = Array.Empty<DockerLayer>();
                }
                else
                {
                    dockerLayers = new DockerLayer[fsLayerArr.Count];
                    for (int i = 0; i < dockerLayers.Length; i++)
                    {
                        var blobSum = (string?)fsLayerArr[i].Value<JObject>()!.Property("blobSum");
                        // v1 entries carry only blobSum, so every layer gets the same rootfs media
                        // type and no size.
                        dockerLayers[i] = new DockerLayer("application/vnd.docker.container.image.rootfs.diff+x-gtar", DockerDigest.Parse(blobSum), null, Array.Empty<string>());
                    }
                }

                this.Layers = Array.AsReadOnly(dockerLayers);
            }
            else if (schemaVersion == 2)
            {
                this.MediaType = (string)manifestObject.Property("mediaType")!;

                // A manifest list or an OCI index fills SubImages and leaves Layers and Config
                // null.
                if (this.MediaType == "application/vnd.docker.distribution.manifest.list.v2+json" || this.MediaType == "application/vnd.oci.image.index.v1+json")
                {
                    this.SubImages = Array.AsReadOnly(
                        manifestObject.Property("manifests")!.Value.Values<JObject>().Select(DockerSubImage.Parse).ToArray()
                    );
                }
                else if (manifestObject.Property("layers")?.Value is JArray layersArray && layersArray.Count > 0)
                {
                    this.Config = DockerLayer.Parse(manifestObject.Property("config")!.Value.Value<JObject>());

                    var layers = new DockerLayer[layersArray.Count];
                    for (int i = 0; i < layers.Length; i++)
                    {
                        layers[i] = DockerLayer.Parse(layersArray[i].Value<JObject>());
                    }

                    this.Layers = Array.AsReadOnly(layers);
                }
            }
            else
            {
                throw DockerException.ManifestInvalid("manifest invalid");
            }
        }

        public int SchemaVersion { get; }
        public string? Name { get; }
        public string? Tag { get; }
        public string? MediaType { get; }
        public ReadOnlyCollection<DockerSubImage>? SubImages { get; }
        public ReadOnlyCollection<DockerLayer>? Layers { get; }
        public DockerLayer? Config { get; }
        /// <summary>
        /// True only when there are no layers and at least one sub-image, so a list with zero
        /// entries is not counted as fat.
        /// </summary>
        public bool IsFatManifest => (this.Layers?.Count ?? 0) == 0 && this.SubImages?.Count > 0;

        public static DockerManifest Load(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));

            // Reads the stream into memory from its current position to its end; the stream itself
            // is not disposed.
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return new DockerManifest(ms.ToArray());
            }
        }
        public static DockerManifest Load(TextReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));

            using (var ms = new MemoryStream())
            {
                // leaveOpen keeps the memory stream usable after the writer is disposed. That
                // disposal also flushes the re-encoded UTF-8 bytes before ToArray runs.
                using (var writer = new StreamWriter(ms, PrivobexLib.UTF8Encoding, 16, true))
                {
                    reader.CopyTo(writer);
                }
                return new DockerManifest(rawManifest: ms.ToArray());
            }
        }

        public byte[] GetRawBytes()
        {
            var bytes = new byte[this.rawManifest.Length];
            this.rawManifest.CopyTo(bytes, 0);
            return bytes;
        }
        public DockerDigest CalculateSHA256()
        {
            using var sha = HashFactory.GetSHA256();
            // Hashes the signature-free bytes, so the digest of a signed v1 manifest does not
            // depend on its signatures.
            return new DockerDigest("sha256", sha.ComputeHash(this.GetRawBytesWithoutSignature()));
        }
        public void Save(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));

            // Writes the original bytes, signatures included; the stream is neither flushed nor
            // closed.
            stream.Write(this.rawManifest, 0, this.rawManifest.Length);
        }

        private byte[] GetRawBytesWithoutSignature()
        {
            using (var ms = new MemoryStream(this.rawManifest, false))
            using (var reader = new StreamReader(ms, PrivobexLib.UTF8Encoding))
            using (var jr = new JsonTextReader(reader))
            {
                var j = JObject.Load(jr);
                var sig = j.Property("signatures");
                // Removing signatures forces a re-serialisation with three-space indentation and
                // \n line endings. Changing these settings changes the digest of every signed
                // manifest.
                if (sig != null)
                {
                    sig.Remove();
                    using (var msf = new MemoryStream())
                    {
                        using (var writer = new StreamWriter(msf, PrivobexLib.UTF8Encoding, 16, true) { NewLine = "\n" })
                        using (var jsw = new JsonTextWriter(writer) { Formatting = Formatting.Indented, IndentChar = ' ', Indentation = 3 })
                        {
                            j.WriteTo(jsw);
                        }
                        return msf.ToArray();
                    }
                }
                else
                {
                    // Without signatures, returns the internal array itself rather than a copy, so
                    // callers must not modify it.
                    return this.rawManifest;
                }
            }
        }
    }
}
