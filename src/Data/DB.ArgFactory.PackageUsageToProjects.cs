/*
 * Builds the argument arrays for database calls made from Context. Each static method takes typed,
 * mostly nullable values and returns GenericDbParameter entries named with an "@" prefix, with
 * DbType, size and direction fixed in code. The methods share no state and do no validation, so
 * every value, null included, is handed to its entry unchanged. Entries marked InputOutput take an
 * optional starting value that defaults to null. Table arguments arrive as a plain IEnumerable and
 * use a two-argument constructor, which sets no type, size or direction here.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using Privobex.Data;

namespace Privobex.AlreFen.Data
{
	public static partial class DB
	{
		public sealed partial class Context : AlreFenDatabaseContext
		{
			private static partial class ArgFactory
			{
				/// <summary>
				/// Pairs a nullable scanner id with a table argument. The table goes through the
				/// two-argument constructor, so unlike the Int32 entry beside it, no DbType, size
				/// or direction is given for it in this method.
				/// </summary>
				public static GenericDbParameter[] PackageUsage_RecordPackages(
					int?  PackageContainerScanner_Id,
					System.Collections.IEnumerable  PackageUsageEntry_Table
				) {
					// Element order follows the method's parameter list. Each call builds a new
					// array from the collection expression, so changing one result's entries does
					// not touch another call's.
					return
					[
						new GenericDbParameter("@PackageContainerScanner_Id", DbType.Int32, -1, ParameterDirection.Input, PackageContainerScanner_Id),
						new GenericDbParameter("@PackageUsageEntry_Table", PackageUsageEntry_Table)
					];
				}
				/// <summary>
				/// Version and qualifier text are ANSI strings with a size of 200.
				/// CreateId_Indicator is the YNIndicator enum value itself, placed in a
				/// fixed-length ANSI entry with size -1, and any turning of the enum into text
				/// happens outside this method. PackageVersion_Id is the only InputOutput entry and
				/// defaults to null when the caller has no id to give.
				/// </summary>
				public static GenericDbParameter[] PackageVersionIds_GetOrCreatePackageVersionId(
					int?  PackageName_Id,
					string  Package_Version,
					string  Qualifier_Text,
					YNIndicator?  CreateId_Indicator = null,
					int?  PackageVersion_Id = null
				) {
					return
					[
						new GenericDbParameter("@PackageName_Id", DbType.Int32, -1, ParameterDirection.Input, PackageName_Id),
						new GenericDbParameter("@Package_Version", DbType.AnsiString, 200, ParameterDirection.Input, Package_Version),
						new GenericDbParameter("@Qualifier_Text", DbType.AnsiString, 200, ParameterDirection.Input, Qualifier_Text),
						new GenericDbParameter("@CreateId_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, CreateId_Indicator),
						new GenericDbParameter("@PackageVersion_Id", DbType.Int32, -1, ParameterDirection.InputOutput, PackageVersion_Id)
					];
				}
				/// <summary>
				/// Has the same InputOutput PackageVersion_Id slot as the method above, but names
				/// the package by type, group and name text instead of a numeric name id. The type
				/// name has a size of 20 while the other texts have 200, so a 25-character type
				/// name is longer than its declared size.
				/// </summary>
				public static GenericDbParameter[] PackageVersionIds_GetPackageVersionId(
					string  PackageType_Name,
					string  PackageGroup_Name,
					string  Package_Name,
					string  Package_Version,
					string  Qualifier_Text,
					int?  PackageVersion_Id = null
				) {
					return
					[
						new GenericDbParameter("@PackageType_Name", DbType.AnsiString, 20, ParameterDirection.Input, PackageType_Name),
						new GenericDbParameter("@PackageGroup_Name", DbType.AnsiString, 200, ParameterDirection.Input, PackageGroup_Name),
						new GenericDbParameter("@Package_Name", DbType.AnsiString, 200, ParameterDirection.Input, Package_Name),
						new GenericDbParameter("@Package_Version", DbType.AnsiString, 200, ParameterDirection.Input, Package_Version),
						new GenericDbParameter("@Qualifier_Text", DbType.AnsiString, 200, ParameterDirection.Input, Qualifier_Text),
						new GenericDbParameter("@PackageVersion_Id", DbType.Int32, -1, ParameterDirection.InputOutput, PackageVersion_Id)
					];
				}
				/// <summary>
				/// Gives eight entries, with the two dates as nullable DateTime values sent as
				/// DbType.DateTime. AssessedBy_User_Name is Unicode DbType.String with size 255,
				/// unlike the ANSI text used for package fields. Policy_Id and Project_Id are
				/// optional inputs, and PgvdAssessment_Id is the InputOutput slot, placed last.
				/// </summary>
				public static GenericDbParameter[] PgvdVulnerabilities_CreateAssessment(
					int?  Pgvd_Id,
					int?  AssessmentType_Id,
					DateTime?  Assessment_Date,
					DateTime?  Expiry_Date,
					string  AssessedBy_User_Name,
					int?  Policy_Id = null,
					int?  Project_Id = null,
					int?  PgvdAssessment_Id = null
				) {
					return
					[
						new GenericDbParameter("@Pgvd_Id", DbType.Int32, -1, ParameterDirection.Input, Pgvd_Id),
						new GenericDbParameter("@AssessmentType_Id", DbType.Int32, -1, ParameterDirection.Input, AssessmentType_Id),
						new GenericDbParameter("@Assessment_Date", DbType.DateTime, -1, ParameterDirection.Input, Assessment_Date),
						new GenericDbParameter("@Expiry_Date", DbType.DateTime, -1, ParameterDirection.Input, Expiry_Date),
						new GenericDbParameter("@AssessedBy_User_Name", DbType.String, 255, ParameterDirection.Input, AssessedBy_User_Name),
						new GenericDbParameter("@Policy_Id", DbType.Int32, -1, ParameterDirection.Input, Policy_Id),
						new GenericDbParameter("@Project_Id", DbType.Int32, -1, ParameterDirection.Input, Project_Id),
						new GenericDbParameter("@PgvdAssessment_Id", DbType.Int32, -1, ParameterDirection.InputOutput, PgvdAssessment_Id)
					];
				}
				/// <summary>
				/// Comment_Text is Unicode with size -1, while the user name has a size of 255.
				/// Comment_Sequence is InputOutput and defaults to null. The delete method below
				/// takes the same Pgvd_Id and Comment_Sequence pair, but both only as inputs.
				/// </summary>
				public static GenericDbParameter[] PgvdVulnerabilities_CreateOrUpdateComment(
					int?  Pgvd_Id,
					string  Comment_Text,
					string  CommentedBy_User_Name,
					DateTime?  CommentedOn_Date,
					int?  Comment_Sequence = null
				) {
					return
					[
						new GenericDbParameter("@Pgvd_Id", DbType.Int32, -1, ParameterDirection.Input, Pgvd_Id),
						new GenericDbParameter("@Comment_Text", DbType.String, -1, ParameterDirection.Input, Comment_Text),
						new GenericDbParameter("@CommentedBy_User_Name", DbType.String, 255, ParameterDirection.Input, CommentedBy_User_Name),
						new GenericDbParameter("@CommentedOn_Date", DbType.DateTime, -1, ParameterDirection.Input, CommentedOn_Date),
						new GenericDbParameter("@Comment_Sequence", DbType.Int32, -1, ParameterDirection.InputOutput, Comment_Sequence)
					];
				}
				public static GenericDbParameter[] PgvdVulnerabilities_DeleteAssessment(
					int?  PgvdAssessment_Id
				) {
					return
					[
						new GenericDbParameter("@PgvdAssessment_Id", DbType.Int32, -1, ParameterDirection.Input, PgvdAssessment_Id)
					];
				}
				/// <summary>
				/// Both values are required arguments, so a comment is picked out by the
				/// vulnerability id plus its sequence number.
				/// </summary>
				public static GenericDbParameter[] PgvdVulnerabilities_DeleteComment(
					int?  Pgvd_Id,
					int?  Comment_Sequence
				) {
					return
					[
						new GenericDbParameter("@Pgvd_Id", DbType.Int32, -1, ParameterDirection.Input, Pgvd_Id),
						new GenericDbParameter("@Comment_Sequence", DbType.Int32, -1, ParameterDirection.Input, Comment_Sequence)
					];
				}
				/// <summary>
				/// Calling this with no argument leaves OnlyUnassessed_Indicator null, so the one
				/// entry still exists and carries a null value rather than being left out.
				/// </summary>
				public static GenericDbParameter[] PgvdVulnerabilities_GetAllVulnerabilities(
					YNIndicator?  OnlyUnassessed_Indicator = null
				) {
					return
					[
						new GenericDbParameter("@OnlyUnassessed_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, OnlyUnassessed_Indicator)
					];
				}
				public static GenericDbParameter[] PgvdVulnerabilities_GetDockerVulnerabilities(
					int?  Feed_Id,
					int?  Skip_Count = null,
					int?  Take_Count = null
				) {
					return
					[
						new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
						new GenericDbParameter("@Skip_Count", DbType.Int32, -1, ParameterDirection.Input, Skip_Count),
						new GenericDbParameter("@Take_Count", DbType.Int32, -1, ParameterDirection.Input, Take_Count)
					];
				}
				/// <summary>
				/// This method and the next two return an empty array rather than null, so callers
				/// can pass the result on the same way as for methods that have arguments.
				/// </summary>
				public static GenericDbParameter[] PgvdVulnerabilities_GetStatisticsAssessments(
				) {
					return [];
				}
				public static GenericDbParameter[] PgvdVulnerabilities_GetStatisticsAssessmentTypes(
				) {
					return [];
				}
				public static GenericDbParameter[] PgvdVulnerabilities_GetStatisticsSeverities(
				) {
					return [];
				}
				/// <summary>
				/// All seven arguments are required, unlike the Docker variant above.
				/// Ecosystem_Name has a size of 50, AssessmentType_Name 200, and OrderBy_Name -1.
				/// OrderBy_Name is passed through without checking, so which names are accepted is
				/// decided wherever the value is read. The two YNIndicator values use fixed-length
				/// ANSI entries, as elsewhere in this class.
				/// </summary>
				public static GenericDbParameter[] PgvdVulnerabilities_GetVulnerabilities(
					string  Ecosystem_Name,
					string  AssessmentType_Name,
					YNIndicator?  OnlyUnassessed_Indicator,
					string  OrderBy_Name,
					YNIndicator?  OrderByDesc_Indicator,
					int?  Skip_Count,
					int?  Take_Count
				) {
					return
					[
						new GenericDbParameter("@Ecosystem_Name", DbType.AnsiString, 50, ParameterDirection.Input, Ecosystem_Name),
						new GenericDbParameter("@AssessmentType_Name", DbType.AnsiString, 200, ParameterDirection.Input, AssessmentType_Name),
						new GenericDbParameter("@OnlyUnassessed_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, OnlyUnassessed_Indicator),
						new GenericDbParameter("@OrderBy_Name", DbType.AnsiString, -1, ParameterDirection.Input, OrderBy_Name),
						new GenericDbParameter("@OrderByDesc_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, OrderByDesc_Indicator),
						new GenericDbParameter("@Skip_Count", DbType.Int32, -1, ParameterDirection.Input, Skip_Count),
						new GenericDbParameter("@Take_Count", DbType.Int32, -1, ParameterDirection.Input, Take_Count)
					];
				}
				/// <summary>
				/// Single Int32 input keyed by image id. The two methods below have the same shape
				/// but different parameter names, so they cannot stand in for one another.
				/// </summary>
				public static GenericDbParameter[] PgvdVulnerabilities_GetVulnerabilitiesForImage(
					int?  DockerImage_Id
				) {
					return
					[
						new GenericDbParameter("@DockerImage_Id", DbType.Int32, -1, ParameterDirection.Input, DockerImage_Id)
					];
				}
				/// <summary>
				/// Same one-entry shape as the image lookup, keyed by the package name id.
				/// </summary>
				public static GenericDbParameter[] PgvdVulnerabilities_GetVulnerabilitiesForPackage(
					int?  PackageName_Id
				) {
					return
					[
						new GenericDbParameter("@PackageName_Id", DbType.Int32, -1, ParameterDirection.Input, PackageName_Id)
					];
				}
				/// <summary>
				/// Same one-entry shape, keyed by the repository id.
				/// </summary>
				public static GenericDbParameter[] PgvdVulnerabilities_GetVulnerabilitiesForRepository(
					int?  DockerRepository_Id
				) {
					return
					[
						new GenericDbParameter("@DockerRepository_Id", DbType.Int32, -1, ParameterDirection.Input, DockerRepository_Id)
					];
				}
				public static GenericDbParameter[] PgvdVulnerabilities_GetVulnerability(
					int?  Pgvd_Id,
					string  PgvdId_Text = null
				) {
					return
					[
						new GenericDbParameter("@Pgvd_Id", DbType.Int32, -1, ParameterDirection.Input, Pgvd_Id),
						new GenericDbParameter("@PgvdId_Text", DbType.AnsiString, 20, ParameterDirection.Input, PgvdId_Text)
					];
				}
				/// <summary>
				/// Both entries are InputOutput with null defaults, so a call with no arguments
				/// still produces two entries whose values start as null, ready to receive the
				/// counts.
				/// </summary>
				public static GenericDbParameter[] PgvdVulnerabilities_MigrateVulnerabilityAssessments(
					int?  AssessmentsMigrated_Count = null,
					int?  CommentsMigrated_Count = null
				) {
					return
					[
						new GenericDbParameter("@AssessmentsMigrated_Count", DbType.Int32, -1, ParameterDirection.InputOutput, AssessmentsMigrated_Count),
						new GenericDbParameter("@CommentsMigrated_Count", DbType.Int32, -1, ParameterDirection.InputOutput, CommentsMigrated_Count)
					];
				}
				/// <summary>
				/// Both arguments are tables passed through the two-argument constructor.
				/// Entries_Table comes before Packages_Table, matching the argument order.
				/// </summary>
				public static GenericDbParameter[] PgvdVulnerabilities_UpdateIndex(
					System.Collections.IEnumerable  Entries_Table,
					System.Collections.IEnumerable  Packages_Table
				) {
					return
					[
						new GenericDbParameter("@Entries_Table", Entries_Table),
						new GenericDbParameter("@Packages_Table", Packages_Table)
					];
				}
				/// <summary>
				/// PolicyException_Configuration is a string sent as DbType.Xml. It is not parsed
				/// here, so the caller has to pass well-formed XML. PolicyException_Id is
				/// InputOutput and defaults to null.
				/// </summary>
				public static GenericDbParameter[] Policies_CreateOrUpdateException(
					int?  Policy_Id,
					string  PolicyException_Configuration,
					int?  PolicyException_Id = null
				) {
					return
					[
						new GenericDbParameter("@Policy_Id", DbType.Int32, -1, ParameterDirection.Input, Policy_Id),
						new GenericDbParameter("@PolicyException_Configuration", DbType.Xml, -1, ParameterDirection.Input, PolicyException_Configuration),
						new GenericDbParameter("@PolicyException_Id", DbType.Int32, -1, ParameterDirection.InputOutput, PolicyException_Id)
					];
				}
				/// <summary>
				/// Policy_Name is Unicode with a size of 50. PriorityOverride_Code is fixed-length
				/// ANSI with size 1, so it is meant for a one-character code.
				/// OtherRules_Configuration is sent as Xml, and Policy_Id is the InputOutput slot,
				/// defaulting to null.
				/// </summary>
				public static GenericDbParameter[] Policies_CreateOrUpdatePolicy(
					string  Policy_Name,
					string  PriorityOverride_Code,
					string  OtherRules_Configuration,
					int?  Policy_Id = null
				) {
					return
					[
						new GenericDbParameter("@Policy_Name", DbType.String, 50, ParameterDirection.Input, Policy_Name),
						new GenericDbParameter("@PriorityOverride_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, PriorityOverride_Code),
						new GenericDbParameter("@OtherRules_Configuration", DbType.Xml, -1, ParameterDirection.Input, OtherRules_Configuration),
						new GenericDbParameter("@Policy_Id", DbType.Int32, -1, ParameterDirection.InputOutput, Policy_Id)
					];
				}
				public static GenericDbParameter[] Policies_DeleteException(
					int?  PolicyException_Id
				) {
					return
					[
						new GenericDbParameter("@PolicyException_Id", DbType.Int32, -1, ParameterDirection.Input, PolicyException_Id)
					];
				}
				/// <summary>
				/// One input entry, named like the InputOutput Policy_Id in the create method.
				/// </summary>
				public static GenericDbParameter[] Policies_DeletePolicy(
					int?  Policy_Id
				) {
					return
					[
						new GenericDbParameter("@Policy_Id", DbType.Int32, -1, ParameterDirection.Input, Policy_Id)
					];
				}
				/// <summary>
				/// No arguments, so the result is an empty array.
				/// </summary>
				public static GenericDbParameter[] Policies_GetAllPolicyData(
				) {
					return [];
				}
				/// <summary>
				/// FeedIds_Csv is a single ANSI string with size -1. No splitting or joining
				/// happens here, so the caller must supply text that is already joined.
				/// </summary>
				public static GenericDbParameter[] Policies_SetFeeds(
					int?  Policy_Id,
					string  FeedIds_Csv
				) {
					return
					[
						new GenericDbParameter("@Policy_Id", DbType.Int32, -1, ParameterDirection.Input, Policy_Id),
						new GenericDbParameter("@FeedIds_Csv", DbType.AnsiString, -1, ParameterDirection.Input, FeedIds_Csv)
					];
				}
				/// <summary>
				/// Sends a policy id and a rules table. The license-rules method below differs only
				/// in the table's parameter name.
				/// </summary>
				public static GenericDbParameter[] Policies_UpdatePolicyAssessmentRules(
					int?  Policy_Id,
					System.Collections.IEnumerable  AssessmentRules_Table
				) {
					return
					[
						new GenericDbParameter("@Policy_Id", DbType.Int32, -1, ParameterDirection.Input, Policy_Id),
						new GenericDbParameter("@AssessmentRules_Table", AssessmentRules_Table)
					];
				}
				public static GenericDbParameter[] Policies_UpdatePolicyLicenseRules(
					int?  Policy_Id,
					System.Collections.IEnumerable  LicenseRules_Table
				) {
					return
					[
						new GenericDbParameter("@Policy_Id", DbType.Int32, -1, ParameterDirection.Input, Policy_Id),
						new GenericDbParameter("@LicenseRules_Table", LicenseRules_Table)
					];
				}
				/// <summary>
				/// Takes no arguments and returns an empty array.
				/// </summary>
				public static GenericDbParameter[] AlreFenLicensingViolations_DeleteAllViolations(
				) {
					return [];
				}
				public static GenericDbParameter[] AlreFenLicensingViolations_GetViolations(
					int?  Feed_Id = null,
					int?  Violation_Count = null
				) {
					return
					[
						new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
						new GenericDbParameter("@Violation_Count", DbType.Int32, -1, ParameterDirection.Input, Violation_Count)
					];
				}
				/// <summary>
				/// Lookup_Hash is a byte array sent as Binary with size 32, so a 32-byte array fits
				/// the declared size exactly. ConnectedTo_Url is Unicode with size -1, the IP is
				/// ANSI 200, and the user agent is Unicode 200.
				/// </summary>
				public static GenericDbParameter[] AlreFenLicensingViolations_RecordViolation(
					int?  Feed_Id,
					int?  Connector_Id,
					byte[]  Lookup_Hash,
					string  ConnectedTo_Url,
					string  ConnectedFrom_IP,
					string  ConnectedFrom_UserAgent
				) {
					return
					[
						new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
						new GenericDbParameter("@Connector_Id", DbType.Int32, -1, ParameterDirection.Input, Connector_Id),
						new GenericDbParameter("@Lookup_Hash", DbType.Binary, 32, ParameterDirection.Input, Lookup_Hash),
						new GenericDbParameter("@ConnectedTo_Url", DbType.String, -1, ParameterDirection.Input, ConnectedTo_Url),
						new GenericDbParameter("@ConnectedFrom_IP", DbType.AnsiString, 200, ParameterDirection.Input, ConnectedFrom_IP),
						new GenericDbParameter("@ConnectedFrom_UserAgent", DbType.String, 200, ParameterDirection.Input, ConnectedFrom_UserAgent)
					];
				}
				/// <summary>
				/// Six inputs and no output slot. The package type, group, name, version and
				/// qualifier fields reuse the sizes of the version-id lookup above: 20, then 200
				/// for each of the others.
				/// </summary>
				public static GenericDbParameter[] Projects_CreateBuildPackage(
					int?  ProjectBuild_Id,
					string  PackageType_Name,
					string  PackageGroup_Name,
					string  Package_Name,
					string  Package_Version,
					string  Qualifier_Text
				) {
					return
					[
						new GenericDbParameter("@ProjectBuild_Id", DbType.Int32, -1, ParameterDirection.Input, ProjectBuild_Id),
						new GenericDbParameter("@PackageType_Name", DbType.AnsiString, 20, ParameterDirection.Input, PackageType_Name),
						new GenericDbParameter("@PackageGroup_Name", DbType.AnsiString, 200, ParameterDirection.Input, PackageGroup_Name),
						new GenericDbParameter("@Package_Name", DbType.AnsiString, 200, ParameterDirection.Input, Package_Name),
						new GenericDbParameter("@Package_Version", DbType.AnsiString, 200, ParameterDirection.Input, Package_Version),
						new GenericDbParameter("@Qualifier_Text", DbType.AnsiString, 200, ParameterDirection.Input, Qualifier_Text)
					];
				}
				/// <summary>
				/// Gives ten entries. BuildStatus_Code and LastAnalyzed_Result_Code are each
				/// fixed-length ANSI with size 1, and ProjectBuild_Configuration is sent as Xml.
				/// Vulnerability_Count is an optional plain input, while ProjectBuild_Id is the
				/// InputOutput slot, placed last.
				/// </summary>
				public static GenericDbParameter[] Projects_CreateOrUpdateBuild(
					int?  Project_Id,
					string  Release_Number,
					string  Build_Number,
					string  ProjectBuildStage_Name,
					string  BuildStatus_Code,
					string  ProjectBuild_Configuration,
					DateTime?  LastAnalyzed_Date,
					string  LastAnalyzed_Result_Code,
					int?  Vulnerability_Count = null,
					int?  ProjectBuild_Id = null
				) {
					return
					[
						new GenericDbParameter("@Project_Id", DbType.Int32, -1, ParameterDirection.Input, Project_Id),
						new GenericDbParameter("@Release_Number", DbType.AnsiString, 200, ParameterDirection.Input, Release_Number),
						new GenericDbParameter("@Build_Number", DbType.AnsiString, 200, ParameterDirection.Input, Build_Number),
						new GenericDbParameter("@ProjectBuildStage_Name", DbType.AnsiString, 50, ParameterDirection.Input, ProjectBuildStage_Name),
						new GenericDbParameter("@BuildStatus_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, BuildStatus_Code),
						new GenericDbParameter("@ProjectBuild_Configuration", DbType.Xml, -1, ParameterDirection.Input, ProjectBuild_Configuration),
						new GenericDbParameter("@LastAnalyzed_Date", DbType.DateTime, -1, ParameterDirection.Input, LastAnalyzed_Date),
						new GenericDbParameter("@LastAnalyzed_Result_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, LastAnalyzed_Result_Code),
						new GenericDbParameter("@Vulnerability_Count", DbType.Int32, -1, ParameterDirection.Input, Vulnerability_Count),
						new GenericDbParameter("@ProjectBuild_Id", DbType.Int32, -1, ParameterDirection.InputOutput, ProjectBuild_Id)
					];
				}
				/// <summary>
				/// Follows the pattern of the vulnerability comment method, keyed by
				/// ProjectBuild_Id. Comment_Text is Unicode with size -1, and Comment_Sequence is
				/// InputOutput, defaulting to null.
				/// </summary>
				public static GenericDbParameter[] Projects_CreateOrUpdateBuildComment(
					int?  ProjectBuild_Id,
					string  Comment_Text,
					int?  Comment_Sequence = null
				) {
					return
					[
						new GenericDbParameter("@ProjectBuild_Id", DbType.Int32, -1, ParameterDirection.Input, ProjectBuild_Id),
						new GenericDbParameter("@Comment_Text", DbType.String, -1, ParameterDirection.Input, Comment_Text),
						new GenericDbParameter("@Comment_Sequence", DbType.Int32, -1, ParameterDirection.InputOutput, Comment_Sequence)
					];
				}
				/// <summary>
				/// ProjectBuildStage_Name has a size of 50, the same as in the build method above.
				/// The configuration is sent as Xml, and the stage id is InputOutput.
				/// </summary>
				public static GenericDbParameter[] Projects_CreateOrUpdateBuildStage(
					string  ProjectBuildStage_Name,
					string  ProjectBuildStage_Configuration,
					int?  ProjectBuildStage_Id = null
				) {
					return
					[
						new GenericDbParameter("@ProjectBuildStage_Name", DbType.AnsiString, 50, ParameterDirection.Input, ProjectBuildStage_Name),
						new GenericDbParameter("@ProjectBuildStage_Configuration", DbType.Xml, -1, ParameterDirection.Input, ProjectBuildStage_Configuration),
						new GenericDbParameter("@ProjectBuildStage_Id", DbType.Int32, -1, ParameterDirection.InputOutput, ProjectBuildStage_Id)
					];
				}
				/// <summary>
				/// Project_Name and Project_Owner are ANSI with size 200, Project_Description is
				/// Unicode with size -1, and the configuration is Xml. The two CSV strings default
				/// to null and are passed through unchanged, like FeedIds_Csv in the policy feed
				/// method.
				/// </summary>
				public static GenericDbParameter[] Projects_CreateOrUpdateProject(
					string  Project_Name,
					string  Project_Description,
					string  Project_Owner,
					string  Project_Configuration,
					string  PolicyIds_Csv = null,
					string  FeedIds_Csv = null,
					int?  Project_Id = null
				) {
					return
					[
						new GenericDbParameter("@Project_Name", DbType.AnsiString, 200, ParameterDirection.Input, Project_Name),
						new GenericDbParameter("@Project_Description", DbType.String, -1, ParameterDirection.Input, Project_Description),
						new GenericDbParameter("@Project_Owner", DbType.AnsiString, 200, ParameterDirection.Input, Project_Owner),
						new GenericDbParameter("@Project_Configuration", DbType.Xml, -1, ParameterDirection.Input, Project_Configuration),
						new GenericDbParameter("@PolicyIds_Csv", DbType.AnsiString, -1, ParameterDirection.Input, PolicyIds_Csv),
						new GenericDbParameter("@FeedIds_Csv", DbType.AnsiString, -1, ParameterDirection.Input, FeedIds_Csv),
						new GenericDbParameter("@Project_Id", DbType.Int32, -1, ParameterDirection.InputOutput, Project_Id)
					];
				}
				/// <summary>
				/// One input entry, named like the InputOutput ProjectBuild_Id in the build method.
				/// </summary>
				public static GenericDbParameter[] Projects_DeleteBuild(
					int?  ProjectBuild_Id
				) {
					return
					[
						new GenericDbParameter("@ProjectBuild_Id", DbType.Int32, -1, ParameterDirection.Input, ProjectBuild_Id)
					];
				}
				/// <summary>
				/// Picks out a build comment by build id plus sequence, both as plain inputs,
				/// unlike the InputOutput sequence in the comment create method.
				/// </summary>
				public static GenericDbParameter[] Projects_DeleteBuildComment(
					int?  ProjectBuild_Id,
					int?  Comment_Sequence
				) {
					return
					[
						new GenericDbParameter("@ProjectBuild_Id", DbType.Int32, -1, ParameterDirection.Input, ProjectBuild_Id),
						new GenericDbParameter("@Comment_Sequence", DbType.Int32, -1, ParameterDirection.Input, Comment_Sequence)
					];
				}
				/// <summary>
				/// Both ids are required inputs, so a build package is picked out by the pair of
				/// ids and not by the text fields used to create it.
				/// </summary>
				public static GenericDbParameter[] Projects_DeleteBuildPackage(
					int?  ProjectBuild_Id,
					int?  PackageVersion_Id
				) {
					return
					[
						new GenericDbParameter("@ProjectBuild_Id", DbType.Int32, -1, ParameterDirection.Input, ProjectBuild_Id),
						new GenericDbParameter("@PackageVersion_Id", DbType.Int32, -1, ParameterDirection.Input, PackageVersion_Id)
					];
				}
				/// <summary>
				/// One input entry keyed by the SBOM id.
				/// </summary>
				public static GenericDbParameter[] Projects_DeleteBuildSbom(
					int?  ProjectBuildSbom_Id
				) {
					return
					[
						new GenericDbParameter("@ProjectBuildSbom_Id", DbType.Int32, -1, ParameterDirection.Input, ProjectBuildSbom_Id)
					];
				}
				/// <summary>
				/// One input entry, matching the InputOutput stage id in the stage create method.
				/// </summary>
				public static GenericDbParameter[] Projects_DeleteBuildStage(
					int?  ProjectBuildStage_Id
				) {
					return
					[
						new GenericDbParameter("@ProjectBuildStage_Id", DbType.Int32, -1, ParameterDirection.Input, ProjectBuildStage_Id)
					];
				}
				/// <summary>
				/// Picks out an issue by project id plus issue sequence, both required inputs.
				/// </summary>
				public static GenericDbParameter[] Projects_DeleteIssue(
					int?  Project_Id,
					int?  Issue_Sequence
				) {
					return
					[
						new GenericDbParameter("@Project_Id", DbType.Int32, -1, ParameterDirection.Input, Project_Id),
						new GenericDbParameter("@Issue_Sequence", DbType.Int32, -1, ParameterDirection.Input, Issue_Sequence)
					];
				}
				/// <summary>
				/// One input entry, matching the InputOutput Project_Id in the project create
				/// method.
				/// </summary>
				public static GenericDbParameter[] Projects_DeleteProject(
					int?  Project_Id
				) {
					return
					[
						new GenericDbParameter("@Project_Id", DbType.Int32, -1, ParameterDirection.Input, Project_Id)
					];
				}
				/// <summary>
				/// Looks up a build by its own id. The method below finds it by project and build
				/// number instead.
				/// </summary>
				public static GenericDbParameter[] Projects_GetBuild(
					int?  ProjectBuild_Id
				) {
					return
					[
						new GenericDbParameter("@ProjectBuild_Id", DbType.Int32, -1, ParameterDirection.Input, ProjectBuild_Id)
					];
				}
				/// <summary>
				/// Build_Number is ANSI with size 200, the same as in the build create method, so
				/// any number that fits there also fits here.
				/// </summary>
				public static GenericDbParameter[] Projects_GetBuildByProject(
					int?  Project_Id,
					string  Build_Number
				) {
					return
					[
						new GenericDbParameter("@Project_Id", DbType.Int32, -1, ParameterDirection.Input, Project_Id),
						new GenericDbParameter("@Build_Number", DbType.AnsiString, 200, ParameterDirection.Input, Build_Number)
					];
				}
			}
		}
	}
}
