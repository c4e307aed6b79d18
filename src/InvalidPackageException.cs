namespace Privobex.AlreFen;

/// <summary>
/// Indicates a package is invalid or doesn't exist.
/// </summary>
public class InvalidPackageException : Exception
{
    /// <summary>
    /// Constructor.
    /// </summary>
    public InvalidPackageException()
    {
    }
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="message">Error message.</param>
    public InvalidPackageException(string message) : base(message)
    {
    }
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="message">Error message.</param>
    /// <param name="inner">Inner exception.</param>
    public InvalidPackageException(string message, Exception inner) : base(message, inner)
    {
    }
}
