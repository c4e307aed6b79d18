using System.Net;
using Privobex.Web;

namespace Privobex.AlreFen.Feeds.Assets;

/// <summary>
/// Represents an exception thrown when the specified asset already exists.
/// </summary>
public sealed class AssetAlreadyExistsException : HttpException 
{
    /// <summary>
    /// Initializes a new instance of the <see cref="AssetAlreadyExistsException" /> class. 
    /// </summary>
    public AssetAlreadyExistsException() : base((int)HttpStatusCode.BadRequest, "The specified asset already exists.") { }
}
