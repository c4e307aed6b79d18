/*
 * Holds the database's configuration rows as a dictionary from key name to value text, built on
 * demand by the cache declared below.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Tables;

namespace Privobex.AlreFen;

internal static class InternalConfig
{
    public static readonly Privobex.LazyCached<Dictionary<string, string>> Cache = new(ReadConfigValues, TimeSpan.FromMinutes(2));

    /// <summary>
    /// Keys compare case-insensitively, so two rows whose names differ only in letter case make
    /// ToDictionary throw.
    /// </summary>
    private static Dictionary<string, string> ReadConfigValues()
        => DB.Configuration_GetConfiguration().ToDictionary(v => v.Key_Name, v => v.Value_Text, StringComparer.OrdinalIgnoreCase);
}
