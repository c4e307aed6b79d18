/*
 * Format of a text value: Text, Html, Markdown or PreserveLinebreaks.
 */
namespace Privobex.AlreFen;

public enum TextFormat
{
    Text = 0,
    Html = 1,
    Markdown = 2,
    PreserveLinebreaks = 3
}
