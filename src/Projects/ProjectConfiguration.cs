/*
 * Holds a project's type and URL, persisted as XML. Record value equality lets
 * ToPersistedObjectXml return null when both properties are at their defaults, and FromData
 * returns that default instance when the stored column is null.
 */
using static Privobex.AlreFen.Data.Tables;

namespace Privobex.AlreFen.Projects;

public sealed record ProjectConfiguration
{
    [Serialization.Persistent]
    public string? Type { get; set; }
    [Serialization.Persistent]
    public string? Url { get; set; }

    public string? ToPersistedObjectXml()
    {
        return this == new ProjectConfiguration() ? null : Serialization.Persistence.SerializeToPersistedObjectXml(this);
    }
    public static ProjectConfiguration FromData(Data.Tables.Projects project)
    {
        if (project.Project_Configuration == null)
            return new ProjectConfiguration();

        return Serialization.Persistence.DeserializeFromPersistedObjectXml<ProjectConfiguration>(project.Project_Configuration, true)!;
    }
}
