using System.Collections.Generic;
using IF.AI.Assistant.Abstractions.Personality;

namespace IF.AI.Assistant.Integration.ThirdParty;

/// <summary>
/// Options for the discover-only vendor instruction importer. Inert until an <see cref="IVendorInstructionSource"/>
/// is composed ⇒ activation is an explicit, deliberate act (never auto-fuses a huge codebase source into memory).
/// </summary>
public sealed class ThirdPartyInstructionOptions
{
    /// <summary>
    /// Hard cap on the imported content size in bytes (memory-budget feasibility — content beyond
    /// this cap is truncated).
    /// </summary>
    public int MaxBytes { get; set; } = 16 * 1024;

    /// <summary>
    /// Ordered allow-list of relative files to import (first match = source). Only these well-known
    /// instruction carriers — never an arbitrary recursive scan.
    /// </summary>
    public IList<string> AllowedFiles { get; } = new List<string>
    {
        "CLAUDE.md", "GEMINI.md", ".cursorrules", ".github/copilot-instructions.md", "AGENTS.md",
    };
}
