/*
 * Holds a feed's persisted settings as Persistent-marked properties. EnsureType turns a base
 * config into a derived config type by copying property values across. The missing-property hook
 * maps a stored FeedUsage value onto the vulnerability and license flags.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Privobex.AlreFen.Feeds;
using Privobex.Serialization;

namespace Privobex.AlreFen.Feeds
{
    public class FeedConfig : IMissingPersistentPropertyHandler
    {
        [Persistent]
        public bool DeploymentRecordsEnabled { get; set; } = true;
        [Persistent]
        public bool UsageRecordsEnabled { get; set; } = true;
        [Persistent]
        public bool UseWithProjects { get; set; } = true;
        [Persistent]
        public FeedTips HideFeedTips { get; set; }
        [Persistent]
        public bool HasRepackaged { get; set; }
        [Persistent]
        public bool PackageStatisticsEnabled { get; set; }
        [Persistent]
        public bool RestrictPackageStatistics { get; set; }
        [Persistent]
        public FeedLayoutConfig? LayoutConfig { get; set; }
        [Persistent]
        public int? PromoteToFeedId { get; set; }
        [Persistent]
        public string[]? HiddenUsageInstructionNames { get; set; }
        [Persistent]
        public string[]? HiddenPackageInstallInstructionNames { get; set; }
        [Persistent]
        public bool VulnerabilitiesEnabled { get; set; }
        [Persistent]
        public bool LicensesEnabled { get; set; }
        [Persistent]
        public bool DisableReleaseAnalysis { get; set; }
        [Persistent]
        public bool? Migration23Skipped { get; set; }
        [Persistent]
        public bool? MigratedTo23 { get; set; }
        [Persistent]
        public bool RetentionRulesEnabled { get; set; }
        [Persistent]
        public int? DeletionRecordRetentionPeriod { get; set; }

        /// <summary>
        /// Returns the same instance when it already is TConfig. Otherwise it builds a new TConfig
        /// and copies only the properties declared on FeedConfig, so properties that exist only on
        /// the derived type keep their defaults. Later changes to the returned copy do not reach
        /// this instance.
        /// </summary>
        public TConfig EnsureType<TConfig>()
            where TConfig : FeedConfig, new()
        {
            if (this is TConfig cfg)
                return cfg;

            cfg = new TConfig();
            foreach (var property in typeof(FeedConfig).GetProperties())
            {
                var value = property.GetValue(this);
                // A value is copied only when it is non-null and its runtime type equals the
                // declared property type, or its underlying type when nullable. Anything else is left at its default.
                if (value != null && value.GetType() == (Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType))
                {
                    // SetValue assigns references, so arrays and LayoutConfig end up shared
                    // between the original and the copy, not cloned.
                    property.SetValue(cfg, property.GetValue(this));
                }
            }

            return cfg;
        }

        /// <summary>
        /// Runs when persisted data holds a FeedUsage entry that has no matching property. Any
        /// other FeedUsage value, or no entry at all, leaves VulnerabilitiesEnabled and
        /// LicensesEnabled unchanged.
        /// </summary>
        void IMissingPersistentPropertyHandler.OnDeserializedMissingProperties(IReadOnlyDictionary<string, string> missingProperties)
        {
            if (missingProperties.TryGetValue("FeedUsage", out var usage))
            {
                switch (usage)
                {
                    case "Mixed":
                    case "PublicOnly":
                        this.VulnerabilitiesEnabled = true;
                        this.LicensesEnabled = true;
                        break;
                    case "PrivateOnly":
                    case "Promoted":
                        this.VulnerabilitiesEnabled = false;
                        this.LicensesEnabled = false;
                        break;
                }
            }
        }
    }
}
