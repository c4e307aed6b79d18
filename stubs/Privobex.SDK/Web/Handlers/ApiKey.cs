// Stand-in for the maker's SDK: Privobex.Web.Handlers (ApiKey, IApiKeyData; written from their callers in src/).
using Privobex.Serialization;

namespace Privobex.Web.Handlers;

/// <summary>
/// The stored settings of an API key that every product shares; products derive from it to add
/// their own permissions.
/// </summary>
public abstract class ApiKey
{
    /// <summary>
    /// The user whose permissions the key acts with; null or empty for none.
    /// </summary>
    [Persistent]
    public string? ImpersonateUser { get; set; }
    /// <summary>
    /// Whether the key may call the native API.
    /// </summary>
    [Persistent]
    public bool AllowNativeApi { get; set; }
    [Persistent]
    public bool DoNotLogRequest { get; set; }
    [Persistent]
    public bool DoNotLogResponse { get; set; }
}

/// <summary>
/// An API key as stored: its id, its text, its description and its configuration as persisted
/// XML.
/// </summary>
public interface IApiKeyData
{
    int ApiKey_Id { get; }
    string ApiKey_Text { get; }
    string ApiKey_Description { get; }
    string ApiKey_Configuration { get; }
}
