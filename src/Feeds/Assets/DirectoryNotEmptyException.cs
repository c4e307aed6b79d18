/*
 * Reports a non-empty directory as an HTTP 400 error.
 */
using Privobex.Web;

namespace Privobex.AlreFen.Feeds.Assets;

public sealed class DirectoryNotEmptyException : HttpException
{
    public DirectoryNotEmptyException() : base(400, "The directory is not empty.")
    {

    }
}
