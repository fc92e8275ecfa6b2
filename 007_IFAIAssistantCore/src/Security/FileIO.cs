using System.Text;

namespace IF.AI.Assistant.Core.Security;

/// <summary>
/// File reads and writes for the secured stores: reads share only with readers, writes hold the
/// file exclusively, and a move replaces its target in one step.
/// </summary>
public static class FileIO
{
    public static async Task<byte[]> ReadAllBytesAsync(string path, CancellationToken ct = default)
    {
        await using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, useAsync: true);
        using var buffer = new MemoryStream();
        await stream.CopyToAsync(buffer, ct).ConfigureAwait(false);
        return buffer.ToArray();
    }

    public static async Task WriteAllBytesAsync(string path, byte[] bytes, CancellationToken ct = default)
    {
        await using var stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None, 4096, useAsync: true);
        await stream.WriteAsync(bytes, ct).ConfigureAwait(false);
        await stream.FlushAsync(ct).ConfigureAwait(false);
    }

    public static Task WriteAllTextAsync(string path, string text, CancellationToken ct = default) =>
        WriteAllBytesAsync(path, Encoding.UTF8.GetBytes(text), ct);

    public static void MoveWithOverwrite(string source, string destination) =>
        File.Move(source, destination, overwrite: true);
}
