// Stand-in for the maker's SDK: Privobex.Security.Scoring.CvssScore and Privobex.Security.CVSSRange (written from their caller src/Data/Tables.g.cs).
using System.Globalization;

namespace Privobex.Security.Scoring
{
    /// <summary>A CVSS score: a base score ("7.5") and/or a vector ("CVSS:3.1/AV:N/...").</summary>
    public sealed class CvssScore
    {
        private CvssScore(decimal? score, string? vector)
        {
            this.Score = score;
            this.Vector = vector;
        }

        public decimal? Score { get; }
        public string? Vector { get; }

        public static bool TryParse(string? s, out CvssScore score)
        {
            score = null!;
            if (string.IsNullOrWhiteSpace(s))
                return false;
            s = s.Trim();
            if (decimal.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out var n) && n >= 0 && n <= 10)
                score = new CvssScore(n, null);
            else if (s.StartsWith("CVSS:", StringComparison.OrdinalIgnoreCase) || s.Contains("AV:", StringComparison.Ordinal))
                score = new CvssScore(null, s);
            return score != null;
        }

        public override string ToString() => this.Vector ?? this.Score?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
    }
}

namespace Privobex.Security
{
    /// <summary>A range of CVSS scores, written "min-max" (e.g. "7.0-10.0").</summary>
    public readonly record struct CVSSRange(decimal Min, decimal Max)
    {
        public static bool TryParse(string? s, out CVSSRange range)
        {
            range = default;
            var parts = s?.Split('-', StringSplitOptions.TrimEntries);
            if (parts is not [var a, var b]
                || !decimal.TryParse(a, NumberStyles.Number, CultureInfo.InvariantCulture, out var min)
                || !decimal.TryParse(b, NumberStyles.Number, CultureInfo.InvariantCulture, out var max)
                || min > max)
                return false;
            range = new CVSSRange(min, max);
            return true;
        }

        public bool Contains(decimal score) => score >= this.Min && score <= this.Max;

        public override string ToString() => $"{this.Min.ToString(CultureInfo.InvariantCulture)}-{this.Max.ToString(CultureInfo.InvariantCulture)}";
    }
}
