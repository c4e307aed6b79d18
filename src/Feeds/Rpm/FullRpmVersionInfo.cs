/*
 * Pairs a parsed RPM version with its optional download count.
 */
namespace Privobex.AlreFen.Feeds.Rpm
{
    public readonly struct FullRpmVersionInfo(FullRpmVersion version, long? downloads)
    {
        public FullRpmVersion Version { get; } = version;
        public long? Downloads { get; } = downloads;
    }
}
