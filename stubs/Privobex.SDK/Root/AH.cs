// Stand-in for the maker's SDK: Privobex.AH (written from its callers in src/).
using System.Runtime.InteropServices;
using System.Security;

namespace Privobex;

public static class AH
{
    public static string? CoalesceString(this string? value, string? other) => !string.IsNullOrEmpty(value) ? value : other;

    public static string? CoalesceString(params string?[] values) => values.FirstOrDefault(v => !string.IsNullOrEmpty(v));

    public static string? NullIf(this string? value, string? nullValue) => value == nullValue ? null : value;

    public static T? NullIf<T>(this T value, T nullValue) where T : struct => EqualityComparer<T>.Default.Equals(value, nullValue) ? null : value;

    public static T? NullIf<T>(this T? value, T nullValue) where T : struct => value.HasValue && EqualityComparer<T>.Default.Equals(value.Value, nullValue) ? null : value;

    public static int? ParseInt(this string? s) => int.TryParse(s, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var i) ? i : null;

    public static DateTime? ParseDate(string? s) => DateTime.TryParse(s, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out var d) ? d : null;

    public static bool Equals(byte[]? a, byte[]? b)
    {
        if (a is null || b is null)
            return a is null && b is null;
        return a.AsSpan().SequenceEqual(b);
    }

    public static string FormatHex(this byte[] data, bool uppercase = true) => uppercase ? Convert.ToHexString(data) : Convert.ToHexStringLower(data);

    public static byte[] ParseHex(this string s) => Convert.FromHexString(s);

    public static string FormatSize(long bytes)
    {
        string[] units = ["bytes", "KB", "MB", "GB", "TB"];
        double size = bytes;
        int unit = 0;
        while (size >= 1024 && unit < units.Length - 1)
        {
            size /= 1024;
            unit++;
        }
        return unit == 0 ? $"{bytes} bytes" : $"{size:0.##} {units[unit]}";
    }

    /// <summary>Returns the plain text of a protected (secure) string.</summary>
    public static string? Unprotect(SecureString? s)
    {
        if (s is null)
            return null;
        var ptr = Marshal.SecureStringToGlobalAllocUnicode(s);
        try
        {
            return Marshal.PtrToStringUni(ptr);
        }
        finally
        {
            Marshal.ZeroFreeGlobalAllocUnicode(ptr);
        }
    }

    /// <summary>Returns the plain text of a value protected by the configuration file (stored as plain text here).</summary>
    public static string? Unprotect(string? s) => s;
}
