global using IF.AI.Assistant.Workspace.Polyfills;

namespace IF.AI.Assistant.Workspace.Polyfills
{
    /// <summary>
    /// Forwards the file helpers the code calls as <c>Polyfill.X</c> to the framework members.
    /// </summary>
    internal static class Polyfill
    {
        public static Task<string> ReadAllTextAsync(string path, CancellationToken ct = default) => File.ReadAllTextAsync(path, ct);

        public static Task WriteAllTextAsync(string path, string? contents, CancellationToken ct = default) => File.WriteAllTextAsync(path, contents, ct);
    }
}

// Files written for the polyfill package import this namespace; the helpers above serve them.
namespace Polyfills
{
}
