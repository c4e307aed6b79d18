namespace Privobex.AlreFen.Web.Security;

/// <summary>
/// A user directory row whose configuration could not be loaded as a UserDirectory.
/// </summary>
public sealed class UserDirectoryLoadException(Data.Tables.UserDirectories directory, Exception innerException)
    : Exception($"User directory \"{directory.UserDirectory_Name}\" ({directory.UserDirectory_Id}) could not be loaded: {innerException.Message}", innerException);
