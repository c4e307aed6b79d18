/*
 * Reports a missing asset as an HTTP 404 error.
 */
using Privobex.Web;

namespace Privobex.AlreFen.Feeds.Assets;

public sealed class AssetNotFoundException : HttpException
{
    public AssetNotFoundException() : base(404, "The specified asset was not found.")
    {

    }
}
