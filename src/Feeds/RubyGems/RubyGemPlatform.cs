/*
 * Parses a hyphenated gem platform string into cpu, OS and version parts, and holds them as an
 * immutable value that can be turned back into a hyphen-joined string or into an array. Parse
 * takes the first segment as the cpu and returns early when a trailing segment is a plain number.
 * Otherwise it hands the OS segment to ParseOS, which tests an ordered chain of patterns to
 * normalise the OS name and pull out a version. A nested converter maps the three properties to
 * and from the @cpu, @os and @version variables of a Ruby Gem::Platform object.
 */
using System.Text.RegularExpressions;

namespace Privobex.AlreFen.Feeds.RubyGems
{
    public sealed class RubyGemPlatform
    {
        public RubyGemPlatform(string cpu, string os, string version)
        {
            this.CPU = cpu;
            this.OS = os;
            this.Version = version;
        }

        public string CPU { get; }
        public string OS { get; }
        public string Version { get; }

        /// <summary>
        /// Is86 and most OS patterns are unanchored, so they match anywhere in the segment. An
        /// optional digit group that did not take part yields an empty string, not null, as the
        /// version.
        /// </summary>
        private static readonly Privobex.LazyRegex Is86 = R(@"i\d86");
        private static readonly Privobex.LazyRegex Aix = R(@"aix(\d+)?");
        private static readonly Privobex.LazyRegex Darwin = R(@"darwin(\d+)?");
        private static readonly Privobex.LazyRegex FreeBSD = R(@"freebsd(\d+)?");
        private static readonly Privobex.LazyRegex Hpux = R(@"hpux(\d+)?");
        private static readonly Privobex.LazyRegex Java = R(@"java([\d\.]*)");
        private static readonly Privobex.LazyRegex Dalvik = R(@"^dalvik(\d+)?$");
        private static readonly Privobex.LazyRegex DotNet = R(@"^dotnet([\d\.]*)");
        private static readonly Privobex.LazyRegex MsWin = R(@"(mswin\d+)(_(\d+))?");
        private static readonly Privobex.LazyRegex OpenBSD = R(@"openbsd(\d+\.\d+)?");
        private static readonly Privobex.LazyRegex Bitrig = R(@"bitrig(\d+\.\d+)?");
        private static readonly Privobex.LazyRegex Solaris = R(@"solaris(\d+\.\d+)?");
        private static readonly Privobex.LazyRegex Test = R(@"^(\w+_platform)(\d+)?");
        private static readonly Privobex.LazyRegex CommandLine = R(@"^\d+(\.\d+)?$");

        public static RubyGemPlatform Parse(string s)
        {
            // An empty string is rejected with ArgumentNullException, the same as null.
            if (string.IsNullOrEmpty(s))
                throw new ArgumentNullException(nameof(s));

            // Splits into at most three parts, so any further hyphens stay inside the last
            // segment. A string with no hyphen leaves one segment, which is then taken as the OS
            // with no cpu.
            var segments = s.Split(['-'], 3).ToList();
            var cpu = segments[0];
            segments.RemoveAt(0);

            // Any cpu containing i, a digit and 86, such as i386 or i686, is folded to x86.
            if (Is86.IsMatch(cpu))
                cpu = "x86";

            // With three segments whose last is a bare number such as 8 or 10.4, the OS segment is
            // kept verbatim and not normalised, so "universal-darwin-8" yields cpu universal, os
            // darwin and version 8. Otherwise only the middle segment is used below.
            if (segments.Count == 2 && CommandLine.IsMatch(segments[1]))
                return new RubyGemPlatform(cpu, segments[0], segments[1]);

            // With no hyphen the whole string serves as the OS and the cpu becomes null. For
            // example, "mswin32" gives os mswin32 with no cpu until ParseOS fills one in.
            var os = segments.Count > 0 ? segments[0] : cpu;
            if (segments.Count == 0)
                cpu = null!;
            string? version = null;
            // All three are passed by reference because ParseOS rewrites the OS, may set the
            // version and, for mswin, may supply a missing cpu.
            ParseOS(ref os, ref version, ref cpu!);

            return new RubyGemPlatform(cpu, os, version);
        }

        public string[] ToArray() => [this.CPU, this.OS, this.Version];
        /// <summary>
        /// Null and empty parts are skipped, so "x86-darwin", whose parsed version is the empty
        /// string, prints back as x86-darwin with no trailing hyphen.
        /// </summary>
        public override string ToString() => string.Join("-", this.ToArray().Where(s => !string.IsNullOrEmpty(s)));

        /// <summary>
        /// The order of tests matters because several patterns are unanchored. Exact java and jruby
        /// are checked before the Java pattern so that their version stays untouched, and anything
        /// containing aix is taken as AIX before any later test. An OS matching nothing becomes
        /// unknown, and its version is left as passed in.
        /// </summary>
        private static void ParseOS(ref string os, ref string? version, ref string cpu)
        {
            Match m;
            if ((m = Aix.Match(os)).Success)
            {
                os = "aix";
                version = m.Groups[1].Value;
            }
            else if (os.Contains("cygwin"))
            {
                os = "cygwin";
            }
            else if ((m = Darwin.Match(os)).Success)
            {
                os = "darwin";
                version = m.Groups[1].Value;
            }
            else if (os == "macruby")
            {
                os = "macruby";
            }
            else if ((m = FreeBSD.Match(os)).Success)
            {
                os = "freebsd";
                version = m.Groups[1].Value;
            }
            else if ((m = Hpux.Match(os)).Success)
            {
                os = "hpux";
                version = m.Groups[1].Value;
            }
            else if (os == "java" || os == "jruby")
            {
                os = "java";
            }
            else if ((m = Java.Match(os)).Success)
            {
                os = "java";
                version = m.Groups[1].Value;
            }
            else if ((m = Dalvik.Match(os)).Success)
            {
                os = "dalvik";
                version = m.Groups[1].Value;
            }
            else if (os == "dotnet")
            {
                os = "dotnet";
            }
            else if ((m = DotNet.Match(os)).Success)
            {
                os = "dotnet";
                version = m.Groups[1].Value;
            }
            else if (os == "linux")
            {
                os = "linux";
            }
            else if (os == "mingw32")
            {
                os = "mingw32";
            }
            else if ((m = MsWin.Match(os)).Success)
            {
                // The OS keeps its full mswin name, and the version is the digits after an
                // underscore. For example, "mswin32_80" gives os mswin32 and version 80, and
                // without the suffix the version is empty.
                os = m.Groups[1].Value;
                version = m.Groups[3].Value;
                // A bare "mswin32" input arrives here with a null cpu, which is then set to x86.
                if (String.IsNullOrEmpty(cpu) && os.EndsWith("32"))
                    cpu = "x86";
            }
            else if (os == "netbsdelf")
            {
                os = "netbsdelf";
            }
            else if ((m = OpenBSD.Match(os)).Success)
            {
                os = "openbsd";
                version = m.Groups[1].Value;
            }
            else if ((m = Bitrig.Match(os)).Success)
            {
                os = "bitrig";
                version = m.Groups[1].Value;
            }
            else if ((m = Solaris.Match(os)).Success)
            {
                os = "solaris";
                version = m.Groups[1].Value;
            }
            else if ((m = Test.Match(os)).Success)
            {
                os = m.Groups[1].Value;
                version = m.Groups[2].Value;
            }
            else
            {
                os = "unknown";
            }
        }

        /// <summary>
        /// Each pattern is created with RegexOptions.Compiled.
        /// </summary>
        private static Privobex.LazyRegex R(string s) => new Privobex.LazyRegex(s, RegexOptions.Compiled);

        internal static readonly IRubyObjectConverter Marshaller = new PlatformConverter();
        private sealed class PlatformConverter : IRubyObjectConverter
        {
            public string ClassName => "Gem::Platform";
            public Type ManagedType => typeof(RubyGemPlatform);
            public object Read(IReadOnlyDictionary<string, object?> variables)
            {
                // Each variable is cast to string, so a missing variable becomes null and a
                // non-string value throws InvalidCastException.
                return new RubyGemPlatform(
                    (string?)variables.GetValueOrDefault("@cpu")!,
                    (string?)variables.GetValueOrDefault("@os")!,
                    (string?)variables.GetValueOrDefault("@version")!
                );
            }
            public void Write(object value, IDictionary<string, object?> variables)
            {
                var platform = (RubyGemPlatform)value;
                variables["@cpu"] = platform.CPU;
                variables["@os"] = platform.OS;
                variables["@version"] = platform.Version;
            }
        }
    }
}
