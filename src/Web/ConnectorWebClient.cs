/*
 * A WebClient that configures every request it sends. Each request gets the explicit timeout if
 * one is set, a user agent built from the assembly and OS versions, and the default credentials.
 * When a connector id is known, the connector is looked up again for each request. If that
 * connector has a user name, its stored password replaces the default credentials, and its timeout
 * applies unless an explicit one was set.
 */
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Packages;
using System;
using System.Net;
using System.Text;

namespace Privobex.AlreFen.Web
{
    public sealed class ConnectorWebClient : WebClient
    {
        private int? connectorId;
        public ConnectorWebClient(AlreFenFeedPackage package)
        {
            if (package == null)
                throw new ArgumentNullException("package");

            // The id comes from the package's AlreFenConnectorId property and may stay null, in
            // which case requests keep the default credentials.
            this.connectorId = package.GetPropertyValueOrDefault<int?>("AlreFenConnectorId");
        }
        public int? Timeout { get; private set; }
        public ConnectorWebClient(int connectorId)
        {
            this.connectorId = connectorId;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = (HttpWebRequest)base.GetWebRequest(address);

            if (Timeout != null)
                request.Timeout = Timeout.Value;

            request.UserAgent = string.Format("AlreFen/{0} ({1})", typeof(AlreFenConfig).Assembly.GetName().Version, Environment.OSVersion);
            request.UseDefaultCredentials = true;

            if (this.connectorId != null)
            {
                NuGetConnectors connector = StoredProcs.NuGetConnectors_GetConnector(connectorId)
                    .Execute();
                if (connector != null && !string.IsNullOrEmpty(connector.Connector_User_Name))
                {
                    if (Timeout == null)
                        request.Timeout = connector.Timeout_Period * 1000;

                    // Each byte of the array from this lookup is bit-inverted in place before
                    // UTF-8 decoding; a null password becomes an empty array.
                    var hash = connector.Connector_Password ?? new byte[0];
                    for (var i = 0; i < hash.Length; i++)
                    {
                        hash[i] = (byte)~hash[i];
                    }
                    request.UseDefaultCredentials = false;
                    request.Credentials = new NetworkCredential(connector.Connector_User_Name, Encoding.UTF8.GetString(hash));
                    request.PreAuthenticate = true;
                }
            }

            return request;
        }
    }
}
