/*
 * Builds the parameter arrays for database calls about feeds, feed usage instructions, Helm chart
 * Docker image links, legacy per-format package lists, licenses and log messages. Each static
 * method wraps its arguments in GenericDbParameter objects, each with an '@'-prefixed name, a
 * DbType, a size and a direction, and returns them in a new array. Calls that take no arguments
 * get an empty array. The methods share no state and can be called in any order. Because
 * ArgFactory is a private nested class of Context, only code inside Context can reach these
 * builders.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Privobex.Data;

namespace Privobex.AlreFen.Data;

public static partial class DB
{

    public sealed partial class Context : AlreFenDatabaseContext
    {
        private static partial class ArgFactory
        {
            /// <summary>
            /// Both ids are nullable ints and are passed on as given. A null is stored as the
            /// parameter value without any check here. Every Int32 parameter in this file uses size
            /// -1.
            /// </summary>
            public static GenericDbParameter[] Feeds_DeletePackageContainerScanner(int? Feed_Id, int? PackageContainerScanner_Id) =>
                new GenericDbParameter[] {
                    new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                    new GenericDbParameter("@PackageContainerScanner_Id", DbType.Int32, -1, ParameterDirection.Input, PackageContainerScanner_Id) };

            /// <summary>
            /// Returns an empty collection-expression array, so the call sends no parameters. The
            /// other zero-argument builders below follow the same pattern.
            /// </summary>
            public static GenericDbParameter[] Feeds_GetAlternateNames() =>
                [];

            /// <summary>
            /// Both arguments default to null, so a caller can look a feed up by id alone, by name
            /// alone, or by both. Choosing between them is left to the database side. Feed_Name is
            /// a Unicode String with size 50.
            /// </summary>
            public static GenericDbParameter[] Feeds_GetFeed(int? Feed_Id = null, string? Feed_Name = null) =>
                new GenericDbParameter[] {
                    new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                    new GenericDbParameter("@Feed_Name", DbType.String, 50, ParameterDirection.Input, Feed_Name) };

            /// <summary>
            /// Has the same two optional lookup keys, types and sizes as Feeds_GetFeed. A change to
            /// the Feed_Name length in one method is not reflected in the other.
            /// </summary>
            public static GenericDbParameter[] Feeds_GetFeedConnectors(int? Feed_Id = null, string? Feed_Name = null) =>
                new GenericDbParameter[] {
                    new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                    new GenericDbParameter("@Feed_Name", DbType.String, 50, ParameterDirection.Input, Feed_Name) };

            /// <summary>
            /// Passes the YNIndicator value straight through as an AnsiStringFixedLength parameter
            /// of size -1. This file does not show how the value becomes text. If the argument is
            /// null, the parameter value is null.
            /// </summary>
            public static GenericDbParameter[] Feeds_GetFeeds(YNIndicator? IncludeInactive_Indicator) =>
                new GenericDbParameter[] {
                    new GenericDbParameter("@IncludeInactive_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, IncludeInactive_Indicator) };

            /// <summary>
            /// Feed_Id is optional here, so calling with no arguments sends a single parameter
            /// whose value is null.
            /// </summary>
            public static GenericDbParameter[] Feeds_GetHealth(int? Feed_Id = null) =>
                new GenericDbParameter[] {
                    new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id) };

            /// <summary>
            /// Report_Xml is the only parameter in this file typed DbType.Xml. The configuration
            /// XML strings in Feeds_SetFeedProperty go as DbType.String instead. The two health
            /// flags are YNIndicator values sent as fixed-length ANSI text.
            /// </summary>
            public static GenericDbParameter[] Feeds_RecordHealth(int? Feed_Id, string Report_Xml, YNIndicator? ErrorsDetected_Indicator, YNIndicator? WarningsDetected_Indicator) =>
                new GenericDbParameter[] {
                    new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                    new GenericDbParameter("@Report_Xml", DbType.Xml, -1, ParameterDirection.Input, Report_Xml),
                    new GenericDbParameter("@ErrorsDetected_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, ErrorsDetected_Indicator),
                    new GenericDbParameter("@WarningsDetected_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, WarningsDetected_Indicator) };

            /// <summary>
            /// The alternate names go as one comma-separated Unicode string of size -1, not as a
            /// table parameter. Any splitting of that string happens on the receiving side.
            /// </summary>
            public static GenericDbParameter[] Feeds_SetAlternateNames(int? Feed_Id, string AlternateNames_Csv) =>
                new GenericDbParameter[] {
                    new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                    new GenericDbParameter("@AlternateNames_Csv", DbType.String, -1, ParameterDirection.Input, AlternateNames_Csv) };

            /// <summary>
            /// Sends two nullable ints. A null FeedGroup_Id is passed through unchanged as the
            /// parameter value.
            /// </summary>
            public static GenericDbParameter[] Feeds_SetFeedGroup(int? Feed_Id, int? FeedGroup_Id) =>
                new GenericDbParameter[] {
                    new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                    new GenericDbParameter("@FeedGroup_Id", DbType.Int32, -1, ParameterDirection.Input, FeedGroup_Id) };

            /// <summary>
            /// Only Feed_Id is required, and the other thirteen arguments default to null, so every
            /// call sends all fourteen parameters. A caller that sets one property still passes
            /// nulls for the rest. Sizes differ by column: Feed_Name is 50 Unicode characters,
            /// FeedType_Name is 20 ANSI characters, and both paths are 260 Unicode characters. The
            /// two license-related indicators are plain strings sent as AnsiString of size 1, while
            /// the other indicators are YNIndicator values sent as AnsiStringFixedLength.
            /// </summary>
            public static GenericDbParameter[] Feeds_SetFeedProperty(int? Feed_Id, string? Feed_Name = null, string? Feed_Description = null, YNIndicator? Active_Indicator = null, YNIndicator? Cache_Connectors_Indicator = null, string? FeedType_Name = null, string? DropPath_Text = null, string? FeedPathOverride_Text = null, string? PackageStoreConfiguration_Xml = null, string? AllowUnknownLicenses_Indicator2 = null, string? AllowNoncompliant_Indicator = null, string? FeedConfiguration_Xml = null, string? ReplicationConfiguration_Xml = null, YNIndicator? PolicyUpdated_Indicator = null) =>
                new GenericDbParameter[] {
                    new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                    new GenericDbParameter("@Feed_Name", DbType.String, 50, ParameterDirection.Input, Feed_Name),
                    new GenericDbParameter("@Feed_Description", DbType.String, -1, ParameterDirection.Input, Feed_Description),
                    new GenericDbParameter("@Active_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, Active_Indicator),
                    new GenericDbParameter("@Cache_Connectors_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, Cache_Connectors_Indicator),
                    new GenericDbParameter("@FeedType_Name", DbType.AnsiString, 20, ParameterDirection.Input, FeedType_Name),
                    new GenericDbParameter("@DropPath_Text", DbType.String, 260, ParameterDirection.Input, DropPath_Text),
                    new GenericDbParameter("@FeedPathOverride_Text", DbType.String, 260, ParameterDirection.Input, FeedPathOverride_Text),
                    new GenericDbParameter("@PackageStoreConfiguration_Xml", DbType.String, -1, ParameterDirection.Input, PackageStoreConfiguration_Xml),
                    new GenericDbParameter("@AllowUnknownLicenses_Indicator2", DbType.AnsiString, 1, ParameterDirection.Input, AllowUnknownLicenses_Indicator2),
                    new GenericDbParameter("@AllowNoncompliant_Indicator", DbType.AnsiString, 1, ParameterDirection.Input, AllowNoncompliant_Indicator),
                    new GenericDbParameter("@FeedConfiguration_Xml", DbType.String, -1, ParameterDirection.Input, FeedConfiguration_Xml),
                    new GenericDbParameter("@ReplicationConfiguration_Xml", DbType.String, -1, ParameterDirection.Input, ReplicationConfiguration_Xml),
                    new GenericDbParameter("@PolicyUpdated_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, PolicyUpdated_Indicator) };

            /// <summary>
            /// LastSync_Date is sent as DbType.DateTime. Any time-zone handling of the DateTime
            /// value is up to the caller.
            /// </summary>
            public static GenericDbParameter[] Feeds_SetLastSyncDate(int? Feed_Id, DateTime? LastSync_Date) =>
                new GenericDbParameter[] {
                    new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                    new GenericDbParameter("@LastSync_Date", DbType.DateTime, -1, ParameterDirection.Input, LastSync_Date) };

            /// <summary>
            /// FeedUsageInstruction_Id is the only InputOutput parameter in this method. Under
            /// System.Data semantics, the database can write a value back into it after execution.
            /// The caller must keep the returned array to read that value from its last element.
            /// Passing null for the id while giving a name and instructions sends an empty id on
            /// input.
            /// </summary>
            public static GenericDbParameter[] FeedUsageInstructions_CreateOrUpdateUsageInstructions(int? Feed_Id, string? FeedUsageInstruction_Name = null, string? FeedUsageInstruction_Instructions = null, int? FeedUsageInstruction_Id = null) =>
                new GenericDbParameter[] {
                    new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                    new GenericDbParameter("@FeedUsageInstruction_Name", DbType.String, 50, ParameterDirection.Input, FeedUsageInstruction_Name),
                    new GenericDbParameter("@FeedUsageInstruction_Instructions", DbType.String, -1, ParameterDirection.Input, FeedUsageInstruction_Instructions),
                    new GenericDbParameter("@FeedUsageInstruction_Id", DbType.Int32, -1, ParameterDirection.InputOutput, FeedUsageInstruction_Id) };

            /// <summary>
            /// Sends the single id to remove, as an input-only Int32.
            /// </summary>
            public static GenericDbParameter[] FeedUsageInstructions_DeleteUsageInstruction(int? FeedUsageInstruction_Id) =>
                new GenericDbParameter[] {
                    new GenericDbParameter("@FeedUsageInstruction_Id", DbType.Int32, -1, ParameterDirection.Input, FeedUsageInstruction_Id) };

            /// <summary>
            /// Feed_Id is required and FeedUsageInstruction_Id is optional. Leaving the second
            /// argument out sends a null for that parameter rather than leaving it out of the
            /// array.
            /// </summary>
            public static GenericDbParameter[] FeedUsageInstructions_GetUsageInstructions(int? Feed_Id, int? FeedUsageInstruction_Id = null) =>
                new GenericDbParameter[] {
                    new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                    new GenericDbParameter("@FeedUsageInstruction_Id", DbType.Int32, -1, ParameterDirection.Input, FeedUsageInstruction_Id) };

            /// <summary>
            /// Returns an empty array, so the call carries no parameters of its own.
            /// </summary>
            public static GenericDbParameter[] HandleError() =>
                [];

            /// <summary>
            /// Links a chart version in one feed to a Docker repository and tag in another. The
            /// repository name and tag go as ANSI strings of size 255, and the four ids are Int32.
            /// All six arguments are required in the signature but nullable, so nulls pass through
            /// as values.
            /// </summary>
            public static GenericDbParameter[] HelmChartDockerImages_CreateImage(string? DockerRepository_Name, string? Tag_Name, int? DockerFeed_Id, int? DockerRepository_Id, int? Chart_Feed_Id, int? Chart_PackageVersion_Id) =>
                new GenericDbParameter[] {
                    new GenericDbParameter("@DockerRepository_Name", DbType.AnsiString, 255, ParameterDirection.Input, DockerRepository_Name),
                    new GenericDbParameter("@Tag_Name", DbType.AnsiString, 255, ParameterDirection.Input, Tag_Name),
                    new GenericDbParameter("@DockerFeed_Id", DbType.Int32, -1, ParameterDirection.Input, DockerFeed_Id),
                    new GenericDbParameter("@DockerRepository_Id", DbType.Int32, -1, ParameterDirection.Input, DockerRepository_Id),
                    new GenericDbParameter("@Chart_Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Chart_Feed_Id),
                    new GenericDbParameter("@Chart_PackageVersion_Id", DbType.Int32, -1, ParameterDirection.Input, Chart_PackageVersion_Id) };

            /// <summary>
            /// Sends the single link id as an input-only Int32.
            /// </summary>
            public static GenericDbParameter[] HelmChartDockerImages_DeleteImage(int? HelmChartDockerImages_Id) =>
                new GenericDbParameter[] {
                    new GenericDbParameter("@HelmChartDockerImages_Id", DbType.Int32, -1, ParameterDirection.Input, HelmChartDockerImages_Id) };

            /// <summary>
            /// Selects by chart feed and chart package version id. Both are nullable ints passed
            /// without validation.
            /// </summary>
            public static GenericDbParameter[] HelmChartDockerImages_GetImages(int? Chart_Feed_Id, int? Chart_PackageVersion_Id) =>
                new GenericDbParameter[] {
                    new GenericDbParameter("@Chart_Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Chart_Feed_Id),
                    new GenericDbParameter("@Chart_PackageVersion_Id", DbType.Int32, -1, ParameterDirection.Input, Chart_PackageVersion_Id) };

            /// <summary>
            /// Repository_Name uses ANSI size 255, but Tag_Name uses size 128 here, against 255 in
            /// HelmChartDockerImages_CreateImage. A tag longer than 128 characters can be stored
            /// through CreateImage, but the lookup here only takes 128.
            /// </summary>
            public static GenericDbParameter[] HelmChartDockerImages_GetImagesByTag(int? DockerFeed_Id, string? Repository_Name, string? Tag_Name) =>
                new GenericDbParameter[] {
                    new GenericDbParameter("@DockerFeed_Id", DbType.Int32, -1, ParameterDirection.Input, DockerFeed_Id),
                    new GenericDbParameter("@Repository_Name", DbType.AnsiString, 255, ParameterDirection.Input, Repository_Name),
                    new GenericDbParameter("@Tag_Name", DbType.AnsiString, 128, ParameterDirection.Input, Tag_Name) };

            /// <summary>
            /// Each Legacy_* builder from here through Legacy_MigrateNuGetSymbolPackages builds the
            /// same one-element array holding only an input-only Int32 Feed_Id. They differ only in
            /// method name.
            /// </summary>
            public static GenericDbParameter[] Legacy_GetCondaPackages(int? Feed_Id) =>
                new GenericDbParameter[] {
                    new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id) };

            public static GenericDbParameter[] Legacy_GetDebianPackages(int? Feed_Id) =>
                new GenericDbParameter[] {
                    new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id) };

            public static GenericDbParameter[] Legacy_GetHelmCharts(int? Feed_Id) =>
                new GenericDbParameter[] {
                    new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id) };

            public static GenericDbParameter[] Legacy_GetNpmPackages(int? Feed_Id) =>
                new GenericDbParameter[] {
                    new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id) };

            public static GenericDbParameter[] Legacy_GetNuGetPackages(int? Feed_Id) =>
                new GenericDbParameter[] {
                    new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id) };

            public static GenericDbParameter[] Legacy_GetPypiPackages(int? Feed_Id) =>
                new GenericDbParameter[] {
                    new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id) };

            public static GenericDbParameter[] Legacy_GetRpmPackages(int? Feed_Id) =>
                new GenericDbParameter[] {
                    new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id) };

            public static GenericDbParameter[] Legacy_GetRubyGems(int? Feed_Id) =>
                new GenericDbParameter[] {
                    new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id) };

            public static GenericDbParameter[] Legacy_GetUniversalPackages(int? Feed_Id) =>
                new GenericDbParameter[] {
                    new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id) };

            public static GenericDbParameter[] Legacy_GetVsixPackages(int? Feed_Id) =>
                new GenericDbParameter[] {
                    new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id) };

            /// <summary>
            /// Has the same single Feed_Id shape as the Legacy_Get* builders above, even though the
            /// name describes a migration rather than a read.
            /// </summary>
            public static GenericDbParameter[] Legacy_MigrateNuGetSymbolPackages(int? Feed_Id) =>
                new GenericDbParameter[] {
                    new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id) };

            /// <summary>
            /// License_Id is InputOutput and defaults to null. Under System.Data semantics the
            /// database can return an id in it, which the caller reads from the third element of
            /// the returned array. External_Id is ANSI with size 50, and Title_Text is Unicode with
            /// size 200.
            /// </summary>
            public static GenericDbParameter[] Licenses_CreateLicense(string? External_Id = null, string? Title_Text = null, int? License_Id = null) =>
                new GenericDbParameter[] {
                    new GenericDbParameter("@External_Id", DbType.AnsiString, 50, ParameterDirection.Input, External_Id),
                    new GenericDbParameter("@Title_Text", DbType.String, 200, ParameterDirection.Input, Title_Text),
                    new GenericDbParameter("@License_Id", DbType.Int32, -1, ParameterDirection.InputOutput, License_Id) };

            /// <summary>
            /// File_Hash_Bytes is a Binary parameter of size 32. File_Contents_Bytes is a
            /// VarBinaryInput and is converted through its ToSqlValue method before it becomes the
            /// parameter value.
            /// </summary>
            public static GenericDbParameter[] Licenses_CreateLicenseFile(int? License_Id, byte[]? File_Hash_Bytes, string? File_Description_Text, VarBinaryInput File_Contents_Bytes) =>
                new GenericDbParameter[] {
                    new GenericDbParameter("@License_Id", DbType.Int32, -1, ParameterDirection.Input, License_Id),
                    new GenericDbParameter("@File_Hash_Bytes", DbType.Binary, 32, ParameterDirection.Input, File_Hash_Bytes),
                    new GenericDbParameter("@File_Description_Text", DbType.AnsiString, 1000, ParameterDirection.Input, File_Description_Text),
                    new GenericDbParameter("@File_Contents_Bytes", DbType.Binary, -1, ParameterDirection.Input, File_Contents_Bytes.ToSqlValue()) };

            /// <summary>
            /// Sends only the license id as an input-only Int32.
            /// </summary>
            public static GenericDbParameter[] Licenses_DeleteLicense(int? License_Id) =>
                new GenericDbParameter[] {
                    new GenericDbParameter("@License_Id", DbType.Int32, -1, ParameterDirection.Input, License_Id) };

            /// <summary>
            /// The file to delete is chosen by the same 32-byte Binary hash that
            /// Licenses_CreateLicenseFile sends, not by a license id.
            /// </summary>
            public static GenericDbParameter[] Licenses_DeleteLicenseFile(byte[]? File_Hash_Bytes) =>
                new GenericDbParameter[] {
                    new GenericDbParameter("@File_Hash_Bytes", DbType.Binary, 32, ParameterDirection.Input, File_Hash_Bytes) };

            /// <summary>
            /// Takes no arguments and returns an empty array.
            /// </summary>
            public static GenericDbParameter[] Licenses_GetAllLicenseData() =>
                [];

            /// <summary>
            /// Max_Count defaults to null and is passed as a null value when left out. Any cap on
            /// the number of rows belongs to the database side.
            /// </summary>
            public static GenericDbParameter[] Licenses_GetBuildsByLicense(int? License_Id, int? Max_Count = null) =>
                new GenericDbParameter[] {
                    new GenericDbParameter("@License_Id", DbType.Int32, -1, ParameterDirection.Input, License_Id),
                    new GenericDbParameter("@Max_Count", DbType.Int32, -1, ParameterDirection.Input, Max_Count) };

            /// <summary>
            /// Both keys are optional, as in Feeds_GetFeed, so a license can be looked up by
            /// numeric id or by its 50-character ANSI External_Id.
            /// </summary>
            public static GenericDbParameter[] Licenses_GetLicense(int? License_Id = null, string? External_Id = null) =>
                new GenericDbParameter[] {
                    new GenericDbParameter("@License_Id", DbType.Int32, -1, ParameterDirection.Input, License_Id),
                    new GenericDbParameter("@External_Id", DbType.AnsiString, 50, ParameterDirection.Input, External_Id) };

            public static GenericDbParameter[] Licenses_GetLicenses() =>
                [];

            public static GenericDbParameter[] Licenses_GetLicensesUsage() =>
                [];

            public static GenericDbParameter[] Licenses_GetPackageVersionsByLicense(int? License_Id, int? Max_Count = null) =>
                new GenericDbParameter[] {
                    new GenericDbParameter("@License_Id", DbType.Int32, -1, ParameterDirection.Input, License_Id),
                    new GenericDbParameter("@Max_Count", DbType.Int32, -1, ParameterDirection.Input, Max_Count) };

            /// <summary>
            /// ImportLicenseFiles_Table uses the two-argument constructor overload, which takes
            /// only a name and an IEnumerable and sets no DbType, size or direction. The
            /// IEnumerable is passed as-is. LicenseUrls_Csv is a non-nullable string that travels
            /// as unbounded ANSI text.
            /// </summary>
            public static GenericDbParameter[] Licenses_ImportLicense(string? External_Id, string? Title_Text, string LicenseUrls_Csv, IEnumerable ImportLicenseFiles_Table) =>
                new GenericDbParameter[] {
                    new GenericDbParameter("@External_Id", DbType.AnsiString, 50, ParameterDirection.Input, External_Id),
                    new GenericDbParameter("@Title_Text", DbType.String, 200, ParameterDirection.Input, Title_Text),
                    new GenericDbParameter("@LicenseUrls_Csv", DbType.AnsiString, -1, ParameterDirection.Input, LicenseUrls_Csv),
                    new GenericDbParameter("@ImportLicenseFiles_Table", ImportLicenseFiles_Table) };

            /// <summary>
            /// Has the same first three parameters as Licenses_ImportLicense but no file table.
            /// There is no License_Id, so only External_Id identifies the license here.
            /// </summary>
            public static GenericDbParameter[] Licenses_UpdateLicense(string? External_Id, string? Title_Text, string LicenseUrls_Csv) =>
                new GenericDbParameter[] {
                    new GenericDbParameter("@External_Id", DbType.AnsiString, 50, ParameterDirection.Input, External_Id),
                    new GenericDbParameter("@Title_Text", DbType.String, 200, ParameterDirection.Input, Title_Text),
                    new GenericDbParameter("@LicenseUrls_Csv", DbType.AnsiString, -1, ParameterDirection.Input, LicenseUrls_Csv) };

            public static GenericDbParameter[] Licenses_UpdateLicenseData(int? License_Id, string? External_Id = null, string? Title_Text = null, string? PackageVersionIds_Csv = null, string? PackageNameIds_Csv = null, string? SpdxIds_Csv = null, string? Urls_Csv = null) =>
                new GenericDbParameter[] {
                    new GenericDbParameter("@License_Id", DbType.Int32, -1, ParameterDirection.Input, License_Id),
                    new GenericDbParameter("@External_Id", DbType.AnsiString, 50, ParameterDirection.Input, External_Id),
                    new GenericDbParameter("@Title_Text", DbType.String, 200, ParameterDirection.Input, Title_Text),
                    new GenericDbParameter("@PackageVersionIds_Csv", DbType.AnsiString, -1, ParameterDirection.Input, PackageVersionIds_Csv),
                    new GenericDbParameter("@PackageNameIds_Csv", DbType.AnsiString, -1, ParameterDirection.Input, PackageNameIds_Csv),
                    new GenericDbParameter("@SpdxIds_Csv", DbType.AnsiString, -1, ParameterDirection.Input, SpdxIds_Csv),
                    new GenericDbParameter("@Urls_Csv", DbType.AnsiString, -1, ParameterDirection.Input, Urls_Csv) };

            /// <summary>
            /// Details_Bytes defaults to default(VarBinaryInput) and is always passed through
            /// ToSqlValue. Category_Name is ANSI with size 30. Feed_Id and Connector_Id are both
            /// optional, and a message tied to neither sends nulls for both.
            /// </summary>
            public static GenericDbParameter[] LogMessages_AddMessage(string? Message_Text, string? Category_Name, int? Message_Level, VarBinaryInput Details_Bytes = default, int? Feed_Id = null, int? Connector_Id = null) =>
                new GenericDbParameter[] {
                    new GenericDbParameter("@Message_Text", DbType.String, -1, ParameterDirection.Input, Message_Text),
                    new GenericDbParameter("@Category_Name", DbType.AnsiString, 30, ParameterDirection.Input, Category_Name),
                    new GenericDbParameter("@Message_Level", DbType.Int32, -1, ParameterDirection.Input, Message_Level),
                    new GenericDbParameter("@Details_Bytes", DbType.Binary, -1, ParameterDirection.Input, Details_Bytes.ToSqlValue()),
                    new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                    new GenericDbParameter("@Connector_Id", DbType.Int32, -1, ParameterDirection.Input, Connector_Id) };

            /// <summary>
            /// Both filters are optional, so calling with no arguments sends two null parameter
            /// values. Any meaning of that pair is decided by the database side.
            /// </summary>
            public static GenericDbParameter[] LogMessages_DeleteMessages(int? LogMessage_Id = null, string? Category_Name = null) =>
                new GenericDbParameter[] {
                    new GenericDbParameter("@LogMessage_Id", DbType.Int32, -1, ParameterDirection.Input, LogMessage_Id),
                    new GenericDbParameter("@Category_Name", DbType.AnsiString, 30, ParameterDirection.Input, Category_Name) };

            /// <summary>
            /// Takes no arguments and returns an empty array.
            /// </summary>
            public static GenericDbParameter[] LogMessages_GetCategories() =>
                [];

            /// <summary>
            /// Both filters default to null. Since_Date is sent as DbType.DateTime, and
            /// Message_Level as an Int32.
            /// </summary>
            public static GenericDbParameter[] LogMessages_GetConnectorMessages(int? Message_Level = null, DateTime? Since_Date = null) =>
                new GenericDbParameter[] {
                    new GenericDbParameter("@Message_Level", DbType.Int32, -1, ParameterDirection.Input, Message_Level),
                    new GenericDbParameter("@Since_Date", DbType.DateTime, -1, ParameterDirection.Input, Since_Date) };

            /// <summary>
            /// Sends the single message id as an input-only Int32.
            /// </summary>
            public static GenericDbParameter[] LogMessages_GetMessage(int? LogMessage_Id) =>
                new GenericDbParameter[] {
                    new GenericDbParameter("@LogMessage_Id", DbType.Int32, -1, ParameterDirection.Input, LogMessage_Id) };

            /// <summary>
            /// Row_Count is the only argument without a default. The five filters that follow
            /// default to null, and every call still sends all six. IncludeReadMessages_Indicator
            /// is a YNIndicator sent as AnsiStringFixedLength, like the other YNIndicator
            /// parameters in this file.
            /// </summary>
            public static GenericDbParameter[] LogMessages_GetMessages(int? Row_Count, YNIndicator? IncludeReadMessages_Indicator = null, string? Category_Name = null, int? Message_Level = null, int? Feed_Id = null, int? Connector_Id = null) =>
                new GenericDbParameter[] {
                    new GenericDbParameter("@Row_Count", DbType.Int32, -1, ParameterDirection.Input, Row_Count),
                    new GenericDbParameter("@IncludeReadMessages_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, IncludeReadMessages_Indicator),
                    new GenericDbParameter("@Category_Name", DbType.AnsiString, 30, ParameterDirection.Input, Category_Name),
                    new GenericDbParameter("@Message_Level", DbType.Int32, -1, ParameterDirection.Input, Message_Level),
                    new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                    new GenericDbParameter("@Connector_Id", DbType.Int32, -1, ParameterDirection.Input, Connector_Id) };

            /// <summary>
            /// Max_Count is required in the signature but nullable, so a null is passed on as the
            /// parameter value unchanged.
            /// </summary>
            public static GenericDbParameter[] LogMessages_PurgeOldMessages(int? Max_Count) =>
                new GenericDbParameter[] {
                    new GenericDbParameter("@Max_Count", DbType.Int32, -1, ParameterDirection.Input, Max_Count) };
        }
    }
}
