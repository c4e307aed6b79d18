/*
 * Builds the parameter arrays passed to database calls for security, temporary files, package
 * versions, user configuration, user directories, users and variables, and declares holder classes
 * for calls that return several result sets. Each ArgFactory method takes typed arguments and
 * returns an array of GenericDbParameter with one entry per argument, in argument order. Each
 * entry carries an @-prefixed name, a DbType, a size, a direction and the value. ArgFactory is
 * private and nested in Context, so only Context members can request these arrays. The Outputs
 * classes hold one required list per result table, and most of them add a Deconstruct method so
 * callers can unpack the lists by position.
 */
#nullable enable
#pragma warning disable IDE1006 // Naming Styles
#pragma warning disable CS1591
// This is a generated file!
using System;
using System.Collections.Generic;
using System.Data;
using Privobex.Data;
using static Privobex.AlreFen.Data.Tables;

namespace Privobex.AlreFen.Data;

public static partial class DB
{
    public sealed partial class Context : AlreFenDatabaseContext
    {
        private static partial class ArgFactory
        {
            /// <summary>
            /// Builds seven parameters in argument order. Privilege_Id is the only InputOutput
            /// entry, so after execution element 0 holds whatever value the database wrote back.
            /// Principal_Name is a Unicode string capped at 255. The two code arguments are
            /// fixed-length ANSI values of size 1. A size of -1 is passed wherever no length
            /// applies, as for the Int32 ids.
            /// </summary>
            public static GenericDbParameter[] Security_AddPrivilege(int? Privilege_Id, string? Principal_Name, string? PrincipalType_Code, int? Role_Id, int? Feed_Id, int? FeedGroup_Id, string? PrivilegeType_Code)
            {
                // A new array is allocated on every call, so a caller that reads back output
                // values or edits entries never disturbs an array handed to another call.
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@Privilege_Id", DbType.Int32, -1, ParameterDirection.InputOutput, Privilege_Id),
                    new GenericDbParameter("@Principal_Name", DbType.String, 255, ParameterDirection.Input, Principal_Name),
                    new GenericDbParameter("@PrincipalType_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, PrincipalType_Code),
                    new GenericDbParameter("@Role_Id", DbType.Int32, -1, ParameterDirection.Input, Role_Id),
                    new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                    new GenericDbParameter("@FeedGroup_Id", DbType.Int32, -1, ParameterDirection.Input, FeedGroup_Id),
                    new GenericDbParameter("@PrivilegeType_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, PrivilegeType_Code),
                };
            }

            /// <summary>
            /// Role_Id goes first as InputOutput, so the value written back can be read from
            /// element 0. Role_Name is Unicode, capped at 50. Role_Description and Tasks_Csv are
            /// ANSI with size -1. Tasks_Csv is a single string passed through unchanged: nothing
            /// here splits or checks the list, so the caller must format it.
            /// </summary>
            public static GenericDbParameter[] Security_CreateOrUpdateRole(int? Role_Id, string? Role_Name, string? Role_Description, string? Tasks_Csv)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@Role_Id", DbType.Int32, -1, ParameterDirection.InputOutput, Role_Id),
                    new GenericDbParameter("@Role_Name", DbType.String, 50, ParameterDirection.Input, Role_Name),
                    new GenericDbParameter("@Role_Description", DbType.AnsiString, -1, ParameterDirection.Input, Role_Description),
                    new GenericDbParameter("@Tasks_Csv", DbType.AnsiString, -1, ParameterDirection.Input, Tasks_Csv),
                };
            }

            /// <summary>
            /// Role_Id is Input only, so nothing is read back from this array. A null argument
            /// becomes a null parameter value, with no check here.
            /// </summary>
            public static GenericDbParameter[] Security_DeleteRole(int? Role_Id)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@Role_Id", DbType.Int32, -1, ParameterDirection.Input, Role_Id),
                };
            }

            /// <summary>
            /// When the filter is omitted, PrincipalType_Code defaults to null, yet the array still
            /// holds its one entry. The call therefore always sends the parameter, with either a
            /// single-character code or null.
            /// </summary>
            public static GenericDbParameter[] Security_GetPrivileges(string? PrincipalType_Code = default)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@PrincipalType_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, PrincipalType_Code),
                };
            }

            /// <summary>
            /// Role_Id is optional and becomes null when omitted; the one-entry array is built the
            /// same way either way.
            /// </summary>
            public static GenericDbParameter[] Security_GetRoles(int? Role_Id = default)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@Role_Id", DbType.Int32, -1, ParameterDirection.Input, Role_Id),
                };
            }

            /// <summary>
            /// Builds the same one-entry shape as Security_GetRoles: an optional Int32 Role_Id sent
            /// as Input, null when omitted.
            /// </summary>
            public static GenericDbParameter[] Security_GetRoleTasks(int? Role_Id = default)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@Role_Id", DbType.Int32, -1, ParameterDirection.Input, Role_Id),
                };
            }

            /// <summary>
            /// Takes no arguments, so it returns the runtime's cached zero-length array instead of
            /// allocating. The same instance comes back on every call, which does no harm because a
            /// zero-length array has no elements to change.
            /// </summary>
            public static GenericDbParameter[] Security_GetTasks()
            {
                return Array.Empty<GenericDbParameter>();
            }

            /// <summary>
            /// Sends Privilege_Id as Input only, unlike Security_AddPrivilege, where the same name
            /// is InputOutput and read back.
            /// </summary>
            public static GenericDbParameter[] Security_RemovePrivilege(int? Privilege_Id)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@Privilege_Id", DbType.Int32, -1, ParameterDirection.Input, Privilege_Id),
                };
            }

            /// <summary>
            /// File_Name is declared non-nullable and is sent as a non-Unicode string of up to 250
            /// characters.
            /// </summary>
            public static GenericDbParameter[] TemporaryFiles_DeleteFile(string File_Name)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@File_Name", DbType.AnsiString, 250, ParameterDirection.Input, File_Name),
                };
            }

            /// <summary>
            /// File_Name is an optional filter; when omitted, the entry is still sent, with a null
            /// value and Unicode typing capped at 250.
            /// </summary>
            public static GenericDbParameter[] TemporaryFiles_GetFiles(string? File_Name = default)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@File_Name", DbType.String, 250, ParameterDirection.Input, File_Name),
                };
            }

            /// <summary>
            /// Content_Bytes is converted with ToSqlValue while the array is built, so any cost or
            /// failure of that conversion happens here rather than when the call runs. The binary
            /// entry uses size -1 because no length cap is given.
            /// </summary>
            public static GenericDbParameter[] TemporaryFiles_WriteFile(string File_Name, VarBinaryInput Content_Bytes)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@File_Name", DbType.String, 250, ParameterDirection.Input, File_Name),
                    new GenericDbParameter("@Content_Bytes", DbType.Binary, -1, ParameterDirection.Input, Content_Bytes.ToSqlValue()),
                };
            }

            /// <summary>
            /// All four entries are Input. The YNIndicator value is stored unchanged as the
            /// parameter value and typed as fixed-length ANSI with size -1, so any mapping to a
            /// stored character happens wherever GenericDbParameter values are consumed.
            /// </summary>
            public static GenericDbParameter[] Universal_CreateOrUpdatePackageVersion(int? Feed_Id, int? PackageVersion_Id, YNIndicator? Virtual_Indicator, DateTime? Constructed_Date)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                    new GenericDbParameter("@PackageVersion_Id", DbType.Int32, -1, ParameterDirection.Input, PackageVersion_Id),
                    new GenericDbParameter("@Virtual_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, Virtual_Indicator),
                    new GenericDbParameter("@Constructed_Date", DbType.DateTime, -1, ParameterDirection.Input, Constructed_Date),
                };
            }

            /// <summary>
            /// Only Feed_Id must be given. With StableOnly_Indicator and SearchTerm_Text omitted,
            /// the array still has three entries and the last two are null. SearchTerm_Text is
            /// ANSI, capped at 200.
            /// </summary>
            public static GenericDbParameter[] Universal_GetLatestPackageVersions(int? Feed_Id, YNIndicator? StableOnly_Indicator = default, string? SearchTerm_Text = default)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                    new GenericDbParameter("@StableOnly_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, StableOnly_Indicator),
                    new GenericDbParameter("@SearchTerm_Text", DbType.AnsiString, 200, ParameterDirection.Input, SearchTerm_Text),
                };
            }

            /// <summary>
            /// Package_Count is the last entry and the only InputOutput one. A caller can omit it,
            /// which sends null, and then read the value written back from element 2 after
            /// execution.
            /// </summary>
            public static GenericDbParameter[] Universal_GetPackageCount(int? Feed_Id, YNIndicator? IncludeVersions_Indicator, int? Package_Count = default)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                    new GenericDbParameter("@IncludeVersions_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, IncludeVersions_Indicator),
                    new GenericDbParameter("@Package_Count", DbType.Int32, -1, ParameterDirection.InputOutput, Package_Count),
                };
            }

            /// <summary>
            /// Feed_Id and PackageVersion_Id are positional. The five name parts are optional. For
            /// example, passing only a feed id and a version id yields seven entries, with elements
            /// 2 to 6 null. PackageType_Name is capped at 20 and the other text parts at 200, all
            /// ANSI.
            /// </summary>
            public static GenericDbParameter[] Universal_GetPackageVersion(int? Feed_Id, int? PackageVersion_Id, string? PackageType_Name = default, string? PackageGroup_Name = default, string? Package_Name = default, string? Package_Version = default, string? Qualifier_Text = default)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                    new GenericDbParameter("@PackageVersion_Id", DbType.Int32, -1, ParameterDirection.Input, PackageVersion_Id),
                    new GenericDbParameter("@PackageType_Name", DbType.AnsiString, 20, ParameterDirection.Input, PackageType_Name),
                    new GenericDbParameter("@PackageGroup_Name", DbType.AnsiString, 200, ParameterDirection.Input, PackageGroup_Name),
                    new GenericDbParameter("@Package_Name", DbType.AnsiString, 200, ParameterDirection.Input, Package_Name),
                    new GenericDbParameter("@Package_Version", DbType.AnsiString, 200, ParameterDirection.Input, Package_Version),
                    new GenericDbParameter("@Qualifier_Text", DbType.AnsiString, 200, ParameterDirection.Input, Qualifier_Text),
                };
            }

            /// <summary>
            /// Group_Name and Package_Name must be passed by position but may be null. Version_Text
            /// is optional. All three text entries are ANSI, capped at 200.
            /// </summary>
            public static GenericDbParameter[] Universal_GetPackageVersions(int? Feed_Id, string? Group_Name, string? Package_Name, string? Version_Text = default)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                    new GenericDbParameter("@Group_Name", DbType.AnsiString, 200, ParameterDirection.Input, Group_Name),
                    new GenericDbParameter("@Package_Name", DbType.AnsiString, 200, ParameterDirection.Input, Package_Name),
                    new GenericDbParameter("@Version_Text", DbType.AnsiString, 200, ParameterDirection.Input, Version_Text),
                };
            }

            /// <summary>
            /// Builds twenty entries in argument order. Qualifier_Text is the one non-nullable text
            /// argument. Package_Size and Download_Count are Int64, and Manifest_Bytes is converted
            /// with ToSqlValue as the array is built. PackageName_Id is last, optional and
            /// InputOutput, so element 19 can be read after execution.
            /// </summary>
            public static GenericDbParameter[] Universal_ImportPackageVersion(int? Feed_Id, string? PackageType_Name, string? PackageGroup_Name, string? Package_Name, string? Package_Version, string Qualifier_Text, DateTime? Published_Date, long? Package_Size, long? Download_Count, DateTime? LastDownloaded_Date, YNIndicator? Cached_Indicator, YNIndicator? Listed_Indicator, VarBinaryInput Manifest_Bytes, byte[]? Hash_MD5_Bytes, byte[]? Hash_SHA1_Bytes, byte[]? Hash_SHA256_Bytes, byte[]? Hash_SHA512_Bytes, YNIndicator? Virtual_Indicator, DateTime? Constructed_Date, int? PackageName_Id = default)
            {
                // The four hash entries use the digest length of each algorithm as their size: 16
                // bytes for MD5, 20 for SHA-1, 32 for SHA-256 and 64 for SHA-512. Each array is
                // passed as given, with no length check here, and each may be null.
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                    new GenericDbParameter("@PackageType_Name", DbType.AnsiString, 20, ParameterDirection.Input, PackageType_Name),
                    new GenericDbParameter("@PackageGroup_Name", DbType.AnsiString, 200, ParameterDirection.Input, PackageGroup_Name),
                    new GenericDbParameter("@Package_Name", DbType.AnsiString, 200, ParameterDirection.Input, Package_Name),
                    new GenericDbParameter("@Package_Version", DbType.AnsiString, 200, ParameterDirection.Input, Package_Version),
                    new GenericDbParameter("@Qualifier_Text", DbType.AnsiString, 200, ParameterDirection.Input, Qualifier_Text),
                    new GenericDbParameter("@Published_Date", DbType.DateTime, -1, ParameterDirection.Input, Published_Date),
                    new GenericDbParameter("@Package_Size", DbType.Int64, -1, ParameterDirection.Input, Package_Size),
                    new GenericDbParameter("@Download_Count", DbType.Int64, -1, ParameterDirection.Input, Download_Count),
                    new GenericDbParameter("@LastDownloaded_Date", DbType.DateTime, -1, ParameterDirection.Input, LastDownloaded_Date),
                    new GenericDbParameter("@Cached_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, Cached_Indicator),
                    new GenericDbParameter("@Listed_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, Listed_Indicator),
                    new GenericDbParameter("@Manifest_Bytes", DbType.Binary, -1, ParameterDirection.Input, Manifest_Bytes.ToSqlValue()),
                    new GenericDbParameter("@Hash_MD5_Bytes", DbType.Binary, 16, ParameterDirection.Input, Hash_MD5_Bytes),
                    new GenericDbParameter("@Hash_SHA1_Bytes", DbType.Binary, 20, ParameterDirection.Input, Hash_SHA1_Bytes),
                    new GenericDbParameter("@Hash_SHA256_Bytes", DbType.Binary, 32, ParameterDirection.Input, Hash_SHA256_Bytes),
                    new GenericDbParameter("@Hash_SHA512_Bytes", DbType.Binary, 64, ParameterDirection.Input, Hash_SHA512_Bytes),
                    new GenericDbParameter("@Virtual_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, Virtual_Indicator),
                    new GenericDbParameter("@Constructed_Date", DbType.DateTime, -1, ParameterDirection.Input, Constructed_Date),
                    new GenericDbParameter("@PackageName_Id", DbType.Int32, -1, ParameterDirection.InputOutput, PackageName_Id),
                };
            }

            /// <summary>
            /// Sends the same three names and types that Universal_CreateOrUpdatePackageVersion
            /// uses for its first, second and fourth entries, but without the Virtual_Indicator
            /// entry; all three are Input.
            /// </summary>
            public static GenericDbParameter[] Universal_SetConstructed(int? Feed_Id, int? PackageVersion_Id, DateTime? Constructed_Date)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                    new GenericDbParameter("@PackageVersion_Id", DbType.Int32, -1, ParameterDirection.Input, PackageVersion_Id),
                    new GenericDbParameter("@Constructed_Date", DbType.DateTime, -1, ParameterDirection.Input, Constructed_Date),
                };
            }

            /// <summary>
            /// User_Name is optional and is typed as Unicode capped at 255, the same typing the
            /// Users_ methods give User_Name.
            /// </summary>
            public static GenericDbParameter[] UserConfiguration_GetUserConfiguration(string? User_Name = default)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@User_Name", DbType.String, 255, ParameterDirection.Input, User_Name),
                };
            }

            /// <summary>
            /// The third entry, Value_Text, is InputOutput with size -1, so the value written back
            /// is read from element 2. Value_Text defaults to null, so callers usually pass only
            /// the user and key names.
            /// </summary>
            public static GenericDbParameter[] UserConfiguration_GetValue(string User_Name, string Key_Name, string? Value_Text = default)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@User_Name", DbType.String, 255, ParameterDirection.Input, User_Name),
                    new GenericDbParameter("@Key_Name", DbType.AnsiString, 250, ParameterDirection.Input, Key_Name),
                    new GenericDbParameter("@Value_Text", DbType.AnsiString, -1, ParameterDirection.InputOutput, Value_Text),
                };
            }

            /// <summary>
            /// Has the same three names and types as UserConfiguration_GetValue, but Value_Text is
            /// Input only here, so nothing is read back from this array.
            /// </summary>
            public static GenericDbParameter[] UserConfiguration_SetValue(string User_Name, string Key_Name, string? Value_Text = default)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@User_Name", DbType.String, 255, ParameterDirection.Input, User_Name),
                    new GenericDbParameter("@Key_Name", DbType.AnsiString, 250, ParameterDirection.Input, Key_Name),
                    new GenericDbParameter("@Value_Text", DbType.AnsiString, -1, ParameterDirection.Input, Value_Text),
                };
            }

            /// <summary>
            /// UserDirectory_Configuration is a non-nullable string typed as DbType.Xml, so the
            /// caller must supply the XML text. Enabled_Indicator and UserDirectory_Id are optional
            /// and null when omitted. UserDirectory_Id is last and InputOutput, so element 3 can be
            /// read after execution.
            /// </summary>
            public static GenericDbParameter[] UserDirectories_CreateOrUpdateDirectory(string UserDirectory_Name, string UserDirectory_Configuration, YNIndicator? Enabled_Indicator = default, int? UserDirectory_Id = default)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@UserDirectory_Name", DbType.String, 50, ParameterDirection.Input, UserDirectory_Name),
                    new GenericDbParameter("@UserDirectory_Configuration", DbType.Xml, -1, ParameterDirection.Input, UserDirectory_Configuration),
                    new GenericDbParameter("@Enabled_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, Enabled_Indicator),
                    new GenericDbParameter("@UserDirectory_Id", DbType.Int32, -1, ParameterDirection.InputOutput, UserDirectory_Id),
                };
            }

            /// <summary>
            /// Sends one Input id; null passes through as the value, with no check here.
            /// </summary>
            public static GenericDbParameter[] UserDirectories_DeleteDirectory(int? UserDirectory_Id)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@UserDirectory_Id", DbType.Int32, -1, ParameterDirection.Input, UserDirectory_Id),
                };
            }

            /// <summary>
            /// Has no arguments, so it returns the shared zero-length array from Array.Empty rather
            /// than allocating.
            /// </summary>
            public static GenericDbParameter[] UserDirectories_GetDirectories()
            {
                return Array.Empty<GenericDbParameter>();
            }

            /// <summary>
            /// Both entries are Input. Enabled_Indicator is a YNIndicator typed as fixed-length
            /// ANSI with size -1, as in the other methods that take an indicator.
            /// </summary>
            public static GenericDbParameter[] UserDirectories_SetEnabled(int? UserDirectory_Id, YNIndicator? Enabled_Indicator)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@UserDirectory_Id", DbType.Int32, -1, ParameterDirection.Input, UserDirectory_Id),
                    new GenericDbParameter("@Enabled_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, Enabled_Indicator),
                };
            }

            /// <summary>
            /// Group_Name is non-nullable and sent as Unicode, capped at 50.
            /// </summary>
            public static GenericDbParameter[] Users_CreateGroup(string Group_Name)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@Group_Name", DbType.String, 50, ParameterDirection.Input, Group_Name),
                };
            }

            /// <summary>
            /// Display_Name is Unicode, capped at 100. Email_Address is ANSI, capped at 250.
            /// Groups_Xml is a non-nullable string typed as DbType.Xml, so the group list travels
            /// as one XML value that the caller builds.
            /// </summary>
            public static GenericDbParameter[] Users_CreateOrUpdateUser(string User_Name, string? Display_Name, string? Email_Address, string Groups_Xml)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@User_Name", DbType.String, 255, ParameterDirection.Input, User_Name),
                    new GenericDbParameter("@Display_Name", DbType.String, 100, ParameterDirection.Input, Display_Name),
                    new GenericDbParameter("@Email_Address", DbType.AnsiString, 250, ParameterDirection.Input, Email_Address),
                    new GenericDbParameter("@Groups_Xml", DbType.Xml, -1, ParameterDirection.Input, Groups_Xml),
                };
            }

            /// <summary>
            /// Sends the same Unicode, 50-character Group_Name entry as Users_CreateGroup.
            /// </summary>
            public static GenericDbParameter[] Users_DeleteGroup(string Group_Name)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@Group_Name", DbType.String, 50, ParameterDirection.Input, Group_Name),
                };
            }

            /// <summary>
            /// User_Name is non-nullable here, unlike the optional filters in Users_GetUsers and
            /// Users_GetUserGroups.
            /// </summary>
            public static GenericDbParameter[] Users_DeleteUser(string User_Name)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@User_Name", DbType.String, 255, ParameterDirection.Input, User_Name),
                };
            }

            /// <summary>
            /// Has no arguments and returns the shared zero-length array.
            /// </summary>
            public static GenericDbParameter[] Users_GetGroups()
            {
                return Array.Empty<GenericDbParameter>();
            }

            /// <summary>
            /// Builds an array identical to the one Users_GetUsers builds: one optional Unicode
            /// User_Name capped at 255, null when omitted.
            /// </summary>
            public static GenericDbParameter[] Users_GetUserGroups(string? User_Name = default)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@User_Name", DbType.String, 255, ParameterDirection.Input, User_Name),
                };
            }

            public static GenericDbParameter[] Users_GetUsers(string? User_Name = default)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@User_Name", DbType.String, 255, ParameterDirection.Input, User_Name),
                };
            }

            /// <summary>
            /// Group_Name is non-nullable and typed as ANSI, capped at 50.
            /// </summary>
            public static GenericDbParameter[] Users_GetUsersInGroup(string Group_Name)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@Group_Name", DbType.AnsiString, 50, ParameterDirection.Input, Group_Name),
                };
            }

            /// <summary>
            /// Password_Bytes is non-nullable with size 20. Salt_Bytes may be null and has size 10.
            /// The arrays are passed as given, with no length check here.
            /// </summary>
            public static GenericDbParameter[] Users_SetPassword(string User_Name, byte[] Password_Bytes, byte[]? Salt_Bytes)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@User_Name", DbType.String, 255, ParameterDirection.Input, User_Name),
                    new GenericDbParameter("@Password_Bytes", DbType.Binary, 20, ParameterDirection.Input, Password_Bytes),
                    new GenericDbParameter("@Salt_Bytes", DbType.Binary, 10, ParameterDirection.Input, Salt_Bytes),
                };
            }

            /// <summary>
            /// Only the first three arguments must be given. For example, a call with just a name,
            /// a type code and a value yields seven entries, with elements 3 to 6 null.
            /// Variable_Value is converted with ToSqlValue as the array is built. Variable_Id is
            /// last and InputOutput, so the value written back is read from element 6.
            /// </summary>
            public static GenericDbParameter[] Variables_CreateOrUpdateVariable(string Variable_Name, string? ValueType_Code, VarBinaryInput Variable_Value, int? Feed_Id = default, YNIndicator? Sensitive_Indicator = default, YNIndicator? EvaluateVariables_Indicator = default, int? Variable_Id = default)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@Variable_Name", DbType.AnsiString, 50, ParameterDirection.Input, Variable_Name),
                    new GenericDbParameter("@ValueType_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, ValueType_Code),
                    new GenericDbParameter("@Variable_Value", DbType.Binary, -1, ParameterDirection.Input, Variable_Value.ToSqlValue()),
                    new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                    new GenericDbParameter("@Sensitive_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, Sensitive_Indicator),
                    new GenericDbParameter("@EvaluateVariables_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, EvaluateVariables_Indicator),
                    new GenericDbParameter("@Variable_Id", DbType.Int32, -1, ParameterDirection.InputOutput, Variable_Id),
                };
            }

            /// <summary>
            /// Sends one Input id; nothing is read back from this array.
            /// </summary>
            public static GenericDbParameter[] Variables_DeleteVariable(int? Variable_Id)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@Variable_Id", DbType.Int32, -1, ParameterDirection.Input, Variable_Id),
                };
            }

            /// <summary>
            /// Builds the same shape as Variables_DeleteVariable: one Int32 Variable_Id sent as
            /// Input.
            /// </summary>
            public static GenericDbParameter[] Variables_GetVariable(int? Variable_Id)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@Variable_Id", DbType.Int32, -1, ParameterDirection.Input, Variable_Id),
                };
            }

            /// <summary>
            /// Has no arguments and returns the shared zero-length array.
            /// </summary>
            public static GenericDbParameter[] Variables_GetVariables()
            {
                return Array.Empty<GenericDbParameter>();
            }

        }
    }

    public static partial class Outputs
    {
        public sealed partial class ApiKeys_GetApiKeys
        {
            /// <summary>
            /// A required init-only property: the object initializer that creates the result must
            /// set it, and it cannot be reassigned afterward.
            /// </summary>
            public required IList<Tables.ApiKeys> ApiKeys { get; init; }
            public required IList<Tables.ApiKeyTasks> ApiKeyTasks { get; init; }
            /// <summary>
            /// Lets a caller unpack a result with var (keys, tasks) = result. The outputs receive
            /// the same list references the properties hold, not copies, so changes made through
            /// them show in the result object.
            /// </summary>
            public void Deconstruct(out IList<Tables.ApiKeys> apiKeys, out IList<Tables.ApiKeyTasks> apiKeyTasks) => (apiKeys, apiKeyTasks) = (ApiKeys, ApiKeyTasks);
        }

        public sealed partial class Dashboards_GetDashboardInfo
        {
            /// <summary>
            /// Like the other Outputs lists, this property is required and init-only, so it is set
            /// once when the result is built.
            /// </summary>
            public required IList<Tables.DashboardPackages_Latest> DashboardPackages_Latest { get; init; }
            public required IList<Tables.DashboardFeeds> DashboardFeeds { get; init; }
            /// <summary>
            /// Unpacks the two lists in the order the properties are declared, handing out
            /// references rather than copies.
            /// </summary>
            public void Deconstruct(out IList<Tables.DashboardPackages_Latest> dashboardPackages_Latest, out IList<Tables.DashboardFeeds> dashboardFeeds) => (dashboardPackages_Latest, dashboardFeeds) = (DashboardPackages_Latest, DashboardFeeds);
        }

        public sealed partial class DockerImages_GetFeedSyncData
        {
            /// <summary>
            /// The four lists must all be set in the initializer; the Deconstruct below yields them
            /// in this declared order.
            /// </summary>
            public required IList<Tables.DockerRepositories_Slim> DockerRepositories_Slim { get; init; }
            public required IList<Tables.DockerImages_Slim> DockerImages_Slim { get; init; }
            public required IList<Tables.DockerRepositoryTags_Slim> DockerRepositoryTags_Slim { get; init; }
            public required IList<Tables.DockerBlobs> DockerBlobs { get; init; }
            /// <summary>
            /// Returns the four list references as they are, so the order of the out parameters
            /// must match the declared order of the properties for positional unpacking to line up.
            /// </summary>
            public void Deconstruct(out IList<Tables.DockerRepositories_Slim> dockerRepositories_Slim, out IList<Tables.DockerImages_Slim> dockerImages_Slim, out IList<Tables.DockerRepositoryTags_Slim> dockerRepositoryTags_Slim, out IList<Tables.DockerBlobs> dockerBlobs) => (dockerRepositories_Slim, dockerImages_Slim, dockerRepositoryTags_Slim, dockerBlobs) = (DockerRepositories_Slim, DockerImages_Slim, DockerRepositoryTags_Slim, DockerBlobs);
        }

        public sealed partial class DockerImages_GetPotentialBaseImages
        {
            /// <summary>
            /// Both lists are required, so a result cannot be built without setting each one.
            /// </summary>
            public required IList<Tables.DockerImages_PotentialBaseImages> DockerImages_PotentialBaseImages { get; init; }
            public required IList<Tables.DockerRepositoryTags_Extended> DockerRepositoryTags_Extended { get; init; }
            /// <summary>
            /// Hands out both list references in declared order, with no copying.
            /// </summary>
            public void Deconstruct(out IList<Tables.DockerImages_PotentialBaseImages> dockerImages_PotentialBaseImages, out IList<Tables.DockerRepositoryTags_Extended> dockerRepositoryTags_Extended) => (dockerImages_PotentialBaseImages, dockerRepositoryTags_Extended) = (DockerImages_PotentialBaseImages, DockerRepositoryTags_Extended);
        }

        public sealed partial class Legacy_GetNpmPackages
        {
            /// <summary>
            /// Three required lists; the Deconstruct below yields them in this order.
            /// </summary>
            public required IList<Tables.NpmPackages> NpmPackages { get; init; }
            public required IList<Tables.NpmPackageVersions> NpmPackageVersions { get; init; }
            public required IList<Tables.NpmPackageTags> NpmPackageTags { get; init; }
            /// <summary>
            /// Unpacks all three list references positionally, matching the property order above.
            /// </summary>
            public void Deconstruct(out IList<Tables.NpmPackages> npmPackages, out IList<Tables.NpmPackageVersions> npmPackageVersions, out IList<Tables.NpmPackageTags> npmPackageTags) => (npmPackages, npmPackageVersions, npmPackageTags) = (NpmPackages, NpmPackageVersions, NpmPackageTags);
        }

        public sealed partial class Legacy_GetNuGetPackages
        {
            /// <summary>
            /// The three lists are required and init-only; this class declares no Deconstruct, so
            /// callers read the lists through the properties.
            /// </summary>
            public required IList<Tables.NuGetPackagesV2> NuGetPackagesV2 { get; init; }
            public required IList<Tables.NuGetPackageVersionsV2> NuGetPackageVersionsV2 { get; init; }
            public required IList<Tables.NuGetPackageSymbolsV2> NuGetPackageSymbolsV2 { get; init; }
        }
    }
}
#pragma warning restore IDE1006 // Naming Styles
#pragma warning restore CS1591
