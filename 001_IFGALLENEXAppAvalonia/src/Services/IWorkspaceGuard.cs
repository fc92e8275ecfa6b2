/*
 * Declares path checks that canonicalize raw paths, test whether a path lies within an allowed
 * root, and decide whether a directory is safe to follow relative to a root.
 */
using System.IO;
using IF.GALLENEX.App.Avalonia.Models.Paths;

namespace IF.GALLENEX.App.Avalonia.Services
{
    public interface IWorkspaceGuard
    {
        CanonicalPath Canonicalize(string rawPath);

        bool IsWithinAllowedRoot(CanonicalPath path, CanonicalPath root);

        bool IsSafeToFollow(DirectoryInfo dir, CanonicalPath root);
    }
}
