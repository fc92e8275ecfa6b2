namespace System.Diagnostics.CodeAnalysis;

#pragma warning disable

/// <summary>Specifies that a <see langword="ref"/> or <see langword="out"/> parameter is not scoped.</summary>
/// <remarks>
/// <para>
/// A <see langword="ref"/> or <see langword="out"/> parameter may be designated as an
/// <see href="https://github.com/dotnet/csharplang/blob/main/proposals/csharp-11.0/scoped-ref.md">unscoped ref</see>
/// with the <see cref="UnscopedRefAttribute"/>. An <c>unscoped ref</c> parameter cannot hold values that have ref semantics only, such
/// as a <see cref="Span{T}"/>. This is equivalent to the C# <see langword="scoped"/>.
/// </para>
/// <para>
/// The <see cref="UnscopedRefAttribute"/> may also be applied to a struct instance via the target
/// <see cref="AttributeTargets.Method"/>, which designates that the instance is an
/// <see href="https://github.com/dotnet/csharplang/blob/main/proposals/csharp-11.0/scoped-ref.md#auto-default-structs">auto-default</see>
/// struct, and to a property via the target <see cref="AttributeTargets.Property"/>, which designates that both the getter and accessor
/// are <see langword="unscoped ref"/>.
/// </para>
/// </remarks>
[global::System.AttributeUsage(global::System.AttributeTargets.Method | global::System.AttributeTargets.Parameter | global::System.AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal sealed class UnscopedRefAttribute : global::System.Attribute
{
    /// <summary>Initializes a new instance of the <see cref="UnscopedRefAttribute"/>.</summary>
    public UnscopedRefAttribute()
    {
    }
}
