/*
 * Provides the parameter arrays for the database information and statistics update calls, neither
 * of which takes arguments.
 */
namespace Privobex.AlreFen.Data
{
    using Privobex.Data;
    using System;

    partial class DB
    {
        partial class Context
        {
            private static partial class ArgFactory
            {
                /// <summary>
                /// Gets database information
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] Database_GetInfo()
                {
                    // Array.Empty returns one cached instance, so nothing is allocated per call.
                    return System.Array.Empty<Privobex.Data.GenericDbParameter>();
                }

                /// <summary>
                /// Updates statistics
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] Database_UpdateStats()
                {
                    // This returns the same shared empty array as the info call.
                    return System.Array.Empty<Privobex.Data.GenericDbParameter>();
                }
            }
        }
    }
}
