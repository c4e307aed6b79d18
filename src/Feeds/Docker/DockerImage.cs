/*
 * Builds an image record from image JSON. The identifier and creation date are validated and
 * parsed once in the constructor, while the Docker version and container configuration are read
 * from the JSON on demand. Identifier fields are parsed with DockerImageId.TryParse, and the size
 * comes from the caller rather than from the JSON.
 */
using System;
using Privobex.Documentation;
using Newtonsoft.Json.Linq;

namespace Privobex.AlreFen.Feeds.Docker
{
    public sealed class DockerImage
    {
        private Newtonsoft.Json.Linq.JObject json;

        public DockerImage(JObject json, long? size)
        {
            if (json == null)
                throw new ArgumentNullException(nameof(json));

            // TryParse returns null for a missing, blank or non-hex value, so each of those
            // rejects the image here.
            var id = DockerImageId.TryParse((string)json.Property("id"));
            if (id == null)
                throw GetBadPropertyException("id");

            var created = (DateTimeOffset?)json.Property("create");
            if (created == null)
                throw GetBadPropertyException("created"); // yes, it's wrong ("create" should be "created") but that's what it is...

            // Parent and container ids are optional: anything TryParse rejects, including a
            // missing property, leaves them null instead of failing.
            var parentId = DockerImageId.TryParse((string)json.Property("parent"));
            var containerId = DockerImageId.TryParse((string)json.Property("container"));

            this.Id = id;
            this.ParentId = parentId;
            this.CreatedDate = created.Value;
            this.ContainerId = containerId;
            this.json = json;
            this.Size = size;
        }

        public DockerImageId Id { get; private set; }
        public DockerImageId ParentId { get; private set; }
        public DateTimeOffset CreatedDate { get; private set; }
        public DockerImageId ContainerId { get; private set; }
        public string DockerVersion { get { return (string)this.json.Property("docker_version"); } }
        /// <summary>
        /// Null if "container_config" is absent or is not an object.
        /// </summary>
        public DockerContainerConfig ContainerConfig { get { return this.json.Property("container_config")?.Value is JObject config ? new DockerContainerConfig(config) : null; } }
        public long? Size { get; private set; }

        private static ArgumentException GetBadPropertyException(string propertyName)
        {
            return new ArgumentException(string.Format("Missing or invalid \"{0}\" property in image JSON.", propertyName));
        }
    }
}
