/*
 * Whether an OData response carries an inline total count: None or AllPages.
 */
namespace Privobex.AlreFen.Feeds.NuGet.V2;

public enum InlineCountMode
{
    None = 0,
    AllPages = 1
}
