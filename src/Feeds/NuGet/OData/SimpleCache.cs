/*
 * Keeps values by key in a ConcurrentDictionary and drops entries that have not been used for
 * longer than Duration, which is 15 minutes by default. GetOrAdd stamps each hit with the current
 * UTC time, and a timer sweep compares those stamps against Duration. The timer fires once and is
 * re-armed at the end of each sweep, so sweeps never overlap. Dispose stops the timer but leaves
 * the items in place.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Privobex.AlreFen.Feeds.NuGet.OData
{
    internal sealed class SimpleCache<TKey,TValue> : IDisposable where TValue : class
    {
        private ConcurrentDictionary<TKey, ItemContainer> items = new ConcurrentDictionary<TKey, ItemContainer>();
        private System.Threading.Timer timer;

        public SimpleCache()
        {
            this.Duration = TimeSpan.FromMinutes(15);
            // Fires once, a minute from now, with no period; CleanCache schedules each later run.
            this.timer = new System.Threading.Timer(this.CleanCache, null, TimeSpan.FromMinutes(1), Timeout.InfiniteTimeSpan);
        }

        public TimeSpan Duration { get; set; }

        public TValue GetOrAdd(TKey key, Func<TKey,TValue> valueFactory)
        {
            // When several calls for the same key run at once, the factory may run more than once,
            // but only one container is kept and returned to all of them.
            var item = this.items.GetOrAdd(key, k => new ItemContainer(valueFactory(k)));
            item.LastUsed = DateTime.UtcNow;

            return item.Value;
        }

        public void Dispose()
        {
            this.timer.Dispose();
        }

        private void CleanCache(object obj)
        {
            try
            {
                var now = DateTime.UtcNow;
                var span = this.Duration;

                var keysToRemove = new List<TKey>();

                foreach (var item in this.items)
                {
                    // Sweeps run about a minute apart, so with the default Duration an entry last
                    // used 16 minutes ago goes at the next sweep, and an entry can outlive
                    // Duration by up to about a minute.
                    if (now - item.Value.LastUsed > span)
                        keysToRemove.Add(item.Key);
                }

                foreach (var key in keysToRemove)
                {
                    ItemContainer ignored;
                    this.items.TryRemove(key, out ignored);
                }
            }
            catch
            {
                // swallow any exceptions that might occur here in case anything unexpected happens
            }

            // This sits after the try, so a sweep that failed still schedules the next one.
            this.timer.Change(TimeSpan.FromMinutes(1), Timeout.InfiniteTimeSpan);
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
    }
}
