using System.Buffers;
using System.Buffers.Binary;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Privobex.Serialization;

namespace Privobex.AlreFen.Feeds.Rpm.Xml;

/// <summary>
/// Converts RPM repository package XML to and from a Brotli-compressed token stream whose layout is
/// described on LilReader.
/// </summary>
internal static class RpmXmlHelper
{
    public const string DefaultNs = "http://linux.duke.edu/metadata/common";
    public const string OtherNs = "http://linux.duke.edu/metadata/other";
    public const string FileListsNs = "http://linux.duke.edu/metadata/filelists";
    public const string RpmNs = "http://linux.duke.edu/metadata/rpm";

    /// <summary>
    /// Reads an RPM XML package element (primary, other, or filelists) into the compact format.
    /// The XmlReader must be positioned at the start of the package element. Common values
    /// are extracted and returned by arguments:
    /// <list type="number">
    ///     <item>The name and architecture are extracted from the package element or its name and arch elements, and the version from its version element.</item>
    ///     <item>The location (href property on the location element) is extracted if <paramref name="needsLocation"/> is true; the location element is then left out of the compact data.</item>
    /// </list>
    /// </summary>
    public static bool TryGetCompactElement(XmlReader reader, out RpmPackageId packageId, [MaybeNullWhen(false)] out byte[] compressedData, bool needsLocation = false)
    {
        // special values extracted or converted from the XML document
        bool isStringValue = false;
        bool isArchValue = false;
        bool isVersionElement = false;
        bool isLocationElement = false;
        bool isValidPackageElement = false;

        // required values to populate for the package id
        string? name = null;
        string? version = null;
        string? arch = null;
        string? location = null;

        using var writer = new LilWriter();

        // When the reader has not been read yet, Depth is 0 at the first node, so -1 keeps the
        // loop going past it; otherwise only nodes deeper than the start, plus its own end tag,
        // are consumed.
        int initialDepth = reader.NodeType == XmlNodeType.None ? -1 : reader.Depth;

        do
        {
            switch (reader.NodeType)
            {
                case XmlNodeType.Element:
                    var ns = reader.NamespaceURI;
                    switch (ns)
                    {
                        // since "other" and "filelists" only have depth of 2, don't need to check what element they're inside
                        case DefaultNs or OtherNs or FileListsNs:
                            switch (reader.LocalName)
                            {
                                case "file":
                                    writer.Write(NodeType.FileElement);
                                    break;
                                case "name":
                                    // Depth 2 means a direct child of the package element, so
                                    // nested elements with the same name are not taken as the
                                    // package name.
                                    if (reader.Depth == 2)
                                        // <name>value</name>
                                        isStringValue = true;
                                    goto default;
                                case "arch":
                                    if (reader.Depth == 2)
                                        // <arch>value</arch>
                                        isArchValue = true;
                                    goto default;
                                case "version":
                                    if (reader.Depth == 2)
                                        // <version ... />
                                        isVersionElement = true;
                                    goto default;
                                case "location":
                                    // With needsLocation the location element and its attributes
                                    // are still read for href but nothing is written until Include
                                    // is called; without it the element is kept like any other.
                                    if (needsLocation && reader.Depth == 2)
                                    {
                                        isLocationElement = true;
                                        // Only the empty-element form re-enables writing below, so
                                        // a location element with content or an end tag would keep
                                        // output suppressed.
                                        writer.SetExcluded();
                                    }
                                    else
                                    {
                                        goto default;
                                    }
                                    break;
                                case "package":
                                    // Depth 1 is the package element itself; its name and arch
                                    // attributes are used when present, otherwise the name and
                                    // arch child elements supply them.
                                    if (reader.Depth == 1)
                                    {
                                        isValidPackageElement = true;
                                    }
                                    goto default;
                                case "changelog":
                                    writer.Write(NodeType.ChangelogElement);
                                    break;
                                default:
                                    writer.Write(NodeType.Element);
                                    writer.Write(reader.LocalName);
                                    break;
                            }
                            break;
                        // Elements in the rpm namespace get their own token so the namespace
                        // string is not stored for each one.
                        case RpmNs:
                            switch (reader.LocalName)
                            {
                                case "entry":
                                    writer.Write(NodeType.RpmEntryElement);
                                    break;
                                default:
                                    writer.Write(NodeType.RpmElement);
                                    writer.Write(reader.LocalName);
                                    break;
                            }
                            break;
                        // Any other namespace is stored in full, which costs a string per element.
                        default:
                            writer.Write(NodeType.FullElement);
                            writer.Write(reader.NamespaceURI);
                            writer.Write(reader.LocalName);
                            break;
                    }

                    // try to read the attributes
                    if (reader.MoveToFirstAttribute())
                    {
                        string? epoch = null;
                        string? ver = null;
                        string? rel = null;
                        do
                        {
                            var attrName = reader.LocalName;
                            switch (attrName)
                            {
                                case "name":
                                    writer.Write(NodeType.NameAttribute);
                                    break;
                                case "author":
                                    writer.Write(NodeType.AuthorAttribute);
                                    break;
                                case "date":
                                    writer.Write(NodeType.DateAttribute);
                                    break;
                                default:
                                    writer.Write(NodeType.Attribute);
                                    writer.Write(reader.LocalName);
                                    break;
                            }
                            writer.Write(reader.Value);

                            // special values extraction
                            if (isVersionElement)
                            {
                                switch (attrName)
                                {
                                    case "epoch":
                                        epoch = reader.Value;
                                        break;
                                    case "ver":
                                        ver = reader.Value;
                                        break;
                                    case "rel":
                                        rel = reader.Value;
                                        break;
                                }
                            }
                            else if (isValidPackageElement)
                            {
                                switch (attrName)
                                {
                                    case "name":
                                        name = reader.Value;
                                        break;
                                    case "arch":
                                        arch = reader.Value;
                                        break;
                                }
                            }
                            if (isLocationElement && attrName == "href")
                            {
                                location = reader.Value;
                            }
                        }
                        while (reader.MoveToNextAttribute());

                        if (isVersionElement)
                        {
                            // Both ver and rel are required; an empty epoch or "0" is omitted, so
                            // ver="1.2", rel="3" gives "1.2-3" and epoch="2" gives "2:1.2-3".
                            if (!string.IsNullOrEmpty(ver) && !string.IsNullOrEmpty(rel))
                            {
                                if (string.IsNullOrEmpty(epoch) || epoch == "0")
                                    version = $"{ver}-{rel}";
                                else
                                    version = $"{epoch}:{ver}-{rel}";
                            }
                            isVersionElement = false;
                        }
                        // Cleared after the first element's attributes so that name attributes on
                        // later elements cannot overwrite the package name or arch.
                        if (isValidPackageElement)
                            isValidPackageElement = false;

                        // Returns from the attribute nodes so IsEmptyElement and the next Read
                        // work on the element.
                        reader.MoveToElement();
                    }

                    // A self-closing element produces no EndElement node, so its end token is
                    // written here to keep the stream balanced.
                    if (reader.IsEmptyElement)
                    {
                        // write an end element right away
                        writer.Write(NodeType.InlineEndElement);

                        if (isLocationElement && reader.LocalName == "location")
                        {
                            writer.Include();
                            isLocationElement = false;
                        }
                    }
                    break;

                case XmlNodeType.Text:
                    writer.Write(NodeType.Text);
                    // Only the first text node after a depth-2 name or arch element is taken as
                    // the value; the flags are cleared right after.
                    if (isStringValue)
                    {
                        name = reader.Value;
                        writer.Write(name);
                        isStringValue = false;
                    }
                    else if (isArchValue)
                    {
                        arch = reader.Value;
                        writer.Write(arch);
                        isArchValue = false;
                    }
                    else
                    {
                        writer.WriteValue(reader);
                    }
                    break;

                case XmlNodeType.EndElement:
                    writer.Write(NodeType.EndElement);
                    break;
            }
        }
        while (reader.Read() && (initialDepth < reader.Depth || initialDepth == reader.Depth && reader.NodeType == XmlNodeType.EndElement));

        // Any missing required value gives false and no data, so callers can skip packages lacking
        // name, version or arch, or location when needed.
        if (name != null && version != null && arch != null && (!needsLocation || location != null))
        {
            packageId = new RpmPackageId(name, version, arch, location);
            compressedData = writer.CompressToByteArray();
            return true;
        }
        else
        {
            packageId = default;
            compressedData = default;
            return false;
        }
    }

    /// <summary>
    /// Writes compact format from <see cref="TryGetCompactElement(XmlReader, out RpmPackageId, out byte[], bool)"/> out the writer as XML.
    /// </summary>
    /// <param name="compressedData">The data to write</param>
    /// <param name="writer">XmlWriter to write decompressed output to.</param>
    /// <param name="defaultNamespace">The default namespace to write the elements under.</param>
    /// <param name="location">Optional path to write as a <c>&lt;location href="value" /&gt;</c></param>
    /// <param name="declareNamespaces">Should namespaces be written as xmlns</param>
    /// <param name="nameAndVersionForErrorPurposes">Identifier of the package used in error messages</param>
    public static void WriteCompactElementToXml(ReadOnlySpan<byte> compressedData, XmlWriter writer, string defaultNamespace, string? location = null, bool declareNamespaces = true, string? nameAndVersionForErrorPurposes = null)
    {
        // decompress to an rented byte array
        int decompressedLength;
        // The first 4 bytes hold the uncompressed length in little-endian order; anything
        // non-positive or above 10 MiB (10,485,760 bytes) is rejected before renting a buffer.
        if (!BinaryPrimitives.TryReadInt32LittleEndian(compressedData, out decompressedLength) || decompressedLength <= 0 || decompressedLength > 10 * 1024 * 1024)
        {
            throw new FormatException("Invalid package metadata reading " + (nameAndVersionForErrorPurposes ?? "package data") + ".");
        }
        // The rented array can be longer than asked, so only the first decompressedLength bytes
        // are parsed below.
        byte[] decompressedData = ArrayPool<byte>.Shared.Rent(decompressedLength);
        try
        {
            // A length mismatch means the header and the compressed body do not agree.
            if (!BrotliDecoder.TryDecompress(compressedData[4..], decompressedData, out int written) || written != decompressedLength)
            {
                throw new FormatException("Package metadata length was incorrect.");
            }

            var reader = new LilReader(decompressedData.AsSpan(0, decompressedLength));
            // The root must be the package element, whose start is written below with the caller's
            // namespace instead of the stored one.
            if (!reader.Read() || reader.NodeType != NodeType.Element || reader.Name != "package")
            {
                throw new FormatException("Expected package element at root.");
            }

            writer.WriteStartElement("package", defaultNamespace);
            if (declareNamespaces)
            {
                writer.WriteAttributeString("xmlns", defaultNamespace);
                writer.WriteAttributeString("xmlns", "rpm", null, RpmNs);
            }
            // Counts open elements under package; 0 means the next end token closes package
            // itself.
            int depth = 1;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case NodeType.Element:
                        depth++;
                        // An empty stored namespace becomes null so the element picks up the
                        // namespace in scope, the default one given by the caller.
                        writer.WriteStartElement(reader.Name, AH.NullIf(reader.Namespace, string.Empty));
                        break;
                    case NodeType.Attribute:
                        writer.WriteAttributeString(reader.Name, reader.Value);
                        break;
                    case NodeType.EndElement:
                        depth--;

                        // if depth returns to 0, we're in the package element is ready to write the location element at the end
                        if (!string.IsNullOrEmpty(location) && depth == 0)
                        {
                            writer.WriteStartElement("location", defaultNamespace);
                            writer.WriteAttributeString("href", location);
                            writer.WriteEndElement();
                        }

                        writer.WriteEndElement();
                        break;
                    case NodeType.Text:
                        writer.WriteValue(reader.Value);
                        break;
                }
            }
        }
        finally
        {
            ArrayPool<byte>.Shared.Return(decompressedData);
        }
    }

    /// <summary>
    /// Decodes the compact data into a standalone XDocument; namespaces are always declared on the
    /// package element.
    /// </summary>
    public static XDocument ToXml(ReadOnlySpan<byte> compressedData, string defaultNamespace)
    {
        // create a memory stream that we can pump it quickly from reader to writer
        using var temp = new MemoryStream();
        using (var writer = XmlWriter.Create(temp))
        {
            WriteCompactElementToXml(compressedData, writer, defaultNamespace);
        }
        temp.Position = 0;

        // Rewound to the start so the load reads what was just written.
        return XDocument.Load(temp);
    }

    /// <summary>
    /// Custom compact binary format for storing RPM package metadata. Goals are that it's faster to load and to encode the nonvariable
    /// nature of element/attribute names. This reduces database storage and transfer times for operations that need to read all packages
    /// in a feed with extremely fast throughput.
    /// <para>
    /// file := ( element | text | TAG_ELEMENT_END )*
    /// </para>
    /// <para>
    /// element := TAG_ELEMENT_START [name] attributes* TAG_INLINE_END
    ///      | TAG_ELEMENT_START [name] attributes* ( element | text )* TAG_ELEMENT_END
    /// </para>
    /// <para>
    /// attributes := TAG_ATTRIBUTE_START [name] value
    /// </para>
    /// <para>
    /// text := TAG_TEXT value
    /// </para>
    /// 
    /// All String Values: A 7-bit encoded length prefix, followed by the raw UTF-8 bytes with no null terminator.
    /// If length is 0, it indicates an empty string.
    /// </summary>
    private ref struct LilReader
    {
        private ReadOnlySpan<byte> remainder;

        public LilReader(ReadOnlySpan<byte> data)
        {
            remainder = data;
        }

        /// <summary>
        /// Namespace, Name and Value keep their previous values on tokens that do not set them, so
        /// each is meaningful only for the node types that set it.
        /// </summary>
        public NodeType NodeType { get; private set; } = NodeType.Element;
        public string? Namespace { get; private set; }
        public string? Name { get; private set; }
        public string? Value { get; private set; }

        public bool Read()
        {
            if (remainder.IsEmpty)
                return false;

            this.NodeType = (NodeType)remainder[0];
            remainder = remainder[1..];

            switch (this.NodeType)
            {
                case NodeType.FullElement:
                    this.Namespace = this.ReadText();
                    this.Name = this.ReadText();
                    // Shorthand element tokens are reported as Element so callers only handle the
                    // general types.
                    this.NodeType = NodeType.Element;
                    break;
                case NodeType.Element:
                    this.Namespace = string.Empty;
                    this.Name = this.ReadText();
                    break;
                case NodeType.Attribute:
                    this.Namespace = string.Empty;
                    this.Name = this.ReadText();
                    this.Value = this.ReadText();
                    break;
                case NodeType.NameAttribute:
                    this.Namespace = string.Empty;
                    this.Name = "name";
                    this.Value = this.ReadText();
                    this.NodeType = NodeType.Attribute;
                    break;
                case NodeType.AuthorAttribute:
                    this.Namespace = string.Empty;
                    this.Name = "author";
                    this.Value = this.ReadText();
                    this.NodeType = NodeType.Attribute;
                    break;
                case NodeType.DateAttribute:
                    this.Namespace = string.Empty;
                    this.Name = "date";
                    this.Value = this.ReadText();
                    this.NodeType = NodeType.Attribute;
                    break;
                case NodeType.FileElement:
                    this.Namespace = string.Empty;
                    this.Name = "file";
                    this.NodeType = NodeType.Element;
                    break;
                case NodeType.ChangelogElement:
                    this.Namespace = string.Empty;
                    this.Name = "changelog";
                    this.NodeType = NodeType.Element;
                    break;
                case NodeType.RpmElement:
                    this.Namespace = RpmNs;
                    this.Name = this.ReadText();
                    this.NodeType = NodeType.Element;
                    break;
                case NodeType.RpmEntryElement:
                    this.Namespace = RpmNs;
                    this.Name = "entry";
                    this.NodeType = NodeType.Element;
                    break;
                case NodeType.InlineEndElement:
                    // A self-closing end is reported as a normal end so depth counting works the
                    // same for both forms.
                    this.NodeType = NodeType.EndElement;
                    break;
                case NodeType.Text:
                    this.Value = this.ReadText();
                    break;
            }

            return true;

        }

        private string ReadText()
        {
            // The length is a byte count of UTF-8 data, not a character count.
            int length = this.Read7BitEncodedInt();
            if (length == 0) return string.Empty;

            var value = PrivobexLib.UTF8Encoding.GetString(remainder[..length]);
            remainder = remainder[length..];

            return value;
        }

        private int Read7BitEncodedInt()
        {
            int result = 0;
            int shift = 0;
            int bytesRead = 0;
            byte b;

            do
            {
                // Stops after five 7-bit groups (shifts 0 to 28), which cover a 32-bit value; a
                // sixth continuation byte throws.
                if (shift >= 25)
                {
                    throw new InvalidOperationException();
                }

                b = remainder[bytesRead];
                // Low-order groups come first: bytes 0x96 0x01 give 0x16 + (1 << 7) = 150.
                result |= (b & 0x7F) << shift;
                bytesRead++;
                shift += 7;
            }
            while ((b & 0x80) != 0);

            remainder = remainder[bytesRead..];
            return result;
        }
    }

    /// <summary>
    /// Writes the format read by <see cref="RpmXmlHelper.LilReader"/> into a pooled buffer that optimizes memory usage when the desired size is unknown,
    /// and makes sure memory is released after use.
    /// </summary>
    private struct LilWriter : IDisposable
    {
        private byte[]? buffer;
        private int pos;
        private char[]? charBuffer;
        /// <summary>
        /// While set, every write is dropped, so a whole element can be left out of the output.
        /// </summary>
        private bool excluded;

        public LilWriter()
        {
            this.pos = 0;
            this.excluded = false;
            this.buffer = ArrayPool<byte>.Shared.Rent(1024);
            this.charBuffer = ArrayPool<char>.Shared.Rent(1024);
        }

        public void SetExcluded()
        {
            this.excluded = true;
        }

        public void Include()
        {
            this.excluded = false;
        }

        public void Write(NodeType nodeType)
        {
            if (!this.excluded)
            {
                this.EnsureCapacity(1);
                this.buffer![this.pos++] = (byte)nodeType;
            }
        }

        public void Write(ReadOnlySpan<char> s)
        {
            if (!this.excluded)
            {
                // The length prefix is the exact UTF-8 byte count, while the space reserved is the
                // worst case for the character count.
                this.Write7BitEncodedInt(Encoding.UTF8.GetByteCount(s));
                this.EnsureCapacity(PrivobexLib.UTF8Encoding.GetMaxByteCount(s.Length));
                this.pos += PrivobexLib.UTF8Encoding.GetBytes(s, buffer.AsSpan(this.pos));
            }
        }

        public void WriteValue(XmlReader reader)
        {
            if (this.excluded)
                return;

            if (reader.CanReadValueChunk)
            {
                int currentVal = 0;
                int charsRead;
                // Reads the text in pieces, doubling the char buffer when full so long text values
                // are kept whole.
                while ((charsRead = reader.ReadValueChunk(charBuffer!, currentVal, charBuffer!.Length - currentVal)) > 0)
                {
                    if (currentVal + charsRead >= charBuffer.Length)
                    {
                        var newBuffer = ArrayPool<char>.Shared.Rent(charBuffer.Length * 2);
                        charBuffer.AsSpan().CopyTo(newBuffer);
                        ArrayPool<char>.Shared.Return(charBuffer);
                        charBuffer = newBuffer;
                    }
                    currentVal += charsRead;
                }

                // The grown char buffer stays in the field, so later values reuse it and Dispose
                // returns it.
                this.Write(charBuffer.AsSpan(0, currentVal));
            }
            else
            {
                this.Write(reader.Value);
            }
        }

        public readonly byte[] CompressToByteArray()
        {
            // Sized to Brotli's worst case for pos bytes so a single TryCompress call is enough.
            var outputBuffer = ArrayPool<byte>.Shared.Rent(BrotliEncoder.GetMaxCompressedLength(pos));
            try
            {
                if (!BrotliEncoder.TryCompress(buffer.AsSpan(0, pos), outputBuffer, out int written))
                {
                    // An empty array has no length header, so WriteCompactElementToXml rejects it
                    // with a FormatException.
                    return Array.Empty<byte>();
                }

                byte[] data = new byte[written + 4];
                // The header is the uncompressed length, which the reader checks against the
                // decompressed size.
                BinaryPrimitives.WriteInt32LittleEndian(data, pos);
                outputBuffer.AsSpan(0, written).CopyTo(data.AsSpan(4));
                return data;
            }
            finally
            {
                ArrayPool<byte>.Shared.Return(outputBuffer);
            }
        }

        private void Write7BitEncodedInt(int value)
        {
            // Five bytes is the most a 32-bit 7-bit-encoded length can take.
            this.EnsureCapacity(5);
            SlimBinaryFormatter.WriteLength(this.buffer, ref this.pos, value);
        }

        /// <summary>
        /// Returns both pooled arrays once; fields are nulled so a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (this.buffer != null)
            {
                ArrayPool<byte>.Shared.Return(this.buffer);
                this.buffer = null;
            }

            if (this.charBuffer != null)
            {
                ArrayPool<char>.Shared.Return(this.charBuffer);
                this.charBuffer = null;
            }
        }

        private void EnsureCapacity(int additionalBytes)
        {
            if (additionalBytes > this.buffer!.Length - this.pos)
            {
                // At least doubles the size, or more when one write needs extra room, so growth
                // stays amortized.
                var newBuffer = ArrayPool<byte>.Shared.Rent(Math.Max(this.buffer.Length * 2, this.buffer.Length + additionalBytes));
                this.buffer.AsSpan(0, pos).CopyTo(newBuffer);
                ArrayPool<byte>.Shared.Return(this.buffer);
                this.buffer = newBuffer;
            }
        }
    }

    /// <summary>
    /// Values are written as single bytes, so member order is part of the stored format; reordering
    /// or inserting members changes how existing data is read.
    /// </summary>
    private enum NodeType
    {
        /// <summary>
        /// Starts an element with the specified name.
        /// </summary>
        Element,
        /// <summary>
        /// Special kind of element which ends right away. <see cref="Element"/> should be called first.
        /// </summary>
        InlineEndElement,
        /// <summary>
        /// Ends an element
        /// </summary>
        EndElement,
        /// <summary>
        /// String text value of an element.
        /// </summary>
        Text,
        /// <summary>
        /// An attribute with the specified name and value.
        /// </summary>
        Attribute,
        /// <summary>
        /// Starts an element with the RPMSpecific namespace.
        /// </summary>
        RpmElement,
        /// <summary>
        /// Starts an element with any other namespace.
        /// </summary>
        FullElement,
        /// <summary>
        /// Optimized attribute with name "name"
        /// </summary>
        NameAttribute,
        /// <summary>
        /// Optimized element with name "entry"
        /// </summary>
        RpmEntryElement,
        /// <summary>
        /// Optimized element with name "file"
        /// </summary>
        FileElement,
        /// <summary>
        /// Optimized element with name "changelog"
        /// </summary>
        ChangelogElement,
        /// <summary>
        /// Optimized attribute with name "author"
        /// </summary>
        AuthorAttribute,
        /// <summary>
        /// Optimized attribute with name "date"
        /// </summary>
        DateAttribute,
    }
}
