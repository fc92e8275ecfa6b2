using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.Consent;
using IF.AI.Assistant.Abstractions.Directives;
using IF.AI.Assistant.Abstractions.FileSystem;
using IF.AI.Assistant.Abstractions.Roles;
using IF.AI.Assistant.Abstractions.Session;
using IF.AI.Assistant.Abstractions.Speech;
using IF.AI.Assistant.Abstractions.Tools;
using IF.AI.Assistant.Core.Tools;
using IF.AI.Assistant.Workspace;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;

namespace IF.AI.Assistant.Client.Console.Features;

/// <summary>
/// Extension methods for adding console shell to the feature builder.
/// </summary>
public static class ConsoleShellFeatureExtensions
{
    /// <summary>
    /// Adds the console shell to the service collection using configuration from the specified section.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <param name="configuration">The configuration containing shell settings.</param>
    /// <returns>The service collection for chaining.</returns>
    public static IServiceCollection AddConsoleShell(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        var options = new ConsoleShellOptions();
        // Binding starts from the defaults in ConsoleShellOptions, so keys missing from
        // configuration keep those defaults.
        configuration.Bind(options);

        // WorkspacePath is copied across; when it is empty, the first registered workspace's
        // path is filled in later.
        return services.AddConsoleShell(a =>
        {
            a.Title = options.Title;
            a.WorkspacePath = options.WorkspacePath;
            a.HelpText = options.HelpText;
            a.Prompt = options.Prompt;
            a.GoodbyeMessage = options.GoodbyeMessage;
            a.ThinkingSound = options.ThinkingSound;
            a.ShowProgressIndicator = options.ShowProgressIndicator;
            a.UseNaturalConversationFlow = options.UseNaturalConversationFlow;
            a.ConversationFlowOptions = options.ConversationFlowOptions;
            a.VoiceChunkingOptions = options.VoiceChunkingOptions;
        });
    }

    /// <summary>
    /// Adds the console shell to the service collection.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <param name="configure">Optional action to configure shell options.</param>
    /// <returns>The service collection for chaining.</returns>
    public static IServiceCollection AddConsoleShell(
        this IServiceCollection services,
        Action<ConsoleShellOptions>? configure = null)
    {
        var options = new ConsoleShellOptions();
        configure?.Invoke(options);

        // The same instance is handed to the factory below, which may write WorkspacePath back
        // into it.
        services.AddSingleton(options);

        // Default IShellDirective — registered before the ConsoleShell
        // DI factory resolves so the host's first IAssistant.SpawnTrain
        // call sees the directive port already populated.
        services.TryAddSingleton<IShellDirective, ConsoleShellDirective>();

        // The shell asks for tool approvals and consent. It is built from the mind, which is built with
        // the approval manager, so the manager reaches the shell through a port that resolves it at the
        // first request. The consent broker replaces the deny-all fall-through of AddCoreTools.
        services.AddSingleton<ShellPort>();
        services.AddSingleton<IConsentBroker>(sp => sp.GetRequiredService<ShellPort>());
        services.AddSingleton<IApprovalPresenter>(sp => sp.GetRequiredService<ShellPort>());
        services.AddToolApproval();

        // Register ConsoleShell as a singleton
        services.AddSingleton(sp =>
        {
            // Required: resolving the shell throws if no IAssistantMind is registered.
            var mind = sp.GetRequiredService<IAssistantMind>();
            var opts = sp.GetRequiredService<ConsoleShellOptions>();
            // Speech, audio, hats and sessions are optional; ConsoleShell receives null for any
            // service that is not registered.
            var speechToText = sp.GetService<ISpeechToText>(); // Optional
            var textToSpeech = sp.GetService<ITextToSpeech>(); // Optional
            var audioPlayer = sp.GetService<IAudioPlayer>(); // Optional (for voice responses)
            var speechLogger = sp.GetService<ILogger<Core.Speech.StreamingSpeechSynthesizer>>();
            var hatRack = sp.GetService<IHatRack>(); // Optional
            var sessionManager = sp.GetService<ISessionManager>(); // Optional

            // Spawn a train rooted at the workspace matching the configured path, else the first registered one.
            var workspaceManager = sp.GetService<IUnifiedWorkspaceManager>()
                ?? throw new InvalidOperationException(
                    "ConsoleShell requires an IUnifiedWorkspaceManager. Register one via AddWorkspace() before AddConsoleShell().");

            // The synchronous ListAll() lives only on the concrete
            // in-memory manager. If a caller has wired a custom
            // IUnifiedWorkspaceManager that doesn't have the concrete
            // shape, this fails fast with a clear message.
            IReadOnlyList<UnifiedWorkspace> workspaces;
            // Only the concrete manager can list workspaces synchronously, and a DI factory cannot
            // await.
            if (workspaceManager is UnifiedWorkspaceManager concrete)
            {
                workspaces = concrete.ListAll();
            }
            else
            {
                throw new InvalidOperationException(
                    "ConsoleShell construction requires the in-memory UnifiedWorkspaceManager "
                    + "(which exposes a synchronous ListAll). Custom IUnifiedWorkspaceManager "
                    + "impls should register ConsoleShell via an IAssistantFeature.InitializeAsync "
                    + "hook instead of the DI factory.");
            }
            // Empty workspace list is a configuration error, not a silent fallback.
            var ws = (string.IsNullOrEmpty(opts.WorkspacePath)
                    ? null
                    : workspaces.FirstOrDefault(w => string.Equals(w.Path, opts.WorkspacePath, StringComparison.Ordinal)))
                ?? workspaces.FirstOrDefault()
                ?? throw new InvalidOperationException(
                    "ConsoleShell requires at least one registered workspace. " +
                    "Configure AutoRegister in workspaces config or call RegisterExternalAsync.");

            // One train is spawned per container, because the shell is a singleton and the factory
            // runs only once.
            var mindInstance = mind.SpawnTrain(ws);

            // A path set by the caller wins; only a null or empty path is replaced with the
            // spawned workspace's path.
            if (string.IsNullOrEmpty(opts.WorkspacePath))
            {
                opts.WorkspacePath = ws.Path;
            }

            return new ConsoleShell(
                mindInstance,
                opts,
                speechToText,
                textToSpeech,
                audioPlayer,
                speechLogger,
                hatRack,
                sessionManager);
        });

        return services;
    }

    private sealed class ShellPort(IServiceProvider sp) : IApprovalPresenter, IConsentBroker
    {
        public Task<ApprovalOutcome> RequestAsync(ApprovalRequest request, CancellationToken cancellationToken = default) =>
            sp.GetRequiredService<ConsoleShell>().RequestAsync(request, cancellationToken);

        public Task<ConsentDecision> RequestConsentAsync(ConsentRequest request, CancellationToken cancellationToken = default) =>
            sp.GetRequiredService<ConsoleShell>().RequestConsentAsync(request, cancellationToken);
    }
}
