namespace IF.AI.Assistant.Abstractions;

/// <summary>
/// Data type for configuration options.
/// </summary>
public enum ConfigurationOptionType
{
	/// <summary>String value.</summary>
	String,

	/// <summary>Integer value.</summary>
	Integer,

	/// <summary>Boolean value.</summary>
	Boolean,

	/// <summary>Enum value (choice from predefined list).</summary>
	Enum,
}
