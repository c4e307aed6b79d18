/*
 * Writes NuGet packages to a TextWriter as OData verbose JSON, building the text by hand: a
 * {"d":{"results":[...]}} wrapper with one object per package. WriteQuery goes through
 * WriteJsonData, which adds "__count" when the sequence has a total. Each package object comes
 * from the private WritePackage, which applies the $select set and writes every remaining property
 * through the private WriteProperty. A first flag in each loop puts commas only between items.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Web;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Executer;
using Privobex.Serialization;

namespace Privobex.AlreFen.Feeds.NuGet.OData
{
    internal sealed class PackageJsonFormatter<TPackage> : IPackageFormatter<TPackage> where TPackage : NuGetPackage
    {
        /// <summary>
        /// Writes one object per package that holds only the named property. Packages whose
        /// TryGetProperty returns null are skipped, with no comma, and no __count is written.
        /// </summary>
        public void WriteProperty(ISequenceSubset<TPackage> packages, TextWriter writer, string baseUrl, string feedName, string propertyName)
        {
            writer.Write("{\"d\":{\"results\":[");
            bool first = true;
            foreach (var p in packages)
            {
                var property = p.TryGetProperty(propertyName);
                if (property != null)
                {
                    if (first)
                        first = false;
                    else
                        writer.Write(',');

                    writer.Write('{');
                    WriteProperty(writer, property.Value);
                    writer.Write('}');
                }
            }
            writer.Write("]}}");
        }

        public void WriteQuery(ISequenceSubset<TPackage> packages, TextWriter writer, string methodName, string baseUrl, string feedName, InlineCountMode inlineCountMode, ISet<string> select)
        {
            WriteJsonData(packages, writer, baseUrl, select);
        }
        public void WritePackage(TPackage package, TextWriter writer, string baseUrl, string feedName, ISet<string> select)
        {
            WritePackage(writer, select, package);
        }

        private static void WriteJsonData(ISequenceSubset<TPackage> packages, TextWriter writer, string baseUrl, ISet<string> select)
        {
            writer.Write("{\"d\":{\"results\":[");
            bool first = true;

            foreach (var p in packages)
            {
                if (first)
                    first = false;
                else
                    writer.Write(',');

                WritePackage(writer, select, p);
            }

            writer.Write(']');

            // The count sits next to results inside "d", for example
            // {"d":{"results":[...],"__count":42}}.
            if (packages.TotalCount != null)
            {
                writer.Write(",\"__count\":");
                writer.Write(packages.TotalCount.Value);
            }

            writer.Write("}}");
        }

        private static void WritePackage(TextWriter writer, ISet<string> select, TPackage package)
        {
            writer.Write('{');
            bool first = true;

            foreach (var p in package.GetAllProperties())
            {
                // A null or empty select keeps every property; otherwise a name must be in the set
                // as the set compares its entries.
                if (select != null && select.Count > 0 && !select.Contains(p.PropertyName))
                    continue;

                if (first)
                    first = false;
                else
                    writer.Write(',');

                WriteProperty(writer, p);
            }

            writer.Write('}');
        }

        private static void WriteProperty(TextWriter writer, NuGetPackagePropertyInfo property)
        {
            // The true argument wraps the encoded name in double quotes, which makes it a valid
            // JSON key.
            writer.Write(HttpUtility.JavaScriptStringEncode(property.PropertyName, true));

            writer.Write(':');

            // Only int and bool are written as bare JSON values. Every other non-null type, apart
            // from DateTime and NuGetVersion, becomes a quoted string through ToString.
            if (property.PropertyValue == null)
                writer.Write("null");
            else if (property.PropertyValue is int)
                writer.Write(property.PropertyValue);
            else if (property.PropertyValue is bool)
                writer.Write((bool)property.PropertyValue ? "true" : "false");
            else if (property.PropertyValue is DateTime)
                writer.Write(string.Format(@"""\/Date({0}+0)\/""", (long)((DateTime)property.PropertyValue - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds));
            else if (property.PropertyValue is NuGetVersion)
                writer.Write(HttpUtility.JavaScriptStringEncode(((NuGetVersion)property.PropertyValue).OriginalString, true));
            else
                writer.Write(HttpUtility.JavaScriptStringEncode(property.PropertyValue.ToString(), true));
        }
    }
}
