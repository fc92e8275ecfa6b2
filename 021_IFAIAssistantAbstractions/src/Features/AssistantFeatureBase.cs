namespace IF.AI.Assistant.Abstractions.Features;

/// <summary>Base of a feature: enabled until it turns itself off, nothing to dispose by default.</summary>
public abstract class AssistantFeatureBase : IAssistantFeature
{
	public abstract string Name { get; }

	public bool IsEnabled { get; protected set; } = true;

	public virtual Task InitializeAsync(IServiceProvider services) => Task.CompletedTask;

	public virtual ValueTask DisposeAsync() => default;

	/// <summary>Writes a start-up line tagged with the feature's name.</summary>
	protected void Log(string message) => Console.WriteLine($"[{Name}] {message}");
}
