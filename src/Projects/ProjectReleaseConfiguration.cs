/*
 * Holds a release URL that serializes to persisted XML, or to null when the URL is unset, through
 * record equality.
 */
using static Privobex.AlreFen.Data.Tables;

namespace Privobex.AlreFen.Projects;

public sealed record ProjectReleaseConfiguration
{
    [Serialization.Persistent]
    public string? Url { get; set; }

    public string? ToPersistedObjectXml()
    {
        return this == new ProjectReleaseConfiguration() ? null : Serialization.Persistence.SerializeToPersistedObjectXml(this);
    }
}
