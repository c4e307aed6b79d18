/*
 * Builds the seven input arguments for AssessmentTypes_CreateOrUpdateAssessmentType: name,
 * download flag, expiration days, severity, color, range text and id.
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
                /// Only AssessmentType_Id is optional, and its default is an empty
                /// Nullable&lt;int&gt;, which boxes to null. Unlike the ApiKey and asset
                /// create-or-update calls, this id is plain Input, so no value comes back through
                /// it.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] AssessmentTypes_CreateOrUpdateAssessmentType(string AssessmentType_Name, System.Nullable<Privobex.Data.YNIndicator> BlockDownload_Indicator, System.Nullable<int> Expiration_Days, string Severity_Code, System.Nullable<int> Custom_Color, string AutoAssess_CVSS_Range, System.Nullable<int> AssessmentType_Id = default)
                {
                    // Severity_Code is fixed-length ANSI with size 1, so a single character is
                    // expected. BlockDownload_Indicator hands over its YNIndicator value as is,
                    // typed fixed-length ANSI with size -1. Custom_Color goes as an Int32.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@AssessmentType_Name", System.Data.DbType.String, 200, System.Data.ParameterDirection.Input, AssessmentType_Name),
                        new Privobex.Data.GenericDbParameter("@BlockDownload_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, System.Data.ParameterDirection.Input, BlockDownload_Indicator),
                        new Privobex.Data.GenericDbParameter("@Expiration_Days", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Expiration_Days),
                        new Privobex.Data.GenericDbParameter("@Severity_Code", System.Data.DbType.AnsiStringFixedLength, 1, System.Data.ParameterDirection.Input, Severity_Code),
                        new Privobex.Data.GenericDbParameter("@Custom_Color", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Custom_Color),
                        new Privobex.Data.GenericDbParameter("@AutoAssess_CVSS_Range", System.Data.DbType.AnsiString, 20, System.Data.ParameterDirection.Input, AutoAssess_CVSS_Range),
                        new Privobex.Data.GenericDbParameter("@AssessmentType_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, AssessmentType_Id)
                    };
                }
            }
        }
    }
}
#pragma warning restore 1591
