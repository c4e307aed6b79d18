/*
 * Calls the stored procedure PgvcVulnerabilities_UpdateIndex. The static DB method forwards to
 * Context.Default, and the Context method runs the procedure as a non-query with the parameter
 * array that ArgFactory builds. Ecosystem_Name names the ecosystem being written. Entries_Table
 * and Packages_Table go to the procedure as table parameters. DeleteMissing_Indicator chooses
 * whether that ecosystem's advisories absent from Entries_Table are removed.
 */
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Privobex.Data;
using t = Privobex.AlreFen.Data.TableTypes;

#nullable enable

namespace Privobex.AlreFen.Data
{
    public static partial class DB
    {
        /// <summary>
        /// Writes the OSV advisories of one ecosystem (Vulnerabilities/OsvDownloader.cs); with DeleteMissing_Indicator,
        /// advisories of that ecosystem absent from Entries_Table are removed.
        /// </summary>
        public static Task PgvcVulnerabilities_UpdateIndexAsync<TPgvcIndexEntry, TPgvcIndexPackageEntry>(string Ecosystem_Name, IEnumerable<TPgvcIndexEntry> Entries_Table, IEnumerable<TPgvcIndexPackageEntry> Packages_Table, YNIndicator? DeleteMissing_Indicator) where TPgvcIndexEntry : t.IPgvcIndexEntry where TPgvcIndexPackageEntry : t.IPgvcIndexPackageEntry => Context.Default.PgvcVulnerabilities_UpdateIndexAsync(Ecosystem_Name, Entries_Table, Packages_Table, DeleteMissing_Indicator);

        public sealed partial class Context
        {
            /// <summary>
            /// The type parameters only constrain the row types; ArgFactory takes the sequences as
            /// plain IEnumerable and passes them on as they are.
            /// </summary>
            public Task PgvcVulnerabilities_UpdateIndexAsync<TPgvcIndexEntry, TPgvcIndexPackageEntry>(string Ecosystem_Name, IEnumerable<TPgvcIndexEntry> Entries_Table, IEnumerable<TPgvcIndexPackageEntry> Packages_Table, YNIndicator? DeleteMissing_Indicator) where TPgvcIndexEntry : t.IPgvcIndexEntry where TPgvcIndexPackageEntry : t.IPgvcIndexPackageEntry =>
                this.ExecuteNonQueryAsync("PgvcVulnerabilities_UpdateIndex", ArgFactory.PgvcVulnerabilities_UpdateIndex(Ecosystem_Name, Entries_Table, Packages_Table, DeleteMissing_Indicator));

            private static partial class ArgFactory
            {
                /// <summary>
                /// Ecosystem_Name is sent as ANSI text of at most 50 characters, and
                /// DeleteMissing_Indicator as a fixed one-character value.
                /// </summary>
                public static GenericDbParameter[] PgvcVulnerabilities_UpdateIndex(
                    string Ecosystem_Name,
                    System.Collections.IEnumerable Entries_Table,
                    System.Collections.IEnumerable Packages_Table,
                    YNIndicator? DeleteMissing_Indicator
                ) {
                    // The parameter names must match the procedure's own; both table parameters
                    // are built without explicit type or size.
                    return
                    [
                        new GenericDbParameter("@Ecosystem_Name", DbType.AnsiString, 50, ParameterDirection.Input, Ecosystem_Name),
                        new GenericDbParameter("@Entries_Table", Entries_Table),
                        new GenericDbParameter("@Packages_Table", Packages_Table),
                        new GenericDbParameter("@DeleteMissing_Indicator", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, DeleteMissing_Indicator)
                    ];
                }
            }
        }
    }
}
