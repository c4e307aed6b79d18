/*
 * Client-side counterpart that subscribes to named logs on a remote service and buffers the
 * entries it receives until they are polled. Subscribe sends ActivateLogMessage and returns a
 * Guid. Incoming SubscribedLogMessage entries are appended to every subscription with that log
 * name, and GetMessages drains one subscription's buffer and resends the activation so the service
 * keeps forwarding. A one-shot timer, rescheduled after each run, drops subscriptions that have
 * not been polled within IdleTimeout and stops once none remain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Privobex.Diagnostics;
using Privobex.Messaging;

namespace Privobex.AlreFen.Messaging
{
    public sealed class SubscribedLogDispatcher
    {
        /// <summary>
        /// A period of -1 milliseconds disables periodic signalling in System.Threading.Timer, so
        /// each timer fires once and Clean reschedules it.
        /// </summary>
        private const int cleanupIntervalMilliseconds = -1; // never repeat

        private static readonly EmptyLogEntryList EmptyList = new EmptyLogEntryList();

        private ServiceMessenger client;

        /// <summary>
        /// All subscription state, including cleanupTimer, is read and changed only under a lock on
        /// this dictionary.
        /// </summary>
        private Dictionary<Guid, SubscribedList> subscriptions = new Dictionary<Guid, SubscribedList>();
        private Timer cleanupTimer;

        public SubscribedLogDispatcher(ServiceMessenger client)
        {
            this.client = client;
            this.IdleTimeout = new TimeSpan(0, 1, 0);
            this.client.AddHandler<SubscribedLogMessage>(this.HandleLogMessageReceived);

        }

        public TimeSpan IdleTimeout { get; set; }

        public Guid Subscribe(string logName)
        {
            if (string.IsNullOrEmpty(logName))
                throw new ArgumentNullException(nameof(logName));

            // The activation is sent before the subscription is recorded, so entries arriving in
            // between are not buffered for it.
            this.client.SendMessage(new ActivateLogMessage(logName));
            var guid = Guid.NewGuid();
            lock (this.subscriptions)
            {
                subscriptions.Add(guid, new SubscribedList(logName));
                if (this.cleanupTimer == null)
                {
                    // The first subscription starts the cleanup timer, due after one IdleTimeout;
                    // later subscriptions leave the running timer alone.
                    this.cleanupTimer = new Timer(this.Clean, null, this.IdleTimeout, new TimeSpan(0, 0, 0, 0, cleanupIntervalMilliseconds));
                }
            }

            return guid;
        }
        public LogEntriesReceived GetMessages(Guid guid)
        {
            LogEntriesReceived entries;
            string logName;

            lock (subscriptions)
            {
                SubscribedList list;
                // An unknown or already expired Guid yields the shared empty list rather than an
                // error.
                if (!subscriptions.TryGetValue(guid, out list))
                    return EmptyList;

                logName = list.LogName;
                entries = list.Get();
            }

            // Sent outside the lock, after the buffer is taken, so each poll also refreshes the
            // service's idle timer for this log name.
            this.client.SendMessage(new ActivateLogMessage(logName));

            return entries;
        }
        private void Clean(object state)
        {
            lock (this.subscriptions)
            {
                var time = DateTime.UtcNow;
                var idleTimeout = this.IdleTimeout;

                var expired = new List<Guid>();
                foreach (var subscription in this.subscriptions)
                {
                    var list = subscription.Value;
                    // LastUsed changes only on creation and on Get. With a one-minute timeout, a
                    // subscription polled 30 seconds ago survives, while one last polled 70
                    // seconds ago is removed.
                    if (((time - list.LastUsed) > idleTimeout))
                    {
                        expired.Add(subscription.Key);
                    }
                }

                // Keys are collected first because a Dictionary cannot be modified while it is
                // being enumerated.
                foreach (var key in expired)
                {
                    this.subscriptions.Remove(key);
                }

                // While subscriptions remain, the next run is scheduled a full IdleTimeout from
                // now. Otherwise the timer is disposed and nulled, so the next Subscribe creates a
                // fresh one.
                if (this.subscriptions.Count > 0)
                {
                    if (this.cleanupTimer != null)
                    {
                        this.cleanupTimer.Change(idleTimeout, new TimeSpan(0, 0, 0, 0, cleanupIntervalMilliseconds));
                    }
                    else
                    {
                        this.cleanupTimer = new Timer(this.Clean, null, idleTimeout, new TimeSpan(0, 0, 0, 0, cleanupIntervalMilliseconds));
                    }
                }
                else
                {
                    if (this.cleanupTimer != null)
                    {
                        this.cleanupTimer.Dispose();
                        this.cleanupTimer = null;
                    }
                }
            }
        }
        private void HandleLogMessageReceived(SubscribedLogMessage message)
        {
            lock (this.subscriptions)
            {
                // Every subscription with a matching name gets its own copy, so two Guids
                // subscribed to the same log each receive the entry once.
                foreach (var subscription in this.subscriptions.Values)
                {
                    if (subscription.LogName == message.LogName)
                    {
                        subscription.Add(message.LogLevel, message.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Read-only list view of polled entries. The internal constructor limits subclasses to
        /// this assembly, and every mutating interface member throws NotSupportedException.
        /// </summary>
        public abstract class LogEntriesReceived : IList<LogMessage>, ICollection<LogMessage>, IEnumerable<LogMessage>, IEnumerable, IList, ICollection
        {
            internal LogEntriesReceived()
            {
            }

            public abstract int Count { get; }
            public abstract LogMessage this[int index] { get; }
            LogMessage IList<LogMessage>.this[int index] { get { return this[index]; } set { throw new NotSupportedException(); } }
            object IList.this[int index] { get { return this[index]; } set { throw new NotSupportedException(); } }
            bool ICollection<LogMessage>.IsReadOnly => true;
            bool IList.IsReadOnly => true;
            bool IList.IsFixedSize => true;
            bool ICollection.IsSynchronized => true;
            object ICollection.SyncRoot => this;

            public abstract IEnumerator<LogMessage> GetEnumerator();
            internal abstract int IndexOf(LogMessage item);
            int IList<LogMessage>.IndexOf(LogMessage item) => this.IndexOf(item);
            int IList.IndexOf(object value) => this.IndexOf(value as LogMessage);
            bool ICollection<LogMessage>.Contains(LogMessage item) => this.IndexOf(item) >= 0;
            bool IList.Contains(object value) => this.IndexOf(value as LogMessage) >= 0;
            internal abstract void CopyTo(LogMessage[] array, int arrayIndex);
            void ICollection<LogMessage>.CopyTo(LogMessage[] array, int arrayIndex) => this.CopyTo(array, arrayIndex);
            /// <summary>
            /// A typed LogMessage array is copied into directly; any other array goes through a
            /// temporary LogMessage array and Array.Copy, which throws if the element type is
            /// incompatible.
            /// </summary>
            void ICollection.CopyTo(Array array, int index)
            {
                if (array is LogMessage[])
                {
                    this.CopyTo((LogMessage[])array, index);
                    return;
                }

                var items = new LogMessage[this.Count];
                this.CopyTo(items, 0);
                Array.Copy(items, 0, array, index, items.Length);
            }
            IEnumerator<LogMessage> IEnumerable<LogMessage>.GetEnumerator() => this.GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
            void IList<LogMessage>.Insert(int index, LogMessage item) { throw new NotSupportedException(); }
            void IList<LogMessage>.RemoveAt(int index) { throw new NotSupportedException(); }
            void ICollection<LogMessage>.Add(LogMessage item) { throw new NotSupportedException(); }
            void ICollection<LogMessage>.Clear() { throw new NotSupportedException(); }
            bool ICollection<LogMessage>.Remove(LogMessage item) { throw new NotSupportedException(); }
            int IList.Add(object value) { throw new NotSupportedException(); }
            void IList.Clear() { throw new NotSupportedException(); }
            void IList.Insert(int index, object value) { throw new NotSupportedException(); }
            void IList.Remove(object value) { throw new NotSupportedException(); }
            void IList.RemoveAt(int index) { throw new NotSupportedException(); }
        }
        /// <summary>
        /// A single shared instance serves as both the list and its enumerator. It holds no state
        /// and MoveNext always returns false, so sharing it across callers is harmless.
        /// </summary>
        private sealed class EmptyLogEntryList : LogEntriesReceived, IEnumerator<LogMessage>
        {
            public override int Count => 0;
            public override LogMessage this[int index] { get { throw new ArgumentOutOfRangeException(); } }
            LogMessage IEnumerator<LogMessage>.Current { get { throw new InvalidOperationException(); } }
            object IEnumerator.Current { get { throw new InvalidOperationException(); } }

            public override IEnumerator<LogMessage> GetEnumerator() => this;
            void IDisposable.Dispose() { }
            bool IEnumerator.MoveNext() => false;
            void IEnumerator.Reset() { }
            internal override int IndexOf(LogMessage item) => -1;
            internal override void CopyTo(LogMessage[] array, int arrayIndex) { }
        }
        /// <summary>
        /// Wraps a buffer that SubscribedList.Get has already swapped out, so no further entries
        /// are appended to it.
        /// </summary>
        private sealed class LogEntryList : LogEntriesReceived
        {
            private List<LogMessage> messages;

            public LogEntryList(List<LogMessage> messages)
            {
                this.messages = messages;
            }

            public override LogMessage this[int index] => this.messages[index];
            public override int Count => this.messages.Count;

            public override IEnumerator<LogMessage> GetEnumerator() => this.messages.GetEnumerator();
            internal override int IndexOf(LogMessage item) => this.messages.IndexOf(item);
            internal override void CopyTo(LogMessage[] array, int arrayIndex) => this.messages.CopyTo(array, arrayIndex);
        }
        /// <summary>
        /// Not synchronized itself; Add and Get are only called while the dispatcher holds its
        /// subscriptions lock.
        /// </summary>
        private sealed class SubscribedList
        {
            private List<LogMessage> messages = new List<LogMessage>();

            public SubscribedList(string logName)
            {
                this.LogName = logName;
                this.LastUsed = DateTime.UtcNow;
            }

            public string LogName { get; private set; }
            public DateTime LastUsed { get; private set; }

            public void Add(MessageLevel level, string message)
            {
                this.messages.Add(new LogMessage(level, message));
            }
            public LogEntriesReceived Get()
            {
                this.LastUsed = DateTime.UtcNow;
                if (this.messages.Count == 0)
                    return EmptyList;

                var entries = this.messages;
                // Replacing the list instead of clearing it lets the returned LogEntryList keep
                // the drained entries while new ones go to a fresh buffer.
                this.messages = new List<LogMessage>();
                return new LogEntryList(entries);
            }
        }
    }
}
