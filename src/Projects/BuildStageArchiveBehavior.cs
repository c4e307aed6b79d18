/*
 * Names three archive behaviors a build stage can use.
 */
namespace Privobex.AlreFen.Projects;

public enum BuildStageArchiveBehavior
{
    ArchiveSameRelease,
    ArchiveByCount,
    ArchiveByDays
}
