/*
 * Wraps the request headers of a feed sync and picks out the remote side's version. The version is
 * kept only when the header parses and passes a minimum-version filter. The IsRemoteVersion flags
 * treat a missing version as old.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;

namespace Privobex.AlreFen.Feeds;

public sealed class FeedSyncContext
{
    public FeedSyncContext(IReadOnlyDictionary<string, string> headers)
    {
        this.Headers = headers;
        // Worked values: "24.0.4" is kept because Major is 24 and Build is 4. "23.0.34" is dropped
        // because Build 34 is below 35. "24.1" is dropped because Version.Build is -1 when there
        // is no third component. Any 25.x is kept.
        if (headers.TryGetValue("X-AlreFen-Version", out var versionStr) && Version.TryParse(versionStr, out var version))
        {
            // only set RemoteVersion if we don't know of a bug with reading parameters
            if (
                version.Major > 24
                || (version.Major == 24 && version.Build >= 4)
                || (version.Major == 23 && version.Build >= 35)
            )
            {
                this.RemoteVersion = version;
            }
        }
    }
    public FeedSyncContext(NameValueCollection headers)
        : this(FromNameValueCollection(headers))
    {
    }

    public IReadOnlyDictionary<string, string> Headers { get; }
    public Version RemoteVersion { get; }
    /// <summary>
    /// RemoteVersion is only assigned when Major is 23 or higher, so this property is true exactly
    /// when RemoteVersion is null. The attribute tells the compiler that RemoteVersion is non-null
    /// when the property returns false.
    /// </summary>
    [MemberNotNullWhen(false, nameof(RemoteVersion))]
    public bool IsRemoteVersion22OrLower => this.RemoteVersion is null || this.RemoteVersion.Major <= 22;
    [MemberNotNullWhen(false, nameof(RemoteVersion))]
    public bool IsRemoteVersion23OrLower => this.RemoteVersion is null || this.RemoteVersion.Major <= 23;

    private static Dictionary<string, string> FromNameValueCollection(NameValueCollection headers)
    {
        // Case-insensitive keys make the X-AlreFen-Version lookup ignore case on this path. The
        // dictionary-taking constructor keeps whatever comparer the caller's dictionary uses.
        var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        foreach (string key in headers.AllKeys)
        {
            if (key == null)
                continue;

            var value = headers[key];
            if (value == null)
                continue;

            dict[key] = value;
        }

        return dict;
    }
}
