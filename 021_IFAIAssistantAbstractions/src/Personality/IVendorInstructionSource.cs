/*
 * Declares an import keyed by a workspace path whose result is nullable.
 */
namespace IF.AI.Assistant.Abstractions.Personality;

public interface IVendorInstructionSource
{
    VendorImportResult? TryImport(string workspacePath);
}
