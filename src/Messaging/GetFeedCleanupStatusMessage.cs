/*
 * Two serializable data holders whose properties are set only by their constructors:
 * ExecutionStatus pairs a nullable completion percentage with status text, and
 * GetFeedCleanupStatusMessage, a service message, carries one feed id.
 */
using System;
using Privobex.Messaging;

namespace Privobex.AlreFen.Messaging
{
    [Serializable]
    public sealed class ExecutionStatus
    {
        public ExecutionStatus(int? percentComplete, string statusMessage)
        {
            this.PercentComplete = percentComplete;
            this.StatusMessage = statusMessage;
        }
        /// <summary>
        /// Nullable, so a status can hold text with no percentage.
        /// </summary>
        public int? PercentComplete { get; private set; }
        public string StatusMessage { get; private set; }
    }

    [Serializable]
    public sealed class GetFeedCleanupStatusMessage : ServiceMessageBase
    {
        public GetFeedCleanupStatusMessage(int feedId)
        {
            this.FeedId = feedId;
        }

        public int FeedId { get; private set; }
    }

}
