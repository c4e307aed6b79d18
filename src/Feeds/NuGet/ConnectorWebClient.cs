using System;
using System.Net;
using Privobex.AlreFen.Data;

namespace Privobex.AlreFen.Feeds.NuGet
{
    /// <summary>
    /// Web client for remote feeds that applies the connector's stored credentials and timeout,
    /// found by the package's AlreFenConnectorId.
    /// </summary>
    public sealed class ConnectorWebClient : WebClient
    {
        private int? connectorId;

        public ConnectorWebClient(AlreFenFeedPackage package)
        {
            if (package == null)
                throw new ArgumentNullException("package");

            // Null when the package did not come through a connector, and then only integrated
            // credentials are used.
            this.connectorId = package.GetPropertyValueOrDefault<int?>("AlreFenConnectorId");
        }

        public int? Timeout { get; set; }

        /// <summary>
        /// An explicit Timeout wins; the connector's period, in seconds, applies only when Timeout
        /// is unset, e.g. 30 becomes 30000 ms.
        /// </summary>
        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = (HttpWebRequest)base.GetWebRequest(address);
            if (this.Timeout != null)
                request.Timeout = Timeout.Value;

            request.UserAgent = string.Format("AlreFen/{0} ({1})", typeof(AlreFenConfig).Assembly.GetName().Version, Environment.OSVersion);
            request.UseDefaultCredentials = true; //default to "integrated" security

            if (this.connectorId != null)
            {
                // The connector is read again on every request, so edits to its credentials take
                // effect without a new client.
                var connector = DB.Connectors_GetConnector(this.connectorId, null);
                // Stored credentials replace integrated security only when a user name is set; an
                // empty password is still sent.
                if (connector != null && !string.IsNullOrEmpty(connector.User_Name))
                {
                    if (this.Timeout == null)
                        request.Timeout = connector.Timeout_Period * 1000;

                    var bytes = connector.Password_Bytes ?? new byte[0];
                    for (int i = 0; i < bytes.Length; i++)
                    {
                        bytes[i] = (byte)~bytes[i];
                    }
                    request.UseDefaultCredentials = false;
                    request.Credentials = new NetworkCredential(connector.User_Name, System.Text.Encoding.UTF8.GetString(bytes));
                    // Sends the credentials on the first request instead of waiting for a 401
                    // challenge.
                    request.PreAuthenticate = true;
                }
            }
            return request;
        }
    }
}
