/*
 * Four ways a feed can be used; Mixed is the default zero value.
 */
namespace Privobex.AlreFen.Feeds
{
	public enum FeedUsage
	{
		Mixed,
		PrivateOnly,
		PublicOnly,
		Promoted
	}
}
