/*
 * Wraps a container configuration JSON object and exposes selected fields as typed read-only
 * properties. Each property reads the wrapped object on every access, so later changes to that
 * object show through.
 */
using System;
using Privobex.Documentation;
using Newtonsoft.Json.Linq;

namespace Privobex.AlreFen.Feeds.Docker
{
    public sealed class DockerContainerConfig
    {
        private JObject json;

        public DockerContainerConfig(JObject json)
        {
            if (json == null)
                throw new ArgumentNullException(nameof(json));

            this.json = json;
        }

        /// <summary>
        /// Each getter casts the JProperty itself, so a missing property gives null rather than
        /// throwing.
        /// </summary>
        public string HostName { get { return (string)this.json.Property("Hostname"); } }
        public string User { get { return (string)this.json.Property("User"); } }
        public double? Memory { get { return (double?)this.json.Property("Memory"); } }
        public double? MemorySwap { get { return (double?)this.json.Property("MemorySwap"); } }
        public bool? AttachStdin { get { return (bool?)this.json.Property("AttachStdin"); } }
        public bool? AttachStdout { get { return (bool?)this.json.Property("AttachStdout"); } }
        public bool? AttachStderr { get { return (bool?)this.json.Property("AttachStderr"); } }
        public bool? Tty { get { return (bool?)this.json.Property("Tty"); } }
        public string Image { get { return (string)this.json.Property("Image"); } }

        public override string ToString()
        {
            return this.json.ToString();
        }
    }
}
