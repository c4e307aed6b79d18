/*
 * Describes the local machine as a cluster node and writes that description to the database.
 * Create gathers host addresses, assembly version, OS name, extension load results and an
 * encrypted marker, and Current serves that snapshot through LazyCached with a one-hour span. The
 * service and web roles each have a ClusterNodeConfigurationState, which serializes Current and
 * registers it under node type S or W. It registers again only when forced or when the last
 * success is at least five minutes old. AesEncryptedValid reports whether the stored marker
 * decrypts back to magicValue.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Diagnostics;
using Privobex.Security;
using Privobex.Serialization;

namespace Privobex.AlreFen.ClusterManagement
{
    public sealed class ClusterNodeConfiguration
    {
        /// <summary>
        /// The same bytes are encrypted into AesEncryptedValue and compared when it is read back.
        /// </summary>
        private static readonly byte[] magicValue = [0xfe, 0xce, 5, 16, 0];
        private static readonly Lazy<string> nodeName = new(GetNodeName);
        private static readonly LazyCached<ClusterNodeConfiguration> current = new(Create, TimeSpan.FromHours(1));
        private static readonly ClusterNodeConfigurationState currentService = new();
        private static readonly ClusterNodeConfigurationState currentWeb = new();

        /// <summary>
        /// Evaluated once per instance on first access, so a deserialized configuration checks its
        /// own AesEncryptedValue.
        /// </summary>
        private readonly Lazy<bool> aesEncryptedValid;

        public ClusterNodeConfiguration() => this.aesEncryptedValid = new(this.GetAesEncryptedValid);

        public static ClusterNodeConfiguration Current => current.Value;
        public static string NodeName => nodeName.Value;

        [Persistent]
        public string[]? IpAddresses { get; set; }
        [Persistent]
        public string? DnsHostName { get; set; }
        [Persistent]
        public string? ApplicationVersion { get; set; }
        [Persistent]
        public string? AesEncryptedValue { get; set; }
        [Persistent]
        public string? Platform { get; set; }
        [Persistent]
        public InstalledExtension[]? InstalledExtensions { get; set; }

        public bool AesEncryptedValid => this.aesEncryptedValid.Value;

        public static ValueTask<int?> GetOrUpdateServiceId(bool forceUpdate = false) => currentService.GetOrUpdateId("S", forceUpdate);
        public static ValueTask<int?> GetOrUpdateWebId(bool forceUpdate = false) => currentWeb.GetOrUpdateId("W", forceUpdate);

        /// <summary>
        /// This blocks on the asynchronous OS-name lookup. An extension that failed to load records
        /// its first load exception's message, or "unspecified error" when there is none, and a
        /// loaded extension gets null.
        /// </summary>
        private static ClusterNodeConfiguration Create() => new()
        {
            IpAddresses = Dns.GetHostAddresses(Dns.GetHostName()).Select(i => i.ToString()).ToArray(),
            DnsHostName = Dns.GetHostName(),
            ApplicationVersion = typeof(ClusterNodeConfiguration).Assembly.GetName().Version.ToString(),
            AesEncryptedValue = Persistence.SerializeToPersistedObjectXml(new EncryptedValue { Value = magicValue }),
            Platform = PrivobexLib.GetFriendlyOSNameAsync().GetAwaiter().GetResult(),
            InstalledExtensions = [.. ExtensionsManager.GetExtensions().Select(e => new InstalledExtension { Name = e.Name, Version = e.Version.ToString(), LoadError = !e.LoadResult.Loaded ? e.LoadResult.LoadExceptions.FirstOrDefault()?.Message ?? "unspecified error" : null })]
        };
        private static string GetNodeName() => Environment.MachineName;

        /// <summary>
        /// The result is false when the value is missing or fails to deserialize, and otherwise it
        /// depends on a match with magicValue.
        /// </summary>
        private bool GetAesEncryptedValid()
        {
            if (this.AesEncryptedValue == null)
                return false;

            try
            {
                return AH.Equals(magicValue, Persistence.DeserializeFromPersistedObjectXml<EncryptedValue>(this.AesEncryptedValue).Value);
            }
            catch
            {
                return false;
            }
        }
    }

    /// <summary>
    /// There is one instance per node role, shared by concurrent callers, and it holds the last
    /// database id and when it was last registered.
    /// </summary>
    internal sealed class ClusterNodeConfigurationState
    {
        private readonly SemaphoreSlim updateLock = new(1, 1);
        private volatile int dbId;
        private long lastRegistration;

        public async ValueTask<int?> GetOrUpdateId(string nodeTypeCode, bool forceUpdate = false)
        {
            var now = DateTime.UtcNow;
            var lastReg = Interlocked.Read(ref this.lastRegistration);
            // lastRegistration starts at 0, so the first call always registers. After that, a
            // success at 12:00 is refreshed by any call at 12:05 or later.
            if (forceUpdate || lastReg <= now.AddMinutes(-5).Ticks)
            {
                // Only one database write per role runs at a time.
                await this.updateLock.WaitAsync().ConfigureAwait(false);
                try
                {
                    // A null id is turned into an exception, so it is logged and reported like any
                    // other failure.
                    this.dbId = await Data.DB.ClusterNodes_CreateOrUpdateAsync(ClusterNodeConfiguration.NodeName, nodeTypeCode, Persistence.SerializeToPersistedObjectXml(ClusterNodeConfiguration.Current)).ConfigureAwait(false) ?? throw new InvalidOperationException();
                    // The timestamp is the time read before waiting on the lock.
                    Interlocked.Exchange(ref this.lastRegistration, now.Ticks);
                    return this.dbId;
                }
                catch (Exception ex)
                {
                    Logger.Log(MessageLevel.Warning, "Failed to record node status: " + ex.Message, "Cluster Nodes", ex.ToString(), ex);
                    // lastRegistration is not updated on failure, so the next call retries at
                    // once.
                    return null;
                }
                finally
                {
                    this.updateLock.Release();
                }
            }

            // This is the fast path and returns the cached id without taking the lock.
            return this.dbId;
        }
    }

    /// <summary>
    /// This type is used to round-trip magicValue through encrypted persistence.
    /// </summary>
    public sealed class EncryptedValue
    {
        [Persistent(Encrypted = true)]
        public byte[]? Value { get; set; }
    }

    /// <summary>
    /// LoadError is null for an extension that loaded.
    /// </summary>
    public sealed class InstalledExtension
    {
        [Persistent]
        public string? Name { get; set; }
        [Persistent]
        public string? Version { get; set; }
        [Persistent]
        public string? LoadError { get; set; }
    }
}
