using System;
using System.Collections.Generic;

namespace Privobex.AlreFen.Feeds.Rpm;

/// <summary>
/// Full metadata of one RPM package: naming fields with an integer epoch, descriptive text, sizes,
/// header bounds, build details, and sequences of dependency items, files and change log entries.
/// InstalledSize, ArchiveSize and BuildTime are nullable; HeaderStart and HeaderEnd are not.
/// Provides, Requires, Obsoletes and Conflicts share RpmItemInfo, while Files and InclusedFiles
/// share RpmFileInfo.
/// </summary>
public interface IFullRpmData
{
    string Name { get; }
    string Version { get; }
    string Release { get; }
    string Arch { get; }
    int Epoch { get; }
    string Summary { get; }
    string Description { get; }
    string License { get; }
    string Url { get; }
    string Packager { get; }
    long? InstalledSize { get; }
    long? ArchiveSize { get; }
    long HeaderStart { get; }
    long HeaderEnd { get; }
    DateTime? BuildTime { get; }
    string Vendor { get; }
    string Group { get; }
    string BuildHost { get; }
    string SourceRpm { get; }
    IEnumerable<RpmItemInfo> Provides { get; }
    IEnumerable<RpmItemInfo> Requires { get; }
    IEnumerable<RpmItemInfo> Obsoletes { get; }
    IEnumerable<RpmItemInfo> Conflicts { get; }
    IEnumerable<RpmFileInfo> Files { get; }
    IEnumerable<RpmFileInfo> InclusedFiles { get; }
    IEnumerable<RpmChangeLogEntry> ChangeLog { get; }
}
