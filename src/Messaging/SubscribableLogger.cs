/*
 * Gives server-side code loggers that forward entries over a ServiceMessenger only while some
 * client is subscribed to that log name. Clients keep a log active by sending ActivateLogMessage,
 * which HandleSubscribeMessage records with a timestamp. GetLogger hands out the forwarding logger
 * while that timestamp is within IdleTimeout, and a do-nothing logger otherwise.
 */
using System;
using System.Collections.Generic;
using Privobex.Diagnostics;
using Privobex.Messaging;

namespace Privobex.AlreFen.Messaging
{
    public sealed class SubscribableLogger
    {
        private static readonly NullLogger Null = new NullLogger();
        private ServiceMessenger server;
        /// <summary>
        /// Keyed by log name and guarded by locking the dictionary itself, both in GetLogger and in
        /// the message handler.
        /// </summary>
        private Dictionary<string, ScopedLogger> activeLoggers = new Dictionary<string, ScopedLogger>();

        public SubscribableLogger(ServiceMessenger server)
        {
            this.server = server;
            this.IdleTimeout = new TimeSpan(0, 1, 0);

            this.server.AddHandler<ActivateLogMessage>(this.HandleSubscribeMessage);
        }

        public TimeSpan IdleTimeout { get; set; }

        public ILogger GetLogger(string logName)
        {
            if (string.IsNullOrEmpty(logName))
                throw new ArgumentNullException(nameof(logName));

            lock (this.activeLoggers)
            {
                ScopedLogger logger;
                if (!this.activeLoggers.TryGetValue(logName, out logger))
                    return Null;

                // With the default one-minute timeout, a log last activated 90 seconds ago is
                // dropped here, and Null is returned until the next ActivateLogMessage recreates
                // it.
                if ((DateTime.UtcNow - logger.LastUsed) > this.IdleTimeout)
                {
                    this.activeLoggers.Remove(logName);
                    return Null;
                }

                return logger;
            }
        }

        private void HandleSubscribeMessage(ActivateLogMessage message)
        {
            lock (this.activeLoggers)
            {
                ScopedLogger logger;
                if (!this.activeLoggers.TryGetValue(message.LogName, out logger))
                {
                    logger = new ScopedLogger(this.server, message.LogName);
                    this.activeLoggers.Add(message.LogName, logger);
                }

                // Only activation messages refresh LastUsed; writing through the logger does not,
                // so a client must keep sending activations to keep entries flowing.
                logger.LastUsed = DateTime.UtcNow;
            }

        }

        private sealed class ScopedLogger : ILogger
        {
            private ServiceMessenger server;
            private string logName;

            public ScopedLogger(ServiceMessenger server, string logName)
            {
                this.server = server;
                this.logName = logName;
            }

            event EventHandler<LogMessageEventArgs> ILogger.MessageLogged { add { } remove { } }

            public DateTime LastUsed { get; set; }

            public void Log(MessageLevel logLevel, string message)
            {
                // Send failures are swallowed so that logging does not throw into the caller.
                try
                {
                    this.server.SendMessage(new SubscribedLogMessage(this.logName, logLevel, message));
                }
                catch { }
            }
        }
        private sealed class NullLogger : ILogger
        {
            event EventHandler<LogMessageEventArgs> ILogger.MessageLogged { add { } remove { } }
            public void Log(MessageLevel logLevel, string message) { }
        }
    }
}
