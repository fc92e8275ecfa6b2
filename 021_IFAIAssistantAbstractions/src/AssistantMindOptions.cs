namespace IF.AI.Assistant.Abstractions;

/// <summary>
/// Configuration for the per-workspace resident-service model: how many workspace
/// service sets stay warm, for how long, and how background training is bounded.
/// Defaults are conservative.
/// </summary>
public sealed record AssistantMindOptions
{
	/// <summary>Initializes a new instance of the <see cref="AssistantMindOptions"/> class.</summary>
	public AssistantMindOptions()
	{
	}

	/// <summary>Initializes a new instance of the <see cref="AssistantMindOptions"/> class as a copy of <paramref name="original"/>.</summary>
	private AssistantMindOptions(AssistantMindOptions original)
	{
		// This copy constructor replaces the one the compiler would generate for the record, so a
		// with-expression copies only the properties assigned here. A property added to the record
		// but not listed here keeps its initializer default in the copy. For example, a copy of an
		// instance with MaxSpawnedTrains = 2 would come back as 8 if that assignment were missing.
		MaxResidentWorkspaceServices = original.MaxResidentWorkspaceServices;
		WorkspaceServiceIdleEviction = original.WorkspaceServiceIdleEviction;
		WorkspaceMergeTrigger = original.WorkspaceMergeTrigger;
		MaxConcurrentBackgroundTrains = original.MaxConcurrentBackgroundTrains;
		MaxSpawnedTrains = original.MaxSpawnedTrains;
	}

	/// <summary>Gets the maximum number of workspace service sets kept warm at once (default 20).</summary>
	public int MaxResidentWorkspaceServices { get; init; } = 20;

	/// <summary>Gets how long a workspace must be continuously idle before its service set may be evicted on its own, independent of the cap (default 1 hour).</summary>
	public TimeSpan WorkspaceServiceIdleEviction { get; init; } = TimeSpan.FromHours(1);

	/// <summary>Gets the number of pending per-workspace-binding deltas that, unflushed, would force a learn for that workspace (default 3).</summary>
	public int WorkspaceMergeTrigger { get; init; } = 3;

	/// <summary>Gets the default for how many workspaces may train concurrently inside one background-learning pass (default 3).</summary>
	public int MaxConcurrentBackgroundTrains { get; init; } = 3;

	/// <summary>Gets the cap on the direct training work streams in flight per background-learning pass (default 8).</summary>
	public int MaxSpawnedTrains { get; init; } = 8;
}
