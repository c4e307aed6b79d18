/*
 * Collects package records for one subdir and archive format into an in-memory JSON object, which
 * is handed over at the end. The constructor opens the object, each Write appends one record keyed
 * by file name, and Complete closes it and copies the bytes out. Complete therefore comes once,
 * after the last Write. Within a record the keys are written in alphabetical order.
 */
using System.Text.Json;
using Privobex.AlreFen.Feeds.Pypi;

namespace Privobex.AlreFen.Feeds.Conda;

/// <summary>
/// Builds one "packages" (or "packages.conda") object of a subdir's repodata.json: file name → package record.
/// The first package written for a name, version and build is kept, so local packages written first win.
/// </summary>
internal sealed class RepoDataBuilder : IDisposable
{
    /// <summary>
    /// Holds the name, version and build of each record written so far. A repeated triple is
    /// skipped, whatever its extension or hashes.
    /// </summary>
    private readonly HashSet<RepoDataIdentifier> written = [];
    private readonly MemoryStream buffer = new();
    private readonly Utf8JsonWriter writer;

    public RepoDataBuilder(string subdir, CondaArchiveFormat format)
    {
        this.Subdir = subdir;
        this.Format = format;
        this.writer = new Utf8JsonWriter(this.buffer, new JsonWriterOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
        this.writer.WriteStartObject();
    }

    public string Subdir { get; }
    public CondaArchiveFormat Format { get; }

    public void Write(ICondaPackage package)
    {
        var m = package.Manifest;
        if (!this.written.Add(new RepoDataIdentifier(m.Name, m.Version, m.Build)))
            return;

        var w = this.writer;
        // The property name is the package file name: name "zlib", version "1.2.13", build "py_0"
        // and extension ".conda" give "zlib-1.2.13-py_0.conda".
        w.WriteStartObject($"{m.Name}-{m.Version}-{m.Build}{m.Extension}");
        if (!string.IsNullOrEmpty(m.Arch))
            w.WriteString("arch", m.Arch);
        w.WriteString("build", m.Build);
        w.WriteNumber("build_number", m.BuildNumber);
        if (!m.Constraints.IsDefaultOrEmpty)
            WriteArray("constrains", m.Constraints);
        // "depends" is always present and is an empty array when the manifest has none, while
        // "constrains" is left out when it is empty.
        WriteArray("depends", m.Dependencies.IsDefault ? [] : m.Dependencies);
        if (m.License is not null)
            w.WriteString("license", m.License);
        if (m.LicenseFamily is not null)
            w.WriteString("license_family", m.LicenseFamily);
        if (package.MD5 is { } md5)
            w.WriteString("md5", Convert.ToHexStringLower(md5));
        w.WriteString("name", m.Name);
        if (m.Platform is not null)
            w.WriteString("platform", m.Platform);
        if (package.SHA256 is { } sha256)
            w.WriteString("sha256", Convert.ToHexStringLower(sha256));
        if (package.Size is { } size)
            w.WriteNumber("size", size);
        w.WriteString("subdir", m.Subdir);
        // A timestamp of zero or less is treated as unknown and omitted.
        if (m.Timestamp > 0)
            w.WriteNumber("timestamp", m.Timestamp);
        if (m.TrackFeatures is { IsDefaultOrEmpty: false } features)
            w.WriteString("track_features", string.Join(' ', features));
        w.WriteString("version", m.Version.ToString());
        w.WriteEndObject();

        void WriteArray(string name, IEnumerable<string> values)
        {
            w.WriteStartArray(name);
            foreach (var v in values)
                w.WriteStringValue(v);
            w.WriteEndArray();
        }
    }

    /// <summary>
    /// Ends the object and copies it to the output.
    /// </summary>
    public void Complete(Stream output)
    {
        this.writer.WriteEndObject();
        this.writer.Flush();
        // After the flush the buffer sits at its end; without rewinding it, CopyTo would copy
        // nothing.
        this.buffer.Position = 0;
        this.buffer.CopyTo(output);
    }

    public void Dispose()
    {
        this.writer.Dispose();
        this.buffer.Dispose();
    }

    public readonly record struct RepoDataIdentifier(string Name, PackageVersion<PypiVersion> Version, string Build);
}
