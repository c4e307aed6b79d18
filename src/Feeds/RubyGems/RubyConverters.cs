using System.Collections;
using System.Collections.Concurrent;

namespace Privobex.AlreFen.Feeds.RubyGems;

/// <summary>
/// Base for all Ruby marshal converters; a converter is matched either by ManagedType when writing
/// or by ClassName when reading.
/// </summary>
internal interface IRubyValueConverter
{
    /// <summary>
    /// Gets the managed type that this converter is designed for.
    /// </summary>
    Type ManagedType { get; }
    /// <summary>
    /// Gets the Ruby class name that for which this converter is designed.
    /// </summary>
    string ClassName { get; }
}

/// <summary>
/// Implemented by converters that can convert Managed objects to or from RubyDump byte arrays.
/// </summary>
internal interface IRubyRawDumpConverter : IRubyValueConverter
{
    /// <summary>
    /// Dumps the specified managed object instance to raw data to be written to a marshal stream.
    /// </summary>
    /// <param name="value">Managed object to dump to the stream.</param>
    /// <param name="variables">Dictionary of Ruby variables that is currently being read from or written.</param>
    byte[] DumpRaw(object value, IDictionary<string, object> variables);
    /// <summary>
    /// Loads Ruby data from a marshal stream into a managed object instance.
    /// </summary>
    /// <param name="data">RubyDump data from marshal stream.</param>
    /// <param name="variables">Dictionary of Ruby variables that is currently being read from or written.</param>
    /// <returns>Managed object instance.</returns>
    /// <remarks>
    /// This method is only called when <c>IRUBY_RAW_BEGIN</c> is read from the marshal stream.
    /// </remarks>
    object LoadRaw(byte[] data, IReadOnlyDictionary<string, object> variables);
}
/// <summary>
/// Implemented by converters that can convert Managed objects to or from Ruby Objects.
/// </summary>
internal interface IRubyObjectConverter : IRubyValueConverter
{
    /// <summary>
    /// Writes the specified managed object instance to the writer.
    /// </summary>
    /// <param name="value">Managed object to write to the stream.</param>
    /// <param name="variables">Dictionary of Ruby variables that is currently being read from or written.</param>
    void Write(object value, IDictionary<string, object> variables);
    /// <summary>
    /// Reads Ruby data from a marshal stream as managed object instance.
    /// </summary>
    /// <param name="variables">Dictionary of Ruby variables that is currently being read from or written.</param>
    /// <returns>Managed object instance.</returns>
    object Read(IReadOnlyDictionary<string, object> variables);
}
/// <summary>
/// Implemented by converters that can convert Managed objects to or from Ruby Dump objects.
/// </summary>
internal interface IRubyDumpConverter : IRubyValueConverter
{
    /// <summary>
    /// Dumps the specified managed object instance to a RubyDump object to be written to a marshal stream.
    /// </summary>
    /// <param name="value">Managed object to dump to the stream.</param>
    /// <param name="variables">Dictionary of Ruby variables that is currently being read from or written.</param>
    object Dump(object value, IDictionary<string, object> variables);
    /// <summary>
    /// Loads Ruby data from a marshal stream into a managed object instance.
    /// </summary>
    /// <param name="obj">Ruby object from the marshal stream to load into the managed object.</param>
    /// <param name="variables">Dictionary of Ruby variables that is currently being read from or written.</param>
    object Load(object obj, IReadOnlyDictionary<string, object> variables);
}

/// <summary>
/// Only two kinds exist; a value outside these cannot be represented and needs a new member.
/// </summary>
public enum RubyGemDependencyType
{
    Runtime,
    Development
}
