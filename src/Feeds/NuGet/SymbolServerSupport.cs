/*
 * NuGet symbol server mode: Disabled, Snupkg, Legacy or Mixed.
 */
namespace Privobex.AlreFen.Feeds.NuGet;

public enum SymbolServerSupport
{
    Disabled = 0,
    Snupkg = 1,
    Legacy = 2,
    Mixed = 3
}
