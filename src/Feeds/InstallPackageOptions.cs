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
    SkipAnalysis = 8,

    // Names that callers use for the members above. Overwriting is the default: only CreateOnly refuses an existing version.
    None = Default,
    Overwrite = Default,
    OverwriteExisting = Default,
    AllowOverwrite = Default,
    CopyOptions = Default,
    DoNotOverwrite = CreateOnly,
    ThrowIfExists = CreateOnly,
    Promote = Promotion
}
