using System;
using Newtonsoft.Json.Linq;

namespace Privobex.AlreFen.Docker
{
    /// <summary>
    /// Represented a Docker image.
    /// </summary>
    public sealed class DockerImage
    {
        private JObject json;

        /// <summary>
        /// Initializes a new instance of the <see cref="DockerImage"/>
        /// class from the specified JSON object.
        /// </summary>
        /// <param name="json">JSON object.</param>
        /// <param name="size">Size of image.</param>
        public DockerImage(JObject json, long? size)
        {
            if (json == null)
                throw new ArgumentNullException("json");

            // "id" and "created" are required and are checked up front, so a bad image fails when
            // it is built rather than when it is read later.
            var id = DockerImageId.TryParse((string)json.Property("id"));
            if (id == null)
                throw GetBadPropertyException("id");

            var created = (DateTimeOffset?)json.Property("created");
            if (created == null)
                throw GetBadPropertyException("created");

            // Parent and container are optional. A missing property or a value TryParse rejects
            // leaves these as null.
            var parentId = DockerImageId.TryParse((string)json.Property("parent"));
            var containerId = DockerImageId.TryParse((string)json.Property("container"));

            this.Id = id;
            this.ParentId = parentId;
            this.CreatedDate = created.Value;
            this.ContainerId = containerId;
            // The JSON is kept for the properties that are read lazily below.
            this.json = json;
            this.Size = size;
        }

        /// <summary>
        /// Gets the image identifier.
        /// </summary>
        public DockerImageId Id { get; private set; }
        /// <summary>
        /// Gets the image identifier of the parent layer.
        /// </summary>
        public DockerImageId ParentId { get; private set; }
        /// <summary>
        /// Gets the created date.
        /// </summary>
        public DateTimeOffset CreatedDate { get; private set; }
        /// <summary>
        /// Gets the identifier of the container.
        /// </summary>
        public DockerImageId ContainerId { get; private set; }
        /// <summary>
        /// Gets the version of Docker.
        /// </summary>
        public string DockerVersion => (string)this.json.Property("docker_version");
        /// <summary>
        /// Gets the container configuration.
        /// </summary>
        public DockerContainerConfig ContainerConfig
        {
            get
            {
                var config = this.json.Property("container_config")?.Value as JObject;
                return config != null ? new DockerContainerConfig(config) : null;
            }
        }
        /// <summary>
        /// Gets the size of the image.
        /// </summary>
        public long? Size { get; private set; }

        /// <summary>
        /// This returns the exception rather than throwing it, so callers use "throw" and the stack
        /// trace points at the failing check.
        /// </summary>
        private static ArgumentException GetBadPropertyException(string propertyName)
        {
            return new ArgumentException(string.Format("Missing or invalid \"{0}\" property in image JSON.", propertyName));
        }
    }
}
