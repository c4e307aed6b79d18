/*
 * Reads and writes a subset of Ruby's Marshal binary format, starting with the two header bytes 04
 * 08. Serialize and Deserialize each build a one-shot writer or reader, register the given
 * converters, then handle exactly one root value. Converters are looked up by Ruby class name when
 * reading and by managed type when writing, and both sides pre-register a converter for
 * Time/DateTimeOffset. The reader and writer each keep a symbol table and an object table,
 * numbered in the order entries first appear, so that ';' symbol links and '@' object links on one
 * side resolve to the same index on the other.
 */
using System.Buffers;
using System.Collections;
using System.Numerics;
using System.Text;

namespace Privobex.AlreFen.Feeds.RubyGems;

/// <summary>
/// A limited subset of the <c>Marshal</c> implementation supported by Ruby.
/// </summary>
/// <remarks>
/// <para>This has been specially adapted for AlreFen to work with Gem Specification files.</para>
/// </remarks>
internal static class RubyMarshal
{
	public static void Serialize(object? obj, Stream stream, params IRubyValueConverter[] converters)
	{
		if (stream == null)
			throw new ArgumentNullException(nameof(stream));

		// The writer emits the header in its constructor and leaves the caller's stream open when
		// disposed.
		using var writer = new RubyMarshalWriter(stream, true);
		foreach (var converter in converters)
			writer.RegisterConverter(converter);

		writer.WriteValue(obj);
	}
	/// <summary>
	/// Registering a converter whose class name is already registered, including "Time", makes
	/// Dictionary.Add throw.
	/// </summary>
	public static object? Deserialize(Stream stream, params IRubyValueConverter[] converters)
	{
		if (stream == null)
			throw new ArgumentNullException(nameof(stream));
		if (converters == null)
			throw new ArgumentNullException(nameof(converters));

		var reader = new RubyMarshalReader();

		foreach (var converter in converters)
			reader.RegisterConverter(converter);

		return reader.Deserialize(stream);
	}

	/// <summary>
	/// Ticks are 100 ns units, so the sub-second remainder divided by 10 gives microseconds: 0.5 s
	/// is 5,000,000 ticks and becomes 500,000. The result is at most 999,999, which fits the 20
	/// bits below the seconds field.
	/// </summary>
	private static uint GetMicroseconds(DateTime d)
	{
		var ticks = d.Ticks;
		var ms = ticks % TimeSpan.TicksPerSecond;

		return (uint)(ms / (TimeSpan.TicksPerMillisecond / 1000));
	}

	private sealed class TimeConverter : IRubyRawDumpConverter
	{
		public string ClassName => "Time";
		public Type ManagedType => typeof(DateTimeOffset);

		/// <summary>
		/// Packs the UTC time into two 32-bit words. High holds two marker bits, year minus 1900,
		/// zero-based month, day and hour. Low holds minute, second and microseconds. Each word is
		/// emitted little-endian, high first, giving the 8 bytes read back by LoadRaw.
		/// </summary>
		public byte[] DumpRaw(object value, IDictionary<string, object?> variables)
		{
			var d = ((DateTimeOffset)value).UtcDateTime;
			var high = UInt32.MinValue;
			var low = UInt32.MinValue;

			// Set Highest significant bit to 1
			high |= (uint)1 << 31;
			// Set the second highest bit to 1
			high |= (uint)1 << 30;
			// See 14 bits starting from index of 30 from the left
			// by right shifting by 18 times
			high |= (uint)(d.Year - 1900) << 14;
			// Store the 4 bits starting from index of 10 + 14
			high |= (uint)(d.Month - 1) << 10;
			// Store the 5 bits starting from index of 5 + 10 + 14
			high |= (uint)d.Day << 5;
			// Store the lowest 5 bits of high number
			high |= (uint)d.Hour;

			// Store the 6 bits starting from index 26
			low |= (uint)d.Minute << 26;
			// Repeat for second but starting from index 20
			low |= (uint)d.Second << 20;
			// Repeat for microseconds but starting from index 0
			low |= GetMicroseconds(d);

			var bytes = new byte[8];
			for (int i = 0; i < 4; i++)
			{
				bytes[i] = (byte)(high & byte.MaxValue); // needs trimming to value up to 0xff
				high >>= 8;
			}

			for (int i = 4; i < 8; i++)
			{
				bytes[i] = (byte)(low & byte.MaxValue); // needs trimming as above
				low >>= 8;
			}

			// A non-empty variable set makes WriteConverter prefix the value with 'I' and append
			// this zone entry after the raw bytes.
			variables["zone"] = "UTC";

			return bytes;
		}

		/// <summary>
		/// Only a value whose top bit is set is decoded; otherwise nothing is read and the current
		/// local time is returned. Microseconds in the low word and the zone variable are ignored,
		/// so results have whole-second precision at offset zero.
		/// </summary>
		public object LoadRaw(byte[] data, IReadOnlyDictionary<string, object?> variables)
		{
			uint high = 0, low = 0;

			for (int i = 0; i < 4; i++)
				high |= (uint)data[i] << (8 * i);

			for (int i = 4; i < 8; i++)
				low |= (uint)data[i] << (8 * (i - 4));

			if ((high & 0x80000000) != 0)
			{
				high &= 0x7FFFFFFF;

				// After the top bit is cleared, the 0xFFFF mask on high >> 14 covers bits 14 to
				// 29, so the second marker bit at 30 stays out of the year.
				var year = (int)(high >> 14 & 0xFFFF) + 1900;
				var month = (int)(high >> 10 & 15) + 1; // add 1 because months are stored zero-indexed
				var day = (int)(high >> 5 & 31); // no need to add 1 because the day is 1-indexed
				var hour = (int)(high & 31);

				var minute = (int)(low >> 26 & 63);
				var second = (int)(low >> 20 & 63);

				return new DateTimeOffset(year, month, day, hour, minute, second, TimeSpan.Zero);
			}

			return DateTimeOffset.Now;
		}
	}

	private sealed class RubyMarshalReader
	{
		/// <summary>
		/// Set by an 'I' prefix and consumed by the next string or user-class read, which clears it
		/// before reading anything nested.
		/// </summary>
		private bool expectInstanceVariables;
		private readonly object[] EmptyArray = Array.Empty<object>();
		private readonly List<string> symbols = new();
		/// <summary>
		/// Every non-immediate value read gets the next slot here, in stream order, so '@' links
		/// index into it.
		/// </summary>
		private readonly BigList<object?> objects = new();
		/// <summary>
		/// Occupies the slot of an object whose contents are still being read, so a link back to it
		/// can be detected.
		/// </summary>
		private readonly object placeholder = new();

		private readonly Dictionary<string, IRubyDumpConverter> dumpReaders = new();
		private readonly Dictionary<string, IRubyRawDumpConverter> rawDumpReaders = new()
		{
			{ "Time", new TimeConverter() }
		};
		private readonly Dictionary<string, IRubyObjectConverter> objectReaders = new();

		public void RegisterConverter(IRubyValueConverter converter)
		{
			if (converter is IRubyDumpConverter dc)
				dumpReaders.Add(dc.ClassName, dc);

			if (converter is IRubyRawDumpConverter rdc)
				rawDumpReaders.Add(rdc.ClassName, rdc);

			if (converter is IRubyObjectConverter oc)
				objectReaders.Add(oc.ClassName, oc);
		}

		public object? Deserialize(Stream stream)
		{
			var reader = new BinaryReader(stream);

			if (reader.ReadUInt16() != 0x0804)
				throw new InvalidDataException("Unexpected header.");

			return this.ReadNext(reader);
		}

		/// <summary>
		/// The loop only repeats for 'I', which records that instance variables follow and then
		/// reads the real type byte. Any type byte not listed throws.
		/// </summary>
		private object? ReadNext(BinaryReader reader)
		{
			while (true)
			{
				switch ((char)reader.ReadByte())
				{
					case '"':
						return ReadString(reader);
					case 'U':
						return ReadUserClass(reader);
					case 'u':
						return ReadRawUserClass(reader);
					case '@':
						return ReadObjectLink(reader);
					case '{':
						return ReadHash(reader);
					case 'o':
						return ReadGenericObject(reader);
					case 'I':
						expectInstanceVariables = true;
						continue;
					case 'T':
						return true;
					case 'F':
						return false;
					case '0':
						return null;
					case 'i':
						return ReadLong(reader);
					case ':':
						return this.ReadRealSymbol(reader);
					case ';':
						return this.ReadSymbolLink(reader);
					case '[':
						return this.ReadArray(reader);
					default:
						throw new InvalidOperationException();
				}
			}
		}
		private static bool ReadNextBoolean(BinaryReader reader)
		{
			var b = reader.ReadByte();

			switch (b)
			{
				case (byte)'F': return false;
				case (byte)'T': return true;
				default: throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// The array is registered before its elements so nested objects get later indices, as the
		/// writer expects. Up to 10000 elements fill a plain array; longer counts grow a BigList.
		/// Every empty array shares one instance but still uses its own slot.
		/// </summary>
		private object ReadArray(BinaryReader reader)
		{
			var length = ReadLength(reader);

			if (length == 0)
			{
				objects.Add(EmptyArray);
				return EmptyArray;
			}
			else if (length <= 10000)
			{
				var array = new object?[length];

				this.objects.Add(array);

				for (int i = 0; i < array.Length; i++)
					array[i] = this.ReadNext(reader);

				return array;
			}

			var list = new BigList<object?>();
			this.objects.Add(list);
			for (int i = 0; i < length; i++)
				list.Add(this.ReadNext(reader));

			return list;
		}
		private object? ReadObjectLink(BinaryReader reader)
		{
			var index = ReadLong(reader);

			var obj = this.objects[index];
			// A link that lands on the placeholder refers to an object that is still being read.
			if (obj == this.placeholder)
				throw new NotSupportedException("Cannot deserialize self-referencing object.");

			return obj;
		}
		private object ReadHash(BinaryReader reader)
		{
			var count = ReadLength(reader);

			// A repeated key overwrites the earlier entry, so the last value wins.
			var hash = new Dictionary<object, object?>();

			this.objects.Add(hash);

			for (int i = 0; i < count; i++)
			{
				var key = this.ReadNext(reader)!;
				var value = this.ReadNext(reader);

				hash[key] = value;
			}

			return hash;
		}
		/// <summary>
		/// The slot is reserved before the variables are read, so objects nested in them are
		/// numbered after this one. A matching converter builds the result and takes over the slot;
		/// without one, the raw variable dictionary is both stored and returned.
		/// </summary>
		private object? ReadGenericObject(BinaryReader reader)
		{
			var className = this.ReadSymbol(reader);
			var converter = this.objectReaders.GetValueOrDefault(className.ToString());

			var index = this.objects.Add(this.placeholder);

			var variables = this.ReadVariables(reader);

			if (converter != null)
			{
				var obj = converter.Read(variables);
				this.objects[index] = obj;
				return obj;
			}
			else
			{
				this.objects[index] = variables;

				// These come up a lot in RubyGems gemspecs.
				if (className == "YAML::PrivateType")
				{
					// The caller gets @value, or an empty string, while the object table keeps the
					// variable dictionary, so a later '@' link yields the dictionary.
					return variables.GetValueOrDefault("@value") ?? String.Empty;
				}

				return variables;
			}
		}

		/// <summary>
		/// Ruby's compact integer form: 0 is zero; 1 to 4 give how many little-endian bytes follow;
		/// 0xFF to 0xFC give the same for negatives; any other byte is the value offset by 5. For
		/// example, 0x0A gives 5 and 0xFA gives -1.
		/// </summary>
		private static int ReadLong(BinaryReader reader)
		{
			var n = reader.ReadByte();

			if (n == 0) return 0;
			if (n == 1) return reader.ReadByte();
			// The cast yields 256 minus the byte, so FF 38 decodes to -200.
			if (n == 0xFF) return -(byte)(-reader.ReadByte());
			if (n == 2) return reader.ReadUInt16();
			if (n == 0xFE) return reader.ReadUInt16() - 0x10000;

			if (n == 3)
			{
				n = reader.ReadByte();
				var n1 = reader.ReadByte();
				var n2 = reader.ReadByte();
				return (n2 << 16) | (n1 << 8) | n;
			}
			if (n == 0xFD)
			{
				n = reader.ReadByte();
				var n1 = reader.ReadByte();
				var n2 = reader.ReadByte();
				return ((n2 << 16) | (n1 << 8) | n) - (1 << 24);
			}

			if (n == 4)
				return reader.ReadInt32();

			if (n == 0xFC)
				return reader.ReadInt32();

			var n3 = (sbyte)n;
			return n3 + (n3 > 0 ? -5 : 5);
		}

		/// <summary>
		/// Lengths must be non-negative. On seekable streams a length larger than the remaining
		/// bytes is rejected before any buffer is sized from it; non-seekable streams get no such
		/// check.
		/// </summary>
		private static int ReadLength(BinaryReader reader)
		{
			var length = ReadLong(reader);
			if (length < 0)
				throw new InvalidDataException("Negative length or count.");

			var stream = reader.BaseStream;
			if (stream.CanSeek && length > stream.Length - stream.Position)
				throw new InvalidDataException("Length or count exceeds the remaining data.");

			return length;
		}

		/// <summary>
		/// BinaryReader.Read may return fewer bytes than asked, so this loops until the span is
		/// full or the stream ends, leaving any unread tail of the buffer as it was.
		/// </summary>
		private static void ReadBlock(BinaryReader reader, Span<byte> buffer)
		{
			while (!buffer.IsEmpty)
			{
				var n = reader.Read(buffer);
				if (n <= 0)
					break;

				buffer = buffer[n..];
			}
		}

		private static BigInteger ReadBignum(BinaryReader reader)
		{
			byte sign = reader.ReadByte();
			if (sign != '+' && sign != '-')
				throw new InvalidDataException("Expected + or - for Bignum.");

			// The count is in 16-bit words, so 2 words means 4 bytes; checked makes a doubled
			// count beyond int range throw OverflowException.
			int length = checked(ReadLength(reader) * 2); // length is in words (16-bits), not in bytes (8-bits)
			return new BigInteger(reader.ReadBytes(length)); // little endian, not unsigned
		}

		private string ReadString(BinaryReader reader)
		{
			var length = ReadLength(reader);

			string s;

			// Up to 16 bytes are decoded from a stack buffer; longer strings use a pooled array
			// sliced to the exact length, because rented arrays may be larger.
			if (length <= 16)
			{
				Span<byte> buffer = stackalloc byte[length];

				ReadBlock(reader, buffer);
				s = PrivobexLib.UTF8Encoding.GetString(buffer);
			}
			else
			{
				var buffer = ArrayPool<byte>.Shared.Rent(length);
				var span = buffer.AsSpan(0, length);

				ReadBlock(reader, span);
				s = PrivobexLib.UTF8Encoding.GetString(span);

				ArrayPool<byte>.Shared.Return(buffer);
			}

			// The string is registered before its instance variables are read, which keeps indices
			// aligned with the writer.
			this.objects.Add(s);

			if (this.expectInstanceVariables)
			{
				expectInstanceVariables = false;

				// Exactly one variable is accepted. The "E" flag value is read and discarded,
				// since bytes are always decoded as UTF-8, and an "@taguri" value is read and
				// dropped.
				var count = ReadLong(reader);
				if (count != 1)
					throw new InvalidDataException("Expected only 1 instance variable for string.");

				var variableName = this.ReadSymbol(reader);
				switch (variableName)
				{
					case "E":
						_ = ReadNextBoolean(reader);
						break;
					case "@taguri":
						this.ReadNext(reader);
						break;
					default:
						throw new InvalidDataException("Expected only \"E\" instance variable for string.");
				}
			}

			return s;
		}
		/// <summary>
		/// Symbols go in their own table, not the object table. ':' adds a new entry and ';' refers
		/// back to one by its order of first appearance.
		/// </summary>
		private string ReadSymbol(BinaryReader reader)
		{
			var c = (char)reader.ReadByte();
			if (c == ':')
				return this.ReadRealSymbol(reader);
			else if (c == ';')
				return this.ReadSymbolLink(reader);
			else
				throw new InvalidDataException();
		}
		private string ReadRealSymbol(BinaryReader reader)
		{
			var length = ReadLength(reader);
			var s = PrivobexLib.UTF8Encoding.GetString(reader.ReadBytes(length));
			this.symbols.Add(s);
			return s;
		}
		private string ReadSymbolLink(BinaryReader reader)
		{
			var index = ReadLong(reader);
			return this.symbols[index];
		}
		/// <summary>
		/// For 'U' the 'I' flag is captured and cleared before the wrapped value is read, so the
		/// flag applies to variables that follow the wrapped value, not to the value itself. The
		/// slot is reserved first so nested values number after it.
		/// </summary>
		private object? ReadUserClass(BinaryReader reader)
		{
			var className = this.ReadSymbol(reader);

			var converter = this.dumpReaders.GetValueOrDefault(className.ToString());
			if (converter == null)
				throw new InvalidOperationException();

			var expectVariables = expectInstanceVariables;
			expectInstanceVariables = false;

			var index = this.objects.Add(this.placeholder);
			var value = this.ReadNext(reader);
			var variables = expectVariables ? this.ReadVariables(reader) : new Dictionary<string, object?>();

			var obj = converter.Load(value, variables);
			this.objects[index] = obj;

			return obj;
		}
		/// <summary>
		/// For 'u' a length-prefixed byte block follows the class name, then variables only when an
		/// 'I' prefix preceded it, as with Time and its zone.
		/// </summary>
		private object? ReadRawUserClass(BinaryReader reader)
		{
			var className = this.ReadSymbol(reader);

			var converter = this.rawDumpReaders.GetValueOrDefault(className.ToString());
			if (converter == null)
				throw new InvalidOperationException();

			var expectVariables = expectInstanceVariables;
			expectInstanceVariables = false;

			var index = this.objects.Add(this.placeholder);
			var length = ReadLength(reader);
			var value = reader.ReadBytes(length);
			var variables = expectVariables ? this.ReadVariables(reader) : new Dictionary<string, object?>();

			var obj = converter.LoadRaw(value, variables);
			this.objects[index] = obj;

			return obj;
		}
		private Dictionary<string, object?> ReadVariables(BinaryReader reader)
		{
			// The dictionary grows as entries are read instead of allocating the declared count
			// up front.
			var count = ReadLength(reader);
			var list = new Dictionary<string, object?>();

			for (int i = 0; i < count; i++)
			{
				var name = this.ReadSymbol(reader);
				var value = this.ReadNext(reader);

				// A repeated variable name overwrites the earlier one.
				list[name] = value;
			}

			return list;
		}
	}

	private sealed class RubyMarshalWriter : IDisposable
	{
		private const int Int24MaxValue = (1 << 24) - 1;

		private readonly BinaryWriter writer;
		private int objectIndex = 0;
		private readonly Dictionary<string, int> symbols = new();
		/// <summary>
		/// Reference equality means only the same instance becomes an '@' link; equal but distinct
		/// instances are written again in full.
		/// </summary>
		private readonly Dictionary<object, int> objects = new(ReferenceEqualityComparer.Instance); // "@" objects
		private readonly Dictionary<Type, IRubyValueConverter> converters = new()
		{
			{ typeof(DateTimeOffset), new TimeConverter() }
		};

		public RubyMarshalWriter(Stream stream, bool leaveOpen)
		{
			this.writer = new BinaryWriter(stream, System.Text.Encoding.UTF8, leaveOpen);
			// BinaryWriter writes little-endian, so 0x0804 becomes bytes 04 08, which is what the
			// reader's ReadUInt16 check expects.
			this.writer.Write((ushort)0x0804);
		}

		public void RegisterConverter(IRubyValueConverter converter)
		{
			// Keyed by managed type, so a second converter for a type, including DateTimeOffset,
			// throws.
			this.converters.Add(converter.ManagedType, converter);
		}

		/// <summary>
		/// Null, bool and int are written inline and take no object slot, matching the reader. Any
		/// other value that is already in the object table becomes an '@' link. A converter found
		/// for the type is preferred over the dictionary and collection fallbacks, and unsupported
		/// types such as long or double throw.
		/// </summary>
		public void WriteValue(object? value)
		{
			if (value == null)
			{
				this.WriteByte('0');
				return;
			}

			if (value is bool b)
			{
				this.WriteByte(b ? 'T' : 'F');
				return;
			}
			else if (value is int i)
			{
				this.WriteByte('i');
				this.WriteLong(i);
				return;
			}

			if (this.objects.TryGetValue(value, out var index))
			{
				this.WriteByte('@');
				this.WriteLong(index);
				return;
			}

			if (value is string s)
			{
				this.WriteString(s);
				return;
			}

			var converter = this.GetConverter(value.GetType());
			if (converter != null)
			{
				this.WriteConverter(value, converter);
				return;
			}

			if (value is IReadOnlyDictionary<object, object?> hashtable)
			{
				this.WriteHash(hashtable);
				return;
			}
			else if (value is ICollection collection)
			{
				this.WriteCollection(collection);
				return;
			}

			throw new ArgumentException();
		}
		private void WriteConverter(object value, IRubyValueConverter converter)
		{
			var variables = new Dictionary<string, object?>();

			char type;
			object? user = null;

			// The object is registered before its contents so nested objects get later indices,
			// mirroring the reader's placeholder order.
			this.objects.Add(value, this.objectIndex++);

			if (converter is IRubyDumpConverter dumpConverter)
			{
				type = 'U';
				user = dumpConverter.Dump(value, variables);
			}
			else if (converter is IRubyRawDumpConverter rawDumpConverter)
			{
				type = 'u';
				user = rawDumpConverter.DumpRaw(value, variables!);
			}
			else if (converter is IRubyObjectConverter objectConverter)
			{
				type = 'o';
				objectConverter.Write(value, variables);
			}
			else
			    throw new ArgumentException();

			// Only 'U' and 'u' use the 'I' prefix; the 'o' form always carries a variable count,
			// even zero.
			if (variables.Count > 0 && type != 'o')
				this.WriteByte('I');

			this.WriteByte(type);
			this.WriteSymbol(converter.ClassName);
			if (type == 'U')
			{
				this.WriteValue(user);
			}
			else if (type == 'u')
			{
				var bytes = (byte[])user!;
				this.WriteLong(bytes.Length);
				this.writer.Write(bytes);
			}

			if (variables.Count > 0 || type == 'o')
			{
				this.WriteLong(variables.Count);

				foreach (var kvp in variables)
				{
					this.WriteSymbol(kvp.Key);
					this.WriteValue(kvp.Value);
				}
			}
		}
		private void WriteString(string value)
		{
			// Every string gets the 'I' prefix and a single "E" => true variable, which the reader
			// accepts and skips.
			this.objects.Add(value, this.objectIndex++);

			this.WriteByte('I');
			this.WriteByte('"');
			
			// The rented buffer is sized for the worst case, but only byteCount bytes are written:
			// "é" encodes to 2 bytes.
			var buffer = ArrayPool<byte>.Shared.Rent(PrivobexLib.UTF8Encoding.GetMaxByteCount(value.Length));
			var byteCount = PrivobexLib.UTF8Encoding.GetBytes(value, buffer);
			this.WriteLong(byteCount);
			this.writer.Write(buffer.AsSpan(0, byteCount));
			ArrayPool<byte>.Shared.Return(buffer);

			this.WriteLong(1);
			this.WriteSymbol("E");
			this.WriteValue(true);
		}

		public void Dispose()
		{
			this.writer.Dispose();
		}

		private void WriteCollection(ICollection value)
		{
			this.WriteByte('[');
			this.WriteLong(value.Count);

			// Arrays take an object slot in the reader, so the index advances here too. The
			// collection itself is never added to the table and therefore never becomes a link
			// target.
			this.objectIndex++;

			foreach (var i in value)
				this.WriteValue(i);
		}
		private void WriteHash(IReadOnlyDictionary<object, object?> value)
		{
			this.WriteByte('{');
			this.WriteLong(value.Count);

			this.objectIndex++;

			foreach (var kvp in value)
			{
				// String keys are written as symbols; the reader returns symbols as strings, so
				// those keys come back as strings.
				if (kvp.Key is string key)
					this.WriteSymbol(key);
				else
					this.WriteValue(kvp.Key);
				this.WriteValue(kvp.Value);
			}
		}

		private void WriteSymbol(string symbol)
		{
			if (symbol == null)
				throw new ArgumentNullException(nameof(symbol));

			if (this.symbols.TryGetValue(symbol, out var index))
			{
				this.WriteByte(';');
				this.WriteLong(index);
				return;
			}

			// New symbols are numbered by count, matching the order in which the reader appends to
			// its symbol list.
			this.symbols.Add(symbol, this.symbols.Count);

			this.WriteByte(':');
			var symbolBytes = PrivobexLib.UTF8Encoding.GetBytes(symbol);
			this.WriteLong(symbolBytes.Length);
			this.writer.Write(symbolBytes);
		}
		private void WriteLong(int value)
		{
			// constants taken directly from https://github.com/ruby/ruby/blob/434fa6ca22ca94dc1f29584eaecdd740bdab8c90/marshal.c#L1290
			if (value == 0)
				this.WriteByte(0);
			else if (value >= 1 && value <= 122)
				this.WriteByte(value + 5);
			else if (value < 0 && value >= -123)
				this.WriteByte(value - 5);
			else if (value >= 0 && value <= byte.MaxValue)
			{
				// Values from 123 to 255 use the one-byte form, so 200 is written as 01 C8.
				this.WriteByte(1);
				this.WriteByte(value);
			}
			else if (value < 0 && value >= -256)
			{
				// WriteByte keeps only the low 8 bits, so -200 is written as FF 38.
				this.WriteByte(byte.MaxValue);
				this.WriteByte(value);
			}
			else if (value >= 0 && value <= ushort.MaxValue)
			{
				this.WriteByte(2);
				this.writer.Write((ushort)value);
			}
			else if (value < 0 && value >= -65536)
			{
				this.WriteByte(254);
				// The cast keeps the 16-bit two's complement pattern, which the reader turns back
				// by subtracting 0x10000.
				this.writer.Write((ushort)value);
			}
			else if (value >= 0 && value <= Int24MaxValue)
			{
				this.WriteByte(3);
				this.WriteByte((value & 0xFF));
				this.WriteByte((value >> 8 & 0xFF));
				this.WriteByte((value >> 16 & 0xFF));
			}
			else if (value < 0 && value >= -16777216)
			{
				this.WriteByte(253);
				this.WriteByte((value & 0xFF));
				this.WriteByte((value >> 8 & 0xFF));
				this.WriteByte((value >> 16 & 0xFF));
			}
			else if (value >= 0)
			{
				this.WriteByte(4);
				this.writer.Write(value);
			}
			else
			{
				this.WriteByte(252);
				this.writer.Write(value);
			}
		}
		/// <summary>
		/// Truncates to the low 8 bits; the negative branches of WriteLong depend on this.
		/// </summary>
		private void WriteByte(int n)
		{
			this.writer.Write((byte)n);
		}
		private void WriteByte(char c)
		{
			this.writer.Write((byte)c);
		}

		/// <summary>
		/// Walks the base-class chain, stopping before object and ignoring interfaces. A match
		/// found on a base type is cached under the derived type so the next lookup hits directly.
		/// </summary>
		private IRubyValueConverter? GetConverter(Type type)
		{
			for (var t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				var marshal = this.converters.GetValueOrDefault(t);
				if (marshal != null)
				{
					if (t != type)
						this.converters[type] = marshal;

					return marshal;
				}
			}

			return null;
		}
	}
}
