/*
 * Keeps one Conda channel entry per package name, preferring the higher version and merging subdir
 * lists when versions are equal; GetChannelData yields the kept entries in the dictionary's sorted
 * name order.
 */
namespace Privobex.AlreFen.Feeds.Conda;

internal sealed class ChannelDataBuilder
{
    private readonly SortedDictionary<string, CondaChannelPackageInfo> _channelData = [];

    public ChannelDataBuilder()
    {
    }

    /// <summary>
    /// A repeated name overwrites the earlier item; unlike Add, no version check is made here.
    /// </summary>
    public ChannelDataBuilder(IEnumerable<CondaChannelPackageInfo> data)
    {
        foreach (var item in data)
            _channelData[item.Name] = item;

    }

    public void Add(CondaChannelPackageInfo p)
    {
        if (!_channelData.TryGetValue(p.Name, out var existing))
        {
            _channelData[p.Name] = p;
        }
        else
        {
            // A new 1.10 against an existing 1.2 compares negative, so the new entry replaces it;
            // an older new version is dropped.
            var result = VersionCompare(existing.Version, p.Version);
            if (result < 0)
            {
                _channelData[p.Name] = p;
            }
            else if (result == 0)
            {
                // Merge subdirs
                var merged = existing.Subdirs.Union(p.Subdirs).ToList();
                merged.Sort();
                existing.Subdirs = merged;
            }
        }
    }

    public IEnumerable<CondaChannelPackageInfo> GetChannelData()
    {
        foreach (var d in _channelData.Values)
            yield return d;
    }

    private static int VersionCompare(string v1, string v2)
    {
        return v1 == v2 ? 0 : Pypi.PypiVersion.Parse(v1).CompareTo(Pypi.PypiVersion.Parse(v2));
    }
}
