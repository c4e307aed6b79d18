using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

#nullable enable

namespace Privobex.AlreFen.Feeds;

/// <summary>
/// Represents the output of a repackage process.
/// </summary>
public class RepackagedOutput : IDisposable
{
    /// <summary>
    /// Initializes a new instance of the <see cref="RepackagedOutput"/> class.
    /// </summary>
    /// <param name="files">Streams to include as content in the repackaged file.</param>
    public RepackagedOutput(IEnumerable<Stream> files)
    {
        // The sequence is enumerated once here, so Dispose and any reader work on the same stream
        // instances even if the source is lazy.
        this.Files = files.ToList();
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="RepackagedOutput"/> class.
    /// </summary>
    /// <param name="package">Stream of the repackaged package.</param>
    public RepackagedOutput(Stream package)
    {
        // A single stream holds the whole repackaged package.
        this.Files = [package];
    }

    /// <summary>
    /// List of streams that will populate the package, should not contain the .alrefenRepackageHistory.json file.
    /// </summary>
    public IReadOnlyList<Stream> Files { get; }

    /// <summary>
    /// Converts the specified stream to a <see cref="RepackagedOutput"/>.
    /// </summary>
    /// <param name="stream">Stream.</param>
    public static implicit operator RepackagedOutput(Stream stream) => new RepackagedOutput(stream);
    /// <summary>
    /// Disposes the output.
    /// </summary>
    public virtual void Dispose()
    {
        // This output owns every stream in Files. Callers must not use any of them after disposal.
        foreach (var file in this.Files)
            file.Dispose();

        // Lets derived types with a finalizer skip it once disposal has run.
        GC.SuppressFinalize(this);
    }
}
