/*
 * Wraps license calls on Context.Default: creating and deleting licenses and their files, reading
 * license data and usage, and listing builds and package versions by license. It also covers
 * importing a license with a table of files and updating license fields. Every method forwards its
 * arguments in order and returns the context's result. Blocking list calls add ToList, and Async
 * calls return the context's task directly. Calls take License_Id, External_Id or both as
 * parameters, while file deletion takes hash bytes.
 */
using System.Collections.Generic;
using System.Linq;
using Privobex.Data;

namespace Privobex.AlreFen.Data
{
    public static partial class DB
    {
        /// <summary>
        /// All three arguments are optional, so a call with none sends three nulls. The int? from
        /// the context is returned unchanged and may be null.
        /// </summary>
        public static int? Licenses_CreateLicense(string External_Id = null, string Title_Text = null, int? License_Id = null) => Context.Default.Licenses_CreateLicense(External_Id,Title_Text,License_Id);

        public static System.Threading.Tasks.Task<int?> Licenses_CreateLicenseAsync(string External_Id = null, string Title_Text = null, int? License_Id = null) => Context.Default.Licenses_CreateLicenseAsync(External_Id,Title_Text,License_Id);

        /// <summary>
        /// File_Hash_Bytes is a plain byte array, while File_Contents_Bytes is a VarBinaryInput.
        /// Both go to the context as given, and no hash is computed or compared here.
        /// </summary>
        public static void Licenses_CreateLicenseFile(int? License_Id, byte[] File_Hash_Bytes, string File_Description_Text, VarBinaryInput File_Contents_Bytes) => Context.Default.Licenses_CreateLicenseFile(License_Id,File_Hash_Bytes,File_Description_Text,File_Contents_Bytes);

        public static System.Threading.Tasks.Task Licenses_CreateLicenseFileAsync(int? License_Id, byte[] File_Hash_Bytes, string File_Description_Text, VarBinaryInput File_Contents_Bytes) => Context.Default.Licenses_CreateLicenseFileAsync(License_Id,File_Hash_Bytes,File_Description_Text,File_Contents_Bytes);

        public static void Licenses_DeleteLicense(int? License_Id) => Context.Default.Licenses_DeleteLicense(License_Id);

        public static System.Threading.Tasks.Task Licenses_DeleteLicenseAsync(int? License_Id) => Context.Default.Licenses_DeleteLicenseAsync(License_Id);

        /// <summary>
        /// The file is chosen by File_Hash_Bytes alone, the same byte-array form passed to
        /// Licenses_CreateLicenseFile, and no License_Id is involved.
        /// </summary>
        public static void Licenses_DeleteLicenseFile(byte[] File_Hash_Bytes) => Context.Default.Licenses_DeleteLicenseFile(File_Hash_Bytes);

        public static System.Threading.Tasks.Task Licenses_DeleteLicenseFileAsync(byte[] File_Hash_Bytes) => Context.Default.Licenses_DeleteLicenseFileAsync(File_Hash_Bytes);

        /// <summary>
        /// It takes no arguments and returns a DB.Outputs object rather than a list, so the result
        /// is passed back without ToList.
        /// </summary>
        public static DB.Outputs.Licenses_GetAllLicenseData Licenses_GetAllLicenseData() => Context.Default.Licenses_GetAllLicenseData();

        public static System.Threading.Tasks.Task<DB.Outputs.Licenses_GetAllLicenseData> Licenses_GetAllLicenseDataAsync() => Context.Default.Licenses_GetAllLicenseDataAsync();

        /// <summary>
        /// Max_Count is optional and defaults to null. The rows are copied into a list with ToList
        /// before returning, so the read finishes inside this call.
        /// </summary>
        public static IList<Tables.ProjectBuilds_Extended> Licenses_GetBuildsByLicense(int? License_Id, int? Max_Count = null) => Context.Default.Licenses_GetBuildsByLicense(License_Id,Max_Count).ToList();

        public static System.Threading.Tasks.Task<IList<Tables.ProjectBuilds_Extended>> Licenses_GetBuildsByLicenseAsync(int? License_Id, int? Max_Count = null) => Context.Default.Licenses_GetBuildsByLicenseAsync(License_Id,Max_Count);

        /// <summary>
        /// Both keys are optional, so a caller can pass License_Id, External_Id, both or neither.
        /// It returns a single Licenses_Extended, not a list.
        /// </summary>
        public static Tables.Licenses_Extended Licenses_GetLicense(int? License_Id = null, string External_Id = null) => Context.Default.Licenses_GetLicense(License_Id,External_Id);

        public static System.Threading.Tasks.Task<Tables.Licenses_Extended> Licenses_GetLicenseAsync(int? License_Id = null, string External_Id = null) => Context.Default.Licenses_GetLicenseAsync(License_Id,External_Id);

        /// <summary>
        /// It has no arguments, and the DB.Outputs result is returned untouched.
        /// </summary>
        public static DB.Outputs.Licenses_GetLicenses Licenses_GetLicenses() => Context.Default.Licenses_GetLicenses();

        public static System.Threading.Tasks.Task<DB.Outputs.Licenses_GetLicenses> Licenses_GetLicensesAsync() => Context.Default.Licenses_GetLicensesAsync();

        /// <summary>
        /// It takes no filter, and ToList copies whatever usage rows the context returns.
        /// </summary>
        public static IList<Tables.Licenses_Usage> Licenses_GetLicensesUsage() => Context.Default.Licenses_GetLicensesUsage().ToList();

        public static System.Threading.Tasks.Task<IList<Tables.Licenses_Usage>> Licenses_GetLicensesUsageAsync() => Context.Default.Licenses_GetLicensesUsageAsync();

        /// <summary>
        /// It mirrors Licenses_GetBuildsByLicense, with the same optional Max_Count, but returns
        /// package-version rows copied into a list.
        /// </summary>
        public static IList<Tables.FeedPackageVersions_Extended> Licenses_GetPackageVersionsByLicense(int? License_Id, int? Max_Count = null) => Context.Default.Licenses_GetPackageVersionsByLicense(License_Id,Max_Count).ToList();

        public static System.Threading.Tasks.Task<IList<Tables.FeedPackageVersions_Extended>> Licenses_GetPackageVersionsByLicenseAsync(int? License_Id, int? Max_Count = null) => Context.Default.Licenses_GetPackageVersionsByLicenseAsync(License_Id,Max_Count);

        /// <summary>
        /// It is generic so callers can pass a sequence of their own row type, as long as that type
        /// implements TableTypes.IImportLicenseFileEntry. The type argument is named explicitly in
        /// the forward. The sequence is handed over without being enumerated here, so when and how
        /// often it is read depends on the context.
        /// </summary>
        public static void Licenses_ImportLicense<TImportLicenseFileEntry>(string External_Id, string Title_Text, string LicenseUrls_Csv, IEnumerable<TImportLicenseFileEntry> ImportLicenseFiles_Table) where TImportLicenseFileEntry : TableTypes.IImportLicenseFileEntry => Context.Default.Licenses_ImportLicense<TImportLicenseFileEntry>(External_Id,Title_Text,LicenseUrls_Csv,ImportLicenseFiles_Table);

        public static System.Threading.Tasks.Task Licenses_ImportLicenseAsync<TImportLicenseFileEntry>(string External_Id, string Title_Text, string LicenseUrls_Csv, IEnumerable<TImportLicenseFileEntry> ImportLicenseFiles_Table) where TImportLicenseFileEntry : TableTypes.IImportLicenseFileEntry => Context.Default.Licenses_ImportLicenseAsync<TImportLicenseFileEntry>(External_Id,Title_Text,LicenseUrls_Csv,ImportLicenseFiles_Table);

        /// <summary>
        /// Unlike Licenses_UpdateLicenseData, this takes External_Id rather than License_Id and has
        /// no defaults. All three strings must be passed, though any of them may be null.
        /// </summary>
        public static void Licenses_UpdateLicense(string External_Id, string Title_Text, string LicenseUrls_Csv) => Context.Default.Licenses_UpdateLicense(External_Id,Title_Text,LicenseUrls_Csv);

        public static System.Threading.Tasks.Task Licenses_UpdateLicenseAsync(string External_Id, string Title_Text, string LicenseUrls_Csv) => Context.Default.Licenses_UpdateLicenseAsync(External_Id,Title_Text,LicenseUrls_Csv);

        /// <summary>
        /// Several lists arrive as CSV strings and are forwarded unparsed, so any splitting happens
        /// past this layer. Only License_Id is required, and omitted fields reach the context as
        /// null.
        /// </summary>
        public static void Licenses_UpdateLicenseData(int? License_Id, string External_Id = null, string Title_Text = null, string PackageVersionIds_Csv = null, string PackageNameIds_Csv = null, string SpdxIds_Csv = null, string Urls_Csv = null) => Context.Default.Licenses_UpdateLicenseData(License_Id,External_Id,Title_Text,PackageVersionIds_Csv,PackageNameIds_Csv,SpdxIds_Csv,Urls_Csv);

        public static System.Threading.Tasks.Task Licenses_UpdateLicenseDataAsync(int? License_Id, string External_Id = null, string Title_Text = null, string PackageVersionIds_Csv = null, string PackageNameIds_Csv = null, string SpdxIds_Csv = null, string Urls_Csv = null) => Context.Default.Licenses_UpdateLicenseDataAsync(License_Id,External_Id,Title_Text,PackageVersionIds_Csv,PackageNameIds_Csv,SpdxIds_Csv,Urls_Csv);

    }
}
