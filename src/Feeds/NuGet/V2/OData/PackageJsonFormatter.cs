/*
 * Writes NuGet V2 OData responses in the verbose JSON shape, with results in an array under
 * d.results. Text goes straight to the TextWriter. A first flag before each element decides
 * whether a comma is needed. Packages become objects of their properties, filtered by select, and
 * WriteProperty picks the JSON form of each value from its runtime type.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace Privobex.AlreFen.Feeds.NuGet.V2.OData
{
    internal sealed class PackageJsonFormatter<TPackage> : IPackageFormatter<TPackage>
        where TPackage : NuGetPackageV2
    {
        public void WriteProperty(
            ISequenceSubset<TPackage> packages,
            System.IO.TextWriter writer,
            string baseUrl,
            string feedName,
            string propertyName)
        {
            // This opens the results array and object, writes comma-separated entries and closes them.
            writer.Write(@"{""d"":{""results"":[");

            var first = true;
            foreach (var package in packages)
            {
                var property = package.TryGetProperty(propertyName);
                // Packages without the property add nothing, so the array can hold fewer objects
                // than the subset. Each present property becomes a one-member object.
                if (property != null)
                {
                    if (!first)
                        writer.Write(',');
                    else
                        first = false;

                    writer.Write('{');
                    WriteProperty(writer, property.Value);
                    writer.Write('}');
                }
            }
            writer.Write(@"]}}");
        }
        public void WriteQuery(
            ISequenceSubset<TPackage> packages,
            System.IO.TextWriter writer,
            string methodName,
            string baseUrl,
            string feedName,
            InlineCountMode inlineCountMode,
            ISet<string> select)
        {
            WriteJsonData(packages, writer, baseUrl, select);
        }
        public void WritePackage(TPackage package, System.IO.TextWriter writer, string baseUrl, string feedName, ISet<string> select)
        {
            WritePackage(writer, select, package);
        }

        private static void WriteJsonData(ISequenceSubset<TPackage> packages, System.IO.TextWriter writer, string baseUrl, ISet<string> select)
        {
            writer.Write(@"{""d"":{""results"":[");
            var first = true;
            foreach (var package in packages)
            {
                if (!first)
                    writer.Write(',');
                else
                    first = false;

                WritePackage(writer, select, package);
            }
            writer.Write(']');

            // __count follows the results array whenever the subset carries a total, so a total of
            // 42 ends the output with ],"__count":42}}.
            if (packages.TotalCount != null)
            {
                writer.Write(@",""__count"":");
                writer.Write(packages.TotalCount.Value);
            }

            writer.Write(@"}}");
        }

        private static void WritePackage(System.IO.TextWriter writer, ISet<string> select, TPackage package)
        {
            writer.Write('{');

            var first = true;
            foreach (var property in package.GetAllProperties())
            {
                // Unlike the Atom output, no property is excluded here, and a null or empty select
                // keeps them all.
                if (select != null && select.Count > 0 && !select.Contains(property.PropertyName))
                    continue;

                if (!first)
                    writer.Write(',');
                else
                    first = false;

                WriteProperty(writer, property);
            }

            writer.Write('}');
        }

        private static void WriteProperty(System.IO.TextWriter writer, NuGetPackagePropertyInfo property)
        {
            // The true flag makes JavaScriptStringEncode escape the name and wrap it in double
            // quotes, giving a valid JSON key.
            writer.Write(HttpUtility.JavaScriptStringEncode(property.PropertyName, true));
            writer.Write(':');

            if (property.PropertyValue == null)
            {
                writer.Write("null");
                return;
            }

            else if (property.PropertyValue is int)
            {
                // Ints are written bare as JSON numbers. Values with no branch here, long among
                // them, fall through to the quoted ToString at the end.
                writer.Write(property.PropertyValue);
                return;
            }
            else if (property.PropertyValue is bool)
            {
                writer.Write((bool)property.PropertyValue ? "true" : "false");
                return;
            }
            else if (property.PropertyValue is System.DateTime)
            {
                // Uses the "\/Date(ms+0)\/" form. The value is the millisecond offset from the
                // Unix epoch, with no kind conversion, so 1970-01-02 becomes \/Date(86400000+0)\/.
                // The value is written without the encoder so the escaped slashes survive.
                writer.Write(string.Format(@"""\/Date({0}+0)\/""", (long)((DateTime)property.PropertyValue - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds));
                return;
            }
            else if (property.PropertyValue is NuGetVersion)
            {
                // Versions use their original string, escaped and quoted like any other text.
                writer.Write(HttpUtility.JavaScriptStringEncode(((NuGetVersion)property.PropertyValue).OriginalString, true));
                return;
            }

            writer.Write(HttpUtility.JavaScriptStringEncode(property.PropertyValue.ToString(), true));
        }
    }
}
