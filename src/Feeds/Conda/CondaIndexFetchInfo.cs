/*
 * Pairs an optional last-modified time with the time the index was fetched, both fixed at
 * construction.
 */
using System.Buffers;
using System.Text.Json;
using SharpCompress.Compressors;
using SharpCompress.Compressors.BZip2;

namespace Privobex.AlreFen.Feeds.Conda;

internal sealed class CondaIndexFetchInfo(DateTime? modified, DateTime fetched)
{
    public DateTime? Modified { get; } = modified;
    public DateTime Fetched { get; } = fetched;
}
