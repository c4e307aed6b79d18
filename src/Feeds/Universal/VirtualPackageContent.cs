using Privobex.Serialization;
using Newtonsoft.Json.Linq;

namespace Privobex.AlreFen.Feeds.Universal;

/// <summary>
/// Represents a content or metacontent item used in a virtual package.
/// </summary>
public sealed class VirtualPackageContent
{
    /// <summary>
    /// Initializes a new instance of the <see cref="VirtualPackageContent"/> class.
    /// </summary>
    /// <param name="obj">JSON object containing the file source.</param>
    public VirtualPackageContent(JObject obj)
    {
        // This constructor does not throw for bad content. Any exception, including one from a
        // null obj, becomes ErrorMessage, so the item can be reported as invalid.
        try
        {
            // A missing type, or any type other than "virtualFile" in any case, is treated as
            // package content.
            this.IsFile = string.Equals((string)obj.Property("type"), "virtualFile", StringComparison.OrdinalIgnoreCase);
            // An empty virtual path is normalized to null, which BuildVirtualPath treats as
            // unspecified.
            this.VirtualPath = AH.NullIf((string)obj.Property("virtualPath"), string.Empty);

            var sourceValue = obj.Property("source")?.Value;

            if (this.IsFile)
            {
                // The source may be an object or a plain string. Any other token kind leaves
                // Source null.
                if (sourceValue is JObject o)
                {
                    this.Source = new VirtualFileSource(o);
                }
                else if (sourceValue is JValue v && v.Type == JTokenType.String)
                {
                    this.Source = new VirtualFileSource(v.Value<string>());
                }
            }
            else
            {
                if (sourceValue is JObject o)
                {
                    this.Source = new VirtualPackageSource(o);
                }
                else if (sourceValue is JValue v && v.Type == JTokenType.String)
                {
                    this.Source = new VirtualPackageSource(v.Value<string>());
                }
                else if (obj.Property("name") != null || obj.Property("url") != null)
                {
                    this.Source = new VirtualPackageSource(obj);
                }
            }

            // This is reached only when no branch set Source. A file item with a missing source
            // always lands here.
            if (this.Source == null)
            {
                this.ErrorMessage = "Invalid or missing \"source\" property on virtual content object.";
            }
        }
        catch (Exception ex)
        {
            this.ErrorMessage = ex.Message;
        }
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="VirtualPackageContent"/> class.
    /// </summary>
    /// <param name="id">String describing a package, like "group/name:1.0.0", or an absolute http:// or https:// URL.</param>
    public VirtualPackageContent(string id)
    {
        // The string form always yields a package source, so IsFile stays false.
        try
        {
            this.Source = new VirtualPackageSource(id);
        }
        catch (Exception ex)
        {
            this.ErrorMessage = ex.Message;
        }
    }

    /// <summary>
    /// Gets a value indicating whether this instance represents a file.
    /// </summary>
    public bool IsFile { get; }
    /// <summary>
    /// Gets the virtual path.
    /// </summary>
    public string VirtualPath { get; }
    /// <summary>
    /// Gets the content source.
    /// </summary>
    public VirtualPackageContentSource Source { get; }
    /// <summary>
    /// Gets a value indicating whether this instance is valid.
    /// </summary>
    public bool IsValid => this.ErrorMessage == null;
    /// <summary>
    /// Gets the error message.
    /// </summary>
    public string ErrorMessage { get; }
}
