/*
 * Stores values in a concurrent dictionary and drops entries not read for longer than Duration, 15
 * minutes by default. A one-shot timer runs CleanCache a minute after creation. Each run re-arms
 * the timer for one more minute, so sweeps never overlap.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Privobex.AlreFen.Feeds.NuGet.V2.OData
{
    internal sealed class SimpleCache<TKey, TValue> : IDisposable where TValue : class
    {
        private Timer timer;
        private ConcurrentDictionary<TKey, ItemContainer> items = new ConcurrentDictionary<TKey, ItemContainer>();

        public SimpleCache()
        {
            this.Duration = new TimeSpan(0, 15, 0);
            this.timer = new Timer(this.CleanCache, null, new TimeSpan(0, 1, 0), TimeSpan.FromMilliseconds(-1));
        }

        public TimeSpan Duration { get; set; }

        public TValue GetOrAdd(TKey key, Func<TKey, TValue> valueFactory)
        {
            // As with ConcurrentDictionary.GetOrAdd, the factory can run more than once when
            // threads race on a new key, but only one container is kept. Every hit refreshes
            // LastUsed.
            var container = this.items.GetOrAdd(key, k => new ItemContainer(valueFactory(k)));
            container.LastUsed = DateTime.UtcNow;
            return container.Value;
        }
        public void Dispose()
        {
            this.timer.Dispose();
        }

        private sealed class ItemContainer
        {
            public ItemContainer(TValue value)
            {
                this.Value = value;
                this.LastUsed = DateTime.UtcNow;
            }

            public TValue Value { get; }
            public DateTime LastUsed { get; set; }
        }

        private void CleanCache(object obj)
        {
            try
            {
                var utcNow = DateTime.UtcNow;
                var duration = this.Duration;
                var toTimeOut = new List<TKey>();
                foreach (var item in this.items)
                {
                    // An entry survives until the first sweep that finds it unused for more than
                    // Duration, so with the defaults it lives 15 to roughly 16 minutes after its
                    // last use.
                    if ((utcNow - item.Value.LastUsed) > duration)
                        toTimeOut.Add(item.Key);
                }

                foreach (var deadItem in toTimeOut)
                    this.items.TryRemove(deadItem, out var _);
            }
            catch { }

            // The timer is re-armed after the catch, so a sweep that fails still schedules the
            // next one.
            this.timer.Change(new TimeSpan(0, 1, 0), TimeSpan.FromMilliseconds(-1));
        }
    }
}
