/*
 * Saves and restores the current hat id as a one-property JSON file at a fixed path under the
 * working directory's workspace folder. Each save overwrites the file.
 */
using System.Text.Json;
using IF.AI.Assistant.Abstractions.FileSystem;
using IF.AI.Assistant.Abstractions.Roles;

namespace IF.AI.Assistant.Core.Roles;

/// <summary>
/// Keeps the worn hat id in a small JSON file (<c>{"hatId":"coder"}</c>) inside the workspace path of a working directory.
/// </summary>
public sealed class FileHatStatePersister : IHatStatePersister
{
    private readonly string _path;

    public FileHatStatePersister(IWorkingDirectory workingDirectory, string fileName)
    {
        _path = Path.Combine(workingDirectory.WorkspacePath, fileName);
    }

    public async Task SaveCurrentHatAsync(string hatId, CancellationToken ct = default)
    {
        // The folder is created first so that the first save in a fresh workspace does not fail.
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        await File.WriteAllTextAsync(_path, JsonSerializer.Serialize(new HatState(hatId)), ct).ConfigureAwait(false);
    }

    public async Task<string?> LoadCurrentHatAsync(CancellationToken ct = default)
    {
        // A missing file means no hat was saved, which is reported as null.
        if (!File.Exists(_path))
            return null;
        var json = await File.ReadAllTextAsync(_path, ct).ConfigureAwait(false);
        return JsonSerializer.Deserialize<HatState>(json)?.HatId;
    }

    private sealed record HatState(string? HatId);
}
