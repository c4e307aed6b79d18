// Stand-in for the maker's SDK: Privobex.Web HttpException, ValidationResults, FieldEditMode and FieldEditModeAttribute (written from their callers in src/).
namespace Privobex.Web;

/// <summary>
/// An error to report to the client with the given HTTP status code.
/// </summary>
public class HttpException(int statusCode, string message) : Exception(message)
{
    public int StatusCode { get; } = statusCode;
}

/// <summary>
/// The result of a validation: valid or not, with a message for the user. A bool converts to a
/// result with no message.
/// </summary>
public sealed class ValidationResults(bool isValid, string? message = null)
{
    public bool IsValid { get; } = isValid;
    public string? Message { get; } = message;

    public static implicit operator ValidationResults(bool isValid) => new(isValid);
}

/// <summary>
/// How a setting is shown in an editor.
/// </summary>
public enum FieldEditMode
{
    /// <summary>Masked input; the value is not shown again.</summary>
    Password,
    /// <summary>Input shown while editing and stored encrypted.</summary>
    EditAndEncrypt
}

[AttributeUsage(AttributeTargets.Property)]
public sealed class FieldEditModeAttribute(FieldEditMode mode) : Attribute
{
    public FieldEditMode Mode { get; } = mode;
}
