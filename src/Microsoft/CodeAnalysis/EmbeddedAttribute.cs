using System;

namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// This attribute can be applied to any reference assembly to embed it directly into the
    /// consuming assembly rather than taking the assembly as a traditional reference.
    /// </summary>
    /// <remarks>
    /// This allows library code to be added to language assemblies to provide features such as
    /// shared VB/C# trivia, syntax tree equality, etc., without modifying the public compiler API
    /// or deploying additional files.
    /// </remarks>
    [AttributeUsage(AttributeTargets.All)]
    internal sealed class EmbeddedAttribute : Attribute
    {
    }
}
