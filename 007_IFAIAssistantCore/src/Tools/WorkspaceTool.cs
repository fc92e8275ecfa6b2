/*
 * Routes one Workspace tool call to one workspace-manager operation, chosen by a case-insensitive
 * action string, then renders the manager's answer as text. ExecuteAsync maps action aliases to
 * private handlers. Each handler validates its own required argument before calling
 * IUnifiedWorkspaceManager. DirectoryNotFoundException, InvalidOperationException and any other
 * exception are caught centrally, logged and turned into failure results. Names, aliases and paths
 * taken from workspace objects go through SafeName or SafePath, whose path behaviour is fixed at
 * construction by the RedactPaths option. The optional scoped workspace is the train's bound
 * workspace: listing shows it first, 'current' reports it, and it is kept out of the
 * other-registered section.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.FileSystem;
using IF.AI.Assistant.Core.Context;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace IF.AI.Assistant.Core.Tools
{
    /// <summary>
    /// Manages workspaces with active/reference semantics.
    /// </summary>
    [LocalOnly]
    public sealed class WorkspaceTool : ITool
    {
        /// <summary>
        /// Every action except 'current' delegates to this manager; the tool keeps no workspace
        /// state of its own beyond the scoped workspace.
        /// </summary>
        private readonly IUnifiedWorkspaceManager _workspaceManager;
        private readonly ILogger<WorkspaceTool> _logger;
        /// <summary>
        /// Read once from WorkspaceContextOptions in the constructor; SafePath uses it to choose
        /// between full redaction and plain sanitizing with a larger length cap.
        /// </summary>
        private readonly bool _redactPaths;
        /// <summary>
        /// The workspace bound to the train this instance serves, or null when none is bound. Only
        /// listing and 'current' read it; the other actions identify workspaces to the manager by
        /// path, alias, name or id.
        /// </summary>
        private readonly UnifiedWorkspace? _scopedWorkspace;

        // Maximum length of a path rendered into tool output when path redaction is enabled.
        private const int RedactedPathMaxLength = 512;

        // Maximum length of a path rendered into tool output when path redaction is disabled.
        private const int SanitizedPathMaxLength = 4096;

        // Maximum length of a name or alias rendered into tool output.
        private const int NameMaxLength = 512;

        /// <summary>
        /// Sanitizes and length-caps a name or alias rendered into tool output.
        /// </summary>
        private string SafeName(string? name) =>
            WorkspacePathRedactor.SanitizeField(name, NameMaxLength);

        /// <summary>
        /// Renders a workspace path: redacted when path redaction is enabled,
        /// otherwise sanitized and length-capped.
        /// </summary>
        private string SafePath(string? path) =>
            _redactPaths
                ? WorkspacePathRedactor.Redact(path, RedactedPathMaxLength)
                : WorkspacePathRedactor.SanitizeField(path, SanitizedPathMaxLength);

        /// <summary>
        /// Overload without a scoped workspace; with it, 'current' reports that nothing is bound
        /// and listing has no bound section.
        /// </summary>
        public WorkspaceTool(
            IUnifiedWorkspaceManager workspaceManager,
            ILogger<WorkspaceTool>? logger = null,
            WorkspaceContextOptions? contextOptions = null)
            : this(workspaceManager, logger, contextOptions, scopedWorkspace: null)
        {
        }

        public WorkspaceTool(
            IUnifiedWorkspaceManager workspaceManager,
            ILogger<WorkspaceTool>? logger,
            WorkspaceContextOptions? contextOptions,
            UnifiedWorkspace? scopedWorkspace)
        {
            // Only the manager is mandatory. A missing logger falls back to NullLogger, and
            // missing options to a default WorkspaceContextOptions, whose RedactPaths value is
            // then used.
            _workspaceManager = workspaceManager ?? throw new ArgumentNullException(nameof(workspaceManager));
            _logger = logger ?? NullLogger<WorkspaceTool>.Instance;
            _redactPaths = (contextOptions ?? new()).RedactPaths;
            _scopedWorkspace = scopedWorkspace;
        }

        public string Name => "Workspace";

        public string Description =>
            "Manages workspaces with active/reference semantics. " +
            "Actions: 'list' (show all), 'current' (show current), " +
            "'add_reference' (add read-only reference), 'remove_reference' (remove from references), " +
            "'register' (add external folder), 'unregister' (remove external), " +
            "'create' (new internal workspace), 'delete' (remove internal), " +
            "'rename' (set alias for external or rename internal). " +
            "Use PathOrAlias to identify workspaces for unregister/rename/remove_reference actions.";

        /// <summary>
        /// Tells the caller which type to bind arguments to; ExecuteAsync rejects any other object
        /// with a failure result.
        /// </summary>
        public Type ParameterType => typeof(WorkspaceToolParameters);

        public async Task<ToolResult> ExecuteAsync(object parameters, CancellationToken cancellationToken = default)
        {
            // A safe cast, so a wrong parameter type gives null and a failure result rather than
            // an InvalidCastException.
            var p = parameters as WorkspaceToolParameters;
            if (p == null)
                return ToolResult.Failure("Invalid parameters. Expected WorkspaceToolParameters.");

            try
            {
                // Action is lower-cased with the invariant culture, so 'LIST' and 'List' both
                // match. A null Action reaches the discard arm and is reported as unknown. Some
                // arms fall back when their main field is null: add_reference uses Path, delete
                // uses WorkspaceId, and rename uses Name.
                return p.Action?.ToLowerInvariant() switch
                {
                    "list" or "list-all" or "all" => await ListWorkspacesAsync(cancellationToken).ConfigureAwait(false),
                    "current" => GetCurrentWorkspace(),
                    "add_reference" or "add-reference" or "addreference" => await AddReferenceAsync(p.PathOrAlias ?? p.Path, cancellationToken).ConfigureAwait(false),
                    "remove_reference" or "remove-reference" or "removereference" => await RemoveReferenceAsync(p.PathOrAlias, cancellationToken).ConfigureAwait(false),
                    "register" => await RegisterWorkspaceAsync(p.Path, p.Alias, p.Persistent, cancellationToken).ConfigureAwait(false),
                    "unregister" => await UnregisterWorkspaceAsync(p.PathOrAlias, cancellationToken).ConfigureAwait(false),
                    "create" => await CreateWorkspaceAsync(p.Name, p.Description, cancellationToken).ConfigureAwait(false),
                    "delete" => await DeleteWorkspaceAsync(p.Name ?? p.WorkspaceId, cancellationToken).ConfigureAwait(false),
                    "rename" or "alias" => await RenameWorkspaceAsync(p.PathOrAlias ?? p.Name, p.NewName, cancellationToken).ConfigureAwait(false),
                    _ => ToolResult.Failure($"Unknown action '{p.Action}'. Actions: 'list', 'current', 'add_reference', 'remove_reference', 'register', 'unregister', 'create', 'delete', 'rename'.")
                };
            }
            catch (DirectoryNotFoundException ex)
            {
                // Exceptions from any handler, including the manager calls, end up in these
                // catches. None propagates to the caller; each is logged as a warning with the
                // action and returned as a failure.
                _logger.LogWarning(ex, "Workspace tool directory not found for action '{Action}'", p.Action);
                return ToolResult.Failure($"Directory not found: {ex.Message}");
            }
            catch (InvalidOperationException ex)
            {
                _logger.LogWarning(ex, "Workspace tool operation failed for action '{Action}'", p.Action);
                return ToolResult.Failure($"Operation failed: {ex.Message}");
            }
            catch (Exception ex)
            {
                // As the most general handler it has to stay last, so that the two specific
                // catches above keep their own message prefixes.
                _logger.LogWarning(ex, "Workspace tool unexpected error for action '{Action}'", p.Action);
                return ToolResult.Failure($"Error: {ex.GetType().Name}: {ex.Message}\n{ex.StackTrace}");
            }
        }

        /// <summary>
        /// Builds a three-section listing from two manager sources: ListAllAsync for every
        /// workspace and ReferenceWorkspaces for the read-only set. The header counts all
        /// workspaces. With 5 workspaces, one of them bound and 2 others references, the output
        /// shows 'Workspaces (5):', the bound section, 'REFERENCES (read-only): 2' and 'OTHER
        /// REGISTERED: 2'.
        /// </summary>
        private async Task<ToolResult> ListWorkspacesAsync(CancellationToken ct)
        {
            var all = await _workspaceManager.ListAllAsync(ct).ConfigureAwait(false);
            var references = _workspaceManager.ReferenceWorkspaces;
            // A set of reference ids keeps the membership test in the other-registered filter
            // cheap for each workspace.
            var referenceIds = new HashSet<string>(references.Select(r => r.Id));

            // The empty case returns before any section is built, even when a scoped workspace
            // exists.
            if (all.Count == 0)
            {
                return ToolResult.Success("No workspaces. Use 'register' to add a folder or 'create' to make a new workspace.");
            }

            var results = new List<string>
            {
                $"Workspaces ({all.Count}):",
                "",
            };

            // Show active/bound workspace first
            if (_scopedWorkspace != null)
            {
                // The alias is shown in parentheses only when it is non-empty; every entry below
                // follows the same pattern.
                var aliasDisplay = string.IsNullOrEmpty(_scopedWorkspace.Alias) ? "" : $" ({SafeName(_scopedWorkspace.Alias)})";
                results.Add($"BOUND TO THIS TRAIN (read/write): {SafeName(_scopedWorkspace.Name)}{aliasDisplay}");
                results.Add($"  {SafePath(_scopedWorkspace.Path)}");
                results.Add("");
            }

            // Show references
            if (references.Count > 0)
            {
                results.Add($"REFERENCES (read-only): {references.Count}");
                foreach (var r in references)
                {
                    var aliasDisplay = string.IsNullOrEmpty(r.Alias) ? "" : $" ({SafeName(r.Alias)})";
                    results.Add($"  {SafeName(r.Name)}{aliasDisplay}");
                    results.Add($"    {SafePath(r.Path)}");
                }
                results.Add("");
            }

            // Show other registered workspaces (not active, not references)
            var otherRegistered = all.Where(w => w.Id != _scopedWorkspace?.Id && !referenceIds.Contains(w.Id)).ToList();
            // Covers workspaces that are neither the bound one nor a reference, each marked with
            // [internal] and [default] where they apply. With no bound workspace, the
            // null-conditional makes the first comparison against null.
            if (otherRegistered.Count > 0)
            {
                results.Add($"OTHER REGISTERED: {otherRegistered.Count}");
                foreach (var w in otherRegistered)
                {
                    var aliasDisplay = string.IsNullOrEmpty(w.Alias) ? "" : $" ({SafeName(w.Alias)})";
                    var kind = w.Kind == WorkspaceKind.Internal ? " [internal]" : "";
                    var isDefault = w.IsDefault ? " [default]" : "";
                    results.Add($"  {SafeName(w.Name)}{aliasDisplay}{kind}{isDefault}");
                    results.Add($"    {SafePath(w.Path)}");
                }
            }

            // Sections are joined with newlines; the empty strings added after each section become
            // blank separator lines.
            return ToolResult.Success(string.Join("\n", results));
        }

        /// <summary>
        /// Reports only the scoped workspace and never calls the manager, so the answer reflects
        /// what this instance was built with. Without a scoped workspace it still returns success,
        /// with guidance text instead of a failure.
        /// </summary>
        private ToolResult GetCurrentWorkspace()
        {
            var current = _scopedWorkspace;
            if (current == null)
            {
                return ToolResult.Success("This train has no scoped workspace. Spawn a train via the mind to bind one, or register a folder via the 'register' action.");
            }

            var aliasDisplay = string.IsNullOrEmpty(current.Alias) ? "" : $" ({SafeName(current.Alias)})";
            // Kind is reduced to two labels: anything that is not External is shown as Internal.
            var kind = current.Kind == WorkspaceKind.External ? "External" : "Internal";

            return ToolResult.Success(
                $"Current Workspace: {SafeName(current.Name)}{aliasDisplay}\n" +
                $"Kind: {kind}\n" +
                $"Path: {SafePath(current.Path)}\n" +
                $"Type: {current.Type}\n" +
                $"Has .context: {(current.HasContext ? "Yes" : "No")}\n" +
                $"Created: {current.CreatedAt:yyyy-MM-dd HH:mm}");
        }

        /// <summary>
        /// The persistent flag picks the consent level handed to the manager: true gives
        /// PathConsentLevel.Persistent and false gives SessionOnly, and WorkspaceToolParameters
        /// defaults it to true. Registering does not bind the workspace to this train, which is why
        /// the reply points to OpenConversation or SpawnTrain.
        /// </summary>
        private async Task<ToolResult> RegisterWorkspaceAsync(string? path, string? alias, bool persistent, CancellationToken ct)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return ToolResult.Failure("Path is required for register action.");
            }

            var level = persistent ? PathConsentLevel.Persistent : PathConsentLevel.SessionOnly;
            var workspace = await _workspaceManager.RegisterExternalAsync(path, alias, level, ct).ConfigureAwait(false);

            var persistNote = persistent ? " (will be remembered)" : " (session only)";
            return ToolResult.Success(
                $"Registered workspace: {SafeName(workspace.Name)}{persistNote}\n" +
                $"Path: {SafePath(workspace.Path)}\n" +
                $"Type: {workspace.Type}\n\n" +
                $"To work in this workspace, use OpenConversation (mind directive) or SpawnTrain.");
        }

        /// <summary>
        /// The identifier goes to the manager as given. A false result becomes a not-found failure,
        /// while exceptions fall through to the handlers in ExecuteAsync.
        /// </summary>
        private async Task<ToolResult> UnregisterWorkspaceAsync(string? nameOrPath, CancellationToken ct)
        {
            if (string.IsNullOrWhiteSpace(nameOrPath))
            {
                return ToolResult.Failure("Name or path is required for unregister action.");
            }

            var removed = await _workspaceManager.UnregisterExternalAsync(nameOrPath, ct).ConfigureAwait(false);
            return removed
                ? ToolResult.Success($"Unregistered workspace: {nameOrPath}")
                : ToolResult.Failure($"Workspace not found: {nameOrPath}");
        }

        /// <summary>
        /// Name must be non-blank; description may be null and is then shown as '(none)'.
        /// </summary>
        private async Task<ToolResult> CreateWorkspaceAsync(string? name, string? description, CancellationToken ct)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return ToolResult.Failure("Name is required for create action. Example: name='my-project'");
            }

            var workspace = await _workspaceManager.CreateInternalAsync(name, description, ct).ConfigureAwait(false);

            return ToolResult.Success(
                $"Created workspace: {SafeName(workspace.Name)}\n" +
                $"Path: {SafePath(workspace.Path)}\n" +
                $"Description: {workspace.Description ?? "(none)"}\n\n" +
                $"To work in this workspace, use OpenConversation (mind directive) or SpawnTrain.");
        }

        /// <summary>
        /// Called with Name, or with WorkspaceId when Name is null. A false result covers both an
        /// unknown workspace and one the manager will not delete, so the message names both cases.
        /// </summary>
        private async Task<ToolResult> DeleteWorkspaceAsync(string? nameOrId, CancellationToken ct)
        {
            if (string.IsNullOrWhiteSpace(nameOrId))
            {
                return ToolResult.Failure("Name or ID is required for delete action.");
            }

            var deleted = await _workspaceManager.DeleteInternalAsync(nameOrId, ct).ConfigureAwait(false);
            return deleted
                ? ToolResult.Success($"Deleted workspace: {nameOrId}")
                : ToolResult.Failure($"Workspace not found or cannot be deleted: {nameOrId}");
        }

        /// <summary>
        /// The success text echoes the name and path from the manager's result rather than the
        /// caller's input.
        /// </summary>
        private async Task<ToolResult> AddReferenceAsync(string? pathOrAlias, CancellationToken ct)
        {
            if (string.IsNullOrWhiteSpace(pathOrAlias))
            {
                return ToolResult.Failure("Path or alias is required for add_reference action.");
            }

            var reference = await _workspaceManager.AddReferenceAsync(pathOrAlias, ct).ConfigureAwait(false);

            return ToolResult.Success(
                $"Added reference workspace (read-only): {SafeName(reference.Name)}\n" +
                $"Path: {SafePath(reference.Path)}");
        }

        /// <summary>
        /// A false result from RemoveReferenceAsync is reported as not found in references.
        /// </summary>
        private async Task<ToolResult> RemoveReferenceAsync(string? pathOrAlias, CancellationToken ct)
        {
            if (string.IsNullOrWhiteSpace(pathOrAlias))
            {
                return ToolResult.Failure("Path or alias is required for remove_reference action.");
            }

            var removed = await _workspaceManager.RemoveReferenceAsync(pathOrAlias, ct).ConfigureAwait(false);
            return removed
                ? ToolResult.Success($"Removed from references: {pathOrAlias}")
                : ToolResult.Failure($"Workspace not found in references: {pathOrAlias}");
        }

        /// <summary>
        /// The identifier is checked before the new name, so a call missing both reports the
        /// identifier first.
        /// </summary>
        private async Task<ToolResult> RenameWorkspaceAsync(string? nameOrAlias, string? newName, CancellationToken ct)
        {
            if (string.IsNullOrWhiteSpace(nameOrAlias))
            {
                return ToolResult.Failure("PathOrAlias is required to identify the workspace to rename.");
            }

            if (string.IsNullOrWhiteSpace(newName))
            {
                return ToolResult.Failure("NewName is required for rename action.");
            }

            var workspace = await _workspaceManager.RenameAsync(nameOrAlias, newName, ct).ConfigureAwait(false);

            // The wording follows the kind of the returned workspace: External workspaces get an
            // alias and all others a name, matching the rename semantics in the tool description.
            var changeType = workspace.Kind == WorkspaceKind.External ? "alias" : "name";
            return ToolResult.Success($"Renamed workspace {changeType} to '{SafeName(newName)}': {SafeName(workspace.Name)} ({SafePath(workspace.Path)})");
        }
    }

    /// <summary>
    /// Parameters for workspace management operations.
    /// </summary>
    public sealed class WorkspaceToolParameters
    {
        /// <summary>
        /// One parameter object serves every action, and each handler reads only the fields it
        /// needs; the Description attributes tell the caller which fields go with which action.
        /// </summary>
        [Description("Action: 'list', 'current', 'register', 'unregister', 'create', 'delete', 'rename', 'add_reference', 'remove_reference'")]
        public string? Action { get; set; }

        [Description("Directory path for 'register' action")]
        public string? Path { get; set; }

        [Description("Workspace identifier (name, path, or alias) for 'unregister', 'rename', 'remove_reference'")]
        public string? PathOrAlias { get; set; }

        [Description("Short alias for workspace when using 'register'")]
        public string? Alias { get; set; }

        [Description("Workspace name for 'create' or 'delete'")]
        public string? Name { get; set; }

        [Description("New name/alias for 'rename' action")]
        public string? NewName { get; set; }

        [Description("Optional description for 'create' action")]
        public string? Description { get; set; }

        [Description("Alternative to Name for 'delete' action")]
        public string? WorkspaceId { get; set; }

        /// <summary>
        /// Defaults to true, so 'register' asks for persistent consent unless the caller sets it to
        /// false.
        /// </summary>
        [Description("Whether to remember workspace across sessions (default: true)")]
        public bool Persistent { get; set; } = true;
    }
}
