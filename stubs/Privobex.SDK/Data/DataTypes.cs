// Stand-in for the maker's SDK: Privobex.Data value types, parameters and attributes (written from their callers in src/).
using System.Collections;
using System.Data;
using System.Data.Common;
using Microsoft.Data.SqlClient.Server;

namespace Privobex.Data;

/// <summary>How a command's results are read. The callers use several names for a reader over one or more result sets.</summary>
public enum DatabaseCommandReturnType
{
    NoResult,
    DataReader,
    Reader = DataReader,
    Auto = DataReader,
    DataSet = DataReader,
    MultiResult = DataReader,
    MultipleResults = DataReader,
    MultipleResultSets = DataReader
}

/// <summary>A Y/N flag, stored as char(1) 'Y'/'N' on SQL Server and as boolean on PostgreSQL.</summary>
public readonly struct YNIndicator : IEquatable<YNIndicator>
{
    private readonly bool value;
    private YNIndicator(bool value) => this.value = value;

    public static YNIndicator Yes => new(true);
    public static YNIndicator No => new(false);
    public static YNIndicator True => new(true);

    public static implicit operator bool(YNIndicator yn) => yn.value;
    public static implicit operator YNIndicator(bool value) => new(value);
    public static explicit operator string(YNIndicator yn) => yn.ToString();
    public static explicit operator YNIndicator(string value)
    {
        var result = default(YNIndicator);
        return TryParse(value, ref result) ? result : throw new FormatException($"\"{value}\" is not a Y/N indicator.");
    }

    public static bool TryParse(ReadOnlySpan<char> s, ref YNIndicator result)
    {
        s = s.Trim();
        if (s.Equals("Y", StringComparison.OrdinalIgnoreCase) || s.Equals("true", StringComparison.OrdinalIgnoreCase))
            result = Yes;
        else if (s.Equals("N", StringComparison.OrdinalIgnoreCase) || s.Equals("false", StringComparison.OrdinalIgnoreCase))
            result = No;
        else
            return false;
        return true;
    }

    public static bool operator ==(YNIndicator a, YNIndicator b) => a.value == b.value;
    public static bool operator !=(YNIndicator a, YNIndicator b) => a.value != b.value;
    public bool Equals(YNIndicator other) => this.value == other.value;
    public override bool Equals(object? obj) => obj is YNIndicator other && this.Equals(other);
    public override int GetHashCode() => this.value.GetHashCode();
    public override string ToString() => this.value ? "Y" : "N";
}

/// <summary>A row of a table-valued parameter.</summary>
public interface ITableValuedInput
{
    SqlDataRecord ToSqlDataRecord();
}

public static class TableValuedInputExtensions
{
    /// <summary>Wraps one table-valued row as a one-row list.</summary>
    public static List<T> DbCreateList<T>(this T row) where T : ITableValuedInput => [row];
}

/// <summary>One stored-procedure parameter.</summary>
public sealed class GenericDbParameter
{
    public GenericDbParameter(string name, DbType dbType, int size, ParameterDirection direction, object? value)
    {
        this.Name = name;
        this.DbType = dbType;
        this.Size = size;
        this.Direction = direction;
        this.Value = value;
    }
    /// <summary>A table-valued parameter; <paramref name="table"/> holds the rows (ITableValuedInput or SqlDataRecord) or is null.</summary>
    public GenericDbParameter(string name, IEnumerable? table)
    {
        this.Name = name;
        this.DbType = DbType.Object;
        this.Size = -1;
        this.Direction = ParameterDirection.Input;
        this.Value = table;
        this.Structured = true;
    }

    public string Name { get; }
    public DbType DbType { get; }
    public int Size { get; }
    public ParameterDirection Direction { get; }
    public object? Value { get; set; }
    public bool Structured { get; }
    public override string ToString() => this.Name;
}

/// <summary>A prepared command built by a context's CreateCommand.</summary>
public interface IGenericDbCommand : IDisposable, IAsyncDisposable
{
    string Name { get; }
    DbConnection Connection { get; set; }
    DbTransaction? Transaction { get; set; }
    void Cancel();
    /// <summary>Copies output values into the Output/InputOutput entries of <paramref name="args"/>; call after the reader is read.</summary>
    void CopyOutputValues(ReadOnlySpan<GenericDbParameter> args);
    IGenericDbReader ExecuteReader();
    Task<IGenericDbReader> ExecuteReaderAsync(CancellationToken cancellationToken = default);
}

/// <summary>Reads the result sets of a command.</summary>
public interface IGenericDbReader : IDisposable, IAsyncDisposable
{
    int FieldCount { get; }
    string GetName(int ordinal);
    bool IsDBNull(int ordinal);
    object GetValue(int ordinal);
    YNIndicator GetYNIndicator(int ordinal);
    bool Read();
    Task<bool> ReadAsync(CancellationToken cancellationToken = default);
    bool NextResult();
    Task<bool> NextResultAsync(CancellationToken cancellationToken = default);
}

public class GenericDbReader<TReader> : IGenericDbReader where TReader : DbDataReader
{
    public GenericDbReader(TReader reader) => this.Reader = reader;

    protected TReader Reader { get; }

    public int FieldCount => this.Reader.FieldCount;
    public string GetName(int ordinal) => this.Reader.GetName(ordinal);
    public bool IsDBNull(int ordinal) => this.Reader.IsDBNull(ordinal);
    public object GetValue(int ordinal) => this.Reader.GetValue(ordinal);
    /// <summary>Reads 'Y'/'N' text or a boolean.</summary>
    public virtual YNIndicator GetYNIndicator(int ordinal) => this.Reader.GetValue(ordinal) switch
    {
        bool b => b,
        var v => (YNIndicator)Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)!
    };
    public bool Read() => this.Reader.Read();
    public Task<bool> ReadAsync(CancellationToken cancellationToken = default) => this.Reader.ReadAsync(cancellationToken);
    public bool NextResult() => this.Reader.NextResult();
    public Task<bool> NextResultAsync(CancellationToken cancellationToken = default) => this.Reader.NextResultAsync(cancellationToken);
    public void Dispose() => this.Reader.Dispose();
    public ValueTask DisposeAsync() => this.Reader.DisposeAsync();
}

/// <summary>The open results of <see cref="DatabaseContext.Execute"/>: read with ReadAndAdvance, then copy the output values.</summary>
public interface IDbDataResult : IDisposable, IAsyncDisposable
{
    void CopyOutputValues(GenericDbParameter[] args);
}

/// <summary>Marks a class of code values kept in the database.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class DbDataDomainAttribute : Attribute;

/// <summary>Marks a container of several result sets and describes each set.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class CompiledOperation : Attribute
{
    public enum ResultCardinality { Many, One }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class Resultset(Type rowType) : Attribute
    {
        public Type RowType { get; } = rowType;
        public ResultCardinality ResultMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class Resultset2(Type rowType) : Attribute
    {
        public Type RowType { get; } = rowType;
    }
}
