namespace Privobex.AlreFen.Feeds.Rpm;

/// <summary>
/// RPM comparison flags stored as uint. LessThanOrEqual is 10, which is LessThan (2) plus Equal
/// (8). GreaterThanOrEqual is 12, which is GreaterThan (4) plus Equal (8).
/// </summary>
public enum ItemFlag : uint
{
    None = 0u,
    LessThan = 2u,
    GreaterThan = 4u,
    Equal = 8u,
    LessThanOrEqual = 10u,
    GreaterThanOrEqual = 12u
}
