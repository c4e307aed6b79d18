/*
 * Builds the parameter lists that the enclosing database context sends to stored procedures for
 * NuGet packages, container scanners, downloads, package name ids, install instructions,
 * deletions, deployments, promotions, licenses and package usage. Each static method takes one
 * argument per procedure parameter and returns a new GenericDbParameter array in the same order,
 * pairing an "@"-prefixed name with a DbType, a size, a direction and the raw value. Because
 * ArgFactory is private and nested in Context, only Context code can call these methods. They hold
 * no state and do no checking, so nulls, empty strings and over-long values reach
 * GenericDbParameter exactly as given. Parameters marked InputOutput both send a value in and are
 * declared so the procedure can write a value back.
 */
using Privobex.Data;

#nullable disable

namespace Privobex.AlreFen.Data
{
    public static partial class DB
    {
        public sealed partial class Context : AlreFenDatabaseContext
        {
            private static partial class ArgFactory
            {
                /// <summary>
                /// Only Feed_Id is required; PackageIds_Psv defaults to null, so a caller that
                /// omits it still gets a two-entry array whose second value is null. The id list
                /// travels as one non-Unicode string with size -1, the size used throughout this
                /// file wherever no fixed length is declared.
                /// </summary>
                public static GenericDbParameter[] NuGet_GetPackages(
                    int? Feed_Id
                ,   string PackageIds_Psv = null
                )
                {
                    // A fresh array is built on every call, so values set on one call's parameters
                    // cannot leak into another call's.
                    return new GenericDbParameter[] {
                        new GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input,  Feed_Id),
                        new GenericDbParameter("@PackageIds_Psv", System.Data.DbType.AnsiString, -1, System.Data.ParameterDirection.Input,  PackageIds_Psv)
                    };
                }
                /// <summary>
                /// Both ids are required nullable ints, each sent as an Int32 input with size -1.
                /// </summary>
                public static GenericDbParameter[] NuGet_GetPackageSymbols(
                    int? Feed_Id
                ,   int? PackageVersion_Id
                )
                {
                    return new GenericDbParameter[] {
                        new GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input,  Feed_Id),
                        new GenericDbParameter("@PackageVersion_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input,  PackageVersion_Id)
                    };
                }
                /// <summary>
                /// Looks up by feed, package id and version text; the two strings are declared as
                /// non-Unicode with a size of 255 each.
                /// </summary>
                public static GenericDbParameter[] NuGet_GetSymbolPackage(
                    int? Feed_Id
                ,   string Package_Id
                ,   string Version_Text
                )
                {
                    // Entry order matches the argument order, and the "@" names must match the
                    // procedure's parameter names exactly, because this method maps nothing by
                    // position.
                    return new GenericDbParameter[] {
                        new GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input,  Feed_Id),
                        new GenericDbParameter("@Package_Id", System.Data.DbType.AnsiString, 255, System.Data.ParameterDirection.Input,  Package_Id),
                        new GenericDbParameter("@Version_Text", System.Data.DbType.AnsiString, 255, System.Data.ParameterDirection.Input,  Version_Text)
                    };
                }
                /// <summary>
                /// The widest builder here: 22 arguments and 22 entries, none optional, so every
                /// caller must supply each value, null included. PackageName_Id is last and is the
                /// only InputOutput entry, letting the procedure hand back a name id while the
                /// caller may also pass one in.
                /// </summary>
                public static GenericDbParameter[] NuGet_ImportPackageVersion(
                    int? Feed_Id
                ,   string PackageType_Name
                ,   string PackageGroup_Name
                ,   string Package_Name
                ,   string Package_Version
                ,   string Qualifier_Text
                ,   System.DateTime? Published_Date
                ,   long? Package_Size
                ,   long? Download_Count
                ,   System.DateTime? LastDownloaded_Date
                ,   YNIndicator? Cached_Indicator
                ,   YNIndicator? Listed_Indicator
                ,   VarBinaryInput Manifest_Bytes
                ,   byte[] Hash_MD5_Bytes
                ,   byte[] Hash_SHA1_Bytes
                ,   byte[] Hash_SHA256_Bytes
                ,   byte[] Hash_SHA512_Bytes
                ,   YNIndicator? Symbols_Indicator
                ,   YNIndicator? Source_Indicator
                ,   string TargetFrameworks_Text
                ,   System.Collections.IEnumerable Symbols_Table
                ,   int? PackageName_Id
                )
                {
                    // Manifest_Bytes.ToSqlValue() runs while the array is built, so the conversion
                    // happens here rather than when the command executes. The four hash sizes 16,
                    // 20, 32 and 64 are the digest lengths in bytes of MD5, SHA-1, SHA-256 and
                    // SHA-512, which are 128, 160, 256 and 512 bits divided by 8. The YNIndicator?
                    // values are put in as enum values and declared AnsiStringFixedLength; this
                    // method does no conversion of them to text. Symbols_Table uses the
                    // two-argument constructor, so its type, size and direction are not set here.
                    return new GenericDbParameter[] {
                        new GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input,  Feed_Id),
                        new GenericDbParameter("@PackageType_Name", System.Data.DbType.AnsiString, 20, System.Data.ParameterDirection.Input,  PackageType_Name),
                        new GenericDbParameter("@PackageGroup_Name", System.Data.DbType.AnsiString, 200, System.Data.ParameterDirection.Input,  PackageGroup_Name),
                        new GenericDbParameter("@Package_Name", System.Data.DbType.AnsiString, 200, System.Data.ParameterDirection.Input,  Package_Name),
                        new GenericDbParameter("@Package_Version", System.Data.DbType.AnsiString, 200, System.Data.ParameterDirection.Input,  Package_Version),
                        new GenericDbParameter("@Qualifier_Text", System.Data.DbType.AnsiString, 200, System.Data.ParameterDirection.Input,  Qualifier_Text),
                        new GenericDbParameter("@Published_Date", System.Data.DbType.DateTime, -1, System.Data.ParameterDirection.Input,  Published_Date),
                        new GenericDbParameter("@Package_Size", System.Data.DbType.Int64, -1, System.Data.ParameterDirection.Input,  Package_Size),
                        new GenericDbParameter("@Download_Count", System.Data.DbType.Int64, -1, System.Data.ParameterDirection.Input,  Download_Count),
                        new GenericDbParameter("@LastDownloaded_Date", System.Data.DbType.DateTime, -1, System.Data.ParameterDirection.Input,  LastDownloaded_Date),
                        new GenericDbParameter("@Cached_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, System.Data.ParameterDirection.Input,  Cached_Indicator),
                        new GenericDbParameter("@Listed_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, System.Data.ParameterDirection.Input,  Listed_Indicator),
                        new GenericDbParameter("@Manifest_Bytes", System.Data.DbType.Binary, -1, System.Data.ParameterDirection.Input,  Manifest_Bytes.ToSqlValue()),
                        new GenericDbParameter("@Hash_MD5_Bytes", System.Data.DbType.Binary, 16, System.Data.ParameterDirection.Input,  Hash_MD5_Bytes),
                        new GenericDbParameter("@Hash_SHA1_Bytes", System.Data.DbType.Binary, 20, System.Data.ParameterDirection.Input,  Hash_SHA1_Bytes),
                        new GenericDbParameter("@Hash_SHA256_Bytes", System.Data.DbType.Binary, 32, System.Data.ParameterDirection.Input,  Hash_SHA256_Bytes),
                        new GenericDbParameter("@Hash_SHA512_Bytes", System.Data.DbType.Binary, 64, System.Data.ParameterDirection.Input,  Hash_SHA512_Bytes),
                        new GenericDbParameter("@Symbols_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, System.Data.ParameterDirection.Input,  Symbols_Indicator),
                        new GenericDbParameter("@Source_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, System.Data.ParameterDirection.Input,  Source_Indicator),
                        new GenericDbParameter("@TargetFrameworks_Text", System.Data.DbType.AnsiString, 255, System.Data.ParameterDirection.Input,  TargetFrameworks_Text),
                        new GenericDbParameter("@Symbols_Table", Symbols_Table),
                        new GenericDbParameter("@PackageName_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.InputOutput,  PackageName_Id)
                    };
                }
                /// <summary>
                /// The scanner id defaults to null and is the only InputOutput entry, so a caller
                /// can leave it out and still send a parameter the procedure can write an id into.
                /// C# requires the optional argument to come after the required XML, which is why
                /// it is last.
                /// </summary>
                public static GenericDbParameter[] PackageContainerScanners_CreateOrUpdateScanner(
                    string Configuration_Xml
                ,   int? PackageContainerScanner_Id = null
                )
                {
                    // Configuration_Xml is passed as a string but declared with DbType.Xml and
                    // size -1, so its length is not limited at this layer.
                    return new GenericDbParameter[] {
                        new GenericDbParameter("@Configuration_Xml", System.Data.DbType.Xml, -1, System.Data.ParameterDirection.Input,  Configuration_Xml),
                        new GenericDbParameter("@PackageContainerScanner_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.InputOutput,  PackageContainerScanner_Id)
                    };
                }
                /// <summary>
                /// Builds a one-entry array holding only the scanner id as an Int32 input.
                /// </summary>
                public static GenericDbParameter[] PackageContainerScanners_DeleteScanner(
                    int? PackageContainerScanner_Id
                )
                {
                    return new GenericDbParameter[] {
                        new GenericDbParameter("@PackageContainerScanner_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input,  PackageContainerScanner_Id)
                    };
                }
                /// <summary>
                /// Feed_Id is optional; calling with no argument yields a one-entry array whose
                /// value is null.
                /// </summary>
                public static GenericDbParameter[] PackageContainerScanners_GetScanners(
                    int? Feed_Id = null
                )
                {
                    return new GenericDbParameter[] {
                        new GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input,  Feed_Id)
                    };
                }
                /// <summary>
                /// All four arguments are required; the status and error text are separate so a
                /// status can be recorded without any error text.
                /// </summary>
                public static GenericDbParameter[] PackageContainerScanners_UpdateScanInfo(
                    int? PackageContainerScanner_Id
                ,   System.DateTime? LastScan_Date
                ,   string LastScan_Status
                ,   string LastScan_Error_Text
                )
                {
                    // LastScan_Status is fixed-length non-Unicode with size 1, so it is meant to
                    // carry a single character, while LastScan_Error_Text is Unicode String with
                    // size -1 and no declared limit.
                    return new GenericDbParameter[] {
                        new GenericDbParameter("@PackageContainerScanner_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input,  PackageContainerScanner_Id),
                        new GenericDbParameter("@LastScan_Date", System.Data.DbType.DateTime, -1, System.Data.ParameterDirection.Input,  LastScan_Date),
                        new GenericDbParameter("@LastScan_Status", System.Data.DbType.AnsiStringFixedLength, 1, System.Data.ParameterDirection.Input,  LastScan_Status),
                        new GenericDbParameter("@LastScan_Error_Text", System.Data.DbType.String, -1, System.Data.ParameterDirection.Input,  LastScan_Error_Text)
                    };
                }
                /// <summary>
                /// Identifies a package by feed name, package id and version text rather than by
                /// numeric ids, together with who made the download and from where.
                /// </summary>
                public static GenericDbParameter[] PackageDownloads_AddDownload(
                    string Feed_Name
                ,   string Package_Id
                ,   string Version_Text
                ,   string User_Name
                ,   string IP_Address
                ,   string UserAgent_Name
                )
                {
                    return new GenericDbParameter[] {
                        new GenericDbParameter("@Feed_Name", System.Data.DbType.String, 50, System.Data.ParameterDirection.Input,  Feed_Name),
                        new GenericDbParameter("@Package_Id", System.Data.DbType.String, 255, System.Data.ParameterDirection.Input,  Package_Id),
                        new GenericDbParameter("@Version_Text", System.Data.DbType.String, 128, System.Data.ParameterDirection.Input,  Version_Text),
                        new GenericDbParameter("@User_Name", System.Data.DbType.String, 255, System.Data.ParameterDirection.Input,  User_Name),
                        new GenericDbParameter("@IP_Address", System.Data.DbType.AnsiString, 15, System.Data.ParameterDirection.Input,  IP_Address),
                        new GenericDbParameter("@UserAgent_Name", System.Data.DbType.String, 255, System.Data.ParameterDirection.Input,  UserAgent_Name)
                    };
                }
                /// <summary>
                /// Takes the same three identifying values as PackageDownloads_AddDownload.
                /// </summary>
                public static GenericDbParameter[] PackageDownloads_DeleteFakeDownloads(
                    string Feed_Name
                ,   string Package_Id
                ,   string Version_Text
                )
                {
                    // Names, types and sizes repeat those in PackageDownloads_AddDownload exactly,
                    // so a change to one should be made to both, or the same package could be
                    // described differently to the two procedures.
                    return new GenericDbParameter[] {
                        new GenericDbParameter("@Feed_Name", System.Data.DbType.String, 50, System.Data.ParameterDirection.Input,  Feed_Name),
                        new GenericDbParameter("@Package_Id", System.Data.DbType.String, 255, System.Data.ParameterDirection.Input,  Package_Id),
                        new GenericDbParameter("@Version_Text", System.Data.DbType.String, 128, System.Data.ParameterDirection.Input,  Version_Text)
                    };
                }
                /// <summary>
                /// Downloads_Count is optional and goes last; omitting it sends null as the fourth
                /// entry.
                /// </summary>
                public static GenericDbParameter[] PackageDownloads_GetDownloads(
                    string Feed_Name
                ,   string Package_Id
                ,   string Version_Text
                ,   int? Downloads_Count = null
                )
                {
                    // The first three entries match the download add and delete builders; the
                    // count is an Int32 input with size -1.
                    return new GenericDbParameter[] {
                        new GenericDbParameter("@Feed_Name", System.Data.DbType.String, 50, System.Data.ParameterDirection.Input,  Feed_Name),
                        new GenericDbParameter("@Package_Id", System.Data.DbType.String, 255, System.Data.ParameterDirection.Input,  Package_Id),
                        new GenericDbParameter("@Version_Text", System.Data.DbType.String, 128, System.Data.ParameterDirection.Input,  Version_Text),
                        new GenericDbParameter("@Downloads_Count", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input,  Downloads_Count)
                    };
                }
                /// <summary>
                /// CreateId_Indicator and PackageName_Id both default to null, so the three names
                /// alone are enough for a call.
                /// </summary>
                public static GenericDbParameter[] PackageNameIds_GetOrCreatePackageNameId(
                    string PackageType_Name
                ,   string PackageGroup_Name
                ,   string Package_Name
                ,   YNIndicator? CreateId_Indicator = null
                ,   int? PackageName_Id = null
                )
                {
                    // Type, group and name use the same non-Unicode sizes of 20, 200 and 200 as
                    // NuGet_ImportPackageVersion. PackageName_Id is InputOutput, the slot through
                    // which an id can come back.
                    return new GenericDbParameter[] {
                        new GenericDbParameter("@PackageType_Name", System.Data.DbType.AnsiString, 20, System.Data.ParameterDirection.Input,  PackageType_Name),
                        new GenericDbParameter("@PackageGroup_Name", System.Data.DbType.AnsiString, 200, System.Data.ParameterDirection.Input,  PackageGroup_Name),
                        new GenericDbParameter("@Package_Name", System.Data.DbType.AnsiString, 200, System.Data.ParameterDirection.Input,  Package_Name),
                        new GenericDbParameter("@CreateId_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, System.Data.ParameterDirection.Input,  CreateId_Indicator),
                        new GenericDbParameter("@PackageName_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.InputOutput,  PackageName_Id)
                    };
                }
                /// <summary>
                /// Feed_Id is the only required argument; the name, the instructions and the id
                /// default to null.
                /// </summary>
                public static GenericDbParameter[] Packages_CreateOrUpdateInstallInstructions(
                    int? Feed_Id
                ,   string PackageInstallInstruction_Name = null
                ,   string PackageInstallInstruction_Instructions = null
                ,   int? PackageInstallInstruction_Id = null
                )
                {
                    // The name is Unicode with size 50 and the instructions are Unicode with size
                    // -1, so only the name has a declared limit. PackageInstallInstruction_Id is
                    // InputOutput here, unlike in Packages_GetInstallInstructions and
                    // Packages_DeleteInstallInstruction where it is plain input.
                    return new GenericDbParameter[] {
                        new GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input,  Feed_Id),
                        new GenericDbParameter("@PackageInstallInstruction_Name", System.Data.DbType.String, 50, System.Data.ParameterDirection.Input,  PackageInstallInstruction_Name),
                        new GenericDbParameter("@PackageInstallInstruction_Instructions", System.Data.DbType.String, -1, System.Data.ParameterDirection.Input,  PackageInstallInstruction_Instructions),
                        new GenericDbParameter("@PackageInstallInstruction_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.InputOutput,  PackageInstallInstruction_Id)
                    };
                }
                /// <summary>
                /// Builds a one-entry array with the instruction id as an Int32 input.
                /// </summary>
                public static GenericDbParameter[] Packages_DeleteInstallInstruction(
                    int? PackageInstallInstruction_Id
                )
                {
                    return new GenericDbParameter[] {
                        new GenericDbParameter("@PackageInstallInstruction_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input,  PackageInstallInstruction_Id)
                    };
                }
                /// <summary>
                /// Both ids are required nullable ints, each sent as an Int32 input.
                /// </summary>
                public static GenericDbParameter[] Packages_DeletePackageLicense(
                    int? PackageVersion_Id
                ,   int? License_Id
                )
                {
                    // The package version id comes first and the license id second, following the
                    // argument order.
                    return new GenericDbParameter[] {
                        new GenericDbParameter("@PackageVersion_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input,  PackageVersion_Id),
                        new GenericDbParameter("@License_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input,  License_Id)
                    };
                }
                /// <summary>
                /// UseOldTable_Indicator and Delete_Count default to null; Delete_Count is
                /// InputOutput, so a caller can pass nothing and the procedure still has a slot to
                /// write the count into.
                /// </summary>
                public static GenericDbParameter[] Packages_GetDeletedPackageCount(
                    int? Feed_Id
                ,   YNIndicator? UseOldTable_Indicator = null
                ,   int? Delete_Count = null
                )
                {
                    // The indicator is declared AnsiStringFixedLength with size -1, as with every
                    // YNIndicator entry in this file.
                    return new GenericDbParameter[] {
                        new GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input,  Feed_Id),
                        new GenericDbParameter("@UseOldTable_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, System.Data.ParameterDirection.Input,  UseOldTable_Indicator),
                        new GenericDbParameter("@Delete_Count", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.InputOutput,  Delete_Count)
                    };
                }
                /// <summary>
                /// Since_Date is optional; leaving it out sends null as the second entry.
                /// </summary>
                public static GenericDbParameter[] Packages_GetDeletedPackages(
                    int? Feed_Id
                ,   System.DateTime? Since_Date = null
                )
                {
                    // Since_Date is declared DbType.DateTime with size -1.
                    return new GenericDbParameter[] {
                        new GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input,  Feed_Id),
                        new GenericDbParameter("@Since_Date", System.Data.DbType.DateTime, -1, System.Data.ParameterDirection.Input,  Since_Date)
                    };
                }
                /// <summary>
                /// Takes only Feed_Id, with no date filter, unlike Packages_GetDeletedPackages.
                /// </summary>
                public static GenericDbParameter[] Packages_GetDeletedPackages23(
                    int? Feed_Id
                )
                {
                    // Builds a one-entry array with Feed_Id as an Int32 input.
                    return new GenericDbParameter[] {
                        new GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input,  Feed_Id)
                    };
                }
                /// <summary>
                /// The instruction id is optional and plain input here, so it cannot return a value
                /// as it does in Packages_CreateOrUpdateInstallInstructions.
                /// </summary>
                public static GenericDbParameter[] Packages_GetInstallInstructions(
                    int? Feed_Id
                ,   int? PackageInstallInstruction_Id = null
                )
                {
                    // Both entries are Int32 inputs with size -1, in the order feed id then
                    // instruction id.
                    return new GenericDbParameter[] {
                        new GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input,  Feed_Id),
                        new GenericDbParameter("@PackageInstallInstruction_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input,  PackageInstallInstruction_Id)
                    };
                }
                /// <summary>
                /// All four arguments default to null, so a call with no arguments is valid and
                /// sends four null values.
                /// </summary>
                public static GenericDbParameter[] Packages_GetPackageDeployments(
                    int? Feed_Id = null
                ,   string Package_Name = null
                ,   string Group_Name = null
                ,   string Version_Text = null
                )
                {
                    // Names are Unicode with size 200 and Version_Text is Unicode with size 100,
                    // unlike the non-Unicode size 200 Package_Version used by the usage and import
                    // builders, so the two sets should not be merged without checking both
                    // procedures.
                    return new GenericDbParameter[] {
                        new GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input,  Feed_Id),
                        new GenericDbParameter("@Package_Name", System.Data.DbType.String, 200, System.Data.ParameterDirection.Input,  Package_Name),
                        new GenericDbParameter("@Group_Name", System.Data.DbType.String, 200, System.Data.ParameterDirection.Input,  Group_Name),
                        new GenericDbParameter("@Version_Text", System.Data.DbType.String, 100, System.Data.ParameterDirection.Input,  Version_Text)
                    };
                }
                /// <summary>
                /// All five arguments are optional; the order is package name, group, from feed, to
                /// feed, then version.
                /// </summary>
                public static GenericDbParameter[] Packages_GetPackagePromotions(
                    string Package_Name = null
                ,   string Group_Name = null
                ,   string From_Feed_Name = null
                ,   string To_Feed_Name = null
                ,   string Version_Text = null
                )
                {
                    // The feed names are Unicode with size 50, the same size used for Feed_Name in
                    // the download builders.
                    return new GenericDbParameter[] {
                        new GenericDbParameter("@Package_Name", System.Data.DbType.String, 200, System.Data.ParameterDirection.Input,  Package_Name),
                        new GenericDbParameter("@Group_Name", System.Data.DbType.String, 200, System.Data.ParameterDirection.Input,  Group_Name),
                        new GenericDbParameter("@From_Feed_Name", System.Data.DbType.String, 50, System.Data.ParameterDirection.Input,  From_Feed_Name),
                        new GenericDbParameter("@To_Feed_Name", System.Data.DbType.String, 50, System.Data.ParameterDirection.Input,  To_Feed_Name),
                        new GenericDbParameter("@Version_Text", System.Data.DbType.String, 100, System.Data.ParameterDirection.Input,  Version_Text)
                    };
                }
                /// <summary>
                /// None of the eight arguments has a default, so every caller passes all of them,
                /// null where a value is unused. PackgeIdSearch_Text is spelled this way in both
                /// the argument and the "@" name, and the two spellings must stay the same.
                /// </summary>
                public static GenericDbParameter[] Packages_GetPackages(
                    string FeedIds_Csv
                ,   string PackgeIdSearch_Text
                ,   YNIndicator? Cached_Indicator
                ,   YNIndicator? NoLicense_Indicator
                ,   string OrderBy_Name
                ,   YNIndicator? OrderByDesc_Indicator
                ,   int? Skip_Count
                ,   int? Take_Count
                )
                {
                    // FeedIds_Csv, PackgeIdSearch_Text and OrderBy_Name are non-Unicode with size
                    // -1; Skip_Count and Take_Count are Int32 inputs passed through without any
                    // range check.
                    return new GenericDbParameter[] {
                        new GenericDbParameter("@FeedIds_Csv", System.Data.DbType.AnsiString, -1, System.Data.ParameterDirection.Input,  FeedIds_Csv),
                        new GenericDbParameter("@PackgeIdSearch_Text", System.Data.DbType.AnsiString, -1, System.Data.ParameterDirection.Input,  PackgeIdSearch_Text),
                        new GenericDbParameter("@Cached_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, System.Data.ParameterDirection.Input,  Cached_Indicator),
                        new GenericDbParameter("@NoLicense_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, System.Data.ParameterDirection.Input,  NoLicense_Indicator),
                        new GenericDbParameter("@OrderBy_Name", System.Data.DbType.AnsiString, -1, System.Data.ParameterDirection.Input,  OrderBy_Name),
                        new GenericDbParameter("@OrderByDesc_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, System.Data.ParameterDirection.Input,  OrderByDesc_Indicator),
                        new GenericDbParameter("@Skip_Count", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input,  Skip_Count),
                        new GenericDbParameter("@Take_Count", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input,  Take_Count)
                    };
                }
                /// <summary>
                /// All three arguments are required here, including UseOldTable_Indicator, which is
                /// optional in Packages_GetDeletedPackageCount.
                /// </summary>
                public static GenericDbParameter[] Packages_PurgeDeleteRecords(
                    int? Feed_Id
                ,   System.DateTime? Before_Date
                ,   YNIndicator? UseOldTable_Indicator
                )
                {
                    // Before_Date is declared DbType.DateTime with size -1, and the indicator is
                    // fixed-length non-Unicode.
                    return new GenericDbParameter[] {
                        new GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input,  Feed_Id),
                        new GenericDbParameter("@Before_Date", System.Data.DbType.DateTime, -1, System.Data.ParameterDirection.Input,  Before_Date),
                        new GenericDbParameter("@UseOldTable_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, System.Data.ParameterDirection.Input,  UseOldTable_Indicator)
                    };
                }
                /// <summary>
                /// Group, package name, version and file type arrive as byte arrays, not strings,
                /// so the caller has to turn the text into bytes before calling.
                /// </summary>
                public static GenericDbParameter[] Packages_RecordPackageDelete(
                    int? Feed_Id
                ,   byte[] Group_Name
                ,   byte[] Package_Name
                ,   byte[] Version_Text
                ,   byte[] File_Type
                ,   System.DateTime? DeletedOn_Date
                )
                {
                    // The byte arrays go out as DbType.Binary with sizes 200, 255, 200 and 20;
                    // Package_Name is 255 here, while the string package names elsewhere in this
                    // file are declared with size 200.
                    return new GenericDbParameter[] {
                        new GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input,  Feed_Id),
                        new GenericDbParameter("@Group_Name", System.Data.DbType.Binary, 200, System.Data.ParameterDirection.Input,  Group_Name),
                        new GenericDbParameter("@Package_Name", System.Data.DbType.Binary, 255, System.Data.ParameterDirection.Input,  Package_Name),
                        new GenericDbParameter("@Version_Text", System.Data.DbType.Binary, 200, System.Data.ParameterDirection.Input,  Version_Text),
                        new GenericDbParameter("@File_Type", System.Data.DbType.Binary, 20, System.Data.ParameterDirection.Input,  File_Type),
                        new GenericDbParameter("@DeletedOn_Date", System.Data.DbType.DateTime, -1, System.Data.ParameterDirection.Input,  DeletedOn_Date)
                    };
                }
                /// <summary>
                /// Ten required arguments are followed by PackageDeployment_Id, which defaults to
                /// null because C# requires optional arguments to come after the required ones.
                /// </summary>
                public static GenericDbParameter[] Packages_RecordPackageDeployment(
                    int? Feed_Id
                ,   string Package_Name
                ,   string Group_Name
                ,   string Version_Text
                ,   string Application_Name
                ,   string Url_Text
                ,   string DeploymentTarget_Name
                ,   System.DateTime? Deployment_Date
                ,   string DeployedBy_User_Name
                ,   string Description_Text
                ,   int? PackageDeployment_Id = null
                )
                {
                    // Application_Name alone is non-Unicode with size 255, while the other names
                    // are Unicode; Description_Text has size -1, and the deployment id is the only
                    // InputOutput entry.
                    return new GenericDbParameter[] {
                        new GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input,  Feed_Id),
                        new GenericDbParameter("@Package_Name", System.Data.DbType.String, 200, System.Data.ParameterDirection.Input,  Package_Name),
                        new GenericDbParameter("@Group_Name", System.Data.DbType.String, 200, System.Data.ParameterDirection.Input,  Group_Name),
                        new GenericDbParameter("@Version_Text", System.Data.DbType.String, 100, System.Data.ParameterDirection.Input,  Version_Text),
                        new GenericDbParameter("@Application_Name", System.Data.DbType.AnsiString, 255, System.Data.ParameterDirection.Input,  Application_Name),
                        new GenericDbParameter("@Url_Text", System.Data.DbType.String, 255, System.Data.ParameterDirection.Input,  Url_Text),
                        new GenericDbParameter("@DeploymentTarget_Name", System.Data.DbType.String, 255, System.Data.ParameterDirection.Input,  DeploymentTarget_Name),
                        new GenericDbParameter("@Deployment_Date", System.Data.DbType.DateTime, -1, System.Data.ParameterDirection.Input,  Deployment_Date),
                        new GenericDbParameter("@DeployedBy_User_Name", System.Data.DbType.String, 255, System.Data.ParameterDirection.Input,  DeployedBy_User_Name),
                        new GenericDbParameter("@Description_Text", System.Data.DbType.String, -1, System.Data.ParameterDirection.Input,  Description_Text),
                        new GenericDbParameter("@PackageDeployment_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.InputOutput,  PackageDeployment_Id)
                    };
                }
                /// <summary>
                /// Licenses_Table is any IEnumerable, handed on without being enumerated or copied
                /// here.
                /// </summary>
                public static GenericDbParameter[] Packages_RecordPackageLicenses(
                    int? PackageVersion_Id
                ,   System.Collections.IEnumerable Licenses_Table
                )
                {
                    // Like Symbols_Table, the license table uses the two-argument
                    // GenericDbParameter constructor, so no DbType, size or direction is given
                    // here.
                    return new GenericDbParameter[] {
                        new GenericDbParameter("@PackageVersion_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input,  PackageVersion_Id),
                        new GenericDbParameter("@Licenses_Table", Licenses_Table)
                    };
                }
                /// <summary>
                /// New_Version_Text and PackagePromotion_Id are optional; the other seven arguments
                /// are required even when their value is null.
                /// </summary>
                public static GenericDbParameter[] Packages_RecordPackagePromotion(
                    string Package_Name
                ,   string Version_Text
                ,   string Group_Name
                ,   string From_Feed_Name
                ,   string To_Feed_Name
                ,   string PromotedBy_User_Name
                ,   string Comments_Text
                ,   string New_Version_Text = null
                ,   int? PackagePromotion_Id = null
                )
                {
                    // Version_Text and New_Version_Text are both Unicode with size 100;
                    // Comments_Text has size -1, and PackagePromotion_Id is InputOutput.
                    return new GenericDbParameter[] {
                        new GenericDbParameter("@Package_Name", System.Data.DbType.String, 200, System.Data.ParameterDirection.Input,  Package_Name),
                        new GenericDbParameter("@Version_Text", System.Data.DbType.String, 100, System.Data.ParameterDirection.Input,  Version_Text),
                        new GenericDbParameter("@Group_Name", System.Data.DbType.String, 200, System.Data.ParameterDirection.Input,  Group_Name),
                        new GenericDbParameter("@From_Feed_Name", System.Data.DbType.String, 50, System.Data.ParameterDirection.Input,  From_Feed_Name),
                        new GenericDbParameter("@To_Feed_Name", System.Data.DbType.String, 50, System.Data.ParameterDirection.Input,  To_Feed_Name),
                        new GenericDbParameter("@PromotedBy_User_Name", System.Data.DbType.String, 255, System.Data.ParameterDirection.Input,  PromotedBy_User_Name),
                        new GenericDbParameter("@Comments_Text", System.Data.DbType.String, -1, System.Data.ParameterDirection.Input,  Comments_Text),
                        new GenericDbParameter("@New_Version_Text", System.Data.DbType.String, 100, System.Data.ParameterDirection.Input,  New_Version_Text),
                        new GenericDbParameter("@PackagePromotion_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.InputOutput,  PackagePromotion_Id)
                    };
                }
                /// <summary>
                /// All four arguments are required and describe one usage row by server, package
                /// version id, details link and status.
                /// </summary>
                public static GenericDbParameter[] PackageUsage_AddManualUsage(
                    string Server_Name
                ,   int? PackageVersion_Id
                ,   string Details_Url
                ,   string PackageStatus_Code
                )
                {
                    // Server_Name is Unicode with size 100, Details_Url is non-Unicode with size
                    // 256, and PackageStatus_Code is fixed-length non-Unicode with size 1 for a
                    // single character.
                    return new GenericDbParameter[] {
                        new GenericDbParameter("@Server_Name", System.Data.DbType.String, 100, System.Data.ParameterDirection.Input,  Server_Name),
                        new GenericDbParameter("@PackageVersion_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input,  PackageVersion_Id),
                        new GenericDbParameter("@Details_Url", System.Data.DbType.AnsiString, 256, System.Data.ParameterDirection.Input,  Details_Url),
                        new GenericDbParameter("@PackageStatus_Code", System.Data.DbType.AnsiStringFixedLength, 1, System.Data.ParameterDirection.Input,  PackageStatus_Code)
                    };
                }
                /// <summary>
                /// Builds a one-entry array with the usage id as an Int32 input.
                /// </summary>
                public static GenericDbParameter[] PackageUsage_DeleteUsage(
                    int? PackageUsage_Id
                )
                {
                    return new GenericDbParameter[] {
                        new GenericDbParameter("@PackageUsage_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input,  PackageUsage_Id)
                    };
                }
                /// <summary>
                /// Only Package_Version is optional; leaving it out sends null as the last entry.
                /// </summary>
                public static GenericDbParameter[] PackageUsage_GetUsage(
                    int? Feed_Id
                ,   string PackageType_Name
                ,   string PackageGroup_Name
                ,   string Package_Name
                ,   string Package_Version = null
                )
                {
                    // Type, group, name and version use the same non-Unicode sizes of 20, 200, 200
                    // and 200 as NuGet_ImportPackageVersion and
                    // PackageNameIds_GetOrCreatePackageNameId, so all three should be changed
                    // together.
                    return new GenericDbParameter[] {
                        new GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input,  Feed_Id),
                        new GenericDbParameter("@PackageType_Name", System.Data.DbType.AnsiString, 20, System.Data.ParameterDirection.Input,  PackageType_Name),
                        new GenericDbParameter("@PackageGroup_Name", System.Data.DbType.AnsiString, 200, System.Data.ParameterDirection.Input,  PackageGroup_Name),
                        new GenericDbParameter("@Package_Name", System.Data.DbType.AnsiString, 200, System.Data.ParameterDirection.Input,  Package_Name),
                        new GenericDbParameter("@Package_Version", System.Data.DbType.AnsiString, 200, System.Data.ParameterDirection.Input,  Package_Version)
                    };
                }

            }
        }
    }
}
