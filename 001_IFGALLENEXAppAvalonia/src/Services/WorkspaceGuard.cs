using System.IO;
using IF.GALLENEX.App.Avalonia.Models.Paths;
using Security = IF.AI.Assistant.Core.Security;

namespace IF.GALLENEX.App.Avalonia.Services;

/// <summary>Keeps paths inside an allowed root, following symbolic links to where they really point.</summary>
public sealed class WorkspaceGuard : IWorkspaceGuard
{
    /// <summary>A path that does not exist yet keeps its full form; its links are resolved when it is checked.</summary>
    public CanonicalPath Canonicalize(string rawPath) =>
        new(Security.CanonicalPath.ResolveRealPath(rawPath) ?? Path.GetFullPath(rawPath));

    public bool IsWithinAllowedRoot(CanonicalPath path, CanonicalPath root) =>
        Security.CanonicalPath.IsContainedWithin(path.Value, root.Value);

    /// <summary>A directory (or a link to one) is safe when where it really points is inside the root.</summary>
    public bool IsSafeToFollow(DirectoryInfo dir, CanonicalPath root) =>
        Security.CanonicalPath.IsContainedWithin(dir.FullName, root.Value);
}
