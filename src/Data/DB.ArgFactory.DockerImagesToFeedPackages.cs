/*
 * Turns the arguments of each database call into a new array of Privobex.Data.GenericDbParameter
 * objects, one entry per argument in declaration order. The array is for the surrounding Context
 * class, which is the only code that can reach this private nested class. Each entry carries the
 * argument's name prefixed with @, a System.Data.DbType, a size, a direction and the value. A size
 * of -1 appears on numeric, date, binary, XML, indicator and unbounded text entries. The methods
 * share no state and never call one another, so they may be called in any order. Three entries are
 * InputOutput, so a value can come back from the database; every other entry given a direction is
 * Input.
 */
namespace Privobex.AlreFen.Data
{
    public static partial class DB
    {
        public sealed partial class Context : AlreFenDatabaseContext
        {
            private static partial class ArgFactory
            {
                /// <summary>
                /// Pairs a feed id with a collection passed through the two-argument
                /// GenericDbParameter constructor, which gets no DbType, size or direction here.
                /// This method itself neither enumerates nor copies the collection; it hands on the
                /// reference it received.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] DockerImages_GetRepositoryDiffs(System.Nullable<int> Feed_Id, System.Collections.IEnumerable DockerRepos_Table)
                {
                    // Feed_Id is boxed through object. A Feed_Id of 7 becomes a boxed int 7, while
                    // a Feed_Id with no value becomes a null reference rather than a boxed empty
                    // Nullable.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)Feed_Id)),
                        new Privobex.Data.GenericDbParameter("@DockerRepos_Table", DockerRepos_Table)
                    };
                }
                
                /// <summary>
                /// This method and DockerImages_GetRetentionDataTags build their arrays the same
                /// way, so nothing in the parameters tells the two calls apart.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] DockerImages_GetRetentionDataImages(System.Nullable<int> Feed_Id)
                {
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)Feed_Id))
                    };
                }

                /// <summary>
                /// Feed_Id is the only input. A null Feed_Id still yields a one-entry array,
                /// because the entry is created whether or not the argument has a value.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] DockerImages_GetRetentionDataTags(System.Nullable<int> Feed_Id)
                {
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)Feed_Id))
                    };
                }

                /// <summary>
                /// Repository_Name and Tag_Name are declared as AnsiString, the non-Unicode
                /// variable-length DbType, each with size 255. The strings are passed as given,
                /// with no trimming or length check in this method.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] DockerImages_GetTag(System.Nullable<int> Feed_Id, string Repository_Name, string Tag_Name)
                {
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)Feed_Id)),
                        new Privobex.Data.GenericDbParameter("@Repository_Name", System.Data.DbType.AnsiString, 255, System.Data.ParameterDirection.Input, Repository_Name),
                        new Privobex.Data.GenericDbParameter("@Tag_Name", System.Data.DbType.AnsiString, 255, System.Data.ParameterDirection.Input, Tag_Name)
                    };
                }

                public static Privobex.Data.GenericDbParameter[] DockerImages_GetTagDiffs(System.Nullable<int> Feed_Id, System.Collections.IEnumerable DockerTags_Table)
                {
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)Feed_Id)),
                        new Privobex.Data.GenericDbParameter("@DockerTags_Table", DockerTags_Table)
                    };
                }

                public static Privobex.Data.GenericDbParameter[] DockerImages_GetTags(
                    System.Nullable<int> Feed_Id = null, string Repository_Name = null,
                    System.Nullable<System.DateTime> PublishedBefore_Date = null,
                    System.Nullable<int> DockerImageTags_Count = null, string FeedIds_Csv = null)
                {
                    // @FeedIds_Csv is an unbounded AnsiString holding the caller's comma-separated
                    // text exactly as passed. This method does not split, validate or trim it.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)Feed_Id)),
                        new Privobex.Data.GenericDbParameter("@Repository_Name", System.Data.DbType.AnsiString, 255, System.Data.ParameterDirection.Input, Repository_Name),
                        new Privobex.Data.GenericDbParameter("@PublishedBefore_Date", System.Data.DbType.DateTime, -1, System.Data.ParameterDirection.Input, PublishedBefore_Date),
                        new Privobex.Data.GenericDbParameter("@DockerImageTags_Count", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, DockerImageTags_Count),
                        new Privobex.Data.GenericDbParameter("@FeedIds_Csv", System.Data.DbType.AnsiString, -1, System.Data.ParameterDirection.Input, FeedIds_Csv)
                    };
                }

                /// <summary>
                /// Unlike the feed-scoped methods above, this one takes only an image id, so no
                /// feed id or repository name reaches the call from here.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] DockerImages_GetTagsForImage(System.Nullable<int> DockerImage_Id)
                {
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@DockerImage_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)DockerImage_Id))
                    };
                }

                /// <summary>
                /// Identifies an image by feed id, repository name and digest together. The digest
                /// entry is sized 128 and the repository name 255, the same sizes
                /// DockerImages_SetPublishedDate uses for its matching entries.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] DockerImages_IncrementDownloadCount(System.Nullable<int> Feed_Id, string Repository_Name, string Image_Digest)
                {
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)Feed_Id)),
                        new Privobex.Data.GenericDbParameter("@Repository_Name", System.Data.DbType.AnsiString, 255, System.Data.ParameterDirection.Input, Repository_Name),
                        new Privobex.Data.GenericDbParameter("@Image_Digest", System.Data.DbType.AnsiString, 128, System.Data.ParameterDirection.Input, Image_Digest)
                    };
                }

                /// <summary>
                /// Takes only the image id. A null id yields an entry whose value is a null
                /// reference, as with every other nullable id in this class.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] DockerImages_PullCached(System.Nullable<int> DockerImage_Id)
                {
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@DockerImage_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)DockerImage_Id))
                    };
                }

                /// <summary>
                /// Result_Code is declared AnsiStringFixedLength with size 1, a one-character code,
                /// and Detail_Text is AnsiString with size 1000. Neither is shortened or padded in
                /// this method, so a longer code or text is passed on as given.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] DockerImages_SetAnalysis(System.Nullable<int> DockerImage_Id, string Result_Code, string Detail_Text)
                {
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@DockerImage_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)DockerImage_Id)),
                        new Privobex.Data.GenericDbParameter("@Result_Code", System.Data.DbType.AnsiStringFixedLength, 1, System.Data.ParameterDirection.Input, Result_Code),
                        new Privobex.Data.GenericDbParameter("@Detail_Text", System.Data.DbType.AnsiString, 1000, System.Data.ParameterDirection.Input, Detail_Text)
                    };
                }

                /// <summary>
                /// Pairs an image id with a tag name, declared as non-Unicode text with size 255.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] DockerImages_SetCanonicalTag(System.Nullable<int> DockerImage_Id, string Tag_Name)
                {
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@DockerImage_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)DockerImage_Id)),
                        new Privobex.Data.GenericDbParameter("@Tag_Name", System.Data.DbType.AnsiString, 255, System.Data.ParameterDirection.Input, Tag_Name)
                    };
                }

                /// <summary>
                /// Takes seven arguments, none optional, which become seven entries in the same
                /// order. BlobDigests_Csv and BlobContentTypes_Csv are both unbounded AnsiString.
                /// This method does not check that they hold the same number of items, so any
                /// pairing between them is not enforced here.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] DockerImages_SetData(
                    System.Nullable<int> DockerImage_Id, string BlobDigests_Csv, string BlobContentTypes_Csv,
                    System.Nullable<Privobex.Data.YNIndicator> UseCommonBlobStorage_Indicator,
                    string ContainerConfigBlob_Digest, string ContainerConfigBlob_ContentType,
                    string ImageType_Code)
                {
                    // UseCommonBlobStorage_Indicator is a nullable YNIndicator, which is a value
                    // type. It is boxed through object like the ids: no value gives a null
                    // reference, and otherwise the entry holds the boxed YNIndicator, declared as
                    // fixed-length text with size -1. ImageType_Code is a one-character
                    // fixed-length code; casting a string to object has no effect at runtime.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@DockerImage_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)DockerImage_Id)),
                        new Privobex.Data.GenericDbParameter("@BlobDigests_Csv", System.Data.DbType.AnsiString, -1, System.Data.ParameterDirection.Input, BlobDigests_Csv),
                        new Privobex.Data.GenericDbParameter("@BlobContentTypes_Csv", System.Data.DbType.AnsiString, -1, System.Data.ParameterDirection.Input, BlobContentTypes_Csv),
                        new Privobex.Data.GenericDbParameter("@UseCommonBlobStorage_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, System.Data.ParameterDirection.Input, ((object)UseCommonBlobStorage_Indicator)),
                        new Privobex.Data.GenericDbParameter("@ContainerConfigBlob_Digest", System.Data.DbType.AnsiString, 128, System.Data.ParameterDirection.Input, ContainerConfigBlob_Digest),
                        new Privobex.Data.GenericDbParameter("@ContainerConfigBlob_ContentType", System.Data.DbType.AnsiString, 255, System.Data.ParameterDirection.Input, ContainerConfigBlob_ContentType),
                        new Privobex.Data.GenericDbParameter("@ImageType_Code", System.Data.DbType.AnsiStringFixedLength, 1, System.Data.ParameterDirection.Input, ((object)ImageType_Code))
                    };
                }

                /// <summary>
                /// Published_Date goes out as DbType.DateTime. The DateTime is passed as given,
                /// with no conversion to or from UTC in this method.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] DockerImages_SetPublishedDate(System.Nullable<int> Feed_Id, string Repository_Name, string Image_Digest, System.Nullable<System.DateTime> Published_Date)
                {
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)Feed_Id)),
                        new Privobex.Data.GenericDbParameter("@Repository_Name", System.Data.DbType.AnsiString, 255, System.Data.ParameterDirection.Input, Repository_Name),
                        new Privobex.Data.GenericDbParameter("@Image_Digest", System.Data.DbType.AnsiString, 128, System.Data.ParameterDirection.Input, Image_Digest),
                        new Privobex.Data.GenericDbParameter("@Published_Date", System.Data.DbType.DateTime, -1, System.Data.ParameterDirection.Input, Published_Date)
                    };
                }

                /// <summary>
                /// The last two arguments default to null, so a call with just the repository id,
                /// image id and tag name still yields five entries. Comments_Text is the only
                /// Unicode (DbType.String) entry here and is unbounded. Tag_Name is non-Unicode and
                /// sized 128.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] DockerImages_SetTag(
                    System.Nullable<int> DockerRepository_Id, System.Nullable<int> DockerImage_Id,
                    string Tag_Name, string Comments_Text = null, System.Nullable<System.DateTime> Created_Date = null)
                {
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@DockerRepository_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)DockerRepository_Id)),
                        new Privobex.Data.GenericDbParameter("@DockerImage_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)DockerImage_Id)),
                        new Privobex.Data.GenericDbParameter("@Tag_Name", System.Data.DbType.AnsiString, 128, System.Data.ParameterDirection.Input, Tag_Name),
                        new Privobex.Data.GenericDbParameter("@Comments_Text", System.Data.DbType.String, -1, System.Data.ParameterDirection.Input, Comments_Text),
                        new Privobex.Data.GenericDbParameter("@Created_Date", System.Data.DbType.DateTime, -1, System.Data.ParameterDirection.Input, Created_Date)
                    };
                }

                /// <summary>
                /// Builds a one-entry array keyed by the occurrence id. A null id is boxed to a
                /// null reference.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] EventOccurrences_GetOccurrence(System.Nullable<int> EventOccurrence_Id)
                {
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@EventOccurrence_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)EventOccurrence_Id))
                    };
                }

                public static Privobex.Data.GenericDbParameter[] EventOccurrences_GetOccurrences(
                    System.Nullable<int> Feed_Id = null, string User_Name = null, System.Nullable<int> Count = null)
                {
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)Feed_Id)),
                        new Privobex.Data.GenericDbParameter("@User_Name", System.Data.DbType.AnsiString, 255, System.Data.ParameterDirection.Input, User_Name),
                        new Privobex.Data.GenericDbParameter("@Count", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Count)
                    };
                }

                /// <summary>
                /// Each call allocates its own zero-length array rather than reusing a shared one.
                /// The result is never null, so callers can pass it on without a check.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] EventOccurrences_GetUsers() => new Privobex.Data.GenericDbParameter[]
                {
                };

                /// <summary>
                /// Event_Code is the only argument without a default; the rest are a Feed_Id and
                /// four optional name/value pairs. The pairs are positional and independent. For
                /// example, setting Detail3_Name and Detail3_Value while leaving pairs 1, 2 and 4
                /// unset still gives all ten entries, with nulls for the unused ones.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] Events_RaiseEvent(
                    string Event_Code, System.Nullable<int> Feed_Id = null,
                    string Detail1_Name = null, string Detail1_Value = null,
                    string Detail2_Name = null, string Detail2_Value = null,
                    string Detail3_Name = null, string Detail3_Value = null,
                    string Detail4_Name = null, string Detail4_Value = null)
                {
                    // Event_Code is fixed-length text of size 6. Detail names are Unicode with
                    // size 50 and detail values are unbounded Unicode, so only the names carry a
                    // length limit. This method never checks a name against its value, so a value
                    // without a name passes through.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Event_Code", System.Data.DbType.AnsiStringFixedLength, 6, System.Data.ParameterDirection.Input, Event_Code),
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)Feed_Id)),
                        new Privobex.Data.GenericDbParameter("@Detail1_Name", System.Data.DbType.String, 50, System.Data.ParameterDirection.Input, Detail1_Name),
                        new Privobex.Data.GenericDbParameter("@Detail1_Value", System.Data.DbType.String, -1, System.Data.ParameterDirection.Input, Detail1_Value),
                        new Privobex.Data.GenericDbParameter("@Detail2_Name", System.Data.DbType.String, 50, System.Data.ParameterDirection.Input, Detail2_Name),
                        new Privobex.Data.GenericDbParameter("@Detail2_Value", System.Data.DbType.String, -1, System.Data.ParameterDirection.Input, Detail2_Value),
                        new Privobex.Data.GenericDbParameter("@Detail3_Name", System.Data.DbType.String, 50, System.Data.ParameterDirection.Input, Detail3_Name),
                        new Privobex.Data.GenericDbParameter("@Detail3_Value", System.Data.DbType.String, -1, System.Data.ParameterDirection.Input, Detail3_Value),
                        new Privobex.Data.GenericDbParameter("@Detail4_Name", System.Data.DbType.String, 50, System.Data.ParameterDirection.Input, Detail4_Name),
                        new Privobex.Data.GenericDbParameter("@Detail4_Value", System.Data.DbType.String, -1, System.Data.ParameterDirection.Input, Detail4_Value)
                    };
                }

                /// <summary>
                /// Takes no arguments and returns a new empty array, just as
                /// EventOccurrences_GetUsers does.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] EventTypes_GetEventTypes() => new Privobex.Data.GenericDbParameter[]
                {
                };

                /// <summary>
                /// None of the five arguments is optional. LogEntry_Level is an Int32 with no range
                /// check here, so any integer, negative or not, or null is passed on.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] Executions_AddLogEntry(
                    System.Nullable<int> Execution_Id, System.Nullable<int> Scope_Sequence, System.Nullable<int> LogEntry_Level,
                    Privobex.Data.VarBinaryInput LogEntry_Text, System.Nullable<System.DateTime> LogEntry_Date)
                {
                    // LogEntry_Text is the one argument not stored as received: ToSqlValue() is
                    // called on it while the array is built, and its result becomes the value of a
                    // Binary entry. Because that call runs inside this method, any exception it
                    // throws surfaces from Executions_AddLogEntry, before the array is returned.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Execution_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)Execution_Id)),
                        new Privobex.Data.GenericDbParameter("@Scope_Sequence", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)Scope_Sequence)),
                        new Privobex.Data.GenericDbParameter("@LogEntry_Level", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)LogEntry_Level)),
                        new Privobex.Data.GenericDbParameter("@LogEntry_Text", System.Data.DbType.Binary, -1, System.Data.ParameterDirection.Input, LogEntry_Text.ToSqlValue()),
                        new Privobex.Data.GenericDbParameter("@LogEntry_Date", System.Data.DbType.DateTime, -1, System.Data.ParameterDirection.Input, LogEntry_Date)
                    };
                }

                /// <summary>
                /// Builds a one-entry array holding the execution id.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] Executions_BeginExecution(System.Nullable<int> Execution_Id)
                {
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Execution_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)Execution_Id))
                    };
                }

                public static Privobex.Data.GenericDbParameter[] Executions_CancelExecution(System.Nullable<int> Execution_Id)
                {
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Execution_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)Execution_Id))
                    };
                }

                /// <summary>
                /// ExecutionStatus_Code is optional. When it is omitted, the array still holds its
                /// entry, declared as a one-character fixed-length code, with a null value.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] Executions_CompleteExecution(System.Nullable<int> Execution_Id, string ExecutionStatus_Code = null)
                {
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Execution_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)Execution_Id)),
                        new Privobex.Data.GenericDbParameter("@ExecutionStatus_Code", System.Data.DbType.AnsiStringFixedLength, 1, System.Data.ParameterDirection.Input, ExecutionStatus_Code)
                    };
                }

                /// <summary>
                /// Identifies a scope by the pair Execution_Id and Scope_Sequence and supplies
                /// End_Date as a DateTime. All three entries are Input, so nothing is marked to be
                /// read back.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] Executions_CompleteLogScope(
                    System.Nullable<int> Execution_Id, System.Nullable<int> Scope_Sequence, System.Nullable<System.DateTime> End_Date)
                {
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Execution_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)Execution_Id)),
                        new Privobex.Data.GenericDbParameter("@Scope_Sequence", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)Scope_Sequence)),
                        new Privobex.Data.GenericDbParameter("@End_Date", System.Data.DbType.DateTime, -1, System.Data.ParameterDirection.Input, End_Date)
                    };
                }

                /// <summary>
                /// Only Start_Date and ExecutionMode_Code lack defaults. The eight optional
                /// arguments still produce entries, so the array always has ten. Execution_Id comes
                /// last and defaults to null.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] Executions_CreateExecution(
                    System.Nullable<System.DateTime> Start_Date, string ExecutionMode_Code,
                    string ExecutionRunState_Code = null, string ExecutionType_Name = null,
                    string Execution_Configuration = null, System.Nullable<int> ScheduledTask_Id = null,
                    System.Nullable<int> Feed_Id = null, System.Nullable<int> Connector_Id = null,
                    System.Nullable<int> FeedReplication_Id = null, System.Nullable<int> Execution_Id = null)
                {
                    // @Execution_Id is InputOutput: the value passed in, null by default, is its
                    // starting value, and the direction lets the database hand a value back
                    // through this entry. Execution_Configuration is sent as DbType.Xml; this
                    // method does not parse or check the string as XML.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Start_Date", System.Data.DbType.DateTime, -1, System.Data.ParameterDirection.Input, Start_Date),
                        new Privobex.Data.GenericDbParameter("@ExecutionMode_Code", System.Data.DbType.AnsiStringFixedLength, 1, System.Data.ParameterDirection.Input, ((object)ExecutionMode_Code)),
                        new Privobex.Data.GenericDbParameter("@ExecutionRunState_Code", System.Data.DbType.AnsiStringFixedLength, 1, System.Data.ParameterDirection.Input, ExecutionRunState_Code),
                        new Privobex.Data.GenericDbParameter("@ExecutionType_Name", System.Data.DbType.AnsiString, 50, System.Data.ParameterDirection.Input, ExecutionType_Name),
                        new Privobex.Data.GenericDbParameter("@Execution_Configuration", System.Data.DbType.Xml, -1, System.Data.ParameterDirection.Input, Execution_Configuration),
                        new Privobex.Data.GenericDbParameter("@ScheduledTask_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)ScheduledTask_Id)),
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)Feed_Id)),
                        new Privobex.Data.GenericDbParameter("@Connector_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)Connector_Id)),
                        new Privobex.Data.GenericDbParameter("@FeedReplication_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)FeedReplication_Id)),
                        new Privobex.Data.GenericDbParameter("@Execution_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.InputOutput, Execution_Id)
                    };
                }

                /// <summary>
                /// Scope_Sequence is the last argument, defaults to null and is the one InputOutput
                /// entry here. Parent_Scope_Sequence is a plain input with no default, so a caller
                /// must pass it explicitly, even when it is null.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] Executions_CreateLogScope(
                    System.Nullable<int> Execution_Id, Privobex.Data.VarBinaryInput Scope_Name,
                    System.Nullable<int> Parent_Scope_Sequence, System.Nullable<System.DateTime> Start_Date, System.Nullable<int> Scope_Sequence = null)
                {
                    // Scope_Name goes through ToSqlValue() and is sent as Binary, the same
                    // treatment Executions_AddLogEntry gives LogEntry_Text. A scope name therefore
                    // goes out as binary data rather than as text.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Execution_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)Execution_Id)),
                        new Privobex.Data.GenericDbParameter("@Scope_Name", System.Data.DbType.Binary, -1, System.Data.ParameterDirection.Input, Scope_Name.ToSqlValue()),
                        new Privobex.Data.GenericDbParameter("@Parent_Scope_Sequence", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)Parent_Scope_Sequence)),
                        new Privobex.Data.GenericDbParameter("@Start_Date", System.Data.DbType.DateTime, -1, System.Data.ParameterDirection.Input, Start_Date),
                        new Privobex.Data.GenericDbParameter("@Scope_Sequence", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.InputOutput, Scope_Sequence)
                    };
                }

                public static Privobex.Data.GenericDbParameter[] Executions_DeleteExecution(System.Nullable<int> Execution_Id)
                {
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Execution_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)Execution_Id))
                    };
                }

                /// <summary>
                /// Takes no arguments and returns a new empty array on each call.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] Executions_FailRunningExecutions() => new Privobex.Data.GenericDbParameter[]
                {
                };

                public static Privobex.Data.GenericDbParameter[] Executions_GetExecution(System.Nullable<int> Execution_Id)
                {
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Execution_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)Execution_Id))
                    };
                }

                public static Privobex.Data.GenericDbParameter[] Executions_GetExecutionLogScopes(System.Nullable<int> Execution_Id)
                {
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Execution_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)Execution_Id))
                    };
                }

                public static Privobex.Data.GenericDbParameter[] Executions_GetExecutions(
                    System.Nullable<int> Execution_Count = null,
                    System.Nullable<int> ScheduledTask_Id = null, string ExecutionRunState_Code = null,
                    string ExecutionStatus_Code = null, string ExecutionMode_Code = null, System.Nullable<int> FeedReplication_Id = null, System.Nullable<int> Feed_Id = null)
                {
                    // The three code filters are one-character fixed-length entries. Casting a
                    // string to object has no runtime effect, so a null code stays a null
                    // reference.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Execution_Count", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Execution_Count),
                        new Privobex.Data.GenericDbParameter("@ScheduledTask_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)ScheduledTask_Id)),
                        new Privobex.Data.GenericDbParameter("@ExecutionRunState_Code", System.Data.DbType.AnsiStringFixedLength, 1, System.Data.ParameterDirection.Input, ((object)ExecutionRunState_Code)),
                        new Privobex.Data.GenericDbParameter("@ExecutionStatus_Code", System.Data.DbType.AnsiStringFixedLength, 1, System.Data.ParameterDirection.Input, ((object)ExecutionStatus_Code)),
                        new Privobex.Data.GenericDbParameter("@ExecutionMode_Code", System.Data.DbType.AnsiStringFixedLength, 1, System.Data.ParameterDirection.Input, ((object)ExecutionMode_Code)),
                        new Privobex.Data.GenericDbParameter("@FeedReplication_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)FeedReplication_Id)),
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)Feed_Id))
                    };
                }

                /// <summary>
                /// Takes no arguments; like the other parameterless methods, it returns a fresh
                /// empty array.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] Executions_GetExecutionsForDispatcher() => new Privobex.Data.GenericDbParameter[]
                {
                };

                /// <summary>
                /// Four arguments, none optional. IncludeDebug_Indicator is a nullable YNIndicator
                /// boxed through object and declared as fixed-length text with size -1, like the
                /// other indicator entries in this class.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] Executions_GetLogEntries(
                    System.Nullable<int> Execution_Id, System.Nullable<int> Scope_Sequence,
                    System.Nullable<int> Minimum_Scope_HighestLogEntry_Level, System.Nullable<Privobex.Data.YNIndicator> IncludeDebug_Indicator)
                {
                    // Minimum_Scope_HighestLogEntry_Level is an Int32 with no range check here, so
                    // any integer or null is passed on unchanged.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Execution_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)Execution_Id)),
                        new Privobex.Data.GenericDbParameter("@Scope_Sequence", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)Scope_Sequence)),
                        new Privobex.Data.GenericDbParameter("@Minimum_Scope_HighestLogEntry_Level", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)Minimum_Scope_HighestLogEntry_Level)),
                        new Privobex.Data.GenericDbParameter("@IncludeDebug_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, System.Data.ParameterDirection.Input, ((object)IncludeDebug_Indicator))
                    };
                }

                /// <summary>
                /// Takes a starting sequence number instead of a scope. Minimum_LogEntry_Sequence
                /// is an Int32 with no lower bound enforced here, so zero or a negative value is
                /// passed as given.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] Executions_GetPartialExecutionLog(
                    System.Nullable<int> Execution_Id, System.Nullable<int> Minimum_LogEntry_Sequence, System.Nullable<Privobex.Data.YNIndicator> IncludeDebug_Indicator)
                {
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Execution_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)Execution_Id)),
                        new Privobex.Data.GenericDbParameter("@Minimum_LogEntry_Sequence", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)Minimum_LogEntry_Sequence)),
                        new Privobex.Data.GenericDbParameter("@IncludeDebug_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, System.Data.ParameterDirection.Input, ((object)IncludeDebug_Indicator))
                    };
                }

                /// <summary>
                /// FeedGroup_Name is Unicode text with size 50. FeedGroup_Id defaults to null and
                /// is InputOutput, so the same entry can carry an id in and can carry one back out.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] FeedGroups_CreateOrUpdateGroup(string FeedGroup_Name, System.Nullable<int> FeedGroup_Id = null)
                {
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@FeedGroup_Name", System.Data.DbType.String, 50, System.Data.ParameterDirection.Input, FeedGroup_Name),
                        new Privobex.Data.GenericDbParameter("@FeedGroup_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.InputOutput, FeedGroup_Id)
                    };
                }

                /// <summary>
                /// Builds a one-entry array holding the group id; a null id becomes a null
                /// reference.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] FeedGroups_DeleteGroup(System.Nullable<int> FeedGroup_Id)
                {
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@FeedGroup_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)FeedGroup_Id))
                    };
                }

                public static Privobex.Data.GenericDbParameter[] FeedGroups_GetGroups() => new Privobex.Data.GenericDbParameter[]
                {
                };

                /// <summary>
                /// The feed ids go out as one unbounded non-Unicode CSV string. This method does
                /// not parse it, remove duplicates or check its items, so text such as "1,1,2"
                /// reaches the call unchanged.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] FeedGroups_SetGroupMembership(System.Nullable<int> FeedGroup_Id, string FeedIds_Csv)
                {
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@FeedGroup_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)FeedGroup_Id)),
                        new Privobex.Data.GenericDbParameter("@FeedIds_Csv", System.Data.DbType.AnsiString, -1, System.Data.ParameterDirection.Input, FeedIds_Csv)
                    };
                }

                /// <summary>
                /// Identifies the target by the pair Feed_Id and PackageName_Id. Both are nullable
                /// and boxed, so either may reach the call as a null reference.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] FeedPackages_DeletePackage(System.Nullable<int> Feed_Id, System.Nullable<int> PackageName_Id)
                {
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)Feed_Id)),
                        new Privobex.Data.GenericDbParameter("@PackageName_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)PackageName_Id))
                    };
                }

                /// <summary>
                /// Builds a one-entry array scoped to a single feed id.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] FeedPackages_GetOrphaned(System.Nullable<int> Feed_Id)
                {
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)Feed_Id))
                    };
                }

                /// <summary>
                /// Both version strings are non-Unicode text with size 200 and are passed as given.
                /// This method neither parses them as versions nor compares the two.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] FeedPackages_SetLatestVersions(
                    System.Nullable<int> Feed_Id, System.Nullable<int> PackageName_Id,
                    string Latest_Package_Version, string LatestStable_Package_Version)
                {
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)Feed_Id)),
                        new Privobex.Data.GenericDbParameter("@PackageName_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)PackageName_Id)),
                        new Privobex.Data.GenericDbParameter("@Latest_Package_Version", System.Data.DbType.AnsiString, 200, System.Data.ParameterDirection.Input, Latest_Package_Version),
                        new Privobex.Data.GenericDbParameter("@LatestStable_Package_Version", System.Data.DbType.AnsiString, 200, System.Data.ParameterDirection.Input, LatestStable_Package_Version)
                    };
                }

                /// <summary>
                /// Combines a collection entry, built with the two-argument constructor like the
                /// Docker diff methods, with a nullable YNIndicator. The indicator has no default,
                /// so it must be passed positionally, though it may be null.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] FeedPackages_UpdatePackageData(System.Nullable<int> Feed_Id, System.Collections.IEnumerable Packages_Table,
                    System.Nullable<Privobex.Data.YNIndicator> DeleteMissing_Indicator)
                {
                    // Entries are in argument order: feed id, collection, then indicator. The
                    // collection reference goes to the constructor as received; this method does
                    // not enumerate or copy it.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ((object)Feed_Id)),
                        new Privobex.Data.GenericDbParameter("@Packages_Table", Packages_Table),
                        new Privobex.Data.GenericDbParameter("@DeleteMissing_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, System.Data.ParameterDirection.Input, ((object)DeleteMissing_Indicator))
                    };
                }
            }
        }
    }
}
