/*
 * Reports a connector's status code and optional package count; the constructor validates the code
 * through ConnectorStatusCodes before storing anything, and ToString shows the code's name,
 * printing "<null>" when no count is known.
 */
using static Privobex.AlreFen.Data.Domains;

namespace Privobex.AlreFen.Feeds;

public readonly struct ConnectorHealthInfo
{
    public ConnectorHealthInfo(string statusCode, long? packageCount = null)
    {
        ConnectorStatusCodes.Validate(statusCode);

        this.StatusCode = statusCode;
        this.PackageCount = packageCount;
    }

    public string StatusCode { get; }
    public long? PackageCount { get; }

    public override string ToString() => "Status: " + ConnectorStatusCodes.GetName(this.StatusCode) + "; Package count: " + (this.PackageCount?.ToString() ?? "<null>");
}
