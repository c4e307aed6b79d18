/*
 * Wraps one assessment type id for AssessmentTypes_DeleteAssessmentType in a one-element
 * GenericDbParameter array.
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
                /// <summary>
                /// The id must be passed at the C# level, but it may be an empty
                /// Nullable&lt;int&gt;, which is then sent as null.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] AssessmentTypes_DeleteAssessmentType(System.Nullable<int> AssessmentType_Id)
                {
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@AssessmentType_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, AssessmentType_Id)
                    };
                }
            }
        }
    }
}
#pragma warning restore 1591
