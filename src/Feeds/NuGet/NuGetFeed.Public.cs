/*
 * Holds optional release notes and repository details that NuGet package display blocks are built
 * from.
 */
using static Privobex.AlreFen.Data.Tables;

namespace Privobex.AlreFen.Feeds.NuGet;

public sealed class ExtendedNuGetPackageInfo
{
    public ExtendedNuGetPackageInfo(string? releaseNotes, NuGetRepository? repository)
    {
        this.ReleaseNotes = releaseNotes;
        this.Repository = repository;
    }

    public string? ReleaseNotes { get; }
    public NuGetRepository? Repository { get; }
}
