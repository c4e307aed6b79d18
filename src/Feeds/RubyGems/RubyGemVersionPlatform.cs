/*
 * Pairs a gem version with a platform under one canonical form. Null, empty and any casing of
 * "ruby" all become "ruby", so the default platform has a single spelling. Equality and hashing
 * ignore the platform's case. ToString and Parse round-trip the "version" or "version-platform"
 * text used in gem file names.
 */
using System;

#nullable enable

namespace Privobex.AlreFen.Feeds.RubyGems
{
    public sealed class RubyGemVersionPlatform : IEquatable<RubyGemVersionPlatform>
    {
        public RubyGemVersionPlatform(RubyGemVersion version)
            : this(version, (string?)null)
        {
        }
        public RubyGemVersionPlatform(RubyGemVersion version, string? platform)
        {
            ArgumentNullException.ThrowIfNull(version);

            this.Version = version;
            // For example, "RUBY" and "" both become "ruby", while "x86_64-linux" is kept as
            // given.
            this.Platform = string.IsNullOrEmpty(platform) || string.Equals(platform, "ruby", StringComparison.OrdinalIgnoreCase) ? "ruby" : platform;
        }

        public RubyGemVersion Version { get; }
        public string Platform { get; }

        public static RubyGemVersionPlatform Parse(string s)
        {
            if (string.IsNullOrEmpty(s))
                throw new ArgumentNullException(nameof(s));

            // Only the first hyphen splits, so "1.2.3-x86_64-linux" gives version "1.2.3" and
            // platform "x86_64-linux".
            var pts = s.Split(new[] { '-' }, 2);
            var v = RubyGemVersion.Parse(pts[0]);

            return pts.Length == 1 ? new RubyGemVersionPlatform(v) : new RubyGemVersionPlatform(v, pts[1]);
        }

        public static bool operator ==(RubyGemVersionPlatform? v1, RubyGemVersionPlatform? v2)
        {
            return Equals(v1, v2);
        }
        public static bool operator !=(RubyGemVersionPlatform? v1, RubyGemVersionPlatform? v2)
        {
            return !Equals(v1, v2);
        }
        /// <summary>
        /// Two nulls are equal, one null is unequal, and platforms "Java" and "java" match.
        /// </summary>
        public static bool Equals(RubyGemVersionPlatform? v1, RubyGemVersionPlatform? v2)
        {
            if (ReferenceEquals(v1, v2))
                return true;
            if (v1 is null || v2 is null)
                return false;

            return v1.Version == v2.Version && string.Equals(v1.Platform, v2.Platform, StringComparison.OrdinalIgnoreCase);
        }

        public bool Equals(RubyGemVersionPlatform? other)
        {
            return Equals(this, other);
        }

        public override bool Equals(object? obj)
        {
            return this.Equals(obj as RubyGemVersionPlatform);
        }

        public override int GetHashCode()
        {
            // The platform is hashed without case so that values equal under Equals hash alike.
            return this.Version.GetHashCode() ^ StringComparer.OrdinalIgnoreCase.GetHashCode(this.Platform);
        }

        public override string ToString()
        {
            // The exact comparison works because the constructor always stores the default
            // platform as lowercase "ruby".
            return this.Platform == "ruby" ? this.Version.ToString() : this.Version.ToString() + "-" + this.Platform;
        }
    }
}
