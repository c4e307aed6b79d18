/*
 * Carries one package to be synced, with its stream and optional listing metadata. Disposing the
 * record also disposes the stream.
 */
using System;
using System.IO;

#nullable enable

namespace Privobex.AlreFen.Feeds;

public sealed record FeedSyncPackageInfo(
    ReplicationPackageId PackageId,
    Stream PackageStream,
    DateTime? PublishDate = null,
    bool Unlisted = false,
    long DownloadCount = 0,
    string? MediaTypeName = null,
    string? Tags = null
) : IDisposable
{
    /// <summary>
    /// The null-conditional call lets a record built with a null stream be disposed without an
    /// error.
    /// </summary>
    public void Dispose()
    {
        this.PackageStream?.Dispose();
    }
}
