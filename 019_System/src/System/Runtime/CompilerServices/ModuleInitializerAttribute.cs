namespace System.Runtime.CompilerServices;

#pragma warning disable

/// <summary>Used to indicate to the compiler that a method should be called in its containing module's initializer.</summary>
[global::System.AttributeUsage(global::System.AttributeTargets.Method, Inherited = false)]
[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal sealed class ModuleInitializerAttribute : global::System.Attribute
{
    /// <summary>Initializes the attribute.</summary>
    public ModuleInitializerAttribute()
    {
    }
}
