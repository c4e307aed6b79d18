using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.ExecutionEngine;
using Privobex.Web;


namespace Privobex.AlreFen.Data;

partial class DB
{
        partial class Context
        {
            /// <summary>
            /// Create or updates an existing Package Version.
            /// </summary>
            /// <param name="Feed_Id">Feed_Id to filter by (may be null).</param>
            /// <param name="PackageVersion_Id">Package Version Id.</param>
            /// <param name="Symbols_Indicator">Symbols_Indicator value.</param>
            /// <param name="Source_Indicator">Source_Indicator value.</param>
            /// <param name="TargetFrameworks_Text">TargetFrameworks_Text value.</param>
            /// <param name="Symbols_Table">The Symbols_Table.</param>
            public void NuGet_CreateOrUpdatePackageVersion<TNuGetSymbolEntry>(int? Feed_Id, int? PackageVersion_Id, YNIndicator? Symbols_Indicator, YNIndicator? Source_Indicator, string TargetFrameworks_Text, IEnumerable<TNuGetSymbolEntry> Symbols_Table)
                where TNuGetSymbolEntry : TableTypes.INuGetSymbolEntry
            {
                // Symbols_Table is generic over TNuGetSymbolEntry, so any type that implements
                // INuGetSymbolEntry can be passed as the rows of the symbol table.
                this.ExecuteNonQuery
                (
                    "NuGet_CreateOrUpdatePackageVersion",
                    ArgFactory.NuGet_CreateOrUpdatePackageVersion(Feed_Id, PackageVersion_Id, Symbols_Indicator, Source_Indicator, TargetFrameworks_Text, Symbols_Table)
                );
            }
            /// <summary>
            /// Asynchronously create or updates an existing Package Version.
            /// </summary>
            /// <param name="Feed_Id">Feed_Id to filter by (may be null).</param>
            /// <param name="PackageVersion_Id">Package Version Id.</param>
            /// <param name="Symbols_Indicator">Symbols_Indicator value.</param>
            /// <param name="Source_Indicator">Source_Indicator value.</param>
            /// <param name="TargetFrameworks_Text">TargetFrameworks_Text value.</param>
            /// <param name="Symbols_Table">The Symbols_Table.</param>
            public Task NuGet_CreateOrUpdatePackageVersionAsync<TNuGetSymbolEntry>(int? Feed_Id, int? PackageVersion_Id, YNIndicator? Symbols_Indicator, YNIndicator? Source_Indicator, string TargetFrameworks_Text, IEnumerable<TNuGetSymbolEntry> Symbols_Table)
                where TNuGetSymbolEntry : TableTypes.INuGetSymbolEntry
            {
                // Keep this in step with the synchronous form, which uses the same six arguments
                // and the same type constraint.
                return this.ExecuteNonQueryAsync
                (
                    "NuGet_CreateOrUpdatePackageVersion",
                    ArgFactory.NuGet_CreateOrUpdatePackageVersion(Feed_Id, PackageVersion_Id, Symbols_Indicator, Source_Indicator, TargetFrameworks_Text, Symbols_Table)
                );
            }
            /// <summary>
            /// Create or update a symbol package.
            /// </summary>
            /// <param name="Feed_Id">The Feed_Id to modify.</param>
            /// <param name="PackageVersion_Id">The package ID to modify.</param>
            /// <param name="Published_Date">Package Published_Date.</param>
            /// <param name="Package_Size">Package unpacked size, in bytes.</param>
            /// <param name="Symbols_Table">The Symbols_Table.</param>
            public void NuGet_CreateOrUpdateSymbolPackage<TNuGetSymbolEntry>(int? Feed_Id, int? PackageVersion_Id, DateTime? Published_Date, long? Package_Size, IEnumerable<TNuGetSymbolEntry> Symbols_Table)
                where TNuGetSymbolEntry : TableTypes.INuGetSymbolEntry
            {
                // The symbol entries are passed as a table alongside the package size, which is a
                // long so sizes above the int range still fit.
                this.ExecuteNonQuery
                (
                    "NuGet_CreateOrUpdateSymbolPackage",
                    ArgFactory.NuGet_CreateOrUpdateSymbolPackage(Feed_Id, PackageVersion_Id, Published_Date, Package_Size, Symbols_Table)
                );
            }
            /// <summary>
            /// Asynchronously creates or update a symbol package.
            /// </summary>
            /// <param name="Feed_Id">The Feed_Id to modify.</param>
            /// <param name="PackageVersion_Id">The package ID to modify.</param>
            /// <param name="Published_Date">Package Published_Date.</param>
            /// <param name="Package_Size">Package unpacked size, in bytes.</param>
            /// <param name="Symbols_Table">The Symbols_Table.</param>
            public Task NuGet_CreateOrUpdateSymbolPackageAsync<TNuGetSymbolEntry>(int? Feed_Id, int? PackageVersion_Id, DateTime? Published_Date, long? Package_Size, IEnumerable<TNuGetSymbolEntry> Symbols_Table)
                where TNuGetSymbolEntry : TableTypes.INuGetSymbolEntry
            {
                // This uses the same procedure, argument order and symbol entry constraint as the
                // synchronous form.
                return this.ExecuteNonQueryAsync
                (
                    "NuGet_CreateOrUpdateSymbolPackage",
                    ArgFactory.NuGet_CreateOrUpdateSymbolPackage(Feed_Id, PackageVersion_Id, Published_Date, Package_Size, Symbols_Table)
                );
            }
            /// <summary>
            /// Deletes symbols source packages from the feed.
            /// </summary>
            /// <param name="Feed_Id">The Feed_Id to delete from.</param>
            /// <param name="Package_Id">The PackageName_Name to delete.</param>
            /// <param name="Version_Text">The PackageVersion_Version to delete.</param>
            public void NuGet_DeleteSymbolPackage(int? Feed_Id, string Package_Id, string Version_Text)
            {
                // The package is identified by name and version text rather than by a
                // PackageVersion_Id.
                this.ExecuteNonQuery
                (
                    "NuGet_DeleteSymbolPackage",
                    ArgFactory.NuGet_DeleteSymbolPackage(Feed_Id, Package_Id, Version_Text)
                );
            }
            /// <summary>
            /// Asynchronously deletes symbols source packages from the feed.
            /// </summary>
            /// <param name="Feed_Id">The Feed_Id to delete from.</param>
            /// <param name="Package_Id">The PackageName_Name to delete.</param>
            /// <param name="Version_Text">The PackageVersion_Version to delete.</param>
            public Task NuGet_DeleteSymbolPackageAsync(int? Feed_Id, string Package_Id, string Version_Text)
            {
                // This matches the synchronous delete, with the same three arguments.
                return this.ExecuteNonQueryAsync
                (
                    "NuGet_DeleteSymbolPackage",
                    ArgFactory.NuGet_DeleteSymbolPackage(Feed_Id, Package_Id, Version_Text)
                );
            }
            /// <summary>
            /// Queries the latest packages from the feed, and optionally its upstream sources.
            /// </summary>
            /// <param name="Feed_Id">Feed_Id to filter by (may be null).</param>
            /// <param name="IncludeSymbolPackages_Indicator">Y to include symbols packages.</param>
            public IEnumerable<Tables.Packages_FeedSync> NuGet_GetFeedSyncPackages(int? Feed_Id, YNIndicator? IncludeSymbolPackages_Indicator)
            {
                // IncludeSymbolPackages_Indicator is a nullable YNIndicator and is passed through
                // unchanged, so a null value is left to the procedure.
                return this.EnumerateTable<Tables.Packages_FeedSync>
                (
                    "NuGet_GetFeedSyncPackages",
                    ArgFactory.NuGet_GetFeedSyncPackages(Feed_Id, IncludeSymbolPackages_Indicator)
                );
            }
            /// <summary>
            /// Asynchronously queries the latest packages from the feed, and optionally its upstream sources.
            /// </summary>
            /// <param name="Feed_Id">Feed_Id to filter by (may be null).</param>
            /// <param name="IncludeSymbolPackages_Indicator">Y to include symbols packages.</param>
            public Task<IList<Tables.Packages_FeedSync>> NuGet_GetFeedSyncPackagesAsync(int? Feed_Id, YNIndicator? IncludeSymbolPackages_Indicator)
            {
                // The asynchronous form returns an IList, while the synchronous form returns an
                // IEnumerable.
                return this.ExecuteTableAsync<Tables.Packages_FeedSync>
                (
                    "NuGet_GetFeedSyncPackages",
                    ArgFactory.NuGet_GetFeedSyncPackages(Feed_Id, IncludeSymbolPackages_Indicator)
                );
            }
            /// <summary>
            /// Queries the latest versions of packages from a specific feed, as well as their aggregated upstream sources.
            /// </summary>
            /// <param name="Feed_Id">Feed_Id to filter by (may be null).</param>
            public IEnumerable<Tables.NuGetFeedPackageVersions_Extended> NuGet_GetLatestPackages(int? Feed_Id)
            {
                // This method shares its row type, NuGetFeedPackageVersions_Extended, with
                // NuGet_GetLatestStablePackages, NuGet_GetPackage and NuGet_GetPackages. A change
                // to that type affects all four.
                return this.EnumerateTable<Tables.NuGetFeedPackageVersions_Extended>
                (
                    "NuGet_GetLatestPackages",
                    ArgFactory.NuGet_GetLatestPackages(Feed_Id)
                );
            }
            /// <summary>
            /// Asynchronously queries the latest versions of packages from a specific feed, as well as their aggregated upstream sources.
            /// </summary>
            /// <param name="Feed_Id">Feed_Id to filter by (may be null).</param>
            public Task<IList<Tables.NuGetFeedPackageVersions_Extended>> NuGet_GetLatestPackagesAsync(int? Feed_Id)
            {
                // This uses the same procedure and row type as the synchronous form.
                return this.ExecuteTableAsync<Tables.NuGetFeedPackageVersions_Extended>
                (
                    "NuGet_GetLatestPackages",
                    ArgFactory.NuGet_GetLatestPackages(Feed_Id)
                );
            }
            /// <summary>
            /// Queries the latest stable versions of packages from a specific feed, as well as their aggregated upstream sources.
            /// </summary>
            /// <param name="Feed_Id">Feed_Id to filter by (may be null).</param>
            public IEnumerable<Tables.NuGetFeedPackageVersions_Extended> NuGet_GetLatestStablePackages(int? Feed_Id)
            {
                // The only difference from NuGet_GetLatestPackages is the procedure name. The
                // argument and row type are the same.
                return this.EnumerateTable<Tables.NuGetFeedPackageVersions_Extended>
                (
                    "NuGet_GetLatestStablePackages",
                    ArgFactory.NuGet_GetLatestStablePackages(Feed_Id)
                );
            }
            /// <summary>
            /// Asynchronously queries the latest stable versions of packages from a specific feed, as well as their aggregated upstream sources.
            /// </summary>
            /// <param name="Feed_Id">Feed_Id to filter by (may be null).</param>
            public Task<IList<Tables.NuGetFeedPackageVersions_Extended>> NuGet_GetLatestStablePackagesAsync(int? Feed_Id)
            {
                // This uses the same procedure and row type as the synchronous form.
                return this.ExecuteTableAsync<Tables.NuGetFeedPackageVersions_Extended>
                (
                    "NuGet_GetLatestStablePackages",
                    ArgFactory.NuGet_GetLatestStablePackages(Feed_Id)
                );
            }
            /// <summary>
            /// Retrieves symbols from a feed matching a given symbol in order to provide source line information.
            /// </summary>
            /// <param name="Feed_Id">Feed_Id to filter by (may be null).</param>
            /// <param name="Symbol_Id">Symbol_Id value.</param>
            /// <param name="SymbolFileName_Text">Symbol filename.</param>
            /// <param name="Symbol_Age">Symbol_Age value.</param>
            public IEnumerable<Tables.NuGetPackageSymbols23_Extended> NuGet_GetMatchingSymbols(int? Feed_Id, byte[] Symbol_Id, string SymbolFileName_Text, int? Symbol_Age)
            {
                // Symbol_Id is passed as a raw byte array, and SymbolFileName_Text and Symbol_Age
                // are further match criteria. All three go through in the order ArgFactory
                // expects.
                return this.EnumerateTable<Tables.NuGetPackageSymbols23_Extended>
                (
                    "NuGet_GetMatchingSymbols",
                    ArgFactory.NuGet_GetMatchingSymbols(Feed_Id, Symbol_Id, SymbolFileName_Text, Symbol_Age)
                );
            }
            /// <summary>
            /// Asynchronously retrieves symbols from a feed matching a given symbol in order to provide source line information.
            /// </summary>
            /// <param name="Feed_Id">Feed_Id to filter by (may be null).</param>
            /// <param name="Symbol_Id">Symbol_Id value.</param>
            /// <param name="SymbolFileName_Text">Symbol filename.</param>
            /// <param name="Symbol_Age">Symbol_Age value.</param>
            public Task<IList<Tables.NuGetPackageSymbols23_Extended>> NuGet_GetMatchingSymbolsAsync(int? Feed_Id, byte[] Symbol_Id, string SymbolFileName_Text, int? Symbol_Age)
            {
                // This uses the same four arguments in the same order as the synchronous form.
                return this.ExecuteTableAsync<Tables.NuGetPackageSymbols23_Extended>
                (
                    "NuGet_GetMatchingSymbols",
                    ArgFactory.NuGet_GetMatchingSymbols(Feed_Id, Symbol_Id, SymbolFileName_Text, Symbol_Age)
                );
            }
            /// <summary>
            /// Returns a package by name from a specific feed.
            /// </summary>
            /// <param name="Feed_Id">Feed_Id to filter by (may be null).</param>
            /// <param name="Package_Id">The PackageName_Name to select.</param>
            /// <param name="Version_Text">The PackageVersion_Version to select, or leave blank for the latest version.</param>
            public IEnumerable<Tables.NuGetFeedPackageVersions_Extended> NuGet_GetPackage(int? Feed_Id, string Package_Id, string Version_Text = null)
            {
                // Version_Text defaults to null. The result is a sequence, not a single row, even
                // though a single package is requested.
                return this.EnumerateTable<Tables.NuGetFeedPackageVersions_Extended>
                (
                    "NuGet_GetPackage",
                    ArgFactory.NuGet_GetPackage(Feed_Id, Package_Id, Version_Text)
                );
            }
            /// <summary>
            /// Asynchronously returns a package by name from a specific feed.
            /// </summary>
            /// <param name="Feed_Id">Feed_Id to filter by (may be null).</param>
            /// <param name="Package_Id">The PackageName_Name to select.</param>
            /// <param name="Version_Text">The PackageVersion_Version to select, or leave blank for the latest version.</param>
            public Task<IList<Tables.NuGetFeedPackageVersions_Extended>> NuGet_GetPackageAsync(int? Feed_Id, string Package_Id, string Version_Text = null)
            {
                // The asynchronous form returns an IList of the same row type as the synchronous
                // form.
                return this.ExecuteTableAsync<Tables.NuGetFeedPackageVersions_Extended>
                (
                    "NuGet_GetPackage",
                    ArgFactory.NuGet_GetPackage(Feed_Id, Package_Id, Version_Text)
                );
            }
            /// <summary>
            /// Queries distinct package Ids from the feed.
            /// </summary>
            /// <param name="Feed_Id">Feed_Id to filter by (may be null).</param>
            /// <param name="StartsWith_Text">StartsWith flag.</param>
            public IEnumerable<Tables.NuGetPackagesV2_PackageIds> NuGet_GetPackageIds(int? Feed_Id, string StartsWith_Text = null)
            {
                // StartsWith_Text defaults to null and is passed through unchanged.
                return this.EnumerateTable<Tables.NuGetPackagesV2_PackageIds>
                (
                    "NuGet_GetPackageIds",
                    ArgFactory.NuGet_GetPackageIds(Feed_Id, StartsWith_Text)
                );
            }
            /// <summary>
            /// Asynchronously queries distinct package Ids from the feed.
            /// </summary>
            /// <param name="Feed_Id">Feed_Id to filter by (may be null).</param>
            /// <param name="StartsWith_Text">StartsWith flag.</param>
            public Task<IList<Tables.NuGetPackagesV2_PackageIds>> NuGet_GetPackageIdsAsync(int? Feed_Id, string StartsWith_Text = null)
            {
                // This uses the same procedure and arguments as the synchronous form.
                return this.ExecuteTableAsync<Tables.NuGetPackagesV2_PackageIds>
                (
                    "NuGet_GetPackageIds",
                    ArgFactory.NuGet_GetPackageIds(Feed_Id, StartsWith_Text)
                );
            }
            /// <summary>
            /// Queries specific packages from the feed.
            /// </summary>
            /// <param name="Feed_Id">Feed_Id to filter by (may be null).</param>
            /// <param name="PackageIds_Psv">The PackageIds_Psv to search.</param>
            public IEnumerable<Tables.NuGetFeedPackageVersions_Extended> NuGet_GetPackages(int? Feed_Id, string PackageIds_Psv = null)
            {
                // PackageIds_Psv is a single string, not a list, and defaults to null. How it is
                // split is left to the procedure.
                return this.EnumerateTable<Tables.NuGetFeedPackageVersions_Extended>
                (
                    "NuGet_GetPackages",
                    ArgFactory.NuGet_GetPackages(Feed_Id, PackageIds_Psv)
                );
            }
            /// <summary>
            /// Asynchronously queries specific packages from the feed.
            /// </summary>
            /// <param name="Feed_Id">Feed_Id to filter by (may be null).</param>
            /// <param name="PackageIds_Psv">The PackageIds_Psv to search.</param>
            public Task<IList<Tables.NuGetFeedPackageVersions_Extended>> NuGet_GetPackagesAsync(int? Feed_Id, string PackageIds_Psv = null)
            {
                // This uses the same procedure and arguments as the synchronous form.
                return this.ExecuteTableAsync<Tables.NuGetFeedPackageVersions_Extended>
                (
                    "NuGet_GetPackages",
                    ArgFactory.NuGet_GetPackages(Feed_Id, PackageIds_Psv)
                );
            }
            /// <summary>
            /// Queries symbols for a given package version.
            /// </summary>
            /// <param name="Feed_Id">Feed_Id to filter by (may be null).</param>
            /// <param name="PackageVersion_Id">Package Version Id.</param>
            public IEnumerable<Tables.NuGetPackageSymbols23_Extended> NuGet_GetPackageSymbols(int? Feed_Id, int? PackageVersion_Id)
            {
                // The rows share the type NuGetPackageSymbols23_Extended with
                // NuGet_GetMatchingSymbols.
                return this.EnumerateTable<Tables.NuGetPackageSymbols23_Extended>
                (
                    "NuGet_GetPackageSymbols",
                    ArgFactory.NuGet_GetPackageSymbols(Feed_Id, PackageVersion_Id)
                );
            }
            /// <summary>
            /// Asynchronously queries symbols for a given package version.
            /// </summary>
            /// <param name="Feed_Id">Feed_Id to filter by (may be null).</param>
            /// <param name="PackageVersion_Id">Package Version Id.</param>
            public Task<IList<Tables.NuGetPackageSymbols23_Extended>> NuGet_GetPackageSymbolsAsync(int? Feed_Id, int? PackageVersion_Id)
            {
                // This uses the same procedure and arguments as the synchronous form.
                return this.ExecuteTableAsync<Tables.NuGetPackageSymbols23_Extended>
                (
                    "NuGet_GetPackageSymbols",
                    ArgFactory.NuGet_GetPackageSymbols(Feed_Id, PackageVersion_Id)
                );
            }
            /// <summary>
            /// Returns a specific symbol package.
            /// </summary>
            /// <param name="Feed_Id">The Feed_Id to select.</param>
            /// <param name="Package_Id">The PackageName_Name to select.</param>
            /// <param name="Version_Text">The PackageVersion_Version to select.</param>
            public Tables.NuGetSymbolPackageVersions23 NuGet_GetSymbolPackage(int? Feed_Id, string Package_Id, string Version_Text)
            {
                // This returns a single row, unlike NuGet_GetPackage, which returns a sequence.
                return this.ExecuteRow<Tables.NuGetSymbolPackageVersions23>
                (
                    "NuGet_GetSymbolPackage",
                    ArgFactory.NuGet_GetSymbolPackage(Feed_Id, Package_Id, Version_Text)
                );
            }
            /// <summary>
            /// Asynchronously returns a specific symbol package.
            /// </summary>
            /// <param name="Feed_Id">The Feed_Id to select.</param>
            /// <param name="Package_Id">The PackageName_Name to select.</param>
            /// <param name="Version_Text">The PackageVersion_Version to select.</param>
            public Task<Tables.NuGetSymbolPackageVersions23> NuGet_GetSymbolPackageAsync(int? Feed_Id, string Package_Id, string Version_Text)
            {
                // This uses the same procedure and row type as the synchronous form.
                return this.ExecuteRowAsync<Tables.NuGetSymbolPackageVersions23>
                (
                    "NuGet_GetSymbolPackage",
                    ArgFactory.NuGet_GetSymbolPackage(Feed_Id, Package_Id, Version_Text)
                );
            }
            /// <summary>
            /// Imports a package version into the database.
            /// </summary>
            /// <param name="Feed_Id">Feed_Id to filter by (may be null).</param>
            /// <param name="PackageType_Name">Package Type Name.</param>
            /// <param name="PackageGroup_Name">PackageName_Group value.</param>
            /// <param name="Package_Name">Package_Name value.</param>
            /// <param name="Package_Version">Package Version.</param>
            /// <param name="Qualifier_Text">Qualifier text.</param>
            /// <param name="Published_Date">Package Published_Date.</param>
            /// <param name="Package_Size">Package unpacked size, in bytes.</param>
            /// <param name="Download_Count">Package download count.</param>
            /// <param name="LastDownloaded_Date">Date the package was last downloaded.</param>
            /// <param name="Cached_Indicator">Cached_Indicator filter (Y/N).</param>
            /// <param name="Listed_Indicator">Listed_Indicator value.</param>
            /// <param name="Manifest_Bytes">Package manifest.</param>
            /// <param name="Hash_MD5_Bytes">MD5 package hash.</param>
            /// <param name="Hash_SHA1_Bytes">SHA1 package hash.</param>
            /// <param name="Hash_SHA256_Bytes">SHA256 package hash.</param>
            /// <param name="Hash_SHA512_Bytes">SHA512 package hash.</param>
            /// <param name="Symbols_Indicator">Symbols_Indicator value.</param>
            /// <param name="Source_Indicator">Source_Indicator value.</param>
            /// <param name="TargetFrameworks_Text">TargetFrameworks_Text value.</param>
            /// <param name="Symbols_Table">The Symbols_Table.</param>
            /// <param name="PackageName_Id">The PackageName ID.  If specified, any other provided name parameters (PackageType_Name, PackageGroup_Name, Package_Name) will be ignored.</param>
            public int? NuGet_ImportPackageVersion<TNuGetSymbolEntry>(int? Feed_Id, string PackageType_Name, string PackageGroup_Name, string Package_Name, string Package_Version, string Qualifier_Text, DateTime? Published_Date, long? Package_Size, long? Download_Count, DateTime? LastDownloaded_Date, YNIndicator? Cached_Indicator, YNIndicator? Listed_Indicator, VarBinaryInput Manifest_Bytes, byte[] Hash_MD5_Bytes, byte[] Hash_SHA1_Bytes, byte[] Hash_SHA256_Bytes, byte[] Hash_SHA512_Bytes, YNIndicator? Symbols_Indicator, YNIndicator? Source_Indicator, string TargetFrameworks_Text, IEnumerable<TNuGetSymbolEntry> Symbols_Table, int? PackageName_Id)
                where TNuGetSymbolEntry : TableTypes.INuGetSymbolEntry
            {
                // The 21 is the zero-based position of PackageName_Id, the last of the 22
                // arguments, and the returned scalar is an int id. Adding or reordering parameters
                // before PackageName_Id means this number must change, in both the synchronous and
                // asynchronous forms.
                return this.ExecuteScalar<int?>
                (
                    "NuGet_ImportPackageVersion",
                    ArgFactory.NuGet_ImportPackageVersion(Feed_Id, PackageType_Name, PackageGroup_Name, Package_Name, Package_Version, Qualifier_Text, Published_Date, Package_Size, Download_Count, LastDownloaded_Date, Cached_Indicator, Listed_Indicator, Manifest_Bytes, Hash_MD5_Bytes, Hash_SHA1_Bytes, Hash_SHA256_Bytes, Hash_SHA512_Bytes, Symbols_Indicator, Source_Indicator, TargetFrameworks_Text, Symbols_Table, PackageName_Id),
                    21
                );
            }
            /// <summary>
            /// Imports a package version into the database.
            /// </summary>
            /// <param name="Feed_Id">Feed_Id to filter by (may be null).</param>
            /// <param name="PackageType_Name">Package Type Name.</param>
            /// <param name="PackageGroup_Name">PackageName_Group value.</param>
            /// <param name="Package_Name">Package_Name value.</param>
            /// <param name="Package_Version">Package Version.</param>
            /// <param name="Qualifier_Text">Qualifier text.</param>
            /// <param name="Published_Date">Package Published_Date.</param>
            /// <param name="Package_Size">Package unpacked size, in bytes.</param>
            /// <param name="Download_Count">Package download count.</param>
            /// <param name="LastDownloaded_Date">Date the package was last downloaded.</param>
            /// <param name="Cached_Indicator">Cached_Indicator filter (Y/N).</param>
            /// <param name="Listed_Indicator">Listed_Indicator value.</param>
            /// <param name="Manifest_Bytes">Package manifest.</param>
            /// <param name="Hash_MD5_Bytes">MD5 package hash.</param>
            /// <param name="Hash_SHA1_Bytes">SHA1 package hash.</param>
            /// <param name="Hash_SHA256_Bytes">SHA256 package hash.</param>
            /// <param name="Hash_SHA512_Bytes">SHA512 package hash.</param>
            /// <param name="Symbols_Indicator">Symbols_Indicator value.</param>
            /// <param name="Source_Indicator">Source_Indicator value.</param>
            /// <param name="TargetFrameworks_Text">TargetFrameworks_Text value.</param>
            /// <param name="Symbols_Table">The Symbols_Table.</param>
            /// <param name="PackageName_Id">The PackageName ID.  If specified, any other provided name parameters (PackageType_Name, PackageGroup_Name, Package_Name) will be ignored.</param>
            public Task<int?> NuGet_ImportPackageVersionAsync<TNuGetSymbolEntry>(int? Feed_Id, string PackageType_Name, string PackageGroup_Name, string Package_Name, string Package_Version, string Qualifier_Text, DateTime? Published_Date, long? Package_Size, long? Download_Count, DateTime? LastDownloaded_Date, YNIndicator? Cached_Indicator, YNIndicator? Listed_Indicator, VarBinaryInput Manifest_Bytes, byte[] Hash_MD5_Bytes, byte[] Hash_SHA1_Bytes, byte[] Hash_SHA256_Bytes, byte[] Hash_SHA512_Bytes, YNIndicator? Symbols_Indicator, YNIndicator? Source_Indicator, string TargetFrameworks_Text, IEnumerable<TNuGetSymbolEntry> Symbols_Table, int? PackageName_Id)
                where TNuGetSymbolEntry : TableTypes.INuGetSymbolEntry
            {
                // The position 21 must stay equal to the one in the synchronous form and to the
                // index of PackageName_Id.
                return this.ExecuteScalarAsync<int?>
                (
                    "NuGet_ImportPackageVersion",
                    ArgFactory.NuGet_ImportPackageVersion(Feed_Id, PackageType_Name, PackageGroup_Name, Package_Name, Package_Version, Qualifier_Text, Published_Date, Package_Size, Download_Count, LastDownloaded_Date, Cached_Indicator, Listed_Indicator, Manifest_Bytes, Hash_MD5_Bytes, Hash_SHA1_Bytes, Hash_SHA256_Bytes, Hash_SHA512_Bytes, Symbols_Indicator, Source_Indicator, TargetFrameworks_Text, Symbols_Table, PackageName_Id),
                    21
                );
            }
        }
}
