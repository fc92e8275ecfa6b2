namespace IF.GALLENEX.App.Avalonia.Models.Paths;

/// <summary>A full path with its symbolic links resolved, made by <see cref="Services.IWorkspaceGuard.Canonicalize"/>.</summary>
public readonly record struct CanonicalPath(string Value);
