/*
 * Supplies the empty argument list for AssessmentTypes_GetAssessmentTypes.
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
                public static Privobex.Data.GenericDbParameter[] AssessmentTypes_GetAssessmentTypes()
                {
                    // Array.Empty hands back one shared zero-length array instead of allocating a
                    // new one on each call.
                    return global::System.Array.Empty<Privobex.Data.GenericDbParameter>();
                }
            }
        }
    }
}
#pragma warning restore 1591
