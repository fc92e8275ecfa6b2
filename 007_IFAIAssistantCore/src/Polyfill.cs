global using IF.AI.Assistant.Core.Polyfills;
using System.Text;

namespace IF.AI.Assistant.Core.Polyfills
{
    /// <summary>
    /// Forwards the file and task helpers the code calls as <c>Polyfill.X</c> to the framework members.
    /// </summary>
    public static class Polyfill
    {
        public static ValueTask CompletedTask => ValueTask.CompletedTask;

        public static Task<string> ReadAllTextAsync(string path, CancellationToken ct = default) => File.ReadAllTextAsync(path, ct);

        public static Task<string[]> ReadAllLinesAsync(string path, CancellationToken ct = default) => File.ReadAllLinesAsync(path, ct);

        public static Task WriteAllTextAsync(string path, string? contents, CancellationToken ct = default) => File.WriteAllTextAsync(path, contents, ct);

        public static Task WriteAllTextAsync(string path, string? contents, Encoding encoding, CancellationToken ct = default) => File.WriteAllTextAsync(path, contents, encoding, ct);
    }
}

// Files written for the polyfill package import this namespace; the helpers above serve them.
namespace Polyfills
{
}
