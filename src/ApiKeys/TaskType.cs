namespace Privobex.AlreFen.ApiKeys;

/// <summary>
/// Feed tasks that an API key's task rows grant; each value is the Task_Id of the Tasks row
/// named "Feeds_" + the member name.
/// </summary>
public enum TaskType
{
    DownloadPackage = 2,
    ViewPackageDetails = 3,
    PushPackage = 4,
    PromotePackage = 5,
    OverwritePackage = 6,
    DeletePackage = 7
}
