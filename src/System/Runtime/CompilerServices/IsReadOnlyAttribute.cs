using System;

namespace System.Runtime.CompilerServices
{
    // This attribute allows us to define isreadonly without
    // having to add a reference to
    // System.Runtime.dll / netstandard.dll in our compilation.
    [AttributeUsage(AttributeTargets.Method |
        AttributeTargets.Parameter |
        AttributeTargets.Property |
        AttributeTargets.ReturnValue |
        AttributeTargets.Struct |
        AttributeTargets.Class,
        Inherited = false)]
    internal sealed class IsReadOnlyAttribute : Attribute
    {
    }
}
