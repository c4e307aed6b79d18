using System.Text.Json.Serialization;

namespace Privobex.AlreFen.Feeds.Pypi;

/// <summary>
/// Represents an entry in the pypi.org versions index.
/// </summary>
public sealed class WarehouseProjectResponse
{
    /// <summary>
    /// Gets or sets metadata about the project.
    /// </summary>
    [JsonPropertyName("info")]
    public required WarehouseProjectInfo Info { get; init; }

    /// <summary>
    /// Gets or sets a dictionary of all versions and their package files.
    /// </summary>
    [JsonPropertyName("releases")]
    public Dictionary<string, WarehouseFileInfo[]>? Releases { get; init; }

    /// <summary>
    /// Gets or sets all package files associated with the latest version.
    /// </summary>
    [JsonPropertyName("urls")]
    public required WarehouseFileInfo[] Urls { get; init; }
}

/// <summary>
/// Represents metadata about a project and latest version available on PyPI.
/// </summary>
public sealed class WarehouseProjectInfo
{
    /// <summary>
    /// Gets or sets the name of the author.
    /// </summary>
    [JsonPropertyName("author")]
    public string Author { get; init; }

    /// <summary>
    /// Gets classifiers ("trove classifiers") associated with this package, e.g. "Development Status :: 4 - Beta".
    /// </summary>
    [JsonPropertyName("classifiers")]
    public string[] Classifiers { get; init; }

    /// <summary>
    /// Gets or sets a longer description of the package, if present.
    /// </summary>
    [JsonPropertyName("description")]
    public string Description { get; init; }

    /// <summary>
    /// Gets or sets the content type of the description, if present (e.g. text/plain, text/markdown).
    /// </summary>
    [JsonPropertyName("description_content_type")]
    public string DescriptionContentType { get; init; }

    /// <summary>
    /// Gets or sets the text of the license, if present.
    /// </summary>
    [JsonPropertyName("license")]
    public string License { get; init; }

    /// <summary>
    /// Gets or sets the name of the maintainer, if present.
    /// </summary>
    [JsonPropertyName("maintainer")]
    public string Maintainer { get; init; }

    /// <summary>
    /// Gets or sets the name of the project.
    /// </summary>
    [JsonPropertyName("name")]
    public required string Name { get; init; }

    /// <summary>
    /// Gets package dependencies.
    /// </summary>
    [JsonPropertyName("requires_dist")]
    public string[] RequiresDist { get; init; }

    /// <summary>
    /// Gets a string of the Python version requirements (e.g. ">=2.7", ">=3.3, <4").
    /// </summary>
    [JsonPropertyName("requires_python")]
    public string RequiresPython { get; init; }

    /// <summary>
    /// Gets or sets a short summary of the package.
    /// </summary>
    [JsonPropertyName("summary")]
    public string Summary { get; init; }

    /// <summary>
    /// Gets or sets the latest version available.
    /// </summary>
    [JsonPropertyName("version")]
    public required string Version { get; init; }

    /// <summary>
    /// Gets a value indicating whether the package has been yanked from the index.
    /// </summary>
    [JsonPropertyName("yanked")]
    public bool Yanked { get; init; }

    /// <summary>
    /// Gets the stated reason for why the package has been yanked from the index, if <see cref="Yanked"/> is <see langword="true"/>.
    /// </summary>
    [JsonPropertyName("yanked_reason")]
    public string YankedReason { get; init; }
}

/// <summary>
/// Represents one package file (sdist, wheel, egg or similar) listed on PyPI, either under a
/// version in the releases dictionary or in the latest-version urls array. Only Filename and Url
/// are required, so a response missing either fails deserialization, while every other member may
/// come back null or default. Hashes can be null or hold only some keys; look up "sha256" or "md5"
/// with TryGetValue rather than the indexer. Yanked defaults to false when the field is absent,
/// which makes an older index entry look available. Size and UploadTime stay null when the index
/// leaves them out, and no zero or minimum value is filled in for them. PythonVersion is a
/// free-form tag such as "py3" or "source" and does not follow version syntax. UploadTime binds
/// only to the ISO 8601 field, so its value keeps the kind System.Text.Json gives it from the
/// offset in the text.
/// </summary>
public sealed class WarehouseFileInfo
{
    /// <summary>
    /// Gets file hashes, using the "md5", "sha256" keys
    /// </summary>
    [JsonPropertyName("digests")]
    public Dictionary<string, string> Hashes { get; init; }

    /// <summary>
    /// Gets the name of the file.
    /// </summary>
    [JsonPropertyName("filename")]
    public required string Filename { get; init; }

    /// <summary>
    /// Gets the Python version this package file was tested with.
    /// </summary>
    [JsonPropertyName("python_version")]
    public string PythonVersion { get; init; }

    /// <summary>
    /// Gets a string of the Python version requirements (e.g. ">=2.7", ">=3.3, <4").
    /// </summary>
    [JsonPropertyName("requires_python")]
    public string RequiresPython { get; init; }

    /// <summary>
    /// Gets or sets the size of the file, if present.
    /// </summary>
    [JsonPropertyName("size")]
    public long? Size { get; init; }

    /// <summary>
    /// Gets or sets the upload time of the file, if present.
    /// </summary>
    [JsonPropertyName("upload_time_iso_8601")]
    public DateTime? UploadTime { get; init; }

    /// <summary>
    /// Gets or sets the download URL of the file.
    /// </summary>
    [JsonPropertyName("url")]
    public required string Url { get; init; }

    /// <summary>
    /// Gets a value indicating whether the specific package file has been yanked from the index.
    /// </summary>
    [JsonPropertyName("yanked")]
    public bool Yanked { get; init; }

    /// <summary>
    /// Gets the stated reason for why the specific package file has been yanked from the index, if <see cref="Yanked"/> is <see langword="true"/>.
    /// </summary>
    [JsonPropertyName("yanked_reason")]
    public string YankedReason { get; init; }
}
