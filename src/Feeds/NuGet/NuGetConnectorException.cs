/*
 * Wraps a failed feed request's exception, reusing its message and keeping the requested URL for
 * reporting.
 */
using System;

namespace Privobex.AlreFen.Feeds.NuGet;

public sealed class NuGetConnectorException : Exception
{
    public NuGetConnectorException(string url, Exception innerException)
        : base(innerException.Message, innerException)
    {
        this.RequestUrl = url;
    }

    public string RequestUrl { get; }
}
