/*
 * Lets a SQLite-backed index type declare its schema version and initialization script through
 * static abstract members, and build itself with Attach from a connection, config and connector.
 */
using System.Collections.Generic;
using System.Data.SQLite;

#nullable enable

namespace Privobex.AlreFen.Feeds;

public interface ICachedIndexFile<TSelf, TConnector>
    where TSelf : ICachedIndexFile<TSelf, TConnector>
    where TConnector : Connector, ILocalIndexFileConnector
{
    static abstract int CurrentSchemaVersion { get; }
    static abstract string InitializeScript { get; }
    static abstract TSelf Attach(SQLiteConnection connection, Dictionary<string, string> config, TConnector connector);

    /// <summary>
    /// Returns false by default, so a type that does not override this reports that it could not
    /// upgrade from fromSchemaVersion.
    /// </summary>
    static virtual bool TryUpgrade(SQLiteConnection connection, Dictionary<string, string> config, int fromSchemaVersion)
    {
        return false;
    }
}
