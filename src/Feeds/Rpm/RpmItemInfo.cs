/*
 * Holds one dependency-style entry of an RPM package: a name, a comparison operator, a
 * prerequisite marker and an optional parsed version. One constructor decodes a raw numeric flag
 * word and version string, and the other takes values that are already decoded.
 */
using System;

namespace Privobex.AlreFen.Feeds.Rpm
{
    public sealed class RpmItemInfo
    {
        private const uint IsPrereqFlag = (1 << 6) | (1 << 9) | (1 << 10);

        internal RpmItemInfo(string? name, uint? flags, string? version)
        {
            this.Name = name;

            // Only the low four bits choose the operator: bit 1 gives LessThan, otherwise bit 2
            // gives GreaterThan, and bit 3 adds Equal, so 10 (bits 1 and 3) yields LessThan plus
            // Equal.
            var f = (flags ?? 0) & 0xF;
            if ((f & (1 << 1)) != 0)
                this.Flags |= ItemFlag.LessThan;
            else if ((f & (1 << 2)) != 0)
                this.Flags |= ItemFlag.GreaterThan;
            if ((f & (1 << 3)) != 0)
                this.Flags |= ItemFlag.Equal;

            this.FullVersion = !string.IsNullOrEmpty(version) ? FullRpmVersion.Parse(version) : null;

            // This tests the unmasked word, so 64 (bit 6) marks a prerequisite and leaves Flags
            // empty.
            this.IsPrereq = ((flags ?? 0) & IsPrereqFlag) != 0;
        }

        internal RpmItemInfo(string? name, ItemFlag flag, bool prereq, FullRpmVersion? version)
        {
            this.Name = name;
            this.Flags = flag;
            this.IsPrereq = prereq;
            this.FullVersion = version;
        }

        public string? Name { get; }
        public ItemFlag Flags { get; }
        public string? FlagText => this.Flags switch
        {
            ItemFlag.LessThan => "LT",
            ItemFlag.GreaterThan => "GT",
            ItemFlag.LessThanOrEqual => "LE",
            ItemFlag.GreaterThanOrEqual => "GE",
            ItemFlag.Equal => "EQ",
            _ => null
        };
        public bool IsPrereq { get; }
        public string? Version => this.FullVersion?.Version.ToString();
        public string? Release => this.FullVersion?.Release.ToString();
        public FullRpmVersion? FullVersion { get; }

        public override string ToString() => $"{this.Name}, Flags={this.Flags}, Version={this.FullVersion}";
    }
}
