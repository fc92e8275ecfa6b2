/*
 * Tests that the vendor instruction source picks an instruction file from a workspace, caps its
 * size, and feeds the personality prompt. The first test shows the order and skipping rules, the
 * second the byte cap, and the third how imported text lands in the built system prompt.
 */
using IF.AI.Assistant.Abstractions.Personality;
using IF.AI.Assistant.Core.Personality;

namespace IF.AI.Assistant.Integration.ThirdParty.Tests;

public class VendorInstructionSourceTests
{
    [Fact]
    public void The_first_allow_listed_non_empty_file_in_the_workspace_is_imported()
    {
        var workspace = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(workspace, ".github"));
        // Whitespace-only content counts as empty, so this file is skipped.
        File.WriteAllText(Path.Combine(workspace, "CLAUDE.md"), "  \n");
        File.WriteAllText(Path.Combine(workspace, ".github", "copilot-instructions.md"), "Use tabs.\n\n");
        File.WriteAllText(Path.Combine(workspace, "AGENTS.md"), "Use spaces.");
        IVendorInstructionSource source = new VendorInstructionSource(new ThirdPartyInstructionOptions());

        var imported = source.TryImport(workspace);

        // The copilot file wins over AGENTS.md, trailing blank lines are trimmed, and the source
        // is reported as a forward-slash relative path.
        Assert.Equal(("Use tabs.", ".github/copilot-instructions.md"), (imported?.Content, imported?.SourceFile));
        // A workspace with none of the files yields null.
        Assert.Null(source.TryImport(Directory.CreateTempSubdirectory().FullName));
    }

    [Fact]
    public void Content_over_the_byte_cap_is_cut_before_a_whole_character_and_marked()
    {
        var workspace = Directory.CreateTempSubdirectory().FullName;
        // In UTF-8 "ab" is 2 bytes and the emoji 4, ending at byte 6; a 5-byte cap cannot hold the
        // emoji, so the cut falls after "ab" and the truncation marker is appended.
        File.WriteAllText(Path.Combine(workspace, "AGENTS.md"), "ab\U0001F600 more");
        var options = new ThirdPartyInstructionOptions { MaxBytes = 5 };

        Assert.Equal("ab\n\n<!-- vendor instructions truncated -->", new VendorInstructionSource(options).TryImport(workspace)?.Content);
    }

    [Fact]
    public void Imported_conventions_reach_the_system_prompt_when_the_workspace_has_no_rules()
    {
        var workspace = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(workspace, "AGENTS.md"), "Use spaces.");
        var imported = new VendorInstructionSource(new ThirdPartyInstructionOptions()).TryImport(workspace)!;

        var prompt = new DefaultPersonalityProvider().BuildSystemPrompt(Persona.Cadence, new PersonalityContext
        {
            ImportedConventions = imported.Content,
            ImportedConventionsSource = imported.SourceFile,
        });

        // Line endings are normalised so the check holds on platforms whose prompt uses CRLF.
        Assert.Contains("## Imported Conventions (AGENTS.md)\n\nUse spaces.", prompt.ReplaceLineEndings("\n"));
    }
}
