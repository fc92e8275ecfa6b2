using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IF.AI.Assistant.Abstractions.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace IF.AI.Assistant.Core.Memory;

/// <summary>
/// Two-level memory resolver that merges workspace-local and user-home memory.
/// Resolution follows these rules:
/// </summary>
/// <remarks>
/// <list type="bullet">
/// <item><description>Facts are ordered by layer and by whether their category is
/// <see cref="MemoryCategory.Decision"/> or <see cref="MemoryCategory.Constraint"/>.</description></item>
/// <item><description>User facts whose key was already resolved are suppressed.</description></item>
/// <item><description>Vault is NEVER merged — it is always handled locally per workspace.</description></item>
/// </list>
/// </remarks>
public sealed class MemoryResolver : IMemoryResolver
{
    private readonly IWorkspaceMemory _workspace;
    private readonly IUserMemory _user;
    private readonly ILogger<MemoryResolver> _logger;

    /// <summary>Initialise the resolver with a workspace and user memory backend.</summary>
    public MemoryResolver(IWorkspaceMemory workspace, IUserMemory user, ILogger<MemoryResolver>? logger = null)
    {
        _workspace = workspace ?? throw new ArgumentNullException(nameof(workspace));
        _user = user ?? throw new ArgumentNullException(nameof(user));
        _logger = logger ?? NullLogger<MemoryResolver>.Instance;
    }

    /// <summary>
    /// Resolve knowledge about a topic, merging workspace and user layers with precedence.
    /// </summary>
    public IReadOnlyList<ResolvedFact> Resolve(string topic)
    {
        // Results are later sorted in place, so insertion order only matters between facts of
        // equal precedence.
        var results = new List<ResolvedFact>();
        // Tracks keys of user-layer facts resolved so far, so that duplicates are
        // suppressed. Comparison is case-insensitive.
        var seenKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // 1. Workspace layer.
        var workspaceMatches = _workspace.Recall(topic);
        foreach (var content in workspaceMatches)
        {
            // Every workspace fact gets the Architecture category, so it is never high priority
            // and always scores 1 in GetPrecedence.
            results.Add(new ResolvedFact
            {
                Content = content,
                Layer = MemoryLayer.Workspace,
                Category = MemoryCategory.Architecture, // Conservative: workspace facts are architectural decisions.
                LearnedAt = DateTimeOffset.MinValue, // Unknown time from this lightweight recall.
                IsCrossWorkspace = false
            });
        }

        // 2. User layer. Skip facts whose key was already resolved.
        var userMatches = _user.Recall(topic);
        foreach (var fact in userMatches)
        {
            // Facts with a null Key are never deduplicated; HashSet.Add returns false for a repeat
            // key, which is what triggers suppression.
            if (fact.Key != null && !seenKeys.Add(fact.Key))
            {
                _logger.LogDebug(
                    "Suppressed user-layer fact with key '{Key}' — already resolved from a higher-precedence layer",
                    fact.Key);
                continue;
            }

            results.Add(new ResolvedFact
            {
                Content = fact.Content,
                Layer = MemoryLayer.User,
                Category = fact.Category,
                LearnedAt = fact.LearnedAt,
                Key = fact.Key,
                IsCrossWorkspace = true
            });
        }

        // 3. Sort by precedence, lowest score first.
        results.Sort((a, b) =>
        {
            var scoreA = GetPrecedence(a);
            var scoreB = GetPrecedence(b);
            // Ascending order: a score of 0 comes first and 3 comes last.
            return scoreA.CompareTo(scoreB);
        });

        return results;
    }

    /// <summary>
    /// Get a specific preference from the user store.
    /// </summary>
    public string? GetPreference(string key)
    {
        var value = _user.GetPreference(key);
        if (value != null)
        {
            return value;
        }

        return null;
    }

    /// <summary>
    /// Export user-global memory together with the discoveries of this workspace.
    /// This is the sovereignty guarantee — users can always export their data.
    /// </summary>
    public async Task<MemorySnapshot> ExportAllAsync(CancellationToken ct = default)
    {
        // The user snapshot supplies everything except the merged fact list and a fresh
        // ExportedAt.
        var userSnapshot = await _user.ExportAsync(ct).ConfigureAwait(false);

        // Workspace discoveries are merged into the user snapshot as cross-workspace facts.
        var mergedFacts = new List<UserFact>(userSnapshot.Facts);

        var discoveries = _workspace.Discoveries;
        // A null Discoveries or null Facts simply exports the user facts unchanged.
        if (discoveries?.Facts is { } discoveredFacts)
        {
            foreach (var fact in discoveredFacts)
            {
                // Each discovery is tagged with this workspace's root path as its Source, with an
                // unknown learned time.
                mergedFacts.Add(new UserFact
                {
                    Content = fact.Content,
                    Category = MemoryCategory.Architecture,
                    LearnedAt = DateTimeOffset.MinValue,
                    Source = _workspace.RootPath
                });
            }
        }

        return new MemorySnapshot
        {
            ExportedAt = DateTimeOffset.UtcNow,
            Profile = userSnapshot.Profile,
            Facts = mergedFacts,
            Workspaces = userSnapshot.Workspaces,
            Consents = userSnapshot.Consents,
            Preferences = userSnapshot.Preferences,
            AuditTrail = userSnapshot.AuditTrail
        };
    }

    /// <summary>
    /// Scores: Session 0; User Decision or Constraint 1; other Workspace 1; Workspace Decision or
    /// Constraint 2; other User 2; any other layer 3. Arms are checked in order, so the guarded
    /// arms must stay above the unguarded ones.
    /// </summary>
    private static int GetPrecedence(ResolvedFact fact)
    {
        var isHighPriority = fact.Category is MemoryCategory.Decision or MemoryCategory.Constraint;
        return fact.Layer switch
        {
            MemoryLayer.Session => 0,
            MemoryLayer.User when isHighPriority => 1,
            MemoryLayer.Workspace when isHighPriority => 2,
            MemoryLayer.Workspace => 1,
            MemoryLayer.User => 2,
            _ => 3
        };
    }
}
