using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Privobex.AlreFen.Feeds.NuGet
{
    /// <summary>
    /// Contains options for querying a NuGet feed.
    /// </summary>
    public sealed class NuGetQueryOptions
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NuGetQueryOptions"/> class.
        /// </summary>
        public NuGetQueryOptions()
        {
            this.PropertyValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="NuGetQueryOptions"/> class.
        /// </summary>
        /// <param name="other">Options to copy.</param>
        public NuGetQueryOptions(NuGetQueryOptions other)
        {
            if (other == null) throw new ArgumentNullException("other");

            this.Top = other.Top;
            this.Skip = other.Skip;
            this.Filter = other.Filter;
            this.OrderBy = other.OrderBy;
            this.Select = other.Select;
            this.InlineCount = other.InlineCount;
            this.CountOnly = other.CountOnly;
            this.FollowNextLinks = other.FollowNextLinks;
            // The dictionary is copied so that edits to one options object do not affect the
            // other.
            this.PropertyValues = new Dictionary<string, string>(other.PropertyValues, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gets or sets the maximum number of results, or null to omit.
        /// </summary>
        public int? Top { get; set; }
        /// <summary>
        /// Gets or sets the number of results to skip, or null to omit.
        /// </summary>
        public int? Skip { get; set; }
        /// <summary>
        /// Gets or sets a filter string.
        /// </summary>
        public string Filter { get; set; }
        /// <summary>
        /// Gets or sets a sort string.
        /// </summary>
        public string OrderBy { get; set; }
        /// <summary>
        /// Gets or sets a selection string.
        /// </summary>
        public string Select { get; set; }
        /// <summary>
        /// Gets or sets a value indicating how to retrieve the inline count.
        /// </summary>
        public InlineCountMode InlineCount { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether to retrieve only the count of matching packages.
        /// </summary>
        public bool CountOnly { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether to follow "next" links.
        /// </summary>
        public bool FollowNextLinks { get; set; }
        /// <summary>
        /// Gets the OData property values.
        /// </summary>
        public IDictionary<string, string> PropertyValues { get; }

        /// <summary>
        /// Creates NuGet package query options from a query string.
        /// </summary>
        /// <param name="queryString">Query string to read.</param>
        /// <returns>NuGet package query options.</returns>
        public static NuGetQueryOptions FromQueryString(NameValueCollection queryString)
        {
            if (queryString == null) throw new ArgumentNullException("queryString");

            var top = queryString["$top"];
            var skip = queryString["$skip"];
            var filter = queryString["$filter"];
            var orderby = queryString["$orderby"];
            var select = queryString["$select"];
            var inlinecount = queryString["$inlinecount"];

            var options = new NuGetQueryOptions
            {
                Filter = filter != null ? Uri.UnescapeDataString(filter) : null,
                OrderBy = orderby != null ? Uri.UnescapeDataString(orderby) : null,
                Select = select != null ? Uri.UnescapeDataString(select) : null,
            };
            // A non-numeric $top or $skip makes int.Parse throw FormatException.
            if (top != null) options.Top = int.Parse(top);
            if (skip != null) options.Skip = int.Parse(skip);
            // Matched case-insensitively against the enum names; an unknown name makes Enum.Parse
            // throw ArgumentException.
            if (!string.IsNullOrEmpty(inlinecount)) options.InlineCount = (InlineCountMode)Enum.Parse(typeof(InlineCountMode), inlinecount, true);
            return options;
        }
        /// <summary>
        /// Writes the query options to a query string.
        /// </summary>
        /// <param name="queryString">Query string to write to.</param>
        public void WriteToQueryString(NameValueCollection queryString)
        {
            if (queryString == null) throw new ArgumentNullException("queryString");

            // Only values that are set are written, so keys already in the collection stay
            // untouched when their option is null.
            if (this.Top != null) queryString["$top"] = this.Top.ToString();
            if (this.Skip != null) queryString["$skip"] = this.Skip.ToString();
            if (this.Filter != null) queryString["$filter"] = Uri.EscapeDataString(this.Filter);
            if (this.OrderBy != null) queryString["$orderby"] = Uri.EscapeDataString(this.OrderBy);
            if (this.Select != null) queryString["$select"] = Uri.EscapeDataString(this.Select);
            // Written lowercase, as FromQueryString accepts any case.
            if (this.InlineCount != InlineCountMode.None) queryString["$inlinecount"] = this.InlineCount.ToString().ToLowerInvariant();
        }
    }
}
