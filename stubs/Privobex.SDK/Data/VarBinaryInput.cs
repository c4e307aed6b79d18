// Stand-in for the maker's SDK: Privobex.Data.VarBinaryInput (written from its callers in src/).
namespace Privobex.Data
{
    /// <summary>A varbinary(max) argument. Wrappers default it to null, so it is a class.</summary>
    public sealed class VarBinaryInput
    {
        private readonly byte[] bytes;
        public VarBinaryInput(byte[] bytes) => this.bytes = bytes;
        public static implicit operator VarBinaryInput?(byte[]? bytes) => bytes is null ? null : new(bytes);
        internal byte[] Bytes => this.bytes;
    }
}

namespace Privobex
{
    public static class VarBinaryInputExtensions
    {
        /// <summary>The value to bind: the bytes, or null for a null input. An extension, so a null input works; it lives in
        /// the root namespace because the parameter factories call it from files that do not import Privobex.Data.</summary>
        public static object? ToSqlValue(this Data.VarBinaryInput? input) => input?.Bytes;
    }
}
