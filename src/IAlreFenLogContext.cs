/*
 * Optional feed and connector ids carried by a log context.
 */
namespace Privobex.AlreFen;

public interface IAlreFenLogContext
{
    int? FeedId { get; }
    int? ConnectorId { get; }
}
