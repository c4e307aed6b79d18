/*
 * Exposes package, scanner, download, deployment, promotion, license, usage and Pgvd vulnerability
 * database operations as static methods on the partial DB class. Each method forwards its
 * arguments unchanged, in the declared order, to the method of the same name on Context.Default.
 * Context.Default is read afresh on every call. Most operations come as a synchronous and Async
 * pair. Synchronous readers that return rows copy the context's sequence with ToList, while Async
 * methods hand back the context's task as is. Nullable reference checking is off and the
 * naming-style analyzer is suppressed, so underscore-separated parameter names and null string
 * arguments compile without warnings.
 */
#nullable disable
#pragma warning disable IDE1006 // Naming Styles

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privobex.Data;

namespace Privobex.AlreFen.Data
{
    public static partial class DB
    {
        /// <summary>
        /// Hands back the context's task itself without awaiting it, so completion, result and
        /// faults are whatever that task carries. Omitting the id forwards null: a call such as
        /// PackageContainerScanners_CreateOrUpdateScannerAsync(xml) reaches the context as (xml,
        /// null).
        /// </summary>
        public static Task<int?> PackageContainerScanners_CreateOrUpdateScannerAsync( string Configuration_Xml, int? PackageContainerScanner_Id = null ) => Context.Default.PackageContainerScanners_CreateOrUpdateScannerAsync( Configuration_Xml, PackageContainerScanner_Id );
        /// <summary>
        /// Returns nothing, so the caller learns nothing from this wrapper about which rows were
        /// affected. With no try/catch here, anything the context throws propagates straight to the
        /// caller.
        /// </summary>
        public static void PackageContainerScanners_DeleteScanner( int? PackageContainerScanner_Id ) => Context.Default.PackageContainerScanners_DeleteScanner( PackageContainerScanner_Id );
        public static Task PackageContainerScanners_DeleteScannerAsync( int? PackageContainerScanner_Id ) => Context.Default.PackageContainerScanners_DeleteScannerAsync( PackageContainerScanner_Id );
        /// <summary>
        /// Copies the context's sequence into a list before returning, so enumeration happens here
        /// and the caller gets a list it can index and re-read without enumerating again. ToList
        /// throws ArgumentNullException if handed null. Calling with no argument forwards Feed_Id
        /// as null.
        /// </summary>
        public static IList<Privobex.AlreFen.Data.Tables.PackageContainerScanners> PackageContainerScanners_GetScanners( int? Feed_Id = null ) => Context.Default.PackageContainerScanners_GetScanners( Feed_Id ).ToList();
        /// <summary>
        /// No ToList is applied here, because the context's method already yields
        /// Task&lt;IList&lt;...&gt;&gt;.
        /// </summary>
        public static Task<IList<Privobex.AlreFen.Data.Tables.PackageContainerScanners>> PackageContainerScanners_GetScannersAsync( int? Feed_Id = null ) => Context.Default.PackageContainerScanners_GetScannersAsync( Feed_Id );
        /// <summary>
        /// None of the four values has a default, so every call must supply each one, even if it is
        /// null. The date, status and error text are forwarded without any checks in this wrapper.
        /// </summary>
        public static void PackageContainerScanners_UpdateScanInfo( int? PackageContainerScanner_Id, System.DateTime? LastScan_Date, string LastScan_Status, string LastScan_Error_Text ) => Context.Default.PackageContainerScanners_UpdateScanInfo( PackageContainerScanner_Id, LastScan_Date, LastScan_Status, LastScan_Error_Text );
        public static Task PackageContainerScanners_UpdateScanInfoAsync( int? PackageContainerScanner_Id, System.DateTime? LastScan_Date, string LastScan_Status, string LastScan_Error_Text ) => Context.Default.PackageContainerScanners_UpdateScanInfoAsync( PackageContainerScanner_Id, LastScan_Date, LastScan_Status, LastScan_Error_Text );
        /// <summary>
        /// All six parameters are strings and none is optional, so swapping two of them at a
        /// positional call site still compiles but sends the values to the wrong parameters.
        /// </summary>
        public static void PackageDownloads_AddDownload( string Feed_Name, string Package_Id, string Version_Text, string User_Name, string IP_Address, string UserAgent_Name ) => Context.Default.PackageDownloads_AddDownload( Feed_Name, Package_Id, Version_Text, User_Name, IP_Address, UserAgent_Name );
        public static Task PackageDownloads_AddDownloadAsync( string Feed_Name, string Package_Id, string Version_Text, string User_Name, string IP_Address, string UserAgent_Name ) => Context.Default.PackageDownloads_AddDownloadAsync( Feed_Name, Package_Id, Version_Text, User_Name, IP_Address, UserAgent_Name );
        /// <summary>
        /// Takes the same feed, package and version triple as PackageDownloads_AddDownload, without
        /// the user, address and user agent, and forwards it unchanged.
        /// </summary>
        public static void PackageDownloads_DeleteFakeDownloads( string Feed_Name, string Package_Id, string Version_Text ) => Context.Default.PackageDownloads_DeleteFakeDownloads( Feed_Name, Package_Id, Version_Text );
        public static Task PackageDownloads_DeleteFakeDownloadsAsync( string Feed_Name, string Package_Id, string Version_Text ) => Context.Default.PackageDownloads_DeleteFakeDownloadsAsync( Feed_Name, Package_Id, Version_Text );
        /// <summary>
        /// Downloads_Count defaults to null, so PackageDownloads_GetDownloads(feed, id, ver)
        /// reaches the context as (feed, id, ver, null). The returned sequence is copied into a
        /// list before this method returns.
        /// </summary>
        public static IList<Privobex.AlreFen.Data.Tables.PackageDownloads> PackageDownloads_GetDownloads( string Feed_Name, string Package_Id, string Version_Text, int? Downloads_Count = null ) => Context.Default.PackageDownloads_GetDownloads( Feed_Name, Package_Id, Version_Text, Downloads_Count ).ToList();
        public static Task<IList<Privobex.AlreFen.Data.Tables.PackageDownloads>> PackageDownloads_GetDownloadsAsync( string Feed_Name, string Package_Id, string Version_Text, int? Downloads_Count = null ) => Context.Default.PackageDownloads_GetDownloadsAsync( Feed_Name, Package_Id, Version_Text, Downloads_Count );
        /// <summary>
        /// Both trailing parameters are optional and are forwarded as null when left out. The int?
        /// result comes straight from the context, so reading .Value on a null result throws
        /// InvalidOperationException.
        /// </summary>
        public static int? PackageNameIds_GetOrCreatePackageNameId( string PackageType_Name, string PackageGroup_Name, string Package_Name, YNIndicator? CreateId_Indicator = null, int? PackageName_Id = null ) => Context.Default.PackageNameIds_GetOrCreatePackageNameId( PackageType_Name, PackageGroup_Name, Package_Name, CreateId_Indicator, PackageName_Id );
        public static Task<int?> PackageNameIds_GetOrCreatePackageNameIdAsync( string PackageType_Name, string PackageGroup_Name, string Package_Name, YNIndicator? CreateId_Indicator = null, int? PackageName_Id = null ) => Context.Default.PackageNameIds_GetOrCreatePackageNameIdAsync( PackageType_Name, PackageGroup_Name, Package_Name, CreateId_Indicator, PackageName_Id );
        /// <summary>
        /// Only Feed_Id is required. A call with just a feed id forwards (feedId, null, null, null)
        /// and returns the context's int? unchanged.
        /// </summary>
        public static int? Packages_CreateOrUpdateInstallInstructions( int? Feed_Id, string PackageInstallInstruction_Name = null, string PackageInstallInstruction_Instructions = null, int? PackageInstallInstruction_Id = null ) => Context.Default.Packages_CreateOrUpdateInstallInstructions( Feed_Id, PackageInstallInstruction_Name, PackageInstallInstruction_Instructions, PackageInstallInstruction_Id );
        public static Task<int?> Packages_CreateOrUpdateInstallInstructionsAsync( int? Feed_Id, string PackageInstallInstruction_Name = null, string PackageInstallInstruction_Instructions = null, int? PackageInstallInstruction_Id = null ) => Context.Default.Packages_CreateOrUpdateInstallInstructionsAsync( Feed_Id, PackageInstallInstruction_Name, PackageInstallInstruction_Instructions, PackageInstallInstruction_Id );
        public static void Packages_DeleteInstallInstruction( int? PackageInstallInstruction_Id ) => Context.Default.Packages_DeleteInstallInstruction( PackageInstallInstruction_Id );
        public static Task Packages_DeleteInstallInstructionAsync( int? PackageInstallInstruction_Id ) => Context.Default.Packages_DeleteInstallInstructionAsync( PackageInstallInstruction_Id );
        /// <summary>
        /// Both ids are nullable ints with no default, so each must be written at the call site,
        /// even when passing null.
        /// </summary>
        public static void Packages_DeletePackageLicense( int? PackageVersion_Id, int? License_Id ) => Context.Default.Packages_DeletePackageLicense( PackageVersion_Id, License_Id );
        public static Task Packages_DeletePackageLicenseAsync( int? PackageVersion_Id, int? License_Id ) => Context.Default.Packages_DeletePackageLicenseAsync( PackageVersion_Id, License_Id );
        /// <summary>
        /// UseOldTable_Indicator and Delete_Count default to null. The int? count is returned
        /// exactly as the context produced it.
        /// </summary>
        public static int? Packages_GetDeletedPackageCount( int? Feed_Id, YNIndicator? UseOldTable_Indicator = null, int? Delete_Count = null ) => Context.Default.Packages_GetDeletedPackageCount( Feed_Id, UseOldTable_Indicator, Delete_Count );
        public static Task<int?> Packages_GetDeletedPackageCountAsync( int? Feed_Id, YNIndicator? UseOldTable_Indicator = null, int? Delete_Count = null ) => Context.Default.Packages_GetDeletedPackageCountAsync( Feed_Id, UseOldTable_Indicator, Delete_Count );
        /// <summary>
        /// Since_Date is optional, and omitting it forwards a null date. The rows are listed with
        /// ToList, like the other synchronous readers.
        /// </summary>
        public static IList<Privobex.AlreFen.Data.Tables.DeletedPackages> Packages_GetDeletedPackages( int? Feed_Id, System.DateTime? Since_Date = null ) => Context.Default.Packages_GetDeletedPackages( Feed_Id, Since_Date ).ToList();
        public static Task<IList<Privobex.AlreFen.Data.Tables.DeletedPackages>> Packages_GetDeletedPackagesAsync( int? Feed_Id, System.DateTime? Since_Date = null ) => Context.Default.Packages_GetDeletedPackagesAsync( Feed_Id, Since_Date );
        /// <summary>
        /// Returns Packages_FeedSync rows rather than DeletedPackages rows. It takes only a feed id
        /// and goes through the same ToList copy.
        /// </summary>
        public static IList<Privobex.AlreFen.Data.Tables.Packages_FeedSync> Packages_GetDeletedPackages23( int? Feed_Id ) => Context.Default.Packages_GetDeletedPackages23( Feed_Id ).ToList();
        public static Task<IList<Privobex.AlreFen.Data.Tables.Packages_FeedSync>> Packages_GetDeletedPackages23Async( int? Feed_Id ) => Context.Default.Packages_GetDeletedPackages23Async( Feed_Id );
        /// <summary>
        /// The instruction id is optional. A call with only a feed id forwards a null
        /// PackageInstallInstruction_Id to the context.
        /// </summary>
        public static IList<Privobex.AlreFen.Data.Tables.PackageInstallInstructions> Packages_GetInstallInstructions( int? Feed_Id, int? PackageInstallInstruction_Id = null ) => Context.Default.Packages_GetInstallInstructions( Feed_Id, PackageInstallInstruction_Id ).ToList();
        public static Task<IList<Privobex.AlreFen.Data.Tables.PackageInstallInstructions>> Packages_GetInstallInstructionsAsync( int? Feed_Id, int? PackageInstallInstruction_Id = null ) => Context.Default.Packages_GetInstallInstructionsAsync( Feed_Id, PackageInstallInstruction_Id );
        /// <summary>
        /// Every filter is optional, so Packages_GetPackageDeployments() sends four nulls to the
        /// context. The three string filters share a type, so naming them at the call site keeps
        /// them from being mixed up.
        /// </summary>
        public static IList<Privobex.AlreFen.Data.Tables.PackageDeployments> Packages_GetPackageDeployments( int? Feed_Id = null, string Package_Name = null, string Group_Name = null, string Version_Text = null ) => Context.Default.Packages_GetPackageDeployments( Feed_Id, Package_Name, Group_Name, Version_Text ).ToList();
        public static Task<IList<Privobex.AlreFen.Data.Tables.PackageDeployments>> Packages_GetPackageDeploymentsAsync( int? Feed_Id = null, string Package_Name = null, string Group_Name = null, string Version_Text = null ) => Context.Default.Packages_GetPackageDeploymentsAsync( Feed_Id, Package_Name, Group_Name, Version_Text );
        /// <summary>
        /// All five filters are optional strings. A positional call must keep the order package,
        /// group, from-feed, to-feed, version, because the compiler cannot catch a swap between
        /// same-typed arguments.
        /// </summary>
        public static IList<Privobex.AlreFen.Data.Tables.PackagePromotions_Extended> Packages_GetPackagePromotions( string Package_Name = null, string Group_Name = null, string From_Feed_Name = null, string To_Feed_Name = null, string Version_Text = null ) => Context.Default.Packages_GetPackagePromotions( Package_Name, Group_Name, From_Feed_Name, To_Feed_Name, Version_Text ).ToList();
        public static Task<IList<Privobex.AlreFen.Data.Tables.PackagePromotions_Extended>> Packages_GetPackagePromotionsAsync( string Package_Name = null, string Group_Name = null, string From_Feed_Name = null, string To_Feed_Name = null, string Version_Text = null ) => Context.Default.Packages_GetPackagePromotionsAsync( Package_Name, Group_Name, From_Feed_Name, To_Feed_Name, Version_Text );
        /// <summary>
        /// No parameter has a default, so all eight must be supplied: the search text, the
        /// indicators, the ordering values and the Skip_Count and Take_Count paging counts. Named
        /// arguments must match the parameter names exactly as declared.
        /// </summary>
        public static IList<Privobex.AlreFen.Data.Tables.FeedPackageVersions_Extended> Packages_GetPackages( string FeedIds_Csv, string PackgeIdSearch_Text, YNIndicator? Cached_Indicator, YNIndicator? NoLicense_Indicator, string OrderBy_Name, YNIndicator? OrderByDesc_Indicator, int? Skip_Count, int? Take_Count ) => Context.Default.Packages_GetPackages( FeedIds_Csv, PackgeIdSearch_Text, Cached_Indicator, NoLicense_Indicator, OrderBy_Name, OrderByDesc_Indicator, Skip_Count, Take_Count ).ToList();
        public static Task<IList<Privobex.AlreFen.Data.Tables.FeedPackageVersions_Extended>> Packages_GetPackagesAsync( string FeedIds_Csv, string PackgeIdSearch_Text, YNIndicator? Cached_Indicator, YNIndicator? NoLicense_Indicator, string OrderBy_Name, YNIndicator? OrderByDesc_Indicator, int? Skip_Count, int? Take_Count ) => Context.Default.Packages_GetPackagesAsync( FeedIds_Csv, PackgeIdSearch_Text, Cached_Indicator, NoLicense_Indicator, OrderBy_Name, OrderByDesc_Indicator, Skip_Count, Take_Count );
        /// <summary>
        /// Before_Date and UseOldTable_Indicator are required arguments even though both are
        /// nullable, so a caller who wants null must pass it explicitly.
        /// </summary>
        public static void Packages_PurgeDeleteRecords( int? Feed_Id, System.DateTime? Before_Date, YNIndicator? UseOldTable_Indicator ) => Context.Default.Packages_PurgeDeleteRecords( Feed_Id, Before_Date, UseOldTable_Indicator );
        public static Task Packages_PurgeDeleteRecordsAsync( int? Feed_Id, System.DateTime? Before_Date, YNIndicator? UseOldTable_Indicator ) => Context.Default.Packages_PurgeDeleteRecordsAsync( Feed_Id, Before_Date, UseOldTable_Indicator );
        /// <summary>
        /// The group, package, version and file type are taken as byte arrays rather than strings.
        /// They are handed to the context without any conversion in this wrapper.
        /// </summary>
        public static void Packages_RecordPackageDelete( int? Feed_Id, byte[] Group_Name, byte[] Package_Name, byte[] Version_Text, byte[] File_Type, System.DateTime? DeletedOn_Date ) => Context.Default.Packages_RecordPackageDelete( Feed_Id, Group_Name, Package_Name, Version_Text, File_Type, DeletedOn_Date );
        public static Task Packages_RecordPackageDeleteAsync( int? Feed_Id, byte[] Group_Name, byte[] Package_Name, byte[] Version_Text, byte[] File_Type, System.DateTime? DeletedOn_Date ) => Context.Default.Packages_RecordPackageDeleteAsync( Feed_Id, Group_Name, Package_Name, Version_Text, File_Type, DeletedOn_Date );
        /// <summary>
        /// Ten required values precede the optional PackageDeployment_Id. Six of them are
        /// consecutive strings (package, group, version, application, url, target), so their order
        /// matters at positional call sites. The int? result is returned unchanged.
        /// </summary>
        public static int? Packages_RecordPackageDeployment( int? Feed_Id, string Package_Name, string Group_Name, string Version_Text, string Application_Name, string Url_Text, string DeploymentTarget_Name, System.DateTime? Deployment_Date, string DeployedBy_User_Name, string Description_Text, int? PackageDeployment_Id = null ) => Context.Default.Packages_RecordPackageDeployment( Feed_Id, Package_Name, Group_Name, Version_Text, Application_Name, Url_Text, DeploymentTarget_Name, Deployment_Date, DeployedBy_User_Name, Description_Text, PackageDeployment_Id );
        public static Task<int?> Packages_RecordPackageDeploymentAsync( int? Feed_Id, string Package_Name, string Group_Name, string Version_Text, string Application_Name, string Url_Text, string DeploymentTarget_Name, System.DateTime? Deployment_Date, string DeployedBy_User_Name, string Description_Text, int? PackageDeployment_Id = null ) => Context.Default.Packages_RecordPackageDeploymentAsync( Feed_Id, Package_Name, Group_Name, Version_Text, Application_Name, Url_Text, DeploymentTarget_Name, Deployment_Date, DeployedBy_User_Name, Description_Text, PackageDeployment_Id );
        /// <summary>
        /// The generic parameter lets callers pass any sequence whose element type implements
        /// TableTypes.IPackageLicenseEntry, without converting it first. Unlike the row readers,
        /// the input is not copied with ToList, so any enumeration of it happens inside the context
        /// call.
        /// </summary>
        public static void Packages_RecordPackageLicenses< TPackageLicenseEntry >( int? PackageVersion_Id, IEnumerable< TPackageLicenseEntry > Licenses_Table ) where TPackageLicenseEntry : TableTypes.IPackageLicenseEntry => Context.Default.Packages_RecordPackageLicenses( PackageVersion_Id, Licenses_Table );
        /// <summary>
        /// The compiler infers TPackageLicenseEntry from the argument, so the type argument can be
        /// omitted at the call site when the sequence's element type is known.
        /// </summary>
        public static Task Packages_RecordPackageLicensesAsync< TPackageLicenseEntry >( int? PackageVersion_Id, IEnumerable< TPackageLicenseEntry > Licenses_Table ) where TPackageLicenseEntry : TableTypes.IPackageLicenseEntry => Context.Default.Packages_RecordPackageLicensesAsync( PackageVersion_Id, Licenses_Table );
        /// <summary>
        /// New_Version_Text and PackagePromotion_Id default to null. A call with only the seven
        /// required values forwards two trailing nulls.
        /// </summary>
        public static int? Packages_RecordPackagePromotion( string Package_Name, string Version_Text, string Group_Name, string From_Feed_Name, string To_Feed_Name, string PromotedBy_User_Name, string Comments_Text, string New_Version_Text = null, int? PackagePromotion_Id = null ) => Context.Default.Packages_RecordPackagePromotion( Package_Name, Version_Text, Group_Name, From_Feed_Name, To_Feed_Name, PromotedBy_User_Name, Comments_Text, New_Version_Text, PackagePromotion_Id );
        public static Task<int?> Packages_RecordPackagePromotionAsync( string Package_Name, string Version_Text, string Group_Name, string From_Feed_Name, string To_Feed_Name, string PromotedBy_User_Name, string Comments_Text, string New_Version_Text = null, int? PackagePromotion_Id = null ) => Context.Default.Packages_RecordPackagePromotionAsync( Package_Name, Version_Text, Group_Name, From_Feed_Name, To_Feed_Name, PromotedBy_User_Name, Comments_Text, New_Version_Text, PackagePromotion_Id );
        /// <summary>
        /// All four values are required and nothing is returned. The server name and the version id
        /// go to the context in the declared order.
        /// </summary>
        public static void PackageUsage_AddManualUsage( string Server_Name, int? PackageVersion_Id, string Details_Url, string PackageStatus_Code ) => Context.Default.PackageUsage_AddManualUsage( Server_Name, PackageVersion_Id, Details_Url, PackageStatus_Code );
        public static Task PackageUsage_AddManualUsageAsync( string Server_Name, int? PackageVersion_Id, string Details_Url, string PackageStatus_Code ) => Context.Default.PackageUsage_AddManualUsageAsync( Server_Name, PackageVersion_Id, Details_Url, PackageStatus_Code );
        public static void PackageUsage_DeleteUsage( int? PackageUsage_Id ) => Context.Default.PackageUsage_DeleteUsage( PackageUsage_Id );
        public static Task PackageUsage_DeleteUsageAsync( int? PackageUsage_Id ) => Context.Default.PackageUsage_DeleteUsageAsync( PackageUsage_Id );
        /// <summary>
        /// Package_Version is the only optional filter. Leaving it out forwards a null version, and
        /// the resulting rows are listed before returning.
        /// </summary>
        public static IList<Privobex.AlreFen.Data.Tables.PackageUsage_Extended> PackageUsage_GetUsage( int? Feed_Id, string PackageType_Name, string PackageGroup_Name, string Package_Name, string Package_Version = null ) => Context.Default.PackageUsage_GetUsage( Feed_Id, PackageType_Name, PackageGroup_Name, Package_Name, Package_Version ).ToList();
        public static Task<IList<Privobex.AlreFen.Data.Tables.PackageUsage_Extended>> PackageUsage_GetUsageAsync( int? Feed_Id, string PackageType_Name, string PackageGroup_Name, string Package_Name, string Package_Version = null ) => Context.Default.PackageUsage_GetUsageAsync( Feed_Id, PackageType_Name, PackageGroup_Name, Package_Name, Package_Version );
        /// <summary>
        /// Works like the license recorder, but for entries implementing
        /// TableTypes.IPackageUsageEntry keyed by a scanner id. The sequence is passed through
        /// without being materialized here.
        /// </summary>
        public static void PackageUsage_RecordPackages< TPackageUsageEntry >( int? PackageContainerScanner_Id, IEnumerable< TPackageUsageEntry > PackageUsageEntry_Table ) where TPackageUsageEntry : TableTypes.IPackageUsageEntry => Context.Default.PackageUsage_RecordPackages( PackageContainerScanner_Id, PackageUsageEntry_Table );
        public static Task PackageUsage_RecordPackagesAsync< TPackageUsageEntry >( int? PackageContainerScanner_Id, IEnumerable< TPackageUsageEntry > PackageUsageEntry_Table ) where TPackageUsageEntry : TableTypes.IPackageUsageEntry => Context.Default.PackageUsage_RecordPackagesAsync( PackageContainerScanner_Id, PackageUsageEntry_Table );
        /// <summary>
        /// Identifies the package by PackageName_Id rather than by type, group and name strings.
        /// The int? returned by PackageNameIds_GetOrCreatePackageNameId has the matching type and
        /// can be passed in directly.
        /// </summary>
        public static int? PackageVersionIds_GetOrCreatePackageVersionId( int? PackageName_Id, string Package_Version, string Qualifier_Text, YNIndicator? CreateId_Indicator = null, int? PackageVersion_Id = null ) => Context.Default.PackageVersionIds_GetOrCreatePackageVersionId( PackageName_Id, Package_Version, Qualifier_Text, CreateId_Indicator, PackageVersion_Id );
        public static Task<int?> PackageVersionIds_GetOrCreatePackageVersionIdAsync( int? PackageName_Id, string Package_Version, string Qualifier_Text, YNIndicator? CreateId_Indicator = null, int? PackageVersion_Id = null ) => Context.Default.PackageVersionIds_GetOrCreatePackageVersionIdAsync( PackageName_Id, Package_Version, Qualifier_Text, CreateId_Indicator, PackageVersion_Id );
        /// <summary>
        /// Unlike the pair above, this lookup takes the type, group, name and version strings
        /// directly and has no CreateId_Indicator parameter. The optional id defaults to null.
        /// </summary>
        public static int? PackageVersionIds_GetPackageVersionId( string PackageType_Name, string PackageGroup_Name, string Package_Name, string Package_Version, string Qualifier_Text, int? PackageVersion_Id = null ) => Context.Default.PackageVersionIds_GetPackageVersionId( PackageType_Name, PackageGroup_Name, Package_Name, Package_Version, Qualifier_Text, PackageVersion_Id );
        public static Task<int?> PackageVersionIds_GetPackageVersionIdAsync( string PackageType_Name, string PackageGroup_Name, string Package_Name, string Package_Version, string Qualifier_Text, int? PackageVersion_Id = null ) => Context.Default.PackageVersionIds_GetPackageVersionIdAsync( PackageType_Name, PackageGroup_Name, Package_Name, Package_Version, Qualifier_Text, PackageVersion_Id );
        /// <summary>
        /// Pgvd_Id, AssessmentType_Id, both dates and the user name are required. Policy_Id,
        /// Project_Id and PgvdAssessment_Id default to null, so a five-argument call forwards three
        /// trailing nulls.
        /// </summary>
        public static int? PgvdVulnerabilities_CreateAssessment( int? Pgvd_Id, int? AssessmentType_Id, System.DateTime? Assessment_Date, System.DateTime? Expiry_Date, string AssessedBy_User_Name, int? Policy_Id = null, int? Project_Id = null, int? PgvdAssessment_Id = null ) => Context.Default.PgvdVulnerabilities_CreateAssessment( Pgvd_Id, AssessmentType_Id, Assessment_Date, Expiry_Date, AssessedBy_User_Name, Policy_Id, Project_Id, PgvdAssessment_Id );
        public static Task<int?> PgvdVulnerabilities_CreateAssessmentAsync( int? Pgvd_Id, int? AssessmentType_Id, System.DateTime? Assessment_Date, System.DateTime? Expiry_Date, string AssessedBy_User_Name, int? Policy_Id = null, int? Project_Id = null, int? PgvdAssessment_Id = null ) => Context.Default.PgvdVulnerabilities_CreateAssessmentAsync( Pgvd_Id, AssessmentType_Id, Assessment_Date, Expiry_Date, AssessedBy_User_Name, Policy_Id, Project_Id, PgvdAssessment_Id );
        /// <summary>
        /// Comment_Sequence is optional and forwarded as null when omitted.
        /// PgvdVulnerabilities_DeleteComment identifies a comment by the same pair of Pgvd_Id and
        /// Comment_Sequence.
        /// </summary>
        public static int? PgvdVulnerabilities_CreateOrUpdateComment( int? Pgvd_Id, string Comment_Text, string CommentedBy_User_Name, System.DateTime? CommentedOn_Date, int? Comment_Sequence = null ) => Context.Default.PgvdVulnerabilities_CreateOrUpdateComment( Pgvd_Id, Comment_Text, CommentedBy_User_Name, CommentedOn_Date, Comment_Sequence );
        public static Task<int?> PgvdVulnerabilities_CreateOrUpdateCommentAsync( int? Pgvd_Id, string Comment_Text, string CommentedBy_User_Name, System.DateTime? CommentedOn_Date, int? Comment_Sequence = null ) => Context.Default.PgvdVulnerabilities_CreateOrUpdateCommentAsync( Pgvd_Id, Comment_Text, CommentedBy_User_Name, CommentedOn_Date, Comment_Sequence );
        /// <summary>
        /// Deletes by PgvdAssessment_Id alone, whereas a comment delete needs both the
        /// vulnerability id and a sequence.
        /// </summary>
        public static void PgvdVulnerabilities_DeleteAssessment( int? PgvdAssessment_Id ) => Context.Default.PgvdVulnerabilities_DeleteAssessment( PgvdAssessment_Id );
        public static Task PgvdVulnerabilities_DeleteAssessmentAsync( int? PgvdAssessment_Id ) => Context.Default.PgvdVulnerabilities_DeleteAssessmentAsync( PgvdAssessment_Id );
        public static void PgvdVulnerabilities_DeleteComment( int? Pgvd_Id, int? Comment_Sequence ) => Context.Default.PgvdVulnerabilities_DeleteComment( Pgvd_Id, Comment_Sequence );
        public static Task PgvdVulnerabilities_DeleteCommentAsync( int? Pgvd_Id, int? Comment_Sequence ) => Context.Default.PgvdVulnerabilities_DeleteCommentAsync( Pgvd_Id, Comment_Sequence );
        /// <summary>
        /// With no argument, OnlyUnassessed_Indicator is forwarded as null and the whole result is
        /// copied into a list.
        /// </summary>
        public static IList<Privobex.AlreFen.Data.Tables.PgvdVulnerabilities_Extended> PgvdVulnerabilities_GetAllVulnerabilities( YNIndicator? OnlyUnassessed_Indicator = null ) => Context.Default.PgvdVulnerabilities_GetAllVulnerabilities( OnlyUnassessed_Indicator ).ToList();
        public static Task<IList<Privobex.AlreFen.Data.Tables.PgvdVulnerabilities_Extended>> PgvdVulnerabilities_GetAllVulnerabilitiesAsync( YNIndicator? OnlyUnassessed_Indicator = null ) => Context.Default.PgvdVulnerabilities_GetAllVulnerabilitiesAsync( OnlyUnassessed_Indicator );
        /// <summary>
        /// Returns a single Outputs.PgvdVulnerabilities_GetDockerVulnerabilities object rather than
        /// a list, so no ToList is applied. Skip_Count and Take_Count default to null and reach the
        /// context as null when left out.
        /// </summary>
        public static Outputs.PgvdVulnerabilities_GetDockerVulnerabilities PgvdVulnerabilities_GetDockerVulnerabilities( int? Feed_Id, int? Skip_Count = null, int? Take_Count = null ) => Context.Default.PgvdVulnerabilities_GetDockerVulnerabilities( Feed_Id, Skip_Count, Take_Count );
        public static Task<Outputs.PgvdVulnerabilities_GetDockerVulnerabilities> PgvdVulnerabilities_GetDockerVulnerabilitiesAsync( int? Feed_Id, int? Skip_Count = null, int? Take_Count = null ) => Context.Default.PgvdVulnerabilities_GetDockerVulnerabilitiesAsync( Feed_Id, Skip_Count, Take_Count );
        /// <summary>
        /// Takes no arguments and returns one PgvdVulnerabilities_Statistics_Assessments object
        /// exactly as the context gives it.
        /// </summary>
        public static Privobex.AlreFen.Data.Tables.PgvdVulnerabilities_Statistics_Assessments PgvdVulnerabilities_GetStatisticsAssessments() => Context.Default.PgvdVulnerabilities_GetStatisticsAssessments();
        public static Task<Privobex.AlreFen.Data.Tables.PgvdVulnerabilities_Statistics_Assessments> PgvdVulnerabilities_GetStatisticsAssessmentsAsync() => Context.Default.PgvdVulnerabilities_GetStatisticsAssessmentsAsync();
        /// <summary>
        /// The statistics by assessment type come back as a sequence and are listed here, in
        /// contrast to the single assessments summary above.
        /// </summary>
        public static IList<Privobex.AlreFen.Data.Tables.PgvdVulnerabilities_Statistics_AssessmentTypes> PgvdVulnerabilities_GetStatisticsAssessmentTypes() => Context.Default.PgvdVulnerabilities_GetStatisticsAssessmentTypes().ToList();
        public static Task<IList<Privobex.AlreFen.Data.Tables.PgvdVulnerabilities_Statistics_AssessmentTypes>> PgvdVulnerabilities_GetStatisticsAssessmentTypesAsync() => Context.Default.PgvdVulnerabilities_GetStatisticsAssessmentTypesAsync();
        /// <summary>
        /// The severity statistics follow the same pattern: the context's sequence is copied with
        /// ToList, while the Async form returns the context's list task unchanged.
        /// </summary>
        public static IList<Privobex.AlreFen.Data.Tables.PgvdVulnerabilities_Statistics_Severity> PgvdVulnerabilities_GetStatisticsSeverities() => Context.Default.PgvdVulnerabilities_GetStatisticsSeverities().ToList();
        public static Task<IList<Privobex.AlreFen.Data.Tables.PgvdVulnerabilities_Statistics_Severity>> PgvdVulnerabilities_GetStatisticsSeveritiesAsync() => Context.Default.PgvdVulnerabilities_GetStatisticsSeveritiesAsync();
        /// <summary>
        /// All seven filter, ordering and paging arguments are required. The Outputs object from
        /// the context is returned as is, with no list conversion.
        /// </summary>
        public static Outputs.PgvdVulnerabilities_GetVulnerabilities PgvdVulnerabilities_GetVulnerabilities( string Ecosystem_Name, string AssessmentType_Name, YNIndicator? OnlyUnassessed_Indicator, string OrderBy_Name, YNIndicator? OrderByDesc_Indicator, int? Skip_Count, int? Take_Count ) => Context.Default.PgvdVulnerabilities_GetVulnerabilities( Ecosystem_Name, AssessmentType_Name, OnlyUnassessed_Indicator, OrderBy_Name, OrderByDesc_Indicator, Skip_Count, Take_Count );
    }
}
