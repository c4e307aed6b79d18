/*
 * Forwards log message calls to Context.Default: adding a message with optional detail bytes and
 * feed or connector ids, deleting by id or category, and listing categories. It also reads single
 * messages, connector messages or filtered lists. Blocking list reads copy the rows with ToList,
 * and Async versions return the context's task without change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.Data;

namespace Privobex.AlreFen.Data
{
    public static partial class DB
    {
        /// <summary>
        /// Message_Text, Category_Name and Message_Level must be supplied, though each may be null.
        /// Details_Bytes, Feed_Id and Connector_Id default to null, so a plain message needs only
        /// the first three.
        /// </summary>
        public static void LogMessages_AddMessage(string Message_Text, string Category_Name, int? Message_Level, VarBinaryInput Details_Bytes = null, int? Feed_Id = null, int? Connector_Id = null) => Context.Default.LogMessages_AddMessage(Message_Text,Category_Name,Message_Level,Details_Bytes,Feed_Id,Connector_Id);

        public static System.Threading.Tasks.Task LogMessages_AddMessageAsync(string Message_Text, string Category_Name, int? Message_Level, VarBinaryInput Details_Bytes = null, int? Feed_Id = null, int? Connector_Id = null) => Context.Default.LogMessages_AddMessageAsync(Message_Text,Category_Name,Message_Level,Details_Bytes,Feed_Id,Connector_Id);

        /// <summary>
        /// Both filters are optional, so a call with no arguments forwards two nulls. What such a
        /// call deletes is decided by the context, not here.
        /// </summary>
        public static void LogMessages_DeleteMessages(int? LogMessage_Id = null, string Category_Name = null) => Context.Default.LogMessages_DeleteMessages(LogMessage_Id,Category_Name);

        public static System.Threading.Tasks.Task LogMessages_DeleteMessagesAsync(int? LogMessage_Id = null, string Category_Name = null) => Context.Default.LogMessages_DeleteMessagesAsync(LogMessage_Id,Category_Name);

        /// <summary>
        /// It takes no arguments, and the category rows are copied into a new list.
        /// </summary>
        public static IList<Tables.LogMessages_Categories> LogMessages_GetCategories() => Context.Default.LogMessages_GetCategories().ToList();

        public static System.Threading.Tasks.Task<IList<Tables.LogMessages_Categories>> LogMessages_GetCategoriesAsync() => Context.Default.LogMessages_GetCategoriesAsync();

        /// <summary>
        /// Message_Level and Since_Date are optional filters, passed through as null when omitted.
        /// The results are copied into a list.
        /// </summary>
        public static IList<Tables.LogMessages_Extended> LogMessages_GetConnectorMessages(int? Message_Level = null, DateTime? Since_Date = null) => Context.Default.LogMessages_GetConnectorMessages(Message_Level,Since_Date).ToList();

        public static System.Threading.Tasks.Task<IList<Tables.LogMessages_Extended>> LogMessages_GetConnectorMessagesAsync(int? Message_Level = null, DateTime? Since_Date = null) => Context.Default.LogMessages_GetConnectorMessagesAsync(Message_Level,Since_Date);

        /// <summary>
        /// It returns one LogMessages_Extended row for the given id rather than a list.
        /// </summary>
        public static Tables.LogMessages_Extended LogMessages_GetMessage(int? LogMessage_Id) => Context.Default.LogMessages_GetMessage(LogMessage_Id);

        public static System.Threading.Tasks.Task<Tables.LogMessages_Extended> LogMessages_GetMessageAsync(int? LogMessage_Id) => Context.Default.LogMessages_GetMessageAsync(LogMessage_Id);

        /// <summary>
        /// Row_Count is the only required argument, and the other five filters default to null and
        /// are forwarded in order. Message_Level, Feed_Id and Connector_Id are all int?, so they
        /// must stay in this order, or values will land in the wrong filter without a compile
        /// error.
        /// </summary>
        public static IList<Tables.LogMessages_Extended> LogMessages_GetMessages(int? Row_Count, YNIndicator? IncludeReadMessages_Indicator = null, string Category_Name = null, int? Message_Level = null, int? Feed_Id = null, int? Connector_Id = null) => Context.Default.LogMessages_GetMessages(Row_Count,IncludeReadMessages_Indicator,Category_Name,Message_Level,Feed_Id,Connector_Id).ToList();

        public static System.Threading.Tasks.Task<IList<Tables.LogMessages_Extended>> LogMessages_GetMessagesAsync(int? Row_Count, YNIndicator? IncludeReadMessages_Indicator = null, string Category_Name = null, int? Message_Level = null, int? Feed_Id = null, int? Connector_Id = null) => Context.Default.LogMessages_GetMessagesAsync(Row_Count,IncludeReadMessages_Indicator,Category_Name,Message_Level,Feed_Id,Connector_Id);

        /// <summary>
        /// Max_Count is required and forwarded as given, with no range check here.
        /// </summary>
        public static void LogMessages_PurgeOldMessages(int? Max_Count) => Context.Default.LogMessages_PurgeOldMessages(Max_Count);

        public static System.Threading.Tasks.Task LogMessages_PurgeOldMessagesAsync(int? Max_Count) => Context.Default.LogMessages_PurgeOldMessagesAsync(Max_Count);

    }
}
