/*
 * Read-only view of a feed row: its id, its name and its type name.
 */
namespace Privobex.AlreFen.Data;

public interface IFeedInfo
{
    int Feed_Id { get; }
    string Feed_Name { get; }
    string FeedType_Name { get; }
}
