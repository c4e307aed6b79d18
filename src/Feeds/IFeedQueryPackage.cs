/*
 * One package version as returned by a feed query: identity, total and per-version downloads,
 * publish data, size, listing, four hash arrays and deprecation. Allow is a nullable bool, so null
 * means no explicit allow or block.
 */
using System;

namespace Privobex.AlreFen.Feeds;

public interface IFeedQueryPackage
{
    PackageVersionId PUrl { get; }
    long TotalDownloads { get; }
    long Downloads { get; }
    DateTime Published { get; }
    string PublishedBy { get; }
    long Size { get; }
    bool Listed { get; }
    byte[] MD5 { get; }
    byte[] SHA1 { get; }
    byte[] SHA256 { get; }
    byte[] SHA512 { get; }
    bool? Allow { get; }
    bool Deprecated { get; }
    string DeprecationReason { get; }
}
