/*
 * Models a gem dependency requirement as either one operator-and-version condition or a set of
 * such conditions, and converts it to and from the nested array form of a Ruby Gem::Requirement.
 * The private constructor limits subclasses to the two nested ones, so every instance is a
 * StandardRequirement or a MultiRequirement. The TryCreate factories return null for unusable
 * input instead of throwing. The converter's Load feeds each decoded pair through those factories,
 * and Dump writes the same nested shape that Load reads.
 */
using System.Collections.Immutable;

namespace Privobex.AlreFen.Feeds.RubyGems
{
    public abstract class RubyGemRequirement : IFormattable
    {
        private RubyGemRequirement()
        {
        }

        internal static readonly IRubyDumpConverter Marshaller = new RequirementConverter();

        /// <summary>
        /// An operator outside this list makes TryCreate return null, and the comparison is ordinal
        /// and case-sensitive.
        /// </summary>
        private static readonly string[] ValidOperators = new[] { "=", "!=", ">", "<", ">=", "<=", "~>" };

        public static RubyGemRequirement TryCreate(string @operator, RubyGemVersion version)
        {
            if (string.IsNullOrEmpty(@operator))
                return null;

            if (version is null)
                return null;

            if (Array.IndexOf(ValidOperators, @operator) < 0)
                return null;

            return new StandardRequirement(@operator, version);
        }

        /// <summary>
        /// Flattens multi requirements into their conditions and drops duplicates by operator and
        /// version, keeping first-seen order. Given "&gt;= 1" plus a multi of "&gt;= 1" and "&lt;
        /// 2", the result is a multi of "&gt;= 1" and "&lt; 2". A single distinct condition comes
        /// back unwrapped, and an empty input gives null.
        /// </summary>
        public static RubyGemRequirement TryCreate(IEnumerable<RubyGemRequirement> requirements)
        {
            ArgumentNullException.ThrowIfNull(requirements, nameof(requirements));

            var reqs = new List<StandardRequirement>();

            foreach (var req in requirements)
            {
                if (req is MultiRequirement multi)
                {
                    foreach (var r in multi.Requirements)
                        if (!reqs.Contains(r))
                            reqs.Add(r);
                }
                else
                {
                    // A requirement that is not a MultiRequirement can only be a
                    // StandardRequirement, since no other subclass can exist.
                    var standard = (StandardRequirement)req;
                    if (!reqs.Contains(standard))
                        reqs.Add(standard);
                }
            }

            if (reqs.Count == 1)
                return reqs[0];
            else if (reqs.Count > 1)
                return new MultiRequirement(reqs.ToArray());
            else
                return default;
        }

        /// <summary>
        /// Accepts any version, since it is greater than or equal to 0.
        /// </summary>
        public static RubyGemRequirement Default { get; } = new StandardRequirement(">=", RubyGemVersion.Parse("0"));

        public abstract string ToString(string? format, IFormatProvider? formatProvider);

        public override string ToString() => this.ToString(null, null);

        internal abstract object Dump();

        private sealed class StandardRequirement : RubyGemRequirement, IEquatable<StandardRequirement>
        {
            public StandardRequirement(string op, RubyGemVersion version)
            {
                // Interning makes equal operator strings share one instance.
                Operator = string.Intern(op);
                Version = version;
            }

            public string Operator { get; }
            public RubyGemVersion Version { get; }

            /// <summary>
            /// Equality on operator and version is what lets List.Contains in TryCreate drop
            /// repeated conditions.
            /// </summary>
            public bool Equals(StandardRequirement? other)
            {
                if (ReferenceEquals(this, other))
                    return true;
                if (other is null)
                    return false;

                return this.Operator == other.Operator
                    && this.Version.Equals(other.Version);
            }
            public override bool Equals(object? obj) => this.Equals(obj as StandardRequirement);
            public override int GetHashCode() => HashCode.Combine(this.Operator, this.Version);

            public override string ToString() => $"{this.Operator} {this.Version}";
            public override string ToString(string? format, IFormatProvider? formatProvider) => this.ToString();

            /// <summary>
            /// Wraps the single pair in the same two outer arrays a MultiRequirement uses, so
            /// "&gt;= 1.0" dumps as [[["&gt;=", 1.0]]], the shape Load unpacks.
            /// </summary>
            internal override object Dump() => new object[]
            {
                new object[]
                {
                    new object[]
                    {
                        this.Operator,
                        this.Version
                    }
                }
            };
        }

        private sealed class MultiRequirement : RubyGemRequirement
        {
            public MultiRequirement(StandardRequirement[] requirements) => this.Requirements = requirements;

            public StandardRequirement[] Requirements { get; }

            public override string ToString() => string.Join(", ", (IEnumerable<StandardRequirement>)this.Requirements);
            public override string ToString(string? format, IFormatProvider? formatProvider)
            {
                // The & format joins conditions with no spaces, as in ">= 1.0&< 2.0". Any other
                // format gives the comma-separated form.
                if (format == "&")
                    return string.Join('&', (IEnumerable<StandardRequirement>)this.Requirements);
                else
                    return this.ToString();
            }

            internal override object Dump()
            {
                var strs = new object[this.Requirements.Length];
                for (var i = 0; i < strs.Length; i++)
                    strs[i] = new object[] { this.Requirements[i].Operator, this.Requirements[i].Version };
                return new object[] { strs };
            }
        }

        private sealed class RequirementConverter : IRubyDumpConverter
        {
            public string ClassName => "Gem::Requirement";

            public Type ManagedType => typeof(RubyGemRequirement);

            public object Dump(object value, IDictionary<string, object?> variables)
            {
                return ((RubyGemRequirement)value).Dump();
            }

            /// <summary>
            /// Expects obj[0] to be an array of two-element [operator, version] arrays. A pair of
            /// any other length throws ArgumentException, and a pair with an unknown operator is
            /// skipped without error.
            /// </summary>
            public object Load(object obj, IReadOnlyDictionary<string, object?> variables)
            {
                var conds = (object[])((object[])obj)[0];
                var result = new List<RubyGemRequirement>(conds.Length);

                foreach (var cond in conds.Cast<object[]>())
                {
                    if (cond.Length != 2)
                        throw new ArgumentException();

                    var r = RubyGemRequirement.TryCreate(cond[0].ToString(), (RubyGemVersion)cond[1]);
                    if (r != null)
                        result.Add(r);
                }

                // A single decoded condition is returned as it is. More conditions go through
                // TryCreate to merge duplicates, which may still yield one StandardRequirement.
                if (result.Count == 1)
                    return result[0];

                var multi = RubyGemRequirement.TryCreate(result);
                if (multi != null)
                    return multi;

                // When no condition is usable, the result is an empty MultiRequirement, which
                // prints as an empty string and dumps as [[]].
                return new MultiRequirement([]);
            }
        }
    }
}
