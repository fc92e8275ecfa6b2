using IF.AI.Assistant.Abstractions.FileSystem;

namespace IF.AI.Assistant.Abstractions;

/// <summary>
/// Mind: user-scoped panel of trains.
/// Lifetime: per-application-session.
/// One instance per (user, application session).
/// </summary>
public interface IAssistantMind : IDisposable
{
	/// <summary>
	/// User identifier (matches IMemoryResolver.CurrentSubject).
	/// </summary>
	string UserId { get; }

	#region Train lifecycle

	/// <summary>
	/// All currently live trains for this user. Read-only snapshot.
	/// </summary>
	IReadOnlyList<IAssistant> Trains { get; }

	/// <summary>
	/// Spawn a new train brain (synchronous). Applies user profile to
	/// system-prompt generation. Does NOT register Mind level tools
	/// (spawn_train etc.) automatically; those are registered via
	/// <see cref="MindLevelTools"/> for backends that want them.
	/// </summary>
	IAssistant SpawnTrain(UnifiedWorkspace workspace);

	/// <summary>
	/// Spawn a new train brain asynchronously. For cross-project workspace
	/// switching where use-case prompt must be rebuilt.
	/// </summary>
	Task<IAssistant> SpawnTrainAsync(UnifiedWorkspace workspace, CancellationToken cancellationToken = default);

	/// <summary>
	/// Close a train brain. Removes it from <see cref="Trains"/> and fires
	/// TrainClosed. No-op if the train is not in this Mind.
	/// </summary>
	void CloseTrain(IAssistant train);

	/// <summary>
	/// Lookup a train by id. Null if not found.
	/// </summary>
	IAssistant? GetTrain(string trainId);

	#endregion

	#region Catalog snapshot

	/// <summary>
	/// Snapshot of the catalog grouped by category — BGGs (build tools / libraries), compilers / languages, active trains, conceptual workspace conventions.
	/// Refresh on demand via a Mind-level 'catalog' tool.
	/// </summary>
	IReadOnlyList<TrainCatalogEntry> Catalog { get; }

	#endregion

	#region Mind-level tools

	/// <summary>
	/// Mind-level ITool instances registered automatically with every
	/// spawned train's ToolRegistry. Read-only.
	///
	/// Names: spawn_train, close_train, set_train_name,
	/// get_mind_catalog, get_current_workspace.
	/// </summary>
	IReadOnlyList<ITool> MindLevelTools { get; }

	#endregion

	#region Events

	/// <summary>Fires synchronously inside SpawnTrain after the train is in Trains.</summary>
	event EventHandler<TrainEventArgs>? TrainSpawned;

	/// <summary>Fires synchronously inside CloseTrain after the train is removed.</summary>
	event EventHandler<TrainEventArgs>? TrainClosed;

	/// <summary>Fires whenever the catalog snapshot is refreshed.</summary>
	event EventHandler? CatalogChanged;

	#endregion
}
