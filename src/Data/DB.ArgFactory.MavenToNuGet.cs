using Privobex.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Privobex.AlreFen.Data
{
    /// <summary>
    /// Contains wrapper class to call database stored procedures.
    /// </summary>
    public static partial class DB
    {
        /// <summary>
        /// Provides methods to invoke SQL stored procedures.
        /// </summary>
        public sealed partial class Context : AlreFenDatabaseContext
        {
            /// <summary>
            /// Contains methods that create arrays of GenericDbParameter objects for each stored procedure parameter.
            /// </summary>
            private static partial class ArgFactory
            {
                /// <summary>
                /// Creates the @Feed_Id, @PackageGroup_Name parameters that are then passed to the <see cref="Maven_FindPackageVersionsByGroup"/> stored procedure.
                /// </summary>
                /// <param name="Feed_Id">Value of the @Feed_Id parameter.</param>
                /// <param name="PackageGroup_Name">Value of the @PackageGroup_Name parameter.</param>
                /// <returns>Array of GenericDbParameter objects.</returns>
                public static Privobex.Data.GenericDbParameter[] Maven_FindPackageVersionsByGroup(global::System.Nullable<global::System.Int32> Feed_Id, global::System.String PackageGroup_Name)
                {
                    // Both values are required. @PackageGroup_Name is ANSI with a limit of 200
                    // characters. @Feed_Id is a nullable Int32 sent with size -1, the same as
                    // every Int32 parameter in this class.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@PackageGroup_Name", global::System.Data.DbType.AnsiString, 200, global::System.Data.ParameterDirection.Input, PackageGroup_Name)
                    };
                }

                /// <summary>
                /// Creates the @Feed_Id, @StableOnly_Indicator, @SearchTerm_Text parameters that are then passed to the <see cref="Maven_GetLatestPackageVersions"/> stored procedure.
                /// </summary>
                /// <param name="Feed_Id">Value of the @Feed_Id parameter.</param>
                /// <param name="StableOnly_Indicator">Value of the @StableOnly_Indicator parameter.</param>
                /// <param name="SearchTerm_Text">Value of the @SearchTerm_Text parameter.</param>
                /// <returns>Array of GenericDbParameter objects.</returns>
                public static Privobex.Data.GenericDbParameter[] Maven_GetLatestPackageVersions(global::System.Nullable<global::System.Int32> Feed_Id, global::System.Nullable<Privobex.Data.YNIndicator> StableOnly_Indicator = default(global::System.Nullable<Privobex.Data.YNIndicator>), global::System.String SearchTerm_Text = null)
                {
                    // StableOnly_Indicator and SearchTerm_Text are optional and default to null.
                    // @StableOnly_Indicator is a nullable YNIndicator sent as fixed-length ANSI
                    // with size -1. @SearchTerm_Text is ANSI with a limit of 200 characters.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@StableOnly_Indicator", global::System.Data.DbType.AnsiStringFixedLength, -1, global::System.Data.ParameterDirection.Input, StableOnly_Indicator),
                        new Privobex.Data.GenericDbParameter("@SearchTerm_Text", global::System.Data.DbType.AnsiString, 200, global::System.Data.ParameterDirection.Input, SearchTerm_Text)
                    };
                }

                /// <summary>
                /// Creates the @Feed_Id, @PackageVersion_Id, @PackageType_Name, @PackageGroup_Name, @Package_Name, @Package_Version, @Qualifier_Text parameters that are then passed to the <see cref="Maven_GetPackageVersion"/> stored procedure.
                /// </summary>
                /// <param name="Feed_Id">Value of the @Feed_Id parameter.</param>
                /// <param name="PackageVersion_Id">Value of the @PackageVersion_Id parameter.</param>
                /// <param name="PackageType_Name">Value of the @PackageType_Name parameter.</param>
                /// <param name="PackageGroup_Name">Value of the @PackageGroup_Name parameter.</param>
                /// <param name="Package_Name">Value of the @Package_Name parameter.</param>
                /// <param name="Package_Version">Value of the @Package_Version parameter.</param>
                /// <param name="Qualifier_Text">Value of the @Qualifier_Text parameter.</param>
                /// <returns>Array of GenericDbParameter objects.</returns>
                public static Privobex.Data.GenericDbParameter[] Maven_GetPackageVersion(global::System.Nullable<global::System.Int32> Feed_Id, global::System.Nullable<global::System.Int32> PackageVersion_Id, global::System.String PackageType_Name = null, global::System.String PackageGroup_Name = null, global::System.String Package_Name = null, global::System.String Package_Version = null, global::System.String Qualifier_Text = null)
                {
                    // Only Feed_Id and PackageVersion_Id are required; the five name and version
                    // parts default to null. @PackageType_Name has a limit of 20 characters; the
                    // other text parameters have a limit of 200. All text parameters are ANSI
                    // (DbType.AnsiString), not Unicode.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@PackageVersion_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, PackageVersion_Id),
                        new Privobex.Data.GenericDbParameter("@PackageType_Name", global::System.Data.DbType.AnsiString, 20, global::System.Data.ParameterDirection.Input, PackageType_Name),
                        new Privobex.Data.GenericDbParameter("@PackageGroup_Name", global::System.Data.DbType.AnsiString, 200, global::System.Data.ParameterDirection.Input, PackageGroup_Name),
                        new Privobex.Data.GenericDbParameter("@Package_Name", global::System.Data.DbType.AnsiString, 200, global::System.Data.ParameterDirection.Input, Package_Name),
                        new Privobex.Data.GenericDbParameter("@Package_Version", global::System.Data.DbType.AnsiString, 200, global::System.Data.ParameterDirection.Input, Package_Version),
                        new Privobex.Data.GenericDbParameter("@Qualifier_Text", global::System.Data.DbType.AnsiString, 200, global::System.Data.ParameterDirection.Input, Qualifier_Text)
                    };
                }

                /// <summary>
                /// Creates the @Feed_Id, @PackageName_Id, @PackageType_Name, @PackageGroup_Name, @Package_Name parameters that are then passed to the <see cref="Maven_GetPackageVersions"/> stored procedure.
                /// </summary>
                /// <param name="Feed_Id">Value of the @Feed_Id parameter.</param>
                /// <param name="PackageName_Id">Value of the @PackageName_Id parameter.</param>
                /// <param name="PackageType_Name">Value of the @PackageType_Name parameter.</param>
                /// <param name="PackageGroup_Name">Value of the @PackageGroup_Name parameter.</param>
                /// <param name="Package_Name">Value of the @Package_Name parameter.</param>
                /// <returns>Array of GenericDbParameter objects.</returns>
                public static Privobex.Data.GenericDbParameter[] Maven_GetPackageVersions(global::System.Nullable<global::System.Int32> Feed_Id, global::System.Nullable<global::System.Int32> PackageName_Id = default(global::System.Nullable<global::System.Int32>), global::System.String PackageType_Name = null, global::System.String PackageGroup_Name = null, global::System.String Package_Name = null)
                {
                    // PackageName_Id and the three name parameters are optional and default to
                    // null. @PackageType_Name has a limit of 20 characters; the group and package
                    // names have a limit of 200.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@PackageName_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, PackageName_Id),
                        new Privobex.Data.GenericDbParameter("@PackageType_Name", global::System.Data.DbType.AnsiString, 20, global::System.Data.ParameterDirection.Input, PackageType_Name),
                        new Privobex.Data.GenericDbParameter("@PackageGroup_Name", global::System.Data.DbType.AnsiString, 200, global::System.Data.ParameterDirection.Input, PackageGroup_Name),
                        new Privobex.Data.GenericDbParameter("@Package_Name", global::System.Data.DbType.AnsiString, 200, global::System.Data.ParameterDirection.Input, Package_Name)
                    };
                }

                /// <summary>
                /// Creates the @Feed_Id, @PackageName_Id, @Release_Version parameters that are then passed to the <see cref="Maven_GetReleaseVersion"/> stored procedure.
                /// </summary>
                /// <param name="Feed_Id">Value of the @Feed_Id parameter.</param>
                /// <param name="PackageName_Id">Value of the @PackageName_Id parameter.</param>
                /// <param name="Release_Version">Value of the @Release_Version parameter.</param>
                /// <returns>Array of GenericDbParameter objects.</returns>
                public static Privobex.Data.GenericDbParameter[] Maven_GetReleaseVersion(global::System.Nullable<global::System.Int32> Feed_Id, global::System.Nullable<global::System.Int32> PackageName_Id, global::System.String Release_Version = null)
                {
                    // @Release_Version is the only InputOutput parameter here. The value passed in
                    // is sent to the procedure, and the procedure's result is read back from the
                    // same parameter after the call. Callers that only want the stored value may
                    // leave Release_Version null. Keep its size at 200: a returned value longer
                    // than the declared size can be cut short.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@PackageName_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, PackageName_Id),
                        new Privobex.Data.GenericDbParameter("@Release_Version", global::System.Data.DbType.AnsiString, 200, global::System.Data.ParameterDirection.InputOutput, Release_Version)
                    };
                }

                /// <summary>
                /// Creates the @Feed_Id, @PackageName_Id, @Release_Version parameters that are then passed to the <see cref="Maven_SetReleaseVersion"/> stored procedure.
                /// </summary>
                /// <param name="Feed_Id">Value of the @Feed_Id parameter.</param>
                /// <param name="PackageName_Id">Value of the @PackageName_Id parameter.</param>
                /// <param name="Release_Version">Value of the @Release_Version parameter.</param>
                /// <returns>Array of GenericDbParameter objects.</returns>
                public static Privobex.Data.GenericDbParameter[] Maven_SetReleaseVersion(global::System.Nullable<global::System.Int32> Feed_Id, global::System.Nullable<global::System.Int32> PackageName_Id, global::System.String Release_Version)
                {
                    // Unlike Maven_GetReleaseVersion, @Release_Version is Input only here, so
                    // nothing is read back after the call. Release_Version has no default and must
                    // be passed, even when it is null.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@PackageName_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, PackageName_Id),
                        new Privobex.Data.GenericDbParameter("@Release_Version", global::System.Data.DbType.AnsiString, 200, global::System.Data.ParameterDirection.Input, Release_Version)
                    };
                }

                /// <summary>
                /// Creates the @Feed_Id, @GroupId_Text, @ArtifactId_Text, @Version_Text, @File_Type, @FileName_Text, @File_SHA1_Bytes, @File_SHA256_Bytes, @File_SHA512_Bytes, @File_MD5_Bytes, @File_Size, @Updated_Date, @Cached_Indicator, @Name_Text, @Description_Text, @LatestVersion_Text parameters that are then passed to the <see cref="MavenArtifacts_CreateOrUpdateArtifact"/> stored procedure.
                /// </summary>
                /// <param name="Feed_Id">Value of the @Feed_Id parameter.</param>
                /// <param name="GroupId_Text">Value of the @GroupId_Text parameter.</param>
                /// <param name="ArtifactId_Text">Value of the @ArtifactId_Text parameter.</param>
                /// <param name="Version_Text">Value of the @Version_Text parameter.</param>
                /// <param name="File_Type">Value of the @File_Type parameter.</param>
                /// <param name="FileName_Text">Value of the @FileName_Text parameter.</param>
                /// <param name="File_SHA1_Bytes">Value of the @File_SHA1_Bytes parameter.</param>
                /// <param name="File_SHA256_Bytes">Value of the @File_SHA256_Bytes parameter.</param>
                /// <param name="File_SHA512_Bytes">Value of the @File_SHA512_Bytes parameter.</param>
                /// <param name="File_MD5_Bytes">Value of the @File_MD5_Bytes parameter.</param>
                /// <param name="File_Size">Value of the @File_Size parameter.</param>
                /// <param name="Updated_Date">Value of the @Updated_Date parameter.</param>
                /// <param name="Cached_Indicator">Value of the @Cached_Indicator parameter.</param>
                /// <param name="Name_Text">Value of the @Name_Text parameter.</param>
                /// <param name="Description_Text">Value of the @Description_Text parameter.</param>
                /// <param name="LatestVersion_Text">Value of the @LatestVersion_Text parameter.</param>
                /// <returns>Array of GenericDbParameter objects.</returns>
                public static Privobex.Data.GenericDbParameter[] MavenArtifacts_CreateOrUpdateArtifact(global::System.Nullable<global::System.Int32> Feed_Id, global::System.String GroupId_Text, global::System.String ArtifactId_Text, global::System.String Version_Text, global::System.String File_Type, global::System.String FileName_Text, byte[] File_SHA1_Bytes, byte[] File_SHA256_Bytes, byte[] File_SHA512_Bytes, byte[] File_MD5_Bytes, global::System.Nullable<global::System.Int64> File_Size, global::System.Nullable<global::System.DateTime> Updated_Date, global::System.Nullable<Privobex.Data.YNIndicator> Cached_Indicator, global::System.String Name_Text, Privobex.Data.VarBinaryInput Description_Text, global::System.String LatestVersion_Text)
                {
                    // This array mixes Unicode (DbType.String) text parameters with binary and
                    // numeric ones. Each text size is a character limit: 200 for group, version
                    // and latest version, 100 for artifact id and file name, 50 for file type and
                    // name. The hash parameters are Binary with explicit sizes, 20 for SHA-1, 32
                    // for SHA-256, 64 for SHA-512 and 16 for MD5. @Description_Text is sent as Binary with size -1
                    // through ToSqlValue(), so that value is not capped here. @File_Size is Int64,
                    // so sizes above Int32.MaxValue (2,147,483,647) fit. Every entry is Input;
                    // nothing is read back.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@GroupId_Text", global::System.Data.DbType.String, 200, global::System.Data.ParameterDirection.Input, GroupId_Text),
                        new Privobex.Data.GenericDbParameter("@ArtifactId_Text", global::System.Data.DbType.String, 100, global::System.Data.ParameterDirection.Input, ArtifactId_Text),
                        new Privobex.Data.GenericDbParameter("@Version_Text", global::System.Data.DbType.String, 200, global::System.Data.ParameterDirection.Input, Version_Text),
                        new Privobex.Data.GenericDbParameter("@File_Type", global::System.Data.DbType.String, 50, global::System.Data.ParameterDirection.Input, File_Type),
                        new Privobex.Data.GenericDbParameter("@FileName_Text", global::System.Data.DbType.String, 100, global::System.Data.ParameterDirection.Input, FileName_Text),
                        new Privobex.Data.GenericDbParameter("@File_SHA1_Bytes", global::System.Data.DbType.Binary, 20, global::System.Data.ParameterDirection.Input, File_SHA1_Bytes),
                        new Privobex.Data.GenericDbParameter("@File_SHA256_Bytes", global::System.Data.DbType.Binary, 32, global::System.Data.ParameterDirection.Input, File_SHA256_Bytes),
                        new Privobex.Data.GenericDbParameter("@File_SHA512_Bytes", global::System.Data.DbType.Binary, 64, global::System.Data.ParameterDirection.Input, File_SHA512_Bytes),
                        new Privobex.Data.GenericDbParameter("@File_MD5_Bytes", global::System.Data.DbType.Binary, 16, global::System.Data.ParameterDirection.Input, File_MD5_Bytes),
                        new Privobex.Data.GenericDbParameter("@File_Size", global::System.Data.DbType.Int64, -1, global::System.Data.ParameterDirection.Input, File_Size),
                        new Privobex.Data.GenericDbParameter("@Updated_Date", global::System.Data.DbType.DateTime, -1, global::System.Data.ParameterDirection.Input, Updated_Date),
                        new Privobex.Data.GenericDbParameter("@Cached_Indicator", global::System.Data.DbType.AnsiStringFixedLength, -1, global::System.Data.ParameterDirection.Input, Cached_Indicator),
                        new Privobex.Data.GenericDbParameter("@Name_Text", global::System.Data.DbType.String, 50, global::System.Data.ParameterDirection.Input, Name_Text),
                        new Privobex.Data.GenericDbParameter("@Description_Text", global::System.Data.DbType.Binary, -1, global::System.Data.ParameterDirection.Input, Description_Text.ToSqlValue()),
                        new Privobex.Data.GenericDbParameter("@LatestVersion_Text", global::System.Data.DbType.String, 200, global::System.Data.ParameterDirection.Input, LatestVersion_Text)
                    };
                }

                /// <summary>
                /// Creates the @Feed_Id parameter that is then passed to the <see cref="MavenArtifacts_DeleteAll"/> stored procedure.
                /// </summary>
                /// <param name="Feed_Id">Value of the @Feed_Id parameter.</param>
                /// <returns>Array of GenericDbParameter objects.</returns>
                public static Privobex.Data.GenericDbParameter[] MavenArtifacts_DeleteAll(global::System.Nullable<global::System.Int32> Feed_Id)
                {
                    // The array holds only the feed id.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Feed_Id)
                    };
                }

                /// <summary>
                /// Creates the @Feed_Id, @GroupId_Text, @ArtifactId_Text, @Version_Text, @File_Type, @LatestVersion_Text parameters that are then passed to the <see cref="MavenArtifacts_DeleteArtifact"/> stored procedure.
                /// </summary>
                /// <param name="Feed_Id">Value of the @Feed_Id parameter.</param>
                /// <param name="GroupId_Text">Value of the @GroupId_Text parameter.</param>
                /// <param name="ArtifactId_Text">Value of the @ArtifactId_Text parameter.</param>
                /// <param name="Version_Text">Value of the @Version_Text parameter.</param>
                /// <param name="File_Type">Value of the @File_Type parameter.</param>
                /// <param name="LatestVersion_Text">Value of the @LatestVersion_Text parameter.</param>
                /// <returns>Array of GenericDbParameter objects.</returns>
                public static Privobex.Data.GenericDbParameter[] MavenArtifacts_DeleteArtifact(global::System.Nullable<global::System.Int32> Feed_Id, global::System.String GroupId_Text, global::System.String ArtifactId_Text, global::System.String Version_Text = null, global::System.String File_Type = null, global::System.String LatestVersion_Text = null)
                {
                    // Version_Text, File_Type and LatestVersion_Text are optional and default to
                    // null. Callers that pass only the feed, group and artifact send null for the
                    // rest. Here @LatestVersion_Text has a limit of 50 characters.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@GroupId_Text", global::System.Data.DbType.String, 200, global::System.Data.ParameterDirection.Input, GroupId_Text),
                        new Privobex.Data.GenericDbParameter("@ArtifactId_Text", global::System.Data.DbType.String, 100, global::System.Data.ParameterDirection.Input, ArtifactId_Text),
                        new Privobex.Data.GenericDbParameter("@Version_Text", global::System.Data.DbType.String, 200, global::System.Data.ParameterDirection.Input, Version_Text),
                        new Privobex.Data.GenericDbParameter("@File_Type", global::System.Data.DbType.String, 50, global::System.Data.ParameterDirection.Input, File_Type),
                        new Privobex.Data.GenericDbParameter("@LatestVersion_Text", global::System.Data.DbType.String, 50, global::System.Data.ParameterDirection.Input, LatestVersion_Text)
                    };
                }

                /// <summary>
                /// Creates the @Files_Table parameter that is then passed to the <see cref="MavenArtifacts_FindFiles"/> stored procedure.
                /// </summary>
                /// <param name="Files_Table">Value of the @Files_Table parameter.</param>
                /// <returns>Array of GenericDbParameter objects.</returns>
                public static Privobex.Data.GenericDbParameter[] MavenArtifacts_FindFiles(global::System.Collections.IEnumerable Files_Table)
                {
                    // This uses the two-argument GenericDbParameter constructor, which takes only
                    // a name and an IEnumerable. No DbType, size or direction is given here,
                    // unlike the scalar parameters. The rows in Files_Table are passed through as
                    // they are, with no filtering or shaping in this method.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Files_Table", Files_Table)
                    };
                }

                /// <summary>
                /// Creates the @Feed_Id, @GroupId_Text, @ArtifactId_Text, @Version_Text, @File_Type, @FileName_Text parameters that are then passed to the <see cref="MavenArtifacts_GetArtifactFiles"/> stored procedure.
                /// </summary>
                /// <param name="Feed_Id">Value of the @Feed_Id parameter.</param>
                /// <param name="GroupId_Text">Value of the @GroupId_Text parameter.</param>
                /// <param name="ArtifactId_Text">Value of the @ArtifactId_Text parameter.</param>
                /// <param name="Version_Text">Value of the @Version_Text parameter.</param>
                /// <param name="File_Type">Value of the @File_Type parameter.</param>
                /// <param name="FileName_Text">Value of the @FileName_Text parameter.</param>
                /// <returns>Array of GenericDbParameter objects.</returns>
                public static Privobex.Data.GenericDbParameter[] MavenArtifacts_GetArtifactFiles(global::System.Nullable<global::System.Int32> Feed_Id, global::System.String GroupId_Text, global::System.String ArtifactId_Text, global::System.String Version_Text, global::System.String File_Type = null, global::System.String FileName_Text = null)
                {
                    // File_Type and FileName_Text default to null, so callers may omit them and
                    // send null. @File_Type here has a limit of 200 characters. @FileName_Text has
                    // a limit of 100.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@GroupId_Text", global::System.Data.DbType.String, 200, global::System.Data.ParameterDirection.Input, GroupId_Text),
                        new Privobex.Data.GenericDbParameter("@ArtifactId_Text", global::System.Data.DbType.String, 100, global::System.Data.ParameterDirection.Input, ArtifactId_Text),
                        new Privobex.Data.GenericDbParameter("@Version_Text", global::System.Data.DbType.String, 200, global::System.Data.ParameterDirection.Input, Version_Text),
                        new Privobex.Data.GenericDbParameter("@File_Type", global::System.Data.DbType.String, 200, global::System.Data.ParameterDirection.Input, File_Type),
                        new Privobex.Data.GenericDbParameter("@FileName_Text", global::System.Data.DbType.String, 100, global::System.Data.ParameterDirection.Input, FileName_Text)
                    };
                }

                /// <summary>
                /// Creates the @Feed_Id, @GroupId_Text, @ArtifactId_Text parameters that are then passed to the <see cref="MavenArtifacts_GetArtifacts"/> stored procedure.
                /// </summary>
                /// <param name="Feed_Id">Value of the @Feed_Id parameter.</param>
                /// <param name="GroupId_Text">Value of the @GroupId_Text parameter.</param>
                /// <param name="ArtifactId_Text">Value of the @ArtifactId_Text parameter.</param>
                /// <returns>Array of GenericDbParameter objects.</returns>
                public static Privobex.Data.GenericDbParameter[] MavenArtifacts_GetArtifacts(global::System.Nullable<global::System.Int32> Feed_Id, global::System.String GroupId_Text = null, global::System.String ArtifactId_Text = null)
                {
                    // GroupId_Text and ArtifactId_Text default to null, so callers may pass
                    // Feed_Id alone. The text parameters are Unicode with limits of 200 and 100
                    // characters.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@GroupId_Text", global::System.Data.DbType.String, 200, global::System.Data.ParameterDirection.Input, GroupId_Text),
                        new Privobex.Data.GenericDbParameter("@ArtifactId_Text", global::System.Data.DbType.String, 100, global::System.Data.ParameterDirection.Input, ArtifactId_Text)
                    };
                }

                /// <summary>
                /// Creates the @Feed_Id, @GroupId_Text, @ArtifactId_Text parameters that are then passed to the <see cref="MavenArtifacts_GetArtifactVersions"/> stored procedure.
                /// </summary>
                /// <param name="Feed_Id">Value of the @Feed_Id parameter.</param>
                /// <param name="GroupId_Text">Value of the @GroupId_Text parameter.</param>
                /// <param name="ArtifactId_Text">Value of the @ArtifactId_Text parameter.</param>
                /// <returns>Array of GenericDbParameter objects.</returns>
                public static Privobex.Data.GenericDbParameter[] MavenArtifacts_GetArtifactVersions(global::System.Nullable<global::System.Int32> Feed_Id, global::System.String GroupId_Text, global::System.String ArtifactId_Text)
                {
                    // Both text values are required here, unlike MavenArtifacts_GetArtifacts. They
                    // use the same Unicode limits: 200 for the group and 100 for the artifact.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@GroupId_Text", global::System.Data.DbType.String, 200, global::System.Data.ParameterDirection.Input, GroupId_Text),
                        new Privobex.Data.GenericDbParameter("@ArtifactId_Text", global::System.Data.DbType.String, 100, global::System.Data.ParameterDirection.Input, ArtifactId_Text)
                    };
                }

                /// <summary>
                /// Creates the @Feed_Id, @GroupId_Text, @ArtifactId_Text, @Version_Text, @File_Type, @FileName_Text parameters that are then passed to the <see cref="MavenArtifacts_IncrementDownloadCount"/> stored procedure.
                /// </summary>
                /// <param name="Feed_Id">Value of the @Feed_Id parameter.</param>
                /// <param name="GroupId_Text">Value of the @GroupId_Text parameter.</param>
                /// <param name="ArtifactId_Text">Value of the @ArtifactId_Text parameter.</param>
                /// <param name="Version_Text">Value of the @Version_Text parameter.</param>
                /// <param name="File_Type">Value of the @File_Type parameter.</param>
                /// <param name="FileName_Text">Value of the @FileName_Text parameter.</param>
                /// <returns>Array of GenericDbParameter objects.</returns>
                public static Privobex.Data.GenericDbParameter[] MavenArtifacts_IncrementDownloadCount(global::System.Nullable<global::System.Int32> Feed_Id, global::System.String GroupId_Text, global::System.String ArtifactId_Text, global::System.String Version_Text, global::System.String File_Type, global::System.String FileName_Text = null)
                {
                    // FileName_Text is the only optional parameter and defaults to null. The
                    // group, artifact, version and file type values must be supplied. Text sizes
                    // match the other MavenArtifacts methods: 200, 100, 200, 50 and 100
                    // characters.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@GroupId_Text", global::System.Data.DbType.String, 200, global::System.Data.ParameterDirection.Input, GroupId_Text),
                        new Privobex.Data.GenericDbParameter("@ArtifactId_Text", global::System.Data.DbType.String, 100, global::System.Data.ParameterDirection.Input, ArtifactId_Text),
                        new Privobex.Data.GenericDbParameter("@Version_Text", global::System.Data.DbType.String, 200, global::System.Data.ParameterDirection.Input, Version_Text),
                        new Privobex.Data.GenericDbParameter("@File_Type", global::System.Data.DbType.String, 50, global::System.Data.ParameterDirection.Input, File_Type),
                        new Privobex.Data.GenericDbParameter("@FileName_Text", global::System.Data.DbType.String, 100, global::System.Data.ParameterDirection.Input, FileName_Text)
                    };
                }

                /// <summary>
                /// Creates the @Feed_Id, @GroupId_Text, @ArtifactId_Text, @Version_Text, @File_Type, @FileName_Text, @Updated_Date, @Download_Count, @LastDownloaded_Date parameters that are then passed to the <see cref="MavenArtifacts_SetFileProperties"/> stored procedure.
                /// </summary>
                /// <param name="Feed_Id">Value of the @Feed_Id parameter.</param>
                /// <param name="GroupId_Text">Value of the @GroupId_Text parameter.</param>
                /// <param name="ArtifactId_Text">Value of the @ArtifactId_Text parameter.</param>
                /// <param name="Version_Text">Value of the @Version_Text parameter.</param>
                /// <param name="File_Type">Value of the @File_Type parameter.</param>
                /// <param name="FileName_Text">Value of the @FileName_Text parameter.</param>
                /// <param name="Updated_Date">Value of the @Updated_Date parameter.</param>
                /// <param name="Download_Count">Value of the @Download_Count parameter.</param>
                /// <param name="LastDownloaded_Date">Value of the @LastDownloaded_Date parameter.</param>
                /// <returns>Array of GenericDbParameter objects.</returns>
                public static Privobex.Data.GenericDbParameter[] MavenArtifacts_SetFileProperties(global::System.Nullable<global::System.Int32> Feed_Id, global::System.String GroupId_Text, global::System.String ArtifactId_Text, global::System.String Version_Text, global::System.String File_Type, global::System.String FileName_Text, global::System.Nullable<global::System.DateTime> Updated_Date = default(global::System.Nullable<global::System.DateTime>), global::System.Nullable<global::System.Int32> Download_Count = default(global::System.Nullable<global::System.Int32>), global::System.Nullable<global::System.DateTime> LastDownloaded_Date = default(global::System.Nullable<global::System.DateTime>))
                {
                    // Updated_Date, Download_Count and LastDownloaded_Date all default to null, so
                    // a caller can set some file properties and send null for the others. The six
                    // identifying text parameters before them are required positionally.
                    // @Download_Count is Int32, so counts above 2,147,483,647 do not fit.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@GroupId_Text", global::System.Data.DbType.String, 200, global::System.Data.ParameterDirection.Input, GroupId_Text),
                        new Privobex.Data.GenericDbParameter("@ArtifactId_Text", global::System.Data.DbType.String, 100, global::System.Data.ParameterDirection.Input, ArtifactId_Text),
                        new Privobex.Data.GenericDbParameter("@Version_Text", global::System.Data.DbType.String, 200, global::System.Data.ParameterDirection.Input, Version_Text),
                        new Privobex.Data.GenericDbParameter("@File_Type", global::System.Data.DbType.String, 50, global::System.Data.ParameterDirection.Input, File_Type),
                        new Privobex.Data.GenericDbParameter("@FileName_Text", global::System.Data.DbType.String, 100, global::System.Data.ParameterDirection.Input, FileName_Text),
                        new Privobex.Data.GenericDbParameter("@Updated_Date", global::System.Data.DbType.DateTime, -1, global::System.Data.ParameterDirection.Input, Updated_Date),
                        new Privobex.Data.GenericDbParameter("@Download_Count", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Download_Count),
                        new Privobex.Data.GenericDbParameter("@LastDownloaded_Date", global::System.Data.DbType.DateTime, -1, global::System.Data.ParameterDirection.Input, LastDownloaded_Date)
                    };
                }

                /// <summary>
                /// Creates the @Feed_Id, @GroupId_Text, @ArtifactId_Text, @ReleaseVersion_Text parameters that are then passed to the <see cref="MavenArtifacts_SetReleaseVersion"/> stored procedure.
                /// </summary>
                /// <param name="Feed_Id">Value of the @Feed_Id parameter.</param>
                /// <param name="GroupId_Text">Value of the @GroupId_Text parameter.</param>
                /// <param name="ArtifactId_Text">Value of the @ArtifactId_Text parameter.</param>
                /// <param name="ReleaseVersion_Text">Value of the @ReleaseVersion_Text parameter.</param>
                /// <returns>Array of GenericDbParameter objects.</returns>
                public static Privobex.Data.GenericDbParameter[] MavenArtifacts_SetReleaseVersion(global::System.Nullable<global::System.Int32> Feed_Id, global::System.String GroupId_Text, global::System.String ArtifactId_Text, global::System.String ReleaseVersion_Text)
                {
                    // All four values are required. @ReleaseVersion_Text is Unicode with a limit
                    // of 200 characters, unlike the ANSI @Release_Version used by
                    // Maven_SetReleaseVersion.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@GroupId_Text", global::System.Data.DbType.String, 200, global::System.Data.ParameterDirection.Input, GroupId_Text),
                        new Privobex.Data.GenericDbParameter("@ArtifactId_Text", global::System.Data.DbType.String, 100, global::System.Data.ParameterDirection.Input, ArtifactId_Text),
                        new Privobex.Data.GenericDbParameter("@ReleaseVersion_Text", global::System.Data.DbType.String, 200, global::System.Data.ParameterDirection.Input, ReleaseVersion_Text)
                    };
                }

                /// <summary>
                /// Creates the @Notifier_Id, @Dispatch_Date, @Result_Code, @Details_Bytes, @NotifierDispatch_Id parameters that are then passed to the <see cref="Notifiers_AddDispatchResults"/> stored procedure.
                /// </summary>
                /// <param name="Notifier_Id">Value of the @Notifier_Id parameter.</param>
                /// <param name="Dispatch_Date">Value of the @Dispatch_Date parameter.</param>
                /// <param name="Result_Code">Value of the @Result_Code parameter.</param>
                /// <param name="Details_Bytes">Value of the @Details_Bytes parameter.</param>
                /// <param name="NotifierDispatch_Id">Value of the @NotifierDispatch_Id parameter.</param>
                /// <returns>Array of GenericDbParameter objects.</returns>
                public static Privobex.Data.GenericDbParameter[] Notifiers_AddDispatchResults(global::System.Nullable<global::System.Int32> Notifier_Id, global::System.Nullable<global::System.DateTime> Dispatch_Date, global::System.String Result_Code, Privobex.Data.VarBinaryInput Details_Bytes, global::System.Nullable<global::System.Int32> NotifierDispatch_Id = default(global::System.Nullable<global::System.Int32>))
                {
                    // @NotifierDispatch_Id is InputOutput, so the caller reads the dispatch id
                    // from this parameter after the call. It defaults to null, which lets callers
                    // omit it. @Result_Code is a fixed-length ANSI value of size 1, so it holds
                    // exactly one character. @Details_Bytes goes through ToSqlValue() on a
                    // VarBinaryInput, with size -1, so its length is not capped here.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Notifier_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Notifier_Id),
                        new Privobex.Data.GenericDbParameter("@Dispatch_Date", global::System.Data.DbType.DateTime, -1, global::System.Data.ParameterDirection.Input, Dispatch_Date),
                        new Privobex.Data.GenericDbParameter("@Result_Code", global::System.Data.DbType.AnsiStringFixedLength, 1, global::System.Data.ParameterDirection.Input, Result_Code),
                        new Privobex.Data.GenericDbParameter("@Details_Bytes", global::System.Data.DbType.Binary, -1, global::System.Data.ParameterDirection.Input, Details_Bytes.ToSqlValue()),
                        new Privobex.Data.GenericDbParameter("@NotifierDispatch_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.InputOutput, NotifierDispatch_Id)
                    };
                }

                /// <summary>
                /// Creates the @Notifier_Configuration, @Feed_Id, @Active_Indicator, @Notifier_Id parameters that are then passed to the <see cref="Notifiers_CreateOrUpdateNotifier"/> stored procedure.
                /// </summary>
                /// <param name="Notifier_Configuration">Value of the @Notifier_Configuration parameter.</param>
                /// <param name="Feed_Id">Value of the @Feed_Id parameter.</param>
                /// <param name="Active_Indicator">Value of the @Active_Indicator parameter.</param>
                /// <param name="Notifier_Id">Value of the @Notifier_Id parameter.</param>
                /// <returns>Array of GenericDbParameter objects.</returns>
                public static Privobex.Data.GenericDbParameter[] Notifiers_CreateOrUpdateNotifier(global::System.String Notifier_Configuration, global::System.Nullable<global::System.Int32> Feed_Id, global::System.Nullable<Privobex.Data.YNIndicator> Active_Indicator, global::System.Nullable<global::System.Int32> Notifier_Id = default(global::System.Nullable<global::System.Int32>))
                {
                    // @Notifier_Id is InputOutput and defaults to null, so the caller reads the
                    // notifier id from it after the call. @Notifier_Configuration uses DbType.Xml
                    // with size -1, so the string is sent as XML and its length is not capped
                    // here. @Active_Indicator is a nullable YNIndicator sent as a fixed-length
                    // ANSI value.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Notifier_Configuration", global::System.Data.DbType.Xml, -1, global::System.Data.ParameterDirection.Input, Notifier_Configuration),
                        new Privobex.Data.GenericDbParameter("@Feed_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@Active_Indicator", global::System.Data.DbType.AnsiStringFixedLength, -1, global::System.Data.ParameterDirection.Input, Active_Indicator),
                        new Privobex.Data.GenericDbParameter("@Notifier_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.InputOutput, Notifier_Id)
                    };
                }

                /// <summary>
                /// Creates the @Notifier_Id parameter that is then passed to the <see cref="Notifiers_DeleteNotifier"/> stored procedure.
                /// </summary>
                /// <param name="Notifier_Id">Value of the @Notifier_Id parameter.</param>
                /// <returns>Array of GenericDbParameter objects.</returns>
                public static Privobex.Data.GenericDbParameter[] Notifiers_DeleteNotifier(global::System.Nullable<global::System.Int32> Notifier_Id)
                {
                    // The array holds only the notifier id.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Notifier_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Notifier_Id)
                    };
                }

                /// <summary>
                /// Creates the @NotifierDispatch_Id parameter that is then passed to the <see cref="Notifiers_GetDispatch"/> stored procedure.
                /// </summary>
                /// <param name="NotifierDispatch_Id">Value of the @NotifierDispatch_Id parameter.</param>
                /// <returns>Array of GenericDbParameter objects.</returns>
                public static Privobex.Data.GenericDbParameter[] Notifiers_GetDispatch(global::System.Nullable<global::System.Int32> NotifierDispatch_Id)
                {
                    // The array holds only the dispatch id.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@NotifierDispatch_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, NotifierDispatch_Id)
                    };
                }

                /// <summary>
                /// Creates the @Max_Count parameter that is then passed to the <see cref="Notifiers_GetDispatches"/> stored procedure.
                /// </summary>
                /// <param name="Max_Count">Value of the @Max_Count parameter.</param>
                /// <returns>Array of GenericDbParameter objects.</returns>
                public static Privobex.Data.GenericDbParameter[] Notifiers_GetDispatches(global::System.Nullable<global::System.Int32> Max_Count = default(global::System.Nullable<global::System.Int32>))
                {
                    // Max_Count defaults to null, so callers may omit it and send null.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Max_Count", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Max_Count)
                    };
                }

                /// <summary>
                /// Creates the @Notifier_Id parameter that is then passed to the <see cref="Notifiers_GetNotifier"/> stored procedure.
                /// </summary>
                /// <param name="Notifier_Id">Value of the @Notifier_Id parameter.</param>
                /// <returns>Array of GenericDbParameter objects.</returns>
                public static Privobex.Data.GenericDbParameter[] Notifiers_GetNotifier(global::System.Nullable<global::System.Int32> Notifier_Id)
                {
                    // The array holds only the notifier id.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Notifier_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Notifier_Id)
                    };
                }

                /// <summary>
                /// Returns an empty array for the <see cref="Notifiers_GetNotifiers"/> stored procedure.
                /// </summary>
                /// <returns>Array of GenericDbParameter objects.</returns>
                public static Privobex.Data.GenericDbParameter[] Notifiers_GetNotifiers()
                {
                    // This procedure takes no parameters. Array.Empty returns one shared empty
                    // array, so each call avoids allocating a new one. Callers must not assume the
                    // array belongs to them or that it is distinct from other calls' results.
                    return global::System.Array.Empty<Privobex.Data.GenericDbParameter>();
                }

                /// <summary>
                /// Creates the @Max_Count parameter that is then passed to the <see cref="Notifiers_PurgeOldDispatchResults"/> stored procedure.
                /// </summary>
                /// <param name="Max_Count">Value of the @Max_Count parameter.</param>
                /// <returns>Array of GenericDbParameter objects.</returns>
                public static Privobex.Data.GenericDbParameter[] Notifiers_PurgeOldDispatchResults(global::System.Nullable<global::System.Int32> Max_Count = default(global::System.Nullable<global::System.Int32>))
                {
                    // Max_Count defaults to null, so callers may omit it and send null.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Max_Count", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Max_Count)
                    };
                }

                /// <summary>
                /// Creates the @Feed_Id, @PackageName_Id, @Deleted_Indicator, @DoNotIncludeCached_Indicator parameters that are then passed to the <see cref="Npm_GetPackageTags"/> stored procedure.
                /// </summary>
                /// <param name="Feed_Id">Value of the @Feed_Id parameter.</param>
                /// <param name="PackageName_Id">Value of the @PackageName_Id parameter.</param>
                /// <param name="Deleted_Indicator">Value of the @Deleted_Indicator parameter.</param>
                /// <param name="DoNotIncludeCached_Indicator">Value of the @DoNotIncludeCached_Indicator parameter.</param>
                /// <returns>Array of GenericDbParameter objects.</returns>
                public static Privobex.Data.GenericDbParameter[] Npm_GetPackageTags(global::System.Nullable<global::System.Int32> Feed_Id, global::System.Nullable<global::System.Int32> PackageName_Id = default(global::System.Nullable<global::System.Int32>), global::System.Nullable<Privobex.Data.YNIndicator> Deleted_Indicator = default(global::System.Nullable<Privobex.Data.YNIndicator>), global::System.Nullable<Privobex.Data.YNIndicator> DoNotIncludeCached_Indicator = default(global::System.Nullable<Privobex.Data.YNIndicator>))
                {
                    // Every parameter except Feed_Id defaults to null. The two indicators are
                    // nullable YNIndicator values sent as fixed-length ANSI.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@PackageName_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, PackageName_Id),
                        new Privobex.Data.GenericDbParameter("@Deleted_Indicator", global::System.Data.DbType.AnsiStringFixedLength, -1, global::System.Data.ParameterDirection.Input, Deleted_Indicator),
                        new Privobex.Data.GenericDbParameter("@DoNotIncludeCached_Indicator", global::System.Data.DbType.AnsiStringFixedLength, -1, global::System.Data.ParameterDirection.Input, DoNotIncludeCached_Indicator)
                    };
                }

                /// <summary>
                /// Creates the @Feed_Id, @PackageName_Id, @Tag_Name, @Tag_Version, @Modified_Date parameters that are then passed to the <see cref="Npm_SetTagVersion"/> stored procedure.
                /// </summary>
                /// <param name="Feed_Id">Value of the @Feed_Id parameter.</param>
                /// <param name="PackageName_Id">Value of the @PackageName_Id parameter.</param>
                /// <param name="Tag_Name">Value of the @Tag_Name parameter.</param>
                /// <param name="Tag_Version">Value of the @Tag_Version parameter.</param>
                /// <param name="Modified_Date">Value of the @Modified_Date parameter.</param>
                /// <returns>Array of GenericDbParameter objects.</returns>
                public static Privobex.Data.GenericDbParameter[] Npm_SetTagVersion(global::System.Nullable<global::System.Int32> Feed_Id, global::System.Nullable<global::System.Int32> PackageName_Id, global::System.String Tag_Name, global::System.String Tag_Version, global::System.Nullable<global::System.DateTime> Modified_Date = default(global::System.Nullable<global::System.DateTime>))
                {
                    // Modified_Date is optional and defaults to null. @Tag_Name and @Tag_Version
                    // are ANSI with a limit of 200 characters each.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@PackageName_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, PackageName_Id),
                        new Privobex.Data.GenericDbParameter("@Tag_Name", global::System.Data.DbType.AnsiString, 200, global::System.Data.ParameterDirection.Input, Tag_Name),
                        new Privobex.Data.GenericDbParameter("@Tag_Version", global::System.Data.DbType.AnsiString, 200, global::System.Data.ParameterDirection.Input, Tag_Version),
                        new Privobex.Data.GenericDbParameter("@Modified_Date", global::System.Data.DbType.DateTime, -1, global::System.Data.ParameterDirection.Input, Modified_Date)
                    };
                }

                /// <summary>
                /// Creates the @Feed_Id, @PackageVersion_Id, @Symbols_Indicator, @Source_Indicator, @TargetFrameworks_Text, @Symbols_Table parameters that are then passed to the <see cref="NuGet_CreateOrUpdatePackageVersion"/> stored procedure.
                /// </summary>
                /// <param name="Feed_Id">Value of the @Feed_Id parameter.</param>
                /// <param name="PackageVersion_Id">Value of the @PackageVersion_Id parameter.</param>
                /// <param name="Symbols_Indicator">Value of the @Symbols_Indicator parameter.</param>
                /// <param name="Source_Indicator">Value of the @Source_Indicator parameter.</param>
                /// <param name="TargetFrameworks_Text">Value of the @TargetFrameworks_Text parameter.</param>
                /// <param name="Symbols_Table">Value of the @Symbols_Table parameter.</param>
                /// <returns>Array of GenericDbParameter objects.</returns>
                public static Privobex.Data.GenericDbParameter[] NuGet_CreateOrUpdatePackageVersion(global::System.Nullable<global::System.Int32> Feed_Id, global::System.Nullable<global::System.Int32> PackageVersion_Id, global::System.Nullable<Privobex.Data.YNIndicator> Symbols_Indicator, global::System.Nullable<Privobex.Data.YNIndicator> Source_Indicator, global::System.String TargetFrameworks_Text, global::System.Collections.IEnumerable Symbols_Table)
                {
                    // @Symbols_Table uses the two-argument constructor with an IEnumerable, like
                    // the other table parameters. The two indicators are nullable YNIndicator
                    // values sent as fixed-length ANSI. @TargetFrameworks_Text is ANSI with a
                    // limit of 255 characters, which is longer than the 200 used for most text in
                    // this class.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@PackageVersion_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, PackageVersion_Id),
                        new Privobex.Data.GenericDbParameter("@Symbols_Indicator", global::System.Data.DbType.AnsiStringFixedLength, -1, global::System.Data.ParameterDirection.Input, Symbols_Indicator),
                        new Privobex.Data.GenericDbParameter("@Source_Indicator", global::System.Data.DbType.AnsiStringFixedLength, -1, global::System.Data.ParameterDirection.Input, Source_Indicator),
                        new Privobex.Data.GenericDbParameter("@TargetFrameworks_Text", global::System.Data.DbType.AnsiString, 255, global::System.Data.ParameterDirection.Input, TargetFrameworks_Text),
                        new Privobex.Data.GenericDbParameter("@Symbols_Table", Symbols_Table)
                    };
                }

                /// <summary>
                /// Creates the @Feed_Id, @PackageVersion_Id, @Published_Date, @Package_Size, @Symbols_Table parameters that are then passed to the <see cref="NuGet_CreateOrUpdateSymbolPackage"/> stored procedure.
                /// </summary>
                /// <param name="Feed_Id">Value of the @Feed_Id parameter.</param>
                /// <param name="PackageVersion_Id">Value of the @PackageVersion_Id parameter.</param>
                /// <param name="Published_Date">Value of the @Published_Date parameter.</param>
                /// <param name="Package_Size">Value of the @Package_Size parameter.</param>
                /// <param name="Symbols_Table">Value of the @Symbols_Table parameter.</param>
                /// <returns>Array of GenericDbParameter objects.</returns>
                public static Privobex.Data.GenericDbParameter[] NuGet_CreateOrUpdateSymbolPackage(global::System.Nullable<global::System.Int32> Feed_Id, global::System.Nullable<global::System.Int32> PackageVersion_Id, global::System.Nullable<global::System.DateTime> Published_Date, global::System.Nullable<global::System.Int64> Package_Size, global::System.Collections.IEnumerable Symbols_Table)
                {
                    // @Symbols_Table uses the same two-argument table constructor as the other
                    // table parameters. @Package_Size is Int64, so package sizes above the Int32
                    // range fit. @Published_Date is sent as DbType.DateTime.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@PackageVersion_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, PackageVersion_Id),
                        new Privobex.Data.GenericDbParameter("@Published_Date", global::System.Data.DbType.DateTime, -1, global::System.Data.ParameterDirection.Input, Published_Date),
                        new Privobex.Data.GenericDbParameter("@Package_Size", global::System.Data.DbType.Int64, -1, global::System.Data.ParameterDirection.Input, Package_Size),
                        new Privobex.Data.GenericDbParameter("@Symbols_Table", Symbols_Table)
                    };
                }

                /// <summary>
                /// Creates the @Feed_Id, @Package_Id, @Version_Text parameters that are then passed to the <see cref="NuGet_DeleteSymbolPackage"/> stored procedure.
                /// </summary>
                /// <param name="Feed_Id">Value of the @Feed_Id parameter.</param>
                /// <param name="Package_Id">Value of the @Package_Id parameter.</param>
                /// <param name="Version_Text">Value of the @Version_Text parameter.</param>
                /// <returns>Array of GenericDbParameter objects.</returns>
                public static Privobex.Data.GenericDbParameter[] NuGet_DeleteSymbolPackage(global::System.Nullable<global::System.Int32> Feed_Id, global::System.String Package_Id, global::System.String Version_Text)
                {
                    // Both @Package_Id and @Version_Text are ANSI with a limit of 200 characters.
                    // In NuGet_GetPackage the same names have a limit of 255.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@Package_Id", global::System.Data.DbType.AnsiString, 200, global::System.Data.ParameterDirection.Input, Package_Id),
                        new Privobex.Data.GenericDbParameter("@Version_Text", global::System.Data.DbType.AnsiString, 200, global::System.Data.ParameterDirection.Input, Version_Text)
                    };
                }

                /// <summary>
                /// Creates the @Feed_Id, @IncludeSymbolPackages_Indicator parameters that are then passed to the <see cref="NuGet_GetFeedSyncPackages"/> stored procedure.
                /// </summary>
                /// <param name="Feed_Id">Value of the @Feed_Id parameter.</param>
                /// <param name="IncludeSymbolPackages_Indicator">Value of the @IncludeSymbolPackages_Indicator parameter.</param>
                /// <returns>Array of GenericDbParameter objects.</returns>
                public static Privobex.Data.GenericDbParameter[] NuGet_GetFeedSyncPackages(global::System.Nullable<global::System.Int32> Feed_Id, global::System.Nullable<Privobex.Data.YNIndicator> IncludeSymbolPackages_Indicator)
                {
                    // IncludeSymbolPackages_Indicator has no default and must be passed, even when
                    // it is null. It is sent as fixed-length ANSI.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@IncludeSymbolPackages_Indicator", global::System.Data.DbType.AnsiStringFixedLength, -1, global::System.Data.ParameterDirection.Input, IncludeSymbolPackages_Indicator)
                    };
                }

                /// <summary>
                /// Creates the @Feed_Id parameter that is then passed to the <see cref="NuGet_GetLatestPackages"/> stored procedure.
                /// </summary>
                /// <param name="Feed_Id">Value of the @Feed_Id parameter.</param>
                /// <returns>Array of GenericDbParameter objects.</returns>
                public static Privobex.Data.GenericDbParameter[] NuGet_GetLatestPackages(global::System.Nullable<global::System.Int32> Feed_Id)
                {
                    // The array holds only the feed id.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Feed_Id)
                    };
                }

                /// <summary>
                /// Creates the @Feed_Id parameter that is then passed to the <see cref="NuGet_GetLatestStablePackages"/> stored procedure.
                /// </summary>
                /// <param name="Feed_Id">Value of the @Feed_Id parameter.</param>
                /// <returns>Array of GenericDbParameter objects.</returns>
                public static Privobex.Data.GenericDbParameter[] NuGet_GetLatestStablePackages(global::System.Nullable<global::System.Int32> Feed_Id)
                {
                    // The array holds only the feed id.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Feed_Id)
                    };
                }

                /// <summary>
                /// Creates the @Feed_Id, @Symbol_Id, @SymbolFileName_Text, @Symbol_Age parameters that are then passed to the <see cref="NuGet_GetMatchingSymbols"/> stored procedure.
                /// </summary>
                /// <param name="Feed_Id">Value of the @Feed_Id parameter.</param>
                /// <param name="Symbol_Id">Value of the @Symbol_Id parameter.</param>
                /// <param name="SymbolFileName_Text">Value of the @SymbolFileName_Text parameter.</param>
                /// <param name="Symbol_Age">Value of the @Symbol_Age parameter.</param>
                /// <returns>Array of GenericDbParameter objects.</returns>
                public static Privobex.Data.GenericDbParameter[] NuGet_GetMatchingSymbols(global::System.Nullable<global::System.Int32> Feed_Id, byte[] Symbol_Id, global::System.String SymbolFileName_Text, global::System.Nullable<global::System.Int32> Symbol_Age)
                {
                    // @Symbol_Id is a byte array sent as Binary with size 20. @SymbolFileName_Text
                    // is Unicode with a limit of 255 characters. @Symbol_Age is a nullable Int32.
                    // All four parameters are required; none has a default.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@Symbol_Id", global::System.Data.DbType.Binary, 20, global::System.Data.ParameterDirection.Input, Symbol_Id),
                        new Privobex.Data.GenericDbParameter("@SymbolFileName_Text", global::System.Data.DbType.String, 255, global::System.Data.ParameterDirection.Input, SymbolFileName_Text),
                        new Privobex.Data.GenericDbParameter("@Symbol_Age", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Symbol_Age)
                    };
                }

                /// <summary>
                /// Creates the @Feed_Id, @Package_Id, @Version_Text parameters that are then passed to the <see cref="NuGet_GetPackage"/> stored procedure.
                /// </summary>
                /// <param name="Feed_Id">Value of the @Feed_Id parameter.</param>
                /// <param name="Package_Id">Value of the @Package_Id parameter.</param>
                /// <param name="Version_Text">Value of the @Version_Text parameter.</param>
                /// <returns>Array of GenericDbParameter objects.</returns>
                public static Privobex.Data.GenericDbParameter[] NuGet_GetPackage(global::System.Nullable<global::System.Int32> Feed_Id, global::System.String Package_Id, global::System.String Version_Text = null)
                {
                    // Version_Text defaults to null, so callers may omit it and send null.
                    // @Package_Id and @Version_Text are ANSI with a limit of 255 characters each.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@Package_Id", global::System.Data.DbType.AnsiString, 255, global::System.Data.ParameterDirection.Input, Package_Id),
                        new Privobex.Data.GenericDbParameter("@Version_Text", global::System.Data.DbType.AnsiString, 255, global::System.Data.ParameterDirection.Input, Version_Text)
                    };
                }

                /// <summary>
                /// Creates the @Feed_Id, @StartsWith_Text parameters that are then passed to the <see cref="NuGet_GetPackageIds"/> stored procedure.
                /// </summary>
                /// <param name="Feed_Id">Value of the @Feed_Id parameter.</param>
                /// <param name="StartsWith_Text">Value of the @StartsWith_Text parameter.</param>
                /// <returns>Array of GenericDbParameter objects.</returns>
                public static Privobex.Data.GenericDbParameter[] NuGet_GetPackageIds(global::System.Nullable<global::System.Int32> Feed_Id, global::System.String StartsWith_Text = null)
                {
                    // StartsWith_Text defaults to null, so callers may omit it and send null. It
                    // is ANSI with a limit of 255 characters.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", global::System.Data.DbType.Int32, -1, global::System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@StartsWith_Text", global::System.Data.DbType.AnsiString, 255, global::System.Data.ParameterDirection.Input, StartsWith_Text)
                    };
                }
            }
        }
    }
}
