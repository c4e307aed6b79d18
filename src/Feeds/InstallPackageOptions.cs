using System;

namespace Privobex.AlreFen.Feeds;

/// <summary>
/// Flags: combine members with bitwise OR; Default = 0 sets none.
/// </summary>
[Flags]
public enum InstallPackageOptions
{
    Default = 0,
    CreateOnly = 1,
    Cache = 2,
    Promotion = 4,
    SkipAnalysis = 5
}
