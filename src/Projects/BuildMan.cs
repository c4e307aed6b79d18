/*
 * Lists build stages and promotes a build into a stage. After promotion, it marks as "U" those
 * other "A" builds of the same project in that stage that the stage's archive behavior selects.
 * When the stage's CreateIssues flag is set, it then analyzes the promoted build.
 */
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Tables;

namespace Privobex.AlreFen.Projects;

public static class BuildMan
{
    public static IList<ProjectBuildStages> GetStages() => DB.Projects_GetBuildStages();

    public static async Task PromoteBuildAsync(ProjectBuilds_Extended build, ProjectBuildStages targetStage, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(build);
        ArgumentNullException.ThrowIfNull(targetStage);

        DB.Projects_PromoteBuild(build.ProjectBuild_Id, targetStage.ProjectBuildStage_Name);

        // Candidates exclude the promoted build itself and include only builds with status "A"
        // that are already in the target stage.
        var otherBuilds = DB.Projects_GetBuilds(Project_Id: build.Project_Id)
            .Where(b => b.ProjectBuild_Id != build.ProjectBuild_Id && b.BuildStatus_Code == "A" && b.ProjectBuildStage_Name == targetStage.ProjectBuildStage_Name)
            .ToList();

        var now = DateTime.UtcNow;

        // With ArchiveByCount and a keep count of 2, five candidates sort newest first, the first
        // two are kept and three are archived. A null keep count or day count counts as 0, which
        // archives every candidate; a null behavior archives none.
        var affected = targetStage.Configuration.ArchiveBehavior switch
        {
            BuildStageArchiveBehavior.ArchiveSameRelease => otherBuilds.Where(b => string.Equals(b.Release_Number, build.Release_Number, StringComparison.OrdinalIgnoreCase)),
            BuildStageArchiveBehavior.ArchiveByCount => otherBuilds.OrderByDescending(b => b.Created_Date).Skip(targetStage.Configuration.ArchiveKeepCount ?? 0),
            BuildStageArchiveBehavior.ArchiveByDays => otherBuilds.Where(b => (now - b.Created_Date).TotalDays >= (targetStage.Configuration.ArchiveBuildDays ?? 0)),
            _ => Enumerable.Empty<ProjectBuilds_Extended>()
        };

        foreach (var b in affected)
            DB.Projects_SetBuildStatus(b.ProjectBuild_Id, "U");

        if (targetStage.Configuration.CreateIssues)
        {
            using var analyzer = new ProjectBuildAnalyzer();
            await analyzer.AnalyzeBuildAsync(build.ProjectBuild_Id, false, false, cancellationToken).ConfigureAwait(false);
        }
    }
}
