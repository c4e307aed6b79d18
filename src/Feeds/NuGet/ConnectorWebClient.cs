/*
 * Builds each HTTP request of a WebClient with a user agent naming the program's assembly version
 * and the OS. It also applies credentials and a timeout from the connector whose id the package
 * carries. The connector is read from the database anew for every request, and an explicitly set
 * Timeout always takes precedence over the connector's.
 */
using System;
using System.Net;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Feeds.NuGet.V2;

namespace Privobex.AlreFen.Feeds.NuGet
{
    /// <summary>
    /// Web client for remote feeds that applies the connector's stored credentials and timeout,
    /// found by the package's AlreFenConnectorId.
    /// </summary>
    public sealed class ConnectorWebClient : WebClient
    {
        private int? connectorId;

        public ConnectorWebClient(AlreFenFeedPackageV2 package)
        {
            if (package == null)
                throw new ArgumentNullException("package");

            // Null when the package has no AlreFenConnectorId, in which case requests use only the
            // default credentials.
            this.connectorId = package.GetPropertyValueOrDefault<int?>("AlreFenConnectorId");
        }

        public int? Timeout { get; set; }

        protected override WebRequest GetWebRequest(Uri address)
        {
            // The cast needs an HTTP or HTTPS address; other schemes produce a request type that
            // fails it.
            var request = (HttpWebRequest)base.GetWebRequest(address);
            if (this.Timeout != null)
                request.Timeout = Timeout.Value;

            request.UserAgent = string.Format("AlreFen/{0} ({1})", typeof(AlreFenConfig).Assembly.GetName().Version, Environment.OSVersion);
            request.UseDefaultCredentials = true; //default to "integrated" security

            if (this.connectorId != null)
            {
                var row = DB.Connectors_GetConnector(this.connectorId, null);
                var connector = row != null ? Connector.GetConnector(row) : null;
                // A connector without a user name keeps the default credentials and does not
                // supply its timeout either.
                if (connector != null && !string.IsNullOrEmpty(connector.UserName))
                {
                    if (this.Timeout == null)
                        request.Timeout = (int)connector.Timeout.TotalMilliseconds;

                    request.UseDefaultCredentials = false;
                    request.Credentials = new NetworkCredential(connector.UserName, connector.Password ?? string.Empty);
                    request.PreAuthenticate = true;
                }
            }
            return request;
        }
    }
}
