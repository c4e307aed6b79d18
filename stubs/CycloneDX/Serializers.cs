// Stand-in for CycloneDX.Core: CycloneDX.Xml.Serializer and CycloneDX.Json.Serializer (written from their callers in src/).
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Xml.Linq;
using System.Xml.Serialization;
using CycloneDX.Models;

namespace CycloneDX.Xml
{
    public static class Serializer
    {
        private static readonly XNamespace Ns = "http://cyclonedx.org/schema/bom/1.4";
        private static readonly XmlSerializer serializer = new(typeof(Bom), Ns.NamespaceName);

        /// <summary>
        /// Any spec version is read: every element is moved into the 1.4 namespace first.
        /// </summary>
        public static Bom Deserialize(Stream stream)
        {
            var doc = XDocument.Load(stream);
            foreach (var e in doc.Root!.DescendantsAndSelf())
            {
                e.Name = Ns + e.Name.LocalName;
                e.Attributes().Where(a => a.IsNamespaceDeclaration).Remove();
            }
            using var reader = doc.CreateReader();
            return (Bom)serializer.Deserialize(reader)!;
        }

        /// <summary>
        /// Always writes the 1.4 namespace whatever bom.SpecVersion says, unlike CycloneDX.Core,
        /// which writes the namespace of the BOM's own spec version.
        /// </summary>
        public static void Serialize(Bom bom, Stream stream)
        {
            var ns = new XmlSerializerNamespaces();
            ns.Add(string.Empty, Ns.NamespaceName);
            serializer.Serialize(stream, bom, ns);
        }
    }
}

namespace CycloneDX.Json
{
    public static class Serializer
    {
        private static readonly JsonSerializerOptions options = new()
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            PropertyNameCaseInsensitive = true,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            WriteIndented = true,
            Converters = { new SpecVersionConverter(), new JsonStringEnumConverter() }
        };

        public static async Task<Bom> DeserializeAsync(Stream stream) => (await JsonSerializer.DeserializeAsync<Bom>(stream, options).ConfigureAwait(false))!;

        public static Task SerializeAsync(Bom bom, Stream stream) => JsonSerializer.SerializeAsync(stream, bom, options);

        /// <summary>
        /// "specVersion" is written as "1.4", not as the member name.
        /// </summary>
        private sealed class SpecVersionConverter : JsonConverter<SpecificationVersion>
        {
            public override SpecificationVersion Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
                => Enum.Parse<SpecificationVersion>("v" + reader.GetString()!.Replace('.', '_'));
            public override void Write(Utf8JsonWriter writer, SpecificationVersion value, JsonSerializerOptions options)
                => writer.WriteStringValue(value.ToString()[1..].Replace('_', '.'));
        }
    }
}
