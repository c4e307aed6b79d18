/*
 * Supplies the empty argument list for ApiKeys_GetApiKeys, which takes no arguments.
 */
#pragma warning disable 1591

namespace Privobex.AlreFen.Data
{
    public static partial class DB
    {
        public sealed partial class Context
        {
            private static partial class ArgFactory
            {
                public static Privobex.Data.GenericDbParameter[] ApiKeys_GetApiKeys()
                {
                    // Array.Empty returns one shared zero-length array, so no new array is
                    // allocated per call.
                    return global::System.Array.Empty<Privobex.Data.GenericDbParameter>();
                }
            }
        }
    }
}
#pragma warning restore 1591
