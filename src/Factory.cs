/*
 * Builds UserDirectory objects from stored directory rows by deserializing each row's persisted
 * XML configuration. CreateUserDirectory(row) rejects a null row and wraps any deserialization
 * failure in UserDirectoryLoadException; TryCreateUserDirectory turns every such exception into
 * null; the id overload finds the matching row first and returns null when none matches.
 */
using System;
using Privobex.Extensibility.UserDirectories;
using Privobex.AlreFen.Web.Security;

namespace Privobex.AlreFen;

public static class Factory
{
    public static UserDirectory TryCreateUserDirectory(Data.Tables.UserDirectories d)
    {
        try
        {
            return CreateUserDirectory(d);
        }
        catch
        {
            return null;
        }
    }
    public static UserDirectory CreateUserDirectory(Data.Tables.UserDirectories d)
    {
        if (d == null)
            throw new ArgumentNullException(nameof(d));

        try
        {
            // The cast is inside the try, so XML that holds some other type also ends up as
            // UserDirectoryLoadException.
            return (UserDirectory)Serialization.Persistence.DeserializeFromPersistedObjectXml(d.UserDirectory_Configuration);
        }
        catch (Exception ex)
        {
            throw new UserDirectoryLoadException(d, ex);
        }
    }
    public static UserDirectory? CreateUserDirectory(int userDirectoryId)
    {
        var dbDir = Data.DB.UserDirectories_GetDirectories().FirstOrDefault(d => d.UserDirectory_Id == userDirectoryId);
        return dbDir == null ? null : Factory.CreateUserDirectory(dbDir);
    }
}
