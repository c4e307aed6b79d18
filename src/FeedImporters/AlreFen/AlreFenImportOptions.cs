using Privobex.Serialization;

namespace Privobex.AlreFen.FeedImporters.AlreFen
{
    /// <summary>
    /// Options for importing from another AlreFen feed, serialized with the import job.
    /// </summary>
    [SlimSerializable]
    public sealed class AlreFenImportOptions
    {
        /// <summary>
        /// Nullable: the source feed name may be unset.
        /// </summary>
        [Persistent]
        public string? FeedName { get; set; }
    }
}
