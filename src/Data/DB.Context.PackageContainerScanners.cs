using System;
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
            /// Creates or updates a package container scanner.
            /// </summary>
            /// <param name="Configuration_Xml">Scanner configuration.</param>
            /// <param name="PackageContainerScanner_Id">Id of the scanner to modify (or null to create).</param>
            public int? PackageContainerScanners_CreateOrUpdateScanner(string Configuration_Xml, int? PackageContainerScanner_Id = default)
            {
                // The 1 is the zero-based position of PackageContainerScanner_Id, the second
                // argument. It must move with that parameter.
                return this.ExecuteScalar<int?>
                (
                    "PackageContainerScanners_CreateOrUpdateScanner",
                    ArgFactory.PackageContainerScanners_CreateOrUpdateScanner(Configuration_Xml, PackageContainerScanner_Id),
                    1
                );
            }
            /// <summary>
            /// Asynchronously creates or updates a package container scanner.
            /// </summary>
            /// <param name="Configuration_Xml">Scanner configuration.</param>
            /// <param name="PackageContainerScanner_Id">Id of the scanner to modify (or null to create).</param>
            public Task<int?> PackageContainerScanners_CreateOrUpdateScannerAsync(string Configuration_Xml, int? PackageContainerScanner_Id = default)
            {
                // This uses the same procedure, arguments and position 1 as the synchronous form.
                return this.ExecuteScalarAsync<int?>
                (
                    "PackageContainerScanners_CreateOrUpdateScanner",
                    ArgFactory.PackageContainerScanners_CreateOrUpdateScanner(Configuration_Xml, PackageContainerScanner_Id),
                    1
                );
            }
            /// <summary>
            /// Deletes a package container scanner.
            /// </summary>
            /// <param name="PackageContainerScanner_Id">Id of the scanner to delete.</param>
            public void PackageContainerScanners_DeleteScanner(int? PackageContainerScanner_Id)
            {
                // Nothing is returned, so callers cannot tell from this call whether the scanner
                // existed.
                this.ExecuteNonQuery
                (
                    "PackageContainerScanners_DeleteScanner",
                    ArgFactory.PackageContainerScanners_DeleteScanner(PackageContainerScanner_Id)
                );
            }
            /// <summary>
            /// Asynchronously deletes a package container scanner.
            /// </summary>
            /// <param name="PackageContainerScanner_Id">Id of the scanner to delete.</param>
            public Task PackageContainerScanners_DeleteScannerAsync(int? PackageContainerScanner_Id)
            {
                // This matches the synchronous delete.
                return this.ExecuteNonQueryAsync
                (
                    "PackageContainerScanners_DeleteScanner",
                    ArgFactory.PackageContainerScanners_DeleteScanner(PackageContainerScanner_Id)
                );
            }
            /// <summary>
            /// Returns package container scanners.
            /// </summary>
            /// <param name="Feed_Id">Feed_Id to filter by (may be null).</param>
            public IEnumerable<Tables.PackageContainerScanners> PackageContainerScanners_GetScanners(int? Feed_Id = default)
            {
                // Feed_Id defaults to null and is passed through unchanged, so any meaning of a
                // null value is left to the procedure.
                return this.EnumerateTable<Tables.PackageContainerScanners>
                (
                    "PackageContainerScanners_GetScanners",
                    ArgFactory.PackageContainerScanners_GetScanners(Feed_Id)
                );
            }
            /// <summary>
            /// Asynchronously returns package container scanners.
            /// </summary>
            /// <param name="Feed_Id">Feed_Id to filter by (may be null).</param>
            public Task<IList<Tables.PackageContainerScanners>> PackageContainerScanners_GetScannersAsync(int? Feed_Id = default)
            {
                // The asynchronous form returns an IList, while the synchronous form returns an
                // IEnumerable.
                return this.ExecuteTableAsync<Tables.PackageContainerScanners>
                (
                    "PackageContainerScanners_GetScanners",
                    ArgFactory.PackageContainerScanners_GetScanners(Feed_Id)
                );
            }
            /// <summary>
            /// Updates the last scan information of a scanner.
            /// </summary>
            /// <param name="PackageContainerScanner_Id">Id of the scanner.</param>
            /// <param name="LastScan_Date">Date of the last scan.</param>
            /// <param name="LastScan_Status">Status of the last scan.</param>
            /// <param name="LastScan_Error_Text">Error text of the last scan.</param>
            public void PackageContainerScanners_UpdateScanInfo(int? PackageContainerScanner_Id, DateTime? LastScan_Date, string LastScan_Status, string LastScan_Error_Text)
            {
                // The status and error text are plain strings, and LastScan_Date is nullable. All
                // of them are passed through without checks.
                this.ExecuteNonQuery
                (
                    "PackageContainerScanners_UpdateScanInfo",
                    ArgFactory.PackageContainerScanners_UpdateScanInfo(PackageContainerScanner_Id, LastScan_Date, LastScan_Status, LastScan_Error_Text)
                );
            }
            /// <summary>
            /// Asynchronously updates the last scan information of a scanner.
            /// </summary>
            /// <param name="PackageContainerScanner_Id">Id of the scanner.</param>
            /// <param name="LastScan_Date">Date of the last scan.</param>
            /// <param name="LastScan_Status">Status of the last scan.</param>
            /// <param name="LastScan_Error_Text">Error text of the last scan.</param>
            public Task PackageContainerScanners_UpdateScanInfoAsync(int? PackageContainerScanner_Id, DateTime? LastScan_Date, string LastScan_Status, string LastScan_Error_Text)
            {
                // This uses the same four arguments in the same order as the synchronous form.
                return this.ExecuteNonQueryAsync
                (
                    "PackageContainerScanners_UpdateScanInfo",
                    ArgFactory.PackageContainerScanners_UpdateScanInfo(PackageContainerScanner_Id, LastScan_Date, LastScan_Status, LastScan_Error_Text)
                );
            }
        }
}
