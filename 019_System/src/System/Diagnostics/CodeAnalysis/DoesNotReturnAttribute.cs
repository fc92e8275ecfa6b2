namespace System.Diagnostics.CodeAnalysis;

#pragma warning disable

/// <summary>Specifies that a method that will never return under any circumstance.</summary>
[global::System.AttributeUsage(global::System.AttributeTargets.Method, Inherited = false)]
[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal sealed class DoesNotReturnAttribute : global::System.Attribute
{
    /// <summary>Initializes the attribute.</summary>
    public DoesNotReturnAttribute()
    {
    }
}
