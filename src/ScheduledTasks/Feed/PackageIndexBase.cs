/*
 * Serves as the shared base for per-feed package indexes. It fixes the UTC start time used for
 * deletion cutoffs and keeps the processed count that subclasses increment with Interlocked. It
 * also turns log calls and processed packages into events, while subclasses supply validation and
 * the final removal of unvalidated entries.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Privobex.Diagnostics;
using Privobex.AlreFen.Extensibility.PackageStores;
using Privobex.AlreFen.Feeds;

namespace Privobex.AlreFen.ScheduledTasks.Feed
{
    internal abstract class PackageIndexBase<TFeed> : IPackageIndex, IDisposable, ILogger where TFeed : Privobex.AlreFen.Feeds.Feed
    {
        protected int packagesProcessed;

        public event EventHandler<PackageProcessedEventArgs> PackageProcessed;

        public event EventHandler<LogMessageEventArgs> MessageLogged;

        /// <summary>
        /// Set once when the index is constructed; the subclasses subtract 30 minutes from it to
        /// get their cutoff.
        /// </summary>
        public DateTime StartTime { get; } = DateTime.UtcNow;

        public TFeed Feed { get; }
        public Privobex.Extensibility.FileSystems.FileSystem PackageStore => this.Feed.FileSystem;

        public int PackagesProcessed
        {
            get { return this.packagesProcessed; }
        }
        
        protected PackageIndexBase(TFeed feed)
        {
            this.Feed = feed;
        }

        public void Log(MessageLevel logLevel, string message)
        {
            this.OnMessageLogged(new LogMessageEventArgs(logLevel, message));
        }

        /// <summary>
        /// Returns true whenever the subclass returns a package id; subclasses return null when
        /// validation fails.
        /// </summary>
        public async Task<bool> ValidatePackageAsync(Stream packageStream)
        {
            return await this.ValidatePackageWithInfoAsync(packageStream).ConfigureAwait(false) != null;
        }

        public abstract Task RemoveRemainingAsync();
        public abstract Task<PackageStorePackageId> ValidatePackageWithInfoAsync(Stream packageStream);

        protected virtual void OnPackageProcessed(PackageProcessedEventArgs e)
        {
            this.PackageProcessed?.Invoke(this, e);
        }
        protected virtual void OnMessageLogged(LogMessageEventArgs e)
        {
            this.MessageLogged?.Invoke(this, e);
        }

        /// <summary>
        /// Empty hook, because no resources are held at this level.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
