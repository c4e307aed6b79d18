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
            /// Returns package tags from a feed.
            /// </summary>
            /// <param name="Feed_Id">Feed_Id to filter by (may be null).</param>
            /// <param name="PackageName_Id">The PackageName ID.</param>
            /// <param name="Deleted_Indicator">Deleted_Indicator value.</param>
            /// <param name="DoNotIncludeCached_Indicator">DoNotIncludeCached_Indicator value.</param>
            public IEnumerable<Tables.NpmFeedPackageTags_Extended> Npm_GetPackageTags(int? Feed_Id, int? PackageName_Id = default, YNIndicator? Deleted_Indicator = default, YNIndicator? DoNotIncludeCached_Indicator = default)
            {
                // Every filter after Feed_Id defaults to null and is passed through unchanged, so
                // a caller that gives only Feed_Id leaves the other filters unset. The argument
                // order must match ArgFactory.Npm_GetPackageTags.
                return this.EnumerateTable<Tables.NpmFeedPackageTags_Extended>
                (
                    "Npm_GetPackageTags",
                    ArgFactory.Npm_GetPackageTags(Feed_Id, PackageName_Id, Deleted_Indicator, DoNotIncludeCached_Indicator)
                );
            }
            /// <summary>
            /// Asynchronously returns package tags from a feed.
            /// </summary>
            /// <param name="Feed_Id">Feed_Id to filter by (may be null).</param>
            /// <param name="PackageName_Id">The PackageName ID.</param>
            /// <param name="Deleted_Indicator">Deleted_Indicator value.</param>
            /// <param name="DoNotIncludeCached_Indicator">DoNotIncludeCached_Indicator value.</param>
            public Task<IList<Tables.NpmFeedPackageTags_Extended>> Npm_GetPackageTagsAsync(int? Feed_Id, int? PackageName_Id = default, YNIndicator? Deleted_Indicator = default, YNIndicator? DoNotIncludeCached_Indicator = default)
            {
                // The asynchronous form returns an IList, while the synchronous form returns an
                // IEnumerable. Both use the same four filters in the same order.
                return this.ExecuteTableAsync<Tables.NpmFeedPackageTags_Extended>
                (
                    "Npm_GetPackageTags",
                    ArgFactory.Npm_GetPackageTags(Feed_Id, PackageName_Id, Deleted_Indicator, DoNotIncludeCached_Indicator)
                );
            }
            /// <summary>
            /// Sets the version of a package tag.
            /// </summary>
            /// <param name="Feed_Id">Feed_Id value.</param>
            /// <param name="PackageName_Id">The PackageName ID.</param>
            /// <param name="Tag_Name">Tag name.</param>
            /// <param name="Tag_Version">Tag version.</param>
            /// <param name="Modified_Date">Modified date.</param>
            public void Npm_SetTagVersion(int? Feed_Id, int? PackageName_Id, string Tag_Name, string Tag_Version, DateTime? Modified_Date = default)
            {
                // Modified_Date is optional and passed through as null when omitted. The tag is
                // keyed by feed, package name id and Tag_Name.
                this.ExecuteNonQuery
                (
                    "Npm_SetTagVersion",
                    ArgFactory.Npm_SetTagVersion(Feed_Id, PackageName_Id, Tag_Name, Tag_Version, Modified_Date)
                );
            }
            /// <summary>
            /// Asynchronously sets the version of a package tag.
            /// </summary>
            /// <param name="Feed_Id">Feed_Id value.</param>
            /// <param name="PackageName_Id">The PackageName ID.</param>
            /// <param name="Tag_Name">Tag name.</param>
            /// <param name="Tag_Version">Tag version.</param>
            /// <param name="Modified_Date">Modified date.</param>
            public Task Npm_SetTagVersionAsync(int? Feed_Id, int? PackageName_Id, string Tag_Name, string Tag_Version, DateTime? Modified_Date = default)
            {
                // This matches the synchronous form, with the same five arguments in the same
                // order.
                return this.ExecuteNonQueryAsync
                (
                    "Npm_SetTagVersion",
                    ArgFactory.Npm_SetTagVersion(Feed_Id, PackageName_Id, Tag_Name, Tag_Version, Modified_Date)
                );
            }
        }
}
