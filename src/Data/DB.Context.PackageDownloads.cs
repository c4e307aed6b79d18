using System.Collections;
using System.Collections.Generic;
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
            /// Records a package download.
            /// </summary>
            /// <param name="Feed_Name">Feed name.</param>
            /// <param name="Package_Id">Package Id.</param>
            /// <param name="Version_Text">Package version.</param>
            /// <param name="User_Name">User name.</param>
            /// <param name="IP_Address">IP address.</param>
            /// <param name="UserAgent_Name">User agent.</param>
            public void PackageDownloads_AddDownload(string Feed_Name, string Package_Id, string Version_Text, string User_Name, string IP_Address, string UserAgent_Name)
            {
                // The download is recorded by feed name and package name rather than by ids. All
                // six strings are passed through without checks, and null is not rejected here.
                this.ExecuteNonQuery
                (
                    "PackageDownloads_AddDownload",
                    ArgFactory.PackageDownloads_AddDownload(Feed_Name, Package_Id, Version_Text, User_Name, IP_Address, UserAgent_Name)
                );
            }
            /// <summary>
            /// Asynchronously records a package download.
            /// </summary>
            /// <param name="Feed_Name">Feed name.</param>
            /// <param name="Package_Id">Package Id.</param>
            /// <param name="Version_Text">Package version.</param>
            /// <param name="User_Name">User name.</param>
            /// <param name="IP_Address">IP address.</param>
            /// <param name="UserAgent_Name">User agent.</param>
            public Task PackageDownloads_AddDownloadAsync(string Feed_Name, string Package_Id, string Version_Text, string User_Name, string IP_Address, string UserAgent_Name)
            {
                // This uses the same six arguments in the same order as the synchronous form.
                return this.ExecuteNonQueryAsync
                (
                    "PackageDownloads_AddDownload",
                    ArgFactory.PackageDownloads_AddDownload(Feed_Name, Package_Id, Version_Text, User_Name, IP_Address, UserAgent_Name)
                );
            }
            /// <summary>
            /// Deletes fake downloads of a package.
            /// </summary>
            /// <param name="Feed_Name">Feed name.</param>
            /// <param name="Package_Id">Package Id.</param>
            /// <param name="Version_Text">Package version.</param>
            public void PackageDownloads_DeleteFakeDownloads(string Feed_Name, string Package_Id, string Version_Text)
            {
                // The package is identified by feed name, package id and version text, which are
                // the same keys used when adding a download.
                this.ExecuteNonQuery
                (
                    "PackageDownloads_DeleteFakeDownloads",
                    ArgFactory.PackageDownloads_DeleteFakeDownloads(Feed_Name, Package_Id, Version_Text)
                );
            }
            /// <summary>
            /// Asynchronously deletes fake downloads of a package.
            /// </summary>
            /// <param name="Feed_Name">Feed name.</param>
            /// <param name="Package_Id">Package Id.</param>
            /// <param name="Version_Text">Package version.</param>
            public Task PackageDownloads_DeleteFakeDownloadsAsync(string Feed_Name, string Package_Id, string Version_Text)
            {
                // This matches the synchronous form.
                return this.ExecuteNonQueryAsync
                (
                    "PackageDownloads_DeleteFakeDownloads",
                    ArgFactory.PackageDownloads_DeleteFakeDownloads(Feed_Name, Package_Id, Version_Text)
                );
            }
            /// <summary>
            /// Returns downloads of a package.
            /// </summary>
            /// <param name="Feed_Name">Feed name.</param>
            /// <param name="Package_Id">Package Id.</param>
            /// <param name="Version_Text">Package version.</param>
            /// <param name="Downloads_Count">Number of downloads to return.</param>
            public IEnumerable<Tables.PackageDownloads> PackageDownloads_GetDownloads(string Feed_Name, string Package_Id, string Version_Text, int? Downloads_Count = default)
            {
                // Downloads_Count defaults to null and is passed through, so any limit for a null
                // value is left to the procedure.
                return this.EnumerateTable<Tables.PackageDownloads>
                (
                    "PackageDownloads_GetDownloads",
                    ArgFactory.PackageDownloads_GetDownloads(Feed_Name, Package_Id, Version_Text, Downloads_Count)
                );
            }
            /// <summary>
            /// Asynchronously returns downloads of a package.
            /// </summary>
            /// <param name="Feed_Name">Feed name.</param>
            /// <param name="Package_Id">Package Id.</param>
            /// <param name="Version_Text">Package version.</param>
            /// <param name="Downloads_Count">Number of downloads to return.</param>
            public Task<IList<Tables.PackageDownloads>> PackageDownloads_GetDownloadsAsync(string Feed_Name, string Package_Id, string Version_Text, int? Downloads_Count = default)
            {
                // The asynchronous form returns an IList, while the synchronous form returns an
                // IEnumerable.
                return this.ExecuteTableAsync<Tables.PackageDownloads>
                (
                    "PackageDownloads_GetDownloads",
                    ArgFactory.PackageDownloads_GetDownloads(Feed_Name, Package_Id, Version_Text, Downloads_Count)
                );
            }
        }
}
