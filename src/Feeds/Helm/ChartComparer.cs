/*
 * Compares Helm charts by package identifier. Instance is a shared instance, so callers need not
 * create their own.
 */
using System.Diagnostics.CodeAnalysis;

namespace Privobex.AlreFen.Feeds.Helm;

public sealed class ChartComparer : IEqualityComparer<IHelmChart>
{
    public static readonly ChartComparer Instance = new();

    public bool Equals(IHelmChart x, IHelmChart y)
    {
        if (ReferenceEquals(x, y))
            return true;
        if (x == null || y == null)
            return false;
        var xId = x.PUrl.Id;
        var yId = y.PUrl.Id;
        // When both identifiers carry an integer Id, only those numbers decide; otherwise the full
        // identifiers are compared.
        if (xId is int xid && yId is int yid)
            return xid == yid;
        else
            return x.PUrl.Equals(y.PUrl);
    }
    public int GetHashCode([DisallowNull] IHelmChart obj) => obj.PUrl.GetHashCode();
}
