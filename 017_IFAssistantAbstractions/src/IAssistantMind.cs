using IF.Assistant.Abstractions.FileSystem;

namespace IF.Assistant.Abstractions;

/// <summary>
/// The mind that hosts N trains over a shared cognition layer.
/// The mind owns train lifecycle (spawn/close) and exposes the per-mind catalog.
/// </summary>
public interface IAssistantMind : IDisposable
{
    /// <summary>The user id this mind is anchored to.</summary>
    string UserId { get; }

    /// <summary>
    /// All live trains, in spawn order.
    /// </summary>
    IReadOnlyList<IAssistant> Trains { get; }

    /// <summary>
    /// Spawn a train anchored to the supplied workspace.
    /// Returns the new train.
    /// </summary>
    IAssistant SpawnTrain(UnifiedWorkspace workspace);

    /// <summary>
    /// Close a train.
    /// </summary>
    void CloseTrain(IAssistant train);

    /// <summary>Resolve a train by id.</summary>
    IAssistant? GetTrain(string trainId);

    /// <summary>
    /// Library of built-in trains currently available for spawn.
    /// </summary>
    IReadOnlyList<TrainCatalogEntry> Catalog { get; }

    /// <summary>
    /// Tools that are mind-level rather than per-train.
    /// </summary>
    IReadOnlyList<ITool> MindLevelTools { get; }

    /// <summary>
    /// TrainSpawned and TrainClosed pair with SpawnTrain and CloseTrain. CatalogChanged carries no
    /// data, so listeners re-read Catalog. Trains is in spawn order; find a train with GetTrain by
    /// id rather than by list position.
    /// </summary>
    event EventHandler<TrainEventArgs>? TrainSpawned;
    event EventHandler<TrainEventArgs>? TrainClosed;
    event EventHandler? CatalogChanged;
}
