// Stand-in for the maker's SDK: Privobex.Security.AffectedVersionRange (written from its callers in src/).
// Text form: "*" (all versions), or a list of intervals and single versions separated by commas, '|' or whitespace outside
// brackets, e.g. "[1.0,2.0)", "(,1.5.3)", "[3.0]", "4.1.2". '[' ']' include the bound, '(' ')' exclude it; an empty bound is open.
using System.Reflection;
using System.Text;

namespace Privobex.Security;

public sealed class AffectedVersionRange
{
    private readonly record struct Interval(string? Min, bool MinInclusive, string? Max, bool MaxInclusive);

    private readonly Interval[]? intervals;

    private AffectedVersionRange(string text, Interval[]? intervals)
    {
        this.Text = text;
        this.intervals = intervals;
    }

    /// <summary>Every version.</summary>
    public static AffectedVersionRange All { get; } = new("*", null);

    public string Text { get; }

    public static AffectedVersionRange Parse(string s)
    {
        ArgumentNullException.ThrowIfNull(s);
        var text = s.Trim();
        if (text.Length == 0 || text == "*")
            return All;

        var list = new List<Interval>();
        int i = 0;
        while (i < text.Length)
        {
            char c = text[i];
            if (c == ',' || c == '|' || char.IsWhiteSpace(c))
            {
                i++;
                continue;
            }
            if (c == '[' || c == '(')
            {
                int end = text.IndexOfAny([']', ')'], i + 1);
                if (end < 0)
                    throw new FormatException($"Invalid version range: {s}");
                var body = text[(i + 1)..end];
                bool minInclusive = c == '[', maxInclusive = text[end] == ']';
                int comma = body.IndexOf(',');
                if (comma < 0)
                {
                    if (!minInclusive || !maxInclusive || body.Trim().Length == 0)
                        throw new FormatException($"Invalid version range: {s}");
                    list.Add(new Interval(body.Trim(), true, body.Trim(), true));
                }
                else
                {
                    list.Add(new Interval(Bound(body[..comma]), minInclusive, Bound(body[(comma + 1)..]), maxInclusive));
                }
                i = end + 1;
            }
            else
            {
                int end = i;
                while (end < text.Length && text[end] != ',' && text[end] != '|' && !char.IsWhiteSpace(text[end]))
                    end++;
                var version = text[i..end];
                list.Add(version == "*" ? new Interval(null, false, null, false) : new Interval(version, true, version, true));
                i = end;
            }
        }
        return new AffectedVersionRange(text, [.. list]);

        static string? Bound(string b) => string.IsNullOrWhiteSpace(b) ? null : b.Trim();
    }

    /// <summary>
    /// Tells whether a version lies in the range. The bounds are parsed with the version's own parser (its ParseOther(string)
    /// or static Parse(string) method) and compared with its CompareTo; a string is compared segment by segment.
    /// </summary>
    public bool IsVersionAffected(object? version)
    {
        if (version == null)
            return false;
        if (this.intervals == null)
            return true;

        var type = version.GetType();
        var parseOther = type.GetMethod("ParseOther", BindingFlags.Public | BindingFlags.Instance, [typeof(string)]);
        var parse = type.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, [typeof(string)]);
        Func<string, object> parseBound = version is string ? b => b
            : parseOther != null ? b => parseOther.Invoke(version, [b])!
            : parse != null ? b => parse.Invoke(null, [b])!
            : throw new ArgumentException($"Versions of type {type.Name} cannot be compared with a range.");

        foreach (var interval in this.intervals)
        {
            if (interval.Min != null)
            {
                int c = Compare(version, parseBound(interval.Min));
                if (c < 0 || (c == 0 && !interval.MinInclusive))
                    continue;
            }
            if (interval.Max != null)
            {
                int c = Compare(version, parseBound(interval.Max));
                if (c > 0 || (c == 0 && !interval.MaxInclusive))
                    continue;
            }
            return true;
        }
        return false;
    }

    private static int Compare(object version, object bound)
    {
        if (version is string a && bound is string b)
            return CompareStrings(a, b);
        var compareTo = version.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
            .Where(m => m.Name == "CompareTo" && m.GetParameters() is [var p] && p.ParameterType.IsInstanceOfType(bound))
            .OrderBy(m => m.GetParameters()[0].ParameterType == typeof(object) ? 1 : 0)
            .FirstOrDefault() ?? throw new ArgumentException($"Versions of type {version.GetType().Name} cannot be compared.");
        return (int)compareTo.Invoke(version, [bound])!;
    }

    /// <summary>Compares dotted versions segment by segment, numerically where both segments are numbers.</summary>
    private static int CompareStrings(string a, string b)
    {
        var x = a.Split('.', '-', '+');
        var y = b.Split('.', '-', '+');
        for (int i = 0; i < Math.Max(x.Length, y.Length); i++)
        {
            var s = i < x.Length ? x[i] : "0";
            var t = i < y.Length ? y[i] : "0";
            int c = long.TryParse(s, out var m) && long.TryParse(t, out var n) ? m.CompareTo(n) : string.CompareOrdinal(s, t);
            if (c != 0)
                return c;
        }
        return 0;
    }

    public override string ToString()
    {
        if (this.intervals == null)
            return "*";
        var sb = new StringBuilder();
        foreach (var r in this.intervals)
        {
            if (sb.Length > 0)
                sb.Append(',');
            if (r.Min != null && r.Min == r.Max && r.MinInclusive && r.MaxInclusive)
                sb.Append('[').Append(r.Min).Append(']');
            else
                sb.Append(r.MinInclusive ? '[' : '(').Append(r.Min).Append(',').Append(r.Max).Append(r.MaxInclusive ? ']' : ')');
        }
        return sb.ToString();
    }
}
