// Stand-in for the maker's SDK: Privobex.NuGet.SemanticVersion, which src/ScheduledTasks/Feed/NuGetPackageProcessedEventArgs.cs
// names as a property type; nothing in the build creates that class or calls a member of the version.
namespace Privobex.NuGet;

/// <summary>A NuGet package version.</summary>
public sealed class SemanticVersion
{
}
