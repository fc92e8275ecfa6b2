using IF.AI.Assistant.Abstractions;

namespace IF.AI.Assistant.Core
{
    /// <summary>
    /// Additional extension methods for AssistantBuilder for workspace configuration.
    /// </summary>
    public static class AssistantBuilderExtensions
    {

        /// <summary>
        /// Set the workspace path.
        /// </summary>
        public static TBuilder WithWorkspacePath<TBuilder>(this TBuilder builder, string workspacePath)
            where TBuilder : IAssistantBuilder
        {
            builder.State.WorkspacePath = workspacePath;
            return builder;
        }

        /// <summary>
        /// Set workspace rules directly (not from file).
        /// </summary>
        public static TBuilder WithWorkspaceRules<TBuilder>(this TBuilder builder, string rules)
            where TBuilder : IAssistantBuilder
        {
            builder.State.WorkspaceRules = rules;
            return builder;
        }

        /// <summary>
        /// Configure a workspace from a directory path.
        /// Loads rules.md and counts the other .context/current files.
        /// </summary>
        public static TBuilder WithWorkspace<TBuilder>(this TBuilder builder, string path, string name, out int contextFilesLoaded)
            where TBuilder : IAssistantBuilder
        {
            // Path is stored before the folder is checked, so a missing or empty .context/current
            // still sets it and leaves rules untouched.
            builder.State.WorkspacePath = path;
            builder.State.WorkspaceName = name;
            contextFilesLoaded = 0;

            // Load .context/current/*.md files
            var contextPath = System.IO.Path.Combine(path, ".context", "current");
            if (System.IO.Directory.Exists(contextPath))
            {
                foreach (var file in System.IO.Directory.GetFiles(contextPath, "*.md"))
                {
                    var fileName = System.IO.Path.GetFileName(file);
                    var content = System.IO.File.ReadAllText(file);

                    // Match ignores case, so RULES.md also counts; any earlier rules are replaced
                    // by the file content, while other .md files are only counted, not stored.
                    if (fileName.Equals("rules.md", System.StringComparison.OrdinalIgnoreCase))
                    {
                        builder.State.WorkspaceRules = content;
                    }

                    // Every .md file counts, rules.md included: a folder with rules.md and two
                    // notes gives 3.
                    contextFilesLoaded++;
                }
            }

            // Mirrors the out value into state so later steps see the same count, 0 when the
            // folder is absent.
            builder.State.ContextFilesLoaded = contextFilesLoaded;

            return builder;
        }
    }
}
