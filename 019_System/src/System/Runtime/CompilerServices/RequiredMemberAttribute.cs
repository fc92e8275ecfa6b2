namespace System.Runtime.CompilerServices;

#pragma warning disable

/// <summary>Specifies that a type has required members or that a member is required.</summary>
[global::System.AttributeUsage(global::System.AttributeTargets.Class | global::System.AttributeTargets.Field | global::System.AttributeTargets.Property | global::System.AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal sealed class RequiredMemberAttribute : global::System.Attribute
{
    /// <summary>Initializes the attribute.</summary>
    public RequiredMemberAttribute()
    {
    }
}
