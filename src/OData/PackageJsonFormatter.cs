/*
 * Writes package data as OData verbose-style JSON text straight to a TextWriter. WriteQuery and
 * the public WritePackage go through private helpers that build one object per package and filter
 * its properties by the select set. WriteProperty instead emits one object per package holding
 * only the named property. Every value passes through the private WriteProperty, which picks its
 * JSON form from the value's runtime type. Commas are placed with an isFirst flag, so nothing has
 * to be trimmed afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using Privobex.NuGet;
using Privobex.NuGet.Packages;

namespace Privobex.AlreFen.OData
{
    internal sealed class PackageJsonFormatter<TPackage> : IPackageFormatter<TPackage> where TPackage : NuGetPackage
    {
        /// <summary>
        /// Packages whose TryGetProperty returns null are skipped entirely, so the results array
        /// can be shorter than the sequence. Each kept package becomes a one-member object such as
        /// {"Id":"Foo"}, and no __count is written here.
        /// </summary>
        public void WriteProperty(ISequenceSubset<TPackage> packages, TextWriter writer, string baseUrl, string feedName, string propertyName)
        {
            writer.Write("{\"d\":{\"results\":[");

            var isFirst = true;

            foreach (var package in packages)
            {
                var property = package.TryGetProperty(propertyName);
                if (property != null)
                {
                    // A comma goes before every element except the first, so there is never a
                    // leading or trailing comma.
                    if (!isFirst)
                        writer.Write(',');
                    else
                        isFirst = false;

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
        /// <summary>
        /// A single package is written as a bare object, without the {"d":{"results":...}} envelope
        /// that WriteQuery produces.
        /// </summary>
        public void WritePackage(TPackage package, TextWriter writer, string baseUrl, string feedName, ISet<string> select)
        {
            WritePackage(writer, select, package);
        }

        private static void WriteJsonData(ISequenceSubset<TPackage> packages, TextWriter writer, string baseUrl, ISet<string> select)
        {
            writer.Write("{\"d\":{\"results\":[");

            var isFirst = true;

            foreach (var p in packages)
            {
                if (!isFirst)
                    writer.Write(',');
                else
                    isFirst = false;

                WritePackage(writer, select, p);
            }
            writer.Write(']');

            // Count goes after the results array inside "d", for example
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
            var isFirst = true;
            foreach (var property in package.GetAllProperties())
            {
                // A null or empty select writes every property. Otherwise names are matched with
                // the set's own comparer, and output follows GetAllProperties order, not select
                // order.
                if ((select == null) || (select.Count <= 0) || select.Contains(property.PropertyName))
                {
                    if (!isFirst)
                        writer.Write(',');
                    else
                        isFirst = false;

                    WriteProperty(writer, property);
                }
            }
            writer.Write('}');
        }

        private static void WriteProperty(TextWriter writer, NuGetPackagePropertyInfo property)
        {
            // Passing true makes JavaScriptStringEncode add surrounding double quotes as well as
            // escaping, so the name becomes a valid JSON string.
            writer.Write(HttpUtility.JavaScriptStringEncode(property.PropertyName, true));
            writer.Write(':');
            if (property.PropertyValue == null)
                writer.Write("null");
            else if (property.PropertyValue is int)
                writer.Write(property.PropertyValue);
            else if (property.PropertyValue is bool)
                writer.Write((bool)property.PropertyValue ? "true" : "false");
            else if (property.PropertyValue is DateTime)
                writer.Write(string.Format("\"\\/Date({0}+0)\\/\"", ((DateTime)property.PropertyValue - new DateTime(1970, 1, 1)).Ticks / TimeSpan.TicksPerMillisecond));
            else if (property.PropertyValue is SemanticVersion)
                writer.Write(HttpUtility.JavaScriptStringEncode(((SemanticVersion)property.PropertyValue).OriginalString, true));
            else
                writer.Write(HttpUtility.JavaScriptStringEncode(property.PropertyValue.ToString(), true));              
        }
    }
}
