namespace System.Diagnostics.CodeAnalysis;

#pragma warning disable

/// <summary>Specifies that when a method returns <see cref="ReturnValue"/>, the parameter may be <see langword="null"/> even if the corresponding type disallows it.</summary>
[global::System.AttributeUsage(global::System.AttributeTargets.Parameter, Inherited = false)]
[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal sealed class MaybeNullWhenAttribute : global::System.Attribute
{
    /// <summary>Initializes the attribute with the specified return value condition.</summary>
    /// <param name="returnValue">
    /// The return value condition. If the method returns this value, the associated parameter may be <see langword="null"/>.
    /// </param>
    public MaybeNullWhenAttribute(bool returnValue) =>
        ReturnValue = returnValue;

    /// <summary>Gets the return value condition.</summary>
    /// <value>
    /// The return value condition. If the method returns this value, the associated parameter may be <see langword="null"/>.
    /// </value>
    public bool ReturnValue { get; }
}
