/*
 * Holds a connector's persisted settings and converts them to and from XML through Persistence,
 * with Password marked for encryption. FromXml returns a default instance when the XML is blank or
 * cannot be read. ToXml first normalizes the instance in place and then serializes it. Filters are
 * stored as separate allow and deny arrays, but they can be read and written as one list in which
 * deny entries carry a leading '!'. Older stored keys passed to OnDeserializedMissingProperties
 * are mapped onto the current properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Privobex.Diagnostics;
using Privobex.Serialization;

namespace Privobex.AlreFen.Feeds;

public sealed class ConnectorConfig : IMissingPersistentPropertyHandler
{
    [Persistent]
    public string UserName { get; set; }

    [Persistent(Encrypted = true)]
    public string Password { get; set; }

    [Persistent]
    public string[] AllowFilter { get; set; }

    [Persistent]
    public string[] DenyFilter { get; set; }

    [Persistent]
    public bool MetadataCacheEnabled { get; set; }

    [Persistent]
    public int? MetadataCacheMinutes { get; set; }

    [Persistent]
    public int? MetadataCacheEntryCount { get; set; }

    [Persistent]
    public ConnectorFilterMode FilterMode { get; set; }

    [Persistent]
    public bool StripSymbols { get; set; }

    [Persistent]
    public int Timeout { get; set; } = 10;

    [Persistent]
    public bool OmitInvalidVersions { get; set; }

    [Persistent]
    public bool? UseBearerAuth { get; set; }

    [Persistent]
    public bool? AllowDockerRepositoryListing { get; set; }

    [Persistent]
    public bool? NoLibraryPrefix { get; set; }

    [Persistent]
    public bool? ExactMatchOnly { get; set; }

    [Persistent]
    public int? CondaMinCachePeriod { get; set; }

    [Persistent]
    public bool OmitInvalidPackages { get; set; }

    [Persistent]
    public string Distro { get; set; }

    [Persistent]
    public string Components { get; set; }

    [Persistent]
    public string PypiSimpleApi { get; set; }

    public static ConnectorConfig FromXml(string xml)
    {
        if (!string.IsNullOrWhiteSpace(xml))
        {
            try
            {
                return Persistence.DeserializeFromPersistedObjectXml<ConnectorConfig>(xml, true);
            }
            catch
            {
            }
        }
            
        // Reached both for blank input and for any exception during deserialization, so callers
        // always get an instance, here with defaults such as Timeout 10.
        return new ConnectorConfig();
    }
    /// <summary>
    /// This changes the object itself before serializing it, so the caller's instance keeps the
    /// normalized values afterwards.
    /// </summary>
    public string ToXml()
    {
        if (string.IsNullOrEmpty(this.UserName))
            this.UserName = null;
        // Empty strings and empty arrays become null, so only meaningful values are written.
        if ((this.Password?.Length ?? 0) == 0)
            this.Password = null;
        if (this.AllowFilter?.Length == 0)
            this.AllowFilter = null;
        if (this.DenyFilter?.Length == 0)
            this.DenyFilter = null;
        // When caching is on, unset limits are filled with 30 minutes and 100 entries. When it is
        // off, both limits are cleared even if they were set.
        if (this.MetadataCacheEnabled)
        {
            this.MetadataCacheMinutes ??= 30;
            this.MetadataCacheEntryCount ??= 100;
        }
        else
        {
            this.MetadataCacheMinutes = null;
            this.MetadataCacheEntryCount = null;
        }

        return Persistence.SerializeToPersistedObjectXml(this);
    }
    public IEnumerable<string> GetRawFilters()
    {
        // Allow entries come first and deny entries follow with '!' added. For example, allow
        // ["a"] and deny ["b"] give "a", "!b", which SetRawFilters turns back into the same
        // arrays.
        return (this.AllowFilter?.AsEnumerable() ?? Enumerable.Empty<string>()).Concat((this.DenyFilter?.AsEnumerable() ?? Enumerable.Empty<string>()).Select(f => '!' + f));
    }
    public void SetRawFilters(IEnumerable<string> filters)
    {
        // Each entry is trimmed and blank entries are dropped. A null sequence yields two empty
        // arrays.
        var parts = (filters ?? Enumerable.Empty<string>())
            .Select(f => new { filter = f, pattern = f.Trim() })
            .Where(a => !string.IsNullOrEmpty(a.pattern))
            .Select(a => a.pattern);

        var allow = parts.Where(f => !f.StartsWith("!"));
        // The '!' is removed and the rest is trimmed again. For example, "! b" becomes "b", while
        // "!" alone leaves nothing and is dropped.
        var deny = parts.Where(f => f.StartsWith("!"))
            .Select(f => new { filter = f, FilterWithoutExclamation = f[1..].Trim() })
            .Where(a => !string.IsNullOrEmpty(a.FilterWithoutExclamation))
            .Select(a => a.FilterWithoutExclamation);

        this.AllowFilter = allow.ToArray();
        this.DenyFilter = deny.ToArray();
    }
    void IMissingPersistentPropertyHandler.OnDeserializedMissingProperties(IReadOnlyDictionary<string, string> missingProperties)
    {
        if (missingProperties.TryGetValue("LegacyPassword", out var persistedPasswordData) && !string.IsNullOrWhiteSpace(persistedPasswordData))
        {
            byte[] passwordBytes = null;

            try
            {
                // The legacy value is Base64 text. A malformed value throws, which is logged as a
                // warning and leaves Password unchanged.
                passwordBytes = Convert.FromBase64String(persistedPasswordData);

                this.Password = DecodeObfuscatedData(passwordBytes);
            }
            catch (Exception ex)
            {
                Logger.Log(MessageLevel.Warning, "Failed to deserialize legacy connector authentication data.", "Connector", ex.ToString(), ex);
            }
            finally
            {
                // The decoded bytes are zeroed whether or not decoding succeeded.
                if (passwordBytes != null)
                    Array.Clear(passwordBytes, 0, passwordBytes.Length);
            }
        }

        if (missingProperties.TryGetValue("LegacyFilter", out var filterString) && !string.IsNullOrWhiteSpace(filterString))
            SetRawFilters(filterString.Split(','));

        // Applied only when the stored value parses as a boolean.
        if (missingProperties.TryGetValue("OmitInvaldVersions", out var omitString) && bool.TryParse(omitString, out bool omit))
            this.OmitInvalidVersions = omit;
    }

    internal static unsafe string DecodeObfuscatedData(byte[] bytes)
    {
        const int GuessAtMostLikelyPasswordSize = 1024;

        if (bytes == null || bytes.Length == 0)
            return null;

        // Inputs longer than 1024 bytes are rejected, which keeps the stack buffers below bounded.
        if (bytes.Length > GuessAtMostLikelyPasswordSize)
            throw new ArgumentException();

        byte* cBytes = stackalloc byte[bytes.Length];

            
        for (int i = 0; i < bytes.Length; i++)
        {
            // Each byte is bit-inverted before UTF-8 decoding, so byte 0xBE becomes 0x41, the
            // letter 'A'.
            cBytes[i] = (byte)~bytes[i];
        }

        int numChars = PrivobexLib.UTF8Encoding.GetCharCount(cBytes, bytes.Length);

        char* cptr = stackalloc char[numChars];

        PrivobexLib.UTF8Encoding.GetChars(cBytes, bytes.Length, cptr, numChars);

        return new string(cptr, 0, numChars);
    }
}
