using static Privobex.AlreFen.Data.Tables;

namespace Privobex.AlreFen.Feeds
{
    /// <summary>
    /// Provides license information for a specified package version.
    /// </summary>
    public sealed class PackagLicenseInfo
    {
        /// <summary>
        /// Rule may be null when no licence policy applies; license is dereferenced
        /// unconditionally, so callers must supply it.
        /// </summary>
        internal PackagLicenseInfo(LicenseRules_Extended rule, Licenses license)
        {
            this.LicenseId = license.License_Id;
            this.ExternalId = license.External_Id;
            this.Title = license.Title_Text;
            // The null-conditional leaves Allow and RuleFeedName both null together when rule is
            // null, so a null Allow means no policy rather than a blocked licence.
            this.Allow = rule?.Allow_Indicator;
            this.RuleFeedName = rule?.Feed_Name;
        }

        /// <summary>
        /// Gets the internal license ID.
        /// </summary>
        public int LicenseId { get; }
        /// <summary>
        /// Gets the external ID of the license.
        /// </summary>
        public string ExternalId { get; }
        /// <summary>
        /// Gets the title of the license.
        /// </summary>
        public string Title { get; }
        /// <summary>
        /// Gets a value that indicates if the package is allowed to be used according to
        /// policy, or null if no applicable policy is set.
        /// </summary>
        public bool? Allow { get; }
        /// <summary>
        /// Gets the name of the feed on which the policy exists, or null if no applicable
        /// policy is set.
        /// </summary>
        public string RuleFeedName { get; }
    }
}
