namespace System.Runtime.CompilerServices
{
	// What the compiler looks for to enable the [InterpolatedStringHandler] attribute
	// on interpolated string handler types.
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
	[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
	internal sealed class InterpolatedStringHandlerAttribute : Attribute
	{
	}

	/// <summary>
	/// For building the code generated for a <c>module</c> enabling [ModuleInitializer].
	///
	/// A module initializer is a special method the compiler associates with a module,
	/// and runs before any other code in the module (including field initializers,
	/// static constructors of other types defined in the same module, or callers).
	///
	/// This is useful in advanced scenarios in which developers need to execute special
	/// code at the module-boundary (i.e. without any user control over when this is executed),
	/// allowing them to alter the global state of their own module (i.e. other code in the same module),
	/// or other modules in the same assembly if marked internal and InternalsVisibleTo is used.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, Inherited = false)]
	[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
	internal sealed class ModuleInitializerAttribute : Attribute
	{
	}

	// The compiler uses this attribute to mark types and members that declare required members.
	[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
	internal sealed class RequiredMemberAttribute : Attribute
	{
	}

	// The compiler uses this attribute to mark ref readonly parameters.
	[AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
	[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
	[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
	internal sealed class RequiresLocationAttribute : Attribute
	{
	}
}

namespace System.Diagnostics.CodeAnalysis
{
	/// <summary>Specifies that null is allowed as an input even if the corresponding type disallows it.</summary>
	[ExcludeFromCodeCoverage]
	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Field | AttributeTargets.Property, Inherited = false)]
	internal sealed class AllowNullAttribute : Attribute
	{
	}

	/// <summary>Specifies that null is disallowed as an input even if the corresponding type allows it.</summary>
	[ExcludeFromCodeCoverage]
	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Field | AttributeTargets.Property, Inherited = false)]
	internal sealed class DisallowNullAttribute : Attribute
	{
	}

	/// <summary>Specifies that an output may be null even if the corresponding type disallows it.</summary>
	[ExcludeFromCodeCoverage]
	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue | AttributeTargets.Field, Inherited = false)]
	internal sealed class MaybeNullAttribute : Attribute
	{
	}

	/// <summary>Specifies that an output will not be null even if the corresponding type allows it.</summary>
	[ExcludeFromCodeCoverage]
	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue | AttributeTargets.Field, Inherited = false)]
	internal sealed class NotNullAttribute : Attribute
	{
	}

	/// <summary>Specifies that the method will not return if the associated Boolean parameter is passed the specified value.</summary>
	[AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
	[ExcludeFromCodeCoverage]
	internal sealed class DoesNotReturnIfAttribute : Attribute
	{
		/// <summary>Initializes the attribute with the specified parameter value.</summary>
		/// <param name="parameterValue">The condition parameter value. Code after the method will be considered unreachable by diagnostics if the argument to the associated parameter matches this value.</param>
		public DoesNotReturnIfAttribute(bool parameterValue) => ParameterValue = parameterValue;

		/// <summary>Gets the condition parameter value.</summary>
		public bool ParameterValue { get; }
	}

	/// <summary>Specifies that this constructor sets all required members of the current type.</summary>
	[ExcludeFromCodeCoverage]
	[AttributeUsage(AttributeTargets.Constructor, AllowMultiple = false, Inherited = false)]
	internal sealed class SetsRequiredMembersAttribute : Attribute
	{
	}

	/// <summary>
	/// Specifies that an output is not null even if the corresponding type allows it. Specifies that an input argument was not null when the call returns.
	/// </summary>
	[ExcludeFromCodeCoverage]
	[AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
	internal sealed class NotNullWhenAttribute : Attribute
	{
		/// <summary>
		/// Initializes the attribute with the specified return value condition.
		/// </summary>
		/// <param name="returnValue">
		/// The return value condition. If the method returns this value, the associated parameter will not be null.
		/// </param>
		public NotNullWhenAttribute(bool returnValue) => ReturnValue = returnValue;

		/// <summary>Gets the return value condition. If the method returns this value, the associated parameter will not be null.</summary>
		public bool ReturnValue { get; }
	}

	/// <summary>
	/// Applied to a method that will never return under any circumstance.
	/// </summary>
	[ExcludeFromCodeCoverage]
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
	internal sealed class DoesNotReturnAttribute : Attribute
	{
	}

	/// <summary>Specifies that an output is maybe null even if the corresponding type disallows it. Specifies that an input argument was null when the call returns.</summary>
	[ExcludeFromCodeCoverage]
	[AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
	internal sealed class MaybeNullWhenAttribute : Attribute
	{
		/// <summary>Initializes the attribute with the specified return value condition.</summary>
		/// <param name="returnValue">
		/// The return value condition. If the method returns this value, the associated parameter may be null.
		/// </param>
		public MaybeNullWhenAttribute(bool returnValue) => ReturnValue = returnValue;

		/// <summary>Gets the return value condition. If the method returns this value, the associated parameter may be null.</summary>
		public bool ReturnValue { get; }
	}

	/// <summary>Specifies that the output will be non-null if the named parameter is non-null</summary>
	[ExcludeFromCodeCoverage]
	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue, AllowMultiple = true, Inherited = false)]
	internal sealed class NotNullIfNotNullAttribute : Attribute
	{
		/// <summary>Initializes the attribute with the associated parameter name.</summary>
		/// <param name="parameterName">
		/// The associated parameter name.  The output will be non-null if the argument to the parameter specified is non-null.
		/// </param>
		public NotNullIfNotNullAttribute(string parameterName) => ParameterName = parameterName;

		/// <summary>Gets the associated parameter name.</summary>
		public string ParameterName { get; }
	}

	/// <summary>Specifies that a by-ref value may escape the scope it would otherwise be limited to.</summary>
	[ExcludeFromCodeCoverage]
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
	internal sealed class UnscopedRefAttribute : Attribute
	{
	}
}
