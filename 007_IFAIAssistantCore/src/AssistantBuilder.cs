using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.Context;
using IF.AI.Assistant.Core.Context;
using IF.AI.Assistant.Abstractions.Personality;
using IF.AI.Assistant.Core.Tools;
using IF.AI.Assistant.Abstractions.FileSystem;
using IF.AI.Assistant.Core.Personality;
using IF.AI.Assistant.Core.Workspace;
using IF.AI.Assistant.Core.Mind;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IF.AI.Assistant.Core;

/// <summary>
/// Fluent builder for creating IAssistant instances.
/// </summary>
public sealed class AssistantBuilder : IAssistantBuilder
{
    /// <summary>
    /// The default factory discards all log output until WithLogging supplies a real factory.
    /// </summary>
    private ILoggerFactory _loggerFactory = NullLoggerFactory.Instance;
    private readonly List<ITool> _tools = new();
    private readonly AssistantOptions _options = new();
    private string? _promptBeforeTools;
    private string? _promptWithTools;
    private IModelLadder? _synthesizedLadder;
    private IPersonalityProvider _personalityProvider = new DefaultPersonalityProvider();
    private readonly AssistantBuilderState _state = new();
    private IAssistantBackend? _backend;
    private ICloudBrainClient? _cloudBrainClient;
    private IToolResultAuditSink? _toolResultAuditSink;

    // Personality state
    private Persona? _persona;
    private PersonalityContext? _personalityContext;

    // Cheap-first / expensive-escalate cascade hat rack
    private IF.AI.Assistant.Abstractions.Roles.IHatRack? _hatRack;

    /// <summary>
    /// State exposed to sub-builders (e.g. ProviderBuilder) via explicit interface impl.
    /// </summary>
    public AssistantBuilderState State => _state;

    /// <summary>
    /// Sets the backend to use.
    /// </summary>
    /// <param name="backend">Backend implementation.</param>
    /// <returns>The builder for chaining.</returns>
    public AssistantBuilder WithBackend(IAssistantBackend backend)
    {
        _backend = backend ?? throw new ArgumentNullException(nameof(backend));
        return this;
    }

    /// <summary>
    /// Selects a backend from the <see cref="BackendRegistry"/>
    /// and returns a provider-aware sub-builder that wraps this parent. Disabled
    /// backends, backends filtered by <see cref="BackendFilter"/>, and unknown
    /// selectors throw at resolve time.
    /// </summary>
    /// <param name="backend">Backend selector. Use the parameterless
    /// <c>UseInference()</c> / <c>UseLmStudio()</c> / <c>UseClaude()</c> /
    /// <c>UseOllama()</c> extensions for happy-path discoverability.</param>
    /// <returns><see cref="IProviderBuilder{TParent}"/> with parent = <c>this</c>.</returns>
    public IProviderBuilder<AssistantBuilder> UseBackend(Backend backend)
        => BackendRegistry.CreateProviderBuilder(backend, this);

    /// <summary>
    /// Sets the Cloud Brain client.
    /// </summary>
    /// <param name="client">Cloud Brain client implementation.</param>
    /// <returns>The builder for chaining.</returns>
    public AssistantBuilder WithCloudBrain(ICloudBrainClient client)
    {
        _cloudBrainClient = client ?? throw new ArgumentNullException(nameof(client));
        return this;
    }

    /// <summary>
    /// Configures Cloud Brain MemoryOS connection.
    /// </summary>
    /// <param name="endpoint">Cloud Brain API endpoint URL.</param>
    /// <param name="apiKey">Optional API key for authentication.</param>
    /// <returns>The builder for chaining.</returns>
    public AssistantBuilder WithCloudBrain(string endpoint, string? apiKey = null)
    {
        // Nothing is validated here. A null or empty endpoint means PrepareBuild creates no Cloud
        // Brain client.
        _options.CloudBrainEndpoint = endpoint;
        _options.CloudBrainApiKey = apiKey;
        return this;
    }

    /// <summary>
    /// Configures the sink for tool-execution summaries.
    /// The core owns tool execution and is type-erased — the concrete
    /// audit path (e.g. CognitiveMesh preloop.jsonl) is supplied here.
    /// </summary>
    public AssistantBuilder WithToolResultAudit(IToolResultAuditSink sink)
    {
        _toolResultAuditSink = sink ?? throw new ArgumentNullException(nameof(sink));
        return this;
    }

    /// <summary>
    /// Sets the logger factory.
    /// </summary>
    /// <param name="loggerFactory">Logger factory instance.</param>
    /// <returns>The builder for chaining.</returns>
    public AssistantBuilder WithLogging(ILoggerFactory loggerFactory)
    {
        _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
        return this;
    }

    /// <summary>
    /// Sets the system prompt for the assistant.
    /// </summary>
    /// <param name="systemPrompt">System prompt text.</param>
    /// <returns>The builder for chaining.</returns>
    public AssistantBuilder WithSystemPrompt(string systemPrompt)
    {
        _options.SystemPrompt = systemPrompt ?? throw new ArgumentNullException(nameof(systemPrompt));
        return this;
    }

    /// <summary>
    /// Sets the personality for the assistant (name, identity, style).
    /// This generates the system prompt automatically with personality context.
    /// </summary>
    /// <param name="persona">Persona definition.</param>
    /// <returns>The builder for chaining.</returns>
    public AssistantBuilder WithPersonality(Persona persona)
    {
        // The persona is only consulted at build time, and only when no system prompt was set
        // explicitly.
        _persona = persona;
        return this;
    }

    /// <summary>
    /// Sets the personality hat rack for multi-personality mode.
    /// </summary>
    /// <param name="hatRack">Hat rack containing available personalities and active habit iterations.</param>
    /// <returns>The builder for chaining.</returns>
    public AssistantBuilder WithHatRack(IF.AI.Assistant.Abstractions.Roles.IHatRack hatRack)
    {
        // Passing null clears any hat rack set before.
        _hatRack = hatRack;
        return this;
    }

    /// <summary>
    /// Sets a custom personality provider for identity awareness.
    /// </summary>
    /// <param name="provider">Personality provider implementation.</param>
    /// <returns>The builder for chaining.</returns>
    public AssistantBuilder WithPersonalityProvider(IPersonalityProvider provider)
    {
        _personalityProvider = provider ?? throw new ArgumentNullException(nameof(provider));
        return this;
    }

    /// <summary>
    /// Adds personality context directly (workspace, user info, etc.).
    /// Use this when you need responsive personality awareness beyond the base persona.
    /// </summary>
    /// <param name="context">Personality context with workspace and environment details.</param>
    /// <returns>The builder for chaining.</returns>
    public AssistantBuilder WithPersonalityContext(PersonalityContext context)
    {
        _personalityContext = context ?? throw new ArgumentNullException(nameof(context));
        return this;
    }

    /// <summary>
    /// Adds VS Code workspace awareness to personality context.
    /// Scans workspace and context folders for directives and standards.
    /// </summary>
    /// <param name="path">VS Code workspace root path.</param>
    /// <param name="name">Optional workspace name (defaults to folder name).</param>
    /// <returns>The builder for chaining.</returns>
    public AssistantBuilder WithWorkspace(string path, string? name = null)
    {
        return WithWorkspace(path, name, out _);
    }

    /// <summary>
    /// Adds VS Code workspace awareness to personality context and outputs the number loaded.
    /// </summary>
    /// <param name="path">VS Code workspace root path.</param>
    /// <param name="name">Optional workspace name (defaults to folder name).</param>
    /// <param name="contextFilesLoaded">Out parameter: number of context files loaded.</param>
    /// <returns>The builder for chaining.</returns>
    public AssistantBuilder WithWorkspace(string path, string? name, out int contextFilesLoaded)
    {
        // An empty path throws ArgumentNullException, the same as null.
        if (string.IsNullOrEmpty(path))
        {
            throw new ArgumentNullException(nameof(path));
        }

        // Scan workspace structure
        var structure = ContextFolderLoader.ScanWorkspaceStructure(path);

        // Load context folder contents (split Rules from Instructions)
        var contextContents = ContextFolderLoader.Load(path, out contextFilesLoaded);

        // Set personality context with workspace info
        _personalityContext = new PersonalityContext
        {
            WorkspaceName = name ?? Path.GetFileName(path),
            WorkspacePath = path,
            WorkspaceStructure = structure,
            ContextFolderContents = contextContents,
            // Preserve existing context properties (if any)
            WorkspaceRules = _personalityContext?.WorkspaceRules,
            LearnedPatterns = _personalityContext?.LearnedPatterns,
            UserPreferences = _personalityContext?.UserPreferences,
            UserName = _personalityContext?.UserName,
            RecentTopics = _personalityContext?.RecentTopics
        };

        return this;
    }

    /// <summary>
    /// Adds manual workspace rules to personality context.
    /// These rules are appended after context folder contents for highest precedence.
    /// </summary>
    /// <param name="rules">Workspace rules text.</param>
    /// <returns>The builder for chaining.</returns>
    public AssistantBuilder WithWorkspaceRules(string rules)
    {
        // An empty string is rejected the same way as null, with ArgumentNullException.
        if (string.IsNullOrEmpty(rules))
        {
            throw new ArgumentNullException(nameof(rules));
        }

        // PersonalityContext is rebuilt field by field here, in WithWorkspace, in
        // WithWorkspaceLocalization and in PrepareBuild. A property added to PersonalityContext
        // must be copied in every rebuild or it is dropped.
        _personalityContext = new PersonalityContext
        {
            WorkspaceName = _personalityContext?.WorkspaceName,
            WorkspacePath = _personalityContext?.WorkspacePath,
            WorkspaceStructure = _personalityContext?.WorkspaceStructure,
            ContextFolderContents = _personalityContext?.ContextFolderContents,
            WorkspaceRules = rules,
            LearnedPatterns = _personalityContext?.LearnedPatterns,
            UserPreferences = _personalityContext?.UserPreferences,
            UserName = _personalityContext?.UserName,
            RecentTopics = _personalityContext?.RecentTopics
        };

        return this;
    }

    /// <summary>
    /// Injects the "quality-control" localization (QC) document from the workspace
    /// .context/ folder into WorkspaceRules, pinning the judgement language's SSOT as
    /// first-class reference text. No-op when the workspace has
    /// no QC document or WorkspaceRules were already supplied explicitly (manual
    /// <see cref="WithWorkspaceRules"/> takes precedence).
    /// </summary>
    public AssistantBuilder WithWorkspaceLocalization()
    {
        // This must be called after WithWorkspace, because without a workspace path it does
        // nothing.
        var path = _personalityContext?.WorkspacePath;
        if (string.IsNullOrEmpty(path))
        {
            return this;
        }

        // WorkspaceRules set earlier make this a no-op. A WithWorkspaceRules call made afterwards
        // replaces the localization text.
        if (!string.IsNullOrEmpty(_personalityContext?.WorkspaceRules))
        {
            return this; // explicit rules already pinned
        }

        var rules = ContextFolderLoader.LoadLocalizationDocument(path, out _);
        if (string.IsNullOrEmpty(rules))
        {
            return this;
        }

        _personalityContext = new PersonalityContext
        {
            WorkspaceName = _personalityContext?.WorkspaceName,
            WorkspacePath = _personalityContext?.WorkspacePath,
            WorkspaceStructure = _personalityContext?.WorkspaceStructure,
            ContextFolderContents = _personalityContext?.ContextFolderContents,
            WorkspaceRules = rules,
            LearnedPatterns = _personalityContext?.LearnedPatterns,
            UserPreferences = _personalityContext?.UserPreferences,
            UserName = _personalityContext?.UserName,
            RecentTopics = _personalityContext?.RecentTopics
        };

        return this;
    }

    /// <summary>
    /// Adds a tool to make available to the assistant.
    /// </summary>
    /// <param name="tool">Tool implementation.</param>
    /// <returns>The builder for chaining.</returns>
    public AssistantBuilder AddTool(ITool tool)
    {
        _tools.Add(tool ?? throw new ArgumentNullException(nameof(tool)));
        return this;
    }

    /// <summary>
    /// The interface members forward to the public overloads so both call paths apply the same null
    /// checks.
    /// </summary>
    IAssistantBuilder IAssistantBuilder.AddTool(ITool tool) => AddTool(tool);

    /// <summary>
    /// Adds multiple tools to make available to the assistant.
    /// </summary>
    /// <param name="tools">Collection of tool implementations.</param>
    /// <returns>The builder for chaining.</returns>
    public AssistantBuilder AddTools(IEnumerable<ITool> tools)
    {
        // Only the sequence itself is null-checked. Its entries are added exactly as given.
        foreach (ITool tool in tools ?? throw new ArgumentNullException(nameof(tools)))
        {
            _tools.Add(tool);
        }
        return this;
    }

    IAssistantBuilder IAssistantBuilder.AddTools(IEnumerable<ITool> tools) => AddTools(tools);

    /// <summary>
    /// Sets the maximum number of messages to keep in conversation history.
    /// </summary>
    /// <param name="maxMessages">Maximum messages (0 = unlimited).</param>
    /// <returns>The builder for chaining.</returns>
    public AssistantBuilder WithMaxHistory(int maxMessages)
    {
        // Zero is accepted and means unlimited. Only negative values throw.
        if (maxMessages < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(maxMessages));
        }

        _options.MaxHistoryMessages = maxMessages;
        return this;
    }

    /// <summary>
    /// Sets custom fallback trigger phrases for detecting when local context is insufficient.
    /// </summary>
    /// <param name="triggers">Array of trigger phrases.</param>
    /// <returns>The builder for chaining.</returns>
    public AssistantBuilder WithFallbackTriggers(params string[] triggers)
    {
        // Passing no phrases replaces the default triggers with an empty list. A null array makes
        // ToList throw ArgumentNullException.
        _options.FallbackTriggers = triggers.ToList();
        return this;
    }

    /// <summary>
    /// Enables the thinking channel for this assistant.
    /// When enabled, personality prompts will include instructions for the "thinking:"
    /// output channel, and the assistant will surface internal reasoning in responses.
    /// </summary>
    /// <param name="enabled">Whether to enable the thinking channel (default: true).</param>
    /// <returns>The builder for chaining.</returns>
    public AssistantBuilder WithThinkingChannel(bool enabled = true)
    {
        _state.ThinkingChannelEnabled = enabled;
        return this;
    }

    /// <summary>
    /// Enables response channel parsing for this assistant.
    /// When enabled, model responses are parsed for optional [thinking]/[response]/[voice]/[memory]
    /// channel markers. Channels are purely additive — the API still receives
    /// the original unparsed output on the Response property.
    /// </summary>
    /// <param name="enabled">Whether to enable channel parsing (default: true).</param>
    /// <returns>The builder for chaining.</returns>
    public AssistantBuilder WithResponseChannels(bool enabled = true)
    {
        _options.ChannelParsingEnabled = enabled;
        return this;
    }

    /// <summary>
    /// Enables context auto-preservation for long conversations.
    /// When enabled, automatically summarizes dormant context before compaction, extracting
    /// key facts (past actions, decisions, user preferences) and persisting them to workspace or
    /// runtime context with workspace-aware blending.
    /// </summary>
    /// <param name="configure">Optional configuration delegate.</param>
    /// <returns>The builder for chaining.</returns>
    public AssistantBuilder WithContextPreservation(Action<ContextPreservationOptions>? configure = null)
    {
        // Repeated calls reuse the existing options object, so each delegate adjusts the same
        // instance. Whether preservation runs still depends on its Enabled value, which
        // PrepareBuild checks.
        _options.ContextPreservation ??= new ContextPreservationOptions();
        configure?.Invoke(_options.ContextPreservation);
        return this;
    }

    /// <summary>
    /// Builds a per-agent cognitive mind that wraps this builder's backend
    /// and composition dependencies. Every multi-agent host needs its own cognitive state —
    /// this is the per-agent unit. The returned AssistantMind owns an independent memory
    /// subsystem (when this builder was configured with context preservation).
    /// </summary>
    /// <param name="userId">The agent/owner identifier; also keys this mind's per-user memory
    /// directory (<c>{MemoryBaseDir}/{userId}</c>).</param>
    /// <param name="mindOptions">Optional per-agent cognition settings (memory dir, idle
    /// budget, pruning horizon). Defaults are used when null.</param>
    /// <param name="approvalManager">Optional approval manager for tool execution.</param>
    public IAssistantMind BuildMind(string userId = "default",
        AssistantMindOptions? mindOptions = null,
        ToolApprovalManager? approvalManager = null)
    {
        // Each BuildMind call runs PrepareBuild again and hands the mind the factory, not a
        // manager, so every mind creates its own preservation manager per workspace.
        var prepared = PrepareBuild();
        var builder = new MindCompositionContext
        {
            Backend = prepared.Backend,
            LoggerFactory = _loggerFactory,
            DefaultOptions = prepared.Options,
            DefaultTools = prepared.Tools,
            CloudBrainClient = _cloudBrainClient,
            HatRack = _hatRack,
            ModelLadder = prepared.ModelLadder,
            ApprovalManager = approvalManager,
            ToolResultAuditSink = _toolResultAuditSink,
            ContextPreservationFactory = prepared.ContextPreservationFactory
        };
        var logger = _loggerFactory.CreateLogger<AssistantMind>();
        return new AssistantMind(userId, builder, mindOptions, logger);
    }

    /// <summary>
    /// Builds the assistant.
    /// </summary>
    /// <returns>Built assistant instance.</returns>
    /// <exception cref="InvalidOperationException">Thrown when backend is not configured.</exception>
    public IAssistant Build()
    {
        var prepared = PrepareBuild();

        ContextPreservationManager? contextPreservation;

        // Create context preservation manager if enabled
        contextPreservation = prepared.ContextPreservationFactory?.Invoke(new UnifiedWorkspace { Id = "builder-default", Name = "default", Path = string.Empty, Kind = WorkspaceKind.Virtual });

        // Create assistant with workspace context
        return new Assistant(
            prepared.Backend,
            _loggerFactory.CreateLogger<Assistant>(),
            prepared.Options,
            prepared.Tools,
            cloudBrainClient: _cloudBrainClient,
            hatRack: _hatRack,
            modelLadder: prepared.ModelLadder,
            contextPreservationManager: contextPreservation,
            toolResultAuditSink: _toolResultAuditSink);
    }

    /// <summary>
    /// Resolves the model ladder, backend, and assembled options shared by <see cref="Build"/>
    /// and <see cref="BuildMind"/>. Generates the system prompt (personality + workspace), the
    /// tool instructions, and the Cloud Brain client as a side effect — both consumers need
    /// those exact same artefacts, and emitting them in one place prevents the mind path from
    /// silently dropping the personality-aware prompt.
    /// </summary>
    private PreparedBuild PrepareBuild()
    {
        // Resolve the provider-selected ladder. When a ladder was supplied, the
        // Local-tier backend becomes the backward-compat default; otherwise a bare
        // single-backend ladder wraps _backend so downstream stages route uniformly through
        // the ladder.
        var modelLadder = _state.ModelLadder;
        if (ReferenceEquals(modelLadder, _synthesizedLadder))
            modelLadder = null;
        if (modelLadder is not null)
        {
            // When a ladder was selected through the provider sub-builder, its Local-tier backend
            // replaces any backend given to WithBackend. If the ladder has no Local tier, the
            // WithBackend value stays in use.
            if (modelLadder.TryGetBackend(Abstractions.OperationTier.Local, out var defaultBackend, out _))
            {
                _backend = defaultBackend;
            }
        }
        else if (_backend is not null)
        {
            // The same backend fills all three ladder slots, so every tier routes to it. The
            // synthesized ladder is written back into the shared state, and a later PrepareBuild
            // on this builder synthesizes it again from the current backend.
            var synth = new ModelLadder(_backend, _backend, _backend);
            _synthesizedLadder = synth;
            _state.ModelLadder = synth;
            modelLadder = synth;
        }

        // This is reached with a null backend when WithBackend was never called and either no
        // ladder was selected or the ladder lacks a Local tier.
        if (_backend is null)
        {
            throw new InvalidOperationException("Backend must be configured. Call WithBackend() or WithLLM() first.");
        }

        var logger = _loggerFactory.CreateLogger<Assistant>();

        // Apply behavioural provider customisations from `.WithTextToSpeech(...)` /
        // `.WithReasoningEffort(...)`.
        var voiceEnabledFromVoice = _state.TextToSpeech is not null;
        var thinkingEnabledFromEffort = _state.ThinkingChannelEnabled;
        // The thinking and voice flags are copied into a rebuilt personality context so the
        // persona prompt below can include their instructions. This step must run before the
        // system prompt is generated.
        if (voiceEnabledFromVoice || thinkingEnabledFromEffort)
        {
            _personalityContext = new PersonalityContext
            {
                WorkspaceName = _personalityContext?.WorkspaceName,
                WorkspacePath = _personalityContext?.WorkspacePath,
                WorkspaceStructure = _personalityContext?.WorkspaceStructure,
                ContextFolderContents = _personalityContext?.ContextFolderContents,
                WorkspaceRules = _personalityContext?.WorkspaceRules,
                LearnedPatterns = _personalityContext?.LearnedPatterns,
                UserPreferences = _personalityContext?.UserPreferences,
                UserName = _personalityContext?.UserName,
                RecentTopics = _personalityContext?.RecentTopics,
                VoiceEnabled = voiceEnabledFromVoice,
                ThinkingEnabled = thinkingEnabledFromEffort
            };

            // This turns channel parsing on even if WithResponseChannels(false) was called,
            // because the thinking and voice output depends on channel markers.
            if (!_options.ChannelParsingEnabled)
            {
                _options.ChannelParsingEnabled = true; // thinking/voice markers ride on channel parsing
            }
        }

        // Generate system prompt from personality and workspace context.
        // Personality, workspace structure, and extensions are non-negotiable.
        // Context folder contents are ADDITIVE augmentation.
        if (_persona != null && string.IsNullOrEmpty(_options.SystemPrompt))
        {
            _options.SystemPrompt = _personalityProvider.BuildSystemPrompt(_persona.Value, _personalityContext);
            logger.LogDebug("System prompt generated: {Length} chars, Context length: {ContextLength}",
                _options.SystemPrompt?.Length ?? 0,
                _personalityContext?.ContextFolderContents?.Length ?? 0);
        }

        // Auto-generate system prompt from registered tools.
        // Must happen AFTER personality prompt is set so tool instructions are appended.
        if (_promptWithTools != null && _options.SystemPrompt == _promptWithTools)
        {
            _options.SystemPrompt = _promptBeforeTools;
        }
        _options.SystemPrompt ??= "You are a helpful assistant.";
        if (_tools.Count > 0)
        {
            var toolInstructions = GenerateToolInstructions();
            // A blank line separates the prompt from the tool section. With a single tool, the
            // appended text is a "## Available Tools" heading, an intro line, and one line such as
            // "- **search**: Finds files".
            _promptBeforeTools = _options.SystemPrompt;
            _options.SystemPrompt = _options.SystemPrompt + "\n\n" + toolInstructions;
            _promptWithTools = _options.SystemPrompt;
        }

        // Create Cloud Brain client if endpoint configured but no custom client provided
        if (_cloudBrainClient == null && !string.IsNullOrEmpty(_options.CloudBrainEndpoint))
        {
            _cloudBrainClient = new CloudBrainClient(
                _options.CloudBrainEndpoint,
                _options.CloudBrainApiKey,
                _loggerFactory.CreateLogger<CloudBrainClient>());
        }

        // Prepare a per-workspace factory for the context preservation manager.
        // Each workspace gets an independently scoped manager so conversation
        // summaries never blend across unrelated projects.
        Func<UnifiedWorkspace, ContextPreservationManager>? contextPreservationFactory = null;
        // A null ContextPreservation and one with Enabled false both leave the factory null, so no
        // preservation manager is created.
        if (_options.ContextPreservation?.Enabled == true)
        {
            var cpOptions = _options.ContextPreservation;
            // The workspace argument is ignored, and each call builds a fresh budget manager,
            // scorer and summarizer. All managers share the same options instance and summarize
            // through the resolved default backend.
            contextPreservationFactory = _ =>
            {
                var tokenBudgetManager = new TokenBudgetManager(cpOptions);
                var importanceScorer = new MessageImportanceScorer();
                var summarizer = new ConversationSummarizer(
                    _backend,
                    _loggerFactory.CreateLogger<ConversationSummarizer>());

                return new ContextPreservationManager(
                    tokenBudgetManager,
                    importanceScorer,
                    summarizer,
                    cpOptions,
                    _loggerFactory.CreateLogger<ContextPreservationManager>());
            };
        }

        // The options object is passed by reference, and AsReadOnly is a read-only view over the
        // builder's list, not a copy. Tools added to this builder after the build are therefore
        // visible through the view.
        return new PreparedBuild(_backend, _options, _tools.AsReadOnly(), modelLadder, contextPreservationFactory);
    }

    /// <summary>
    /// Generates tool-use instructions from an ordered set of tools for injection into the system prompt.
    /// Seeded sequence: (1) list available tools, (2) describe invocation shape.
    /// Model selects appropriate tool based on intent and required arguments.
    /// </summary>
    private string GenerateToolInstructions()
    {
        System.Text.StringBuilder instructions = new();
        instructions.AppendLine("## Available Tools");
        instructions.AppendLine();
        instructions.AppendLine("You have access to the following tools. Use them when relevant:");
        instructions.AppendLine();

        foreach (ITool tool in _tools)
        {
            // Name and description are inserted as given, in registration order, one bullet line
            // per tool.
            instructions.AppendLine($"- **{tool.Name}**: {tool.Description}");
        }

        return instructions.ToString();
    }

    /// <summary>
    /// Carrier for the resolved build artefacts shared by <see cref="Build"/> and
    /// <see cref="BuildMind"/>. Returning a record (rather than mutating builder fields)
    /// lets the mind path resolve the ladder/options/tools without disturbing the legacy
    /// builder's state — a single Build today still seeds the registered builder's
    /// ContextPreservation manager up front, while every BuildMind call mints its own.
    /// </summary>
    private sealed record PreparedBuild(
        IAssistantBackend Backend,
        AssistantOptions Options,
        IReadOnlyList<ITool> Tools,
        IModelLadder? ModelLadder,
        Func<UnifiedWorkspace, ContextPreservationManager>? ContextPreservationFactory);
}

/// <summary>
/// Configuration options for the assistant.
/// </summary>
public sealed class AssistantOptions
{
    /// <summary>
    /// Gets or sets the maximum number of messages to keep in conversation history.
    /// Default: 20.
    /// </summary>
    public int MaxHistoryMessages { get; set; } = 20;

    // ===== Ephemeral Context Persistence =====
    /// <summary>
    /// Context persistence options. Configures automatic context capture,
    /// dormancy detection, and workspace context preservation.
    /// If null, context persistence is disabled.
    /// </summary>
    public IF.AI.Assistant.Abstractions.Context.EphemeralContextOptions? ContextOptions { get; set; }

    /// <summary>
    /// System prompt for the assistant.
    /// </summary>
    public string? SystemPrompt { get; set; }

    /// <summary>
    /// Gets or sets custom fallback trigger phrases.
    /// Default triggers: "error rate", "latency", "what happened", "why is", "which services", "show me", "telemetry", "logs", "traces", "metrics".
    /// </summary>
    public IReadOnlyList<string> FallbackTriggers { get; set; } = new List<string>
    {
        "error rate", "latency", "what happened", "why is", "which services",
        "show me", "telemetry", "logs", "traces", "metrics"
    };

    /// <summary>
    /// Cloud Brain endpoint URL.
    /// </summary>
    public string? CloudBrainEndpoint { get; set; }

    /// <summary>
    /// Optional Cloud Brain API key for authentication.
    /// </summary>
    public string? CloudBrainApiKey { get; set; }

    /// <summary>
    /// Maximum output tokens per iteration.
    /// </summary>
    public int MaxOutputTokens { get; set; } = 16384;

    /// <summary>
    /// When true, the assistant publishes workspace context to AgentContext.EphemeralContexts.
    /// Enables downstream agents to see and respond to workspace structure, corrections, and patterns.
    /// Personality & Workspace Awareness Chain.
    /// </summary>
    public bool PublishWorkspaceContext { get; set; } = true;

    /// <summary>
    /// Workspace context publishing options (delta publishing, extended properties, etc.).
    /// Workspace Context Publishing — RTF Source of Truth.
    /// </summary>
    public IF.AI.Assistant.Core.Context.WorkspaceContextOptions? WorkspaceContext { get; set; }

    /// <summary>
    /// Whether to parse model responses for optional channel markers.
    /// Channels are purely additive — disabling returns all raw output unchanged.
    /// </summary>
    public bool ChannelParsingEnabled { get; set; } = false;

    /// <summary>
    /// Context preservation options for mid-conversation memory.
    /// When enabled, automatically summarizes dormant context before compaction.
    /// If null, context preservation is disabled.
    /// </summary>
    public IF.AI.Assistant.Abstractions.Context.ContextPreservationOptions? ContextPreservation { get; set; }

    /// <summary>
    /// Warning threshold for WarnOnHighInputSize diagnostics.
    /// Triggers when input_size / max_token_limit > threshold (default: 0.50).
    /// Per-request model escalation diagnostics.
    /// </summary>
    public double InputSizeEstimateWarningThresholdRatio { get; set; } = 0.5;

    /// <summary>
    /// Minimum input tokens to trigger WarnOnHighInputSize diagnostic (default: 32K).
    /// </summary>
    public int InputSizeEstimateWarningThresholdTokens { get; set; } = 32000;
}
