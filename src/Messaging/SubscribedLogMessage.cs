/*
 * Carries one log entry, tagged with its log name and level, from the service-side forwarding
 * logger in SubscribableLogger to SubscribedLogDispatcher, which routes it by name to matching
 * subscriptions. Unlike LogMessage, a null message text is kept as null.
 */
using System;
using Privobex.Diagnostics;
using Privobex.Messaging;

namespace Privobex.AlreFen.Messaging
{
    [Serializable]
    public sealed class SubscribedLogMessage : ServiceMessageBase
    {
        public SubscribedLogMessage(string logName, MessageLevel logLevel, string message)
        {
            this.LogName = logName;
            this.LogLevel = logLevel;
            this.Message = message;
        }

        public string LogName { get; private set; }
        public MessageLevel LogLevel { get; private set; }
        public string Message { get; private set; }
    }
}
