using System;

namespace Privobex.AlreFen.Feeds;

/// <summary>
/// Flags for opening a package, one bit each from 1 to 32, with Default as 0.
/// </summary>
[Flags]
public enum OpenPackageOptions
{
    Default = 0,
    /// <summary>
    /// Obsolete as an error, so any reference fails to compile and bit 1 goes unused.
    /// </summary>
    [Obsolete("Do not use.", true)]
    DoNotUseAdapters = 1,
    DoNotUseConnectors = 2,
    DoNotCache = 4,
    NoVirtual = 8,
    RandomAccess = 16,
    DoNotRecordDownload = 32
}
