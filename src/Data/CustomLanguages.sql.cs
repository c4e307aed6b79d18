/*
 * Packages the arguments for the custom language create-or-update, delete, single-fetch and list
 * calls into arrays of named parameters. The methods are static and keep no state. The
 * create-or-update call carries the language definition as XML text and exposes its id through an
 * InputOutput parameter, so a value can come back to the caller.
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
                /// Creates or updates a custom language
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] CustomLanguages_CreateOrUpdateLanguage(
                    string Culture_Name,
                    string Language_Name,
                    Privobex.Data.YNIndicator? Active_Indicator,
                    string CustomLanguage_Xml,
                    int? CustomLanguage_Id = null)
                {
                    // Unlike the credential indicator, Active_Indicator already arrives as a
                    // nullable YNIndicator and is passed without conversion, declared with size -1
                    // instead of 1. Culture_Name is an AnsiString of size 50 and Language_Name is
                    // Unicode of size 100. CustomLanguage_Id defaults to null and, because it is
                    // InputOutput, can carry a value back from the procedure.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Culture_Name", System.Data.DbType.AnsiString, 50, System.Data.ParameterDirection.Input, Culture_Name),
                        new Privobex.Data.GenericDbParameter("@Language_Name", System.Data.DbType.String, 100, System.Data.ParameterDirection.Input, Language_Name),
                        new Privobex.Data.GenericDbParameter("@Active_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, System.Data.ParameterDirection.Input, Active_Indicator),
                        new Privobex.Data.GenericDbParameter("@CustomLanguage_Xml", System.Data.DbType.Xml, -1, System.Data.ParameterDirection.Input, CustomLanguage_Xml),
                        new Privobex.Data.GenericDbParameter("@CustomLanguage_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.InputOutput, CustomLanguage_Id)
                    };
                }

                /// <summary>
                /// Deletes the specified custom language
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] CustomLanguages_DeleteLanguage(
                    int? CustomLanguage_Id)
                {
                    // Only the id is sent, and a null id is not rejected here.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@CustomLanguage_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, CustomLanguage_Id)
                    };
                }

                /// <summary>
                /// Retrieves the specified custom language
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] CustomLanguages_GetLanguage(
                    int? CustomLanguage_Id)
                {
                    // This is built the same way as the delete array, with a single Int32 input id
                    // that is passed as given.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@CustomLanguage_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, CustomLanguage_Id)
                    };
                }

                /// <summary>
                /// Retrieves custom languages
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] CustomLanguages_GetLanguages()
                {
                    // The list call takes no arguments, so the shared zero-length array is
                    // returned.
                    return System.Array.Empty<Privobex.Data.GenericDbParameter>();
                }
            }
        }
    }
}
