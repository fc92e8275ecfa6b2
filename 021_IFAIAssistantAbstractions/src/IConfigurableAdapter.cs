namespace IF.AI.Assistant.Abstractions;

/// <summary>
/// Interface for adapters that support runtime configuration.
/// </summary>
public interface IConfigurableAdapter
{
	/// <summary>
	/// Gets the configuration options supported by this adapter.
	/// </summary>
	IReadOnlyList<ConfigurationOption> GetConfigurationOptions();
}
