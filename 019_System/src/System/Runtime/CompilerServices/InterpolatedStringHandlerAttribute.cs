namespace System.Runtime.CompilerServices;

#pragma warning disable

/// <summary>Indicates the attributed type is to be used as an interpolated string handler.</summary>
[global::System.AttributeUsage(global::System.AttributeTargets.Class | global::System.AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal sealed class InterpolatedStringHandlerAttribute : global::System.Attribute
{
    /// <summary>Initializes the attribute.</summary>
    public InterpolatedStringHandlerAttribute()
    {
    }
}
