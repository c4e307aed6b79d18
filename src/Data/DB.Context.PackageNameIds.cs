using System;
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
            /// Gets or creates a package name ID.
            /// </summary>
            /// <param name="PackageType_Name">Package Type Name.</param>
            /// <param name="PackageGroup_Name">PackageName_Group value.</param>
            /// <param name="Package_Name">Package_Name value.</param>
            /// <param name="CreateId_Indicator">CreateId_Indicator value.</param>
            /// <param name="PackageName_Id">The PackageName ID.</param>
            public int? PackageNameIds_GetOrCreatePackageNameId(string PackageType_Name, string PackageGroup_Name, string Package_Name, YNIndicator? CreateId_Indicator = default, int? PackageName_Id = default)
            {
                // The 4 is the zero-based position of PackageName_Id, the last argument, and the
                // returned scalar is that id. CreateId_Indicator and PackageName_Id both default
                // to null.
                return this.ExecuteScalar<int?>
                (
                    "PackageNameIds_GetOrCreatePackageNameId",
                    ArgFactory.PackageNameIds_GetOrCreatePackageNameId(PackageType_Name, PackageGroup_Name, Package_Name, CreateId_Indicator, PackageName_Id),
                    4
                );
            }
            /// <summary>
            /// Asynchronously gets or creates a package name ID.
            /// </summary>
            /// <param name="PackageType_Name">Package Type Name.</param>
            /// <param name="PackageGroup_Name">PackageName_Group value.</param>
            /// <param name="Package_Name">Package_Name value.</param>
            /// <param name="CreateId_Indicator">CreateId_Indicator value.</param>
            /// <param name="PackageName_Id">The PackageName ID.</param>
            public Task<int?> PackageNameIds_GetOrCreatePackageNameIdAsync(string PackageType_Name, string PackageGroup_Name, string Package_Name, YNIndicator? CreateId_Indicator = default, int? PackageName_Id = default)
            {
                // This uses the same procedure, arguments and position 4 as the synchronous form.
                return this.ExecuteScalarAsync<int?>
                (
                    "PackageNameIds_GetOrCreatePackageNameId",
                    ArgFactory.PackageNameIds_GetOrCreatePackageNameId(PackageType_Name, PackageGroup_Name, Package_Name, CreateId_Indicator, PackageName_Id),
                    4
                );
            }
        }
}
