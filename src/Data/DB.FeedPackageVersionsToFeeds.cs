using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.Data;
using Tables = Privobex.AlreFen.Data.Tables;

namespace Privobex.AlreFen.Data
{
	public static partial class DB
	{
		///<summary>
		///Gets package analysis statistics.
		///</summary>
		///<param name="FeedIds_Csv">List of internal IDs for existing feeds, or null to return data for all feeds.</param>
		///<returns>Data table containing statistics.</returns>
		public static IList<Tables.FeedPackageVersionAnalyses_Stats> FeedPackageVersions_GetAnalysisStatistics(
			string FeedIds_Csv = null
		)
		{
			// ToList forces the whole result to be read before returning, so the caller gets a
			// fully built list and no deferred enumeration reaches back to the context after this
			// call ends. Removing it would change the return from a materialized list to whatever
			// the context yields.
			return DB.Context.Default.FeedPackageVersions_GetAnalysisStatistics(FeedIds_Csv)
				.ToList();
		}
		
		///<summary>
		///Gets package analysis statistics.
		///</summary>
		///<param name="FeedIds_Csv">List of internal IDs for existing feeds, or null to return data for all feeds.</param>
		///<returns>Data table containing statistics.</returns>
		public static System.Threading.Tasks.Task<IList<Tables.FeedPackageVersionAnalyses_Stats>> FeedPackageVersions_GetAnalysisStatisticsAsync(
			string FeedIds_Csv = null
		)
		{
			// The task from the context is returned without an await, so this method adds no state
			// machine of its own. Any exception the context raises while starting the call
			// surfaces here rather than inside the returned task. The context already yields an
			// IList, so no ToList is needed.
			return DB.Context.Default.FeedPackageVersions_GetAnalysisStatisticsAsync(FeedIds_Csv);
		}
		
		/// <summary>
		/// Same shape as the analysis-statistics wrapper. Feed_Id is passed through as given,
		/// including null, and the rows are materialized with ToList before returning.
		/// </summary>
		public static IList<Tables.FeedPackageVersionStats_ForPublishing> FeedPackageVersions_GetEdgeNodeData(
			int? Feed_Id
		)
		{
			return DB.Context.Default.FeedPackageVersions_GetEdgeNodeData(Feed_Id)
				.ToList();
		}
		
		/// <summary>
		/// The asynchronous twin of the edge-node query. The context's task is handed back
		/// directly, so callers must await it to observe both the rows and any failure.
		/// </summary>
		public static System.Threading.Tasks.Task<IList<Tables.FeedPackageVersionStats_ForPublishing>> FeedPackageVersions_GetEdgeNodeDataAsync(
			int? Feed_Id
		)
		{
			return DB.Context.Default.FeedPackageVersions_GetEdgeNodeDataAsync(Feed_Id);
		}
		
		///<summary>
		///Gets a list of packages
		///</summary>
		///<param name="Feed_Id"></param>
		///<param name="StableOnly_Indicator">Default is Y</param>
		///<param name="SearchTerm_Text"></param>
		///<returns>
		///Returns all available packages, even if filtered.
		///FilteredTotal is the count of the filtered rows in this filtered batch.
		///Use Total for the sum of packages in this batch of filtered rows.
		///</returns>
		public static IList<Tables.FeedPackageVersions_Extended> FeedPackageVersions_GetLatestPackageVersions(
			int? Feed_Id,
			YNIndicator? StableOnly_Indicator = null,
			string SearchTerm_Text = null
		)
		{
			// StableOnly_Indicator and SearchTerm_Text default to null here and are forwarded
			// unchanged. Whatever default the procedure applies for a null indicator happens on
			// the database side, not in this wrapper.
			return DB.Context.Default.FeedPackageVersions_GetLatestPackageVersions(Feed_Id, StableOnly_Indicator, SearchTerm_Text)
				.ToList();
		}
		
		///<summary>
		///Gets a list of packages
		///</summary>
		///<param name="Feed_Id"></param>
		///<param name="StableOnly_Indicator">Default is Y</param>
		///<param name="SearchTerm_Text"></param>
		///<returns>
		///Returns all available packages, even if filtered.
		///FilteredTotal is the count of the filtered rows in this filtered batch.
		///Use Total for the sum of packages in this batch of filtered rows.
		///</returns>
		public static System.Threading.Tasks.Task<IList<Tables.FeedPackageVersions_Extended>> FeedPackageVersions_GetLatestPackageVersionsAsync(
			int? Feed_Id,
			YNIndicator? StableOnly_Indicator = null,
			string SearchTerm_Text = null
		)
		{
			// The arguments are forwarded in the same order as in the blocking form. Keep the two
			// forms in step when a parameter is added, since callers may switch between them.
			return DB.Context.Default.FeedPackageVersions_GetLatestPackageVersionsAsync(Feed_Id, StableOnly_Indicator, SearchTerm_Text);
		}
		
		public static IList<Tables.FeedPackageVersions_Noncanonical> FeedPackageVersions_GetNoncanonical(
			int? Feed_Id
		)
		{
			// The result is copied into a list so the caller can enumerate it more than once
			// without re-running the query.
			return DB.Context.Default.FeedPackageVersions_GetNoncanonical(Feed_Id)
				.ToList();
		}
		
		public static System.Threading.Tasks.Task<IList<Tables.FeedPackageVersions_Noncanonical>> FeedPackageVersions_GetNoncanonicalAsync(
			int? Feed_Id
		)
		{
			// The task is returned as the context produced it. No list copy is made here, because
			// the context's task already yields an IList.
			return DB.Context.Default.FeedPackageVersions_GetNoncanonicalAsync(Feed_Id);
		}
		
		public static Tables.FeedPackageVersions_Extended FeedPackageVersions_GetPackageFromFileName(
			int? Feed_Id,
			string FileName_Text
		)
		{
			// This returns a single row object rather than a list, so there is no ToList. A null
			// file name or feed id is forwarded untouched.
			return DB.Context.Default.FeedPackageVersions_GetPackageFromFileName(Feed_Id, FileName_Text);
		}
		
		public static System.Threading.Tasks.Task<Tables.FeedPackageVersions_Extended> FeedPackageVersions_GetPackageFromFileNameAsync(
			int? Feed_Id,
			string FileName_Text
		)
		{
			// The asynchronous form of the file-name lookup. The single-row result arrives through
			// the task unchanged.
			return DB.Context.Default.FeedPackageVersions_GetPackageFromFileNameAsync(Feed_Id, FileName_Text);
		}
		
		///<summary>
		///Gets a list of recent packages with analysis.
		///</summary>
		///<param name="FeedIds_Csv">A comma-separated list of internal IDs of feeds to retrieve data for, or null to retrieve data for all feeds.</param>
		///<param name="Result_Code">The result of the analysis to filter</param>
		///<param name="SinceDays_Count">The age of the analysis to filter in days</param>
		///<param name="Row_Count">The number of rows to return: 10 to 50, or 0 for all</param>
		///<returns>Data table containing the results.</returns>
		public static IList<Tables.FeedPackageVersions_WithAnalysis> FeedPackageVersions_GetPackagesWithAnalysis(
			string FeedIds_Csv = null,
			string Result_Code = null,
			int? SinceDays_Count = null,
			int? Row_Count = null
		)
		{
			// All four filters are optional and travel to the procedure as null when omitted. Per
			// the documented contract, Row_Count is meant to be 10 to 50 or 0, but this wrapper
			// does not check the range.
			return DB.Context.Default.FeedPackageVersions_GetPackagesWithAnalysis(FeedIds_Csv, Result_Code, SinceDays_Count, Row_Count)
				.ToList();
		}
		
		///<summary>
		///Gets a list of recent packages with analysis.
		///</summary>
		///<param name="FeedIds_Csv">A comma-separated list of internal IDs of feeds to retrieve data for, or null to retrieve data for all feeds.</param>
		///<param name="Result_Code">The result of the analysis to filter</param>
		///<param name="SinceDays_Count">The age of the analysis to filter in days</param>
		///<param name="Row_Count">The number of rows to return: 10 to 50, or 0 for all</param>
		///<returns>Data table containing the results.</returns>
		public static System.Threading.Tasks.Task<IList<Tables.FeedPackageVersions_WithAnalysis>> FeedPackageVersions_GetPackagesWithAnalysisAsync(
			string FeedIds_Csv = null,
			string Result_Code = null,
			int? SinceDays_Count = null,
			int? Row_Count = null
		)
		{
			// The filters are forwarded in the same order as the blocking form. A Row_Count
			// outside the documented range reaches the procedure unchanged.
			return DB.Context.Default.FeedPackageVersions_GetPackagesWithAnalysisAsync(FeedIds_Csv, Result_Code, SinceDays_Count, Row_Count);
		}
		
		///<summary>
		///Gets one package version matching the parameters supplied.
		///</summary>
		///<param name="Feed_Id"></param>
		///<param name="PackageVersion_Id"></param>
		///<param name="PackageType_Name"></param>
		///<param name="PackageGroup_Name"></param>
		///<param name="Package_Name"></param>
		///<param name="Package_Version"></param>
		///<param name="Qualifier_Text"></param>
		///<returns>
		///If more than 1 package matches the input parameters,
		///a error will be reported.
		///</returns>
		public static Tables.FeedPackageVersions_Extended FeedPackageVersions_GetPackageVersion(
			int? Feed_Id,
			int? PackageVersion_Id,
			string PackageType_Name = null,
			string PackageGroup_Name = null,
			string Package_Name = null,
			string Package_Version = null,
			string Qualifier_Text = null
		)
		{
			// Feed_Id and PackageVersion_Id have no defaults, so callers must pass them
			// explicitly, even as null. The name parts are optional and default to null. When more
			// than one row matches, the error is raised by the call beneath this wrapper, not by
			// this method.
			return DB.Context.Default.FeedPackageVersions_GetPackageVersion(Feed_Id, PackageVersion_Id, PackageType_Name, PackageGroup_Name, Package_Name, Package_Version, Qualifier_Text);
		}
		
		///<summary>
		///Gets one package version matching the parameters supplied.
		///</summary>
		///<param name="Feed_Id"></param>
		///<param name="PackageVersion_Id"></param>
		///<param name="PackageType_Name"></param>
		///<param name="PackageGroup_Name"></param>
		///<param name="Package_Name"></param>
		///<param name="Package_Version"></param>
		///<param name="Qualifier_Text"></param>
		///<returns>
		///If more than 1 package matches the input parameters,
		///a error will be reported.
		///</returns>
		public static System.Threading.Tasks.Task<Tables.FeedPackageVersions_Extended> FeedPackageVersions_GetPackageVersionAsync(
			int? Feed_Id,
			int? PackageVersion_Id,
			string PackageType_Name = null,
			string PackageGroup_Name = null,
			string Package_Name = null,
			string Package_Version = null,
			string Qualifier_Text = null
		)
		{
			// This passes the same seven arguments in the same order as the blocking lookup, and
			// it returns the context's task directly.
			return DB.Context.Default.FeedPackageVersions_GetPackageVersionAsync(Feed_Id, PackageVersion_Id, PackageType_Name, PackageGroup_Name, Package_Name, Package_Version, Qualifier_Text);
		}
		
		///<summary>
		///Gets a list of all versions of a particular package
		///</summary>
		///<param name="Feed_Id"></param>
		///<param name="PackageName_Id">Package name is required unless using this field</param>
		///<returns>
		///PackageVersions_Id
		///PackageName_Id
		///Version
		///PublishedDate
		///Size
		///DownloadCount
		///LastDownloadedDate
		///Cached
		///Listed
		///Summary
		///Description
		///ProjectUrl
		///Title
		///Tags
		///RequiresLicenseAcceptance
		///</returns>
		public static IList<Tables.FeedPackageVersions_Extended> FeedPackageVersions_GetPackageVersions(
			int? Feed_Id,
			int? PackageName_Id = null,
			string PackageType_Name = null,
			string PackageGroup_Name = null,
			string Package_Name = null
		)
		{
			// PackageName_Id and the three name parts are all optional. The documented rule is
			// that the name is needed unless PackageName_Id is given, but that choice is left to
			// the procedure; nothing here enforces it.
			return DB.Context.Default.FeedPackageVersions_GetPackageVersions(Feed_Id, PackageName_Id, PackageType_Name, PackageGroup_Name, Package_Name)
				.ToList();
		}
		
		///<summary>
		///Gets a list of all versions of a particular package
		///</summary>
		///<param name="Feed_Id"></param>
		///<param name="PackageName_Id">Package name is required unless using this field</param>
		///<returns>
		///PackageVersions_Id
		///PackageName_Id
		///Version
		///PublishedDate
		///Size
		///DownloadCount
		///LastDownloadedDate
		///Cached
		///Listed
		///Summary
		///Description
		///ProjectUrl
		///Title
		///Tags
		///RequiresLicenseAcceptance
		///</returns>
		public static System.Threading.Tasks.Task<IList<Tables.FeedPackageVersions_Extended>> FeedPackageVersions_GetPackageVersionsAsync(
			int? Feed_Id,
			int? PackageName_Id = null,
			string PackageType_Name = null,
			string PackageGroup_Name = null,
			string Package_Name = null
		)
		{
			// Arguments are forwarded positionally. Swapping PackageName_Id and the name strings
			// in the context signature would break this call silently, but only where the types
			// still line up.
			return DB.Context.Default.FeedPackageVersions_GetPackageVersionsAsync(Feed_Id, PackageName_Id, PackageType_Name, PackageGroup_Name, Package_Name);
		}
		
		///<summary>
		///Gets a list of all versions of a particular package
		///</summary>
		///<param name="Feed_Id"></param>
		///<param name="Qualifier_Text"></param>
		///<returns>
		///PackageVersions_Id
		///PackageName_Id
		///Version
		///PublishedDate
		///Size
		///DownloadCount
		///LastDownloadedDate
		///Cached
		///Listed
		///Summary
		///Description
		///ProjectUrl
		///Title
		///Tags
		///RequiresLicenseAcceptance
		///</returns>
		public static IList<Tables.FeedPackageVersions_Extended> FeedPackageVersions_GetPackageVersionsByQualifier(
			int? Feed_Id,
			string Qualifier_Text
		)
		{
			// The qualifier filter is forwarded as given. The rows are materialized with ToList so
			// the caller holds no open reader.
			return DB.Context.Default.FeedPackageVersions_GetPackageVersionsByQualifier(Feed_Id, Qualifier_Text)
				.ToList();
		}
		
		///<summary>
		///Gets a list of all versions of a particular package
		///</summary>
		///<param name="Feed_Id"></param>
		///<param name="Qualifier_Text"></param>
		///<returns>
		///PackageVersions_Id
		///PackageName_Id
		///Version
		///PublishedDate
		///Size
		///DownloadCount
		///LastDownloadedDate
		///Cached
		///Listed
		///Summary
		///Description
		///ProjectUrl
		///Title
		///Tags
		///RequiresLicenseAcceptance
		///</returns>
		public static System.Threading.Tasks.Task<IList<Tables.FeedPackageVersions_Extended>> FeedPackageVersions_GetPackageVersionsByQualifierAsync(
			int? Feed_Id,
			string Qualifier_Text
		)
		{
			// This returns the context's task without awaiting it. The list type already matches,
			// so no copy is made.
			return DB.Context.Default.FeedPackageVersions_GetPackageVersionsByQualifierAsync(Feed_Id, Qualifier_Text);
		}
		
		///<summary>
		///Gets a list of packages for retention calculation
		///</summary>
		///<param name="Feed_Id"></param>
		///<param name="CachedOnly_Indicator"></param>
		///<returns>
		///Includes deletion exemptions, replication records,
		///and download records.
		///Includes package_name and group_name
		///</returns>
		public static IList<Tables.FeedPackageVersions_Retention> FeedPackageVersions_GetRetentionPackages(
			int? Feed_Id,
			YNIndicator? CachedOnly_Indicator
		)
		{
			// CachedOnly_Indicator has no default, so every caller chooses the cached-only filter
			// explicitly. The rows are listed eagerly because retention work reads them in full.
			return DB.Context.Default.FeedPackageVersions_GetRetentionPackages(Feed_Id, CachedOnly_Indicator)
				.ToList();
		}
		
		///<summary>
		///Gets a list of packages for retention calculation
		///</summary>
		///<param name="Feed_Id"></param>
		///<param name="CachedOnly_Indicator"></param>
		///<returns>
		///Includes deletion exemptions, replication records,
		///and download records.
		///Includes package_name and group_name
		///</returns>
		public static System.Threading.Tasks.Task<IList<Tables.FeedPackageVersions_Retention>> FeedPackageVersions_GetRetentionPackagesAsync(
			int? Feed_Id,
			YNIndicator? CachedOnly_Indicator
		)
		{
			// The asynchronous retention query forwards both arguments unchanged.
			return DB.Context.Default.FeedPackageVersions_GetRetentionPackagesAsync(Feed_Id, CachedOnly_Indicator);
		}
		
		///<summary>
		///Gets the total size of all packages on the feed.
		///The total feed size (based on hard disk size) will
		///be passed in, if known.
		///</summary>
		///<param name="Feed_Id"></param>
		///<param name="Feed_Size">If size is not known, the proc will return the total package size.</param>
		public static long? FeedPackageVersions_GetTotalSize(
			int? Feed_Id,
			long? Feed_Size = null
		)
		{
			// Feed_Size defaults to null, which the doc comment ties to returning the summed
			// package size instead. The result is nullable, so callers must handle a null total.
			return DB.Context.Default.FeedPackageVersions_GetTotalSize(Feed_Id, Feed_Size);
		}
		
		///<summary>
		///Gets the total size of all packages on the feed.
		///The total feed size (based on hard disk size) will
		///be passed in, if known.
		///</summary>
		///<param name="Feed_Id"></param>
		///<param name="Feed_Size">If size is not known, the proc will return the total package size.</param>
		public static System.Threading.Tasks.Task<long?> FeedPackageVersions_GetTotalSizeAsync(
			int? Feed_Id,
			long? Feed_Size = null
		)
		{
			// The asynchronous total-size call. The nullable long is passed straight through from
			// the context.
			return DB.Context.Default.FeedPackageVersions_GetTotalSizeAsync(Feed_Id, Feed_Size);
		}
		
		///<summary>
		///Gets a list of all unique qualifiers for a feed.
		///
		///Used to populate the allowed input values in the Retention
		///section of the HTML forms, for instance: Conda pkg allows
		///for any qualifier, osx-64, win-64, etc. while php-composer does
		///not allow for qualifiers.
		///</summary>
		///<param name="Feed_Id"></param>
		///<returns>
		///A list of all Qualifiers for packages over all time
		///</returns>
		public static IList<Tables.FeedPackageVersions_Qualifiers> FeedPackageVersions_GetUniqueQualifiers(
			int? Feed_Id
		)
		{
			// Per the summary, this covers qualifiers over all time, so it can include qualifiers
			// whose packages no longer exist. The rows are materialized here.
			return DB.Context.Default.FeedPackageVersions_GetUniqueQualifiers(Feed_Id)
				.ToList();
		}
		
		///<summary>
		///Gets a list of all unique qualifiers for a feed.
		///
		///Used to populate the allowed input values in the Retention
		///section of the HTML forms, for instance: Conda pkg allows
		///for any qualifier, osx-64, win-64, etc. while php-composer does
		///not allow for qualifiers.
		///</summary>
		///<param name="Feed_Id"></param>
		///<returns>
		///A list of all Qualifiers for packages over all time
		///</returns>
		public static System.Threading.Tasks.Task<IList<Tables.FeedPackageVersions_Qualifiers>> FeedPackageVersions_GetUniqueQualifiersAsync(
			int? Feed_Id
		)
		{
			// The asynchronous qualifier list is returned as the context's task.
			return DB.Context.Default.FeedPackageVersions_GetUniqueQualifiersAsync(Feed_Id);
		}
		
		/// <summary>
		/// Nineteen arguments are forwarded positionally. Only PackageName_Id has a default, so
		/// every other value, including each hash array, must be supplied, null allowed. The
		/// returned int? comes from the procedure.
		/// </summary>
		public static int? FeedPackageVersions_ImportData(
			int? Feed_Id,
			string PackageType_Name,
			string PackageGroup_Name,
			string Package_Name,
			string Package_Version,
			string Qualifier_Text,
			DateTime? Published_Date,
			long? Package_Size,
			long? Download_Count,
			DateTime? LastDownloaded_Date,
			YNIndicator? Cached_Indicator,
			YNIndicator? Listed_Indicator,
			VarBinaryInput Manifest_Bytes,
			byte[] Hash_MD5_Bytes,
			byte[] Hash_SHA1_Bytes,
			byte[] Hash_SHA256_Bytes,
			byte[] Hash_SHA512_Bytes,
			string FileName_Text,
			int? PackageName_Id = null
		)
		{
			// The argument order here must match the context signature exactly. Several
			// neighbouring parameters share a type (four byte arrays, several strings, two longs,
			// two dates), so a reordering would still compile and store values in the wrong
			// columns.
			return DB.Context.Default.FeedPackageVersions_ImportData(Feed_Id, PackageType_Name, PackageGroup_Name, Package_Name, Package_Version, Qualifier_Text, Published_Date, Package_Size, Download_Count, LastDownloaded_Date, Cached_Indicator, Listed_Indicator, Manifest_Bytes, Hash_MD5_Bytes, Hash_SHA1_Bytes, Hash_SHA256_Bytes, Hash_SHA512_Bytes, FileName_Text, PackageName_Id);
		}
		
		/// <summary>
		/// The asynchronous import takes the same parameter list as the blocking form and must be
		/// kept identical to it.
		/// </summary>
		public static System.Threading.Tasks.Task<int?> FeedPackageVersions_ImportDataAsync(
			int? Feed_Id,
			string PackageType_Name,
			string PackageGroup_Name,
			string Package_Name,
			string Package_Version,
			string Qualifier_Text,
			DateTime? Published_Date,
			long? Package_Size,
			long? Download_Count,
			DateTime? LastDownloaded_Date,
			YNIndicator? Cached_Indicator,
			YNIndicator? Listed_Indicator,
			VarBinaryInput Manifest_Bytes,
			byte[] Hash_MD5_Bytes,
			byte[] Hash_SHA1_Bytes,
			byte[] Hash_SHA256_Bytes,
			byte[] Hash_SHA512_Bytes,
			string FileName_Text,
			int? PackageName_Id = null
		)
		{
			// The same positional-order hazard applies as in the blocking import: byte arrays and
			// strings of equal type can be swapped without a compile error.
			return DB.Context.Default.FeedPackageVersions_ImportDataAsync(Feed_Id, PackageType_Name, PackageGroup_Name, Package_Name, Package_Version, Qualifier_Text, Published_Date, Package_Size, Download_Count, LastDownloaded_Date, Cached_Indicator, Listed_Indicator, Manifest_Bytes, Hash_MD5_Bytes, Hash_SHA1_Bytes, Hash_SHA256_Bytes, Hash_SHA512_Bytes, FileName_Text, PackageName_Id);
		}
		
		/// <summary>
		/// SourceAction_Code is optional and is forwarded as null when omitted. The string result
		/// is handed back as the context returns it.
		/// </summary>
		public static string FeedPackageVersions_MergePackageVersion(
			int? Feed_Id,
			int? Source_PackageVersion_Id,
			int? Target_PackageVersion_Id,
			string SourceAction_Code = null
		)
		{
			// The source and target ids are both int?, so swapping them compiles but reverses the
			// direction of the merge.
			return DB.Context.Default.FeedPackageVersions_MergePackageVersion(Feed_Id, Source_PackageVersion_Id, Target_PackageVersion_Id, SourceAction_Code);
		}
		
		public static System.Threading.Tasks.Task<string> FeedPackageVersions_MergePackageVersionAsync(
			int? Feed_Id,
			int? Source_PackageVersion_Id,
			int? Target_PackageVersion_Id,
			string SourceAction_Code = null
		)
		{
			// The asynchronous merge keeps the same source-then-target order as the blocking form.
			return DB.Context.Default.FeedPackageVersions_MergePackageVersionAsync(Feed_Id, Source_PackageVersion_Id, Target_PackageVersion_Id, SourceAction_Code);
		}
		
		///<summary>
		///Increments download count of package
		///</summary>
		///<param name="Feed_Id"></param>
		///<param name="PackageVersion_Id"></param>
		///<param name="PackageName_Id"></param>
		public static void FeedPackageVersions_RecordDownload(
			int? Feed_Id,
			int? PackageVersion_Id,
			int? PackageName_Id
		)
		{
			// This returns nothing, so a failure is reported only as an exception from the context
			// call.
			DB.Context.Default.FeedPackageVersions_RecordDownload(Feed_Id, PackageVersion_Id, PackageName_Id);
		}
		
		///<summary>
		///Increments download count of package
		///</summary>
		///<param name="Feed_Id"></param>
		///<param name="PackageVersion_Id"></param>
		///<param name="PackageName_Id"></param>
		public static System.Threading.Tasks.Task FeedPackageVersions_RecordDownloadAsync(
			int? Feed_Id,
			int? PackageVersion_Id,
			int? PackageName_Id
		)
		{
			// The task completes when the context's call does. Callers that drop it without
			// awaiting lose any exception it carries.
			return DB.Context.Default.FeedPackageVersions_RecordDownloadAsync(Feed_Id, PackageVersion_Id, PackageName_Id);
		}
		
		///<summary>
		///Increments download count of package
		///</summary>
		///<param name="Downloads_Table">See privobex.AlreFenData.TableTypes.FeedPackageVersions_RecordDownloadBulk</param>
		public static void FeedPackageVersions_RecordDownloadBulk<TPackageDownloadEntry>(
			IEnumerable<TPackageDownloadEntry> Downloads_Table
		)
		where TPackageDownloadEntry : TableTypes.IPackageDownloadEntry
		{
			// The type argument is passed on explicitly so the context receives the same element
			// type. The constraint to IPackageDownloadEntry is repeated here because a generic
			// constraint is not inherited by the call. The sequence is forwarded without being
			// enumerated or copied.
			DB.Context.Default.FeedPackageVersions_RecordDownloadBulk<TPackageDownloadEntry>(Downloads_Table);
		}
		
		///<summary>
		///Increments download count of package
		///</summary>
		///<param name="Downloads_Table">See privobex.AlreFenData.TableTypes.FeedPackageVersions_RecordDownloadBulk</param>
		public static System.Threading.Tasks.Task FeedPackageVersions_RecordDownloadBulkAsync<TPackageDownloadEntry>(
			IEnumerable<TPackageDownloadEntry> Downloads_Table
		)
		where TPackageDownloadEntry : TableTypes.IPackageDownloadEntry
		{
			// The asynchronous bulk form has the same constraint and explicit type argument, and
			// it also leaves the sequence unenumerated.
			return DB.Context.Default.FeedPackageVersions_RecordDownloadBulkAsync<TPackageDownloadEntry>(Downloads_Table);
		}
		
		///<summary>
		///Sets the analysis for the given package.
		///</summary>
		///<param name="Feed_Id"></param>
		///<param name="PackageVersion_Id"></param>
		///<param name="Result_Code"></param>
		///<param name="Detail_Text"></param>
		public static void FeedPackageVersions_SetAnalysis(
			int? Feed_Id,
			int? PackageVersion_Id,
			string Result_Code,
			string Detail_Text
		)
		{
			// Result_Code and Detail_Text have no defaults, so both must be passed, even as null.
			DB.Context.Default.FeedPackageVersions_SetAnalysis(Feed_Id, PackageVersion_Id, Result_Code, Detail_Text);
		}
		
		///<summary>
		///Sets the analysis for the given package.
		///</summary>
		///<param name="Feed_Id"></param>
		///<param name="PackageVersion_Id"></param>
		///<param name="Result_Code"></param>
		///<param name="Detail_Text"></param>
		public static System.Threading.Tasks.Task FeedPackageVersions_SetAnalysisAsync(
			int? Feed_Id,
			int? PackageVersion_Id,
			string Result_Code,
			string Detail_Text
		)
		{
			// The asynchronous form forwards the same four values in order.
			return DB.Context.Default.FeedPackageVersions_SetAnalysisAsync(Feed_Id, PackageVersion_Id, Result_Code, Detail_Text);
		}
		
		///<summary>
		///Create or modify a feed replication rule's configuration,
		///returning the id of the (new or modified) id. Does not manage
		///replication queue.
		///</summary>
		///<param name="FeedReplication_Configuration">Feed replication configuration, from Auditing_GetAuditConfigurationJson</param>
		///<param name="Draft_Indicator">If Y (default), is a draft. Drafts are purged after 24h.</param>
		///<param name="FeedReplication_Id">Null creates a new configuration/rule, returning a new id.</param>
		///<returns>The new configuration/rule id.</returns>
		public static int? FeedReplications_CreateOrUpdateReplication(
			string FeedReplication_Configuration,
			YNIndicator? Draft_Indicator = null,
			int? FeedReplication_Id = null
		)
		{
			// A null FeedReplication_Id selects creation, per the contract, and Draft_Indicator is
			// optional. Per the returns contract, the id of the new or updated rule comes back,
			// and it may be null.
			return DB.Context.Default.FeedReplications_CreateOrUpdateReplication(FeedReplication_Configuration, Draft_Indicator, FeedReplication_Id);
		}
		
		///<summary>
		///Create or modify a feed replication rule's configuration,
		///returning the id of the (new or modified) id. Does not manage
		///replication queue.
		///</summary>
		///<param name="FeedReplication_Configuration">Feed replication configuration, from Auditing_GetAuditConfigurationJson</param>
		///<param name="Draft_Indicator">If Y (default), is a draft. Drafts are purged after 24h.</param>
		///<param name="FeedReplication_Id">Null creates a new configuration/rule, returning a new id.</param>
		///<returns>The new configuration/rule id.</returns>
		public static System.Threading.Tasks.Task<int?> FeedReplications_CreateOrUpdateReplicationAsync(
			string FeedReplication_Configuration,
			YNIndicator? Draft_Indicator = null,
			int? FeedReplication_Id = null
		)
		{
			// The asynchronous create-or-update keeps the same argument order.
			return DB.Context.Default.FeedReplications_CreateOrUpdateReplicationAsync(FeedReplication_Configuration, Draft_Indicator, FeedReplication_Id);
		}
		
		///<summary>
		///Deletes a feed replication rule and its configuration. Removes
		///from queues and synchronization tables.
		///</summary>
		///<param name="FeedReplication_Id">Cannot be null - replications without configuration serve no purpose.</param>
		public static void FeedReplications_DeleteReplication(
			int? FeedReplication_Id
		)
		{
			// The id is nullable in the signature, but the contract requires a value. This wrapper
			// does not check that before calling.
			DB.Context.Default.FeedReplications_DeleteReplication(FeedReplication_Id);
		}
		
		///<summary>
		///Deletes a feed replication rule and its configuration. Removes
		///from queues and synchronization tables.
		///</summary>
		///<param name="FeedReplication_Id">Cannot be null - replications without configuration serve no purpose.</param>
		public static System.Threading.Tasks.Task FeedReplications_DeleteReplicationAsync(
			int? FeedReplication_Id
		)
		{
			// The asynchronous delete forwards the id unchanged.
			return DB.Context.Default.FeedReplications_DeleteReplicationAsync(FeedReplication_Id);
		}
		
		///<summary>
		///Gets a feed replication row by its id. Returns
		///the full row with configuration.
		///</summary>
		///<param name="FeedReplication_Id"></param>
		///<returns>Returns null if not found.</returns>
		public static Tables.FeedReplications FeedReplications_GetReplication(
			int? FeedReplication_Id
		)
		{
			// Per the returns contract, a missing rule yields null rather than an exception, so
			// callers must null-check.
			return DB.Context.Default.FeedReplications_GetReplication(FeedReplication_Id);
		}
		
		///<summary>
		///Gets a feed replication row by its id. Returns
		///the full row with configuration.
		///</summary>
		///<param name="FeedReplication_Id"></param>
		///<returns>Returns null if not found.</returns>
		public static System.Threading.Tasks.Task<Tables.FeedReplications> FeedReplications_GetReplicationAsync(
			int? FeedReplication_Id
		)
		{
			// The asynchronous single-row fetch can likewise complete with null.
			return DB.Context.Default.FeedReplications_GetReplicationAsync(FeedReplication_Id);
		}
		
		///<summary>
		///Gets a list of feed replication rules, with configuration.
		///</summary>
		///<returns>Returns all rows, including drafts and configurationless rules.</returns>
		public static IList<Tables.FeedReplications> FeedReplications_GetReplications()
		{
			// The full set, including drafts, is materialized in one list.
			return DB.Context.Default.FeedReplications_GetReplications()
				.ToList();
		}
		
		///<summary>
		///Gets a list of feed replication rules, with configuration.
		///</summary>
		///<returns>Returns all rows, including drafts and configurationless rules.</returns>
		public static System.Threading.Tasks.Task<IList<Tables.FeedReplications>> FeedReplications_GetReplicationsAsync()
		{
			// The context's list task is returned as is.
			return DB.Context.Default.FeedReplications_GetReplicationsAsync();
		}
		
		///<summary>
		///Purges feed replication rules that have since been marked
		///as non drafts. Removes from synchronization tables and queues.
		///</summary>
		///<param name="Before_Date">Default is 24h ago</param>
		public static void FeedReplications_PurgeDrafts(
			DateTime? Before_Date
		)
		{
			// Before_Date has no C# default. A caller passing null relies on the procedure's own
			// cutoff.
			DB.Context.Default.FeedReplications_PurgeDrafts(Before_Date);
		}
		
		///<summary>
		///Purges feed replication rules that have since been marked
		///as non drafts. Removes from synchronization tables and queues.
		///</summary>
		///<param name="Before_Date">Default is 24h ago</param>
		public static System.Threading.Tasks.Task FeedReplications_PurgeDraftsAsync(
			DateTime? Before_Date
		)
		{
			// The asynchronous purge forwards the cutoff unchanged.
			return DB.Context.Default.FeedReplications_PurgeDraftsAsync(Before_Date);
		}
		
		///<summary>
		///Sets the LastRun field in the FeedReplications table.
		///Also used to inhibit queueing when already running.
		///</summary>
		///<param name="FeedReplication_Id"></param>
		public static void FeedReplications_SetLastRunDate(
			int? FeedReplication_Id
		)
		{
			// Per the summary, this write also gates queueing, so calling it at the wrong time can
			// suppress a run.
			DB.Context.Default.FeedReplications_SetLastRunDate(FeedReplication_Id);
		}
		
		///<summary>
		///Sets the LastRun field in the FeedReplications table.
		///Also used to inhibit queueing when already running.
		///</summary>
		///<param name="FeedReplication_Id"></param>
		public static System.Threading.Tasks.Task FeedReplications_SetLastRunDateAsync(
			int? FeedReplication_Id
		)
		{
			// The asynchronous last-run update takes the same single id.
			return DB.Context.Default.FeedReplications_SetLastRunDateAsync(FeedReplication_Id);
		}
		
		///<summary>
		///Create or modify a feed retention rule's configuration,
		///returning the id of the (new or modified) id.
		///</summary>
		///<param name="Feed_Id"></param>
		///<param name="FeedRetention_Configuration"></param>
		///<param name="Active_Indicator"></param>
		///<param name="Sequence_Number">Null (default) creates a new rule. The last existing id will be incremented.</param>
		///<returns>The new configuration/rule id.</returns>
		public static int? FeedRetentionRules_CreateOrUpdateRule(
			int? Feed_Id,
			string FeedRetention_Configuration = null,
			YNIndicator? Active_Indicator = null,
			int? Sequence_Number = null
		)
		{
			// A null Sequence_Number selects creation, per the contract. The configuration and the
			// active flag are optional and reach the procedure as null.
			return DB.Context.Default.FeedRetentionRules_CreateOrUpdateRule(Feed_Id, FeedRetention_Configuration, Active_Indicator, Sequence_Number);
		}
		
		///<summary>
		///Create or modify a feed retention rule's configuration,
		///returning the id of the (new or modified) id.
		///</summary>
		///<param name="Feed_Id"></param>
		///<param name="FeedRetention_Configuration"></param>
		///<param name="Active_Indicator"></param>
		///<param name="Sequence_Number">Null (default) creates a new rule. The last existing id will be incremented.</param>
		///<returns>The new configuration/rule id.</returns>
		public static System.Threading.Tasks.Task<int?> FeedRetentionRules_CreateOrUpdateRuleAsync(
			int? Feed_Id,
			string FeedRetention_Configuration = null,
			YNIndicator? Active_Indicator = null,
			int? Sequence_Number = null
		)
		{
			// The asynchronous retention create-or-update keeps the same argument order.
			return DB.Context.Default.FeedRetentionRules_CreateOrUpdateRuleAsync(Feed_Id, FeedRetention_Configuration, Active_Indicator, Sequence_Number);
		}
		
		///<summary>
		///Deletes a feed retention rule.
		///</summary>
		///<param name="Feed_Id"></param>
		///<param name="Sequence_Number"></param>
		public static void FeedRetentionRules_DeleteRule(
			int? Feed_Id,
			int? Sequence_Number
		)
		{
			// A rule is identified by the pair of feed and sequence number, not by a single id.
			DB.Context.Default.FeedRetentionRules_DeleteRule(Feed_Id, Sequence_Number);
		}
		
		///<summary>
		///Deletes a feed retention rule.
		///</summary>
		///<param name="Feed_Id"></param>
		///<param name="Sequence_Number"></param>
		public static System.Threading.Tasks.Task FeedRetentionRules_DeleteRuleAsync(
			int? Feed_Id,
			int? Sequence_Number
		)
		{
			// The asynchronous delete takes the same feed and sequence pair.
			return DB.Context.Default.FeedRetentionRules_DeleteRuleAsync(Feed_Id, Sequence_Number);
		}
		
		///<summary>
		///Gets a list of feed retention rules, with configuration.
		///</summary>
		///<param name="Feed_Id"></param>
		public static IList<Tables.FeedRetentionRules_Extended> FeedRetentionRules_GetRules(
			int? Feed_Id
		)
		{
			// The rules are materialized so the caller can iterate them in order more than once.
			return DB.Context.Default.FeedRetentionRules_GetRules(Feed_Id)
				.ToList();
		}
		
		///<summary>
		///Gets a list of feed retention rules, with configuration.
		///</summary>
		///<param name="Feed_Id"></param>
		public static System.Threading.Tasks.Task<IList<Tables.FeedRetentionRules_Extended>> FeedRetentionRules_GetRulesAsync(
			int? Feed_Id
		)
		{
			// The asynchronous rule list is returned straight from the context.
			return DB.Context.Default.FeedRetentionRules_GetRulesAsync(Feed_Id);
		}
		
		public static void FeedRetentionRules_ResequenceRule(
			int? Feed_Id,
			int? First_Sequence_Number,
			int? Second_Sequence_Number
		)
		{
			// The two sequence numbers share a type. Their order is forwarded exactly as passed.
			DB.Context.Default.FeedRetentionRules_ResequenceRule(Feed_Id, First_Sequence_Number, Second_Sequence_Number);
		}
		
		public static System.Threading.Tasks.Task FeedRetentionRules_ResequenceRuleAsync(
			int? Feed_Id,
			int? First_Sequence_Number,
			int? Second_Sequence_Number
		)
		{
			// The asynchronous resequence keeps the first-then-second order.
			return DB.Context.Default.FeedRetentionRules_ResequenceRuleAsync(Feed_Id, First_Sequence_Number, Second_Sequence_Number);
		}
		
		public static void FeedRetentionRules_SetLastDeletedExecution(
			int? Feed_Id,
			int? Sequence_Number,
			int? LastDeleted_Execution_Id,
			int? LastDeleted_Count
		)
		{
			// The execution id and the count are both int?, so transposing them compiles but
			// records the wrong values.
			DB.Context.Default.FeedRetentionRules_SetLastDeletedExecution(Feed_Id, Sequence_Number, LastDeleted_Execution_Id, LastDeleted_Count);
		}
		
		public static System.Threading.Tasks.Task FeedRetentionRules_SetLastDeletedExecutionAsync(
			int? Feed_Id,
			int? Sequence_Number,
			int? LastDeleted_Execution_Id,
			int? LastDeleted_Count
		)
		{
			// The asynchronous form forwards the same four values in order.
			return DB.Context.Default.FeedRetentionRules_SetLastDeletedExecutionAsync(Feed_Id, Sequence_Number, LastDeleted_Execution_Id, LastDeleted_Count);
		}
		
		///<summary>
		///Adds connector to feed
		///</summary>
		///<param name="Feed_Id">Target feed internal identifier</param>
		///<param name="Connector_Id">Connector internal identifier</param>
		public static void Feeds_AddFeedConnector(
			int? Feed_Id,
			int? Connector_Id
		)
		{
			// The connector link is written by the procedure. A duplicate or missing id is left to
			// it to handle.
			DB.Context.Default.Feeds_AddFeedConnector(Feed_Id, Connector_Id);
		}
		
		///<summary>
		///Adds connector to feed
		///</summary>
		///<param name="Feed_Id">Target feed internal identifier</param>
		///<param name="Connector_Id">Connector internal identifier</param>
		public static System.Threading.Tasks.Task Feeds_AddFeedConnectorAsync(
			int? Feed_Id,
			int? Connector_Id
		)
		{
			// The asynchronous add-connector forwards both ids.
			return DB.Context.Default.Feeds_AddFeedConnectorAsync(Feed_Id, Connector_Id);
		}
		
		///<summary>
		///Adds package container scanner to feed
		///</summary>
		///<param name="Feed_Id">Target feed internal identifier</param>
		///<param name="PackageContainerScanner_Id">Container scanner internal identifier</param>
		public static void Feeds_AddPackageContainerScanner(
			int? Feed_Id,
			int? PackageContainerScanner_Id
		)
		{
			// Both ids are int?, so swapping the feed and scanner ids still compiles.
			DB.Context.Default.Feeds_AddPackageContainerScanner(Feed_Id, PackageContainerScanner_Id);
		}
		
		///<summary>
		///Adds package container scanner to feed
		///</summary>
		///<param name="Feed_Id">Target feed internal identifier</param>
		///<param name="PackageContainerScanner_Id">Container scanner internal identifier</param>
		public static System.Threading.Tasks.Task Feeds_AddPackageContainerScannerAsync(
			int? Feed_Id,
			int? PackageContainerScanner_Id
		)
		{
			// The asynchronous add-scanner forwards both ids.
			return DB.Context.Default.Feeds_AddPackageContainerScannerAsync(Feed_Id, PackageContainerScanner_Id);
		}
		
		///<summary>
		///Creates a feed
		///</summary>
		///<param name="Feed_Name">Display name of the feed</param>
		///<param name="FeedType_Name"></param>
		public static int? Feeds_CreateFeed(
			string Feed_Name,
			string FeedType_Name,
			string FeedConfiguration_Xml,
			int? Feed_Id = null
		)
		{
			// Feed_Id is optional and is forwarded as null when omitted. The returned int? is the
			// procedure's result.
			return DB.Context.Default.Feeds_CreateFeed(Feed_Name, FeedType_Name, FeedConfiguration_Xml, Feed_Id);
		}
		
		///<summary>
		///Creates a feed
		///</summary>
		///<param name="Feed_Name">Display name of the feed</param>
		///<param name="FeedType_Name"></param>
		public static System.Threading.Tasks.Task<int?> Feeds_CreateFeedAsync(
			string Feed_Name,
			string FeedType_Name,
			string FeedConfiguration_Xml,
			int? Feed_Id = null
		)
		{
			// The asynchronous create keeps the same argument order.
			return DB.Context.Default.Feeds_CreateFeedAsync(Feed_Name, FeedType_Name, FeedConfiguration_Xml, Feed_Id);
		}
		
		///<summary>
		///Deletes a feed and all of its packages.
		///</summary>
		///<param name="Feed_Id">Unique ID of the feed to delete</param>
		public static void Feeds_DeleteFeed(
			int? Feed_Id
		)
		{
			// Per the summary, this removes the feed's packages too, so the call is irreversible
			// from this layer.
			DB.Context.Default.Feeds_DeleteFeed(Feed_Id);
		}
		
		///<summary>
		///Deletes a feed and all of its packages.
		///</summary>
		///<param name="Feed_Id">Unique ID of the feed to delete</param>
		public static System.Threading.Tasks.Task Feeds_DeleteFeedAsync(
			int? Feed_Id
		)
		{
			// The asynchronous delete forwards the single id.
			return DB.Context.Default.Feeds_DeleteFeedAsync(Feed_Id);
		}
		
		///<summary>
		///Deletes connector to feed
		///</summary>
		///<param name="Feed_Id">Target feed internal identifier</param>
		///<param name="Connector_Id">Connector internal identifier</param>
		public static void Feeds_DeleteFeedConnector(
			int? Feed_Id,
			int? Connector_Id
		)
		{
			// This has the same id-pair shape as adding a connector.
			DB.Context.Default.Feeds_DeleteFeedConnector(Feed_Id, Connector_Id);
		}
		
		///<summary>
		///Deletes connector to feed
		///</summary>
		///<param name="Feed_Id">Target feed internal identifier</param>
		///<param name="Connector_Id">Connector internal identifier</param>
		public static System.Threading.Tasks.Task Feeds_DeleteFeedConnectorAsync(
			int? Feed_Id,
			int? Connector_Id
		)
		{
			// The asynchronous connector removal forwards both ids.
			return DB.Context.Default.Feeds_DeleteFeedConnectorAsync(Feed_Id, Connector_Id);
		}
		
		///<summary>
		///Deletes package container scanner to feed
		///</summary>
		///<param name="Feed_Id">Target feed internal identifier</param>
		///<param name="PackageContainerScanner_Id">Container scanner internal identifier</param>
		public static void Feeds_DeletePackageContainerScanner(
			int? Feed_Id,
			int? PackageContainerScanner_Id
		)
		{
			// This mirrors the scanner add call, with the same swap hazard between two int? ids.
			DB.Context.Default.Feeds_DeletePackageContainerScanner(Feed_Id, PackageContainerScanner_Id);
		}
		
		///<summary>
		///Deletes package container scanner to feed
		///</summary>
		///<param name="Feed_Id">Target feed internal identifier</param>
		///<param name="PackageContainerScanner_Id">Container scanner internal identifier</param>
		public static System.Threading.Tasks.Task Feeds_DeletePackageContainerScannerAsync(
			int? Feed_Id,
			int? PackageContainerScanner_Id
		)
		{
			// The asynchronous scanner removal forwards both ids.
			return DB.Context.Default.Feeds_DeletePackageContainerScannerAsync(Feed_Id, PackageContainerScanner_Id);
		}
		
		public static IList<Tables.FeedAlternateNames> Feeds_GetAlternateNames()
		{
			// This takes no arguments and returns alternate names for every feed, materialized
			// into a list.
			return DB.Context.Default.Feeds_GetAlternateNames()
				.ToList();
		}
		
		public static System.Threading.Tasks.Task<IList<Tables.FeedAlternateNames>> Feeds_GetAlternateNamesAsync()
		{
			// The asynchronous form returns the context's task directly.
			return DB.Context.Default.Feeds_GetAlternateNamesAsync();
		}
		
		///<summary>
		///Returns a feed summary for the given feed,
		///by either id or name.
		///</summary>
		///<param name="Feed_Id"></param>
		///<param name="Feed_Name"></param>
		public static Tables.Feeds Feeds_GetFeed(
			int? Feed_Id = null,
			string Feed_Name = null
		)
		{
			// Either selector may be null. Which one wins when both are given is decided beneath
			// this wrapper.
			return DB.Context.Default.Feeds_GetFeed(Feed_Id, Feed_Name);
		}
		
		///<summary>
		///Returns a feed summary for the given feed,
		///by either id or name.
		///</summary>
		///<param name="Feed_Id"></param>
		///<param name="Feed_Name"></param>
		public static System.Threading.Tasks.Task<Tables.Feeds> Feeds_GetFeedAsync(
			int? Feed_Id = null,
			string Feed_Name = null
		)
		{
			// The asynchronous single-feed lookup forwards both selectors.
			return DB.Context.Default.Feeds_GetFeedAsync(Feed_Id, Feed_Name);
		}
		
		public static IList<Tables.FeedConnectors_Extended> Feeds_GetFeedConnectors(
			int? Feed_Id = null,
			string Feed_Name = null
		)
		{
			// The optional id and name are forwarded, and the rows are listed eagerly.
			return DB.Context.Default.Feeds_GetFeedConnectors(Feed_Id, Feed_Name)
				.ToList();
		}
		
		public static System.Threading.Tasks.Task<IList<Tables.FeedConnectors_Extended>> Feeds_GetFeedConnectorsAsync(
			int? Feed_Id = null,
			string Feed_Name = null
		)
		{
			// The asynchronous connector list is returned as is.
			return DB.Context.Default.Feeds_GetFeedConnectorsAsync(Feed_Id, Feed_Name);
		}
		
		public static IList<Tables.Feeds> Feeds_GetFeeds(
			YNIndicator? IncludeInactive_Indicator
		)
		{
			// The indicator has no default, so the caller decides explicitly whether inactive
			// feeds are included.
			return DB.Context.Default.Feeds_GetFeeds(IncludeInactive_Indicator)
				.ToList();
		}
		
		public static System.Threading.Tasks.Task<IList<Tables.Feeds>> Feeds_GetFeedsAsync(
			YNIndicator? IncludeInactive_Indicator
		)
		{
			// The asynchronous feed list forwards the indicator unchanged.
			return DB.Context.Default.Feeds_GetFeedsAsync(IncludeInactive_Indicator);
		}
		
		public static IList<Tables.FeedHealthReports> Feeds_GetHealth(
			int? Feed_Id = null
		)
		{
			// With Feed_Id omitted, null is forwarded.
			return DB.Context.Default.Feeds_GetHealth(Feed_Id)
				.ToList();
		}
		
		public static System.Threading.Tasks.Task<IList<Tables.FeedHealthReports>> Feeds_GetHealthAsync(
			int? Feed_Id = null
		)
		{
			// The asynchronous health list is returned from the context.
			return DB.Context.Default.Feeds_GetHealthAsync(Feed_Id);
		}
		
		///<summary>
		///Records the health check, overwriting any existing record.
		///</summary>
		///<param name="Feed_Id"></param>
		///<param name="Report_Xml">The entire report, serialized</param>
		///<param name="ErrorsDetected_Indicator"></param>
		///<param name="WarningsDetected_Indicator"></param>
		public static void Feeds_RecordHealth(
			int? Feed_Id,
			string Report_Xml,
			YNIndicator? ErrorsDetected_Indicator,
			YNIndicator? WarningsDetected_Indicator
		)
		{
			// The report text and both flags are forwarded separately. Nothing here keeps the
			// flags consistent with the report's contents.
			DB.Context.Default.Feeds_RecordHealth(Feed_Id, Report_Xml, ErrorsDetected_Indicator, WarningsDetected_Indicator);
		}
		
		///<summary>
		///Records the health check, overwriting any existing record.
		///</summary>
		///<param name="Feed_Id"></param>
		///<param name="Report_Xml">The entire report, serialized</param>
		///<param name="ErrorsDetected_Indicator"></param>
		///<param name="WarningsDetected_Indicator"></param>
		public static System.Threading.Tasks.Task Feeds_RecordHealthAsync(
			int? Feed_Id,
			string Report_Xml,
			YNIndicator? ErrorsDetected_Indicator,
			YNIndicator? WarningsDetected_Indicator
		)
		{
			// The asynchronous health record takes the same four values.
			return DB.Context.Default.Feeds_RecordHealthAsync(Feed_Id, Report_Xml, ErrorsDetected_Indicator, WarningsDetected_Indicator);
		}
		
		public static void Feeds_SetAlternateNames(
			int? Feed_Id,
			string AlternateNames_Csv
		)
		{
			// The names travel as a single comma-separated string. No splitting or validation
			// happens here.
			DB.Context.Default.Feeds_SetAlternateNames(Feed_Id, AlternateNames_Csv);
		}
		
		public static System.Threading.Tasks.Task Feeds_SetAlternateNamesAsync(
			int? Feed_Id,
			string AlternateNames_Csv
		)
		{
			// The asynchronous form forwards the string unchanged.
			return DB.Context.Default.Feeds_SetAlternateNamesAsync(Feed_Id, AlternateNames_Csv);
		}
		
		///<summary>
		///Sets the group that a feed should be a member of.
		///</summary>
		///<param name="Feed_Id"></param>
		///<param name="FeedGroup_Id">Set to null to remove the feed from its group.</param>
		public static void Feeds_SetFeedGroup(
			int? Feed_Id,
			int? FeedGroup_Id
		)
		{
			// Per the parameter contract, a null group removes membership rather than being
			// rejected.
			DB.Context.Default.Feeds_SetFeedGroup(Feed_Id, FeedGroup_Id);
		}
		
		///<summary>
		///Sets the group that a feed should be a member of.
		///</summary>
		///<param name="Feed_Id"></param>
		///<param name="FeedGroup_Id">Set to null to remove the feed from its group.</param>
		public static System.Threading.Tasks.Task Feeds_SetFeedGroupAsync(
			int? Feed_Id,
			int? FeedGroup_Id
		)
		{
			// In the asynchronous form, a null group id is forwarded the same way.
			return DB.Context.Default.Feeds_SetFeedGroupAsync(Feed_Id, FeedGroup_Id);
		}
	}
}
