/*
 * Read-only shape of a package version row joined with its feed. It holds the identity from
 * IPackageVersionId, feed id and names, two download counts, four hash byte arrays, manifest
 * bytes, size, dates, publisher, deprecation and origin. The generic variant adds static abstract
 * lookups, so code written over TSelf can fetch typed rows by feed without an instance.
 */
using System;
using System.Collections.Generic;
using Privobex.Data;

namespace Privobex.AlreFen.Data;

public interface IPackageVersionTable : IPackageVersionId
{
    /// <summary>
    /// Nullable, so a version can carry no allow or block value at all.
    /// </summary>
    YNIndicator? Allow_Indicator { get; }
    YNIndicator Cached_Indicator { get; }
    long Total_Download_Count { get; }
    long Download_Count { get; }
    int Feed_Id { get; }
    string Feed_Name { get; }
    string FeedType_Name { get; }
    byte[] Hash_MD5_Bytes { get; }
    byte[] Hash_SHA1_Bytes { get; }
    byte[] Hash_SHA256_Bytes { get; }
    byte[] Hash_SHA512_Bytes { get; }
    DateTime? LastDownloaded_Date { get; }
    /// <summary>
    /// The only member with a setter, so listing is the one value callers can change through this
    /// interface.
    /// </summary>
    YNIndicator Listed_Indicator { get; set; }
    byte[] Manifest_Bytes { get; }
    long Package_Size { get; }
    DateTime Published_Date { get; }
    string PublishedBy_User_Name { get; }
    YNIndicator? Deprecated_Indicator { get; }
    string DeprecationReason_Text { get; }
    string Origin_Url { get; }
}

/// <summary>
/// TSelf must be the implementing type. Generic code calls TSelf.GetRow or TSelf.EnumerateRows and
/// gets concrete rows back. Each db parameter defaults to null.
/// </summary>
public interface IPackageVersionTable<TSelf> : IPackageVersionTable where TSelf : IPackageVersionTable<TSelf>
{
    static abstract TSelf GetRow(int feedId, PackageVersionId id, DB.Context db = null);
    static abstract IEnumerable<TSelf> EnumerateRows(int feedId, PackageNameId nameId = null, string version = null, DB.Context db = null);
    static abstract IEnumerable<TSelf> EnumerateLatestVersionRows(int feedId, bool stableOnly = false, string searchTerm = null, DB.Context db = null);
}
