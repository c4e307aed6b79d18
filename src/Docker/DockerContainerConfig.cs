using System;
using Newtonsoft.Json.Linq;

namespace Privobex.AlreFen.Docker
{
    /// <summary>
    /// Represents Docker container configuration.
    /// </summary>
    public sealed class DockerContainerConfig
    {
        /// <summary>
        /// The JSON object is kept as it is and read on every property access, so any later change
        /// to it shows through these properties.
        /// </summary>
        private JObject json;

        /// <summary>
        /// Initializes a new instance of the <see cref="DockerContainerConfig"/> class
        /// from the specified JSON object.
        /// </summary>
        /// <param name="json">JSON object.</param>
        public DockerContainerConfig(JObject json)
        {
            if (json == null)
                throw new ArgumentNullException("json");

            this.json = json;
        }

        /// <summary>
        /// Gets the host name for the container.
        /// </summary>
        public string HostName => (string)this.json.Property("Hostname");
        /// <summary>
        /// Gets the user name for the container.
        /// </summary>
        public string User => (string)this.json.Property("User");
        /// <summary>
        /// Gets a value indicating to allocate memory for the container.
        /// </summary>
        public double? Memory => (double?)this.json.Property("Memory");
        /// <summary>
        /// Gets a value indicating to allocate swap space for the container.
        /// </summary>
        public double? MemorySwap => (double?)this.json.Property("MemorySwap");
        /// <summary>
        /// Gets a value indicating if standard input should be processed.
        /// </summary>
        public bool? AttachStdin => (bool?)this.json.Property("AttachStdin");
        /// <summary>
        /// Gets a value indicating if standard output should be processed.
        /// </summary>
        public bool? AttachStdout => (bool?)this.json.Property("AttachStdout");
        /// <summary>
        /// Gets a value indicating if standard error should be processed.
        /// </summary>
        public bool? AttachStderr => (bool?)this.json.Property("AttachStderr");
        /// <summary>
        /// Gets a value indicating whether a text terminal is used.
        /// </summary>
        public bool? Tty => (bool?)this.json.Property("Tty");
        /// <summary>
        /// Gets the image identifier.
        /// </summary>
        public string Image => (string)this.json.Property("Image");

        /// <summary>
        /// Converts the configuration to a JSON string.
        /// </summary>
        /// <returns>JSON string.</returns>
        public override string ToString()
        {
            // This returns the stored JSON, including properties this class does not expose.
            return this.json.ToString();
        }
    }
}
