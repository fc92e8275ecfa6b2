namespace System.Diagnostics.CodeAnalysis;

#pragma warning disable

/// <summary>Indicates that certain members on a specified <see cref="global::System.Type"/> are set directly by a compiler.</summary>
[global::System.AttributeUsage(global::System.AttributeTargets.Constructor, AllowMultiple = false, Inherited = false)]
[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal sealed class SetsRequiredMembersAttribute : global::System.Attribute
{
    /// <summary>Initializes the attribute.</summary>
    public SetsRequiredMembersAttribute()
    {
    }
}
