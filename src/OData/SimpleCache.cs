/*
 * Caches values by key in a concurrent dictionary and drops entries not used for longer than
 * Duration, which defaults to 15 minutes. Each GetOrAdd call refreshes the entry's last-use time.
 * A one-shot timer runs CleanCache one minute after construction, and CleanCache re-arms it after
 * each sweep, so sweeps never overlap.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Privobex.AlreFen.OData
{
    internal sealed class SimpleCache<TKey, TValue> : IDisposable where TValue : class
    {
        private ConcurrentDictionary<TKey, ItemContainer> items = new ConcurrentDictionary<TKey, ItemContainer>();
        private Timer timer;

        public SimpleCache()
        {
            this.Duration = TimeSpan.FromMinutes(15);
            // A period of -1 ms disables periodic signalling, so the timer fires once until Change
            // is called again.
            this.timer = new Timer(CleanCache, null, TimeSpan.FromMinutes(1), TimeSpan.FromMilliseconds(-1));
        }

        public TimeSpan Duration { get; set; }

        public TValue GetOrAdd(TKey key, Func<TKey, TValue> valueFactory)
        {
            // When threads race on the same key, ConcurrentDictionary may call valueFactory more
            // than once, but only one result is stored and returned.
            var result = this.items.GetOrAdd(key, k => new ItemContainer(valueFactory(k)));
            result.LastUsed = DateTime.UtcNow;
            return result.Value;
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
                var duration = this.Duration;

                var keysToClean = new List<TKey>();

                foreach (var item in this.items)
                {
                    // With Duration at 15 minutes, an entry last used 16 minutes ago is removed.
                    // Because sweeps run only once a minute, an entry can outlive Duration by up
                    // to about a minute.
                    if (now - item.Value.LastUsed > duration)
                        keysToClean.Add(item.Key);
                }

                foreach (var key in keysToClean)
                {
                    ItemContainer value;
                    this.items.TryRemove(key, out value);
                }
            }
            catch
            {
            }

            // Re-arming happens outside the try, so an exception during a sweep does not stop
            // later sweeps.
            this.timer.Change(TimeSpan.FromMinutes(1), TimeSpan.FromMilliseconds(-1));
        }

        private sealed class ItemContainer
        {
            public ItemContainer(TValue value)
            {
                this.Value = value;
                this.LastUsed = DateTime.UtcNow;
            }

            public TValue Value { get; private set; }
            public DateTime LastUsed { get; set; }
        }
    }
}
