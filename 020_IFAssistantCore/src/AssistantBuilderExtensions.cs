using IF.Assistant.Abstractions;

namespace IF.Assistant.Core;

/// <summary>
/// Core builder extension methods for the Assistant.
/// Provider-specific WithLLM methods are in the backend and provider packages.
/// </summary>
public static class AssistantBuilderExtensions
{
  /// <summary>
  /// Sets the workspace path for context loading.
  /// </summary>
  /// <typeparam name="TBuilder">The builder type.</typeparam>
  /// <param name="builder">The builder instance.</param>
  /// <param name="workspacePath">Path to the workspace directory.</param>
  /// <returns>The builder for chaining.</returns>
  public static TBuilder WithWorkspacePath<TBuilder>(this TBuilder builder, string workspacePath)
      where TBuilder : IAssistantBuilder
  {
    // No check is made here; a null or relative path is stored as given and only matters to
    // whatever later reads State.WorkspacePath.
    builder.State.WorkspacePath = workspacePath;
    return builder;
  }

  /// <summary>
  /// Sets the workspace rules directly.
  /// </summary>
  /// <typeparam name="TBuilder">The builder type.</typeparam>
  /// <param name="builder">The builder instance.</param>
  /// <param name="rules">Workspace rules content.</param>
  /// <returns>The builder for chaining.</returns>
  public static TBuilder WithWorkspaceRules<TBuilder>(this TBuilder builder, string rules)
      where TBuilder : IAssistantBuilder
  {
    builder.State.WorkspaceRules = rules;
    return builder;
  }

  /// <summary>
  /// Configures usage limits.
  /// </summary>
  /// <typeparam name="TBuilder">The builder type.</typeparam>
  /// <param name="builder">The builder instance.</param>
  /// <param name="limits">Usage limits to apply.</param>
  /// <returns>The builder for chaining.</returns>
  public static TBuilder WithUsageLimits<TBuilder>(this TBuilder builder, UsageLimits limits)
      where TBuilder : IAssistantBuilder
  {
    builder.State.UsageLimits = limits;
    return builder;
  }

  /// <summary>Loads workspace from directory path with .context/current/ files. Rules are optional.</summary>
  public static TBuilder WithWorkspace<TBuilder>(this TBuilder builder, string path, string name, out int contextFilesLoaded)
      where TBuilder : IAssistantBuilder
  {
    builder.State.WorkspacePath = path;
    builder.State.WorkspaceName = name;
    contextFilesLoaded = 0;
    // Only the .context/current folder is scanned, and only its top level, since GetFiles is
    // called without a recursive search option.
    var contextDir = Path.Combine(path, ".context", "current");
    // A missing folder is not an error: the count stays 0 and any rules set earlier are kept.
    if (Directory.Exists(contextDir))
    {
      foreach (var filePath in Directory.GetFiles(contextDir, "*.md"))
      {
        var fileName = Path.GetFileName(filePath);
        var content = File.ReadAllText(filePath);
        // The rules file is matched case-insensitively, so "Rules.md" also counts. Other .md files
        // are read and counted but their content is not stored.
        if (fileName.Equals("rules.md", StringComparison.OrdinalIgnoreCase))
        {
          builder.State.WorkspaceRules = content;
        }
        // The rules file is included in the count, so a folder holding only rules.md yields 1.
        contextFilesLoaded++;
      }
    }
    builder.State.ContextFilesLoaded = contextFilesLoaded;
    return builder;
  }
}
