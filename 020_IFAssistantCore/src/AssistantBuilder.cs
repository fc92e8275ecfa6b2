using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using IF.Assistant.Abstractions;
using IF.Assistant.Core.Context;
using IF.Assistant.Abstractions.Context;
using IF.Assistant.Abstractions.FileSystem;
using IF.Assistant.Abstractions.Personality;
using IF.Assistant.Abstractions.Roles;
using IF.Assistant.Core.Mind;
using IF.Assistant.Core.Personality;
using IF.Assistant.Core.Roles;
using IF.Assistant.Core.Tools;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace IF.Assistant.Core;

/// <summary>
/// Builder for creating <see cref="Assistant"/> instances.
/// </summary>
/// <example>
/// var assistant = new AssistantBuilder()
///     .WithBackend(new ClaudeBackend("http://localhost:8080"))
///     .WithCache(new MemoryResponseCache())
///     .WithSystemPrompt("You are a helpful assistant.")
///     .AddTool(new WebFetchTool())
///     .Build();
/// </example>
public sealed class AssistantBuilder : IAssistantBuilder
{
    private ILoggerFactory _loggerFactory = NullLoggerFactory.Instance;
    private IAssistantBackend? _backend;
    private ICloudBrainClient? _cloudBrainClient;
    private IResponseCache? _cache;
    private readonly List<ITool> _tools = new();
    private readonly AssistantOptions _options = new();
    private readonly AssistantBuilderState _state = new();
    private readonly UsageOptions _usageOptions = new();
    private IUsageTracker? _usageTracker;
    private IUsageLimiter? _usageLimiter;
    private Persona? _persona;
    private PersonalityContext? _personalityContext;
    private IPersonalityProvider _personalityProvider = new DefaultPersonalityProvider();
    private Abstractions.Roles.IHatRack? _hatRack;
    private Abstractions.IModelTierProvider? _energyStateProvider;
    private object? _synthesizedLadder;
    private string? _promptBeforeTools;
    private string? _promptWithTools;

    /// <summary>
    /// Shared builder state that requires explicit backend installation to mutate.
    /// </summary>
    public AssistantBuilderState State => _state;

    /// <summary>
    /// Sets the AI backend to use (required).
    /// Accepts an IAssistantBackend or PairedModelBackend directly.
    /// </summary>
    public AssistantBuilder WithBackend(IAssistantBackend backend)
    {
        _backend = backend ?? throw new ArgumentNullException(nameof(backend));
        return this;
    }

    /// <summary>
    /// Configures a specific backend type with provider-specific options.
    /// Use <see cref="Backend.OpenAI"/>, <see cref="Backend.Google"/>, <see cref="Backend.Ollama"/>,
    /// or <see cref="Backend.ZAi"/> to get the appropriate fluent builder.
    /// </summary>
    /// <example>
    /// builder.UseBackend(Backend.OpenAI).WithApiKey("sk-...").WithModel("gpt-4o")
    /// builder.UseBackend(Backend.Google).WithApiKey(key).WithModel("gemini-2.0-flash").WithTier(new GoogleOptions { ThinkingLevel = "high" })
    /// builder.UseBackend(Backend.Ollama).WithModel("qwen3:30b-a3b").WithTier(new OllamaOptions { Format = "json" })
    /// builder.UseBackend(Backend.ZAi).WithApiKey(key).WithModel("glm-5").WithTier(new ZAiOptions { ThinkingMode = true })
    /// </example>
    public IProviderBuilder<AssistantBuilder> UseBackend(Backend backend)
    {
        return BackendRegistry.CreateProviderBuilder(backend, this);
    }

    /// <summary>
    /// Sets the cloud brain client for fallback.
    /// </summary>
    public AssistantBuilder WithCloudBrain(ICloudBrainClient client)
    {
        _cloudBrainClient = client ?? throw new ArgumentNullException(nameof(client));
        return this;
    }

    /// <summary>
    /// Sets the cloud brain endpoint for fallback.
    /// </summary>
    public AssistantBuilder WithCloudBrain(string endpoint, string? apiKey = null)
    {
        _options.CloudBrainEndpoint = endpoint;
        _options.CloudBrainApiKey = apiKey;
        return this;
    }

    /// <summary>
    /// Sets the response cache.
    /// </summary>
    public AssistantBuilder WithCache(IResponseCache cache)
    {
        _cache = cache ?? throw new ArgumentNullException(nameof(cache));
        return this;
    }

    /// <summary>
    /// Uses the default in-memory cache.
    /// </summary>
    public AssistantBuilder WithMemoryCache(TimeSpan? ttl = null)
    {
        _cache = new MemoryResponseCache();
        if (ttl.HasValue)
        {
            _options.CacheTtl = ttl.Value;
        }
        return this;
    }

    /// <summary>
    /// Sets the logger factory for diagnostics.
    /// </summary>
    public AssistantBuilder WithLogging(ILoggerFactory loggerFactory)
    {
        _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
        return this;
    }

    /// <summary>
    /// Sets the system prompt.
    /// </summary>
    public AssistantBuilder WithSystemPrompt(string systemPrompt)
    {
        _options.SystemPrompt = systemPrompt ?? throw new ArgumentNullException(nameof(systemPrompt));
        return this;
    }

    /// <summary>
    /// Sets the persona for personality-driven system prompts.
    /// When set, the builder will compose a dynamic system prompt using
    /// the IPersonalityProvider and any existing PersonalityContext.
    /// </summary>
    public AssistantBuilder WithPersonality(Persona persona)
    {
        // The persona only shapes the prompt when no explicit system prompt is set at build time.
        _persona = persona;
        return this;
    }


    /// <summary>
    /// Sets the IHatRack for role-based prompt composition.
    /// When set, Mind.Ask composes role prompts as append-layers after the personality base.
    /// </summary>
    public AssistantBuilder WithHatRack(Abstractions.Roles.IHatRack hatRack)
    {
        _hatRack = hatRack;
        return this;
    }

    /// <summary>
    /// Sets an IModelTierProvider for dynamic model escalation via the ladder escape hatch.
    /// </summary>
    public AssistantBuilder WithEnergyStateProvider(Abstractions.IModelTierProvider provider)
    {
        _energyStateProvider = provider ?? throw new ArgumentNullException(nameof(provider));
        return this;
    }

    /// <summary>
    /// Sets a custom personality provider (default: DefaultPersonalityProvider).
    /// </summary>
    public AssistantBuilder WithPersonalityProvider(IPersonalityProvider provider)
    {
        _personalityProvider = provider ?? throw new ArgumentNullException(nameof(provider));
        return this;
    }

    /// <summary>
    /// Sets workspace context for the personality.
    /// </summary>
    public AssistantBuilder WithPersonalityContext(PersonalityContext context)
    {
        _personalityContext = context ?? throw new ArgumentNullException(nameof(context));
        return this;
    }

    /// <summary>
    /// Sets the workspace path, scanning its structure and loading .context folder.
    /// </summary>
    public AssistantBuilder WithWorkspace(string path, string? name = null)
        => WithWorkspace(path, name, out _);

    /// <summary>
    /// Sets the workspace path, scanning its structure and loading .context folder,
    /// and reports the number of context files loaded via <paramref name="contextFilesLoaded"/>.
    /// </summary>
    public AssistantBuilder WithWorkspace(string path, string? name, out int contextFilesLoaded)
    {
        // An empty path is rejected with ArgumentNullException as well as a null one.
        if (string.IsNullOrEmpty(path))
            throw new ArgumentNullException(nameof(path));

        // The structure scan and the .context load both read the disk at configuration time, not
        // at Build.
        var structure = ScanWorkspaceStructure(path);
        var contextContents = LoadContextFolder(path, out contextFilesLoaded);

        // WithWorkspace replaces the context but carries over rules, patterns, preferences, user
        // name and topics. WithWorkspaceRules can therefore be called before or after it.
        _personalityContext = new PersonalityContext
        {
            WorkspaceName = name ?? Path.GetFileName(path),
            WorkspacePath = path,
            WorkspaceStructure = structure,
            ContextFolderContents = contextContents,
            WorkspaceRules = _personalityContext?.WorkspaceRules,
            LearnedPatterns = _personalityContext?.LearnedPatterns,
            UserPreferences = _personalityContext?.UserPreferences,
            UserName = _personalityContext?.UserName,
            RecentTopics = _personalityContext?.RecentTopics
        };

        return this;
    }

    /// <summary>
    /// Loads context files from .context/ directory in the workspace path.
    /// Reads .md, .txt, .json, .yaml, .yml, .toml, .ini, .cfg files up to a total budget of 50KB.
    /// Files larger than 20KB are skipped. Returns the combined content with file-name headers.
    /// </summary>
    private static string? LoadContextFolder(string workspacePath, out int filesLoadedCount)
    {
        filesLoadedCount = 0;
        var contextDir = Path.Combine(workspacePath, ".context");
        if (!Directory.Exists(contextDir))
            return null;

        var sb = new StringBuilder();
        var totalBudget = 51200; // 50KB total
        var perFileLimit = 20480; // 20KB per file
        var totalRead = 0;
        var allowedExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".md", ".txt", ".json", ".yaml", ".yml", ".toml", ".ini", ".cfg"
        };

        try
        {
            var files = Directory.EnumerateFiles(contextDir, "*", SearchOption.AllDirectories)
                .Where(f => allowedExtensions.Contains(Path.GetExtension(f)));

            foreach (var file in files)
            {
                var fileInfo = new FileInfo(file);
                // A file over 20480 bytes is skipped and the loop continues with the next one.
                if (fileInfo.Length > perFileLimit)
                    continue; // Skip oversized files

                // Unlike the size check, this stops the whole load. For example, with 45000 bytes
                // read, a 10000-byte file ends loading even if smaller files follow.
                // EnumerateFiles gives no guaranteed order, so which files make the budget can
                // vary.
                if (totalRead + fileInfo.Length > totalBudget)
                    break; // Budget exhausted

                try
                {
                    var relativePath = PathPolyfills.GetRelativePath(workspacePath, file);
                    var content = File.ReadAllText(file);
                    sb.AppendLine($"=== {relativePath} ===");
                    sb.AppendLine(content.TrimEnd());
                    sb.AppendLine();
                    // The budget counts file bytes on disk, not characters in the combined text.
                    totalRead += (int)fileInfo.Length;
                    filesLoadedCount++;
                }
                catch
                {
                    // Skip files that can't be read
                }
            }
        }
        catch
        {
            // .context/ directory unreadable — gracefully degrade
        }

        // This returns null when nothing was loaded, even if the folder exists, so callers cannot
        // tell an empty folder from a missing one.
        return filesLoadedCount > 0 ? sb.ToString() : null;
    }

    /// <summary>
    /// Scans a directory tree and returns a tree-structured summary string.
    /// Files first (alphabetical), then subdirectories (alphabetical).
    /// Skips well-known junk directories (node_modules, bin, obj, .git, etc.).
    /// </summary>
    private static string ScanWorkspaceStructure(string rootPath, int maxDepth = 3)
    {
        if (!Directory.Exists(rootPath))
            return "(workspace not found)";

        var sb = new StringBuilder();
        ScanDirectory(sb, rootPath, rootPath, depth: 0, maxDepth);
        return sb.ToString();
    }

    private static void ScanDirectory(StringBuilder sb, string rootPath, string currentPath, int depth, int maxDepth)
    {
        // Depths 0 to maxDepth are listed, so the default of 3 shows four levels.
        if (depth > maxDepth)
            return;

        var prefix = new string(' ', depth * 2);
        var dirName = depth == 0
            ? "/" // Root gets a marker
            : Path.GetFileName(currentPath);

        try
        {
            // Hidden and build directories are filtered here. .context is kept so it shows in the
            // tree.
            var dirs = Directory.GetDirectories(currentPath)
                .Select(d => Path.GetFileName(d))
                .Where(d => !ShouldSkipDirectory(d))
                .OrderBy(d => d)
                .ToList();

            var files = Directory.GetFiles(currentPath)
                .Select(f => Path.GetFileName(f))
                .Where(f => !f.StartsWith(".") || f == ".env" || f == ".gitignore") // Skip dotfiles except key ones
                .OrderBy(f => f)
                .ToList();

            // Output current directory name (skip for root)
            if (depth > 0)
            {
                // The root gets no header line; its files appear indented two spaces.
                sb.AppendLine($"{prefix}{dirName}/");
            }

            // Files at this level
            foreach (var file in files)
            {
                sb.AppendLine($"{prefix}  {file}");
            }

            // Subdirectories (recurse)
            foreach (var dir in dirs)
            {
                // Files are written before recursing, so each directory's files precede its
                // subdirectories.
                ScanDirectory(sb, rootPath, Path.Combine(currentPath, dir), depth + 1, maxDepth);
            }
        }
        catch
        {
            // Skip unreadable directories (permissions, etc.)
        }
    }

    /// <summary>
    /// Determines if a directory should be skipped during workspace scanning.
    /// </summary>
    private static bool ShouldSkipDirectory(string dirName)
    {
        // Allow .context/ — it holds intentional project documentation for LLM injection
        if (dirName == ".context") return false;
        // Skip hidden directories
        if (dirName.StartsWith(".")) return true;
        // Skip common build/dependency directories
        if (dirName == "node_modules" || dirName == "bin" || dirName == "obj" ||
            dirName == "packages" || dirName == "__pycache__" || dirName == ".git")
            return true;
        return false;
    }

    /// <summary>
    /// Sets workspace rules (CLAUDE.md compatible).
    /// </summary>
    public AssistantBuilder WithWorkspaceRules(string rules)
    {
        // An empty rules string is rejected too, with ArgumentNullException.
        if (string.IsNullOrEmpty(rules))
            throw new ArgumentNullException(nameof(rules));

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
    /// Adds a tool.
    /// </summary>
    public AssistantBuilder AddTool(ITool tool)
    {
        _tools.Add(tool ?? throw new ArgumentNullException(nameof(tool)));
        return this;
    }

    /// <summary>
    /// The explicit interface members forward to the public ones so both surfaces share one list.
    /// </summary>
    IAssistantBuilder IAssistantBuilder.AddTool(ITool tool) => AddTool(tool);

    /// <summary>
    /// Adds multiple tools.
    /// </summary>
    public AssistantBuilder AddTools(IEnumerable<ITool> tools)
    {
        foreach (var tool in tools ?? throw new ArgumentNullException(nameof(tools)))
        {
            _tools.Add(tool);
        }
        return this;
    }

    IAssistantBuilder IAssistantBuilder.AddTools(IEnumerable<ITool> tools) => AddTools(tools);

    /// <summary>
    /// Sets the maximum conversation history size.
    /// </summary>
    public AssistantBuilder WithMaxHistory(int maxMessages)
    {
        // Zero is accepted; only negative values are rejected.
        if (maxMessages < 0)
            throw new ArgumentOutOfRangeException(nameof(maxMessages));
        _options.MaxHistoryMessages = maxMessages;
        return this;
    }

    /// <summary>
    /// Sets the triggers that activate cloud fallback.
    /// </summary>
    public AssistantBuilder WithFallbackTriggers(params string[] triggers)
    {
        // A null array throws from ToList.
        _options.FallbackTriggers = triggers.ToList();
        return this;
    }

    /// <summary>
    /// Enables usage tracking and limiting with default settings.
    /// </summary>
    /// <param name="defaultLimits">Default limits for users (defaults to unlimited).</param>
    public AssistantBuilder WithUsageLimits(UsageLimits? defaultLimits = null)
    {
        _usageOptions.EnableTracking = true;
        _usageOptions.EnforceLimits = true;
        // Leaving limits unset means tracking and enforcement are on, but with unlimited limits.
        _usageOptions.DefaultLimits = defaultLimits ?? UsageLimits.Unlimited;
        _usageOptions.StorageType = UsageStorageType.Memory;
        return this;
    }

    /// <summary>
    /// Enables usage tracking and limiting with file storage.
    /// </summary>
    /// <param name="dataDirectory">Directory for persistence.</param>
    /// <param name="defaultLimits">Default limits for users (defaults to unlimited).</param>
    public AssistantBuilder WithUsageLimits(string dataDirectory, UsageLimits? defaultLimits = null)
    {
        _usageOptions.EnableTracking = true;
        _usageOptions.EnforceLimits = true;
        _usageOptions.DefaultLimits = defaultLimits ?? UsageLimits.Unlimited;
        _usageOptions.StorageType = UsageStorageType.File;
        _usageOptions.DataDirectory = dataDirectory;
        return this;
    }

    /// <summary>
    /// Configures detailed usage tracking options.
    /// </summary>
    public AssistantBuilder WithUsageTracking(Action<UsageOptions> configure)
    {
        configure(_usageOptions);
        return this;
    }

    /// <summary>
    /// Sets a custom usage tracker instance.
    /// </summary>
    public AssistantBuilder WithUsageTracker(IUsageTracker tracker)
    {
        _usageTracker = tracker ?? throw new ArgumentNullException(nameof(tracker));
        _usageOptions.EnableTracking = true;
        return this;
    }

    /// <summary>
    /// Sets a custom usage limiter instance (without enabling tracking).
    /// </summary>
    public AssistantBuilder WithUsageLimiter(IUsageLimiter limiter)
    {
        // This turns on enforcement only. Without a tracker from elsewhere, PrepareBuild still
        // uses this limiter, since it is non-null.
        _usageLimiter = limiter ?? throw new ArgumentNullException(nameof(limiter));
        _usageOptions.EnforceLimits = true;
        return this;
    }

    /// <summary>
    /// Enables the thinking channel (<analysis> output stream) for deeper reasoning.
    /// When enabled, models are prompted to include internal thinking in <analysis> tags.
    /// Users configure display preferences separately.
    /// Skill: spark:thinking-channel
    /// </summary>
    public AssistantBuilder WithThinkingChannel(bool enabled = true)
    {
        _state.ThinkingChannelEnabled = enabled;
        return this;
    }

    /// <summary>
    /// Enables multi-channel response parsing (<analysis>, <final>, <commentary> tags).
    /// Skill: spark:multi-channel-response
    /// </summary>
    public AssistantBuilder WithResponseChannels(bool enabled = true)
    {
        _options.ChannelParsingEnabled = enabled;
        return this;
    }

    /// <summary>
    /// Enables context preservation with the specified options.
    /// Manages token budget, rolling summarization, and mid-stream context handling.
    /// Skill: spark:context-preservation
    /// </summary>
    public AssistantBuilder WithContextPreservation(Action<ContextPreservationOptions>? configure = null)
    {
        // ??= keeps options from an earlier call, so repeated calls add to the same object.
        _options.ContextPreservation ??= new ContextPreservationOptions();
        configure?.Invoke(_options.ContextPreservation);
        return this;
    }

    /// <summary>
    /// Builds and returns a mind-based assistant with persistent conversation history.
    /// Composes personality prompt + role prompt into a fresh mind.
    /// Backend, tools, and options are pre-validated by the builder.
    /// Usage tracking flows through the builder (.WithUsageLimits etc).
    /// The optional approval manager is passed on to the mind.
    /// </summary>
    public IAssistantMind BuildMind(string userId = "default", AssistantMindOptions? mindOptions = null,
        Tools.ToolApprovalManager? approvalManager = null)
    {
        // BuildMind hands the prepared parts to the mind as a composition context instead of
        // building an Assistant directly.
        var prepared = PrepareBuild();

        var mindComposition = new MindCompositionContext
        {
            Backend = prepared.Backend,
            LoggerFactory = _loggerFactory,
            DefaultOptions = prepared.Options,
            DefaultTools = prepared.Tools,
            CloudBrainClient = _cloudBrainClient,
            Cache = _cache,
            UsageTracker = prepared.UsageTracker,
            UsageLimiter = prepared.UsageLimiter,
            UsageOptions = _usageOptions,
            HatRack = _hatRack,
            ModelLadder = prepared.ModelLadder,
            EnergyStateProvider = _energyStateProvider,
            ApprovalManager = approvalManager,
            ContextPreservationFactory = prepared.ContextPreservationFactory
        };

        var mindLogger = _loggerFactory.CreateLogger<Mind.AssistantMind>();
        return new Mind.AssistantMind(userId, mindComposition, mindOptions, mindLogger);
    }

    /// <summary>
    /// Builds the assistant instance.
    /// </summary>
    public IAssistant Build()
    {
        var prepared = PrepareBuild();

        var dynamicContextFactory = prepared.ContextPreservationFactory;
        // Build has no real workspace, so a fixed placeholder is passed to the factory. cpManager
        // stays null when preservation is off.
        ContextPreservationManager? cpManager = dynamicContextFactory?.Invoke(new UnifiedWorkspace
        {
            Id = "builder-default",
            Name = "default",
            Path = string.Empty,
            Kind = WorkspaceKind.Code
        });

        return new Assistant(
            prepared.Backend,
            _loggerFactory.CreateLogger<Assistant>(),
            prepared.Options,
            prepared.Tools,
            _cloudBrainClient,
            _cache,
            prepared.UsageTracker,
            prepared.UsageLimiter,
            _usageOptions,
            _hatRack,
            prepared.ModelLadder,
            _energyStateProvider,
            cpManager,
            null,
            null);
    }


    /// <summary>
    /// Build and BuildMind both go through here. The order of steps matters. The backend is
    /// resolved first. The persona prompt is built only when no explicit prompt exists, then the
    /// default prompt fills any gap. Tool instructions are appended last, so the tool list always
    /// ends the system prompt, whichever source supplied it.
    /// </summary>
    private PreparedBuild PrepareBuild()
    {
        // Resolve backend configuration
        var modelLadder = _state.ModelLadder;
        if (modelLadder is not null && ReferenceEquals(modelLadder, _synthesizedLadder))
            modelLadder = null;
        // A ladder already stored in State takes precedence over WithBackend. If the ladder yields
        // a Standard-tier backend, it replaces _backend. If it does not, whatever _backend held
        // stays.
        if (modelLadder is not null)
        {
            if (modelLadder.TryGetBackend(OperationTier.Standard, out var ladderBackend, out _))
            {
                _backend = ladderBackend;
            }
        }
        else if (_backend is not null)
        {
            // With no ladder, the single backend fills all three slots, so every later consumer
            // receives a non-null ladder. It is written back to State, and a later build
            // synthesizes it again from the current backend.
            var synthesized = new ModelLadder(_backend, _backend, _backend);
            modelLadder = synthesized;
            _synthesizedLadder = synthesized;
            _state.ModelLadder = synthesized;
        }
        // This check comes after ladder resolution because a ladder alone can supply the backend
        // without WithBackend ever being called.
        if (_backend == null)
        {
            throw new InvalidOperationException("Backend must be configured. Call WithBackend() or WithLLM() first.");
        }

        // Create logger for strategies
        var logger = _loggerFactory.CreateLogger<Assistant>();

        // Auto-create PersonalityContext from explicitly set properties
        if ((_state.TextToSpeech is not null || _state.ThinkingChannelEnabled))
        {
            // The context is rebuilt by copying each field, so workspace, rules and user data
            // survive while the voice and thinking flags are added. This must run before the
            // persona prompt below so those flags reach BuildSystemPrompt.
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
                VoiceEnabled = _state.TextToSpeech is not null,
                ThinkingEnabled = _state.ThinkingChannelEnabled
            };

            // Auto-enable channel parsing when voice or thinking is on
            if (!_options.ChannelParsingEnabled)
                _options.ChannelParsingEnabled = true;
        }

        // Generate system prompt from Persona if set and no explicit prompt provided
        if (_persona.HasValue && string.IsNullOrEmpty(_options.SystemPrompt))
        {
            // The persona prompt uses the context as it stands now. WithWorkspace,
            // WithWorkspaceRules and WithPersonalityContext therefore have to be called before
            // Build to affect it.
            _options.SystemPrompt = _personalityProvider.BuildSystemPrompt(_persona.Value, _personalityContext);
            logger.LogDebug("System prompt generated: {Length} chars, Context length: {ContextLength}",
                _options.SystemPrompt?.Length ?? 0,
                _personalityContext?.ContextFolderContents?.Length ?? 0);
        }

        // Default system prompt if none provided
        _options.SystemPrompt ??= "You are a helpful assistant.";
        if (_promptWithTools is not null && _options.SystemPrompt == _promptWithTools)
            _options.SystemPrompt = _promptBeforeTools;

        // Generate tool instructions if any tools are registered
        if (_tools.Count > 0)
        {
            var toolInstructions = GenerateToolInstructions();
            // The blank-line separator keeps the tool heading apart from the last line of the
            // prompt.
            _promptBeforeTools = _options.SystemPrompt;
            _options.SystemPrompt += "\n\n" + toolInstructions;
            _promptWithTools = _options.SystemPrompt;
        }

        // Create cloud brain client if endpoint is configured
        if (_cloudBrainClient == null && !string.IsNullOrEmpty(_options.CloudBrainEndpoint))
        {
            // An explicitly supplied client wins; the endpoint is only used when no client was
            // set.
            _cloudBrainClient = new CloudBrainClient(
                _options.CloudBrainEndpoint,
                _options.CloudBrainApiKey,
                _loggerFactory.CreateLogger<CloudBrainClient>());
        }

        // Create usage tracker/limiter if configured
        var usageTracker = _usageTracker;
        var usageLimiter = _usageLimiter;

        if (_usageOptions.EnableTracking && usageTracker == null)
        {
            // File storage without a data directory falls back to the in-memory tracker rather
            // than failing.
            usageTracker = _usageOptions.StorageType == UsageStorageType.File
                && !string.IsNullOrEmpty(_usageOptions.DataDirectory)
                ? new FileUsageTracker(_usageOptions.DataDirectory)
                : new MemoryUsageTracker();
        }

        // A limiter needs a tracker. If limits are enforced but tracking is off and no tracker was
        // given, no limiter is created.
        if (_usageOptions.EnforceLimits && usageLimiter == null && usageTracker != null)
        {
            usageLimiter = new UsageLimiter(usageTracker, _usageOptions.DefaultLimits);
        }

        Func<UnifiedWorkspace, ContextPreservationManager>? dynamicContextFactory = null;

        // Options that exist but have Enabled false still yield a null factory, so no preservation
        // manager is made.
        if (_options.ContextPreservation is { Enabled: true })
        {
            var cpOptions = _options.ContextPreservation;
            // The workspace argument is ignored. Each call builds a fresh budget, scorer and
            // summarizer from the same options. The summarizer reads _backend when the factory
            // runs, not when it is defined.
            dynamicContextFactory = (UnifiedWorkspace _) =>
            {
                var budget = new TokenBudgetManager(cpOptions);
                var scorer = new MessageImportanceScorer();
                var summarizer = new ConversationSummarizer(
                    _backend,
                    _loggerFactory.CreateLogger<ConversationSummarizer>());

                return new ContextPreservationManager(
                    budget,
                    scorer,
                    summarizer,
                    cpOptions,
                    _loggerFactory.CreateLogger<ContextPreservationManager>());
            };
        }

        var configuredBackend = _backend;
        var configuredOptions = _options;
        // AsReadOnly wraps the live list instead of copying it, so tools added to this builder
        // later show up through this view.
        var configuredTools = (IReadOnlyList<ITool>)_tools.AsReadOnly();
        var configuredModelLadder = modelLadder;
        var configuredUsageTracker = usageTracker;
        var configuredUsageLimiter = usageLimiter;

        return new PreparedBuild(
            configuredBackend,
            configuredOptions,
            configuredTools,
            configuredModelLadder,
            configuredUsageTracker,
            configuredUsageLimiter,
            dynamicContextFactory);
    }

    private string GenerateToolInstructions()
    {
        var sb = new StringBuilder();
        sb.AppendLine("## Available Tools");
        sb.AppendLine();
        sb.AppendLine("You have access to the following tools. Use them when relevant:");
        sb.AppendLine();

        foreach (var tool in _tools)
        {
            // Each tool becomes one markdown bullet with its name in bold.
            sb.AppendLine($"- **{tool.Name}**: {tool.Description}");
        }

        return sb.ToString();
    }

    /// <summary>
    /// This record carries the resolved parts so Build and BuildMind construct from identical
    /// values.
    /// </summary>
    private sealed record PreparedBuild(
        IAssistantBackend Backend,
        AssistantOptions Options,
        IReadOnlyList<ITool> Tools,
        IModelLadder? ModelLadder,
        IUsageTracker? UsageTracker,
        IUsageLimiter? UsageLimiter,
        Func<UnifiedWorkspace, ContextPreservationManager>? ContextPreservationFactory);
}
