/*
 * Holds a single nullable repository name for Sona imports, marked for serialization.
 */
#nullable enable
using Privobex.Serialization;

namespace Privobex.AlreFen.FeedImporters.Sona
{
    [SlimSerializable]
    public sealed class SonaImportOptions
    {
        /// <summary>
        /// Stays null unless assigned, since no default value is given.
        /// </summary>
        [Persistent]
        public string? RepositoryName { get; set; }
    }
}
