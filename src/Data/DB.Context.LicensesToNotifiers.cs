/*
 * Exposes stored procedures for licenses, log messages, Maven package versions and artifacts, and
 * notifier dispatch results as typed methods on the database context. Every method follows one
 * pattern. DB.Context.ArgFactory builds the parameter array from the method's arguments, in the
 * same order. A helper inherited from AlreFenDatabaseContext then runs the procedure named by the
 * string literal and maps the outcome to one row, a sequence, a list, a scalar or nothing. Most
 * operations come as a synchronous method and an Async twin that pass the same procedure name and
 * the same factory call, so a change to one must be mirrored in the other. Licenses_GetLicenses is
 * the only method that reads several result sets and handles output values itself.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Privobex.Data;

#nullable enable

namespace Privobex.AlreFen.Data
{
    public static partial class DB
    {
        public sealed partial class Context : AlreFenDatabaseContext
        {
            /// <summary>
            /// Looks up one license by either key, and both keys default to null. The method does
            /// no checking of its own: a call with neither key is still sent. How a null key or a
            /// missing license is handled rests with the procedure and ExecuteRowAsync. The
            /// declared return type is not nullable, but nothing here guarantees a row exists.
            /// </summary>
            public Task<Tables.Licenses_Extended> Licenses_GetLicenseAsync(int? License_Id = default, string? External_Id = default)
            {
                return this.ExecuteRowAsync<Tables.Licenses_Extended>("Licenses_GetLicense", DB.Context.ArgFactory.Licenses_GetLicense(License_Id, External_Id));
            }
            public DB.Outputs.Licenses_GetLicenses Licenses_GetLicenses()
            {
                // The parameter array is kept in a local rather than built inline because the same
                // array instance must reach both Execute and CopyOutputValues below.
                Privobex.Data.GenericDbParameter[] parameters = DB.Context.ArgFactory.Licenses_GetLicenses();
                // MultipleResultSets asks Execute for a result holding more than one set. The
                // using block disposes that result on every exit path, including an exception
                // thrown while reading.
                using (Privobex.Data.IDbDataResult results = this.Execute("Licenses_GetLicenses", parameters, Privobex.Data.DatabaseCommandReturnType.MultipleResultSets))
                {
                    // ReadAndAdvance is called twice on the same result, first typed for
                    // Licenses_Extended and then for LicenseUrls. The order of these two lines
                    // must therefore match the order in which the procedure returns its sets;
                    // swapping them would map rows onto the wrong type.
                    var outputValues1 = Privobex.Data.DatabaseContext.ReadAndAdvance<Tables.Licenses_Extended>(results);
                    var outputValues2 = Privobex.Data.DatabaseContext.ReadAndAdvance<Tables.LicenseUrls>(results);
                    // Output values are copied only after both sets have been read, and while the
                    // result is still inside the using block and not yet disposed.
                    results.CopyOutputValues(parameters);
                    // The two collections come back side by side in one Outputs object; no pairing
                    // of URLs with licenses happens here.
                    return new DB.Outputs.Licenses_GetLicenses
                    {
                        Licenses_Extended = outputValues1,
                        LicenseUrls = outputValues2
                    };
                }
            }
            /// <summary>
            /// Same steps as Licenses_GetLicenses, each awaited. Keep the read order and the
            /// position of CopyOutputValues identical in both methods.
            /// </summary>
            public async Task<DB.Outputs.Licenses_GetLicenses> Licenses_GetLicensesAsync()
            {
                Privobex.Data.GenericDbParameter[] parameters = DB.Context.ArgFactory.Licenses_GetLicenses();
                // ConfigureAwait(false) lets each continuation run without resuming on the
                // caller's synchronization context. The two awaited reads below do the same.
                using (Privobex.Data.IDbDataResult results = await this.ExecuteAsync("Licenses_GetLicenses", parameters, Privobex.Data.DatabaseCommandReturnType.MultipleResultSets).ConfigureAwait(false))
                {
                    var outputValues1 = await Privobex.Data.DatabaseContext.ReadAndAdvanceAsync<Tables.Licenses_Extended>(results).ConfigureAwait(false);
                    var outputValues2 = await Privobex.Data.DatabaseContext.ReadAndAdvanceAsync<Tables.LicenseUrls>(results).ConfigureAwait(false);
                    results.CopyOutputValues(parameters);
                    return new DB.Outputs.Licenses_GetLicenses
                    {
                        Licenses_Extended = outputValues1,
                        LicenseUrls = outputValues2
                    };
                }
            }
            /// <summary>
            /// Synchronous table reads return the IEnumerable from EnumerateTable, while the Async
            /// twins return an IList from ExecuteTableAsync. Code that needs Count or indexing gets
            /// it by declared type only from the Async form.
            /// </summary>
            public IEnumerable<Tables.Licenses_Usage> Licenses_GetLicensesUsage()
            {
                return this.EnumerateTable<Tables.Licenses_Usage>("Licenses_GetLicensesUsage", DB.Context.ArgFactory.Licenses_GetLicensesUsage());
            }
            public Task<IList<Tables.Licenses_Usage>> Licenses_GetLicensesUsageAsync()
            {
                return this.ExecuteTableAsync<Tables.Licenses_Usage>("Licenses_GetLicensesUsage", DB.Context.ArgFactory.Licenses_GetLicensesUsage());
            }
            /// <summary>
            /// License_Id has no default and must be passed, though it may still be null. Max_Count
            /// defaults to null and is forwarded as given; any limiting of the row count happens
            /// outside this method.
            /// </summary>
            public IEnumerable<Tables.FeedPackageVersions_Extended> Licenses_GetPackageVersionsByLicense(int? License_Id, int? Max_Count = default)
            {
                return this.EnumerateTable<Tables.FeedPackageVersions_Extended>("Licenses_GetPackageVersionsByLicense", DB.Context.ArgFactory.Licenses_GetPackageVersionsByLicense(License_Id, Max_Count));
            }
            /// <summary>
            /// Returns a Task of IList, so the whole table is available once the task completes;
            /// the arguments go through the same factory call as the synchronous form.
            /// </summary>
            public Task<IList<Tables.FeedPackageVersions_Extended>> Licenses_GetPackageVersionsByLicenseAsync(int? License_Id, int? Max_Count = default)
            {
                return this.ExecuteTableAsync<Tables.FeedPackageVersions_Extended>("Licenses_GetPackageVersionsByLicense", DB.Context.ArgFactory.Licenses_GetPackageVersionsByLicense(License_Id, Max_Count));
            }
            /// <summary>
            /// The generic parameter lets callers pass a sequence of their own entry type, as long
            /// as it implements IImportLicenseFileEntry. The sequence goes to the factory
            /// unchanged, and this method never enumerates it itself.
            /// </summary>
            public void Licenses_ImportLicense<TImportLicenseFileEntry>(string External_Id, string Title_Text, string LicenseUrls_Csv, IEnumerable<TImportLicenseFileEntry> ImportLicenseFiles_Table)
                where TImportLicenseFileEntry : TableTypes.IImportLicenseFileEntry
            {
                this.ExecuteNonQuery("Licenses_ImportLicense", DB.Context.ArgFactory.Licenses_ImportLicense(External_Id, Title_Text, LicenseUrls_Csv, ImportLicenseFiles_Table));
            }
            /// <summary>
            /// Carries the same IImportLicenseFileEntry constraint as the synchronous form, so both
            /// accept exactly the same entry types.
            /// </summary>
            public Task Licenses_ImportLicenseAsync<TImportLicenseFileEntry>(string External_Id, string Title_Text, string LicenseUrls_Csv, IEnumerable<TImportLicenseFileEntry> ImportLicenseFiles_Table)
                where TImportLicenseFileEntry : TableTypes.IImportLicenseFileEntry
            {
                return this.ExecuteNonQueryAsync("Licenses_ImportLicense", DB.Context.ArgFactory.Licenses_ImportLicense(External_Id, Title_Text, LicenseUrls_Csv, ImportLicenseFiles_Table));
            }
            /// <summary>
            /// Takes the license fields plus a URL list packed into one string. This method does no
            /// splitting, trimming or validation of LicenseUrls_Csv, and all three strings are
            /// required under the nullable annotations.
            /// </summary>
            public void Licenses_UpdateLicense(string External_Id, string Title_Text, string LicenseUrls_Csv)
            {
                this.ExecuteNonQuery("Licenses_UpdateLicense", DB.Context.ArgFactory.Licenses_UpdateLicense(External_Id, Title_Text, LicenseUrls_Csv));
            }
            public Task Licenses_UpdateLicenseAsync(string External_Id, string Title_Text, string LicenseUrls_Csv)
            {
                return this.ExecuteNonQueryAsync("Licenses_UpdateLicense", DB.Context.ArgFactory.Licenses_UpdateLicense(External_Id, Title_Text, LicenseUrls_Csv));
            }
            /// <summary>
            /// Only License_Id is positional; the six other values default to null. A caller
            /// updating one field passes it by name: Licenses_UpdateLicenseData(5, Title_Text:
            /// title) sends License_Id 5, the title, and null for External_Id and all four _Csv
            /// values. Whether null means "leave unchanged" or "clear" is not decided in this
            /// method.
            /// </summary>
            public void Licenses_UpdateLicenseData(int? License_Id, string? External_Id = default, string? Title_Text = default, string? PackageVersionIds_Csv = default, string? PackageNameIds_Csv = default, string? SpdxIds_Csv = default, string? Urls_Csv = default)
            {
                this.ExecuteNonQuery("Licenses_UpdateLicenseData", DB.Context.ArgFactory.Licenses_UpdateLicenseData(License_Id, External_Id, Title_Text, PackageVersionIds_Csv, PackageNameIds_Csv, SpdxIds_Csv, Urls_Csv));
            }
            public Task Licenses_UpdateLicenseDataAsync(int? License_Id, string? External_Id = default, string? Title_Text = default, string? PackageVersionIds_Csv = default, string? PackageNameIds_Csv = default, string? SpdxIds_Csv = default, string? Urls_Csv = default)
            {
                return this.ExecuteNonQueryAsync("Licenses_UpdateLicenseData", DB.Context.ArgFactory.Licenses_UpdateLicenseData(License_Id, External_Id, Title_Text, PackageVersionIds_Csv, PackageNameIds_Csv, SpdxIds_Csv, Urls_Csv));
            }
            /// <summary>
            /// Message_Level is required but nullable. Details_Bytes, Feed_Id and Connector_Id are
            /// optional, and Details_Bytes is forwarded as its VarBinaryInput value with no
            /// conversion here.
            /// </summary>
            public void LogMessages_AddMessage(string Message_Text, string Category_Name, int? Message_Level, Privobex.Data.VarBinaryInput Details_Bytes = default, int? Feed_Id = default, int? Connector_Id = default)
            {
                this.ExecuteNonQuery("LogMessages_AddMessage", DB.Context.ArgFactory.LogMessages_AddMessage(Message_Text, Category_Name, Message_Level, Details_Bytes, Feed_Id, Connector_Id));
            }
            public Task LogMessages_AddMessageAsync(string Message_Text, string Category_Name, int? Message_Level, Privobex.Data.VarBinaryInput Details_Bytes = default, int? Feed_Id = default, int? Connector_Id = default)
            {
                return this.ExecuteNonQueryAsync("LogMessages_AddMessage", DB.Context.ArgFactory.LogMessages_AddMessage(Message_Text, Category_Name, Message_Level, Details_Bytes, Feed_Id, Connector_Id));
            }
            /// <summary>
            /// Both filters default to null, so a call with no arguments still runs the delete
            /// procedure. Which rows go in that case depends on the procedure, not on this method.
            /// </summary>
            public void LogMessages_DeleteMessages(int? LogMessage_Id = default, string? Category_Name = default)
            {
                this.ExecuteNonQuery("LogMessages_DeleteMessages", DB.Context.ArgFactory.LogMessages_DeleteMessages(LogMessage_Id, Category_Name));
            }
            public Task LogMessages_DeleteMessagesAsync(int? LogMessage_Id = default, string? Category_Name = default)
            {
                return this.ExecuteNonQueryAsync("LogMessages_DeleteMessages", DB.Context.ArgFactory.LogMessages_DeleteMessages(LogMessage_Id, Category_Name));
            }
            /// <summary>
            /// Takes no arguments; the factory still supplies a parameter array, so the call shape
            /// matches every other method.
            /// </summary>
            public IEnumerable<Tables.LogMessages_Categories> LogMessages_GetCategories()
            {
                return this.EnumerateTable<Tables.LogMessages_Categories>("LogMessages_GetCategories", DB.Context.ArgFactory.LogMessages_GetCategories());
            }
            public Task<IList<Tables.LogMessages_Categories>> LogMessages_GetCategoriesAsync()
            {
                return this.ExecuteTableAsync<Tables.LogMessages_Categories>("LogMessages_GetCategories", DB.Context.ArgFactory.LogMessages_GetCategories());
            }
            /// <summary>
            /// Both filters are optional and are forwarded as null when omitted. Since_Date is
            /// passed as the given DateTime, with no time-zone conversion in this method.
            /// </summary>
            public IEnumerable<Tables.LogMessages_Extended> LogMessages_GetConnectorMessages(int? Message_Level = default, DateTime? Since_Date = default)
            {
                return this.EnumerateTable<Tables.LogMessages_Extended>("LogMessages_GetConnectorMessages", DB.Context.ArgFactory.LogMessages_GetConnectorMessages(Message_Level, Since_Date));
            }
            public Task<IList<Tables.LogMessages_Extended>> LogMessages_GetConnectorMessagesAsync(int? Message_Level = default, DateTime? Since_Date = default)
            {
                return this.ExecuteTableAsync<Tables.LogMessages_Extended>("LogMessages_GetConnectorMessages", DB.Context.ArgFactory.LogMessages_GetConnectorMessages(Message_Level, Since_Date));
            }
            /// <summary>
            /// Maps one row through ExecuteRow. The id is nullable and is not checked before the
            /// procedure runs.
            /// </summary>
            public Tables.LogMessages_Extended LogMessages_GetMessage(int? LogMessage_Id)
            {
                return this.ExecuteRow<Tables.LogMessages_Extended>("LogMessages_GetMessage", DB.Context.ArgFactory.LogMessages_GetMessage(LogMessage_Id));
            }
            public Task<Tables.LogMessages_Extended> LogMessages_GetMessageAsync(int? LogMessage_Id)
            {
                return this.ExecuteRowAsync<Tables.LogMessages_Extended>("LogMessages_GetMessage", DB.Context.ArgFactory.LogMessages_GetMessage(LogMessage_Id));
            }
            /// <summary>
            /// Row_Count is the only argument without a default, but it is nullable too.
            /// IncludeReadMessages_Indicator uses YNIndicator rather than bool, and leaving it out
            /// forwards null instead of either yes or no.
            /// </summary>
            public IEnumerable<Tables.LogMessages_Extended> LogMessages_GetMessages(int? Row_Count, Privobex.Data.YNIndicator? IncludeReadMessages_Indicator = default, string? Category_Name = default, int? Message_Level = default, int? Feed_Id = default, int? Connector_Id = default)
            {
                return this.EnumerateTable<Tables.LogMessages_Extended>("LogMessages_GetMessages", DB.Context.ArgFactory.LogMessages_GetMessages(Row_Count, IncludeReadMessages_Indicator, Category_Name, Message_Level, Feed_Id, Connector_Id));
            }
            public Task<IList<Tables.LogMessages_Extended>> LogMessages_GetMessagesAsync(int? Row_Count, Privobex.Data.YNIndicator? IncludeReadMessages_Indicator = default, string? Category_Name = default, int? Message_Level = default, int? Feed_Id = default, int? Connector_Id = default)
            {
                return this.ExecuteTableAsync<Tables.LogMessages_Extended>("LogMessages_GetMessages", DB.Context.ArgFactory.LogMessages_GetMessages(Row_Count, IncludeReadMessages_Indicator, Category_Name, Message_Level, Feed_Id, Connector_Id));
            }
            /// <summary>
            /// Max_Count is forwarded as given; neither a null nor a zero value is rejected here.
            /// </summary>
            public void LogMessages_PurgeOldMessages(int? Max_Count)
            {
                this.ExecuteNonQuery("LogMessages_PurgeOldMessages", DB.Context.ArgFactory.LogMessages_PurgeOldMessages(Max_Count));
            }
            public Task LogMessages_PurgeOldMessagesAsync(int? Max_Count)
            {
                return this.ExecuteNonQueryAsync("LogMessages_PurgeOldMessages", DB.Context.ArgFactory.LogMessages_PurgeOldMessages(Max_Count));
            }
            /// <summary>
            /// PackageGroup_Name is non-nullable under #nullable enable, but that only produces
            /// compile-time warnings; nothing here stops a null from being sent.
            /// </summary>
            public IEnumerable<Tables.MavenFeedPackageVersions_Extended> Maven_FindPackageVersionsByGroup(int? Feed_Id, string PackageGroup_Name)
            {
                return this.EnumerateTable<Tables.MavenFeedPackageVersions_Extended>("Maven_FindPackageVersionsByGroup", DB.Context.ArgFactory.Maven_FindPackageVersionsByGroup(Feed_Id, PackageGroup_Name));
            }
            public Task<IList<Tables.MavenFeedPackageVersions_Extended>> Maven_FindPackageVersionsByGroupAsync(int? Feed_Id, string PackageGroup_Name)
            {
                return this.ExecuteTableAsync<Tables.MavenFeedPackageVersions_Extended>("Maven_FindPackageVersionsByGroup", DB.Context.ArgFactory.Maven_FindPackageVersionsByGroup(Feed_Id, PackageGroup_Name));
            }
            /// <summary>
            /// Only Feed_Id is required; StableOnly_Indicator and SearchTerm_Text are optional
            /// filters forwarded as null when omitted.
            /// </summary>
            public IEnumerable<Tables.MavenFeedPackageVersions_Extended> Maven_GetLatestPackageVersions(int? Feed_Id, Privobex.Data.YNIndicator? StableOnly_Indicator = default, string? SearchTerm_Text = default)
            {
                return this.EnumerateTable<Tables.MavenFeedPackageVersions_Extended>("Maven_GetLatestPackageVersions", DB.Context.ArgFactory.Maven_GetLatestPackageVersions(Feed_Id, StableOnly_Indicator, SearchTerm_Text));
            }
            public Task<IList<Tables.MavenFeedPackageVersions_Extended>> Maven_GetLatestPackageVersionsAsync(int? Feed_Id, Privobex.Data.YNIndicator? StableOnly_Indicator = default, string? SearchTerm_Text = default)
            {
                return this.ExecuteTableAsync<Tables.MavenFeedPackageVersions_Extended>("Maven_GetLatestPackageVersions", DB.Context.ArgFactory.Maven_GetLatestPackageVersions(Feed_Id, StableOnly_Indicator, SearchTerm_Text));
            }
            /// <summary>
            /// A version can be named by PackageVersion_Id or by the name parts after it, all of
            /// which except the id default to null. The method sends whatever subset is supplied
            /// and does not check that enough of them are present to identify one row.
            /// </summary>
            public Tables.MavenFeedPackageVersions_Extended Maven_GetPackageVersion(int? Feed_Id, int? PackageVersion_Id, string? PackageType_Name = default, string? PackageGroup_Name = default, string? Package_Name = default, string? Package_Version = default, string? Qualifier_Text = default)
            {
                return this.ExecuteRow<Tables.MavenFeedPackageVersions_Extended>("Maven_GetPackageVersion", DB.Context.ArgFactory.Maven_GetPackageVersion(Feed_Id, PackageVersion_Id, PackageType_Name, PackageGroup_Name, Package_Name, Package_Version, Qualifier_Text));
            }
            public Task<Tables.MavenFeedPackageVersions_Extended> Maven_GetPackageVersionAsync(int? Feed_Id, int? PackageVersion_Id, string? PackageType_Name = default, string? PackageGroup_Name = default, string? Package_Name = default, string? Package_Version = default, string? Qualifier_Text = default)
            {
                return this.ExecuteRowAsync<Tables.MavenFeedPackageVersions_Extended>("Maven_GetPackageVersion", DB.Context.ArgFactory.Maven_GetPackageVersion(Feed_Id, PackageVersion_Id, PackageType_Name, PackageGroup_Name, Package_Name, Package_Version, Qualifier_Text));
            }
            /// <summary>
            /// Either PackageName_Id or the type, group and name strings can narrow the result. All
            /// of them are optional and sent as given, with no check that at least one is set.
            /// </summary>
            public IEnumerable<Tables.MavenFeedPackageVersions_Extended> Maven_GetPackageVersions(int? Feed_Id, int? PackageName_Id = default, string? PackageType_Name = default, string? PackageGroup_Name = default, string? Package_Name = default)
            {
                return this.EnumerateTable<Tables.MavenFeedPackageVersions_Extended>("Maven_GetPackageVersions", DB.Context.ArgFactory.Maven_GetPackageVersions(Feed_Id, PackageName_Id, PackageType_Name, PackageGroup_Name, Package_Name));
            }
            public Task<IList<Tables.MavenFeedPackageVersions_Extended>> Maven_GetPackageVersionsAsync(int? Feed_Id, int? PackageName_Id = default, string? PackageType_Name = default, string? PackageGroup_Name = default, string? Package_Name = default)
            {
                return this.ExecuteTableAsync<Tables.MavenFeedPackageVersions_Extended>("Maven_GetPackageVersions", DB.Context.ArgFactory.Maven_GetPackageVersions(Feed_Id, PackageName_Id, PackageType_Name, PackageGroup_Name, Package_Name));
            }
            /// <summary>
            /// ExecuteScalar&lt;string&gt; returns a single value typed as string. The trailing 2
            /// is passed straight to the helper, and the Async twin passes the same number, so the
            /// two must be kept equal.
            /// </summary>
            public string Maven_GetReleaseVersion(int? Feed_Id, int? PackageName_Id, string? Release_Version = default)
            {
                return this.ExecuteScalar<string>("Maven_GetReleaseVersion", DB.Context.ArgFactory.Maven_GetReleaseVersion(Feed_Id, PackageName_Id, Release_Version), 2);
            }
            public Task<string> Maven_GetReleaseVersionAsync(int? Feed_Id, int? PackageName_Id, string? Release_Version = default)
            {
                return this.ExecuteScalarAsync<string>("Maven_GetReleaseVersion", DB.Context.ArgFactory.Maven_GetReleaseVersion(Feed_Id, PackageName_Id, Release_Version), 2);
            }
            /// <summary>
            /// Unlike Maven_GetReleaseVersion, Release_Version is required here, because it is the
            /// value being stored.
            /// </summary>
            public void Maven_SetReleaseVersion(int? Feed_Id, int? PackageName_Id, string Release_Version)
            {
                this.ExecuteNonQuery("Maven_SetReleaseVersion", DB.Context.ArgFactory.Maven_SetReleaseVersion(Feed_Id, PackageName_Id, Release_Version));
            }
            public Task Maven_SetReleaseVersionAsync(int? Feed_Id, int? PackageName_Id, string Release_Version)
            {
                return this.ExecuteNonQueryAsync("Maven_SetReleaseVersion", DB.Context.ArgFactory.Maven_SetReleaseVersion(Feed_Id, PackageName_Id, Release_Version));
            }
            /// <summary>
            /// Sixteen arguments are forwarded positionally to the factory, so their order must
            /// match ArgFactory.MavenArtifacts_CreateOrUpdateArtifact exactly. The four hash arrays
            /// share one type, and the compiler would not catch two of them swapped. Each hash is
            /// nullable and passed as-is. Description_Text is typed VarBinaryInput rather than
            /// string, unlike Name_Text.
            /// </summary>
            public void MavenArtifacts_CreateOrUpdateArtifact(int? Feed_Id, string GroupId_Text, string ArtifactId_Text, string Version_Text, string File_Type, string FileName_Text, byte[]? File_SHA1_Bytes, byte[]? File_SHA256_Bytes, byte[]? File_SHA512_Bytes, byte[]? File_MD5_Bytes, long? File_Size, DateTime? Updated_Date, Privobex.Data.YNIndicator? Cached_Indicator, string? Name_Text, Privobex.Data.VarBinaryInput Description_Text, string? LatestVersion_Text)
            {
                this.ExecuteNonQuery("MavenArtifacts_CreateOrUpdateArtifact", DB.Context.ArgFactory.MavenArtifacts_CreateOrUpdateArtifact(Feed_Id, GroupId_Text, ArtifactId_Text, Version_Text, File_Type, FileName_Text, File_SHA1_Bytes, File_SHA256_Bytes, File_SHA512_Bytes, File_MD5_Bytes, File_Size, Updated_Date, Cached_Indicator, Name_Text, Description_Text, LatestVersion_Text));
            }
            public Task MavenArtifacts_CreateOrUpdateArtifactAsync(int? Feed_Id, string GroupId_Text, string ArtifactId_Text, string Version_Text, string File_Type, string FileName_Text, byte[]? File_SHA1_Bytes, byte[]? File_SHA256_Bytes, byte[]? File_SHA512_Bytes, byte[]? File_MD5_Bytes, long? File_Size, DateTime? Updated_Date, Privobex.Data.YNIndicator? Cached_Indicator, string? Name_Text, Privobex.Data.VarBinaryInput Description_Text, string? LatestVersion_Text)
            {
                return this.ExecuteNonQueryAsync("MavenArtifacts_CreateOrUpdateArtifact", DB.Context.ArgFactory.MavenArtifacts_CreateOrUpdateArtifact(Feed_Id, GroupId_Text, ArtifactId_Text, Version_Text, File_Type, FileName_Text, File_SHA1_Bytes, File_SHA256_Bytes, File_SHA512_Bytes, File_MD5_Bytes, File_Size, Updated_Date, Cached_Indicator, Name_Text, Description_Text, LatestVersion_Text));
            }
            /// <summary>
            /// Takes only a feed id, and a null Feed_Id is not rejected before the procedure runs.
            /// </summary>
            public void MavenArtifacts_DeleteAll(int? Feed_Id)
            {
                this.ExecuteNonQuery("MavenArtifacts_DeleteAll", DB.Context.ArgFactory.MavenArtifacts_DeleteAll(Feed_Id));
            }
            public Task MavenArtifacts_DeleteAllAsync(int? Feed_Id)
            {
                return this.ExecuteNonQueryAsync("MavenArtifacts_DeleteAll", DB.Context.ArgFactory.MavenArtifacts_DeleteAll(Feed_Id));
            }
            /// <summary>
            /// GroupId_Text and ArtifactId_Text are required, while Version_Text, File_Type and
            /// LatestVersion_Text are optional. The same call therefore serves narrower and broader
            /// deletes, and how wide a delete a null makes is up to the procedure.
            /// </summary>
            public void MavenArtifacts_DeleteArtifact(int? Feed_Id, string GroupId_Text, string ArtifactId_Text, string? Version_Text = default, string? File_Type = default, string? LatestVersion_Text = default)
            {
                this.ExecuteNonQuery("MavenArtifacts_DeleteArtifact", DB.Context.ArgFactory.MavenArtifacts_DeleteArtifact(Feed_Id, GroupId_Text, ArtifactId_Text, Version_Text, File_Type, LatestVersion_Text));
            }
            public Task MavenArtifacts_DeleteArtifactAsync(int? Feed_Id, string GroupId_Text, string ArtifactId_Text, string? Version_Text = default, string? File_Type = default, string? LatestVersion_Text = default)
            {
                return this.ExecuteNonQueryAsync("MavenArtifacts_DeleteArtifact", DB.Context.ArgFactory.MavenArtifacts_DeleteArtifact(Feed_Id, GroupId_Text, ArtifactId_Text, Version_Text, File_Type, LatestVersion_Text));
            }
            /// <summary>
            /// Takes a sequence of caller-defined entries implementing IMavenArtifactFileEntry and
            /// returns name rows. The sequence is handed to the factory without being read here.
            /// </summary>
            public IEnumerable<Tables.MavenArtifactFiles_Names> MavenArtifacts_FindFiles<TMavenArtifactFileEntry>(IEnumerable<TMavenArtifactFileEntry> Files_Table)
                where TMavenArtifactFileEntry : TableTypes.IMavenArtifactFileEntry
            {
                return this.EnumerateTable<Tables.MavenArtifactFiles_Names>("MavenArtifacts_FindFiles", DB.Context.ArgFactory.MavenArtifacts_FindFiles(Files_Table));
            }
            public Task<IList<Tables.MavenArtifactFiles_Names>> MavenArtifacts_FindFilesAsync<TMavenArtifactFileEntry>(IEnumerable<TMavenArtifactFileEntry> Files_Table)
                where TMavenArtifactFileEntry : TableTypes.IMavenArtifactFileEntry
            {
                return this.ExecuteTableAsync<Tables.MavenArtifactFiles_Names>("MavenArtifacts_FindFiles", DB.Context.ArgFactory.MavenArtifacts_FindFiles(Files_Table));
            }
            /// <summary>
            /// Group, artifact and version are required to locate one version. File_Type and
            /// FileName_Text are optional narrowing values forwarded as null when omitted.
            /// </summary>
            public IEnumerable<Tables.MavenArtifactFiles_Extended> MavenArtifacts_GetArtifactFiles(int? Feed_Id, string GroupId_Text, string ArtifactId_Text, string Version_Text, string? File_Type = default, string? FileName_Text = default)
            {
                return this.EnumerateTable<Tables.MavenArtifactFiles_Extended>("MavenArtifacts_GetArtifactFiles", DB.Context.ArgFactory.MavenArtifacts_GetArtifactFiles(Feed_Id, GroupId_Text, ArtifactId_Text, Version_Text, File_Type, FileName_Text));
            }
            public Task<IList<Tables.MavenArtifactFiles_Extended>> MavenArtifacts_GetArtifactFilesAsync(int? Feed_Id, string GroupId_Text, string ArtifactId_Text, string Version_Text, string? File_Type = default, string? FileName_Text = default)
            {
                return this.ExecuteTableAsync<Tables.MavenArtifactFiles_Extended>("MavenArtifacts_GetArtifactFiles", DB.Context.ArgFactory.MavenArtifacts_GetArtifactFiles(Feed_Id, GroupId_Text, ArtifactId_Text, Version_Text, File_Type, FileName_Text));
            }
            /// <summary>
            /// Only Feed_Id is required, so omitting both name filters forwards null for each.
            /// </summary>
            public IEnumerable<Tables.MavenArtifacts_Extended> MavenArtifacts_GetArtifacts(int? Feed_Id, string? GroupId_Text = default, string? ArtifactId_Text = default)
            {
                return this.EnumerateTable<Tables.MavenArtifacts_Extended>("MavenArtifacts_GetArtifacts", DB.Context.ArgFactory.MavenArtifacts_GetArtifacts(Feed_Id, GroupId_Text, ArtifactId_Text));
            }
            public Task<IList<Tables.MavenArtifacts_Extended>> MavenArtifacts_GetArtifactsAsync(int? Feed_Id, string? GroupId_Text = default, string? ArtifactId_Text = default)
            {
                return this.ExecuteTableAsync<Tables.MavenArtifacts_Extended>("MavenArtifacts_GetArtifacts", DB.Context.ArgFactory.MavenArtifacts_GetArtifacts(Feed_Id, GroupId_Text, ArtifactId_Text));
            }
            /// <summary>
            /// All three keys are needed here, so the call always targets one artifact within one
            /// feed.
            /// </summary>
            public IEnumerable<Tables.MavenArtifacts_Versions> MavenArtifacts_GetArtifactVersions(int? Feed_Id, string GroupId_Text, string ArtifactId_Text)
            {
                return this.EnumerateTable<Tables.MavenArtifacts_Versions>("MavenArtifacts_GetArtifactVersions", DB.Context.ArgFactory.MavenArtifacts_GetArtifactVersions(Feed_Id, GroupId_Text, ArtifactId_Text));
            }
            public Task<IList<Tables.MavenArtifacts_Versions>> MavenArtifacts_GetArtifactVersionsAsync(int? Feed_Id, string GroupId_Text, string ArtifactId_Text)
            {
                return this.ExecuteTableAsync<Tables.MavenArtifacts_Versions>("MavenArtifacts_GetArtifactVersions", DB.Context.ArgFactory.MavenArtifacts_GetArtifactVersions(Feed_Id, GroupId_Text, ArtifactId_Text));
            }
            /// <summary>
            /// Takes no count argument, and the file is identified by the same key parts as
            /// MavenArtifacts_SetFileProperties, with FileName_Text optional here.
            /// </summary>
            public void MavenArtifacts_IncrementDownloadCount(int? Feed_Id, string GroupId_Text, string ArtifactId_Text, string Version_Text, string File_Type, string? FileName_Text = default)
            {
                this.ExecuteNonQuery("MavenArtifacts_IncrementDownloadCount", DB.Context.ArgFactory.MavenArtifacts_IncrementDownloadCount(Feed_Id, GroupId_Text, ArtifactId_Text, Version_Text, File_Type, FileName_Text));
            }
            public Task MavenArtifacts_IncrementDownloadCountAsync(int? Feed_Id, string GroupId_Text, string ArtifactId_Text, string Version_Text, string File_Type, string? FileName_Text = default)
            {
                return this.ExecuteNonQueryAsync("MavenArtifacts_IncrementDownloadCount", DB.Context.ArgFactory.MavenArtifacts_IncrementDownloadCount(Feed_Id, GroupId_Text, ArtifactId_Text, Version_Text, File_Type, FileName_Text));
            }
            /// <summary>
            /// The three trailing values are optional and forwarded as null when omitted.
            /// Download_Count is supplied as a value here, whereas
            /// MavenArtifacts_IncrementDownloadCount takes no count argument at all.
            /// </summary>
            public void MavenArtifacts_SetFileProperties(int? Feed_Id, string GroupId_Text, string ArtifactId_Text, string Version_Text, string File_Type, string FileName_Text, DateTime? Updated_Date = default, int? Download_Count = default, DateTime? LastDownloaded_Date = default)
            {
                this.ExecuteNonQuery("MavenArtifacts_SetFileProperties", DB.Context.ArgFactory.MavenArtifacts_SetFileProperties(Feed_Id, GroupId_Text, ArtifactId_Text, Version_Text, File_Type, FileName_Text, Updated_Date, Download_Count, LastDownloaded_Date));
            }
            public Task MavenArtifacts_SetFilePropertiesAsync(int? Feed_Id, string GroupId_Text, string ArtifactId_Text, string Version_Text, string File_Type, string FileName_Text, DateTime? Updated_Date = default, int? Download_Count = default, DateTime? LastDownloaded_Date = default)
            {
                return this.ExecuteNonQueryAsync("MavenArtifacts_SetFileProperties", DB.Context.ArgFactory.MavenArtifacts_SetFileProperties(Feed_Id, GroupId_Text, ArtifactId_Text, Version_Text, File_Type, FileName_Text, Updated_Date, Download_Count, LastDownloaded_Date));
            }
            /// <summary>
            /// Keyed by group and artifact text rather than by PackageName_Id as in
            /// Maven_SetReleaseVersion; the two write through different procedures.
            /// </summary>
            public void MavenArtifacts_SetReleaseVersion(int? Feed_Id, string GroupId_Text, string ArtifactId_Text, string ReleaseVersion_Text)
            {
                this.ExecuteNonQuery("MavenArtifacts_SetReleaseVersion", DB.Context.ArgFactory.MavenArtifacts_SetReleaseVersion(Feed_Id, GroupId_Text, ArtifactId_Text, ReleaseVersion_Text));
            }
            public Task MavenArtifacts_SetReleaseVersionAsync(int? Feed_Id, string GroupId_Text, string ArtifactId_Text, string ReleaseVersion_Text)
            {
                return this.ExecuteNonQueryAsync("MavenArtifacts_SetReleaseVersion", DB.Context.ArgFactory.MavenArtifacts_SetReleaseVersion(Feed_Id, GroupId_Text, ArtifactId_Text, ReleaseVersion_Text));
            }
            /// <summary>
            /// ExecuteScalar&lt;int?&gt; is used so the nullable return type can express a missing
            /// value as null. The trailing 4 is forwarded to the helper and must stay equal to the
            /// value in the Async twin. NotifierDispatch_Id is optional and sent as null when
            /// omitted.
            /// </summary>
            public int? Notifiers_AddDispatchResults(int? Notifier_Id, DateTime? Dispatch_Date, string Result_Code, Privobex.Data.VarBinaryInput Details_Bytes, int? NotifierDispatch_Id = default)
            {
                return this.ExecuteScalar<int?>("Notifiers_AddDispatchResults", DB.Context.ArgFactory.Notifiers_AddDispatchResults(Notifier_Id, Dispatch_Date, Result_Code, Details_Bytes, NotifierDispatch_Id), 4);
            }
            public Task<int?> Notifiers_AddDispatchResultsAsync(int? Notifier_Id, DateTime? Dispatch_Date, string Result_Code, Privobex.Data.VarBinaryInput Details_Bytes, int? NotifierDispatch_Id = default)
            {
                // Mirrors the synchronous call exactly, including the same procedure name,
                // argument order and trailing 4.
                return this.ExecuteScalarAsync<int?>("Notifiers_AddDispatchResults", DB.Context.ArgFactory.Notifiers_AddDispatchResults(Notifier_Id, Dispatch_Date, Result_Code, Details_Bytes, NotifierDispatch_Id), 4);
            }
        }
    }
}
