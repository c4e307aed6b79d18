/*
 * Gives typed C# calls for database procedures that handle package deletes, install instructions,
 * deployments, promotions, licenses, usage records, package version ids and vulnerability data.
 * Each method follows one path: ArgFactory builds the argument list, and a shared helper on the
 * inherited context runs the procedure named by the string literal. The helper's result becomes
 * nothing, a nullable scalar, one row, a list of rows or a bundle of several result sets. Most
 * operations come as a blocking method plus an Async twin that pass the same procedure name and
 * the same factory call, so the two must be changed together. Multi-set methods read their sets in
 * a fixed order from one disposable result object, copy output values back into the argument list,
 * and return an Outputs object. The shown methods keep no fields of their own; every call builds
 * fresh arguments.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Privobex.Data;
using Privobex.Diagnostics;
namespace Privobex.AlreFen.Data;

#nullable enable

partial class DB
{
    public sealed partial class Context : AlreFenDatabaseContext
    {
        /// <summary>
        /// Runs the install-instruction delete procedure and reads no result back. The returned
        /// Task completes only when the helper finishes, so callers must await it before they rely
        /// on the instruction being gone. A null id goes to the factory unchanged, because every
        /// parameter in this group is a nullable int.
        /// </summary>
        public Task Packages_DeleteInstallInstructionAsync(int? PackageInstallInstruction_Id) => this.ExecuteNonQueryAsync("Packages_DeleteInstallInstruction", ArgFactory.Packages_DeleteInstallInstruction(PackageInstallInstruction_Id));
        /// <summary>
        /// Blocking form of the license delete. The pair of version id and license id goes to the
        /// same factory as the async form on the next line, so a change to the procedure string in
        /// one of them would make the two call different procedures.
        /// </summary>
        public void Packages_DeletePackageLicense(int? PackageVersion_Id, int? License_Id) => this.ExecuteNonQuery("Packages_DeletePackageLicense", ArgFactory.Packages_DeletePackageLicense(PackageVersion_Id, License_Id));
        public Task Packages_DeletePackageLicenseAsync(int? PackageVersion_Id, int? License_Id) => this.ExecuteNonQueryAsync("Packages_DeletePackageLicense", ArgFactory.Packages_DeletePackageLicense(PackageVersion_Id, License_Id));
        /// <summary>
        /// Returns one nullable int from ExecuteScalar rather than a table. UseOldTable_Indicator
        /// and Delete_Count default to null, so a caller may pass only Feed_Id. The trailing
        /// literal 2 is handed to ExecuteScalar as it stands, and the async twin must pass the same
        /// value.
        /// </summary>
        public int? Packages_GetDeletedPackageCount(int? Feed_Id, YNIndicator? UseOldTable_Indicator = default, int? Delete_Count = default) => this.ExecuteScalar<int?>("Packages_GetDeletedPackageCount", ArgFactory.Packages_GetDeletedPackageCount(Feed_Id, UseOldTable_Indicator, Delete_Count), 2);
        public Task<int?> Packages_GetDeletedPackageCountAsync(int? Feed_Id, YNIndicator? UseOldTable_Indicator = default, int? Delete_Count = default) => this.ExecuteScalarAsync<int?>("Packages_GetDeletedPackageCount", ArgFactory.Packages_GetDeletedPackageCount(Feed_Id, UseOldTable_Indicator, Delete_Count), 2);
        /// <summary>
        /// Blocking list reads go through EnumerateTable and return IEnumerable, while the async
        /// twin uses ExecuteTableAsync and returns IList. Code that moves from one to the other
        /// should not assume the blocking result offers indexing or Count without enumerating it.
        /// When Since_Date is left at its default, the factory receives null.
        /// </summary>
        public IEnumerable<Tables.DeletedPackages> Packages_GetDeletedPackages(int? Feed_Id, DateTime? Since_Date = default) => this.EnumerateTable<Tables.DeletedPackages>("Packages_GetDeletedPackages", ArgFactory.Packages_GetDeletedPackages(Feed_Id, Since_Date));
        public Task<IList<Tables.DeletedPackages>> Packages_GetDeletedPackagesAsync(int? Feed_Id, DateTime? Since_Date = default) => this.ExecuteTableAsync<Tables.DeletedPackages>("Packages_GetDeletedPackages", ArgFactory.Packages_GetDeletedPackages(Feed_Id, Since_Date));
        /// <summary>
        /// Returns the Packages_FeedSync row shape rather than DeletedPackages, even though it also
        /// takes only a feed id. Results from this call and the one above are not interchangeable.
        /// </summary>
        public IEnumerable<Tables.Packages_FeedSync> Packages_GetDeletedPackages23(int? Feed_Id) => this.EnumerateTable<Tables.Packages_FeedSync>("Packages_GetDeletedPackages23", ArgFactory.Packages_GetDeletedPackages23(Feed_Id));
        public Task<IList<Tables.Packages_FeedSync>> Packages_GetDeletedPackages23Async(int? Feed_Id) => this.ExecuteTableAsync<Tables.Packages_FeedSync>("Packages_GetDeletedPackages23", ArgFactory.Packages_GetDeletedPackages23(Feed_Id));
        /// <summary>
        /// With PackageInstallInstruction_Id left null, only Feed_Id narrows the call. Passing an
        /// id adds it to the same argument list for the same procedure rather than calling a
        /// separate lookup.
        /// </summary>
        public IEnumerable<Tables.PackageInstallInstructions> Packages_GetInstallInstructions(int? Feed_Id, int? PackageInstallInstruction_Id = default) => this.EnumerateTable<Tables.PackageInstallInstructions>("Packages_GetInstallInstructions", ArgFactory.Packages_GetInstallInstructions(Feed_Id, PackageInstallInstruction_Id));
        public Task<IList<Tables.PackageInstallInstructions>> Packages_GetInstallInstructionsAsync(int? Feed_Id, int? PackageInstallInstruction_Id = default) => this.ExecuteTableAsync<Tables.PackageInstallInstructions>("Packages_GetInstallInstructions", ArgFactory.Packages_GetInstallInstructions(Feed_Id, PackageInstallInstruction_Id));
        /// <summary>
        /// Every filter here is optional, including the feed. A call with no arguments is therefore
        /// valid and sends four nulls to the factory.
        /// </summary>
        public IEnumerable<Tables.PackageDeployments> Packages_GetPackageDeployments(int? Feed_Id = default, string? Package_Name = default, string? Group_Name = default, string? Version_Text = default) => this.EnumerateTable<Tables.PackageDeployments>("Packages_GetPackageDeployments", ArgFactory.Packages_GetPackageDeployments(Feed_Id, Package_Name, Group_Name, Version_Text));
        public Task<IList<Tables.PackageDeployments>> Packages_GetPackageDeploymentsAsync(int? Feed_Id = default, string? Package_Name = default, string? Group_Name = default, string? Version_Text = default) => this.ExecuteTableAsync<Tables.PackageDeployments>("Packages_GetPackageDeployments", ArgFactory.Packages_GetPackageDeployments(Feed_Id, Package_Name, Group_Name, Version_Text));
        /// <summary>
        /// All filters are names and text, not numeric ids. The factory call takes them in exactly
        /// the parameter order, so adding a filter means updating the signature, this factory call
        /// and the async twin together.
        /// </summary>
        public IEnumerable<Tables.PackagePromotions_Extended> Packages_GetPackagePromotions(string? Package_Name = default, string? Group_Name = default, string? From_Feed_Name = default, string? To_Feed_Name = default, string? Version_Text = default) => this.EnumerateTable<Tables.PackagePromotions_Extended>("Packages_GetPackagePromotions", ArgFactory.Packages_GetPackagePromotions(Package_Name, Group_Name, From_Feed_Name, To_Feed_Name, Version_Text));
        public Task<IList<Tables.PackagePromotions_Extended>> Packages_GetPackagePromotionsAsync(string? Package_Name = default, string? Group_Name = default, string? From_Feed_Name = default, string? To_Feed_Name = default, string? Version_Text = default) => this.ExecuteTableAsync<Tables.PackagePromotions_Extended>("Packages_GetPackagePromotions", ArgFactory.Packages_GetPackagePromotions(Package_Name, Group_Name, From_Feed_Name, To_Feed_Name, Version_Text));
        /// <summary>
        /// No parameter has a default, so callers must supply every filter, sort and paging value,
        /// passing null where none applies. Skip_Count and Take_Count pass straight through; for
        /// example, Skip 40 and Take 20 send 40 and 20 to ask for the third page of twenty.
        /// FeedIds_Csv carries all requested feeds as a single string. PackgeIdSearch_Text keeps
        /// its spelling in the signature.
        /// </summary>
        public IEnumerable<Tables.FeedPackageVersions_Extended> Packages_GetPackages(string? FeedIds_Csv, string? PackgeIdSearch_Text, YNIndicator? Cached_Indicator, YNIndicator? NoLicense_Indicator, string? OrderBy_Name, YNIndicator? OrderByDesc_Indicator, int? Skip_Count, int? Take_Count) => this.EnumerateTable<Tables.FeedPackageVersions_Extended>("Packages_GetPackages", ArgFactory.Packages_GetPackages(FeedIds_Csv, PackgeIdSearch_Text, Cached_Indicator, NoLicense_Indicator, OrderBy_Name, OrderByDesc_Indicator, Skip_Count, Take_Count));
        public Task<IList<Tables.FeedPackageVersions_Extended>> Packages_GetPackagesAsync(string? FeedIds_Csv, string? PackgeIdSearch_Text, YNIndicator? Cached_Indicator, YNIndicator? NoLicense_Indicator, string? OrderBy_Name, YNIndicator? OrderByDesc_Indicator, int? Skip_Count, int? Take_Count) => this.ExecuteTableAsync<Tables.FeedPackageVersions_Extended>("Packages_GetPackages", ArgFactory.Packages_GetPackages(FeedIds_Csv, PackgeIdSearch_Text, Cached_Indicator, NoLicense_Indicator, OrderBy_Name, OrderByDesc_Indicator, Skip_Count, Take_Count));
        /// <summary>
        /// Takes a cutoff date and the same old-table indicator that the count query accepts.
        /// Neither one has a default here, so the caller must choose both explicitly, even if only
        /// as null.
        /// </summary>
        public void Packages_PurgeDeleteRecords(int? Feed_Id, DateTime? Before_Date, YNIndicator? UseOldTable_Indicator) => this.ExecuteNonQuery("Packages_PurgeDeleteRecords", ArgFactory.Packages_PurgeDeleteRecords(Feed_Id, Before_Date, UseOldTable_Indicator));
        public Task Packages_PurgeDeleteRecordsAsync(int? Feed_Id, DateTime? Before_Date, YNIndicator? UseOldTable_Indicator) => this.ExecuteNonQueryAsync("Packages_PurgeDeleteRecords", ArgFactory.Packages_PurgeDeleteRecords(Feed_Id, Before_Date, UseOldTable_Indicator));
        /// <summary>
        /// Group name, package name, version and file type arrive as byte arrays rather than
        /// strings, unlike the other package calls in this class. Callers must therefore produce
        /// the bytes themselves, and the arrays go to the factory untouched.
        /// </summary>
        public void Packages_RecordPackageDelete(int? Feed_Id, byte[]? Group_Name, byte[]? Package_Name, byte[]? Version_Text, byte[]? File_Type, DateTime? DeletedOn_Date) => this.ExecuteNonQuery("Packages_RecordPackageDelete", ArgFactory.Packages_RecordPackageDelete(Feed_Id, Group_Name, Package_Name, Version_Text, File_Type, DeletedOn_Date));
        public Task Packages_RecordPackageDeleteAsync(int? Feed_Id, byte[]? Group_Name, byte[]? Package_Name, byte[]? Version_Text, byte[]? File_Type, DateTime? DeletedOn_Date) => this.ExecuteNonQueryAsync("Packages_RecordPackageDelete", ArgFactory.Packages_RecordPackageDelete(Feed_Id, Group_Name, Package_Name, Version_Text, File_Type, DeletedOn_Date));
        /// <summary>
        /// Eleven arguments go to the factory in this exact order. The optional
        /// PackageDeployment_Id comes last so that shorter calls can leave it out. The result is a
        /// nullable int from the scalar helper, with the literal 10 passed unchanged, and the async
        /// twin must repeat that literal.
        /// </summary>
        public int? Packages_RecordPackageDeployment(int? Feed_Id, string? Package_Name, string? Group_Name, string? Version_Text, string? Application_Name, string? Url_Text, string? DeploymentTarget_Name, DateTime? Deployment_Date, string? DeployedBy_User_Name, string? Description_Text, int? PackageDeployment_Id = default) => this.ExecuteScalar<int?>("Packages_RecordPackageDeployment", ArgFactory.Packages_RecordPackageDeployment(Feed_Id, Package_Name, Group_Name, Version_Text, Application_Name, Url_Text, DeploymentTarget_Name, Deployment_Date, DeployedBy_User_Name, Description_Text, PackageDeployment_Id), 10);
        public Task<int?> Packages_RecordPackageDeploymentAsync(int? Feed_Id, string? Package_Name, string? Group_Name, string? Version_Text, string? Application_Name, string? Url_Text, string? DeploymentTarget_Name, DateTime? Deployment_Date, string? DeployedBy_User_Name, string? Description_Text, int? PackageDeployment_Id = default) => this.ExecuteScalarAsync<int?>("Packages_RecordPackageDeployment", ArgFactory.Packages_RecordPackageDeployment(Feed_Id, Package_Name, Group_Name, Version_Text, Application_Name, Url_Text, DeploymentTarget_Name, Deployment_Date, DeployedBy_User_Name, Description_Text, PackageDeployment_Id), 10);
        /// <summary>
        /// Generic over any entry type that implements IPackageLicenseEntry, so callers can pass
        /// their own row objects without converting them to one fixed class. The whole sequence
        /// goes to the factory as a single table argument next to the version id. The signature
        /// allows the sequence to be null.
        /// </summary>
        public void Packages_RecordPackageLicenses<TPackageLicenseEntry>(int? PackageVersion_Id, IEnumerable<TPackageLicenseEntry>? Licenses_Table) where TPackageLicenseEntry : TableTypes.IPackageLicenseEntry => this.ExecuteNonQuery("Packages_RecordPackageLicenses", ArgFactory.Packages_RecordPackageLicenses(PackageVersion_Id, Licenses_Table));
        public Task Packages_RecordPackageLicensesAsync<TPackageLicenseEntry>(int? PackageVersion_Id, IEnumerable<TPackageLicenseEntry>? Licenses_Table) where TPackageLicenseEntry : TableTypes.IPackageLicenseEntry => this.ExecuteNonQueryAsync("Packages_RecordPackageLicenses", ArgFactory.Packages_RecordPackageLicenses(PackageVersion_Id, Licenses_Table));
        /// <summary>
        /// New_Version_Text and PackagePromotion_Id are optional and come last. Version_Text comes
        /// before Group_Name here, whereas the deployment call puts Group_Name first, so callers
        /// using positional arguments must not copy the order from one call to the other.
        /// </summary>
        public int? Packages_RecordPackagePromotion(string? Package_Name, string? Version_Text, string? Group_Name, string? From_Feed_Name, string? To_Feed_Name, string? PromotedBy_User_Name, string? Comments_Text, string? New_Version_Text = default, int? PackagePromotion_Id = default) => this.ExecuteScalar<int?>("Packages_RecordPackagePromotion", ArgFactory.Packages_RecordPackagePromotion(Package_Name, Version_Text, Group_Name, From_Feed_Name, To_Feed_Name, PromotedBy_User_Name, Comments_Text, New_Version_Text, PackagePromotion_Id), 8);
        public Task<int?> Packages_RecordPackagePromotionAsync(string? Package_Name, string? Version_Text, string? Group_Name, string? From_Feed_Name, string? To_Feed_Name, string? PromotedBy_User_Name, string? Comments_Text, string? New_Version_Text = default, int? PackagePromotion_Id = default) => this.ExecuteScalarAsync<int?>("Packages_RecordPackagePromotion", ArgFactory.Packages_RecordPackagePromotion(Package_Name, Version_Text, Group_Name, From_Feed_Name, To_Feed_Name, PromotedBy_User_Name, Comments_Text, New_Version_Text, PackagePromotion_Id), 8);
        /// <summary>
        /// Nothing is read back from this call, so the caller gets no id for the usage record it
        /// adds. A later lookup is needed to find that record.
        /// </summary>
        public void PackageUsage_AddManualUsage(string? Server_Name, int? PackageVersion_Id, string? Details_Url, string? PackageStatus_Code) => this.ExecuteNonQuery("PackageUsage_AddManualUsage", ArgFactory.PackageUsage_AddManualUsage(Server_Name, PackageVersion_Id, Details_Url, PackageStatus_Code));
        public Task PackageUsage_AddManualUsageAsync(string? Server_Name, int? PackageVersion_Id, string? Details_Url, string? PackageStatus_Code) => this.ExecuteNonQueryAsync("PackageUsage_AddManualUsage", ArgFactory.PackageUsage_AddManualUsage(Server_Name, PackageVersion_Id, Details_Url, PackageStatus_Code));
        /// <summary>
        /// Removes one usage record by its id and returns nothing. The blocking form and the async
        /// form on the next line share the same factory call.
        /// </summary>
        public void PackageUsage_DeleteUsage(int? PackageUsage_Id) => this.ExecuteNonQuery("PackageUsage_DeleteUsage", ArgFactory.PackageUsage_DeleteUsage(PackageUsage_Id));
        public Task PackageUsage_DeleteUsageAsync(int? PackageUsage_Id) => this.ExecuteNonQueryAsync("PackageUsage_DeleteUsage", ArgFactory.PackageUsage_DeleteUsage(PackageUsage_Id));
        /// <summary>
        /// Only Package_Version is optional. The feed id and the type, group and name filters must
        /// all be passed, even if as null.
        /// </summary>
        public IEnumerable<Tables.PackageUsage_Extended> PackageUsage_GetUsage(int? Feed_Id, string? PackageType_Name, string? PackageGroup_Name, string? Package_Name, string? Package_Version = default) => this.EnumerateTable<Tables.PackageUsage_Extended>("PackageUsage_GetUsage", ArgFactory.PackageUsage_GetUsage(Feed_Id, PackageType_Name, PackageGroup_Name, Package_Name, Package_Version));
        public Task<IList<Tables.PackageUsage_Extended>> PackageUsage_GetUsageAsync(int? Feed_Id, string? PackageType_Name, string? PackageGroup_Name, string? Package_Name, string? Package_Version = default) => this.ExecuteTableAsync<Tables.PackageUsage_Extended>("PackageUsage_GetUsage", ArgFactory.PackageUsage_GetUsage(Feed_Id, PackageType_Name, PackageGroup_Name, Package_Name, Package_Version));
        /// <summary>
        /// Like the license recorder, this accepts any IPackageUsageEntry implementation. It
        /// forwards the whole sequence as one table argument together with the scanner id.
        /// </summary>
        public void PackageUsage_RecordPackages<TPackageUsageEntry>(int? PackageContainerScanner_Id, IEnumerable<TPackageUsageEntry>? PackageUsageEntry_Table) where TPackageUsageEntry : TableTypes.IPackageUsageEntry => this.ExecuteNonQuery("PackageUsage_RecordPackages", ArgFactory.PackageUsage_RecordPackages(PackageContainerScanner_Id, PackageUsageEntry_Table));
        public Task PackageUsage_RecordPackagesAsync<TPackageUsageEntry>(int? PackageContainerScanner_Id, IEnumerable<TPackageUsageEntry>? PackageUsageEntry_Table) where TPackageUsageEntry : TableTypes.IPackageUsageEntry => this.ExecuteNonQueryAsync("PackageUsage_RecordPackages", ArgFactory.PackageUsage_RecordPackages(PackageContainerScanner_Id, PackageUsageEntry_Table));
        /// <summary>
        /// CreateId_Indicator and PackageVersion_Id are optional. The nullable int result comes
        /// from ExecuteScalar with the literal 4, which the async twin repeats.
        /// </summary>
        public int? PackageVersionIds_GetOrCreatePackageVersionId(int? PackageName_Id, string? Package_Version, string? Qualifier_Text, YNIndicator? CreateId_Indicator = default, int? PackageVersion_Id = default) => this.ExecuteScalar<int?>("PackageVersionIds_GetOrCreatePackageVersionId", ArgFactory.PackageVersionIds_GetOrCreatePackageVersionId(PackageName_Id, Package_Version, Qualifier_Text, CreateId_Indicator, PackageVersion_Id), 4);
        public Task<int?> PackageVersionIds_GetOrCreatePackageVersionIdAsync(int? PackageName_Id, string? Package_Version, string? Qualifier_Text, YNIndicator? CreateId_Indicator = default, int? PackageVersion_Id = default) => this.ExecuteScalarAsync<int?>("PackageVersionIds_GetOrCreatePackageVersionId", ArgFactory.PackageVersionIds_GetOrCreatePackageVersionId(PackageName_Id, Package_Version, Qualifier_Text, CreateId_Indicator, PackageVersion_Id), 4);
        /// <summary>
        /// Looks up a version by type, group, name, version and qualifier text, while the
        /// get-or-create call above starts from a numeric name id. A null result means the scalar
        /// helper produced no value.
        /// </summary>
        public int? PackageVersionIds_GetPackageVersionId(string? PackageType_Name, string? PackageGroup_Name, string? Package_Name, string? Package_Version, string? Qualifier_Text, int? PackageVersion_Id = default) => this.ExecuteScalar<int?>("PackageVersionIds_GetPackageVersionId", ArgFactory.PackageVersionIds_GetPackageVersionId(PackageType_Name, PackageGroup_Name, Package_Name, Package_Version, Qualifier_Text, PackageVersion_Id), 5);
        public Task<int?> PackageVersionIds_GetPackageVersionIdAsync(string? PackageType_Name, string? PackageGroup_Name, string? Package_Name, string? Package_Version, string? Qualifier_Text, int? PackageVersion_Id = default) => this.ExecuteScalarAsync<int?>("PackageVersionIds_GetPackageVersionId", ArgFactory.PackageVersionIds_GetPackageVersionId(PackageType_Name, PackageGroup_Name, Package_Name, Package_Version, Qualifier_Text, PackageVersion_Id), 5);
        /// <summary>
        /// Policy_Id, Project_Id and PgvdAssessment_Id default to null, so an assessment can be
        /// recorded without them. The nullable int result comes from the scalar helper with the
        /// literal 7, and the async twin passes the same literal.
        /// </summary>
        public int? PgvdVulnerabilities_CreateAssessment(int? Pgvd_Id, int? AssessmentType_Id, DateTime? Assessment_Date, DateTime? Expiry_Date, string? AssessedBy_User_Name, int? Policy_Id = default, int? Project_Id = default, int? PgvdAssessment_Id = default) => this.ExecuteScalar<int?>("PgvdVulnerabilities_CreateAssessment", ArgFactory.PgvdVulnerabilities_CreateAssessment(Pgvd_Id, AssessmentType_Id, Assessment_Date, Expiry_Date, AssessedBy_User_Name, Policy_Id, Project_Id, PgvdAssessment_Id), 7);
        public Task<int?> PgvdVulnerabilities_CreateAssessmentAsync(int? Pgvd_Id, int? AssessmentType_Id, DateTime? Assessment_Date, DateTime? Expiry_Date, string? AssessedBy_User_Name, int? Policy_Id = default, int? Project_Id = default, int? PgvdAssessment_Id = default) => this.ExecuteScalarAsync<int?>("PgvdVulnerabilities_CreateAssessment", ArgFactory.PgvdVulnerabilities_CreateAssessment(Pgvd_Id, AssessmentType_Id, Assessment_Date, Expiry_Date, AssessedBy_User_Name, Policy_Id, Project_Id, PgvdAssessment_Id), 7);
        /// <summary>
        /// Comment_Sequence is optional and comes last. The result is read through the same
        /// nullable int scalar path as the assessment call above.
        /// </summary>
        public int? PgvdVulnerabilities_CreateOrUpdateComment(int? Pgvd_Id, string? Comment_Text, string? CommentedBy_User_Name, DateTime? CommentedOn_Date, int? Comment_Sequence = default) => this.ExecuteScalar<int?>("PgvdVulnerabilities_CreateOrUpdateComment", ArgFactory.PgvdVulnerabilities_CreateOrUpdateComment(Pgvd_Id, Comment_Text, CommentedBy_User_Name, CommentedOn_Date, Comment_Sequence), 4);
        public Task<int?> PgvdVulnerabilities_CreateOrUpdateCommentAsync(int? Pgvd_Id, string? Comment_Text, string? CommentedBy_User_Name, DateTime? CommentedOn_Date, int? Comment_Sequence = default) => this.ExecuteScalarAsync<int?>("PgvdVulnerabilities_CreateOrUpdateComment", ArgFactory.PgvdVulnerabilities_CreateOrUpdateComment(Pgvd_Id, Comment_Text, CommentedBy_User_Name, CommentedOn_Date, Comment_Sequence), 4);
        /// <summary>
        /// Deletes one assessment, addressed only by its own id, and reads nothing back.
        /// </summary>
        public void PgvdVulnerabilities_DeleteAssessment(int? PgvdAssessment_Id) => this.ExecuteNonQuery("PgvdVulnerabilities_DeleteAssessment", ArgFactory.PgvdVulnerabilities_DeleteAssessment(PgvdAssessment_Id));
        public Task PgvdVulnerabilities_DeleteAssessmentAsync(int? PgvdAssessment_Id) => this.ExecuteNonQueryAsync("PgvdVulnerabilities_DeleteAssessment", ArgFactory.PgvdVulnerabilities_DeleteAssessment(PgvdAssessment_Id));
        /// <summary>
        /// A comment is addressed by the pair of vulnerability id and sequence number rather than
        /// by one key. Both values must match the ones used when the comment was created.
        /// </summary>
        public void PgvdVulnerabilities_DeleteComment(int? Pgvd_Id, int? Comment_Sequence) => this.ExecuteNonQuery("PgvdVulnerabilities_DeleteComment", ArgFactory.PgvdVulnerabilities_DeleteComment(Pgvd_Id, Comment_Sequence));
        public Task PgvdVulnerabilities_DeleteCommentAsync(int? Pgvd_Id, int? Comment_Sequence) => this.ExecuteNonQueryAsync("PgvdVulnerabilities_DeleteComment", ArgFactory.PgvdVulnerabilities_DeleteComment(Pgvd_Id, Comment_Sequence));
        /// <summary>
        /// If OnlyUnassessed_Indicator is left at its default, the factory receives null. The rows
        /// have the same PgvdVulnerabilities_Extended shape that appears as the first set in the
        /// multi-set queries below.
        /// </summary>
        public IEnumerable<Tables.PgvdVulnerabilities_Extended> PgvdVulnerabilities_GetAllVulnerabilities(YNIndicator? OnlyUnassessed_Indicator = default) => this.EnumerateTable<Tables.PgvdVulnerabilities_Extended>("PgvdVulnerabilities_GetAllVulnerabilities", ArgFactory.PgvdVulnerabilities_GetAllVulnerabilities(OnlyUnassessed_Indicator));
        public Task<IList<Tables.PgvdVulnerabilities_Extended>> PgvdVulnerabilities_GetAllVulnerabilitiesAsync(YNIndicator? OnlyUnassessed_Indicator = default) => this.ExecuteTableAsync<Tables.PgvdVulnerabilities_Extended>("PgvdVulnerabilities_GetAllVulnerabilities", ArgFactory.PgvdVulnerabilities_GetAllVulnerabilities(OnlyUnassessed_Indicator));
        /// <summary>
        /// Returns three result sets from one procedure call rather than a single table. The
        /// Outputs object groups the vulnerabilities, package names and assessments so that callers
        /// get them from the same run.
        /// </summary>
        public Outputs.PgvdVulnerabilities_GetDockerVulnerabilities PgvdVulnerabilities_GetDockerVulnerabilities(int? Feed_Id, int? Skip_Count = default, int? Take_Count = default)
        {
            // The arguments are kept in a local variable because the same list goes to Execute and
            // is later updated by CopyOutputValues.
            var args = ArgFactory.PgvdVulnerabilities_GetDockerVulnerabilities(Feed_Id, Skip_Count, Take_Count);
            // MultipleResults asks the helper for a result object that holds several sets. The
            // using block disposes it when the method returns or when a read throws, so no set can
            // be read once the method has exited.
            using (var results = this.Execute("PgvdVulnerabilities_GetDockerVulnerabilities", args, DatabaseCommandReturnType.MultipleResults))
            {
                // Each ReadAndAdvance reads the current set into rows and moves on to the next
                // set. These three lines must therefore stay in the order in which the procedure
                // emits its sets; swapping two would map one set's columns onto the wrong row
                // type.
                var __PgvdVulnerabilities_Extended = ReadAndAdvance<Tables.PgvdVulnerabilities_Extended>(results);
                var __PgvdPackageNames_Extended = ReadAndAdvance<Tables.PgvdPackageNames_Extended>(results);
                var __PgvdAssessments_Extended = ReadAndAdvance<Tables.PgvdAssessments_Extended>(results);
                // Runs after all three reads, so the argument list is updated only once every set
                // has been taken from the result object.
                results.CopyOutputValues(args);
                // The target-typed new builds the Outputs type named in the return type. The
                // object is complete before the using block disposes the result object.
                return new()
                {
                    PgvdVulnerabilities_Extended = __PgvdVulnerabilities_Extended,
                    PgvdPackageNames_Extended = __PgvdPackageNames_Extended,
                    PgvdAssessments_Extended = __PgvdAssessments_Extended
                };
            }
        }

        /// <summary>
        /// Async form of the method above. It uses the same procedure name, the same factory call
        /// and the same read order, so any change to one of the two must be made in the other.
        /// </summary>
        public async Task<Outputs.PgvdVulnerabilities_GetDockerVulnerabilities> PgvdVulnerabilities_GetDockerVulnerabilitiesAsync(int? Feed_Id, int? Skip_Count = default, int? Take_Count = default)
        {
            var args = ArgFactory.PgvdVulnerabilities_GetDockerVulnerabilities(Feed_Id, Skip_Count, Take_Count);
            // ConfigureAwait(false) on each await lets the continuation run without the caller's
            // synchronization context. This avoids a deadlock when a caller blocks on the task
            // inside a context-bound environment.
            using (var results = await this.ExecuteAsync("PgvdVulnerabilities_GetDockerVulnerabilities", args, DatabaseCommandReturnType.MultipleResults).ConfigureAwait(false))
            {
                // Each read is awaited before the next one starts, so the sets are taken one after
                // another from the single result object and never read at the same time.
                var __PgvdVulnerabilities_Extended = await ReadAndAdvanceAsync<Tables.PgvdVulnerabilities_Extended>(results).ConfigureAwait(false);
                var __PgvdPackageNames_Extended = await ReadAndAdvanceAsync<Tables.PgvdPackageNames_Extended>(results).ConfigureAwait(false);
                var __PgvdAssessments_Extended = await ReadAndAdvanceAsync<Tables.PgvdAssessments_Extended>(results).ConfigureAwait(false);
                results.CopyOutputValues(args);
                return new()
                {
                    PgvdVulnerabilities_Extended = __PgvdVulnerabilities_Extended,
                    PgvdPackageNames_Extended = __PgvdPackageNames_Extended,
                    PgvdAssessments_Extended = __PgvdAssessments_Extended
                };
            }
        }

        /// <summary>
        /// ExecuteRow returns one row object rather than a list. The factory takes no arguments, so
        /// the statistics cover whatever the procedure selects, with no filter from the caller.
        /// </summary>
        public Tables.PgvdVulnerabilities_Statistics_Assessments PgvdVulnerabilities_GetStatisticsAssessments() => this.ExecuteRow<Tables.PgvdVulnerabilities_Statistics_Assessments>("PgvdVulnerabilities_GetStatisticsAssessments", ArgFactory.PgvdVulnerabilities_GetStatisticsAssessments());
        public Task<Tables.PgvdVulnerabilities_Statistics_Assessments> PgvdVulnerabilities_GetStatisticsAssessmentsAsync() => this.ExecuteRowAsync<Tables.PgvdVulnerabilities_Statistics_Assessments>("PgvdVulnerabilities_GetStatisticsAssessments", ArgFactory.PgvdVulnerabilities_GetStatisticsAssessments());
        /// <summary>
        /// Like the severity listing below, this takes no arguments. The blocking form returns
        /// IEnumerable and the async form returns IList of the same row type.
        /// </summary>
        public IEnumerable<Tables.PgvdVulnerabilities_Statistics_AssessmentTypes> PgvdVulnerabilities_GetStatisticsAssessmentTypes() => this.EnumerateTable<Tables.PgvdVulnerabilities_Statistics_AssessmentTypes>("PgvdVulnerabilities_GetStatisticsAssessmentTypes", ArgFactory.PgvdVulnerabilities_GetStatisticsAssessmentTypes());
        public Task<IList<Tables.PgvdVulnerabilities_Statistics_AssessmentTypes>> PgvdVulnerabilities_GetStatisticsAssessmentTypesAsync() => this.ExecuteTableAsync<Tables.PgvdVulnerabilities_Statistics_AssessmentTypes>("PgvdVulnerabilities_GetStatisticsAssessmentTypes", ArgFactory.PgvdVulnerabilities_GetStatisticsAssessmentTypes());
        public IEnumerable<Tables.PgvdVulnerabilities_Statistics_Severity> PgvdVulnerabilities_GetStatisticsSeverities() => this.EnumerateTable<Tables.PgvdVulnerabilities_Statistics_Severity>("PgvdVulnerabilities_GetStatisticsSeverities", ArgFactory.PgvdVulnerabilities_GetStatisticsSeverities());
        public Task<IList<Tables.PgvdVulnerabilities_Statistics_Severity>> PgvdVulnerabilities_GetStatisticsSeveritiesAsync() => this.ExecuteTableAsync<Tables.PgvdVulnerabilities_Statistics_Severity>("PgvdVulnerabilities_GetStatisticsSeverities", ArgFactory.PgvdVulnerabilities_GetStatisticsSeverities());
        /// <summary>
        /// Unlike most methods here, Ecosystem_Name, AssessmentType_Name and OrderBy_Name are
        /// declared non-nullable while nullable checking is enabled, so the compiler warns when a
        /// caller passes null for them. The indicators and paging values stay nullable.
        /// </summary>
        public Outputs.PgvdVulnerabilities_GetVulnerabilities PgvdVulnerabilities_GetVulnerabilities(string Ecosystem_Name, string AssessmentType_Name, YNIndicator? OnlyUnassessed_Indicator, string OrderBy_Name, YNIndicator? OrderByDesc_Indicator, int? Skip_Count, int? Take_Count)
        {
            // Seven values go to the factory in signature order. For example, Skip 0 with Take 50
            // passes 0 and 50 unchanged and asks for the first fifty rows in the chosen order.
            var args = ArgFactory.PgvdVulnerabilities_GetVulnerabilities(Ecosystem_Name, AssessmentType_Name, OnlyUnassessed_Indicator, OrderBy_Name, OrderByDesc_Indicator, Skip_Count, Take_Count);
            using (var results = this.Execute("PgvdVulnerabilities_GetVulnerabilities", args, DatabaseCommandReturnType.MultipleResults))
            {
                // Uses the same three-set read order and the same row types as the Docker query
                // above. The procedure must emit vulnerabilities first, then package names, then
                // assessments.
                var __PgvdVulnerabilities_Extended = ReadAndAdvance<Tables.PgvdVulnerabilities_Extended>(results);
                var __PgvdPackageNames_Extended = ReadAndAdvance<Tables.PgvdPackageNames_Extended>(results);
                var __PgvdAssessments_Extended = ReadAndAdvance<Tables.PgvdAssessments_Extended>(results);
                results.CopyOutputValues(args);
                return new()
                {
                    PgvdVulnerabilities_Extended = __PgvdVulnerabilities_Extended,
                    PgvdPackageNames_Extended = __PgvdPackageNames_Extended,
                    PgvdAssessments_Extended = __PgvdAssessments_Extended
                };
            }
        }
        /// <summary>
        /// Async form with the same non-nullable string parameters. Its reads must stay in the same
        /// order as the blocking form.
        /// </summary>
        public async Task<Outputs.PgvdVulnerabilities_GetVulnerabilities> PgvdVulnerabilities_GetVulnerabilitiesAsync(string Ecosystem_Name, string AssessmentType_Name, YNIndicator? OnlyUnassessed_Indicator, string OrderBy_Name, YNIndicator? OrderByDesc_Indicator, int? Skip_Count, int? Take_Count)
        {
            var args = ArgFactory.PgvdVulnerabilities_GetVulnerabilities(Ecosystem_Name, AssessmentType_Name, OnlyUnassessed_Indicator, OrderBy_Name, OrderByDesc_Indicator, Skip_Count, Take_Count);
            using (var results = await this.ExecuteAsync("PgvdVulnerabilities_GetVulnerabilities", args, DatabaseCommandReturnType.MultipleResults).ConfigureAwait(false))
            {
                var __PgvdVulnerabilities_Extended = await ReadAndAdvanceAsync<Tables.PgvdVulnerabilities_Extended>(results).ConfigureAwait(false);
                var __PgvdPackageNames_Extended = await ReadAndAdvanceAsync<Tables.PgvdPackageNames_Extended>(results).ConfigureAwait(false);
                var __PgvdAssessments_Extended = await ReadAndAdvanceAsync<Tables.PgvdAssessments_Extended>(results).ConfigureAwait(false);
                results.CopyOutputValues(args);
                return new()
                {
                    PgvdVulnerabilities_Extended = __PgvdVulnerabilities_Extended,
                    PgvdPackageNames_Extended = __PgvdPackageNames_Extended,
                    PgvdAssessments_Extended = __PgvdAssessments_Extended
                };
            }
        }
        /// <summary>
        /// Narrows the three-set query to a single image id. The read order and row types are the
        /// same as in the broader vulnerability queries.
        /// </summary>
        public Outputs.PgvdVulnerabilities_GetVulnerabilitiesForImage PgvdVulnerabilities_GetVulnerabilitiesForImage(int? DockerImage_Id)
        {
            var args = ArgFactory.PgvdVulnerabilities_GetVulnerabilitiesForImage(DockerImage_Id);
            using (var results = this.Execute("PgvdVulnerabilities_GetVulnerabilitiesForImage", args, DatabaseCommandReturnType.MultipleResults))
            {
                var __PgvdVulnerabilities_Extended = ReadAndAdvance<Tables.PgvdVulnerabilities_Extended>(results);
                var __PgvdPackageNames_Extended = ReadAndAdvance<Tables.PgvdPackageNames_Extended>(results);
                var __PgvdAssessments_Extended = ReadAndAdvance<Tables.PgvdAssessments_Extended>(results);
                results.CopyOutputValues(args);
                return new()
                {
                    PgvdVulnerabilities_Extended = __PgvdVulnerabilities_Extended,
                    PgvdPackageNames_Extended = __PgvdPackageNames_Extended,
                    PgvdAssessments_Extended = __PgvdAssessments_Extended
                };
            }
        }
        /// <summary>
        /// Async form for one image. It passes the same procedure name and factory call as the
        /// blocking version, so the two must be changed together.
        /// </summary>
        public async Task<Outputs.PgvdVulnerabilities_GetVulnerabilitiesForImage> PgvdVulnerabilities_GetVulnerabilitiesForImageAsync(int? DockerImage_Id)
        {
            var args = ArgFactory.PgvdVulnerabilities_GetVulnerabilitiesForImage(DockerImage_Id);
            using (var results = await this.ExecuteAsync("PgvdVulnerabilities_GetVulnerabilitiesForImage", args, DatabaseCommandReturnType.MultipleResults).ConfigureAwait(false))
            {
                var __PgvdVulnerabilities_Extended = await ReadAndAdvanceAsync<Tables.PgvdVulnerabilities_Extended>(results).ConfigureAwait(false);
                var __PgvdPackageNames_Extended = await ReadAndAdvanceAsync<Tables.PgvdPackageNames_Extended>(results).ConfigureAwait(false);
                var __PgvdAssessments_Extended = await ReadAndAdvanceAsync<Tables.PgvdAssessments_Extended>(results).ConfigureAwait(false);
                results.CopyOutputValues(args);
                return new()
                {
                    PgvdVulnerabilities_Extended = __PgvdVulnerabilities_Extended,
                    PgvdPackageNames_Extended = __PgvdPackageNames_Extended,
                    PgvdAssessments_Extended = __PgvdAssessments_Extended
                };
            }
        }
        /// <summary>
        /// Narrows the three-set query to one package name id, using the same read order as the
        /// image and repository variants.
        /// </summary>
        public Outputs.PgvdVulnerabilities_GetVulnerabilitiesForPackage PgvdVulnerabilities_GetVulnerabilitiesForPackage(int? PackageName_Id)
        {
            var args = ArgFactory.PgvdVulnerabilities_GetVulnerabilitiesForPackage(PackageName_Id);
            using (var results = this.Execute("PgvdVulnerabilities_GetVulnerabilitiesForPackage", args, DatabaseCommandReturnType.MultipleResults))
            {
                var __PgvdVulnerabilities_Extended = ReadAndAdvance<Tables.PgvdVulnerabilities_Extended>(results);
                var __PgvdPackageNames_Extended = ReadAndAdvance<Tables.PgvdPackageNames_Extended>(results);
                var __PgvdAssessments_Extended = ReadAndAdvance<Tables.PgvdAssessments_Extended>(results);
                results.CopyOutputValues(args);
                return new()
                {
                    PgvdVulnerabilities_Extended = __PgvdVulnerabilities_Extended,
                    PgvdPackageNames_Extended = __PgvdPackageNames_Extended,
                    PgvdAssessments_Extended = __PgvdAssessments_Extended
                };
            }
        }
        /// <summary>
        /// Async form for one package name id. Each set is awaited in turn before CopyOutputValues
        /// runs.
        /// </summary>
        public async Task<Outputs.PgvdVulnerabilities_GetVulnerabilitiesForPackage> PgvdVulnerabilities_GetVulnerabilitiesForPackageAsync(int? PackageName_Id)
        {
            var args = ArgFactory.PgvdVulnerabilities_GetVulnerabilitiesForPackage(PackageName_Id);
            using (var results = await this.ExecuteAsync("PgvdVulnerabilities_GetVulnerabilitiesForPackage", args, DatabaseCommandReturnType.MultipleResults).ConfigureAwait(false))
            {
                var __PgvdVulnerabilities_Extended = await ReadAndAdvanceAsync<Tables.PgvdVulnerabilities_Extended>(results).ConfigureAwait(false);
                var __PgvdPackageNames_Extended = await ReadAndAdvanceAsync<Tables.PgvdPackageNames_Extended>(results).ConfigureAwait(false);
                var __PgvdAssessments_Extended = await ReadAndAdvanceAsync<Tables.PgvdAssessments_Extended>(results).ConfigureAwait(false);
                results.CopyOutputValues(args);
                return new()
                {
                    PgvdVulnerabilities_Extended = __PgvdVulnerabilities_Extended,
                    PgvdPackageNames_Extended = __PgvdPackageNames_Extended,
                    PgvdAssessments_Extended = __PgvdAssessments_Extended
                };
            }
        }
        /// <summary>
        /// Narrows the three-set query to one repository id. The Outputs type is specific to this
        /// method, although the row types match the other variants.
        /// </summary>
        public Outputs.PgvdVulnerabilities_GetVulnerabilitiesForRepository PgvdVulnerabilities_GetVulnerabilitiesForRepository(int? DockerRepository_Id)
        {
            var args = ArgFactory.PgvdVulnerabilities_GetVulnerabilitiesForRepository(DockerRepository_Id);
            using (var results = this.Execute("PgvdVulnerabilities_GetVulnerabilitiesForRepository", args, DatabaseCommandReturnType.MultipleResults))
            {
                var __PgvdVulnerabilities_Extended = ReadAndAdvance<Tables.PgvdVulnerabilities_Extended>(results);
                var __PgvdPackageNames_Extended = ReadAndAdvance<Tables.PgvdPackageNames_Extended>(results);
                var __PgvdAssessments_Extended = ReadAndAdvance<Tables.PgvdAssessments_Extended>(results);
                results.CopyOutputValues(args);
                return new()
                {
                    PgvdVulnerabilities_Extended = __PgvdVulnerabilities_Extended,
                    PgvdPackageNames_Extended = __PgvdPackageNames_Extended,
                    PgvdAssessments_Extended = __PgvdAssessments_Extended
                };
            }
        }
        /// <summary>
        /// Async form for one repository. It must keep the same set order as the blocking method
        /// above.
        /// </summary>
        public async Task<Outputs.PgvdVulnerabilities_GetVulnerabilitiesForRepository> PgvdVulnerabilities_GetVulnerabilitiesForRepositoryAsync(int? DockerRepository_Id)
        {
            var args = ArgFactory.PgvdVulnerabilities_GetVulnerabilitiesForRepository(DockerRepository_Id);
            using (var results = await this.ExecuteAsync("PgvdVulnerabilities_GetVulnerabilitiesForRepository", args, DatabaseCommandReturnType.MultipleResults).ConfigureAwait(false))
            {
                var __PgvdVulnerabilities_Extended = await ReadAndAdvanceAsync<Tables.PgvdVulnerabilities_Extended>(results).ConfigureAwait(false);
                var __PgvdPackageNames_Extended = await ReadAndAdvanceAsync<Tables.PgvdPackageNames_Extended>(results).ConfigureAwait(false);
                var __PgvdAssessments_Extended = await ReadAndAdvanceAsync<Tables.PgvdAssessments_Extended>(results).ConfigureAwait(false);
                results.CopyOutputValues(args);
                return new()
                {
                    PgvdVulnerabilities_Extended = __PgvdVulnerabilities_Extended,
                    PgvdPackageNames_Extended = __PgvdPackageNames_Extended,
                    PgvdAssessments_Extended = __PgvdAssessments_Extended
                };
            }
        }
        /// <summary>
        /// Pgvd_Id has no default and must be passed, possibly as null, while PgvdId_Text is
        /// optional. A lookup by text alone is therefore written as (null, text).
        /// </summary>
        public Outputs.PgvdVulnerabilities_GetVulnerability PgvdVulnerabilities_GetVulnerability(int? Pgvd_Id, string? PgvdId_Text = default)
        {
            var args = ArgFactory.PgvdVulnerabilities_GetVulnerability(Pgvd_Id, PgvdId_Text);
            using (var results = this.Execute("PgvdVulnerabilities_GetVulnerability", args, DatabaseCommandReturnType.MultipleResults))
            {
                // FirstOrDefault reduces the first set to one row, or to null when that set is
                // empty. Callers must check PgvdVulnerabilities_Extended before using it, and the
                // other sets are still returned as lists even when no vulnerability row is found.
                var __PgvdVulnerabilities_Extended = (ReadAndAdvance<Tables.PgvdVulnerabilities_Extended>(results)).FirstOrDefault();
                var __PgvdPackageNames_Extended = ReadAndAdvance<Tables.PgvdPackageNames_Extended>(results);
                var __PgvdAssessments_Extended = ReadAndAdvance<Tables.PgvdAssessments_Extended>(results);
                // Comments and project builds are two more sets read after the assessments. This
                // method reads five sets in all, so the procedure's output order must be
                // vulnerability, package names, assessments, comments, builds.
                var __PgvdComments = ReadAndAdvance<Tables.PgvdComments>(results);
                var __ProjectBuilds_Extended = ReadAndAdvance<Tables.ProjectBuilds_Extended>(results);
                results.CopyOutputValues(args);
                return new()
                {
                    PgvdVulnerabilities_Extended = __PgvdVulnerabilities_Extended,
                    PgvdPackageNames_Extended = __PgvdPackageNames_Extended,
                    PgvdAssessments_Extended = __PgvdAssessments_Extended,
                    PgvdComments = __PgvdComments,
                    ProjectBuilds_Extended = __ProjectBuilds_Extended
                };
            }
        }
        public async Task<Outputs.PgvdVulnerabilities_GetVulnerability> PgvdVulnerabilities_GetVulnerabilityAsync(int? Pgvd_Id, string? PgvdId_Text = default)
        {
            var args = ArgFactory.PgvdVulnerabilities_GetVulnerability(Pgvd_Id, PgvdId_Text);
            using (var results = await this.ExecuteAsync("PgvdVulnerabilities_GetVulnerability", args, DatabaseCommandReturnType.MultipleResults).ConfigureAwait(false))
            {
                // The parentheses make FirstOrDefault apply to the awaited list rather than to the
                // Task. Without them the call would not reach the rows.
                var __PgvdVulnerabilities_Extended = (await ReadAndAdvanceAsync<Tables.PgvdVulnerabilities_Extended>(results).ConfigureAwait(false)).FirstOrDefault();
                var __PgvdPackageNames_Extended = await ReadAndAdvanceAsync<Tables.PgvdPackageNames_Extended>(results).ConfigureAwait(false);
                var __PgvdAssessments_Extended = await ReadAndAdvanceAsync<Tables.PgvdAssessments_Extended>(results).ConfigureAwait(false);
                var __PgvdComments = await ReadAndAdvanceAsync<Tables.PgvdComments>(results).ConfigureAwait(false);
                var __ProjectBuilds_Extended = await ReadAndAdvanceAsync<Tables.ProjectBuilds_Extended>(results).ConfigureAwait(false);
                results.CopyOutputValues(args);
                return new()
                {
                    PgvdVulnerabilities_Extended = __PgvdVulnerabilities_Extended,
                    PgvdPackageNames_Extended = __PgvdPackageNames_Extended,
                    PgvdAssessments_Extended = __PgvdAssessments_Extended,
                    PgvdComments = __PgvdComments,
                    ProjectBuilds_Extended = __ProjectBuilds_Extended
                };
            }
        }
        /// <summary>
        /// Both counts are InputOutput; they are read from positions 0 and 1 of args.
        /// </summary>
        public (int? AssessmentsMigrated, int? CommentsMigrated) PgvdVulnerabilities_MigrateVulnerabilityAssessments(int? AssessmentsMigrated_Count = default, int? CommentsMigrated_Count = default)
        {
            // Both counts default to null, so a call without arguments sends nulls in. The factory
            // puts AssessmentsMigrated first and CommentsMigrated second, and the index reads
            // below depend on that order.
            var args = ArgFactory.PgvdVulnerabilities_MigrateVulnerabilityAssessments(AssessmentsMigrated_Count, CommentsMigrated_Count);
            // Any rows from this call are ignored. The counts come back only through the argument
            // list, which is read once this call returns.
            this.ExecuteNonQuery("PgvdVulnerabilities_MigrateVulnerabilityAssessments", args);
            // Each value is coerced to int and then widened to int? to fit the tuple. For example,
            // if positions 0 and 1 hold 12 and 3 after the call, the tuple is (12, 3). Swapping
            // the factory's parameter order would silently swap the two counts.
            return ((int?)CoerceReturnValue<int>(args[0].Value), (int?)CoerceReturnValue<int>(args[1].Value));
        }
        public async Task<(int? AssessmentsMigrated, int? CommentsMigrated)> PgvdVulnerabilities_MigrateVulnerabilityAssessmentsAsync(int? AssessmentsMigrated_Count = default, int? CommentsMigrated_Count = default)
        {
            var args = ArgFactory.PgvdVulnerabilities_MigrateVulnerabilityAssessments(AssessmentsMigrated_Count, CommentsMigrated_Count);
            // The await must finish before the argument list is read. Reading positions 0 and 1
            // earlier would pick up the values as they were sent rather than as the call left
            // them.
            await this.ExecuteNonQueryAsync("PgvdVulnerabilities_MigrateVulnerabilityAssessments", args).ConfigureAwait(false);
            return ((int?)CoerceReturnValue<int>(args[0].Value), (int?)CoerceReturnValue<int>(args[1].Value));
        }
        /// <summary>
        /// Both sequences are required and non-nullable here, unlike the other table-valued inputs
        /// in this class. The two separate generic parameters let entries and packages be any types
        /// that implement their own interfaces. The returned rows use the plain PgvdVulnerabilities
        /// shape, not the extended one.
        /// </summary>
        public IEnumerable<Tables.PgvdVulnerabilities> PgvdVulnerabilities_UpdateIndex<TPgvdEntry, TPgvdPackageEntry>(IEnumerable<TPgvdEntry> Entries_Table, IEnumerable<TPgvdPackageEntry> Packages_Table) where TPgvdEntry : TableTypes.IPgvdEntry where TPgvdPackageEntry : TableTypes.IPgvdPackageEntry => this.EnumerateTable<Tables.PgvdVulnerabilities>("PgvdVulnerabilities_UpdateIndex", ArgFactory.PgvdVulnerabilities_UpdateIndex(Entries_Table, Packages_Table));
        /// <summary>
        /// Async form that returns an IList once the call completes. It must receive the same two
        /// sequences in the same order as the blocking method.
        /// </summary>
        public Task<IList<Tables.PgvdVulnerabilities>> PgvdVulnerabilities_UpdateIndexAsync<TPgvdEntry, TPgvdPackageEntry>(IEnumerable<TPgvdEntry> Entries_Table, IEnumerable<TPgvdPackageEntry> Packages_Table) where TPgvdEntry : TableTypes.IPgvdEntry where TPgvdPackageEntry : TableTypes.IPgvdPackageEntry => this.ExecuteTableAsync<Tables.PgvdVulnerabilities>("PgvdVulnerabilities_UpdateIndex", ArgFactory.PgvdVulnerabilities_UpdateIndex(Entries_Table, Packages_Table));
    }
}
