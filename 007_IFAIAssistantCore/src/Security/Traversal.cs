using IF.AI.Assistant.Core.Localization;

namespace IF.AI.Assistant.Core.Security;

/// <summary>Caps for the localization traversal (depth, file count, bytes and work time).</summary>
public sealed class TraversalOptions
{
    public int MaxDepth { get; set; } = 2;

    public int MaxFiles { get; set; } = 16;

    public long MaxFileBytes { get; set; } = 64 * 1024;

    public long MaxTotalBytes { get; set; } = 256 * 1024;

    public TimeSpan WorkTimeBudget { get; set; } = TimeSpan.FromSeconds(2);
}

/// <summary>What the traversal inlined: the entry plus followed files, their hash and whether a cap cut it short.</summary>
public sealed class TraversalResult
{
    public string InlinedContent { get; init; } = "";

    public IReadOnlyList<FollowedFile> FollowedFiles { get; init; } = [];

    public bool AnyFollowed => FollowedFiles.Count > 0;

    public bool Truncated { get; init; }

    public string ContentHash { get; init; } = "";
}
