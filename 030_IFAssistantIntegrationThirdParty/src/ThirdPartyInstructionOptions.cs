using System.Collections.Generic;

namespace IF.Assistant.Integration.ThirdParty;

/// <summary>
/// Options for the third-party-instructions pass: where to look for vendor instruction files
/// (workspace-relative paths), and the per-file byte cap.
/// </summary>
public sealed class ThirdPartyInstructionOptions
{
    /// <summary>Default per-file byte cap of 16 KiB.</summary>
    public int MaxBytes { get; set; } = 16 * 1024;

    /// <summary>
    /// Workspace-relative paths to check, in priority order. The first existing file wins.
    /// </summary>
    public IList<string> AllowedFiles { get; } = new List<string>
    {
        "CLAUDE.md",
        "GEMINI.md",
        ".cursorrules",
        ".github/copilot-instructions.md",
        "AGENTS.md",
    };
}
