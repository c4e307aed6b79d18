/*
 * Wraps named database commands for policies, feed links, licensing violations, projects and
 * builds as typed methods on Context, each offered in a blocking and an awaitable form under the
 * same command name. Every method builds its parameter set through ArgFactory and hands it to one
 * of Context's executors: ExecuteNonQuery for writes with no result, ExecuteScalar for
 * create-or-update calls returning int?, ExecuteRow for one record, EnumerateTable or
 * ExecuteTableAsync for row lists, and Execute with a DataSet return type for the two commands
 * that yield several result sets. Those two multi-set readers consume their tables in a fixed
 * sequence and copy output values back into the parameter set only after the last read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Privobex.AlreFen.Data.TableTypes;
using Privobex.Data;

#nullable enable

namespace Privobex.AlreFen.Data
{
    public static partial class DB
    {
        partial class Context
        {
            /// <summary>
            /// Sends the policy id and the feed id list to Policies_SetFeeds and returns nothing.
            /// FeedIds_Csv is forwarded as one string, so no splitting or checking of the
            /// individual ids happens in this method. Both arguments are nullable and reach
            /// ArgFactory unchanged.
            /// </summary>
            public Task Policies_SetFeedsAsync(int? Policy_Id, string? FeedIds_Csv) =>
                ExecuteNonQueryAsync("Policies_SetFeeds", DB.Context.ArgFactory.Policies_SetFeeds(Policy_Id, FeedIds_Csv));
            /// <summary>
            /// Blocking twin of the call above; it uses the same command name and the same
            /// ArgFactory builder, so a change to one of the pair has to be mirrored in the other.
            /// </summary>
            public void Policies_SetFeeds(int? Policy_Id, string? FeedIds_Csv) =>
                ExecuteNonQuery("Policies_SetFeeds", DB.Context.ArgFactory.Policies_SetFeeds(Policy_Id, FeedIds_Csv));
            /// <summary>
            /// Returns the command's single scalar typed as int?. PolicyException_Id defaults to
            /// null when omitted. The trailing 2 equals the zero-based position of
            /// PolicyException_Id in the ArgFactory argument list; the same match holds for every
            /// ExecuteScalar call in this file (3, 9, 2, 2 and 6 below).
            /// </summary>
            public int? Policies_CreateOrUpdateException(int? Policy_Id, string PolicyException_Configuration, int? PolicyException_Id = null) =>
                ExecuteScalar<int?>("Policies_CreateOrUpdateException", DB.Context.ArgFactory.Policies_CreateOrUpdateException(Policy_Id, PolicyException_Configuration, PolicyException_Id), 2);
            /// <summary>
            /// Awaitable form of the call above, with the same argument list and the same trailing
            /// 2.
            /// </summary>
            public Task<int?> Policies_CreateOrUpdateExceptionAsync(int? Policy_Id, string PolicyException_Configuration, int? PolicyException_Id = null) =>
                ExecuteScalarAsync<int?>("Policies_CreateOrUpdateException", DB.Context.ArgFactory.Policies_CreateOrUpdateException(Policy_Id, PolicyException_Configuration, PolicyException_Id), 2);
            /// <summary>
            /// Forwards name, override code and rules configuration plus an optional Policy_Id, and
            /// returns the command's scalar as int?. The trailing 3 lines up with Policy_Id, the
            /// fourth argument handed to ArgFactory.
            /// </summary>
            public int? Policies_CreateOrUpdatePolicy(string Policy_Name, string PriorityOverride_Code, string OtherRules_Configuration, int? Policy_Id = null) =>
                ExecuteScalar<int?>("Policies_CreateOrUpdatePolicy", DB.Context.ArgFactory.Policies_CreateOrUpdatePolicy(Policy_Name, PriorityOverride_Code, OtherRules_Configuration, Policy_Id), 3);
            /// <summary>
            /// Awaitable form of the policy create-or-update call; its argument order and trailing
            /// 3 match the blocking form.
            /// </summary>
            public Task<int?> Policies_CreateOrUpdatePolicyAsync(string Policy_Name, string PriorityOverride_Code, string OtherRules_Configuration, int? Policy_Id = null) =>
                ExecuteScalarAsync<int?>("Policies_CreateOrUpdatePolicy", DB.Context.ArgFactory.Policies_CreateOrUpdatePolicy(Policy_Name, PriorityOverride_Code, OtherRules_Configuration, Policy_Id), 3);
            /// <summary>
            /// Deletes by exception id alone. Nothing is returned, so a caller cannot tell from
            /// this method whether any row matched.
            /// </summary>
            public void Policies_DeleteException(int? PolicyException_Id) =>
                ExecuteNonQuery("Policies_DeleteException", DB.Context.ArgFactory.Policies_DeleteException(PolicyException_Id));
            /// <summary>
            /// Awaitable form of the exception delete, built from the same ArgFactory parameter
            /// set.
            /// </summary>
            public Task Policies_DeleteExceptionAsync(int? PolicyException_Id) =>
                ExecuteNonQueryAsync("Policies_DeleteException", DB.Context.ArgFactory.Policies_DeleteException(PolicyException_Id));
            /// <summary>
            /// Deletes by policy id alone; as with the other ExecuteNonQuery calls, no row count or
            /// status comes back to the caller.
            /// </summary>
            public void Policies_DeletePolicy(int? Policy_Id) =>
                ExecuteNonQuery("Policies_DeletePolicy", DB.Context.ArgFactory.Policies_DeletePolicy(Policy_Id));
            /// <summary>
            /// Awaitable form of the policy delete.
            /// </summary>
            public Task Policies_DeletePolicyAsync(int? Policy_Id) =>
                ExecuteNonQueryAsync("Policies_DeletePolicy", DB.Context.ArgFactory.Policies_DeletePolicy(Policy_Id));
            /// <summary>
            /// Runs Policies_GetAllPolicyData once and packs its six result sets into one
            /// Outputs.Policies_GetAllPolicyData object.
            /// </summary>
            public Outputs.Policies_GetAllPolicyData Policies_GetAllPolicyData()
            {
                // The parameter set is kept in a local because CopyOutputValues writes back into
                // this same object after all tables are read.
                var parameters = DB.Context.ArgFactory.Policies_GetAllPolicyData();
                // The DataSet return type asks Execute for a result holding several tables; the
                // using block disposes it only after the output object has been built from all six
                // reads.
                using (var result = this.Execute("Policies_GetAllPolicyData", parameters, Privobex.Data.DatabaseCommandReturnType.DataSet))
                {
                    // Each ReadAndAdvance call works on the same result object with a different
                    // table type, in a fixed sequence; that sequence has to match the order in
                    // which the command returns its result sets, or rows land in the wrong table
                    // type.
                    var tablePolicies = ReadAndAdvance<Tables.Policies>(result);
                    var tablePolicyAssessmentTypeRules = ReadAndAdvance<Tables.PolicyAssessmentTypeRules>(result);
                    var tablePolicyLicenseRules = ReadAndAdvance<Tables.PolicyLicenseRules>(result);
                    // The fourth read is PolicyExceptions; inserting a new table read anywhere
                    // above shifts every later read by one result set.
                    var tablePolicyExceptions = ReadAndAdvance<Tables.PolicyExceptions>(result);
                    var tableFeedPolicies = ReadAndAdvance<Tables.FeedPolicies>(result);
                    var tableProjectPolicies = ReadAndAdvance<Tables.ProjectPolicies>(result);
                    // Placed after the sixth read so output values are copied once every result
                    // set has been consumed. The values go into parameters, which is not part of
                    // the returned object.
                    result.CopyOutputValues(parameters);
                    // Each property takes the table read for it, so the object mirrors the six
                    // result sets one to one.
                    return new DB.Outputs.Policies_GetAllPolicyData()
                    {
                        Policies = tablePolicies,
                        PolicyAssessmentTypeRules = tablePolicyAssessmentTypeRules,
                        PolicyLicenseRules = tablePolicyLicenseRules,
                        PolicyExceptions = tablePolicyExceptions,
                        FeedPolicies = tableFeedPolicies,
                        ProjectPolicies = tableProjectPolicies
                    };
                }
            }
            /// <summary>
            /// Awaitable version with the same six reads in the same order; ConfigureAwait(false)
            /// on every await keeps the continuations off the caller's synchronization context.
            /// </summary>
            public async Task<Outputs.Policies_GetAllPolicyData> Policies_GetAllPolicyDataAsync()
            {
                // Kept in a local for the same reason as in the blocking form: CopyOutputValues
                // fills it after the reads.
                var parameters = DB.Context.ArgFactory.Policies_GetAllPolicyData();
                // The await sits inside the using header, so the result is disposed even if one of
                // the later reads throws.
                using (var result = await this.ExecuteAsync("Policies_GetAllPolicyData", parameters, Privobex.Data.DatabaseCommandReturnType.DataSet).ConfigureAwait(false))
                {
                    // Each read is awaited before the next starts, so the tables are consumed
                    // strictly one after another on the one result object.
                    var tablePolicies = await ReadAndAdvanceAsync<Tables.Policies>(result).ConfigureAwait(false);
                    var tablePolicyAssessmentTypeRules = await ReadAndAdvanceAsync<Tables.PolicyAssessmentTypeRules>(result).ConfigureAwait(false);
                    var tablePolicyLicenseRules = await ReadAndAdvanceAsync<Tables.PolicyLicenseRules>(result).ConfigureAwait(false);
                    var tablePolicyExceptions = await ReadAndAdvanceAsync<Tables.PolicyExceptions>(result).ConfigureAwait(false);
                    var tableFeedPolicies = await ReadAndAdvanceAsync<Tables.FeedPolicies>(result).ConfigureAwait(false);
                    var tableProjectPolicies = await ReadAndAdvanceAsync<Tables.ProjectPolicies>(result).ConfigureAwait(false);
                    // As in the blocking form, copying output values waits until the sixth read
                    // has completed.
                    result.CopyOutputValues(parameters);
                    // Property mapping matches the blocking form exactly, so both forms hand
                    // callers the same shape.
                    return new DB.Outputs.Policies_GetAllPolicyData()
                    {
                        Policies = tablePolicies,
                        PolicyAssessmentTypeRules = tablePolicyAssessmentTypeRules,
                        PolicyLicenseRules = tablePolicyLicenseRules,
                        PolicyExceptions = tablePolicyExceptions,
                        FeedPolicies = tableFeedPolicies,
                        ProjectPolicies = tableProjectPolicies
                    };
                }
            }
            /// <summary>
            /// Forwards Policy_Id and the entry sequence to ArgFactory as given. The generic
            /// parameter only has to implement IPolicyAssessmentRuleEntry, so callers can pass
            /// their own entry types without converting them first; this method neither copies nor
            /// checks the sequence.
            /// </summary>
            public void Policies_UpdatePolicyAssessmentRules<TPolicyAssessmentRuleEntry>(int? Policy_Id, IEnumerable<TPolicyAssessmentRuleEntry> AssessmentRules_Table) where TPolicyAssessmentRuleEntry : IPolicyAssessmentRuleEntry =>
                ExecuteNonQuery("Policies_UpdatePolicyAssessmentRules", DB.Context.ArgFactory.Policies_UpdatePolicyAssessmentRules(Policy_Id, AssessmentRules_Table));
            /// <summary>
            /// Awaitable form of the assessment-rules update, with the same generic constraint.
            /// </summary>
            public Task Policies_UpdatePolicyAssessmentRulesAsync<TPolicyAssessmentRuleEntry>(int? Policy_Id, IEnumerable<TPolicyAssessmentRuleEntry> AssessmentRules_Table) where TPolicyAssessmentRuleEntry : IPolicyAssessmentRuleEntry =>
                ExecuteNonQueryAsync("Policies_UpdatePolicyAssessmentRules", DB.Context.ArgFactory.Policies_UpdatePolicyAssessmentRules(Policy_Id, AssessmentRules_Table));
            /// <summary>
            /// License-rule counterpart of the assessment-rules update: same shape, with entries
            /// constrained to IPolicyLicenseRuleEntry.
            /// </summary>
            public void Policies_UpdatePolicyLicenseRules<TPolicyLicenseRuleEntry>(int? Policy_Id, IEnumerable<TPolicyLicenseRuleEntry> LicenseRules_Table) where TPolicyLicenseRuleEntry : IPolicyLicenseRuleEntry =>
                ExecuteNonQuery("Policies_UpdatePolicyLicenseRules", DB.Context.ArgFactory.Policies_UpdatePolicyLicenseRules(Policy_Id, LicenseRules_Table));
            /// <summary>
            /// Awaitable form of the license-rules update.
            /// </summary>
            public Task Policies_UpdatePolicyLicenseRulesAsync<TPolicyLicenseRuleEntry>(int? Policy_Id, IEnumerable<TPolicyLicenseRuleEntry> LicenseRules_Table) where TPolicyLicenseRuleEntry : IPolicyLicenseRuleEntry =>
                ExecuteNonQueryAsync("Policies_UpdatePolicyLicenseRules", DB.Context.ArgFactory.Policies_UpdatePolicyLicenseRules(Policy_Id, LicenseRules_Table));
            /// <summary>
            /// Calls AlreFenLicensingViolations_DeleteAllViolations with a parameter set built from
            /// no arguments; nothing is returned.
            /// </summary>
            public void AlreFenLicensingViolations_DeleteAllViolations() =>
                ExecuteNonQuery("AlreFenLicensingViolations_DeleteAllViolations", DB.Context.ArgFactory.AlreFenLicensingViolations_DeleteAllViolations());
            /// <summary>
            /// Awaitable form of the delete-all call above.
            /// </summary>
            public Task AlreFenLicensingViolations_DeleteAllViolationsAsync() =>
                ExecuteNonQueryAsync("AlreFenLicensingViolations_DeleteAllViolations", DB.Context.ArgFactory.AlreFenLicensingViolations_DeleteAllViolations());
            /// <summary>
            /// Both filters default to null and are forwarded unchanged. The blocking form returns
            /// IEnumerable from EnumerateTable, while the awaitable form below returns IList from
            /// ExecuteTableAsync, so code moving between the two should not assume list members
            /// such as Count or indexing on the blocking result.
            /// </summary>
            public IEnumerable<Privobex.AlreFen.Data.Tables.AlreFenLicensingViolations_Extended> AlreFenLicensingViolations_GetViolations(int? Feed_Id = default(int?), int? Violation_Count = default(int?)) =>
                EnumerateTable<Privobex.AlreFen.Data.Tables.AlreFenLicensingViolations_Extended>("AlreFenLicensingViolations_GetViolations", DB.Context.ArgFactory.AlreFenLicensingViolations_GetViolations(Feed_Id, Violation_Count));
            /// <summary>
            /// Awaitable listing with the same filters; the rows come back as an IList of
            /// AlreFenLicensingViolations_Extended.
            /// </summary>
            public Task<IList<Privobex.AlreFen.Data.Tables.AlreFenLicensingViolations_Extended>> AlreFenLicensingViolations_GetViolationsAsync(int? Feed_Id = default(int?), int? Violation_Count = default(int?)) =>
                ExecuteTableAsync<Privobex.AlreFen.Data.Tables.AlreFenLicensingViolations_Extended>("AlreFenLicensingViolations_GetViolations", DB.Context.ArgFactory.AlreFenLicensingViolations_GetViolations(Feed_Id, Violation_Count));
            /// <summary>
            /// All six values are nullable and go to ArgFactory unchanged, including the
            /// Lookup_Hash byte array; no id or count is returned.
            /// </summary>
            public void AlreFenLicensingViolations_RecordViolation(int? Feed_Id, int? Connector_Id, byte[]? Lookup_Hash, string? ConnectedTo_Url, string? ConnectedFrom_IP, string? ConnectedFrom_UserAgent) =>
                ExecuteNonQuery("AlreFenLicensingViolations_RecordViolation", DB.Context.ArgFactory.AlreFenLicensingViolations_RecordViolation(Feed_Id, Connector_Id, Lookup_Hash, ConnectedTo_Url, ConnectedFrom_IP, ConnectedFrom_UserAgent));
            /// <summary>
            /// Awaitable form of the violation record call.
            /// </summary>
            public Task AlreFenLicensingViolations_RecordViolationAsync(int? Feed_Id, int? Connector_Id, byte[]? Lookup_Hash, string? ConnectedTo_Url, string? ConnectedFrom_IP, string? ConnectedFrom_UserAgent) =>
                ExecuteNonQueryAsync("AlreFenLicensingViolations_RecordViolation", DB.Context.ArgFactory.AlreFenLicensingViolations_RecordViolation(Feed_Id, Connector_Id, Lookup_Hash, ConnectedTo_Url, ConnectedFrom_IP, ConnectedFrom_UserAgent));
            /// <summary>
            /// Sends the build id with five package descriptor strings. Unlike the CreateOrUpdate
            /// calls, which return an int?, nothing comes back here.
            /// </summary>
            public void Projects_CreateBuildPackage(int? ProjectBuild_Id, string? PackageType_Name, string? PackageGroup_Name, string? Package_Name, string? Package_Version, string? Qualifier_Text) =>
                ExecuteNonQuery("Projects_CreateBuildPackage", DB.Context.ArgFactory.Projects_CreateBuildPackage(ProjectBuild_Id, PackageType_Name, PackageGroup_Name, Package_Name, Package_Version, Qualifier_Text));
            /// <summary>
            /// Awaitable form of the build package create call.
            /// </summary>
            public Task Projects_CreateBuildPackageAsync(int? ProjectBuild_Id, string? PackageType_Name, string? PackageGroup_Name, string? Package_Name, string? Package_Version, string? Qualifier_Text) =>
                ExecuteNonQueryAsync("Projects_CreateBuildPackage", DB.Context.ArgFactory.Projects_CreateBuildPackage(ProjectBuild_Id, PackageType_Name, PackageGroup_Name, Package_Name, Package_Version, Qualifier_Text));
            /// <summary>
            /// Ten arguments are forwarded in declaration order; Vulnerability_Count and
            /// ProjectBuild_Id are optional and default to null. The trailing 9 equals the
            /// zero-based position of ProjectBuild_Id, the tenth argument. LastAnalyzed_Date is a
            /// DateTime? passed on without conversion, so its Kind is whatever the caller supplied.
            /// </summary>
            public int? Projects_CreateOrUpdateBuild(int? Project_Id, string? Release_Number, string? Build_Number, string? ProjectBuildStage_Name, string? BuildStatus_Code, string? ProjectBuild_Configuration, DateTime? LastAnalyzed_Date, string? LastAnalyzed_Result_Code, int? Vulnerability_Count = default(int?), int? ProjectBuild_Id = default(int?)) =>
                ExecuteScalar<int?>("Projects_CreateOrUpdateBuild", DB.Context.ArgFactory.Projects_CreateOrUpdateBuild(Project_Id, Release_Number, Build_Number, ProjectBuildStage_Name, BuildStatus_Code, ProjectBuild_Configuration, LastAnalyzed_Date, LastAnalyzed_Result_Code, Vulnerability_Count, ProjectBuild_Id), 9);
            /// <summary>
            /// Awaitable form of the build create-or-update, with the same argument order and
            /// trailing 9.
            /// </summary>
            public Task<int?> Projects_CreateOrUpdateBuildAsync(int? Project_Id, string? Release_Number, string? Build_Number, string? ProjectBuildStage_Name, string? BuildStatus_Code, string? ProjectBuild_Configuration, DateTime? LastAnalyzed_Date, string? LastAnalyzed_Result_Code, int? Vulnerability_Count = default(int?), int? ProjectBuild_Id = default(int?)) =>
                ExecuteScalarAsync<int?>("Projects_CreateOrUpdateBuild", DB.Context.ArgFactory.Projects_CreateOrUpdateBuild(Project_Id, Release_Number, Build_Number, ProjectBuildStage_Name, BuildStatus_Code, ProjectBuild_Configuration, LastAnalyzed_Date, LastAnalyzed_Result_Code, Vulnerability_Count, ProjectBuild_Id), 9);
            /// <summary>
            /// Comment_Sequence is optional and defaults to null; the returned int? is the
            /// command's scalar. The trailing 2 lines up with Comment_Sequence, third in the
            /// ArgFactory list.
            /// </summary>
            public int? Projects_CreateOrUpdateBuildComment(int? ProjectBuild_Id, string? Comment_Text, int? Comment_Sequence = default(int?)) =>
                ExecuteScalar<int?>("Projects_CreateOrUpdateBuildComment", DB.Context.ArgFactory.Projects_CreateOrUpdateBuildComment(ProjectBuild_Id, Comment_Text, Comment_Sequence), 2);
            /// <summary>
            /// Awaitable form of the build comment create-or-update.
            /// </summary>
            public Task<int?> Projects_CreateOrUpdateBuildCommentAsync(int? ProjectBuild_Id, string? Comment_Text, int? Comment_Sequence = default(int?)) =>
                ExecuteScalarAsync<int?>("Projects_CreateOrUpdateBuildComment", DB.Context.ArgFactory.Projects_CreateOrUpdateBuildComment(ProjectBuild_Id, Comment_Text, Comment_Sequence), 2);
            /// <summary>
            /// Stage name and configuration with an optional ProjectBuildStage_Id, which sits at
            /// position 2 to match the trailing 2.
            /// </summary>
            public int? Projects_CreateOrUpdateBuildStage(string? ProjectBuildStage_Name, string? ProjectBuildStage_Configuration, int? ProjectBuildStage_Id = default(int?)) =>
                ExecuteScalar<int?>("Projects_CreateOrUpdateBuildStage", DB.Context.ArgFactory.Projects_CreateOrUpdateBuildStage(ProjectBuildStage_Name, ProjectBuildStage_Configuration, ProjectBuildStage_Id), 2);
            /// <summary>
            /// Awaitable form of the build stage create-or-update.
            /// </summary>
            public Task<int?> Projects_CreateOrUpdateBuildStageAsync(string? ProjectBuildStage_Name, string? ProjectBuildStage_Configuration, int? ProjectBuildStage_Id = default(int?)) =>
                ExecuteScalarAsync<int?>("Projects_CreateOrUpdateBuildStage", DB.Context.ArgFactory.Projects_CreateOrUpdateBuildStage(ProjectBuildStage_Name, ProjectBuildStage_Configuration, ProjectBuildStage_Id), 2);
            /// <summary>
            /// PolicyIds_Csv and FeedIds_Csv are optional strings forwarded unparsed alongside the
            /// project fields. Project_Id comes last, at the zero-based position 6 that the
            /// trailing 6 gives.
            /// </summary>
            public int? Projects_CreateOrUpdateProject(string? Project_Name, string? Project_Description, string? Project_Owner, string? Project_Configuration, string? PolicyIds_Csv = null, string? FeedIds_Csv = null, int? Project_Id = default(int?)) =>
                ExecuteScalar<int?>("Projects_CreateOrUpdateProject", DB.Context.ArgFactory.Projects_CreateOrUpdateProject(Project_Name, Project_Description, Project_Owner, Project_Configuration, PolicyIds_Csv, FeedIds_Csv, Project_Id), 6);
            /// <summary>
            /// Awaitable form of the project create-or-update, with the same seven arguments in the
            /// same order.
            /// </summary>
            public Task<int?> Projects_CreateOrUpdateProjectAsync(string? Project_Name, string? Project_Description, string? Project_Owner, string? Project_Configuration, string? PolicyIds_Csv = null, string? FeedIds_Csv = null, int? Project_Id = default(int?)) =>
                ExecuteScalarAsync<int?>("Projects_CreateOrUpdateProject", DB.Context.ArgFactory.Projects_CreateOrUpdateProject(Project_Name, Project_Description, Project_Owner, Project_Configuration, PolicyIds_Csv, FeedIds_Csv, Project_Id), 6);
            /// <summary>
            /// Deletes by build id alone and returns nothing.
            /// </summary>
            public void Projects_DeleteBuild(int? ProjectBuild_Id) =>
                ExecuteNonQuery("Projects_DeleteBuild", DB.Context.ArgFactory.Projects_DeleteBuild(ProjectBuild_Id));
            public Task Projects_DeleteBuildAsync(int? ProjectBuild_Id) =>
                ExecuteNonQueryAsync("Projects_DeleteBuild", DB.Context.ArgFactory.Projects_DeleteBuild(ProjectBuild_Id));
            /// <summary>
            /// Keyed by build id plus comment sequence, the same pair Projects_GetBuildComment
            /// takes for a lookup.
            /// </summary>
            public void Projects_DeleteBuildComment(int? ProjectBuild_Id, int? Comment_Sequence) =>
                ExecuteNonQuery("Projects_DeleteBuildComment", DB.Context.ArgFactory.Projects_DeleteBuildComment(ProjectBuild_Id, Comment_Sequence));
            public Task Projects_DeleteBuildCommentAsync(int? ProjectBuild_Id, int? Comment_Sequence) =>
                ExecuteNonQueryAsync("Projects_DeleteBuildComment", DB.Context.ArgFactory.Projects_DeleteBuildComment(ProjectBuild_Id, Comment_Sequence));
            /// <summary>
            /// Takes a PackageVersion_Id, whereas Projects_CreateBuildPackage takes descriptor
            /// strings, so a caller removing a package needs its version id rather than its name
            /// and version.
            /// </summary>
            public void Projects_DeleteBuildPackage(int? ProjectBuild_Id, int? PackageVersion_Id) =>
                ExecuteNonQuery("Projects_DeleteBuildPackage", DB.Context.ArgFactory.Projects_DeleteBuildPackage(ProjectBuild_Id, PackageVersion_Id));
            public Task Projects_DeleteBuildPackageAsync(int? ProjectBuild_Id, int? PackageVersion_Id) =>
                ExecuteNonQueryAsync("Projects_DeleteBuildPackage", DB.Context.ArgFactory.Projects_DeleteBuildPackage(ProjectBuild_Id, PackageVersion_Id));
            /// <summary>
            /// Keyed by ProjectBuildSbom_Id alone, the same key Projects_GetBuildSbom uses.
            /// </summary>
            public void Projects_DeleteBuildSbom(int? ProjectBuildSbom_Id) =>
                ExecuteNonQuery("Projects_DeleteBuildSbom", DB.Context.ArgFactory.Projects_DeleteBuildSbom(ProjectBuildSbom_Id));
            public Task Projects_DeleteBuildSbomAsync(int? ProjectBuildSbom_Id) =>
                ExecuteNonQueryAsync("Projects_DeleteBuildSbom", DB.Context.ArgFactory.Projects_DeleteBuildSbom(ProjectBuildSbom_Id));
            /// <summary>
            /// Deletes a build stage by ProjectBuildStage_Id, the id the stage create-or-update
            /// accepts.
            /// </summary>
            public void Projects_DeleteBuildStage(int? ProjectBuildStage_Id) =>
                ExecuteNonQuery("Projects_DeleteBuildStage", DB.Context.ArgFactory.Projects_DeleteBuildStage(ProjectBuildStage_Id));
            public Task Projects_DeleteBuildStageAsync(int? ProjectBuildStage_Id) =>
                ExecuteNonQueryAsync("Projects_DeleteBuildStage", DB.Context.ArgFactory.Projects_DeleteBuildStage(ProjectBuildStage_Id));
            /// <summary>
            /// Keyed by project id plus issue sequence, the same pair Projects_GetIssue takes.
            /// </summary>
            public void Projects_DeleteIssue(int? Project_Id, int? Issue_Sequence) =>
                ExecuteNonQuery("Projects_DeleteIssue", DB.Context.ArgFactory.Projects_DeleteIssue(Project_Id, Issue_Sequence));
            public Task Projects_DeleteIssueAsync(int? Project_Id, int? Issue_Sequence) =>
                ExecuteNonQueryAsync("Projects_DeleteIssue", DB.Context.ArgFactory.Projects_DeleteIssue(Project_Id, Issue_Sequence));
            /// <summary>
            /// Deletes by project id alone and returns nothing.
            /// </summary>
            public void Projects_DeleteProject(int? Project_Id) =>
                ExecuteNonQuery("Projects_DeleteProject", DB.Context.ArgFactory.Projects_DeleteProject(Project_Id));
            public Task Projects_DeleteProjectAsync(int? Project_Id) =>
                ExecuteNonQueryAsync("Projects_DeleteProject", DB.Context.ArgFactory.Projects_DeleteProject(Project_Id));
            /// <summary>
            /// ExecuteRow maps the command's row into ProjectBuilds_Extended. The same type also
            /// comes back from Projects_GetBuildByProject, Projects_GetBuilds,
            /// Projects_GetBuildsByPackage and the first table of Projects_GetBuildInfo, so a
            /// change to its shape reaches all of them.
            /// </summary>
            public Privobex.AlreFen.Data.Tables.ProjectBuilds_Extended Projects_GetBuild(int? ProjectBuild_Id) =>
                ExecuteRow<Privobex.AlreFen.Data.Tables.ProjectBuilds_Extended>("Projects_GetBuild", DB.Context.ArgFactory.Projects_GetBuild(ProjectBuild_Id));
            /// <summary>
            /// Awaitable single-build lookup.
            /// </summary>
            public Task<Privobex.AlreFen.Data.Tables.ProjectBuilds_Extended> Projects_GetBuildAsync(int? ProjectBuild_Id) =>
                ExecuteRowAsync<Privobex.AlreFen.Data.Tables.ProjectBuilds_Extended>("Projects_GetBuild", DB.Context.ArgFactory.Projects_GetBuild(ProjectBuild_Id));
            /// <summary>
            /// Looks a build up by project id and build number string instead of by
            /// ProjectBuild_Id.
            /// </summary>
            public Privobex.AlreFen.Data.Tables.ProjectBuilds_Extended Projects_GetBuildByProject(int? Project_Id, string? Build_Number) =>
                ExecuteRow<Privobex.AlreFen.Data.Tables.ProjectBuilds_Extended>("Projects_GetBuildByProject", DB.Context.ArgFactory.Projects_GetBuildByProject(Project_Id, Build_Number));
            public Task<Privobex.AlreFen.Data.Tables.ProjectBuilds_Extended> Projects_GetBuildByProjectAsync(int? Project_Id, string? Build_Number) =>
                ExecuteRowAsync<Privobex.AlreFen.Data.Tables.ProjectBuilds_Extended>("Projects_GetBuildByProject", DB.Context.ArgFactory.Projects_GetBuildByProject(Project_Id, Build_Number));
            /// <summary>
            /// Single comment lookup by the build id and comment sequence pair.
            /// </summary>
            public Privobex.AlreFen.Data.Tables.ProjectBuildComments Projects_GetBuildComment(int? ProjectBuild_Id, int? Comment_Sequence) =>
                ExecuteRow<Privobex.AlreFen.Data.Tables.ProjectBuildComments>("Projects_GetBuildComment", DB.Context.ArgFactory.Projects_GetBuildComment(ProjectBuild_Id, Comment_Sequence));
            public Task<Privobex.AlreFen.Data.Tables.ProjectBuildComments> Projects_GetBuildCommentAsync(int? ProjectBuild_Id, int? Comment_Sequence) =>
                ExecuteRowAsync<Privobex.AlreFen.Data.Tables.ProjectBuildComments>("Projects_GetBuildComment", DB.Context.ArgFactory.Projects_GetBuildComment(ProjectBuild_Id, Comment_Sequence));
            /// <summary>
            /// Runs Projects_GetBuildInfo once and reads nine result sets; the first is cut down to
            /// a single row, while the other eight are kept whole.
            /// </summary>
            public Outputs.Projects_GetBuildInfo Projects_GetBuildInfo(int? ProjectBuild_Id)
            {
                // Held in a local so CopyOutputValues can write back into it after the reads.
                var parameters = DB.Context.ArgFactory.Projects_GetBuildInfo(ProjectBuild_Id);
                // DataSet is needed because the command yields several tables; the using block
                // disposes the result after the output object is built.
                using (var result = this.Execute(
                    "Projects_GetBuildInfo",
                    parameters,
                    Privobex.Data.DatabaseCommandReturnType.DataSet
                ))
                {
                    // FirstOrDefault keeps only the first row of the build result set. If that set
                    // is empty, ProjectBuilds_Extended becomes the type's default value (null for
                    // a class) while the remaining eight tables are still read, so callers should
                    // check it before relying on the rest.
                    var tableProjectBuilds_Extended = ReadAndAdvance<Privobex.AlreFen.Data.Tables.ProjectBuilds_Extended>(result).FirstOrDefault();
                    // From here each read takes a whole table, in the sequence the command returns
                    // them; reordering these lines would map rows onto the wrong table types.
                    var tableProjectBuildPackages_Extended = ReadAndAdvance<Privobex.AlreFen.Data.Tables.ProjectBuildPackages_Extended>(result);
                    var tableProjectBuildPackages_Feeds = ReadAndAdvance<Privobex.AlreFen.Data.Tables.ProjectBuildPackages_Feeds>(result);
                    var tablePackageLicenses_Extended = ReadAndAdvance<Privobex.AlreFen.Data.Tables.PackageLicenses_Extended>(result);
                    var tableProjectBuildComments = ReadAndAdvance<Privobex.AlreFen.Data.Tables.ProjectBuildComments>(result);
                    var tableProjectIssues_Extended = ReadAndAdvance<Privobex.AlreFen.Data.Tables.ProjectIssues_Extended>(result);
                    // The three Pgvd tables are read last, after issues; their position in this
                    // sequence has to match the command's output.
                    var tablePgvdVulnerabilities_Extended = ReadAndAdvance<Privobex.AlreFen.Data.Tables.PgvdVulnerabilities_Extended>(result);
                    var tablePgvdPackageNames_Extended = ReadAndAdvance<Privobex.AlreFen.Data.Tables.PgvdPackageNames_Extended>(result);
                    var tablePgvdAssessments_Extended = ReadAndAdvance<Privobex.AlreFen.Data.Tables.PgvdAssessments_Extended>(result);
                    // Placed after the ninth read so output values are copied only once every
                    // result set has been consumed.
                    result.CopyOutputValues(parameters);
                    // Each property takes the table read for it, so the nine reads map one to one
                    // onto the output object.
                    return new DB.Outputs.Projects_GetBuildInfo(){
                        ProjectBuilds_Extended = tableProjectBuilds_Extended,
                        ProjectBuildPackages_Extended = tableProjectBuildPackages_Extended,
                        ProjectBuildPackages_Feeds = tableProjectBuildPackages_Feeds,
                        PackageLicenses_Extended = tablePackageLicenses_Extended,
                        ProjectBuildComments = tableProjectBuildComments,
                        ProjectIssues_Extended = tableProjectIssues_Extended,
                        PgvdVulnerabilities_Extended = tablePgvdVulnerabilities_Extended,
                        PgvdPackageNames_Extended = tablePgvdPackageNames_Extended,
                        PgvdAssessments_Extended = tablePgvdAssessments_Extended
                    };
                }
            }
            /// <summary>
            /// Awaitable version with the same nine reads in the same order; each await uses
            /// ConfigureAwait(false).
            /// </summary>
            public async Task<Outputs.Projects_GetBuildInfo> Projects_GetBuildInfoAsync(int? ProjectBuild_Id)
            {
                // Kept in a local, as in the blocking form, for the output values copied back
                // after the reads.
                var parameters = DB.Context.ArgFactory.Projects_GetBuildInfo(ProjectBuild_Id);
                // The await sits inside the using header, so the result is disposed even if a
                // later read throws.
                using (var result = (await this.ExecuteAsync(
                    "Projects_GetBuildInfo",
                    parameters,
                    Privobex.Data.DatabaseCommandReturnType.DataSet
                ).ConfigureAwait(false)))
                {
                    // The await is parenthesized so FirstOrDefault applies to the awaited rows
                    // rather than to the task; an empty build set again yields the default value.
                    var tableProjectBuilds_Extended = (await ReadAndAdvanceAsync<Privobex.AlreFen.Data.Tables.ProjectBuilds_Extended>(result).ConfigureAwait(false)).FirstOrDefault();
                    var tableProjectBuildPackages_Extended = await ReadAndAdvanceAsync<Privobex.AlreFen.Data.Tables.ProjectBuildPackages_Extended>(result).ConfigureAwait(false);
                    var tableProjectBuildPackages_Feeds = await ReadAndAdvanceAsync<Privobex.AlreFen.Data.Tables.ProjectBuildPackages_Feeds>(result).ConfigureAwait(false);
                    var tablePackageLicenses_Extended = await ReadAndAdvanceAsync<Privobex.AlreFen.Data.Tables.PackageLicenses_Extended>(result).ConfigureAwait(false);
                    var tableProjectBuildComments = await ReadAndAdvanceAsync<Privobex.AlreFen.Data.Tables.ProjectBuildComments>(result).ConfigureAwait(false);
                    var tableProjectIssues_Extended = await ReadAndAdvanceAsync<Privobex.AlreFen.Data.Tables.ProjectIssues_Extended>(result).ConfigureAwait(false);
                    var tablePgvdVulnerabilities_Extended = await ReadAndAdvanceAsync<Privobex.AlreFen.Data.Tables.PgvdVulnerabilities_Extended>(result).ConfigureAwait(false);
                    var tablePgvdPackageNames_Extended = await ReadAndAdvanceAsync<Privobex.AlreFen.Data.Tables.PgvdPackageNames_Extended>(result).ConfigureAwait(false);
                    var tablePgvdAssessments_Extended = await ReadAndAdvanceAsync<Privobex.AlreFen.Data.Tables.PgvdAssessments_Extended>(result).ConfigureAwait(false);
                    // Runs only after the ninth awaited read, matching the blocking form.
                    result.CopyOutputValues(parameters);
                    return new DB.Outputs.Projects_GetBuildInfo(){
                        ProjectBuilds_Extended = tableProjectBuilds_Extended,
                        ProjectBuildPackages_Extended = tableProjectBuildPackages_Extended,
                        ProjectBuildPackages_Feeds = tableProjectBuildPackages_Feeds,
                        PackageLicenses_Extended = tablePackageLicenses_Extended,
                        ProjectBuildComments = tableProjectBuildComments,
                        ProjectIssues_Extended = tableProjectIssues_Extended,
                        PgvdVulnerabilities_Extended = tablePgvdVulnerabilities_Extended,
                        PgvdPackageNames_Extended = tablePgvdPackageNames_Extended,
                        PgvdAssessments_Extended = tablePgvdAssessments_Extended
                    };
                }
            }
            /// <summary>
            /// All five filters are optional and default to null. IncludeArchived_Indicator is a
            /// nullable YNIndicator, so unless set it reaches the command as null rather than
            /// either indicator value.
            /// </summary>
            public IEnumerable<Privobex.AlreFen.Data.Tables.ProjectBuilds_Extended> Projects_GetBuilds(int? Project_Id = default(int?), YNIndicator? IncludeArchived_Indicator = default(YNIndicator?), string? BuildStatus_Code = null, string? Release_Number = null, int? Count = default(int?)) =>
                EnumerateTable<Privobex.AlreFen.Data.Tables.ProjectBuilds_Extended>("Projects_GetBuilds", DB.Context.ArgFactory.Projects_GetBuilds(Project_Id, IncludeArchived_Indicator, BuildStatus_Code, Release_Number, Count));
            /// <summary>
            /// Awaitable form of the filtered build listing, returning an IList instead of an
            /// IEnumerable.
            /// </summary>
            public Task<IList<Privobex.AlreFen.Data.Tables.ProjectBuilds_Extended>> Projects_GetBuildsAsync(int? Project_Id = default(int?), YNIndicator? IncludeArchived_Indicator = default(YNIndicator?), string? BuildStatus_Code = null, string? Release_Number = null, int? Count = default(int?)) =>
                ExecuteTableAsync<Privobex.AlreFen.Data.Tables.ProjectBuilds_Extended>("Projects_GetBuilds", DB.Context.ArgFactory.Projects_GetBuilds(Project_Id, IncludeArchived_Indicator, BuildStatus_Code, Release_Number, Count));
            /// <summary>
            /// Single SBOM row by its id.
            /// </summary>
            public Privobex.AlreFen.Data.Tables.ProjectBuildSboms Projects_GetBuildSbom(int? ProjectBuildSbom_Id) =>
                ExecuteRow<Privobex.AlreFen.Data.Tables.ProjectBuildSboms>("Projects_GetBuildSbom", DB.Context.ArgFactory.Projects_GetBuildSbom(ProjectBuildSbom_Id));
            public Task<Privobex.AlreFen.Data.Tables.ProjectBuildSboms> Projects_GetBuildSbomAsync(int? ProjectBuildSbom_Id) =>
                ExecuteRowAsync<Privobex.AlreFen.Data.Tables.ProjectBuildSboms>("Projects_GetBuildSbom", DB.Context.ArgFactory.Projects_GetBuildSbom(ProjectBuildSbom_Id));
            /// <summary>
            /// Row_Count is optional and defaults to null; ProjectBuild_Id has no default and must
            /// be supplied, though it may be null.
            /// </summary>
            public IEnumerable<Privobex.AlreFen.Data.Tables.ProjectBuildSboms> Projects_GetBuildSboms(int? ProjectBuild_Id, int? Row_Count = default(int?)) =>
                EnumerateTable<Privobex.AlreFen.Data.Tables.ProjectBuildSboms>("Projects_GetBuildSboms", DB.Context.ArgFactory.Projects_GetBuildSboms(ProjectBuild_Id, Row_Count));
            public Task<IList<Privobex.AlreFen.Data.Tables.ProjectBuildSboms>> Projects_GetBuildSbomsAsync(int? ProjectBuild_Id, int? Row_Count = default(int?)) =>
                ExecuteTableAsync<Privobex.AlreFen.Data.Tables.ProjectBuildSboms>("Projects_GetBuildSboms", DB.Context.ArgFactory.Projects_GetBuildSboms(ProjectBuild_Id, Row_Count));
            /// <summary>
            /// Package type, group and name are required parameters; version, PackageVersion_Id and
            /// IncludeInactive_Indicator are optional and are all forwarded, null included, to the
            /// same command.
            /// </summary>
            public IEnumerable<Privobex.AlreFen.Data.Tables.ProjectBuilds_Extended> Projects_GetBuildsByPackage(string? PackageType_Name, string? PackageGroup_Name, string? Package_Name, string? Package_Version = null, int? PackageVersion_Id = default(int?), YNIndicator? IncludeInactive_Indicator = default(YNIndicator?)) =>
                EnumerateTable<Privobex.AlreFen.Data.Tables.ProjectBuilds_Extended>("Projects_GetBuildsByPackage", DB.Context.ArgFactory.Projects_GetBuildsByPackage(PackageType_Name, PackageGroup_Name, Package_Name, Package_Version, PackageVersion_Id, IncludeInactive_Indicator));
            /// <summary>
            /// Awaitable form of the by-package listing.
            /// </summary>
            public Task<IList<Privobex.AlreFen.Data.Tables.ProjectBuilds_Extended>> Projects_GetBuildsByPackageAsync(string? PackageType_Name, string? PackageGroup_Name, string? Package_Name, string? Package_Version = null, int? PackageVersion_Id = default(int?), YNIndicator? IncludeInactive_Indicator = default(YNIndicator?)) =>
                ExecuteTableAsync<Privobex.AlreFen.Data.Tables.ProjectBuilds_Extended>("Projects_GetBuildsByPackage", DB.Context.ArgFactory.Projects_GetBuildsByPackage(PackageType_Name, PackageGroup_Name, Package_Name, Package_Version, PackageVersion_Id, IncludeInactive_Indicator));
            /// <summary>
            /// Takes no filters and lists build stages through EnumerateTable.
            /// </summary>
            public IEnumerable<Privobex.AlreFen.Data.Tables.ProjectBuildStages> Projects_GetBuildStages() =>
                EnumerateTable<Privobex.AlreFen.Data.Tables.ProjectBuildStages>("Projects_GetBuildStages", DB.Context.ArgFactory.Projects_GetBuildStages());
            /// <summary>
            /// Awaitable form of the stage listing, returning an IList.
            /// </summary>
            public Task<IList<Privobex.AlreFen.Data.Tables.ProjectBuildStages>> Projects_GetBuildStagesAsync() =>
                ExecuteTableAsync<Privobex.AlreFen.Data.Tables.ProjectBuildStages>("Projects_GetBuildStages", DB.Context.ArgFactory.Projects_GetBuildStages());
            /// <summary>
            /// Single issue lookup by project id and issue sequence.
            /// </summary>
            public Privobex.AlreFen.Data.Tables.ProjectIssues_Extended Projects_GetIssue(int? Project_Id, int? Issue_Sequence) =>
                ExecuteRow<Privobex.AlreFen.Data.Tables.ProjectIssues_Extended>("Projects_GetIssue", DB.Context.ArgFactory.Projects_GetIssue(Project_Id, Issue_Sequence));
            public Task<Privobex.AlreFen.Data.Tables.ProjectIssues_Extended> Projects_GetIssueAsync(int? Project_Id, int? Issue_Sequence) =>
                ExecuteRowAsync<Privobex.AlreFen.Data.Tables.ProjectIssues_Extended>("Projects_GetIssue", DB.Context.ArgFactory.Projects_GetIssue(Project_Id, Issue_Sequence));
            /// <summary>
            /// Both lookup keys are optional and default to null; whichever is omitted reaches the
            /// command as null.
            /// </summary>
            public Privobex.AlreFen.Data.Tables.Projects Projects_GetProject(int? Project_Id = default(int?), string? Project_Name = null) =>
                ExecuteRow<Privobex.AlreFen.Data.Tables.Projects>("Projects_GetProject", DB.Context.ArgFactory.Projects_GetProject(Project_Id, Project_Name));
            /// <summary>
            /// Awaitable form of the project lookup, with the same two optional keys.
            /// </summary>
            public Task<Privobex.AlreFen.Data.Tables.Projects> Projects_GetProjectAsync(int? Project_Id = default(int?), string? Project_Name = null) =>
                ExecuteRowAsync<Privobex.AlreFen.Data.Tables.Projects>("Projects_GetProject", DB.Context.ArgFactory.Projects_GetProject(Project_Id, Project_Name));
        }
    }
}
