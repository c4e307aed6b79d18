/*
 * Scores a CVSS 3.1 base vector: TryParse reads a "CVSS:3.1/..." string into the eight metric
 * properties, ToString writes them back in a fixed order, and CalculateBaseScore turns them into a
 * score from 0.0 to 10.0. The private Constants classes map each metric value to its weight. The
 * TryParseMetric and Format overloads map between metric values and their one-letter codes. The
 * struct holds no state beyond the eight init-only properties, so an instance can be scored or
 * formatted without further setup, whether it was parsed or built with an object initializer.
 * Scope affects the score in three places: the impact formula, the privileges weight and the final
 * 1.08 factor.
 */
using System.Numerics;

namespace Privobex.AlreFen.Vulnerabilities;

/// <summary>
/// Implements the CVSS 3.1 algorithm as defined in https://www.first.org/cvss/v3.1/specification-document
/// </summary>
public readonly struct CVSS31
{
    public AttackVectorMetric AttackVector { get; init; }
    public AttackComplexityMetric AttackComplexity { get; init; }
    public Metric PrivilegesRequired { get; init; }
    public UserInteractionMetric UserInteraction { get; init; }
    public ScopeMetric Scope { get; init; }
    public Metric Confidentiality { get; init; }
    public Metric Integrity { get; init; }
    public Metric Availability { get; init; }

    public decimal CalculateBaseScore()
    {
        // Each of the three impact weights is 0, 0.22 or 0.56.
        var c = Constants.ConfidentialityIntegrityAvailability.Get(this.Confidentiality);
        var i = Constants.ConfidentialityIntegrityAvailability.Get(this.Integrity);
        var a = Constants.ConfidentialityIntegrityAvailability.Get(this.Availability);

        // iss combines the three so that each adds only what the others leave. With all three High
        // it is 1 - 0.44^3 = 0.914816, and with all three None it is 0.
        var iss = 1 - (1 - c) * (1 - i) * (1 - a);

        decimal impact;
        if (this.Scope == ScopeMetric.Unchanged)
        {
            // For the all-High example, impact is 6.42 × 0.914816 = 5.87311872.
            impact = 6.42M * iss;
        }
        else
        {
            // With iss = 0 this gives 7.52 × -0.029 - 3.25 × (-0.02)^15, about -0.218, which the
            // check below turns into a score of 0. With all three High it gives about 6.05.
            impact = 7.52M * (iss - 0.029M) - 3.25M * Pow15(iss - 0.02M);
        }

        // A vector with no confidentiality, integrity or availability impact scores 0, whatever
        // its exploitability.
        if (impact <= 0M)
            return 0;

        // Network, Low, None, None gives 8.22 × 0.85 × 0.77 × 0.85 × 0.85 ≈ 3.887.
        // PrivilegesRequired takes Scope because its Low and High weights differ by scope.
        var exploitability = 8.22M
            * Constants.AttackVector.Get(this.AttackVector)
            * Constants.AttackComplexity.Get(this.AttackComplexity)
            * Constants.PrivilegesRequired.Get(this.PrivilegesRequired, this.Scope)
            * Constants.UserInteraction.Get(this.UserInteraction);

        var baseScore = impact + exploitability;
        // Changed scope scales the sum before the cap. With all three High and the exploitability
        // above, 6.05 + 3.887 ≈ 9.94 becomes about 10.73, and the next line caps it to 10.
        if (this.Scope == ScopeMetric.Changed)
        {
            baseScore *= 1.08M;
        }

        baseScore = Math.Min(baseScore, 10);
        // Rounds up to one decimal place: 9.7601... × 10 = 97.601..., whose ceiling is 98, giving
        // 9.8. Because the arithmetic is decimal, the weights stay exact, so a sum that already
        // has one decimal place is not pushed up by rounding error.
        return Math.Ceiling(baseScore * 10) / 10.0M;
    }

    /// <summary>
    /// Throws FormatException in every case where TryParse returns false.
    /// </summary>
    public static CVSS31 Parse(ReadOnlySpan<char> s)
    {
        return TryParse(s, out var value)
            ? value
            : throw new FormatException("Invalid CVSS3.1 vector string.");
    }
    /// <summary>
    /// Requires the exact prefix "CVSS:3.1/", then accepts the eight metrics in any order,
    /// separated by '/', each at most once; a trailing '/' is accepted. Keys it does not recognise
    /// are skipped as long as they have the one- or two-letter shape. If any metric is missing at
    /// the end, it returns false with value left as default.
    /// </summary>
    public static bool TryParse(ReadOnlySpan<char> s, out CVSS31 value)
    {
        value = default;

        if (!s.StartsWith("CVSS:3.1/"))
            return false;

        var data = s["CVSS:3.1/".Length..];

        // Each metric starts as null so that TryParseMetric can reject a repeat and the final
        // check can tell which metrics were never seen.
        AttackVectorMetric? av = null;
        AttackComplexityMetric? ac = null;
        Metric? pr = null;
        UserInteractionMetric? ui = null;
        ScopeMetric? scope = null;
        Metric? confidentiality = null;
        Metric? integrity = null;
        Metric? availability = null;

        while (data.Length >= 3)
        {
            if (data[1] == ':')
            {
                switch (data[0])
                {
                    case 'S':
                        if (!TryParseMetric(data[2], ref scope))
                            return false;
                        break;
                    case 'C':
                        if (!TryParseMetric(data[2], ref confidentiality))
                            return false;
                        break;
                    case 'I':
                        if (!TryParseMetric(data[2], ref integrity))
                            return false;
                        break;
                    case 'A':
                        if (!TryParseMetric(data[2], ref availability))
                            return false;
                        break;
                }

                // The whole three-character item is consumed, including for unrecognised single
                // letters.
                data = data[3..];
            }
            else if (data[2] == ':' && data.Length >= 4)
            {
                // Two-letter keys (AV, AC, PR, UI) take four characters, for example "AV:N", with
                // the value at index 3; the length check above keeps that index in range.
                var metric = data[..2];
                if (metric.SequenceEqual("AV".AsSpan()))
                {
                    if (!TryParseMetric(data[3], ref av))
                        return false;
                }
                else if (metric.SequenceEqual("AC".AsSpan()))
                {
                    if (!TryParseMetric(data[3], ref ac))
                        return false;
                }
                else if (metric.SequenceEqual("PR".AsSpan()))
                {
                    if (!TryParseMetric(data[3], ref pr))
                        return false;
                }
                else if (metric.SequenceEqual("UI".AsSpan()))
                {
                    if (!TryParseMetric(data[3], ref ui))
                        return false;
                }

                data = data[4..];
            }
            else
            {
                return false;
            }

            // After an item, only '/' or the end of input may follow, so "AV:NN" is rejected.
            if (!data.IsEmpty)
            {
                if (data[0] != '/')
                    return false;

                data = data[1..];
            }
        }

        // The loop stops once fewer than three characters remain, so success is decided here by
        // whether all eight metrics were set.
        if (av == null || ac == null || pr == null || ui == null || scope == null || confidentiality == null || integrity == null || availability == null)
            return false;

        // GetValueOrDefault only unwraps here, since every nullable was checked above.
        value = new CVSS31
        {
            AttackVector = av.GetValueOrDefault(),
            AttackComplexity = ac.GetValueOrDefault(),
            PrivilegesRequired = pr.GetValueOrDefault(),
            UserInteraction = ui.GetValueOrDefault(),
            Scope = scope.GetValueOrDefault(),
            Confidentiality = confidentiality.GetValueOrDefault(),
            Integrity = integrity.GetValueOrDefault(),
            Availability = availability.GetValueOrDefault()
        };
        return true;
    }
    public override string ToString()
    {
        // Emits the metrics in the order AV, AC, PR, UI, S, C, I, A, so a vector parsed in another
        // order comes back reordered. A property holding a value outside its named members makes
        // the matching Format throw.
        return $"CVSS:3.1/AV:{Format(this.AttackVector)}/AC:{Format(this.AttackComplexity)}/PR:{Format(this.PrivilegesRequired)}/UI:{Format(this.UserInteraction)}/S:{Format(this.Scope)}/C:{Format(this.Confidentiality)}/I:{Format(this.Integrity)}/A:{Format(this.Availability)}";
    }



    /// <summary>
    /// Each TryParseMetric overload returns false for a metric already set, which rejects
    /// duplicates such as "S:U/S:C", and for a letter outside its code set. Codes are
    /// case-sensitive.
    /// </summary>
    private static bool TryParseMetric(char value, ref ScopeMetric? metric)
    {
        if (metric != null)
            return false;

        metric = value switch
        {
            'C' => ScopeMetric.Changed,
            'U' => ScopeMetric.Unchanged,
            _ => null
        };

        return metric != null;
    }
    private static bool TryParseMetric(char value, ref Metric? metric)
    {
        if (metric != null)
            return false;

        metric = value switch
        {
            'N' => Metric.None,
            'L' => Metric.Low,
            'H' => Metric.High,
            _ => null
        };

        return metric != null;
    }
    private static bool TryParseMetric(char value, ref AttackVectorMetric? metric)
    {
        if (metric != null)
            return false;

        metric = value switch
        {
            'N' => AttackVectorMetric.Network,
            'P' => AttackVectorMetric.Physical,
            'A' => AttackVectorMetric.Adjacent,
            'L' => AttackVectorMetric.Local,
            _ => null
        };

        return metric != null;
    }
    private static bool TryParseMetric(char value, ref AttackComplexityMetric? metric)
    {
        if (metric != null)
            return false;

        metric = value switch
        {
            'H' => AttackComplexityMetric.High,
            'L' => AttackComplexityMetric.Low,
            _ => null
        };

        return metric != null;
    }
    private static bool TryParseMetric(char value, ref UserInteractionMetric? metric)
    {
        if (metric != null)
            return false;

        metric = value switch
        {
            'N' => UserInteractionMetric.None,
            'R' => UserInteractionMetric.Required,
            _ => null
        };

        return metric != null;
    }
    /// <summary>
    /// The Format overloads are the inverse of TryParseMetric: each letter written here is one the
    /// matching parser accepts.
    /// </summary>
    private static char Format(Metric metric)
    {
        return metric switch
        {
            Metric.None => 'N',
            Metric.Low => 'L',
            Metric.High => 'H',
            _ => throw new ArgumentOutOfRangeException(nameof(metric))
        };
    }
    private static char Format(AttackVectorMetric metric)
    {
        return metric switch
        {
            AttackVectorMetric.Physical => 'P',
            AttackVectorMetric.Local => 'L',
            AttackVectorMetric.Adjacent => 'A',
            AttackVectorMetric.Network => 'N',
            _ => throw new ArgumentOutOfRangeException(nameof(metric))
        };
    }
    private static char Format(AttackComplexityMetric metric)
    {
        return metric switch
        {
            AttackComplexityMetric.Low => 'L',
            AttackComplexityMetric.High => 'H',
            _ => throw new ArgumentOutOfRangeException(nameof(metric))
        };
    }
    private static char Format(UserInteractionMetric metric)
    {
        return metric switch
        {
            UserInteractionMetric.None => 'N',
            UserInteractionMetric.Required => 'R',
            _ => throw new ArgumentOutOfRangeException(nameof(metric))
        };
    }
    private static char Format(ScopeMetric metric)
    {
        return metric switch
        {
            ScopeMetric.Unchanged => 'U',
            ScopeMetric.Changed => 'C',
            _ => throw new ArgumentOutOfRangeException(nameof(metric))
        };
    }
    /// <summary>
    /// Raises value to the 15th power by multiplying the starting value in 14 more times. A
    /// negative input, as when iss is below 0.02, stays negative because 15 is odd.
    /// </summary>
    private static decimal Pow15(decimal value)
    {
        var result = value;
        for (int i = 0; i < 14; i++)
            result *= value;
        return result;
    }

    /// <summary>
    /// Holds the weight for each metric value; every Get throws ArgumentOutOfRangeException for a
    /// value outside its cases.
    /// </summary>
    private static class Constants
    {
        public static class AttackVector
        {
            public static readonly decimal Network = 0.85M;
            public static readonly decimal Adjacent = 0.62M;
            public static readonly decimal Local = 0.55M;
            public static readonly decimal Physical = 0.2M;

            public static decimal Get(AttackVectorMetric metric)
            {
                return metric switch
                {
                    AttackVectorMetric.Network => Network,
                    AttackVectorMetric.Adjacent => Adjacent,
                    AttackVectorMetric.Local => Local,
                    AttackVectorMetric.Physical => Physical,
                    _ => throw new ArgumentOutOfRangeException(nameof(metric))
                };
            }
        }
        public static class AttackComplexity
        {
            public static readonly decimal Low = 0.77M;
            public static readonly decimal High = 0.44M;

            public static decimal Get(AttackComplexityMetric metric)
            {
                return metric switch
                {
                    AttackComplexityMetric.Low => Low,
                    AttackComplexityMetric.High => High,
                    _ => throw new ArgumentOutOfRangeException(nameof(metric))
                };
            }
        }
        public static class PrivilegesRequired
        {
            public static readonly decimal None = 0.85M;
            public static readonly decimal LowUnchanged = 0.62M;
            public static readonly decimal LowChanged = 0.68M;
            public static readonly decimal HighUnchanged = 0.27M;
            public static readonly decimal HighChanged = 0.5M;

            /// <summary>
            /// None has one weight for both scopes, while Low and High weigh more when Scope is
            /// Changed (0.68 and 0.5, against 0.62 and 0.27).
            /// </summary>
            public static decimal Get(Metric metric, ScopeMetric scope)
            {
                return (metric, scope) switch
                {
                    (Metric.None, _) => None,
                    (Metric.Low, ScopeMetric.Unchanged) => LowUnchanged,
                    (Metric.Low, ScopeMetric.Changed) => LowChanged,
                    (Metric.High, ScopeMetric.Unchanged) => HighUnchanged,
                    (Metric.High, ScopeMetric.Changed) => HighChanged,
                    _ => throw new ArgumentOutOfRangeException(nameof(metric))
                };
            }
        }
        public static class UserInteraction
        {
            public static readonly decimal None = 0.85M;
            public static readonly decimal Required = 0.62M;

            public static decimal Get(UserInteractionMetric metric)
            {
                return metric switch
                {
                    UserInteractionMetric.None => None,
                    UserInteractionMetric.Required => Required,
                    _ => throw new ArgumentOutOfRangeException(nameof(metric))
                };
            }
        }
        public static class ConfidentialityIntegrityAvailability
        {
            /// <summary>
            /// A weight of 0 makes its factor (1 - 0) equal 1, so a None metric drops out of the
            /// iss product.
            /// </summary>
            public static readonly decimal None = 0M;
            public static readonly decimal Low = 0.22M;
            public static readonly decimal High = 0.56M;

            public static decimal Get(Metric metric)
            {
                return metric switch
                {
                    Metric.None => None,
                    Metric.Low => Low,
                    Metric.High => High,
                    _ => throw new ArgumentOutOfRangeException(nameof(metric))
                };
            }
        }
    }
}
