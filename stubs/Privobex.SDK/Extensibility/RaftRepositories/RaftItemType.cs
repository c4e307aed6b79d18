// Stand-in for the maker's SDK: Privobex.Extensibility.RaftRepositories.RaftItemType (written from its callers in src/, which use it only as a parameter type and name no value).
namespace Privobex.Extensibility.RaftRepositories;

/// <summary>
/// The kind of an item kept in a raft (a repository of scripts and other assets).
/// </summary>
public enum RaftItemType
{
}
