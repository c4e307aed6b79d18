/*
 * Read-only view of one NuGet package version row. It carries the listing, latest-version, cache,
 * symbols and source states as YNIndicator values, along with the stored nuspec bytes, the SHA-1
 * and SHA-512 hash bytes, the size, the publish date and a download count. Among the dates, only
 * LastDownloaded_Date is nullable.
 */
using System;
using Privobex.Data;

namespace Privobex.AlreFen.Data;

public interface INuGetDetails
{
    YNIndicator Cached_Indicator { get; }
    int Download_Count { get; }
    int Feed_Id { get; }
    string FullVersion_Text { get; }
    DateTime? LastDownloaded_Date { get; }
    YNIndicator LatestAbsoluteVersion_Indicator { get; }
    YNIndicator LatestStableVersion_Indicator { get; }
    YNIndicator Listed_Indicator { get; }
    int NuGetPackageV2_Id { get; }
    byte[] Nuspec_Bytes { get; }
    string Package_Id { get; }
    long Package_Size { get; }
    byte[] PackageHash_SHA1_Bytes { get; }
    byte[] PackageHash_SHA512_Bytes { get; }
    DateTime Published_Date { get; }
    YNIndicator Source_Indicator { get; }
    YNIndicator Symbols_Indicator { get; }
    string TargetFrameworks_Text { get; }
    string Version_Text { get; }
}
