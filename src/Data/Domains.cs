/*
 * Defines sets of string codes, one set per nested static class marked DbDataDomain: constants
 * hold the stored codes, a read-only list repeats them in declaration order, GetName turns a code
 * into a display name, and TryParseName or ParseName turn a display name back into its code.
 * Validate just runs GetName, so an unknown code surfaces as ArgumentOutOfRangeException. Code
 * lookups match exactly and case-sensitively, while name parsing ignores case. FeedTypes,
 * PackageAnalysisResults and PolicyRules also convert their codes to and from enums, and FeedTypes
 * to and from package-URL type strings. State is static and read-only; no call order is needed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Privobex.Data;

namespace Privobex.AlreFen.Data;

/// <summary>
/// Codes are unique only inside one nested class, so the same letter means different things across
/// them: "C" is Custom in AssessmentSeverityCodes, Completed in ExecutionRunState, Conda in
/// CondaPackageTypes and Compliant in PackageAnalysisResults and PolicyRules. A caller must know
/// which domain a stored value belongs to before handing it to that domain's GetName or Validate.
/// </summary>
public static class Domains
{
    /// <summary>
    /// Several members carry a Description attribute whose text equals what GetName returns for
    /// them, for example "Maven (Classic)" for Maven; members without one, such as Helm, are named
    /// by their code. The enum and package-URL conversions here return null on unknown input, while
    /// GetName and Validate throw.
    /// </summary>
    [DbDataDomain]
    public static class FeedTypes
    {
        [Description("NuGet")]
        public const string NuGet = "NuGet";
        public const string Chocolatey = "Chocolatey";
        [Description("npm")]
        public const string Npm = "npm";
        public const string Bower = "Bower";
        /// <summary>
        /// Maven and Maven2 are separate stored codes with separate display names;
        /// FromPUrlPackageType picks Maven2 when it reads a "maven" type.
        /// </summary>
        [Description("Maven (Classic)")]
        public const string Maven = "Maven";
        [Description("Maven (New)")]
        public const string Maven2 = "Maven2";
        public const string Universal = "Universal";
        [Description("PowerShell")]
        public const string PowerShell = "PowerShell";
        public const string Docker = "Docker";
        [Description("RubyGems")]
        public const string RubyGems = "RubyGems";
        [Description("VSIX")]
        public const string Vsix = "VSIX";
        public const string Asset = "Asset";
        public const string Romp = "Romp";
        /// <summary>
        /// The code "Debian" is the legacy type, while the display name "Debian" belongs to
        /// Debian2, so passing the text "Debian" to ParseName returns "Debian2", not "Debian".
        /// </summary>
        [Description("Debian (Legacy)")]
        public const string Debian = "Debian";
        [Description("Debian")]
        public const string Debian2 = "Debian2";
        [Description("PyPI")]
        public const string Pypi = "PyPI";
        public const string Helm = "Helm";
        [Description("RPM")]
        public const string Rpm = "RPM";
        public const string Conda = "Conda";
        /// <summary>
        /// The stored code is "APK" but the display name is "Alpine", so ParseName("APK") throws
        /// ArgumentException while ParseName("alpine") returns "APK".
        /// </summary>
        [Description("Alpine")]
        public const string Apk = "APK";
        [Description("CRAN")]
        public const string Cran = "CRAN";
        /// <summary>
        /// As with Apk, the name differs from the code: ParseName("Dart/Flutter") returns "Pub",
        /// and ParseName("Pub") finds no match.
        /// </summary>
        [Description("Dart/Flutter")]
        public const string Pub = "Pub";
        public const string Terraform = "Terraform";
        public const string Cargo = "Cargo";
        public const string Composer = "Composer";
        public const string Conan = "Conan";

        /// <summary>
        /// Uses ordinal, case-sensitive equality, so only the exact codes "NuGet", "Chocolatey" and
        /// "PowerShell" count; "nuget" or null gives false. These are the same three types that
        /// ToPUrlPackageType groups together.
        /// </summary>
        public static bool IsNuGetType(string code) => code == NuGet || code == Chocolatey || code == PowerShell;

        /// <summary>
        /// Maps each listed FeedType member to the code of the same name. Any other enum value,
        /// including an undefined integer cast to FeedType, falls to the last arm and yields null;
        /// passing that null on to ToPUrlPackageType gives null, and to GetName throws.
        /// </summary>
        public static string FromFeedType(Privobex.AlreFen.Feeds.FeedType feedType) => feedType switch
        {
            Privobex.AlreFen.Feeds.FeedType.Apk => Apk,
            Privobex.AlreFen.Feeds.FeedType.Asset => Asset,
            Privobex.AlreFen.Feeds.FeedType.Bower => Bower,
            Privobex.AlreFen.Feeds.FeedType.Chocolatey => Chocolatey,
            Privobex.AlreFen.Feeds.FeedType.Conda => Conda,
            Privobex.AlreFen.Feeds.FeedType.Cran => Cran,
            Privobex.AlreFen.Feeds.FeedType.Debian => Debian,
            Privobex.AlreFen.Feeds.FeedType.Debian2 => Debian2,
            Privobex.AlreFen.Feeds.FeedType.Docker => Docker,
            Privobex.AlreFen.Feeds.FeedType.Helm => Helm,
            Privobex.AlreFen.Feeds.FeedType.Maven => Maven,
            Privobex.AlreFen.Feeds.FeedType.Maven2 => Maven2,
            Privobex.AlreFen.Feeds.FeedType.Npm => Npm,
            Privobex.AlreFen.Feeds.FeedType.NuGet => NuGet,
            Privobex.AlreFen.Feeds.FeedType.PowerShell => PowerShell,
            Privobex.AlreFen.Feeds.FeedType.Pub => Pub,
            Privobex.AlreFen.Feeds.FeedType.Pypi => Pypi,
            Privobex.AlreFen.Feeds.FeedType.Romp => Romp,
            Privobex.AlreFen.Feeds.FeedType.Rpm => Rpm,
            Privobex.AlreFen.Feeds.FeedType.RubyGems => RubyGems,
            Privobex.AlreFen.Feeds.FeedType.Universal => Universal,
            Privobex.AlreFen.Feeds.FeedType.Vsix => Vsix,
            Privobex.AlreFen.Feeds.FeedType.Terraform => Terraform,
            Privobex.AlreFen.Feeds.FeedType.Cargo => Cargo,
            Privobex.AlreFen.Feeds.FeedType.Composer => Composer,
            Privobex.AlreFen.Feeds.FeedType.Conan => Conan,
            _ => null
        };

        /// <summary>
        /// Inverse of FromFeedType, matching codes exactly and case-sensitively: "NuGet" gives
        /// FeedType.NuGet, while "nuget", a display name such as "Alpine", or null gives null.
        /// Round trip example: FeedType.Pub becomes "Pub" in FromFeedType and goes back to
        /// FeedType.Pub here.
        /// </summary>
        public static Privobex.AlreFen.Feeds.FeedType? ToFeedType(string feedType) => feedType switch
        {
            Apk => Privobex.AlreFen.Feeds.FeedType.Apk,
            Asset => Privobex.AlreFen.Feeds.FeedType.Asset,
            Bower => Privobex.AlreFen.Feeds.FeedType.Bower,
            Chocolatey => Privobex.AlreFen.Feeds.FeedType.Chocolatey,
            Conda => Privobex.AlreFen.Feeds.FeedType.Conda,
            Cran => Privobex.AlreFen.Feeds.FeedType.Cran,
            Debian => Privobex.AlreFen.Feeds.FeedType.Debian,
            Debian2 => Privobex.AlreFen.Feeds.FeedType.Debian2,
            Docker => Privobex.AlreFen.Feeds.FeedType.Docker,
            Helm => Privobex.AlreFen.Feeds.FeedType.Helm,
            Maven => Privobex.AlreFen.Feeds.FeedType.Maven,
            Maven2 => Privobex.AlreFen.Feeds.FeedType.Maven2,
            Npm => Privobex.AlreFen.Feeds.FeedType.Npm,
            NuGet => Privobex.AlreFen.Feeds.FeedType.NuGet,
            PowerShell => Privobex.AlreFen.Feeds.FeedType.PowerShell,
            Pub => Privobex.AlreFen.Feeds.FeedType.Pub,
            Pypi => Privobex.AlreFen.Feeds.FeedType.Pypi,
            Romp => Privobex.AlreFen.Feeds.FeedType.Romp,
            Rpm => Privobex.AlreFen.Feeds.FeedType.Rpm,
            RubyGems => Privobex.AlreFen.Feeds.FeedType.RubyGems,
            Universal => Privobex.AlreFen.Feeds.FeedType.Universal,
            Vsix => Privobex.AlreFen.Feeds.FeedType.Vsix,
            Terraform => Privobex.AlreFen.Feeds.FeedType.Terraform,
            Cargo => Privobex.AlreFen.Feeds.FeedType.Cargo,
            Composer => Privobex.AlreFen.Feeds.FeedType.Composer,
            Conan => Privobex.AlreFen.Feeds.FeedType.Conan,
            _ => null
        };

        /// <summary>
        /// Goes through FromFeedType first; for example FeedType.Debian2 becomes "Debian2" and then
        /// "deb". An enum value outside that mapping becomes null, and the null string falls
        /// through to the null arm of the string overload.
        /// </summary>
        public static string ToPUrlPackageType(Privobex.AlreFen.Feeds.FeedType feedType) => ToPUrlPackageType(FromFeedType(feedType));
        /// <summary>
        /// Maps several feed types onto one package-URL type. Chocolatey, PowerShell and NuGet all
        /// give "nuget"; Debian and Debian2 give "deb"; Maven and Maven2 give "maven"; Universal and
        /// Romp give "upack". Bower, Docker and Asset have no entry and return null. The Npm arm
        /// returns the constant itself, which is already the lowercase "npm".
        /// </summary>
        public static string ToPUrlPackageType(string feedType) => feedType switch
        {
            Apk => "apk",
            Chocolatey or PowerShell or NuGet => "nuget",
            Conda => "conda",
            Cran => "cran",
            Debian or Debian2 => "deb",
            Helm => "helm",
            Maven or Maven2 => "maven",
            Npm => Npm,
            Pypi => "pypi",
            Rpm => "rpm",
            RubyGems => "gem",
            Universal or Romp => "upack",
            Vsix => "vsix",
            Pub => "pub",
            Terraform => "terraform",
            Cargo => "cargo",
            Composer => "composer",
            Conan => "conan",
            _ => null
        };

        /// <summary>
        /// The reverse mapping is lossy: where several feed types share a package-URL type it
        /// returns one of them, so "nuget" gives NuGet, "deb" gives Debian2, "maven" gives Maven2
        /// and "upack" gives Universal. Thus Chocolatey goes to "nuget" and comes back as "NuGet".
        /// Matching is exact and case-sensitive, so "NuGet" or null returns null.
        /// </summary>
        public static string FromPUrlPackageType(string purlPackageType) => purlPackageType switch
        {
            "apk" => Apk,
            "nuget" => NuGet,
            "conda" => Conda,
            "cran" => Cran,
            "deb" => Debian2,
            "helm" => Helm,
            "maven" => Maven2,
            "npm" => Npm,
            "pypi" => Pypi,
            "rpm" => Rpm,
            "gem" => RubyGems,
            "upack" => Universal,
            "vsix" => Vsix,
            "pub" => Pub,
            "terraform" => Terraform,
            "cargo" => Cargo,
            "conan" => Conan,
            "composer" => Composer,
            _ => null
        };

        /// <summary>
        /// Lists every code in the same order as the constants; GetValues and ToArray read from it.
        /// The literals repeat the constant values, so a new feed type has to be added here, to the
        /// constants, to GetName, to TryParseName and to the conversion switches, or it will be
        /// missing from whichever of them was skipped.
        /// </summary>
        private static readonly ReadOnlyCollection<string> values = Array.AsReadOnly(new string[]
{
"NuGet"
,
"Chocolatey"
,
"npm"
,
"Bower"
,
"Maven"
,
"Maven2"
,
"Universal"
,
"PowerShell"
,
"Docker"
,
"RubyGems"
,
"VSIX"
,
"Asset"
,
"Romp"
,
"Debian"
,
"Debian2"
,
"PyPI"
,
"Helm"
,
"RPM"
,
"Conda"
,
"APK"
,
"CRAN"
,
"Pub"
,
"Terraform"
,
"Cargo"
,
"Composer"
,
"Conan"
});

        /// <summary>
        /// Returns the shared read-only wrapper itself, so callers can enumerate it as often as
        /// they like but cannot add, remove or replace entries through it.
        /// </summary>
        public static IEnumerable<string> GetValues() => values;

        /// <summary>
        /// Copies the list into a new array on each call, so the caller may change that array
        /// without affecting the domain.
        /// </summary>
        public static string[] ToArray() => values.ToArray();

        /// <summary>
        /// Switch arms compare ordinally and case-sensitively against the codes; null, empty or any
        /// unlisted string, such as "nuget" or "Alpine", reaches the last arm and throws
        /// ArgumentOutOfRangeException. For most feed types the name is the code itself; the
        /// exceptions are Maven, Maven2, Debian, Debian2, Apk and Pub.
        /// </summary>
        public static string GetName(string code) => code switch
{
NuGet => NuGet,
Chocolatey => Chocolatey,
Npm => Npm,
Bower => Bower,
Maven => "Maven (Classic)",
Maven2 => "Maven (New)",
Universal => Universal,
PowerShell => PowerShell,
Docker => Docker,
RubyGems => RubyGems,
Vsix => Vsix,
Asset => Asset,
Romp => Romp,
Debian => "Debian (Legacy)",
Debian2 => Debian,
Pypi => Pypi,
Helm => Helm,
Rpm => Rpm,
Conda => Conda,
Apk => "Alpine",
Cran => Cran,
Pub => "Dart/Flutter",
Terraform => Terraform,
Cargo => Cargo,
Composer => Composer,
Conan => Conan,
_ => throw new ArgumentOutOfRangeException(nameof(code))
};

        /// <summary>
        /// Runs GetName only for its exception: a valid code returns silently and an invalid one
        /// throws ArgumentOutOfRangeException. The lookup is case-sensitive, so Validate("npm")
        /// passes while Validate("NPM") throws.
        /// </summary>
        public static void Validate(string code) => GetName(code);

        /// <summary>
        /// Discards the error and returns null for any name that does not parse, including null and
        /// the empty string, so null is the only failure signal.
        /// </summary>
        public static string TryParseName(string name) => TryParseName(name, out _);

        /// <summary>
        /// Throws the exception built by the private TryParseName, ArgumentNullException for null
        /// or empty input and ArgumentException for an unknown name; otherwise returns the code.
        /// </summary>
        public static string ParseName(string name) => TryParseName(name, out var ex) ?? throw ex;

        /// <summary>
        /// Each path sets error exactly once before returning, so error is null exactly when the
        /// returned code is not null, which ParseName relies on.
        /// </summary>
        private static string TryParseName(string name, out Exception error)
        {
            // Empty text is reported with ArgumentNullException too, not only null.
            if (string.IsNullOrEmpty(name))
            {
                error = new ArgumentNullException(nameof(name));
                return null;
            }

            // The chained conditionals test display names, ignoring case, and stop at the first
            // whole-string match. Where code and name coincide the constant doubles as the name,
            // so "docker" and "DOCKER" both give "Docker". Names that differ from codes are spelt
            // out, so "Maven" alone or "Debian2" give null. Every code's GetName text parses back
            // to that same code, for example "Debian (Legacy)" to Debian and "Debian" to Debian2.
            var code = name.Equals(NuGet, StringComparison.OrdinalIgnoreCase) ? NuGet
: name.Equals(Chocolatey, StringComparison.OrdinalIgnoreCase) ? Chocolatey
: name.Equals(Npm, StringComparison.OrdinalIgnoreCase) ? Npm
: name.Equals(Bower, StringComparison.OrdinalIgnoreCase) ? Bower
: name.Equals("Maven (Classic)", StringComparison.OrdinalIgnoreCase) ? Maven
: name.Equals("Maven (New)", StringComparison.OrdinalIgnoreCase) ? Maven2
: name.Equals(Universal, StringComparison.OrdinalIgnoreCase) ? Universal
: name.Equals(PowerShell, StringComparison.OrdinalIgnoreCase) ? PowerShell
: name.Equals(Docker, StringComparison.OrdinalIgnoreCase) ? Docker
: name.Equals(RubyGems, StringComparison.OrdinalIgnoreCase) ? RubyGems
: name.Equals(Vsix, StringComparison.OrdinalIgnoreCase) ? Vsix
: name.Equals(Asset, StringComparison.OrdinalIgnoreCase) ? Asset
: name.Equals(Romp, StringComparison.OrdinalIgnoreCase) ? Romp
: name.Equals("Debian (Legacy)", StringComparison.OrdinalIgnoreCase) ? Debian
: name.Equals(Debian, StringComparison.OrdinalIgnoreCase) ? Debian2
: name.Equals(Pypi, StringComparison.OrdinalIgnoreCase) ? Pypi
: name.Equals(Helm, StringComparison.OrdinalIgnoreCase) ? Helm
: name.Equals(Rpm, StringComparison.OrdinalIgnoreCase) ? Rpm
: name.Equals(Conda, StringComparison.OrdinalIgnoreCase) ? Conda
: name.Equals("Alpine", StringComparison.OrdinalIgnoreCase) ? Apk
: name.Equals(Cran, StringComparison.OrdinalIgnoreCase) ? Cran
: name.Equals("Dart/Flutter", StringComparison.OrdinalIgnoreCase) ? Pub
: name.Equals(Terraform, StringComparison.OrdinalIgnoreCase) ? Terraform
: name.Equals(Cargo, StringComparison.OrdinalIgnoreCase) ? Cargo
: name.Equals(Composer, StringComparison.OrdinalIgnoreCase) ? Composer
: name.Equals(Conan, StringComparison.OrdinalIgnoreCase) ? Conan
: null;

            // The message carries the rejected text, e.g. "Domain name Alpine2 is not valid.".
            if (code == null)
            {
                error = new ArgumentException("Domain name " + name + " is not valid.");
                return null;
            }
            else
            {
                error = null;
                return code;
            }
        }
    }
    /// <summary>
    /// One-letter codes with full-word names. Because case is ignored, ParseName("not applicable")
    /// returns "N", but the space is required, so "NotApplicable" gives null.
    /// </summary>
    [DbDataDomain]
    public static class AssessmentSeverityCodes
    {
        public const string NotApplicable = "N";
        public const string Warning = "W";
        public const string Error = "E";
        public const string Custom = "C";

        private static readonly ReadOnlyCollection<string> values = Array.AsReadOnly(new string[]
{
"N"
,
"W"
,
"E"
,
"C"
});

        public static IEnumerable<string> GetValues() => values;

        public static string[] ToArray() => values.ToArray();

        public static string GetName(string code) => code switch
{
NotApplicable => "Not Applicable",
Warning => "Warning",
Error => "Error",
Custom => "Custom",
_ => throw new ArgumentOutOfRangeException(nameof(code))
};

        public static void Validate(string code) => GetName(code);

        public static string TryParseName(string name) => TryParseName(name, out _);

        public static string ParseName(string name) => TryParseName(name, out var ex) ?? throw ex;

        private static string TryParseName(string name, out Exception error)
        {
            if (string.IsNullOrEmpty(name))
            {
                error = new ArgumentNullException(nameof(name));
                return null;
            }

            // The letters are written as literals rather than the constants; they hold the same
            // values, so changing a constant means changing its literal here as well.
            var code = name.Equals("Not Applicable", StringComparison.OrdinalIgnoreCase) ? "N"
: name.Equals("Warning", StringComparison.OrdinalIgnoreCase) ? "W"
: name.Equals("Error", StringComparison.OrdinalIgnoreCase) ? "E"
: name.Equals("Custom", StringComparison.OrdinalIgnoreCase) ? "C"
: null;

            if (code == null)
            {
                error = new ArgumentException("Domain name " + name + " is not valid.");
                return null;
            }
            else
            {
                error = null;
                return code;
            }
        }
    }
    /// <summary>
    /// Six-character event codes. Three names carry explanatory text in parentheses, and parsing
    /// needs that whole text: "Deleted" alone matches nothing and gives null, while "deleted (from
    /// user or api)" gives "PKGDEL". The Description attributes hold the same text that GetName
    /// returns.
    /// </summary>
    [DbDataDomain]
    public static class NotifierPackageEventTypes
    {
        public const string Added = "PKGADD";
        public const string Overwritten = "PKGMDF";
        public const string Promoted = "PKGPMT";
        public const string Deployed = "PKGDPL";
        [Description("Deleted (from User or API)")]
        public const string Deleted = "PKGDEL";
        [Description("Purged (using Retention Policy)")]
        public const string Purged = "PKGPGD";
        [Description("Status Changed (e.g. Unlisted, Deprecated)")]
        public const string StatusChanged = "PKGSTA";

        private static readonly ReadOnlyCollection<string> values = Array.AsReadOnly(new string[]
{
"PKGADD"
,
"PKGMDF"
,
"PKGPMT"
,
"PKGDPL"
,
"PKGDEL"
,
"PKGPGD"
,
"PKGSTA"
});

        public static IEnumerable<string> GetValues() => values;

        public static string[] ToArray() => values.ToArray();

        public static string GetName(string code) => code switch
{
Added => "Added",
Overwritten => "Overwritten",
Promoted => "Promoted",
Deployed => "Deployed",
Deleted => "Deleted (from User or API)",
Purged => "Purged (using Retention Policy)",
StatusChanged => "Status Changed (e.g. Unlisted, Deprecated)",
_ => throw new ArgumentOutOfRangeException(nameof(code))
};

        public static void Validate(string code) => GetName(code);

        public static string TryParseName(string name) => TryParseName(name, out _);

        public static string ParseName(string name) => TryParseName(name, out var ex) ?? throw ex;

        private static string TryParseName(string name, out Exception error)
        {
            if (string.IsNullOrEmpty(name))
            {
                error = new ArgumentNullException(nameof(name));
                return null;
            }

            var code = name.Equals("Added", StringComparison.OrdinalIgnoreCase) ? Added
: name.Equals("Overwritten", StringComparison.OrdinalIgnoreCase) ? Overwritten
: name.Equals("Promoted", StringComparison.OrdinalIgnoreCase) ? Promoted
: name.Equals("Deployed", StringComparison.OrdinalIgnoreCase) ? Deployed
: name.Equals("Deleted (from User or API)", StringComparison.OrdinalIgnoreCase) ? Deleted
: name.Equals("Purged (using Retention Policy)", StringComparison.OrdinalIgnoreCase) ? Purged
: name.Equals("Status Changed (e.g. Unlisted, Deprecated)", StringComparison.OrdinalIgnoreCase) ? StatusChanged
: null;

            if (code == null)
            {
                error = new ArgumentException("Domain name " + name + " is not valid.");
                return null;
            }
            else
            {
                error = null;
                return code;
            }
        }
    }
    /// <summary>
    /// Codes are uppercase method names and display names are capitalised words. Since parsing
    /// ignores case, ParseName("GET"), ParseName("get") and ParseName("Get") all return "GET", yet
    /// GetName and Validate match exactly, so GetName("get") throws ArgumentOutOfRangeException.
    /// Only these seven methods exist; any other verb fails both ways.
    /// </summary>
    [DbDataDomain]
    public static class HttpMethods
    {
        public const string Get = "GET";
        public const string Delete = "DELETE";
        public const string Post = "POST";
        public const string Put = "PUT";
        public const string Head = "HEAD";
        public const string Options = "OPTIONS";
        public const string Patch = "PATCH";

        private static readonly ReadOnlyCollection<string> values = Array.AsReadOnly(new string[]
{
"GET"
,
"DELETE"
,
"POST"
,
"PUT"
,
"HEAD"
,
"OPTIONS"
,
"PATCH"
});

        public static IEnumerable<string> GetValues() => values;

        public static string[] ToArray() => values.ToArray();

        public static string GetName(string code) => code switch
{
Get => "Get",
Delete => "Delete",
Post => "Post",
Put => "Put",
Head => "Head",
Options => "Options",
Patch => "Patch",
_ => throw new ArgumentOutOfRangeException(nameof(code))
};

        public static void Validate(string code) => GetName(code);

        public static string TryParseName(string name) => TryParseName(name, out _);

        public static string ParseName(string name) => TryParseName(name, out var ex) ?? throw ex;

        private static string TryParseName(string name, out Exception error)
        {
            if (string.IsNullOrEmpty(name))
            {
                error = new ArgumentNullException(nameof(name));
                return null;
            }

            var code = name.Equals("Get", StringComparison.OrdinalIgnoreCase) ? Get
: name.Equals("Delete", StringComparison.OrdinalIgnoreCase) ? Delete
: name.Equals("Post", StringComparison.OrdinalIgnoreCase) ? Post
: name.Equals("Put", StringComparison.OrdinalIgnoreCase) ? Put
: name.Equals("Head", StringComparison.OrdinalIgnoreCase) ? Head
: name.Equals("Options", StringComparison.OrdinalIgnoreCase) ? Options
: name.Equals("Patch", StringComparison.OrdinalIgnoreCase) ? Patch
: null;

            if (code == null)
            {
                error = new ArgumentException("Domain name " + name + " is not valid.");
                return null;
            }
            else
            {
                error = null;
                return code;
            }
        }
    }
    /// <summary>
    /// One-letter codes for the shape of a value; for example ParseName("vector") returns "V" and
    /// GetName("V") returns "Vector".
    /// </summary>
    [DbDataDomain]
    public static class VariableValueType
    {
        public const string Scalar = "S";
        public const string Vector = "V";
        public const string Map = "M";

        private static readonly ReadOnlyCollection<string> values = Array.AsReadOnly(new string[]
{
"S"
,
"V"
,
"M"
});

        public static IEnumerable<string> GetValues() => values;

        public static string[] ToArray() => values.ToArray();

        public static string GetName(string code) => code switch
{
Scalar => "Scalar",
Vector => "Vector",
Map => "Map",
_ => throw new ArgumentOutOfRangeException(nameof(code))
};

        public static void Validate(string code) => GetName(code);

        public static string TryParseName(string name) => TryParseName(name, out _);

        public static string ParseName(string name) => TryParseName(name, out var ex) ?? throw ex;

        private static string TryParseName(string name, out Exception error)
        {
            if (string.IsNullOrEmpty(name))
            {
                error = new ArgumentNullException(nameof(name));
                return null;
            }

            var code = name.Equals("Scalar", StringComparison.OrdinalIgnoreCase) ? Scalar
: name.Equals("Vector", StringComparison.OrdinalIgnoreCase) ? Vector
: name.Equals("Map", StringComparison.OrdinalIgnoreCase) ? Map
: null;

            if (code == null)
            {
                error = new ArgumentException("Domain name " + name + " is not valid.");
                return null;
            }
            else
            {
                error = null;
                return code;
            }
        }
    }
    /// <summary>
    /// Executing is stored as "X", not "E", so "E" is rejected here even though ExecutionStatus
    /// accepts it.
    /// </summary>
    [DbDataDomain]
    public static class ExecutionRunState
    {
        public const string Pending = "P";
        public const string Executing = "X";
        public const string Completed = "C";

        private static readonly ReadOnlyCollection<string> values = Array.AsReadOnly(new string[]
{
"P"
,
"X"
,
"C"
});

        public static IEnumerable<string> GetValues() => values;

        public static string[] ToArray() => values.ToArray();

        public static string GetName(string code) => code switch
{
Pending => "Pending",
Executing => "Executing",
Completed => "Completed",
_ => throw new ArgumentOutOfRangeException(nameof(code))
};

        public static void Validate(string code) => GetName(code);

        public static string TryParseName(string name) => TryParseName(name, out _);

        public static string ParseName(string name) => TryParseName(name, out var ex) ?? throw ex;

        private static string TryParseName(string name, out Exception error)
        {
            if (string.IsNullOrEmpty(name))
            {
                error = new ArgumentNullException(nameof(name));
                return null;
            }

            var code = name.Equals("Pending", StringComparison.OrdinalIgnoreCase) ? Pending
: name.Equals("Executing", StringComparison.OrdinalIgnoreCase) ? Executing
: name.Equals("Completed", StringComparison.OrdinalIgnoreCase) ? Completed
: null;

            if (code == null)
            {
                error = new ArgumentException("Domain name " + name + " is not valid.");
                return null;
            }
            else
            {
                error = null;
                return code;
            }
        }
    }
    /// <summary>
    /// Normal is stored as "S" rather than "N": GetName("N") throws here, and ParseName("Normal")
    /// returns "S".
    /// </summary>
    [DbDataDomain]
    public static class ExecutionStatus
    {
        public const string Normal = "S";
        public const string Warning = "W";
        public const string Error = "E";

        private static readonly ReadOnlyCollection<string> values = Array.AsReadOnly(new string[]
{
"S"
,
"W"
,
"E"
});

        public static IEnumerable<string> GetValues() => values;

        public static string[] ToArray() => values.ToArray();

        public static string GetName(string code) => code switch
{
Normal => "Normal",
Warning => "Warning",
Error => "Error",
_ => throw new ArgumentOutOfRangeException(nameof(code))
};

        public static void Validate(string code) => GetName(code);

        public static string TryParseName(string name) => TryParseName(name, out _);

        public static string ParseName(string name) => TryParseName(name, out var ex) ?? throw ex;

        private static string TryParseName(string name, out Exception error)
        {
            if (string.IsNullOrEmpty(name))
            {
                error = new ArgumentNullException(nameof(name));
                return null;
            }

            var code = name.Equals("Normal", StringComparison.OrdinalIgnoreCase) ? Normal
: name.Equals("Warning", StringComparison.OrdinalIgnoreCase) ? Warning
: name.Equals("Error", StringComparison.OrdinalIgnoreCase) ? Error
: null;

            if (code == null)
            {
                error = new ArgumentException("Domain name " + name + " is not valid.");
                return null;
            }
            else
            {
                error = null;
                return code;
            }
        }
    }
    /// <summary>
    /// Here "S" means Feed Sync and "T" Scheduled Task. Names contain a space, so ParseName("feed
    /// sync") works while "FeedSync" gives null.
    /// </summary>
    [DbDataDomain]
    public static class ExecutionMode
    {
        public const string Other = "O";
        public const string ScheduledTask = "T";
        public const string FeedSync = "S";

        private static readonly ReadOnlyCollection<string> values = Array.AsReadOnly(new string[]
{
"O"
,
"T"
,
"S"
});

        public static IEnumerable<string> GetValues() => values;

        public static string[] ToArray() => values.ToArray();

        public static string GetName(string code) => code switch
{
Other => "Other",
ScheduledTask => "Scheduled Task",
FeedSync => "Feed Sync",
_ => throw new ArgumentOutOfRangeException(nameof(code))
};

        public static void Validate(string code) => GetName(code);

        public static string TryParseName(string name) => TryParseName(name, out _);

        public static string ParseName(string name) => TryParseName(name, out var ex) ?? throw ex;

        private static string TryParseName(string name, out Exception error)
        {
            if (string.IsNullOrEmpty(name))
            {
                error = new ArgumentNullException(nameof(name));
                return null;
            }

            var code = name.Equals("Other", StringComparison.OrdinalIgnoreCase) ? Other
: name.Equals("Scheduled Task", StringComparison.OrdinalIgnoreCase) ? ScheduledTask
: name.Equals("Feed Sync", StringComparison.OrdinalIgnoreCase) ? FeedSync
: null;

            if (code == null)
            {
                error = new ArgumentException("Domain name " + name + " is not valid.");
                return null;
            }
            else
            {
                error = null;
                return code;
            }
        }
    }
    /// <summary>
    /// Parsing compares whole strings, so "Image List" never matches the "Image" branch that is
    /// tested before it; the order of the branches does not change the result.
    /// </summary>
    [DbDataDomain]
    public static class DockerImageTypes
    {
        public const string Image = "I";
        public const string ImageList = "L";

        private static readonly ReadOnlyCollection<string> values = Array.AsReadOnly(new string[]
{
"I"
,
"L"
});

        public static IEnumerable<string> GetValues() => values;

        public static string[] ToArray() => values.ToArray();

        public static string GetName(string code) => code switch
{
Image => "Image",
ImageList => "Image List",
_ => throw new ArgumentOutOfRangeException(nameof(code))
};

        public static void Validate(string code) => GetName(code);

        public static string TryParseName(string name) => TryParseName(name, out _);

        public static string ParseName(string name) => TryParseName(name, out var ex) ?? throw ex;

        private static string TryParseName(string name, out Exception error)
        {
            if (string.IsNullOrEmpty(name))
            {
                error = new ArgumentNullException(nameof(name));
                return null;
            }

            var code = name.Equals("Image", StringComparison.OrdinalIgnoreCase) ? Image
: name.Equals("Image List", StringComparison.OrdinalIgnoreCase) ? ImageList
: null;

            if (code == null)
            {
                error = new ArgumentException("Domain name " + name + " is not valid.");
                return null;
            }
            else
            {
                error = null;
                return code;
            }
        }
    }
    [DbDataDomain]
    public static class PackageStatus
    {
        public const string Installed = "I";
        public const string Removed = "R";

        private static readonly ReadOnlyCollection<string> values = Array.AsReadOnly(new string[]
{
"I"
,
"R"
});

        public static IEnumerable<string> GetValues() => values;

        public static string[] ToArray() => values.ToArray();

        public static string GetName(string code) => code switch
{
Installed => "Installed",
Removed => "Removed",
_ => throw new ArgumentOutOfRangeException(nameof(code))
};

        public static void Validate(string code) => GetName(code);

        public static string TryParseName(string name) => TryParseName(name, out _);

        public static string ParseName(string name) => TryParseName(name, out var ex) ?? throw ex;

        private static string TryParseName(string name, out Exception error)
        {
            if (string.IsNullOrEmpty(name))
            {
                error = new ArgumentNullException(nameof(name));
                return null;
            }

            var code = name.Equals("Installed", StringComparison.OrdinalIgnoreCase) ? Installed
: name.Equals("Removed", StringComparison.OrdinalIgnoreCase) ? Removed
: null;

            if (code == null)
            {
                error = new ArgumentException("Domain name " + name + " is not valid.");
                return null;
            }
            else
            {
                error = null;
                return code;
            }
        }
    }
    /// <summary>
    /// W for Web and S for Service; name parsing accepts "web" or "SERVICE" in any case, while
    /// GetName only accepts the uppercase letters.
    /// </summary>
    [DbDataDomain]
    public static class ClusterNodeTypes
    {
        public const string Web = "W";
        public const string Service = "S";

        private static readonly ReadOnlyCollection<string> values = Array.AsReadOnly(new string[]
{
"W"
,
"S"
});

        public static IEnumerable<string> GetValues() => values;

        public static string[] ToArray() => values.ToArray();

        public static string GetName(string code) => code switch
{
Web => "Web",
Service => "Service",
_ => throw new ArgumentOutOfRangeException(nameof(code))
};

        public static void Validate(string code) => GetName(code);

        public static string TryParseName(string name) => TryParseName(name, out _);

        public static string ParseName(string name) => TryParseName(name, out var ex) ?? throw ex;

        private static string TryParseName(string name, out Exception error)
        {
            if (string.IsNullOrEmpty(name))
            {
                error = new ArgumentNullException(nameof(name));
                return null;
            }

            var code = name.Equals("Web", StringComparison.OrdinalIgnoreCase) ? Web
: name.Equals("Service", StringComparison.OrdinalIgnoreCase) ? Service
: null;

            if (code == null)
            {
                error = new ArgumentException("Domain name " + name + " is not valid.");
                return null;
            }
            else
            {
                error = null;
                return code;
            }
        }
    }
    /// <summary>
    /// B is stored for "Tar Bz2" and C for "Conda". The name "Tar Bz2" contains a space, so
    /// "TarBz2" does not parse.
    /// </summary>
    [DbDataDomain]
    public static class CondaPackageTypes
    {
        public const string TarBz2 = "B";
        public const string Conda = "C";

        private static readonly ReadOnlyCollection<string> values = Array.AsReadOnly(new string[]
{
"B"
,
"C"
});

        public static IEnumerable<string> GetValues() => values;

        public static string[] ToArray() => values.ToArray();

        public static string GetName(string code) => code switch
{
TarBz2 => "Tar Bz2",
Conda => "Conda",
_ => throw new ArgumentOutOfRangeException(nameof(code))
};

        public static void Validate(string code) => GetName(code);

        public static string TryParseName(string name) => TryParseName(name, out _);

        public static string ParseName(string name) => TryParseName(name, out var ex) ?? throw ex;

        private static string TryParseName(string name, out Exception error)
        {
            if (string.IsNullOrEmpty(name))
            {
                error = new ArgumentNullException(nameof(name));
                return null;
            }

            var code = name.Equals("Tar Bz2", StringComparison.OrdinalIgnoreCase) ? TarBz2
: name.Equals("Conda", StringComparison.OrdinalIgnoreCase) ? Conda
: null;

            if (code == null)
            {
                error = new ArgumentException("Domain name " + name + " is not valid.");
                return null;
            }
            else
            {
                error = null;
                return code;
            }
        }
    }
    /// <summary>
    /// X and J codes named "Xml" and "Json"; ParseName("JSON") returns "J", while GetName("j")
    /// throws because code matching is case-sensitive.
    /// </summary>
    [DbDataDomain]
    public static class SbomFormats
    {
        public const string Xml = "X";
        public const string Json = "J";

        private static readonly ReadOnlyCollection<string> values = Array.AsReadOnly(new string[]
{
"X"
,
"J"
});

        public static IEnumerable<string> GetValues() => values;

        public static string[] ToArray() => values.ToArray();

        public static string GetName(string code) => code switch
{
Xml => "Xml",
Json => "Json",
_ => throw new ArgumentOutOfRangeException(nameof(code))
};

        public static void Validate(string code) => GetName(code);

        public static string TryParseName(string name) => TryParseName(name, out _);

        public static string ParseName(string name) => TryParseName(name, out var ex) ?? throw ex;

        private static string TryParseName(string name, out Exception error)
        {
            if (string.IsNullOrEmpty(name))
            {
                error = new ArgumentNullException(nameof(name));
                return null;
            }

            var code = name.Equals("Xml", StringComparison.OrdinalIgnoreCase) ? Xml
: name.Equals("Json", StringComparison.OrdinalIgnoreCase) ? Json
: null;

            if (code == null)
            {
                error = new ArgumentException("Domain name " + name + " is not valid.");
                return null;
            }
            else
            {
                error = null;
                return code;
            }
        }
    }
    [DbDataDomain]
    public static class LicenseDetectionTypes
    {
        public const string PUrl = "P";
        public const string PackageName = "N";
        public const string SpdxId = "S";
        public const string LicenseFile = "F";
        public const string Url = "U";

        private static readonly ReadOnlyCollection<string> values = Array.AsReadOnly(new string[]
{
"P"
,
"N"
,
"S"
,
"F"
,
"U"
});

        public static IEnumerable<string> GetValues() => values;

        public static string[] ToArray() => values.ToArray();

        public static string GetName(string code) => code switch
{
PUrl => "PUrl",
PackageName => "Package Name",
SpdxId => "Spdx Id",
LicenseFile => "License File",
Url => "Url",
_ => throw new ArgumentOutOfRangeException(nameof(code))
};

        public static void Validate(string code) => GetName(code);

        public static string TryParseName(string name) => TryParseName(name, out _);

        public static string ParseName(string name) => TryParseName(name, out var ex) ?? throw ex;

        private static string TryParseName(string name, out Exception error)
        {
            if (string.IsNullOrEmpty(name))
            {
                error = new ArgumentNullException(nameof(name));
                return null;
            }

            var code = name.Equals("PUrl", StringComparison.OrdinalIgnoreCase) ? PUrl
: name.Equals("Package Name", StringComparison.OrdinalIgnoreCase) ? PackageName
: name.Equals("Spdx Id", StringComparison.OrdinalIgnoreCase) ? SpdxId
: name.Equals("License File", StringComparison.OrdinalIgnoreCase) ? LicenseFile
: name.Equals("Url", StringComparison.OrdinalIgnoreCase) ? Url
: null;

            if (code == null)
            {
                error = new ArgumentException("Domain name " + name + " is not valid.");
                return null;
            }
            else
            {
                error = null;
                return code;
            }
        }
    }
    /// <summary>
    /// Five result codes, linked both ways to ComplianceAnalysisResult and ordered by Comparer.
    /// Unlike FeedTypes, both enum conversions throw ArgumentOutOfRangeException on unknown input
    /// instead of returning null.
    /// </summary>
    [DbDataDomain]
    public static class PackageAnalysisResults
    {
        public const string Compliant = "C";
        public const string Warn = "W";
        public const string Noncompliant = "N";
        public const string Inconclusive = "I";
        public const string Error = "E";

        /// <summary>
        /// Builds a new ComparerImpl on each read; the comparer keeps no state, so any instance
        /// behaves the same.
        /// </summary>
        public static IComparer<string> Comparer => new ComparerImpl();

        /// <summary>
        /// GetValue and ToComplianceResult are inverses over the five members:
        /// ComplianceAnalysisResult.Warn becomes "W" here and "W" goes back to Warn. An undefined
        /// enum value, such as an out-of-range integer cast, throws.
        /// </summary>
        public static string GetValue(Privobex.AlreFen.Policies.ComplianceAnalysisResult result) => result switch
{
Privobex.AlreFen.Policies.ComplianceAnalysisResult.Compliant => Compliant,
Privobex.AlreFen.Policies.ComplianceAnalysisResult.Warn => Warn,
Privobex.AlreFen.Policies.ComplianceAnalysisResult.Noncompliant => Noncompliant,
Privobex.AlreFen.Policies.ComplianceAnalysisResult.Inconclusive => Inconclusive,
Privobex.AlreFen.Policies.ComplianceAnalysisResult.Error => Error,
_ => throw new ArgumentOutOfRangeException(nameof(result))
};

        /// <summary>
        /// Codes match exactly, so lowercase "c" or null throws ArgumentOutOfRangeException rather
        /// than mapping to a default member.
        /// </summary>
        public static Privobex.AlreFen.Policies.ComplianceAnalysisResult ToComplianceResult(string code) => code switch
{
Compliant => Privobex.AlreFen.Policies.ComplianceAnalysisResult.Compliant,
Warn => Privobex.AlreFen.Policies.ComplianceAnalysisResult.Warn,
Noncompliant => Privobex.AlreFen.Policies.ComplianceAnalysisResult.Noncompliant,
Inconclusive => Privobex.AlreFen.Policies.ComplianceAnalysisResult.Inconclusive,
Error => Privobex.AlreFen.Policies.ComplianceAnalysisResult.Error,
_ => throw new ArgumentOutOfRangeException(nameof(code))
};

        /// <summary>
        /// Orders results by their position in "CWNIE", which is also the order of the values list
        /// below.
        /// </summary>
        private sealed class ComparerImpl : IComparer<string>
        {
            /// <summary>
            /// Implemented explicitly, so Compare is reachable only through an
            /// IComparer&lt;string&gt; reference, which is the type Comparer returns.
            /// </summary>
            int IComparer<string>.Compare(string result1, string result2)
            {
                // Both arguments are checked first, so null or an unknown code throws
                // ArgumentOutOfRangeException instead of being ranked. Without this, IndexOf would
                // give -1 for an unlisted letter, ranking it ahead of Compliant, and would place a
                // string like "WN" at position 1.
                PackageAnalysisResults.Validate(result1);
                PackageAnalysisResults.Validate(result2);

                // Ranks are C=0, W=1, N=2, I=3, E=4. Example: Compare("N", "W") is 2.CompareTo(1),
                // which is positive, so an ascending sort puts Warn before Noncompliant, and Error
                // always sorts last.
                return "CWNIE".IndexOf(result1).CompareTo("CWNIE".IndexOf(result2));
            }
        }

        private static readonly ReadOnlyCollection<string> values = Array.AsReadOnly(new string[]
{
"C"
,
"W"
,
"N"
,
"I"
,
"E"
});

        public static IEnumerable<string> GetValues() => values;

        public static string[] ToArray() => values.ToArray();

        public static string GetName(string code) => code switch
{
Compliant => "Compliant",
Warn => "Warn",
Noncompliant => "Noncompliant",
Inconclusive => "Inconclusive",
Error => "Error",
_ => throw new ArgumentOutOfRangeException(nameof(code))
};

        public static void Validate(string code) => GetName(code);

        public static string TryParseName(string name) => TryParseName(name, out _);

        public static string ParseName(string name) => TryParseName(name, out var ex) ?? throw ex;

        private static string TryParseName(string name, out Exception error)
        {
            if (string.IsNullOrEmpty(name))
            {
                error = new ArgumentNullException(nameof(name));
                return null;
            }

            // Warn is parsed from "Warn", not "Warning"; "Warning" gives null here even though it
            // parses in AssessmentSeverityCodes and ExecutionStatus.
            var code = name.Equals("Compliant", StringComparison.OrdinalIgnoreCase) ? Compliant
: name.Equals("Warn", StringComparison.OrdinalIgnoreCase) ? Warn
: name.Equals("Noncompliant", StringComparison.OrdinalIgnoreCase) ? Noncompliant
: name.Equals("Inconclusive", StringComparison.OrdinalIgnoreCase) ? Inconclusive
: name.Equals("Error", StringComparison.OrdinalIgnoreCase) ? Error
: null;

            if (code == null)
            {
                error = new ArgumentException("Domain name " + name + " is not valid.");
                return null;
            }
            else
            {
                error = null;
                return code;
            }
        }
    }
    /// <summary>
    /// Uses the same C, W and N letters as PackageAnalysisResults but has no Inconclusive or Error,
    /// so ToPolicyRule("I") or ToPolicyRule("E") throws ArgumentOutOfRangeException.
    /// </summary>
    [DbDataDomain]
    public static class PolicyRules
    {
        public const string Compliant = "C";
        public const string Warn = "W";
        public const string Noncompliant = "N";

        /// <summary>
        /// Chains FromPolicyRule and then the string GetName, so PolicyRule.Warn yields "Warn" by
        /// way of "W"; an undefined rule value throws in FromPolicyRule before GetName runs.
        /// </summary>
        public static string GetName(Privobex.AlreFen.Policies.PolicyRule rule) => GetName(FromPolicyRule(rule));

        /// <summary>
        /// Exact, case-sensitive match; the arm order differs from the values list but has no
        /// effect, since each code matches one arm only.
        /// </summary>
        public static Privobex.AlreFen.Policies.PolicyRule ToPolicyRule(string ruleCode) => ruleCode switch
{
Compliant => Privobex.AlreFen.Policies.PolicyRule.Compliant,
Noncompliant => Privobex.AlreFen.Policies.PolicyRule.Noncompliant,
Warn => Privobex.AlreFen.Policies.PolicyRule.Warn,
_ => throw new ArgumentOutOfRangeException(nameof(ruleCode))
};

        public static string FromPolicyRule(Privobex.AlreFen.Policies.PolicyRule rule) => rule switch
{
Privobex.AlreFen.Policies.PolicyRule.Compliant => Compliant,
Privobex.AlreFen.Policies.PolicyRule.Noncompliant => Noncompliant,
Privobex.AlreFen.Policies.PolicyRule.Warn => Warn,
_ => throw new ArgumentOutOfRangeException(nameof(rule))
};

        private static readonly ReadOnlyCollection<string> values = Array.AsReadOnly(new string[]
{
"C"
,
"W"
,
"N"
});

        public static IEnumerable<string> GetValues() => values;

        public static string[] ToArray() => values.ToArray();

        public static string GetName(string code) => code switch
{
Compliant => "Compliant",
Warn => "Warn",
Noncompliant => "Noncompliant",
_ => throw new ArgumentOutOfRangeException(nameof(code))
};

        public static void Validate(string code) => GetName(code);

        public static string TryParseName(string name) => TryParseName(name, out _);

        public static string ParseName(string name) => TryParseName(name, out var ex) ?? throw ex;

        private static string TryParseName(string name, out Exception error)
        {
            if (string.IsNullOrEmpty(name))
            {
                error = new ArgumentNullException(nameof(name));
                return null;
            }

            var code = name.Equals("Compliant", StringComparison.OrdinalIgnoreCase) ? Compliant
: name.Equals("Warn", StringComparison.OrdinalIgnoreCase) ? Warn
: name.Equals("Noncompliant", StringComparison.OrdinalIgnoreCase) ? Noncompliant
: null;

            if (code == null)
            {
                error = new ArgumentException("Domain name " + name + " is not valid.");
                return null;
            }
            else
            {
                error = null;
                return code;
            }
        }
    }
    /// <summary>
    /// Codes are the digit strings "2" and "8", kept as text; they are matched as strings and never
    /// parsed as numbers, so " 2" or "02" fails Validate.
    /// </summary>
    [DbDataDomain]
    public static class PolicyPriorityOverride
    {
        public const string BeforeGlobal = "2";
        public const string AfterFeeds = "8";

        private static readonly ReadOnlyCollection<string> values = Array.AsReadOnly(new string[]
{
"2"
,
"8"
});

        public static IEnumerable<string> GetValues() => values;

        public static string[] ToArray() => values.ToArray();

        public static string GetName(string code) => code switch
{
BeforeGlobal => "Before Global",
AfterFeeds => "After Feeds",
_ => throw new ArgumentOutOfRangeException(nameof(code))
};

        public static void Validate(string code) => GetName(code);

        public static string TryParseName(string name) => TryParseName(name, out _);

        public static string ParseName(string name) => TryParseName(name, out var ex) ?? throw ex;

        private static string TryParseName(string name, out Exception error)
        {
            if (string.IsNullOrEmpty(name))
            {
                error = new ArgumentNullException(nameof(name));
                return null;
            }

            var code = name.Equals("Before Global", StringComparison.OrdinalIgnoreCase) ? BeforeGlobal
: name.Equals("After Feeds", StringComparison.OrdinalIgnoreCase) ? AfterFeeds
: null;

            if (code == null)
            {
                error = new ArgumentException("Domain name " + name + " is not valid.");
                return null;
            }
            else
            {
                error = null;
                return code;
            }
        }
    }
    /// <summary>
    /// Two codes; ParseName("failure") returns "F", and GetName("s") throws because code matching
    /// is case-sensitive.
    /// </summary>
    [DbDataDomain]
    public static class NotifierDispatchResults
    {
        public const string Success = "S";
        public const string Failure = "F";
        private static readonly ReadOnlyCollection<string> values = Array.AsReadOnly(new string[]
{
"S"
,
"F"
});

        public static IEnumerable<string> GetValues() => values;

        public static string[] ToArray() => values.ToArray();

        public static string GetName(string code) => code switch
{
Success => "Success",
Failure => "Failure",
_ => throw new ArgumentOutOfRangeException(nameof(code))
};

        public static void Validate(string code) => GetName(code);

        public static string TryParseName(string name) => TryParseName(name, out _);

        public static string ParseName(string name) => TryParseName(name, out var ex) ?? throw ex;

        private static string TryParseName(string name, out Exception error)
        {
            if (string.IsNullOrEmpty(name))
            {
                error = new ArgumentNullException(nameof(name));
                return null;
            }

            var code = name.Equals("Success", StringComparison.OrdinalIgnoreCase) ? Success
: name.Equals("Failure", StringComparison.OrdinalIgnoreCase) ? Failure
: null;

            if (code == null)
            {
                error = new ArgumentException("Domain name " + name + " is not valid.");
                return null;
            }
            else
            {
                error = null;
                return code;
            }
        }
    }
    /// <summary>
    /// The Archived member is stored as "U" and shown as "Archived". ParseName("Archived")
    /// returns "U".
    /// </summary>
    [DbDataDomain]
    public static class BuildStatus
    {
        public const string Active = "A";
        [Description("Archived")]
        public const string Archived = "U";

        private static readonly ReadOnlyCollection<string> values = Array.AsReadOnly(new string[]
{
"A"
,
"U"
});

        public static IEnumerable<string> GetValues() => values;

        public static string[] ToArray() => values.ToArray();

        /// <summary>
        /// Only the uppercase letters "A" and "U" are accepted; lowercase "u" or any other letter
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public static string GetName(string code) => code switch
{
Active => "Active",
Archived => "Archived",
_ => throw new ArgumentOutOfRangeException(nameof(code))
};

        public static void Validate(string code) => GetName(code);

        public static string TryParseName(string name) => TryParseName(name, out _);

        public static string ParseName(string name) => TryParseName(name, out var ex) ?? throw ex;

        private static string TryParseName(string name, out Exception error)
        {
            if (string.IsNullOrEmpty(name))
            {
                error = new ArgumentNullException(nameof(name));
                return null;
            }

            var code = name.Equals("Active", StringComparison.OrdinalIgnoreCase) ? Active
: name.Equals("Archived", StringComparison.OrdinalIgnoreCase) ? Archived
: null;

            if (code == null)
            {
                error = new ArgumentException("Domain name " + name + " is not valid.");
                return null;
            }
            else
            {
                error = null;
                return code;
            }
        }
    }
    /// <summary>
    /// Three members store a value different from their member name: SystemCleanup is
    /// "ExecutionLogRetention", VulnerabilityDatabaseUpdater is "VulnerabilityDownloader" and
    /// ComplianceAnalyzer is "PackageAnalyzer". Display names follow the member names, so
    /// GetName("PackageAnalyzer") is "Compliance Analyzer", and ParseName("System Cleanup") returns
    /// "ExecutionLogRetention", while "Execution Log Retention" does not parse.
    /// </summary>
    [DbDataDomain]
    public static class ScheduledTaskTypes
    {
        /// <summary>
        /// For the other six members the stored value equals the member name, and the display name
        /// inserts spaces between words, e.g. "Feed Cleanup".
        /// </summary>
        public const string FeedCleanup = "FeedCleanup";
        public const string FullMavenConnectorIndex = "FullMavenConnectorIndex";
        public const string BuildMavenFeedIndex = "BuildMavenFeedIndex";
        public const string UpdateChecker = "UpdateChecker";
        public const string SystemCleanup = "ExecutionLogRetention";
        public const string VulnerabilityDatabaseUpdater = "VulnerabilityDownloader";
        public const string DebianConnectorCleanup = "DebianConnectorCleanup";
        public const string DockerGarbageCollection = "DockerGarbageCollection";
        public const string ComplianceAnalyzer = "PackageAnalyzer";

        private static readonly ReadOnlyCollection<string> values = Array.AsReadOnly(new string[]
{
"FeedCleanup"
,
"FullMavenConnectorIndex"
,
"BuildMavenFeedIndex"
,
"UpdateChecker"
,
"ExecutionLogRetention"
,
"VulnerabilityDownloader"
,
"DebianConnectorCleanup"
,
"DockerGarbageCollection"
,
"PackageAnalyzer"
});

        public static IEnumerable<string> GetValues() => values;

        public static string[] ToArray() => values.ToArray();

        public static string GetName(string code) => code switch
{
FeedCleanup => "Feed Cleanup",
FullMavenConnectorIndex => "Full Maven Connector Index",
BuildMavenFeedIndex => "Build Maven Feed Index",
UpdateChecker => "Update Checker",
SystemCleanup => "System Cleanup",
VulnerabilityDatabaseUpdater => "Vulnerability Database Updater",
DebianConnectorCleanup => "Debian Connector Cleanup",
DockerGarbageCollection => "Docker Garbage Collection",
ComplianceAnalyzer => "Compliance Analyzer",
_ => throw new ArgumentOutOfRangeException(nameof(code))
};

        public static void Validate(string code) => GetName(code);

        public static string TryParseName(string name) => TryParseName(name, out _);

        public static string ParseName(string name) => TryParseName(name, out var ex) ?? throw ex;

        private static string TryParseName(string name, out Exception error)
        {
            if (string.IsNullOrEmpty(name))
            {
                error = new ArgumentNullException(nameof(name));
                return null;
            }

            // Names must include the spaces, so passing a stored code such as "FeedCleanup" gives
            // null; stored codes belong in Validate or GetName, not in ParseName.
            var code = name.Equals("Feed Cleanup", StringComparison.OrdinalIgnoreCase) ? FeedCleanup
: name.Equals("Full Maven Connector Index", StringComparison.OrdinalIgnoreCase) ? FullMavenConnectorIndex
: name.Equals("Build Maven Feed Index", StringComparison.OrdinalIgnoreCase) ? BuildMavenFeedIndex
: name.Equals("Update Checker", StringComparison.OrdinalIgnoreCase) ? UpdateChecker
: name.Equals("System Cleanup", StringComparison.OrdinalIgnoreCase) ? SystemCleanup
: name.Equals("Vulnerability Database Updater", StringComparison.OrdinalIgnoreCase) ? VulnerabilityDatabaseUpdater
: name.Equals("Debian Connector Cleanup", StringComparison.OrdinalIgnoreCase) ? DebianConnectorCleanup
: name.Equals("Docker Garbage Collection", StringComparison.OrdinalIgnoreCase) ? DockerGarbageCollection
: name.Equals("Compliance Analyzer", StringComparison.OrdinalIgnoreCase) ? ComplianceAnalyzer
: null;

            if (code == null)
            {
                error = new ArgumentException("Domain name " + name + " is not valid.");
                return null;
            }
            else
            {
                error = null;
                return code;
            }
        }
    }
}
