namespace IF.AI.Assistant.Abstractions.Memory;

/// <summary>
/// Resolves remembered facts and preferences.
/// </summary>
public interface IMemoryResolver
{
	/// <summary>Resolves facts on a topic.</summary>
	IReadOnlyList<ResolvedFact> Resolve(string topic);

	/// <summary>Returns a preference value.</summary>
	string? GetPreference(string key);

	/// <summary>Exports all memory.</summary>
	Task<MemorySnapshot> ExportAllAsync(CancellationToken ct = default);
}
