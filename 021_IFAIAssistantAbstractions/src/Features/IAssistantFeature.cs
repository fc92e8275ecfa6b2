namespace IF.AI.Assistant.Abstractions.Features;

/// <summary>
/// An optional feature plugged into the assistant.
/// </summary>
public interface IAssistantFeature : IAsyncDisposable
{
	/// <summary>Feature name.</summary>
	string Name { get; }

	/// <summary>True when the feature is enabled.</summary>
	bool IsEnabled { get; }

	/// <summary>Initializes the feature.</summary>
	Task InitializeAsync(IServiceProvider services);
}
