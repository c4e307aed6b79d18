/*
 * Builds the argument arrays for named database operations, one static method per operation,
 * turning typed C# values into GenericDbParameter entries that each carry an '@'-prefixed name, a
 * DbType, a size, a direction and a value. The methods keep no state and call nothing beyond the
 * GenericDbParameter constructor, ToSqlValue on VarBinaryInput arguments, and Array.Empty, so
 * their results depend only on their arguments. Operations without arguments share the array from
 * Array.Empty, and the rest allocate a new array per call. Parameters marked InputOutput send the
 * supplied value, often a null default, in a slot the database can also write back to.
 */
using System;
using System.Data;
using System.Data.Common;
using Privobex.Data;

namespace Privobex.AlreFen.Data
{
    public static partial class DB
    {
        public sealed partial class Context : AlreFenDatabaseContext
        {
            private static partial class ArgFactory
            {
                /// <summary>
                /// Feed_Id is wrapped as a single Int32 input. A null Feed_Id is handed to the
                /// parameter as null rather than the parameter being left out, so the array always
                /// holds exactly one entry.
                /// </summary>
                public static GenericDbParameter[] BowerPackages_GetPackages(Int32? Feed_Id)
                {
                    // Fixed-width numeric and date types are given a size of -1 throughout this
                    // file. Most text and binary parameters state a length, but a few also use -1,
                    // such as Value_Text, Status_Text and the VarBinaryInput payloads.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                    };
                }

                /// <summary>
                /// Package_Name is declared here as DbType.String, which is Unicode, with a limit
                /// of 200. The Conda methods below declare a parameter of the same name as
                /// AnsiString, so copying a line between the two groups would change the text type
                /// that is sent.
                /// </summary>
                public static GenericDbParameter[] BowerPackages_IncrementHitCount(Int32? Feed_Id, String Package_Name)
                {
                    // The entries run in the order of the method's arguments: Feed_Id first, then
                    // Package_Name. Every method in this file lists its parameters in the same
                    // order as its C# signature.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                        new GenericDbParameter("@Package_Name", System.Data.DbType.String, 200, ParameterDirection.Input, Package_Name),
                    };
                }

                /// <summary>
                /// The only argument is InputOutput and defaults to null, so a caller can omit it
                /// and still supply the slot the database writes to. The YNIndicator value itself
                /// is passed with DbType.AnsiStringFixedLength, so any conversion to a character
                /// happens past this method.
                /// </summary>
                public static GenericDbParameter[] CheckSqlServerDbo(Privobex.Data.YNIndicator? IsOwner_Indicator = null)
                {
                    // With the default argument, the array holds one InputOutput parameter whose
                    // initial value is null. The caller's own variable is not changed, because the
                    // argument is passed by value.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@IsOwner_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, ParameterDirection.InputOutput, IsOwner_Indicator),
                    };
                }

                /// <summary>
                /// AdditionalData_Bytes.ToSqlValue() runs while the array is being built, so the
                /// conversion happens at this call and not when the command executes. Upload_Id is
                /// declared as AnsiString with a limit of 100 in all four upload methods that take
                /// it.
                /// </summary>
                public static GenericDbParameter[] ChunkedUploads_AddPart(Int32? Feed_Id, String Upload_Id, Int64? Part_Size, Privobex.Data.VarBinaryInput AdditionalData_Bytes)
                {
                    // For example, Feed_Id 3, Upload_Id "abc" and Part_Size 1048576 give four
                    // input parameters in that order. The last one holds whatever ToSqlValue
                    // returns for the part bytes. Part_Size is Int64, so a size above
                    // Int32.MaxValue fits.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                        new GenericDbParameter("@Upload_Id", System.Data.DbType.AnsiString, 100, ParameterDirection.Input, Upload_Id),
                        new GenericDbParameter("@Part_Size", System.Data.DbType.Int64, -1, ParameterDirection.Input, Part_Size),
                        new GenericDbParameter("@AdditionalData_Bytes", System.Data.DbType.Binary, -1, ParameterDirection.Input, AdditionalData_Bytes.ToSqlValue()),
                    };
                }

                /// <summary>
                /// This method takes the same two arguments, with the same types and limits, as
                /// ChunkedUploads_GetUpload. Only the operation they are built for differs.
                /// </summary>
                public static GenericDbParameter[] ChunkedUploads_DeleteUpload(Int32? Feed_Id, String Upload_Id)
                {
                    // Feed_Id and Upload_Id are declared here exactly as in AddPart, GetUpload and
                    // StartUpload, so an upload identified in one call matches the others.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                        new GenericDbParameter("@Upload_Id", System.Data.DbType.AnsiString, 100, ParameterDirection.Input, Upload_Id),
                    };
                }

                /// <summary>
                /// The argument list is the same as DeleteUpload's. A null Feed_Id or Upload_Id is
                /// passed through as a null value and is not rejected here.
                /// </summary>
                public static GenericDbParameter[] ChunkedUploads_GetUpload(Int32? Feed_Id, String Upload_Id)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                        new GenericDbParameter("@Upload_Id", System.Data.DbType.AnsiString, 100, ParameterDirection.Input, Upload_Id),
                    };
                }

                /// <summary>
                /// Feed_Id is optional. Calling with no argument yields a one-element array whose
                /// value is null, not an empty array.
                /// </summary>
                public static GenericDbParameter[] ChunkedUploads_GetUploadParts(Int32? Feed_Id = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                    };
                }

                public static GenericDbParameter[] ChunkedUploads_GetUploads(Int32? Feed_Id = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                    };
                }

                /// <summary>
                /// This method sets up a chunked upload with six inputs. Expected_Length and
                /// BytesReceived_Count are Int64, Started_Date goes out as DbType.DateTime, and the
                /// optional extra data passes through ToSqlValue, as it does in AddPart.
                /// </summary>
                public static GenericDbParameter[] ChunkedUploads_StartUpload(Int32? Feed_Id, String Upload_Id, Int64? Expected_Length, System.DateTime? Started_Date, Privobex.Data.VarBinaryInput AdditionalData_Bytes, Int64? BytesReceived_Count)
                {
                    // For example, Expected_Length 5000000, BytesReceived_Count 0 and a
                    // Started_Date produce six inputs ordered Feed_Id, Upload_Id, Expected_Length,
                    // Started_Date, AdditionalData_Bytes, BytesReceived_Count.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                        new GenericDbParameter("@Upload_Id", System.Data.DbType.AnsiString, 100, ParameterDirection.Input, Upload_Id),
                        new GenericDbParameter("@Expected_Length", System.Data.DbType.Int64, -1, ParameterDirection.Input, Expected_Length),
                        new GenericDbParameter("@Started_Date", System.Data.DbType.DateTime, -1, ParameterDirection.Input, Started_Date),
                        new GenericDbParameter("@AdditionalData_Bytes", System.Data.DbType.Binary, -1, ParameterDirection.Input, AdditionalData_Bytes.ToSqlValue()),
                        new GenericDbParameter("@BytesReceived_Count", System.Data.DbType.Int64, -1, ParameterDirection.Input, BytesReceived_Count),
                    };
                }

                /// <summary>
                /// Primary_Indicator is the only InputOutput entry, and it defaults to null.
                /// NodeType_Code is declared as fixed-length AnsiString of size 1, and this method
                /// does not check that the string passed has exactly one character.
                /// </summary>
                public static GenericDbParameter[] ClusterNodes_CheckPrimary(String Node_Name, String NodeType_Code, Int32? FailOver_Minutes, Privobex.Data.YNIndicator? Primary_Indicator = null)
                {
                    // Node_Name is Unicode with a limit of 100, while NodeType_Code is
                    // single-width ANSI. The same pair of declarations appears in CreateOrUpdate,
                    // DeleteNode and, for the code alone, GetNodes.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Node_Name", System.Data.DbType.String, 100, ParameterDirection.Input, Node_Name),
                        new GenericDbParameter("@NodeType_Code", System.Data.DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, NodeType_Code),
                        new GenericDbParameter("@FailOver_Minutes", System.Data.DbType.Int32, -1, ParameterDirection.Input, FailOver_Minutes),
                        new GenericDbParameter("@Primary_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, ParameterDirection.InputOutput, Primary_Indicator),
                    };
                }

                /// <summary>
                /// ClusterNode_Id comes last and is InputOutput with a null default, so the caller
                /// can leave it out. Node_Configuration is a plain string sent with DbType.Xml;
                /// this method neither parses nor validates it.
                /// </summary>
                public static GenericDbParameter[] ClusterNodes_CreateOrUpdate(String Node_Name, String NodeType_Code, String Node_Configuration, Int32? ClusterNode_Id = null)
                {
                    // Four parameters are built, three inputs and then the InputOutput
                    // ClusterNode_Id, in the same order as the signature.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Node_Name", System.Data.DbType.String, 100, ParameterDirection.Input, Node_Name),
                        new GenericDbParameter("@NodeType_Code", System.Data.DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, NodeType_Code),
                        new GenericDbParameter("@Node_Configuration", System.Data.DbType.Xml, -1, ParameterDirection.Input, Node_Configuration),
                        new GenericDbParameter("@ClusterNode_Id", System.Data.DbType.Int32, -1, ParameterDirection.InputOutput, ClusterNode_Id),
                    };
                }

                /// <summary>
                /// The node is identified by name and type code only, with the same sizes and text
                /// types as in CheckPrimary and CreateOrUpdate.
                /// </summary>
                public static GenericDbParameter[] ClusterNodes_DeleteNode(String Node_Name, String NodeType_Code)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Node_Name", System.Data.DbType.String, 100, ParameterDirection.Input, Node_Name),
                        new GenericDbParameter("@NodeType_Code", System.Data.DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, NodeType_Code),
                    };
                }

                /// <summary>
                /// NodeType_Code is optional. When it is omitted, the single parameter is still
                /// sent, with a null value.
                /// </summary>
                public static GenericDbParameter[] ClusterNodes_GetNodes(String NodeType_Code = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@NodeType_Code", System.Data.DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, NodeType_Code),
                    };
                }

                /// <summary>
                /// The node is identified by its numeric ClusterNode_Id here, not by name and type
                /// code. The endpoint text is AnsiString with a limit of 100.
                /// </summary>
                public static GenericDbParameter[] ClusterNodes_SetMessengerEndpoint(Int32? ClusterNode_Id, String MessengerEndpointAddress_Text)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@ClusterNode_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, ClusterNode_Id),
                        new GenericDbParameter("@MessengerEndpointAddress_Text", System.Data.DbType.AnsiString, 100, ParameterDirection.Input, MessengerEndpointAddress_Text),
                    };
                }

                /// <summary>
                /// IconHash_Bytes is declared as 16 bytes of binary, matching the same parameter in
                /// Conda_ImportPackageVersion. Build_Number and Icon_Size are Int32 inputs that may
                /// be null.
                /// </summary>
                public static GenericDbParameter[] Conda_CreateOrUpdatePackageVersion(Int32? Feed_Id, Int32? PackageVersion_Id, Int32? Build_Number, Byte[] IconHash_Bytes, Int32? Icon_Size)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                        new GenericDbParameter("@PackageVersion_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, PackageVersion_Id),
                        new GenericDbParameter("@Build_Number", System.Data.DbType.Int32, -1, ParameterDirection.Input, Build_Number),
                        new GenericDbParameter("@IconHash_Bytes", System.Data.DbType.Binary, 16, ParameterDirection.Input, IconHash_Bytes),
                        new GenericDbParameter("@Icon_Size", System.Data.DbType.Int32, -1, ParameterDirection.Input, Icon_Size),
                    };
                }

                /// <summary>
                /// Package_Name is optional and declared as AnsiString 200, unlike the Unicode
                /// declaration in BowerPackages_IncrementHitCount.
                /// </summary>
                public static GenericDbParameter[] Conda_GetLatestPackages(Int32? Feed_Id, String Package_Name = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                        new GenericDbParameter("@Package_Name", System.Data.DbType.AnsiString, 200, ParameterDirection.Input, Package_Name),
                    };
                }

                /// <summary>
                /// StableOnly_Indicator is a plain Input here, while most YNIndicator arguments in
                /// this file are InputOutput. Both filters default to null and are still sent when
                /// omitted.
                /// </summary>
                public static GenericDbParameter[] Conda_GetLatestPackageVersions(Int32? Feed_Id, Privobex.Data.YNIndicator? StableOnly_Indicator = null, String SearchTerm_Text = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                        new GenericDbParameter("@StableOnly_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, StableOnly_Indicator),
                        new GenericDbParameter("@SearchTerm_Text", System.Data.DbType.AnsiString, 200, ParameterDirection.Input, SearchTerm_Text),
                    };
                }

                /// <summary>
                /// Package_Name and Version_Text are optional AnsiString values of up to 200.
                /// Omitting both sends only Feed_Id with a real value and two null entries.
                /// </summary>
                public static GenericDbParameter[] Conda_GetPackages(Int32? Feed_Id, String Package_Name = null, String Version_Text = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                        new GenericDbParameter("@Package_Name", System.Data.DbType.AnsiString, 200, ParameterDirection.Input, Package_Name),
                        new GenericDbParameter("@Version_Text", System.Data.DbType.AnsiString, 200, ParameterDirection.Input, Version_Text),
                    };
                }

                /// <summary>
                /// Seven inputs are built. PackageType_Name is limited to 20 and the other text
                /// fields to 200. All five text arguments are optional and become null-valued
                /// parameters when left out.
                /// </summary>
                public static GenericDbParameter[] Conda_GetPackageVersion(Int32? Feed_Id, Int32? PackageVersion_Id, String PackageType_Name = null, String PackageGroup_Name = null, String Package_Name = null, String Package_Version = null, String Qualifier_Text = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                        new GenericDbParameter("@PackageVersion_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, PackageVersion_Id),
                        new GenericDbParameter("@PackageType_Name", System.Data.DbType.AnsiString, 20, ParameterDirection.Input, PackageType_Name),
                        new GenericDbParameter("@PackageGroup_Name", System.Data.DbType.AnsiString, 200, ParameterDirection.Input, PackageGroup_Name),
                        new GenericDbParameter("@Package_Name", System.Data.DbType.AnsiString, 200, ParameterDirection.Input, Package_Name),
                        new GenericDbParameter("@Package_Version", System.Data.DbType.AnsiString, 200, ParameterDirection.Input, Package_Version),
                        new GenericDbParameter("@Qualifier_Text", System.Data.DbType.AnsiString, 200, ParameterDirection.Input, Qualifier_Text),
                    };
                }

                /// <summary>
                /// Twenty parameters are built in signature order. The four hash arrays are sized
                /// 16, 20, 32 and 64 bytes, which are the digest lengths of MD5, SHA-1, SHA-256 and
                /// SHA-512. PackageName_Id is last and is the only InputOutput entry, with a null
                /// default.
                /// </summary>
                public static GenericDbParameter[] Conda_ImportPackageVersion(Int32? Feed_Id, String PackageType_Name, String PackageGroup_Name, String Package_Name, String Package_Version, String Qualifier_Text, System.DateTime? Published_Date, Int64? Package_Size, Int64? Download_Count, System.DateTime? LastDownloaded_Date, Privobex.Data.YNIndicator? Cached_Indicator, Privobex.Data.VarBinaryInput Manifest_Bytes, Byte[] Hash_MD5_Bytes, Byte[] Hash_SHA1_Bytes, Byte[] Hash_SHA256_Bytes, Byte[] Hash_SHA512_Bytes, Int32? Build_Number, Byte[] IconHash_Bytes, Int32? Icon_Size, Int32? PackageName_Id = null)
                {
                    // Manifest_Bytes passes through ToSqlValue like the other VarBinaryInput
                    // arguments. Icon and build fields are declared as in
                    // Conda_CreateOrUpdatePackageVersion, so values stored by either call use the
                    // same widths.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                        new GenericDbParameter("@PackageType_Name", System.Data.DbType.AnsiString, 20, ParameterDirection.Input, PackageType_Name),
                        new GenericDbParameter("@PackageGroup_Name", System.Data.DbType.AnsiString, 200, ParameterDirection.Input, PackageGroup_Name),
                        new GenericDbParameter("@Package_Name", System.Data.DbType.AnsiString, 200, ParameterDirection.Input, Package_Name),
                        new GenericDbParameter("@Package_Version", System.Data.DbType.AnsiString, 200, ParameterDirection.Input, Package_Version),
                        new GenericDbParameter("@Qualifier_Text", System.Data.DbType.AnsiString, 200, ParameterDirection.Input, Qualifier_Text),
                        new GenericDbParameter("@Published_Date", System.Data.DbType.DateTime, -1, ParameterDirection.Input, Published_Date),
                        new GenericDbParameter("@Package_Size", System.Data.DbType.Int64, -1, ParameterDirection.Input, Package_Size),
                        new GenericDbParameter("@Download_Count", System.Data.DbType.Int64, -1, ParameterDirection.Input, Download_Count),
                        new GenericDbParameter("@LastDownloaded_Date", System.Data.DbType.DateTime, -1, ParameterDirection.Input, LastDownloaded_Date),
                        new GenericDbParameter("@Cached_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, Cached_Indicator),
                        new GenericDbParameter("@Manifest_Bytes", System.Data.DbType.Binary, -1, ParameterDirection.Input, Manifest_Bytes.ToSqlValue()),
                        new GenericDbParameter("@Hash_MD5_Bytes", System.Data.DbType.Binary, 16, ParameterDirection.Input, Hash_MD5_Bytes),
                        new GenericDbParameter("@Hash_SHA1_Bytes", System.Data.DbType.Binary, 20, ParameterDirection.Input, Hash_SHA1_Bytes),
                        new GenericDbParameter("@Hash_SHA256_Bytes", System.Data.DbType.Binary, 32, ParameterDirection.Input, Hash_SHA256_Bytes),
                        new GenericDbParameter("@Hash_SHA512_Bytes", System.Data.DbType.Binary, 64, ParameterDirection.Input, Hash_SHA512_Bytes),
                        new GenericDbParameter("@Build_Number", System.Data.DbType.Int32, -1, ParameterDirection.Input, Build_Number),
                        new GenericDbParameter("@IconHash_Bytes", System.Data.DbType.Binary, 16, ParameterDirection.Input, IconHash_Bytes),
                        new GenericDbParameter("@Icon_Size", System.Data.DbType.Int32, -1, ParameterDirection.Input, Icon_Size),
                        new GenericDbParameter("@PackageName_Id", System.Data.DbType.Int32, -1, ParameterDirection.InputOutput, PackageName_Id),
                    };
                }

                /// <summary>
                /// This operation takes no parameters.
                /// </summary>
                public static GenericDbParameter[] Configuration_GetConfiguration()
                {
                    // Array.Empty returns a shared zero-length array, so no allocation happens per
                    // call and every caller receives the same instance.
                    return Array.Empty<GenericDbParameter>();
                }

                /// <summary>
                /// Key_Name is AnsiString with a limit of 200, declared the same way as in
                /// Configuration_SetValue, so a key written by one call is sent identically by the
                /// other.
                /// </summary>
                public static GenericDbParameter[] Configuration_GetValue(String Key_Name)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Key_Name", System.Data.DbType.AnsiString, 200, ParameterDirection.Input, Key_Name),
                    };
                }

                /// <summary>
                /// Value_Text is Unicode with size -1, while Key_Name keeps the same ANSI 200
                /// declaration as in Configuration_GetValue.
                /// </summary>
                public static GenericDbParameter[] Configuration_SetValue(String Key_Name, String Value_Text)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Key_Name", System.Data.DbType.AnsiString, 200, ParameterDirection.Input, Key_Name),
                        new GenericDbParameter("@Value_Text", System.Data.DbType.String, -1, ParameterDirection.Input, Value_Text),
                    };
                }

                /// <summary>
                /// An entry is identified by the pair Connector_Id and Machine_Name. Machine_Name
                /// is AnsiString 200 in every ConnectorIndexFiles method that takes it.
                /// </summary>
                public static GenericDbParameter[] ConnectorIndexFiles_DeleteEntry(Int32? Connector_Id, String Machine_Name)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Connector_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, Connector_Id),
                        new GenericDbParameter("@Machine_Name", System.Data.DbType.AnsiString, 200, ParameterDirection.Input, Machine_Name),
                    };
                }

                /// <summary>
                /// There are no arguments, so the shared empty array is returned.
                /// </summary>
                public static GenericDbParameter[] ConnectorIndexFiles_GetConnectorIndexFiles()
                {
                    return Array.Empty<GenericDbParameter>();
                }

                /// <summary>
                /// Locked_Indicator is InputOutput with a null default, so a caller passes only the
                /// connector and machine and gets a slot the database can fill.
                /// </summary>
                public static GenericDbParameter[] ConnectorIndexFiles_IsLockTaken(Int32? Connector_Id, String Machine_Name, Privobex.Data.YNIndicator? Locked_Indicator = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Connector_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, Connector_Id),
                        new GenericDbParameter("@Machine_Name", System.Data.DbType.AnsiString, 200, ParameterDirection.Input, Machine_Name),
                        new GenericDbParameter("@Locked_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, ParameterDirection.InputOutput, Locked_Indicator),
                    };
                }

                /// <summary>
                /// This check is keyed by Feed_Id rather than by the Connector_Id and Machine_Name
                /// pair. Locked_Indicator is again an InputOutput slot that defaults to null.
                /// </summary>
                public static GenericDbParameter[] ConnectorIndexFiles_IsLockTakenForFeed(Int32? Feed_Id, Privobex.Data.YNIndicator? Locked_Indicator = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                        new GenericDbParameter("@Locked_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, ParameterDirection.InputOutput, Locked_Indicator),
                    };
                }

                /// <summary>
                /// There are no arguments, and Array.Empty supplies the shared zero-length array.
                /// </summary>
                public static GenericDbParameter[] ConnectorIndexFiles_PurgeUnknownNodes()
                {
                    return Array.Empty<GenericDbParameter>();
                }

                /// <summary>
                /// Only Machine_Name is sent, so the operation covers one machine without naming a
                /// connector.
                /// </summary>
                public static GenericDbParameter[] ConnectorIndexFiles_ReleaseAllLocks(String Machine_Name)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Machine_Name", System.Data.DbType.AnsiString, 200, ParameterDirection.Input, Machine_Name),
                    };
                }

                /// <summary>
                /// This method takes the same connector and machine pair as DeleteEntry and
                /// IsLockTaken, with identical declarations.
                /// </summary>
                public static GenericDbParameter[] ConnectorIndexFiles_ReleaseLock(Int32? Connector_Id, String Machine_Name)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Connector_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, Connector_Id),
                        new GenericDbParameter("@Machine_Name", System.Data.DbType.AnsiString, 200, ParameterDirection.Input, Machine_Name),
                    };
                }

                public static GenericDbParameter[] ConnectorIndexFiles_SetStatus(Int32? Connector_Id, String Machine_Name, String Status_Text = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Connector_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, Connector_Id),
                        new GenericDbParameter("@Machine_Name", System.Data.DbType.AnsiString, 200, ParameterDirection.Input, Machine_Name),
                        new GenericDbParameter("@Status_Text", System.Data.DbType.String, -1, ParameterDirection.Input, Status_Text),
                    };
                }

                /// <summary>
                /// Stale_Date is a DateTime input, and Locked_Indicator is InputOutput and last,
                /// defaulting to null. Unlike in SetStatus, Status_Text is required here, though
                /// null can still be passed explicitly.
                /// </summary>
                public static GenericDbParameter[] ConnectorIndexFiles_TryAcquireLock(Int32? Connector_Id, String Machine_Name, String Status_Text, System.DateTime? Stale_Date, Privobex.Data.YNIndicator? Locked_Indicator = null)
                {
                    // Five parameters are built in signature order: four inputs and then the
                    // InputOutput Locked_Indicator.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Connector_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, Connector_Id),
                        new GenericDbParameter("@Machine_Name", System.Data.DbType.AnsiString, 200, ParameterDirection.Input, Machine_Name),
                        new GenericDbParameter("@Status_Text", System.Data.DbType.String, -1, ParameterDirection.Input, Status_Text),
                        new GenericDbParameter("@Stale_Date", System.Data.DbType.DateTime, -1, ParameterDirection.Input, Stale_Date),
                        new GenericDbParameter("@Locked_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, ParameterDirection.InputOutput, Locked_Indicator),
                    };
                }

                /// <summary>
                /// Connector_Id is InputOutput and optional, so it can be omitted or given an
                /// existing id. Connector_Name is Unicode 100, Connector_Url is ANSI 250, and the
                /// configuration string is sent as DbType.Xml without any parsing here.
                /// </summary>
                public static GenericDbParameter[] Connectors_CreateOrUpdateConnector(String FeedType_Name, String Connector_Name, String Connector_Url, String ConnectorConfiguration_Xml, Int32? Connector_Id = null)
                {
                    // FeedType_Name is AnsiString with a limit of 20, the same width as
                    // PackageType_Name in the Conda methods.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@FeedType_Name", System.Data.DbType.AnsiString, 20, ParameterDirection.Input, FeedType_Name),
                        new GenericDbParameter("@Connector_Name", System.Data.DbType.String, 100, ParameterDirection.Input, Connector_Name),
                        new GenericDbParameter("@Connector_Url", System.Data.DbType.AnsiString, 250, ParameterDirection.Input, Connector_Url),
                        new GenericDbParameter("@ConnectorConfiguration_Xml", System.Data.DbType.Xml, -1, ParameterDirection.Input, ConnectorConfiguration_Xml),
                        new GenericDbParameter("@Connector_Id", System.Data.DbType.Int32, -1, ParameterDirection.InputOutput, Connector_Id),
                    };
                }

                /// <summary>
                /// Populated_Date and Request_Count default to null. A call with only
                /// ConnectorResponse_Id still sends all three parameters, with the last two null.
                /// </summary>
                public static GenericDbParameter[] Connectors_DeleteCachedResponse(Int32? ConnectorResponse_Id, System.DateTime? Populated_Date = null, Int32? Request_Count = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@ConnectorResponse_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, ConnectorResponse_Id),
                        new GenericDbParameter("@Populated_Date", System.Data.DbType.DateTime, -1, ParameterDirection.Input, Populated_Date),
                        new GenericDbParameter("@Request_Count", System.Data.DbType.Int32, -1, ParameterDirection.Input, Request_Count),
                    };
                }

                /// <summary>
                /// The single input is the numeric Connector_Id, and a null value is passed through
                /// as null.
                /// </summary>
                public static GenericDbParameter[] Connectors_DeleteConnector(Int32? Connector_Id)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Connector_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, Connector_Id),
                    };
                }

                /// <summary>
                /// Request_Hash is binary with a size of 32, declared the same way as in
                /// Connectors_UpdateCachedResponse.
                /// </summary>
                public static GenericDbParameter[] Connectors_GetCachedResponse(Int32? Connector_Id, Byte[] Request_Hash)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Connector_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, Connector_Id),
                        new GenericDbParameter("@Request_Hash", System.Data.DbType.Binary, 32, ParameterDirection.Input, Request_Hash),
                    };
                }

                /// <summary>
                /// Connector_Id is optional. Leaving it out sends one null-valued parameter instead
                /// of an empty array.
                /// </summary>
                public static GenericDbParameter[] Connectors_GetCachedResponses(Int32? Connector_Id = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Connector_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, Connector_Id),
                    };
                }

                /// <summary>
                /// Both lookup keys are optional, so a caller can supply either the id or the
                /// Unicode name of up to 100 characters. Whichever is omitted is sent as null.
                /// </summary>
                public static GenericDbParameter[] Connectors_GetConnector(Int32? Connector_Id = null, String Connector_Name = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Connector_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, Connector_Id),
                        new GenericDbParameter("@Connector_Name", System.Data.DbType.String, 100, ParameterDirection.Input, Connector_Name),
                    };
                }

                /// <summary>
                /// Feed_Id is optional and is sent as null when omitted.
                /// </summary>
                public static GenericDbParameter[] Connectors_GetConnectors(Int32? Feed_Id = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                    };
                }

                /// <summary>
                /// Connector_Id is optional and is sent as null when omitted, following the same
                /// single-parameter pattern as Connectors_GetConnectors.
                /// </summary>
                public static GenericDbParameter[] Connectors_GetFeeds(Int32? Connector_Id = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Connector_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, Connector_Id),
                    };
                }

                /// <summary>
                /// Request_Url is a byte array declared as binary of size 2000, not text.
                /// Content_Length is a separate Int32 input, and Content_Bytes goes through
                /// ToSqlValue while the array is built.
                /// </summary>
                public static GenericDbParameter[] Connectors_UpdateCachedResponse(Int32? Connector_Id, Byte[] Request_Hash, Byte[] Request_Url, String Content_Type, Int32? Content_Length, Privobex.Data.VarBinaryInput Content_Bytes)
                {
                    // For example, a 32-byte hash, Content_Type "application/json" and
                    // Content_Length 512 produce six inputs in signature order. Content_Type is
                    // AnsiString with a limit of 50.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Connector_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, Connector_Id),
                        new GenericDbParameter("@Request_Hash", System.Data.DbType.Binary, 32, ParameterDirection.Input, Request_Hash),
                        new GenericDbParameter("@Request_Url", System.Data.DbType.Binary, 2000, ParameterDirection.Input, Request_Url),
                        new GenericDbParameter("@Content_Type", System.Data.DbType.AnsiString, 50, ParameterDirection.Input, Content_Type),
                        new GenericDbParameter("@Content_Length", System.Data.DbType.Int32, -1, ParameterDirection.Input, Content_Length),
                        new GenericDbParameter("@Content_Bytes", System.Data.DbType.Binary, -1, ParameterDirection.Input, Content_Bytes.ToSqlValue()),
                    };
                }

                /// <summary>
                /// Image_Id is AnsiString with a limit of 128, and it is paired with Feed_Id as the
                /// two inputs.
                /// </summary>
                public static GenericDbParameter[] ContainerUsage_GetUsage(Int32? Feed_Id, String Image_Id)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                        new GenericDbParameter("@Image_Id", System.Data.DbType.AnsiString, 128, ParameterDirection.Input, Image_Id),
                    };
                }

            }
        }
    }
}
