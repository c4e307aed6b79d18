/*
 * Stores an RGB colour as a 24-bit integer and converts it to and from hex strings and HSL. All
 * HSL values run from 0 to 1. Hue, Saturation, Luminance, GetComplement and
 * GetOptimalForegroundColor each call ToHSL again, so they never cache anything. FromHSL goes the
 * other way, using HueToRGB for each channel. Equality and hashing compare only the masked 24-bit
 * value.
 */
using System;
using System.Globalization;

namespace Privobex.AlreFen;

[Serializable]
public readonly struct Color : IEquatable<Color>
{
    public static readonly Color Black = new(0);
    public static readonly Color White = new(0xFFFFFF);
    public static readonly Color OtterPurple = new(0x9163AA);
    public static readonly Color LightOrange = new(0xEE9D66);
    public static readonly Color LightRed = new(0xDE5948);
    public static readonly Color LightGrey = new(0xA6ADB6);
    public static readonly Color LightBule = new(0x48729D);

    public Color(int c)
    {
        unchecked
        {
            // The mask drops the top byte, so 0x12345678 is stored as 0x345678, and 0xFFFFFFFF
            // (-1) becomes white.
            this.RawValue = c & 0xFFFFFF;
        }
    }
    /// <summary>
    /// Packs the channels as 0xRRGGBB; for example, (0x91, 0x63, 0xAA) gives 0x9163AA.
    /// </summary>
    public Color(byte r, byte g, byte b)
        : this(r << 16 | g << 8 | b)
    {
    }

    public static bool operator ==(Color c1, Color c2) => Equals(c1, c2);
    public static bool operator !=(Color c1, Color c2) => !Equals(c1, c2);

    public int RawValue { get; }
    public byte Red => unchecked((byte)(this.RawValue >> 0x10 & 0xFF));
    public byte Green => unchecked((byte)(this.RawValue >> 8 & 0xFF));
    public byte Blue => unchecked((byte)(this.RawValue & 0xFF));

    /// <summary>
    /// Each HSL property runs the full conversion and keeps only one of its outputs.
    /// </summary>
    public double Hue
    {
        get
        {
            double h;
            this.ToHSL(out h, out _, out _);
            return h;
        }
    }
    public double Saturation
    {
        get
        {
            double s;
            this.ToHSL(out _, out s, out _);
            return s;
        }
    }
    public double Luminance
    {
        get
        {
            double l;
            this.ToHSL(out _, out _, out l);
            return l;
        }
    }

    /// <summary>
    /// Throws ArgumentNullException for null or empty input. Every leading '#' is removed before
    /// the length is checked.
    /// </summary>
    public static Color Parse(string s)
    {
        if (string.IsNullOrEmpty(s))
            throw new ArgumentNullException(nameof(s));

        var t = s.TrimStart('#');

        // e.g. "FFFFFF"
        if (t.Length == 6)
            return new Color(int.Parse(t, NumberStyles.HexNumber));

        // e.g. "FFF"
        if (t.Length == 3)
        {
            // Doubles each digit of the short form, so "ABC" becomes "AABBCC".
            t = new string(t[0], 2) + new string(t[1], 2) + new string(t[2], 2);
            return new Color(int.Parse(t, NumberStyles.HexNumber));
        }

        // e.g. "0"
        if (int.Parse(t) == 0)
            return new Color(0);

        // Any other input, such as "5" or "12", ends here. Input like "xyz" or a bare "#" fails
        // earlier, inside int.Parse.
        throw new FormatException();
    }
    /// <summary>
    /// Returns null instead of throwing. Unlike Parse, it accepts any hex text that int.TryParse
    /// takes: "12" gives 0x000012, and "0" is read as hex zero.
    /// </summary>
    public static Color? TryParse(string? s)
    {
        if (string.IsNullOrEmpty(s))
            return null;

        var t = s!.TrimStart('#');

        // e.g. "FFF"
        if (t.Length == 3)
            t = new string(t[0], 2) + new string(t[1], 2) + new string(t[2], 2);

        // covers "FFF" and "FFFFFF" cases
        return int.TryParse(t, NumberStyles.HexNumber, CultureInfo.CurrentCulture, out var value) ? new Color(value) : null;
    }
    public static bool Equals(Color c1, Color c2) => c1.RawValue == c2.RawValue;

    /// <summary>
    /// Expects h, s and l in 0..1. Each channel is scaled by 255 and truncated by the byte cast
    /// rather than rounded, so s = 0 and l = 0.5 gives 127.5, which becomes 127 on every channel.
    /// </summary>
    public static Color FromHSL(double h, double s, double l)
    {
        double r, g, b;
        // With no saturation, the hue is ignored and the colour is a grey at the given lightness.
        if (s == 0)
        {
            r = l * 0xff;
            g = l * 0xff;
            b = l * 0xff;
        }
        else
        {
            // v1 is the top of the channel range and v2 the bottom. HueToRGB receives them in the
            // order (v2, v1), so its own v1 parameter is the bottom.
            double v1;
            if (l < 0.5)
                v1 = l * (1.0 + s);
            else
                v1 = l + s - s * l;
            var v2 = 2.0 * l - v1;

            // Red reads the hue one third of a turn ahead and blue one third behind; HueToRGB
            // wraps any value that falls outside 0..1.
            r = 0xff * HueToRGB(v2, v1, h + (1.0 / 3.0));
            g = 0xff * HueToRGB(v2, v1, h);
            b = 0xff * HueToRGB(v2, v1, h - (1.0 / 3.0));
        }

        return new Color((byte)r, (byte)g, (byte)b);
    }

    /// <summary>
    /// Writes six lowercase digits, for example "#9163aa", which Parse and TryParse read back.
    /// </summary>
    public override string ToString() => "#" + this.RawValue.ToString("x6");

    public bool Equals(Color other) => Color.Equals(this, other);
    public override bool Equals(object? obj) => obj is Color c && Color.Equals((Color)this!, c);
    public override int GetHashCode() => this.RawValue.GetHashCode();
    /// <summary>
    /// Turns the hue half a circle and keeps saturation and lightness. A grey has s = 0, so its
    /// complement is the same grey.
    /// </summary>
    public Color GetComplement()
    {
        this.ToHSL(out var h, out var s, out var l);

        h += 0.5;
        if (h > 1)
            h--;

        return Color.FromHSL(h, s, l);
    }
    /// <summary>
    /// Picks black text on light colours and white on the rest. For example, LightGrey has l =
    /// (0xB6 + 0xA6) / 2 / 255 = 174/255 ≈ 0.68, which is below 0.7, so it gets White.
    /// </summary>
    public Color GetOptimalForegroundColor()
    {
        this.ToHSL(out _, out _, out var l);

        if (l >= 0.7)
            return Color.Black;

        return Color.White;
    }

    private void ToHSL(out double h, out double s, out double l)
    {
        // Scales each channel to 0..1 before the standard RGB-to-HSL steps.
        var r = (double)this.Red / 0xff;
        var g = (double)this.Green / 0xff;
        var b = (double)this.Blue / 0xff;

        var minV = Min(r, g, b);
        var maxV = Max(r, g, b);
        var delta = maxV - minV;

        l = (maxV + minV) / 2.0;

        // grey
        if (delta == 0)
        {
            h = 0;
            s = 0;
            return;
        }

        // The saturation divisor depends on which half of the lightness range the colour lies in,
        // which keeps s within 0..1.
        if (l < 0.5)
            s = delta / (maxV + minV);
        else
            s = delta / (2.0 - maxV - minV);

        // Each value is the channel's distance from the maximum, expressed as a fraction of a
        // sixth of the hue circle.
        var deltaR = (((maxV - r) / 6.0) + (delta / 2.0)) / delta;
        var deltaG = (((maxV - g) / 6.0) + (delta / 2.0)) / delta;
        var deltaB = (((maxV - b) / 6.0) + (delta / 2.0)) / delta;

        // The channel holding the maximum picks the hue sector. Ties go to red first, then green.
        if (r == maxV)
            h = deltaB - deltaG;
        else if (g == maxV)
            h = (1.0 / 3.0) + deltaR - deltaB;
        else if (b == maxV)
            h = (2.0 / 3.0) + deltaG - deltaR;
        else
            h = 0;

        // Wraps the hue back into 0..1.
        if (h < 0)
            h++;
        if (h > 1)
            h--;
    }
    /// <summary>
    /// Works as a piecewise ramp: it rises from v1 to v2 over the first sixth, stays at v2 until
    /// one half, falls back to v1 by two thirds, and stays at v1 after that.
    /// </summary>
    private static double HueToRGB(double v1, double v2, double vH)
    {
        if (vH < 0)
            vH++;

        if (vH > 1)
            vH--;

        if ((6 * vH) < 1)
            return v1 + ((v2 - v1) * 6 * vH);

        if ((2 * vH) < 1)
            return v2;

        if ((3 * vH) < 2)
            return v1 + ((v2 - v1) * ((2.0 / 3.0) - vH) * 6);

        return v1;
    }
    private static double Min(double a, double b, double c) => Math.Min(a, Math.Min(b, c));
    private static double Max(double a, double b, double c) => Math.Max(a, Math.Max(b, c));
}
