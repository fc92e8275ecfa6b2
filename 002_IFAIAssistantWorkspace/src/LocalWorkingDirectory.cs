/*
 * Maps each WorkspaceLocation to a folder on the local disk and runs file, directory and JSON
 * operations inside it. Every operation resolves its path through GetPath, which joins the
 * location's base folder with the relative path, normalizes the result and throws when it falls
 * outside that folder. Writes, copies and moves resolve their target through PrepareWrite, which
 * also creates the parent folder. The temp folder sits beside the location folders and is used
 * only by GetTempPath and CleanTempAsync. Most operations run synchronously and return an already
 * completed task; the text, byte and JSON reads and writes use the async File APIs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using IF.AI.Assistant.Abstractions.FileSystem;

namespace IF.AI.Assistant.Workspace;

/// <summary>
/// Working directory on the local disk: the files, cache, data and temp folders of one internal
/// workspace under {root}/workspaces/{id}, and the shared {root}/global folder.
/// </summary>
public sealed class LocalWorkingDirectory : IWorkingDirectory
{
    /// <summary>
    /// Shared by ReadJsonAsync and WriteJsonAsync, so camelCase names written by one are read back
    /// by the other; indentation keeps the files readable.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    /// <summary>
    /// Nothing is created on disk here; folders appear only when a write, GetTempPath or
    /// CreateDirectoryAsync needs them.
    /// </summary>
    public LocalWorkingDirectory(WorkingDirectoryOptions options, string workspaceId)
    {
        RootPath = UnifiedWorkspaceManager.ExpandPath(options.RootPath);
        // Every per-workspace folder (files, cache, data, temp) hangs off this path, while the
        // global folder hangs off RootPath and is shared by all workspace ids.
        WorkspacePath = Path.Combine(RootPath, "workspaces", workspaceId);
    }

    public string RootPath { get; }

    public string WorkspacePath { get; }

    /// <summary>
    /// A relative path that leaves the location's folder, by ".." or through a link, is refused.
    /// </summary>
    public string GetPath(WorkspaceLocation location, string relativePath = "")
    {
        // Any location other than Global, Cache or Data falls through to the files folder.
        var basePath = location switch
        {
            WorkspaceLocation.Global => Path.Combine(RootPath, "global"),
            WorkspaceLocation.Cache => Path.Combine(WorkspacePath, "cache"),
            WorkspaceLocation.Data => Path.Combine(WorkspacePath, "data"),
            _ => Path.Combine(WorkspacePath, "files")
        };
        // GetFullPath collapses ".." segments before the check. For example, Files with
        // "../data/x.json" resolves to {id}/data/x.json, which lies outside {id}/files, so the
        // next line throws. An empty relativePath resolves to the base folder itself.
        var full = Path.GetFullPath(Path.Combine(basePath, relativePath));
        // The containment test is UnifiedWorkspaceManager.IsWithin; the full path is returned only
        // when it reports the path as inside basePath.
        if (!UnifiedWorkspaceManager.IsWithin(full, basePath))
            throw new UnauthorizedAccessException($"Path traversal detected: {relativePath}");
        return full;
    }

    public string GetGlobalPath(string relativePath = "") => GetPath(WorkspaceLocation.Global, relativePath);

    public string GetTempPath(string? fileName = null)
    {
        // CreateDirectory creates the temp folder when it is missing and returns it when it
        // already exists, so the path handed back always has an existing parent.
        var tempDir = Directory.CreateDirectory(Path.Combine(WorkspacePath, "temp")).FullName;
        // Only a name is produced; no file is created. When fileName is null,
        // Path.GetRandomFileName supplies one.
        return Path.Combine(tempDir, fileName ?? Path.GetRandomFileName());
    }

    public Task<string> ReadTextAsync(WorkspaceLocation location, string relativePath, CancellationToken ct = default)
        => File.ReadAllTextAsync(GetPath(location, relativePath), ct);

    public Task<byte[]> ReadBytesAsync(WorkspaceLocation location, string relativePath, CancellationToken ct = default)
        => File.ReadAllBytesAsync(GetPath(location, relativePath), ct);

    public async Task<T> ReadJsonAsync<T>(WorkspaceLocation location, string relativePath, CancellationToken ct = default)
    {
        await using var stream = File.OpenRead(GetPath(location, relativePath));
        // A document that holds only null comes back as null; the ! does not check for it.
        return (await JsonSerializer.DeserializeAsync<T>(stream, JsonOptions, ct))!;
    }

    /// <summary>
    /// WriteAllTextAsync replaces an existing file. Append below creates the file when it is
    /// missing.
    /// </summary>
    public Task WriteTextAsync(WorkspaceLocation location, string relativePath, string content, CancellationToken ct = default)
        => File.WriteAllTextAsync(PrepareWrite(location, relativePath), content, ct);

    public Task WriteBytesAsync(WorkspaceLocation location, string relativePath, byte[] content, CancellationToken ct = default)
        => File.WriteAllBytesAsync(PrepareWrite(location, relativePath), content, ct);

    public Task WriteJsonAsync<T>(WorkspaceLocation location, string relativePath, T value, CancellationToken ct = default)
        => File.WriteAllTextAsync(PrepareWrite(location, relativePath), JsonSerializer.Serialize(value, JsonOptions), ct);

    public Task AppendTextAsync(WorkspaceLocation location, string relativePath, string content, CancellationToken ct = default)
        => File.AppendAllTextAsync(PrepareWrite(location, relativePath), content, ct);

    public Task<bool> DeleteFileAsync(WorkspaceLocation location, string relativePath, CancellationToken ct = default)
    {
        // Returns false, not an exception, when the file is absent. Reaching a path outside the
        // location still throws from GetPath.
        var path = GetPath(location, relativePath);
        if (!File.Exists(path))
            return Task.FromResult(false);
        File.Delete(path);
        return Task.FromResult(true);
    }

    public Task<bool> FileExistsAsync(WorkspaceLocation location, string relativePath, CancellationToken ct = default)
        => Task.FromResult(File.Exists(GetPath(location, relativePath)));

    public Task CopyFileAsync(WorkspaceLocation sourceLocation, string sourcePath, WorkspaceLocation destLocation,
        string destPath, bool overwrite = false, CancellationToken ct = default)
    {
        // With overwrite false, File.Copy throws when the destination exists. The destination's
        // parent folder is created first.
        File.Copy(GetPath(sourceLocation, sourcePath), PrepareWrite(destLocation, destPath), overwrite);
        return Task.CompletedTask;
    }

    public Task MoveFileAsync(WorkspaceLocation sourceLocation, string sourcePath, WorkspaceLocation destLocation,
        string destPath, bool overwrite = false, CancellationToken ct = default)
    {
        // Moves across locations too, for example from Cache to Data, because both ends are
        // resolved separately.
        File.Move(GetPath(sourceLocation, sourcePath), PrepareWrite(destLocation, destPath), overwrite);
        return Task.CompletedTask;
    }

    /// <summary>Paths come back relative to the location, ready to be passed in again.</summary>
    public Task<IReadOnlyList<string>> ListFilesAsync(WorkspaceLocation location, string relativePath = "",
        string pattern = "*", bool recursive = false, CancellationToken ct = default)
    {
        var dir = GetPath(location, relativePath);
        var option = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
        // A missing directory gives an empty list. Paths are made relative to the location's base
        // folder, not to relativePath, so listing "sub" under Files returns entries like
        // "sub/a.txt".
        return Task.FromResult(Relative(location, Directory.Exists(dir) ? Directory.GetFiles(dir, pattern, option) : []));
    }

    public Task<IReadOnlyList<string>> ListDirectoriesAsync(WorkspaceLocation location, string relativePath = "", CancellationToken ct = default)
    {
        var dir = GetPath(location, relativePath);
        return Task.FromResult(Relative(location, Directory.Exists(dir) ? Directory.GetDirectories(dir) : []));
    }

    public Task CreateDirectoryAsync(WorkspaceLocation location, string relativePath, CancellationToken ct = default)
    {
        // Creates missing intermediate folders and does nothing when the folder already exists.
        Directory.CreateDirectory(GetPath(location, relativePath));
        return Task.CompletedTask;
    }

    public Task<bool> DeleteDirectoryAsync(WorkspaceLocation location, string relativePath, bool recursive = true, CancellationToken ct = default)
    {
        var path = GetPath(location, relativePath);
        if (!Directory.Exists(path))
            return Task.FromResult(false);
        // With recursive false, Directory.Delete throws when the folder is not empty.
        Directory.Delete(path, recursive);
        return Task.FromResult(true);
    }

    public Task<bool> DirectoryExistsAsync(WorkspaceLocation location, string relativePath, CancellationToken ct = default)
        => Task.FromResult(Directory.Exists(GetPath(location, relativePath)));

    /// <summary>FileMetadata carries no members yet, so this only confirms the file exists.</summary>
    public Task<FileMetadata> GetFileInfoAsync(WorkspaceLocation location, string relativePath, CancellationToken ct = default)
    {
        var path = GetPath(location, relativePath);
        if (!File.Exists(path))
            throw new FileNotFoundException("File not found", path);
        return Task.FromResult(new FileMetadata());
    }

    public Task<long> GetDirectorySizeAsync(WorkspaceLocation location, string relativePath = "", CancellationToken ct = default)
    {
        var dir = new DirectoryInfo(GetPath(location, relativePath));
        // Adds up the lengths of all files in every subfolder; a missing folder counts as 0 bytes.
        return Task.FromResult(dir.Exists ? dir.EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length) : 0L);
    }

    /// <summary>Deletes cache files older than maxAge (all of them when null); returns the bytes freed.</summary>
    public Task<long> CleanCacheAsync(TimeSpan? maxAge = default, CancellationToken ct = default)
    {
        var dir = new DirectoryInfo(GetPath(WorkspaceLocation.Cache));
        long freed = 0;
        if (!dir.Exists)
            return Task.FromResult(freed);
        // For example, a maxAge of one day removes files last written at least a day ago. A null
        // maxAge puts the cutoff at now, so every existing file qualifies.
        var cutoff = DateTime.UtcNow - (maxAge ?? TimeSpan.Zero);
        foreach (var file in dir.EnumerateFiles("*", SearchOption.AllDirectories).Where(f => f.LastWriteTimeUtc <= cutoff))
        {
            // The length is read before the delete because it cannot be read afterwards. Emptied
            // subfolders are left in place.
            freed += file.Length;
            file.Delete();
        }
        return Task.FromResult(freed);
    }

    public Task CleanTempAsync(CancellationToken ct = default)
    {
        // Removes the whole temp folder with everything in it; the next GetTempPath call creates
        // it again.
        var tempDir = Path.Combine(WorkspacePath, "temp");
        if (Directory.Exists(tempDir))
            Directory.Delete(tempDir, recursive: true);
        return Task.CompletedTask;
    }

    /// <summary>DiskUsage carries no members yet, so there is nothing to fill in.</summary>
    public Task<DiskUsage> GetUsageAsync(CancellationToken ct = default) => Task.FromResult(new DiskUsage());

    private string PrepareWrite(WorkspaceLocation location, string relativePath)
    {
        var path = GetPath(location, relativePath);
        // Creates missing parent folders so a write into a new subfolder succeeds; for example,
        // Data with "a/b.json" first creates data/a.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        return path;
    }

    private IReadOnlyList<string> Relative(WorkspaceLocation location, string[] paths)
    {
        // GetPath with no relative path yields the location's base folder, which the listed paths
        // are made relative to.
        var basePath = GetPath(location);
        return paths.Select(p => Path.GetRelativePath(basePath, p)).ToList();
    }
}
