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
            /// Creates an install instruction set.
            /// </summary>
            /// <param name="Feed_Id">Feed to create install instructions for.</param>
            /// <param name="PackageInstallInstruction_Name">The name to call the saved instructions.</param>
            /// <param name="PackageInstallInstruction_Instructions">The instruction string contents in JSON format.</param>
            /// <param name="PackageInstallInstruction_Id">Id of the instructions to modify (or null to create).</param>
            public int? Packages_CreateOrUpdateInstallInstructions(int? Feed_Id, string PackageInstallInstruction_Name = default, string PackageInstallInstruction_Instructions = default, int? PackageInstallInstruction_Id = default)
            {
                // The 3 is the zero-based position of PackageInstallInstruction_Id, and the
                // returned scalar is an id. Name and instructions default to null and are not
                // checked here.
                return this.ExecuteScalar<int?>
                (
                    "Packages_CreateOrUpdateInstallInstructions",
                    ArgFactory.Packages_CreateOrUpdateInstallInstructions(Feed_Id, PackageInstallInstruction_Name, PackageInstallInstruction_Instructions, PackageInstallInstruction_Id),
                    3
                );
            }
            /// <summary>
            /// Creates an install instruction set.
            /// </summary>
            /// <param name="Feed_Id">Feed to create install instructions for.</param>
            /// <param name="PackageInstallInstruction_Name">The name to call the saved instructions.</param>
            /// <param name="PackageInstallInstruction_Instructions">The instruction string contents in JSON format.</param>
            /// <param name="PackageInstallInstruction_Id">Id of the instructions to modify (or null to create).</param>
            public Task<int?> Packages_CreateOrUpdateInstallInstructionsAsync(int? Feed_Id, string PackageInstallInstruction_Name = default, string PackageInstallInstruction_Instructions = default, int? PackageInstallInstruction_Id = default)
            {
                // This uses the same position 3 and argument order as the synchronous form.
                return this.ExecuteScalarAsync<int?>
                (
                    "Packages_CreateOrUpdateInstallInstructions",
                    ArgFactory.Packages_CreateOrUpdateInstallInstructions(Feed_Id, PackageInstallInstruction_Name, PackageInstallInstruction_Instructions, PackageInstallInstruction_Id),
                    3
                );
            }
            /// <summary>
            /// Removes an installation instruction.
            /// </summary>
            /// <param name="PackageInstallInstruction_Id">Represents the PackageInstallInstruction_Id.</param>
            public void Packages_DeleteInstallInstruction(int? PackageInstallInstruction_Id)
            {
                // Only the id is passed, so the instruction is removed without reference to a
                // feed.
                this.ExecuteNonQuery
                (
                    "Packages_DeleteInstallInstruction",
                    ArgFactory.Packages_DeleteInstallInstruction(PackageInstallInstruction_Id)
                );
            }
        }
}
