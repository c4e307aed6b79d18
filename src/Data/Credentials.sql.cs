/*
 * Packages the arguments for the credential create-or-update, delete, single-fetch and list calls
 * as arrays of named GenericDbParameter values. Each method is static and stateless and returns a
 * new array in the order of its own parameters, except the list call, which returns the shared
 * empty array. Name and type strings are sent unchanged. The only conversion is the yes/no
 * indicator string, which is cast to YNIndicator.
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
                /// Creates or updates a credential
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] Credentials_CreateOrUpdateCredential(
                    string Credential_Name,
                    string CredentialType_Name,
                    string Configuration_Xml,
                    string AllowFunctionAccess_Indicator,
                    int? Credential_Id = null)
                {
                    // Credential_Name is a Unicode String while CredentialType_Name is an
                    // AnsiString, both declared size 50, and neither length is checked here. A
                    // non-null AllowFunctionAccess_Indicator string goes through an explicit cast
                    // to YNIndicator while null stays null, so what that cast accepts decides
                    // which strings are valid. Credential_Id defaults to null and is InputOutput,
                    // so the procedure can write a value back for the caller to read after
                    // execution.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Credential_Name", System.Data.DbType.String, 50, System.Data.ParameterDirection.Input, Credential_Name),
                        new Privobex.Data.GenericDbParameter("@CredentialType_Name", System.Data.DbType.AnsiString, 50, System.Data.ParameterDirection.Input, CredentialType_Name),
                        new Privobex.Data.GenericDbParameter("@Configuration_Xml", System.Data.DbType.Xml, -1, System.Data.ParameterDirection.Input, Configuration_Xml),
                        new Privobex.Data.GenericDbParameter("@AllowFunctionAccess_Indicator", System.Data.DbType.AnsiStringFixedLength, 1, System.Data.ParameterDirection.Input, AllowFunctionAccess_Indicator is null ? null : (Privobex.Data.YNIndicator)AllowFunctionAccess_Indicator),
                        new Privobex.Data.GenericDbParameter("@Credential_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.InputOutput, Credential_Id)
                    };
                }

                /// <summary>
                /// Deletes a credential
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] Credentials_DeleteCredential(
                    int? Credential_Id)
                {
                    // A null Credential_Id is passed on unchanged; nothing here rejects it.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Credential_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Credential_Id)
                    };
                }

                /// <summary>
                /// Gets the specified credential
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] Credentials_GetCredential(
                    int? Credential_Id)
                {
                    // This builds the same single Int32 input as the delete builder; only the call
                    // the caller makes with the array tells the two apart.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Credential_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Credential_Id)
                    };
                }

                /// <summary>
                /// Gets all credentials
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] Credentials_GetCredentials()
                {
                    // The call takes no arguments, so Array.Empty returns a cached zero-length
                    // array instead of allocating a new one on each call.
                    return System.Array.Empty<Privobex.Data.GenericDbParameter>();
                }
            }
        }
    }
}
