/*
 * Source of a feed's package: Local, Cached, Remote or Virtual.
 */
namespace Privobex.AlreFen.Feeds;

public enum FeedPackageState
{
    Local = 0,
    Cached = 1,
    Remote = 2,
    Virtual = 3
}
