using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.Directives;
using IF.AI.Assistant.Abstractions.FileSystem;
using IF.AI.Assistant.Abstractions.Memory;
using IF.AI.Assistant.Abstractions.Roles;
using IF.AI.Assistant.Core.Context;
using IF.AI.Assistant.Core.Tools;
using IF.AI.Assistant.Skills.Abstractions;
using Microsoft.Extensions.Logging;

namespace IF.AI.Assistant.Core.Mind
{
    /// <summary>
    /// Immutable, reusable composition template for creating workspace-rooted <see cref="IAssistant"/> instances.
    /// </summary>
    public sealed record MindCompositionContext
    {
        /// <summary>
        /// Object initializers run after this constructor, so the values set here are only defaults
        /// that init can override. Backend, LoggerFactory and DefaultOptions get no default because
        /// they are required; the compiler rejects any creation that omits them.
        /// </summary>
        public MindCompositionContext()
        {
            // Gives DefaultTools a non-null value when the initializer leaves it out. A host that
            // sets only ToolsFactory then gets just the factory's tools appended to an empty list.
            DefaultTools = Array.Empty<ITool>();
            // Redaction is on unless a host sets this to false explicitly. Leaving the property
            // out of the initializer never lets raw root paths through.
            RedactToolOutputPaths = true;
        }

        /// <summary>
        /// Fallback backend passed to <see cref="IWorkspaceAssistantFactory"/>. Used only
        /// when <see cref="BackendFactory"/> is null.
        /// </summary>
        public required IAssistantBackend Backend { get; init; }

        /// <summary>
        /// Preferred backend source. Lets hosts build a fresh backend per workspace colony,
        /// preserving context provider, metadata, and model routing for that sandbox.
        /// </summary>
        public Func<UnifiedWorkspace, IAssistantBackend>? BackendFactory { get; init; }

        /// <summary>
        /// Logger factory propagated to spawned assistants.
        /// </summary>
        public required ILoggerFactory LoggerFactory { get; init; }

        /// <summary>
        /// Default <see cref="AssistantOptions"/> applied to every workspace, layered on
        /// top of <see cref="OptionsFactory"/> when both are set.
        /// </summary>
        public required AssistantOptions DefaultOptions { get; init; }

        /// <summary>
        /// Default tools applied to every workspace, layered alongside
        /// <see cref="ToolsFactory"/> output.
        /// </summary>
        public IReadOnlyList<ITool> DefaultTools { get; init; }

        /// <summary>
        /// Per-workspace options factory. Lets the host hang per-workspace settings (e.g.
        /// ModelFactory, PackReader, Roster) off the runtime workspace identity. Composed
        /// shallowly over <see cref="DefaultOptions"/>: every non-null member of
        /// <see cref="DefaultOptions"/> is used as a fallback when the per-workspace
        /// factory returns null for that member. <see langword="null"/> means
        /// "use <see cref="DefaultOptions"/> verbatim".
        /// </summary>
        public Func<UnifiedWorkspace, AssistantOptions>? OptionsFactory { get; init; }

        /// <summary>
        /// Per-workspace async options factory. Used when workspace-specific services need
        /// async initialization, such as building a workspace-local RAG index. Takes precedence
        /// over <see cref="OptionsFactory"/> when set.
        /// </summary>
        public Func<UnifiedWorkspace, CancellationToken, System.Threading.Tasks.Task<AssistantOptions>>? OptionsFactoryAsync { get; init; }

        /// <summary>
        /// Per-workspace tool factory. Tools returned here are concatenated with
        /// <see cref="DefaultTools"/>.
        /// </summary>
        public Func<UnifiedWorkspace, IReadOnlyList<ITool>>? ToolsFactory { get; init; }

        /// <summary>
        /// Optional callback invoked on every successfully minted assistant — for wiring
        /// per-workspace consumers like decision recorders or approval-accounting listeners.
        /// Do NOT subscribe to per-assistant static events here; that path leaks subscriptions
        /// per Spawn. <see cref="IWorkspaceAssistantFactory.Shutdown"/> disposes tracked
        /// assistants so OnDispose() unsubscribes.
        /// </summary>
        public Action<IAssistant, UnifiedWorkspace>? PostSpawn { get; init; }

        /// <summary>
        /// Optional Cloud Brain client propagated to per-workspace options when
        /// <c>WorkspaceAssistantFactory</c> mints an assistant. Threaded through
        /// <c>AssistantOptions.CloudBrainClient</c> to <c>AgentStarter.StartAutonomousAgentAsync</c>
        /// which routes turns through the cloud backend first.
        /// </summary>
        public ICloudBrainClient? CloudBrainClient { get; init; }

        /// <summary>
        /// Technician's <see cref="IHatRack"/>. Propagated onto <see cref="AssistantOptions.HatRack"/>
        /// when the per-workspace options don't already provide one. Null preserves today's
        /// single-hat behavior.
        /// </summary>
        public IHatRack? HatRack { get; init; }

        /// <summary>
        /// Technician's <see cref="IModelLadder"/>. Propagated onto <see cref="AssistantOptions.ModelLadder"/>
        /// when the per-workspace options don't already provide one.
        /// </summary>
        public IModelLadder? ModelLadder { get; init; }

        /// <summary>
        /// Technician's <see cref="ISkillRouter"/>. Propagated onto
        /// <see cref="AssistantOptions.SkillRouter"/> when the per-workspace options don't
        /// already provide one.
        /// </summary>
        public ISkillRouter? SkillRouter { get; init; }

        /// <summary>
        /// Technician's <see cref="SkillExecutorFunc"/>. Required when
        /// <see cref="SkillRouter"/> is set.
        /// </summary>
        public SkillExecutorFunc? SkillExecutor { get; init; }

        /// <summary>
        /// Technician's <see cref="ToolApprovalManager"/>. Propagated onto every Mind via
        /// <c>WithApprovalManager</c>.
        /// </summary>
        public ToolApprovalManager? ApprovalManager { get; init; }

        /// <summary>
        /// Whether auto-composed minds should redact <see cref="UnifiedWorkspace.RootPath"/>
        /// before tool-result text reaches the model. Defaults to <see langword="true"/> so
        /// production hosts that enable cloud relay do not opt into future data egress by omission.
        /// Existing local-only minds still work because path helpers accept aliases and workspace-relative paths.
        /// </summary>
        public bool RedactToolOutputPaths { get; init; }

        /// <summary>
        /// Optional audit sink for workspace-scoped tool results in auto-composed minds.
        /// The sink is invoked before later redaction, splitting, and truncation; callers must not persist raw sensitive paths or content.
        /// </summary>
        public IToolResultAuditSink? ToolResultAuditSink { get; init; }

        /// <summary>
        /// Optional node-local <see cref="IShellDirective"/> addendum shared by auto-composed minds.
        /// This is prompt guidance only; implementations must not expose raw workspace roots.
        /// </summary>
        public IShellDirective? ShellDirective { get; init; }

        /// <summary>
        /// Technician's workspace root registry. When set, workspace bootstrap exposes a
        /// synthetic, read-only listing of workspace-relative top-level folders. This
        /// keeps the public DispatchTool root-scoped: Technician queries pass a
        /// <c>workspaceId</c> and, optionally, a workspace-relative path such as
        /// <c>sub-workspaces/agent-123</c>.
        /// </summary>
        public IUnifiedWorkspaceManager? WorkspaceManager { get; init; }

        /// <summary>
        /// Optional per-workspace <see cref="ContextPreservationManager"/> factory. Invoked once
        /// per workspace at composition time. Returning <see langword="null"/> from the factory
        /// disables context preservation for that workspace's assistants.
        /// </summary>
        /// <remarks>
        /// Per-workspace policy matters: a workspace contains multiple minds sharing the same
        /// context manager, so the rate-limit and archive behaviour apply per-workspace, not
        /// per-assistant.
        /// </remarks>
        public Func<UnifiedWorkspace, ContextPreservationManager?>? ContextPreservationFactory { get; init; }

        /// <summary>
        /// Optional per-workspace memory factory. Invoked once per workspace at composition
        /// time. Returning <see langword="null"/> from the factory disables cross-session
        /// memory injection for that workspace's assistants.
        /// </summary>
        public Func<UnifiedWorkspace, IWorkspaceMemory?>? WorkspaceMemoryFactory { get; init; }
    }
}
