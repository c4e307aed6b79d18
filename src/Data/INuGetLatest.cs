/*
 * Record for the latest version of a NuGet package, with a setter on every member so callers can
 * fill or change it field by field. Downloads are split into an int count for this version and a
 * nullable total, so the total can be left unset. LastDownloaded_Date is the only optional date.
 */
using System;
using Privobex.Data;

namespace Privobex.AlreFen.Data;

public interface INuGetLatest
{
    int Feed_Id { get; set; }
    string Package_Id { get; set; }
    string Version_Text { get; set; }
    string TargetFrameworks_Text { get; set; }
    DateTime Published_Date { get; set; }
    long Package_Size { get; set; }
    byte[] Nuspec_Bytes { get; set; }
    byte[] PackageHash_SHA1_Bytes { get; set; }
    byte[] PackageHash_SHA512_Bytes { get; set; }
    YNIndicator Symbols_Indicator { get; set; }
    YNIndicator Source_Indicator { get; set; }
    YNIndicator Cached_Indicator { get; set; }
    DateTime? LastDownloaded_Date { get; set; }
    int Version_Download_Count { get; set; }
    int? Total_Download_Count { get; set; }
}
