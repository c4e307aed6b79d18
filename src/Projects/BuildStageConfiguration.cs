/*
 * Holds the persisted settings of a build stage. PromoteBuildAsync reads the archive fields and
 * CreateIssues, and GetDescription turns the archive rule into display text.
 */
using Privobex.Documentation;
using Privobex.Serialization;

namespace Privobex.AlreFen.Projects;

public sealed class BuildStageConfiguration
{
    [Persistent]
    public int? DisplaySequence { get; set; }
    [Persistent]
    public bool CreateIssues { get; set; }
    [Persistent]
    public BuildStageArchiveBehavior? ArchiveBehavior { get; set; }
    [Persistent]
    public int? ArchiveKeepCount { get; set; }
    [Persistent]
    public int? ArchiveBuildDays { get; set; }
    [Persistent]
    public bool ReleaseBuild { get; set; }

    /// <summary>
    /// A null ArchiveBehavior takes the default text, matching PromoteBuildAsync, which archives
    /// nothing in that case.
    /// </summary>
    public RichDescription GetDescription() => new(this.ArchiveBehavior switch
    {
        BuildStageArchiveBehavior.ArchiveSameRelease => "Archive other builds with same release number.",
        BuildStageArchiveBehavior.ArchiveByCount => $"Archive other builds except the latest {this.ArchiveKeepCount}.",
        BuildStageArchiveBehavior.ArchiveByDays => $"Archive other builds older than {this.ArchiveBuildDays} days.",
        _ => "Do not archive other builds.",
    });
}
