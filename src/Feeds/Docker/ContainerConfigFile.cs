#nullable enable

using Newtonsoft.Json.Linq;

namespace Privobex.AlreFen.Feeds.Docker;

/// <summary>
/// Contains information about a Docker container.
/// </summary>
public sealed class ContainerConfigFile
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ContainerConfigFile"/> class.
    /// </summary>
    /// <param name="root">JSON root element.</param>
    public ContainerConfigFile(JObject root)
    {
        // Top-level fields are read from lowercase keys, and config fields from the capitalised
        // keys used in the config object; a missing key leaves the value null.
        this.Architecture = (string?)root.Property("architecture");

        var config = (JObject?)root.Property("config")?.Value;
        if (config != null)
        {
            // An empty or missing Image string leaves Image null instead of trying to parse a
            // digest.
            var imageString = (string?)config.Property(nameof(this.Image));
            if (!string.IsNullOrEmpty(imageString))
                this.Image = DockerDigest.Parse(imageString);
            // Only the port keys are kept, such as "80/tcp"; the objects they map to are dropped.
            if (config.Property(nameof(this.ExposedPorts))?.Value is JObject exposedPorts)
                this.ExposedPorts = [.. exposedPorts.Properties().Select(p => p.Name)];
            // The config stores Env as an array of "KEY=value" strings, which are turned into a
            // dictionary.
            if (config.Property("Env")?.Value is JArray environment)
                this.Environment = parseEnvironment(environment.Select(e => (string)e!));
            if (config.Property("Volumes")?.Value is JObject volumes)
                this.Volumes = [.. volumes.Properties().Select(p => p.Name)];
            // Each label value is kept as its JSON token text.
            if (config.Property(nameof(this.Labels))?.Value is JObject labels)
                this.Labels = labels.Properties().ToDictionary(p => p.Name, p => p.Value.ToString());
        }

        this.DockerVersion = (string?)root.Property("docker_version");

        // Non-object items in the history array are skipped.
        if (root.Property("history")?.Value is JArray history)
            this.History = history.OfType<JObject>().Select(h => new HistoryEntry(h)).ToArray();

        static Dictionary<string, string?> parseEnvironment(IEnumerable<string?> values)
        {
            var dictionary = new Dictionary<string, string?>();
            foreach (var value in values)
            {
                // Splitting at the first '=' only keeps later ones in the value, so "A=b=c" gives
                // key "A" and value "b=c". A repeated key keeps its last value.
                var segments = value!.Split(['='], 2);
                // docker config may have pairs without =; those get an empty value
                dictionary[segments[0]] = segments.Length > 1 ? segments[1] : string.Empty;
            }

            return dictionary;
        }

        this.OS = (string?)root.Property("os");

        // Missing sections become empty collections, so the collection properties are never null
        // once the constructor finishes.
        this.ExposedPorts ??= [];
        this.Environment ??= new Dictionary<string, string?>();
        this.Volumes ??= [];
        this.History ??= [];
        this.Labels ??= new Dictionary<string, string?>();
    }

    /// <summary>
    /// Gets the CPU architecture.
    /// </summary>
    public string? Architecture { get; }
    /// <summary>
    /// Gets the ports exposed by the container.
    /// </summary>
    public IReadOnlyList<string> ExposedPorts { get; }
    /// <summary>
    /// Gets the environment variables in the container.
    /// </summary>
    public IReadOnlyDictionary<string, string?> Environment { get; }
    /// <summary>
    /// Gets the extensible metadata provided about the container.
    /// </summary>
    public IReadOnlyDictionary<string, string?> Labels { get; }
    /// <summary>
    /// Gets the digest of the original image from which this image was built.
    /// </summary>
    public DockerDigest? Image { get; }
    /// <summary>
    /// Gets the paths that are configured to be volumes.
    /// </summary>
    public IReadOnlyList<string> Volumes { get; }
    /// <summary>
    /// Gets the version of Docker used to build the image.
    /// </summary>
    public string? DockerVersion { get; }
    /// <summary>
    /// Gets the list of layers used to build the image.
    /// </summary>
    public IReadOnlyList<HistoryEntry> History { get; }
    /// <summary>
    /// Gets the name of the OS.
    /// </summary>
    public string? OS { get; }

    /// <summary>
    /// Represents a history entry for a container.
    /// </summary>
    public sealed class HistoryEntry
    {
        public HistoryEntry(JObject obj)
        {
            // "created" is expected on every entry, because the cast needs a value.
            this.CreatedDate = (DateTimeOffset)obj.Property("created")!;
            this.Command = (string?)obj.Property("created_by");
            // An absent or null "empty_layer" counts as false.
            this.EmptyLayer = (bool?)obj.Property("empty_layer") == true;
        }

        /// <summary>
        /// Gets the date the entry was created.
        /// </summary>
        public DateTimeOffset CreatedDate { get; }
        /// <summary>
        /// Gets the command for building the image layer, or null if it could not be detected.
        /// </summary>
        public string? Command { get; }
        /// <summary>
        /// Gets a value indicating whether the image layer is empty.
        /// </summary>
        public bool EmptyLayer { get; }
    }
}
