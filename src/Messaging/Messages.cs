/*
 * Declares serializable message and status types passed through the messaging layer: a request to
 * activate a named log, a feed sync status query by feed id, a single log entry, and a generic
 * progress record.
 */
using System;
using Privobex.Diagnostics;
using Privobex.Messaging;

namespace Privobex.AlreFen.Messaging
{
    [Serializable]
    public sealed class ActivateLogMessage : ServiceMessageBase
    {
        public ActivateLogMessage(string logName)
        {
            this.LogName = logName;
        }

        public string LogName { get; private set; }
    }
    [Serializable]
    public sealed class GetFeedSyncStatusMessage : ServiceMessageBase
    {
        public GetFeedSyncStatusMessage(int feedId)
        {
            this.FeedId = feedId;
        }

        public int FeedId { get; private set; }
    }
    [Serializable]
    public sealed class LogMessage
    {
        public LogMessage(MessageLevel logLevel, string message)
        {
            this.Level = logLevel;
            // A null message is stored as an empty string, so readers never see null.
            this.Message = message ?? string.Empty;
        }

        public MessageLevel Level { get; private set; }
        public string Message { get; private set; }
    }
    [Serializable]
    public sealed class GenericStatus
    {
        public GenericStatus()
        {
            // Start time is fixed in UTC at construction; EndTime stays null until a caller sets
            // it.
            this.StartTime = DateTime.UtcNow;
        }

        public DateTime StartTime { get; private set; }
        public int PercentComplete { get; set; }
        public string StatusMessage { get; set; }
        public DateTime? EndTime { get; set; }
    }
}
