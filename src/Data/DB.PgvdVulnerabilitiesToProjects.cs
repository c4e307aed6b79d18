/*
 * Exposes the database operations for vulnerability indexes, policies, licensing violations and
 * projects as static methods of the partial DB class. Each one forwards its arguments unchanged
 * and in the same order to the same-named method on Context.Default. Context.Default is read
 * afresh on every call, so whatever instance it returns at that moment does the work and holds any
 * connection or transaction state, while these methods keep no state of their own. Most operations
 * come as a synchronous and an Async pair. Where the context returns a sequence of rows, the
 * synchronous wrapper copies it into a new List with ToList, while the Async wrapper hands back
 * the context's Task<IList<...>> as is.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using Privobex.Data;
using t = Privobex.AlreFen.Data.TableTypes;

namespace Privobex.AlreFen.Data
{
    public static partial class DB
    {
        /// <summary>
        /// Forwards the filtering, sorting and paging inputs without checking them. Any null among
        /// the nullable ones reaches the context as null, so what a null Skip_Count or Take_Count
        /// means is decided there. The two nullable YNIndicator arguments let a caller state
        /// neither Y nor N.
        /// </summary>
        public static Task<Outputs.PgvdVulnerabilities_GetVulnerabilities> PgvdVulnerabilities_GetVulnerabilitiesAsync(string Ecosystem_Name, string AssessmentType_Name, YNIndicator? OnlyUnassessed_Indicator, string OrderBy_Name, YNIndicator? OrderByDesc_Indicator, int? Skip_Count, int? Take_Count) => Context.Default.PgvdVulnerabilities_GetVulnerabilitiesAsync(Ecosystem_Name, AssessmentType_Name, OnlyUnassessed_Indicator, OrderBy_Name, OrderByDesc_Indicator, Skip_Count, Take_Count);
        /// <summary>
        /// The ForImage, ForPackage and ForRepository lookups each take one nullable id and return
        /// a typed Outputs object built by the context. Nothing here checks that the id has a value
        /// before it is forwarded.
        /// </summary>
        public static Outputs.PgvdVulnerabilities_GetVulnerabilitiesForImage PgvdVulnerabilities_GetVulnerabilitiesForImage(int? DockerImage_Id) => Context.Default.PgvdVulnerabilities_GetVulnerabilitiesForImage(DockerImage_Id);
        public static Task<Outputs.PgvdVulnerabilities_GetVulnerabilitiesForImage> PgvdVulnerabilities_GetVulnerabilitiesForImageAsync(int? DockerImage_Id) => Context.Default.PgvdVulnerabilities_GetVulnerabilitiesForImageAsync(DockerImage_Id);
        public static Outputs.PgvdVulnerabilities_GetVulnerabilitiesForPackage PgvdVulnerabilities_GetVulnerabilitiesForPackage(int? PackageName_Id) => Context.Default.PgvdVulnerabilities_GetVulnerabilitiesForPackage(PackageName_Id);
        public static Task<Outputs.PgvdVulnerabilities_GetVulnerabilitiesForPackage> PgvdVulnerabilities_GetVulnerabilitiesForPackageAsync(int? PackageName_Id) => Context.Default.PgvdVulnerabilities_GetVulnerabilitiesForPackageAsync(PackageName_Id);
        public static Outputs.PgvdVulnerabilities_GetVulnerabilitiesForRepository PgvdVulnerabilities_GetVulnerabilitiesForRepository(int? DockerRepository_Id) => Context.Default.PgvdVulnerabilities_GetVulnerabilitiesForRepository(DockerRepository_Id);
        public static Task<Outputs.PgvdVulnerabilities_GetVulnerabilitiesForRepository> PgvdVulnerabilities_GetVulnerabilitiesForRepositoryAsync(int? DockerRepository_Id) => Context.Default.PgvdVulnerabilities_GetVulnerabilitiesForRepositoryAsync(DockerRepository_Id);
        /// <summary>
        /// Takes a nullable Pgvd_Id and an optional PgvdId_Text that defaults to null, and forwards
        /// both; which one the context uses is decided there. Optional defaults are compiled into
        /// the calling code, so a change to a default here reaches callers only once they are
        /// recompiled.
        /// </summary>
        public static Outputs.PgvdVulnerabilities_GetVulnerability PgvdVulnerabilities_GetVulnerability(int? Pgvd_Id, string PgvdId_Text = null) => Context.Default.PgvdVulnerabilities_GetVulnerability(Pgvd_Id, PgvdId_Text);
        public static Task<Outputs.PgvdVulnerabilities_GetVulnerability> PgvdVulnerabilities_GetVulnerabilityAsync(int? Pgvd_Id, string PgvdId_Text = null) => Context.Default.PgvdVulnerabilities_GetVulnerabilityAsync(Pgvd_Id, PgvdId_Text);
        /// <summary>
        /// Returns a named tuple whose AssessmentsMigrated and CommentsMigrated parts are both
        /// nullable ints, so callers must handle null counts. The two optional input counts default
        /// to null and are forwarded as given.
        /// </summary>
        public static (int? AssessmentsMigrated, int? CommentsMigrated) PgvdVulnerabilities_MigrateVulnerabilityAssessments(int? AssessmentsMigrated_Count = null, int? CommentsMigrated_Count = null) => Context.Default.PgvdVulnerabilities_MigrateVulnerabilityAssessments(AssessmentsMigrated_Count, CommentsMigrated_Count);
        public static Task<(int? AssessmentsMigrated, int? CommentsMigrated)> PgvdVulnerabilities_MigrateVulnerabilityAssessmentsAsync(int? AssessmentsMigrated_Count = null, int? CommentsMigrated_Count = null) => Context.Default.PgvdVulnerabilities_MigrateVulnerabilityAssessmentsAsync(AssessmentsMigrated_Count, CommentsMigrated_Count);
        /// <summary>
        /// Generic over the entry and package row types, so any types implementing IPgvdEntry and
        /// IPgvdPackageEntry from TableTypes (aliased as t) can be passed without conversion.
        /// ToList enumerates the context's result fully before returning. If the context yields
        /// three rows, the caller gets a new list holding those three rows.
        /// </summary>
        public static IList<Tables.PgvdVulnerabilities> PgvdVulnerabilities_UpdateIndex<TPgvdEntry, TPgvdPackageEntry>(IEnumerable<TPgvdEntry> Entries_Table, IEnumerable<TPgvdPackageEntry> Packages_Table) where TPgvdEntry : t.IPgvdEntry where TPgvdPackageEntry : t.IPgvdPackageEntry => Context.Default.PgvdVulnerabilities_UpdateIndex(Entries_Table, Packages_Table).ToList();
        /// <summary>
        /// This Async form does not call ToList, because its Task already carries an IList from the
        /// context. The input sequences are handed over unenumerated by this wrapper, so when they
        /// are read is up to the context.
        /// </summary>
        public static Task<IList<Tables.PgvdVulnerabilities>> PgvdVulnerabilities_UpdateIndexAsync<TPgvdEntry, TPgvdPackageEntry>(IEnumerable<TPgvdEntry> Entries_Table, IEnumerable<TPgvdPackageEntry> Packages_Table) where TPgvdEntry : t.IPgvdEntry where TPgvdPackageEntry : t.IPgvdPackageEntry => Context.Default.PgvdVulnerabilities_UpdateIndexAsync(Entries_Table, Packages_Table);
        /// <summary>
        /// Omitting PolicyException_Id forwards null, and the returned nullable int comes back from
        /// the context unchanged. PolicyException_Configuration is an opaque string at this level;
        /// nothing parses or validates it before it is forwarded.
        /// </summary>
        public static int? Policies_CreateOrUpdateException(int? Policy_Id, string PolicyException_Configuration, int? PolicyException_Id = null) => Context.Default.Policies_CreateOrUpdateException(Policy_Id, PolicyException_Configuration, PolicyException_Id);
        public static Task<int?> Policies_CreateOrUpdateExceptionAsync(int? Policy_Id, string PolicyException_Configuration, int? PolicyException_Id = null) => Context.Default.Policies_CreateOrUpdateExceptionAsync(Policy_Id, PolicyException_Configuration, PolicyException_Id);
        /// <summary>
        /// Policy_Id is the last, optional parameter. Positional callers must keep the order Name,
        /// PriorityOverride_Code, OtherRules_Configuration. For example,
        /// Policies_CreateOrUpdatePolicy("p", null, "{}") forwards Policy_Id as null.
        /// </summary>
        public static int? Policies_CreateOrUpdatePolicy(string Policy_Name, string PriorityOverride_Code, string OtherRules_Configuration, int? Policy_Id = null) => Context.Default.Policies_CreateOrUpdatePolicy(Policy_Name, PriorityOverride_Code, OtherRules_Configuration, Policy_Id);
        public static Task<int?> Policies_CreateOrUpdatePolicyAsync(string Policy_Name, string PriorityOverride_Code, string OtherRules_Configuration, int? Policy_Id = null) => Context.Default.Policies_CreateOrUpdatePolicyAsync(Policy_Name, PriorityOverride_Code, OtherRules_Configuration, Policy_Id);
        /// <summary>
        /// The delete wrappers return void, so a caller gets no count of affected rows from them.
        /// </summary>
        public static void Policies_DeleteException(int? PolicyException_Id) => Context.Default.Policies_DeleteException(PolicyException_Id);
        public static Task Policies_DeleteExceptionAsync(int? PolicyException_Id) => Context.Default.Policies_DeleteExceptionAsync(PolicyException_Id);
        public static void Policies_DeletePolicy(int? Policy_Id) => Context.Default.Policies_DeletePolicy(Policy_Id);
        public static Task Policies_DeletePolicyAsync(int? Policy_Id) => Context.Default.Policies_DeletePolicyAsync(Policy_Id);
        /// <summary>
        /// Takes no arguments and returns a single Outputs object from the context.
        /// </summary>
        public static Outputs.Policies_GetAllPolicyData Policies_GetAllPolicyData() => Context.Default.Policies_GetAllPolicyData();
        public static Task<Outputs.Policies_GetAllPolicyData> Policies_GetAllPolicyDataAsync() => Context.Default.Policies_GetAllPolicyDataAsync();
        /// <summary>
        /// FeedIds_Csv is one comma-separated string built by the caller. For feeds 3 and 7 the
        /// caller would pass "3,7", and no splitting, trimming or validation happens before it is
        /// forwarded.
        /// </summary>
        public static void Policies_SetFeeds(int? Policy_Id, string FeedIds_Csv) => Context.Default.Policies_SetFeeds(Policy_Id, FeedIds_Csv);
        public static Task Policies_SetFeedsAsync(int? Policy_Id, string FeedIds_Csv) => Context.Default.Policies_SetFeedsAsync(Policy_Id, FeedIds_Csv);
        /// <summary>
        /// Generic over the rule row type, so callers can pass their own IPolicyAssessmentRuleEntry
        /// implementations. The sequence is forwarded as the same object, and this wrapper neither
        /// copies nor enumerates it.
        /// </summary>
        public static void Policies_UpdatePolicyAssessmentRules<TPolicyAssessmentRuleEntry>(int? Policy_Id, IEnumerable<TPolicyAssessmentRuleEntry> AssessmentRules_Table) where TPolicyAssessmentRuleEntry : t.IPolicyAssessmentRuleEntry => Context.Default.Policies_UpdatePolicyAssessmentRules(Policy_Id, AssessmentRules_Table);
        public static Task Policies_UpdatePolicyAssessmentRulesAsync<TPolicyAssessmentRuleEntry>(int? Policy_Id, IEnumerable<TPolicyAssessmentRuleEntry> AssessmentRules_Table) where TPolicyAssessmentRuleEntry : t.IPolicyAssessmentRuleEntry => Context.Default.Policies_UpdatePolicyAssessmentRulesAsync(Policy_Id, AssessmentRules_Table);
        /// <summary>
        /// Same pattern as the assessment rules, constrained to IPolicyLicenseRuleEntry and
        /// forwarded without enumeration.
        /// </summary>
        public static void Policies_UpdatePolicyLicenseRules<TPolicyLicenseRuleEntry>(int? Policy_Id, IEnumerable<TPolicyLicenseRuleEntry> LicenseRules_Table) where TPolicyLicenseRuleEntry : t.IPolicyLicenseRuleEntry => Context.Default.Policies_UpdatePolicyLicenseRules(Policy_Id, LicenseRules_Table);
        public static Task Policies_UpdatePolicyLicenseRulesAsync<TPolicyLicenseRuleEntry>(int? Policy_Id, IEnumerable<TPolicyLicenseRuleEntry> LicenseRules_Table) where TPolicyLicenseRuleEntry : t.IPolicyLicenseRuleEntry => Context.Default.Policies_UpdatePolicyLicenseRulesAsync(Policy_Id, LicenseRules_Table);
        /// <summary>
        /// Takes no filter, so this wrapper does not scope the deletion by feed or connector.
        /// </summary>
        public static void AlreFenLicensingViolations_DeleteAllViolations() => Context.Default.AlreFenLicensingViolations_DeleteAllViolations();
        public static Task AlreFenLicensingViolations_DeleteAllViolationsAsync() => Context.Default.AlreFenLicensingViolations_DeleteAllViolationsAsync();
        /// <summary>
        /// Both filters are optional and forwarded as null when omitted. A call with no arguments
        /// becomes AlreFenLicensingViolations_GetViolations(null, null) on the context, and the
        /// sync form copies the rows with ToList.
        /// </summary>
        public static IList<Tables.AlreFenLicensingViolations_Extended> AlreFenLicensingViolations_GetViolations(int? Feed_Id = null, int? Violation_Count = null) => Context.Default.AlreFenLicensingViolations_GetViolations(Feed_Id, Violation_Count).ToList();
        public static Task<IList<Tables.AlreFenLicensingViolations_Extended>> AlreFenLicensingViolations_GetViolationsAsync(int? Feed_Id = null, int? Violation_Count = null) => Context.Default.AlreFenLicensingViolations_GetViolationsAsync(Feed_Id, Violation_Count);
        /// <summary>
        /// Lookup_Hash is passed on as the same array reference, and this wrapper does not copy it.
        /// The URL, IP and user-agent strings pass through unaltered, including null.
        /// </summary>
        public static void AlreFenLicensingViolations_RecordViolation(int? Feed_Id, int? Connector_Id, byte[] Lookup_Hash, string ConnectedTo_Url, string ConnectedFrom_IP, string ConnectedFrom_UserAgent) => Context.Default.AlreFenLicensingViolations_RecordViolation(Feed_Id, Connector_Id, Lookup_Hash, ConnectedTo_Url, ConnectedFrom_IP, ConnectedFrom_UserAgent);
        public static Task AlreFenLicensingViolations_RecordViolationAsync(int? Feed_Id, int? Connector_Id, byte[] Lookup_Hash, string ConnectedTo_Url, string ConnectedFrom_IP, string ConnectedFrom_UserAgent) => Context.Default.AlreFenLicensingViolations_RecordViolationAsync(Feed_Id, Connector_Id, Lookup_Hash, ConnectedTo_Url, ConnectedFrom_IP, ConnectedFrom_UserAgent);
        /// <summary>
        /// Identifies the package by type, group, name, version and qualifier strings rather than
        /// by an id. They are forwarded verbatim, and this wrapper does no normalising of case,
        /// whitespace or empty strings.
        /// </summary>
        public static void Projects_CreateBuildPackage(int? ProjectBuild_Id, string PackageType_Name, string PackageGroup_Name, string Package_Name, string Package_Version, string Qualifier_Text) => Context.Default.Projects_CreateBuildPackage(ProjectBuild_Id, PackageType_Name, PackageGroup_Name, Package_Name, Package_Version, Qualifier_Text);
        public static Task Projects_CreateBuildPackageAsync(int? ProjectBuild_Id, string PackageType_Name, string PackageGroup_Name, string Package_Name, string Package_Version, string Qualifier_Text) => Context.Default.Projects_CreateBuildPackageAsync(ProjectBuild_Id, PackageType_Name, PackageGroup_Name, Package_Name, Package_Version, Qualifier_Text);
        /// <summary>
        /// Ten arguments are forwarded positionally, and the last two are optional. A call that
        /// stops after LastAnalyzed_Result_Code forwards Vulnerability_Count and ProjectBuild_Id as
        /// null. Keep the order identical to the context method when editing: several adjacent
        /// string or int? parameters would still compile if swapped.
        /// </summary>
        public static int? Projects_CreateOrUpdateBuild(int? Project_Id, string Release_Number, string Build_Number, string ProjectBuildStage_Name, string BuildStatus_Code, string ProjectBuild_Configuration, DateTime? LastAnalyzed_Date, string LastAnalyzed_Result_Code, int? Vulnerability_Count = null, int? ProjectBuild_Id = null) => Context.Default.Projects_CreateOrUpdateBuild(Project_Id, Release_Number, Build_Number, ProjectBuildStage_Name, BuildStatus_Code, ProjectBuild_Configuration, LastAnalyzed_Date, LastAnalyzed_Result_Code, Vulnerability_Count, ProjectBuild_Id);
        public static Task<int?> Projects_CreateOrUpdateBuildAsync(int? Project_Id, string Release_Number, string Build_Number, string ProjectBuildStage_Name, string BuildStatus_Code, string ProjectBuild_Configuration, DateTime? LastAnalyzed_Date, string LastAnalyzed_Result_Code, int? Vulnerability_Count = null, int? ProjectBuild_Id = null) => Context.Default.Projects_CreateOrUpdateBuildAsync(Project_Id, Release_Number, Build_Number, ProjectBuildStage_Name, BuildStatus_Code, ProjectBuild_Configuration, LastAnalyzed_Date, LastAnalyzed_Result_Code, Vulnerability_Count, ProjectBuild_Id);
        /// <summary>
        /// Comment_Sequence defaults to null and is forwarded as given. The returned nullable int
        /// is whatever the context yields.
        /// </summary>
        public static int? Projects_CreateOrUpdateBuildComment(int? ProjectBuild_Id, string Comment_Text, int? Comment_Sequence = null) => Context.Default.Projects_CreateOrUpdateBuildComment(ProjectBuild_Id, Comment_Text, Comment_Sequence);
        public static Task<int?> Projects_CreateOrUpdateBuildCommentAsync(int? ProjectBuild_Id, string Comment_Text, int? Comment_Sequence = null) => Context.Default.Projects_CreateOrUpdateBuildCommentAsync(ProjectBuild_Id, Comment_Text, Comment_Sequence);
        /// <summary>
        /// ProjectBuildStage_Configuration is passed as an unparsed string, and
        /// ProjectBuildStage_Id is optional and forwarded as null when left out.
        /// </summary>
        public static int? Projects_CreateOrUpdateBuildStage(string ProjectBuildStage_Name, string ProjectBuildStage_Configuration, int? ProjectBuildStage_Id = null) => Context.Default.Projects_CreateOrUpdateBuildStage(ProjectBuildStage_Name, ProjectBuildStage_Configuration, ProjectBuildStage_Id);
        public static Task<int?> Projects_CreateOrUpdateBuildStageAsync(string ProjectBuildStage_Name, string ProjectBuildStage_Configuration, int? ProjectBuildStage_Id = null) => Context.Default.Projects_CreateOrUpdateBuildStageAsync(ProjectBuildStage_Name, ProjectBuildStage_Configuration, ProjectBuildStage_Id);
        /// <summary>
        /// PolicyIds_Csv and FeedIds_Csv are optional and forward null when left out. Null is a
        /// different value from an empty string, and the wrapper does not turn one into the other.
        /// </summary>
        public static int? Projects_CreateOrUpdateProject(string Project_Name, string Project_Description, string Project_Owner, string Project_Configuration, string PolicyIds_Csv = null, string FeedIds_Csv = null, int? Project_Id = null) => Context.Default.Projects_CreateOrUpdateProject(Project_Name, Project_Description, Project_Owner, Project_Configuration, PolicyIds_Csv, FeedIds_Csv, Project_Id);
        public static Task<int?> Projects_CreateOrUpdateProjectAsync(string Project_Name, string Project_Description, string Project_Owner, string Project_Configuration, string PolicyIds_Csv = null, string FeedIds_Csv = null, int? Project_Id = null) => Context.Default.Projects_CreateOrUpdateProjectAsync(Project_Name, Project_Description, Project_Owner, Project_Configuration, PolicyIds_Csv, FeedIds_Csv, Project_Id);
        public static void Projects_DeleteBuild(int? ProjectBuild_Id) => Context.Default.Projects_DeleteBuild(ProjectBuild_Id);
        public static Task Projects_DeleteBuildAsync(int? ProjectBuild_Id) => Context.Default.Projects_DeleteBuildAsync(ProjectBuild_Id);
        /// <summary>
        /// Comments, issues and build packages are addressed by a key pair: the parent id plus a
        /// sequence number or package version id. Both halves are forwarded as given, even when
        /// either is null.
        /// </summary>
        public static void Projects_DeleteBuildComment(int? ProjectBuild_Id, int? Comment_Sequence) => Context.Default.Projects_DeleteBuildComment(ProjectBuild_Id, Comment_Sequence);
        public static Task Projects_DeleteBuildCommentAsync(int? ProjectBuild_Id, int? Comment_Sequence) => Context.Default.Projects_DeleteBuildCommentAsync(ProjectBuild_Id, Comment_Sequence);
        public static void Projects_DeleteBuildPackage(int? ProjectBuild_Id, int? PackageVersion_Id) => Context.Default.Projects_DeleteBuildPackage(ProjectBuild_Id, PackageVersion_Id);
        public static Task Projects_DeleteBuildPackageAsync(int? ProjectBuild_Id, int? PackageVersion_Id) => Context.Default.Projects_DeleteBuildPackageAsync(ProjectBuild_Id, PackageVersion_Id);
        /// <summary>
        /// Build SBOMs are addressed by their own ProjectBuildSbom_Id, not by the build id.
        /// </summary>
        public static void Projects_DeleteBuildSbom(int? ProjectBuildSbom_Id) => Context.Default.Projects_DeleteBuildSbom(ProjectBuildSbom_Id);
        public static Task Projects_DeleteBuildSbomAsync(int? ProjectBuildSbom_Id) => Context.Default.Projects_DeleteBuildSbomAsync(ProjectBuildSbom_Id);
        public static void Projects_DeleteBuildStage(int? ProjectBuildStage_Id) => Context.Default.Projects_DeleteBuildStage(ProjectBuildStage_Id);
        public static Task Projects_DeleteBuildStageAsync(int? ProjectBuildStage_Id) => Context.Default.Projects_DeleteBuildStageAsync(ProjectBuildStage_Id);
        public static void Projects_DeleteIssue(int? Project_Id, int? Issue_Sequence) => Context.Default.Projects_DeleteIssue(Project_Id, Issue_Sequence);
        public static Task Projects_DeleteIssueAsync(int? Project_Id, int? Issue_Sequence) => Context.Default.Projects_DeleteIssueAsync(Project_Id, Issue_Sequence);
        public static void Projects_DeleteProject(int? Project_Id) => Context.Default.Projects_DeleteProject(Project_Id);
        public static Task Projects_DeleteProjectAsync(int? Project_Id) => Context.Default.Projects_DeleteProjectAsync(Project_Id);
        /// <summary>
        /// Single-row reads return a Tables object straight from the context, so what an unknown id
        /// produces is determined there.
        /// </summary>
        public static Tables.ProjectBuilds_Extended Projects_GetBuild(int? ProjectBuild_Id) => Context.Default.Projects_GetBuild(ProjectBuild_Id);
        public static Task<Tables.ProjectBuilds_Extended> Projects_GetBuildAsync(int? ProjectBuild_Id) => Context.Default.Projects_GetBuildAsync(ProjectBuild_Id);
        /// <summary>
        /// Looks up a build by project id plus the Build_Number string instead of by
        /// ProjectBuild_Id, and forwards the string as given.
        /// </summary>
        public static Tables.ProjectBuilds_Extended Projects_GetBuildByProject(int? Project_Id, string Build_Number) => Context.Default.Projects_GetBuildByProject(Project_Id, Build_Number);
        public static Task<Tables.ProjectBuilds_Extended> Projects_GetBuildByProjectAsync(int? Project_Id, string Build_Number) => Context.Default.Projects_GetBuildByProjectAsync(Project_Id, Build_Number);
        public static Tables.ProjectBuildComments Projects_GetBuildComment(int? ProjectBuild_Id, int? Comment_Sequence) => Context.Default.Projects_GetBuildComment(ProjectBuild_Id, Comment_Sequence);
        public static Task<Tables.ProjectBuildComments> Projects_GetBuildCommentAsync(int? ProjectBuild_Id, int? Comment_Sequence) => Context.Default.Projects_GetBuildCommentAsync(ProjectBuild_Id, Comment_Sequence);
        public static Outputs.Projects_GetBuildInfo Projects_GetBuildInfo(int? ProjectBuild_Id) => Context.Default.Projects_GetBuildInfo(ProjectBuild_Id);
        public static Task<Outputs.Projects_GetBuildInfo> Projects_GetBuildInfoAsync(int? ProjectBuild_Id) => Context.Default.Projects_GetBuildInfoAsync(ProjectBuild_Id);
        /// <summary>
        /// All five filters default to null, so a call with no arguments forwards (null, null,
        /// null, null, null). Count is passed as is, and a zero or negative count is not rejected
        /// here.
        /// </summary>
        public static IList<Tables.ProjectBuilds_Extended> Projects_GetBuilds(int? Project_Id = null, YNIndicator? IncludeArchived_Indicator = null, string BuildStatus_Code = null, string Release_Number = null, int? Count = null) => Context.Default.Projects_GetBuilds(Project_Id, IncludeArchived_Indicator, BuildStatus_Code, Release_Number, Count).ToList();
        public static Task<IList<Tables.ProjectBuilds_Extended>> Projects_GetBuildsAsync(int? Project_Id = null, YNIndicator? IncludeArchived_Indicator = null, string BuildStatus_Code = null, string Release_Number = null, int? Count = null) => Context.Default.Projects_GetBuildsAsync(Project_Id, IncludeArchived_Indicator, BuildStatus_Code, Release_Number, Count);
        public static Tables.ProjectBuildSboms Projects_GetBuildSbom(int? ProjectBuildSbom_Id) => Context.Default.Projects_GetBuildSbom(ProjectBuildSbom_Id);
        public static Task<Tables.ProjectBuildSboms> Projects_GetBuildSbomAsync(int? ProjectBuildSbom_Id) => Context.Default.Projects_GetBuildSbomAsync(ProjectBuildSbom_Id);
        /// <summary>
        /// Row_Count is optional and forwarded as null when omitted. The synchronous form copies
        /// the returned rows into a new list.
        /// </summary>
        public static IList<Tables.ProjectBuildSboms> Projects_GetBuildSboms(int? ProjectBuild_Id, int? Row_Count = null) => Context.Default.Projects_GetBuildSboms(ProjectBuild_Id, Row_Count).ToList();
        public static Task<IList<Tables.ProjectBuildSboms>> Projects_GetBuildSbomsAsync(int? ProjectBuild_Id, int? Row_Count = null) => Context.Default.Projects_GetBuildSbomsAsync(ProjectBuild_Id, Row_Count);
        /// <summary>
        /// Package_Version and PackageVersion_Id are both optional. A call may give only the name
        /// parts, a version string, an id or both, and the wrapper does not check them against each
        /// other.
        /// </summary>
        public static IList<Tables.ProjectBuilds_Extended> Projects_GetBuildsByPackage(string PackageType_Name, string PackageGroup_Name, string Package_Name, string Package_Version = null, int? PackageVersion_Id = null, YNIndicator? IncludeInactive_Indicator = null) => Context.Default.Projects_GetBuildsByPackage(PackageType_Name, PackageGroup_Name, Package_Name, Package_Version, PackageVersion_Id, IncludeInactive_Indicator).ToList();
        public static Task<IList<Tables.ProjectBuilds_Extended>> Projects_GetBuildsByPackageAsync(string PackageType_Name, string PackageGroup_Name, string Package_Name, string Package_Version = null, int? PackageVersion_Id = null, YNIndicator? IncludeInactive_Indicator = null) => Context.Default.Projects_GetBuildsByPackageAsync(PackageType_Name, PackageGroup_Name, Package_Name, Package_Version, PackageVersion_Id, IncludeInactive_Indicator);
        /// <summary>
        /// Takes no filters. The sync form lists the context's result with ToList, and the Async
        /// form returns the context's task directly.
        /// </summary>
        public static IList<Tables.ProjectBuildStages> Projects_GetBuildStages() => Context.Default.Projects_GetBuildStages().ToList();
        public static Task<IList<Tables.ProjectBuildStages>> Projects_GetBuildStagesAsync() => Context.Default.Projects_GetBuildStagesAsync();
        public static Tables.ProjectIssues_Extended Projects_GetIssue(int? Project_Id, int? Issue_Sequence) => Context.Default.Projects_GetIssue(Project_Id, Issue_Sequence);
        public static Task<Tables.ProjectIssues_Extended> Projects_GetIssueAsync(int? Project_Id, int? Issue_Sequence) => Context.Default.Projects_GetIssueAsync(Project_Id, Issue_Sequence);
        /// <summary>
        /// Both lookup keys are optional, so Projects_GetProject() forwards (null, null) without
        /// complaint. How the context treats that, or both keys given together, is decided there.
        /// </summary>
        public static Tables.Projects Projects_GetProject(int? Project_Id = null, string Project_Name = null) => Context.Default.Projects_GetProject(Project_Id, Project_Name);
        public static Task<Tables.Projects> Projects_GetProjectAsync(int? Project_Id = null, string Project_Name = null) => Context.Default.Projects_GetProjectAsync(Project_Id, Project_Name);
        public static Outputs.Projects_GetProjectInfo Projects_GetProjectInfo(int? Project_Id) => Context.Default.Projects_GetProjectInfo(Project_Id);
        public static Task<Outputs.Projects_GetProjectInfo> Projects_GetProjectInfoAsync(int? Project_Id) => Context.Default.Projects_GetProjectInfoAsync(Project_Id);
        public static IList<Tables.Projects> Projects_GetProjects() => Context.Default.Projects_GetProjects().ToList();
        public static Task<IList<Tables.Projects>> Projects_GetProjectsAsync() => Context.Default.Projects_GetProjectsAsync();
        /// <summary>
        /// Returns Projects_WithLatestBuild rows rather than plain Projects rows, and copies them
        /// with ToList in the sync form.
        /// </summary>
        public static IList<Tables.Projects_WithLatestBuild> Projects_GetProjectsDashboard() => Context.Default.Projects_GetProjectsDashboard().ToList();
        public static Task<IList<Tables.Projects_WithLatestBuild>> Projects_GetProjectsDashboardAsync() => Context.Default.Projects_GetProjectsDashboardAsync();
        /// <summary>
        /// OriginalSbom_Bytes arrives as a VarBinaryInput and is handed over untouched. Format_Code
        /// and the nullable Upload_Date are forwarded as given, so a null Upload_Date is not
        /// replaced with the current time here.
        /// </summary>
        public static void Projects_ImportBuildSbom(int? ProjectBuild_Id, VarBinaryInput OriginalSbom_Bytes, string Format_Code, DateTime? Upload_Date) => Context.Default.Projects_ImportBuildSbom(ProjectBuild_Id, OriginalSbom_Bytes, Format_Code, Upload_Date);
        public static Task Projects_ImportBuildSbomAsync(int? ProjectBuild_Id, VarBinaryInput OriginalSbom_Bytes, string Format_Code, DateTime? Upload_Date) => Context.Default.Projects_ImportBuildSbomAsync(ProjectBuild_Id, OriginalSbom_Bytes, Format_Code, Upload_Date);
        /// <summary>
        /// Names the target stage by ProjectBuildStage_Name rather than by id, and forwards that
        /// string unchanged.
        /// </summary>
        public static void Projects_PromoteBuild(int? ProjectBuild_Id, string ProjectBuildStage_Name) => Context.Default.Projects_PromoteBuild(ProjectBuild_Id, ProjectBuildStage_Name);
        public static Task Projects_PromoteBuildAsync(int? ProjectBuild_Id, string ProjectBuildStage_Name) => Context.Default.Projects_PromoteBuildAsync(ProjectBuild_Id, ProjectBuildStage_Name);
        /// <summary>
        /// Uses the same Project_Id and Issue_Sequence key pair as Projects_GetIssue and
        /// Projects_DeleteIssue, and returns nothing to the caller.
        /// </summary>
        public static void Projects_ResolveIssue(int? Project_Id, int? Issue_Sequence) => Context.Default.Projects_ResolveIssue(Project_Id, Issue_Sequence);
    }
}
