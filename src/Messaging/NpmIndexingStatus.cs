/*
 * Serializable progress record whose constructor stamps a UTC start time, while callers fill in
 * percentage, message and optional end time.
 */
using System;

namespace Privobex.AlreFen.Messaging
{
    [Serializable]
    public sealed class NpmIndexingStatus
    {
        public NpmIndexingStatus()
        {
            StartTime = DateTime.UtcNow;
        }

        public DateTime StartTime { get; private set; }
        public int PercentComplete { get; set; }
        public string StatusMessage { get; set; }
        /// <summary>
        /// Stays null until a caller sets it.
        /// </summary>
        public DateTime? EndTime { get; set; }
    }
}
