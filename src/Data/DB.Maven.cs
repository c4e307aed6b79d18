/*
 * Passes Maven package queries to Context.Default: versions by group, latest versions with
 * stable-only and search filters, one version by id or by coordinates, versions of a package, and
 * a release version string. Every method is a one-line forward. Blocking forms copy list results
 * with ToList, and Async forms return the context's task.
 */
using System.Collections.Generic;
using System.Linq;
using Privobex.Data;

namespace Privobex.AlreFen.Data
{
    public static partial class DB
    {
        /// <summary>
        /// Feed_Id and PackageGroup_Name are both required and forwarded as given, and the rows
        /// come back as a new list.
        /// </summary>
        public static IList<Tables.MavenFeedPackageVersions_Extended> Maven_FindPackageVersionsByGroup(int? Feed_Id, string PackageGroup_Name) => Context.Default.Maven_FindPackageVersionsByGroup(Feed_Id,PackageGroup_Name).ToList();

        public static System.Threading.Tasks.Task<IList<Tables.MavenFeedPackageVersions_Extended>> Maven_FindPackageVersionsByGroupAsync(int? Feed_Id, string PackageGroup_Name) => Context.Default.Maven_FindPackageVersionsByGroupAsync(Feed_Id,PackageGroup_Name);

        /// <summary>
        /// StableOnly_Indicator and SearchTerm_Text default to null, so a call with only Feed_Id
        /// forwards two nulls as the filters.
        /// </summary>
        public static IList<Tables.MavenFeedPackageVersions_Extended> Maven_GetLatestPackageVersions(int? Feed_Id, YNIndicator? StableOnly_Indicator = null, string SearchTerm_Text = null) => Context.Default.Maven_GetLatestPackageVersions(Feed_Id,StableOnly_Indicator,SearchTerm_Text).ToList();

        public static System.Threading.Tasks.Task<IList<Tables.MavenFeedPackageVersions_Extended>> Maven_GetLatestPackageVersionsAsync(int? Feed_Id, YNIndicator? StableOnly_Indicator = null, string SearchTerm_Text = null) => Context.Default.Maven_GetLatestPackageVersionsAsync(Feed_Id,StableOnly_Indicator,SearchTerm_Text);

        /// <summary>
        /// PackageVersion_Id and five optional strings are forwarded together. With five string
        /// parameters in a row, swapping any two in either signature would compile but pass values
        /// into the wrong slots. It returns a single row, not a list.
        /// </summary>
        public static Tables.MavenFeedPackageVersions_Extended Maven_GetPackageVersion(int? Feed_Id, int? PackageVersion_Id, string PackageType_Name = null, string PackageGroup_Name = null, string Package_Name = null, string Package_Version = null, string Qualifier_Text = null) => Context.Default.Maven_GetPackageVersion(Feed_Id,PackageVersion_Id,PackageType_Name,PackageGroup_Name,Package_Name,Package_Version,Qualifier_Text);

        public static System.Threading.Tasks.Task<Tables.MavenFeedPackageVersions_Extended> Maven_GetPackageVersionAsync(int? Feed_Id, int? PackageVersion_Id, string PackageType_Name = null, string PackageGroup_Name = null, string Package_Name = null, string Package_Version = null, string Qualifier_Text = null) => Context.Default.Maven_GetPackageVersionAsync(Feed_Id,PackageVersion_Id,PackageType_Name,PackageGroup_Name,Package_Name,Package_Version,Qualifier_Text);

        /// <summary>
        /// PackageName_Id and the three name strings are optional, so a caller may pass an id,
        /// names or both. The result is copied into a list.
        /// </summary>
        public static IList<Tables.MavenFeedPackageVersions_Extended> Maven_GetPackageVersions(int? Feed_Id, int? PackageName_Id = null, string PackageType_Name = null, string PackageGroup_Name = null, string Package_Name = null) => Context.Default.Maven_GetPackageVersions(Feed_Id,PackageName_Id,PackageType_Name,PackageGroup_Name,Package_Name).ToList();

        public static System.Threading.Tasks.Task<IList<Tables.MavenFeedPackageVersions_Extended>> Maven_GetPackageVersionsAsync(int? Feed_Id, int? PackageName_Id = null, string PackageType_Name = null, string PackageGroup_Name = null, string Package_Name = null) => Context.Default.Maven_GetPackageVersionsAsync(Feed_Id,PackageName_Id,PackageType_Name,PackageGroup_Name,Package_Name);

        /// <summary>
        /// The context's string is returned directly. Release_Version is optional and goes through
        /// as null when omitted.
        /// </summary>
        public static string Maven_GetReleaseVersion(int? Feed_Id, int? PackageName_Id, string Release_Version = null) => Context.Default.Maven_GetReleaseVersion(Feed_Id,PackageName_Id,Release_Version);

        public static System.Threading.Tasks.Task<string> Maven_GetReleaseVersionAsync(int? Feed_Id, int? PackageName_Id, string Release_Version = null) => Context.Default.Maven_GetReleaseVersionAsync(Feed_Id,PackageName_Id,Release_Version);

    }
}
