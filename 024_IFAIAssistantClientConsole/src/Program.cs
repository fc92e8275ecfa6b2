/*
 * Builds the console assistant's configuration, registers its services and features in a
 * dependency-injection container, and runs the console shell until it returns. Configuration
 * sources are layered so that command-line arguments override environment variables, which
 * override appsettings.json. Sections of that configuration feed the individual registrations.
 * Once the provider is built, features are initialised before the shell starts. They are disposed
 * in a finally block, so disposal also runs when the shell throws, and it happens before the
 * provider itself is disposed at the end of Main.
 */
using IF.AI.Assistant.Client.Console.Features;
using IF.AI.Assistant.Core.Agents;
using IF.AI.Assistant.Core.Features;
using IF.AI.Assistant.Core.Localization;
using IF.AI.Assistant.Integration.ThirdParty;
using IF.AI.Assistant.Memory.Local;
using IF.AI.Assistant.Provider.Azure;
using IF.AI.Assistant.Skills.Core.Skills.EngTeam;
using IF.AI.Assistant.Skills.Core.Skills.NasaSe;
using IF.AI.Assistant.Skills.Core.Skills.ProblemSolving;
using IF.AI.Assistant.Tool.AzureDevOps;
using IF.AI.Assistant.Workspace;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace IF.AI.Assistant.Client.Console;

/// <summary>
/// Starts the console client: settings from appsettings.json, the environment and the command line
/// (e.g. --LLM:Endpoint=http://127.0.0.1:5199/), the parts, then the shell until quit or Ctrl+C.
/// </summary>
public static class Program
{
    public static async Task Main(string[] args)
    {
        // A missing appsettings.json is tolerated because the file is optional; when the same key
        // comes from several sources, the one added last wins.
        var cfg = new ConfigurationBuilder()
            .SetBasePath(AppContext.BaseDirectory)
            .AddJsonFile("appsettings.json", optional: true)
            .AddEnvironmentVariables()
            .AddCommandLine(args)
            .Build();
        AzureManagedOpenAIExtensions.EnsureRegistered();
        AzureManagedAnthropicExtensions.EnsureRegistered();

        var services = new ServiceCollection()
            .AddLogging(b => b.AddConfiguration(cfg.GetSection("Logging")).AddConsole())
            .AddWorkspace(o => cfg.GetSection("Workspaces").Bind(o))
            .AddAssistantMind(cfg.GetSection("LLM"))
            .AddCoreTools()
            .AddAgentOrchestration(a => a.WithDefaultBackendFromServices())
            .AddRoles()
            .AddSessionPersistence(cfg.GetSection("Sessions"))
            .AddContextPreservation()
            .AddWebTools(cfg.GetSection("Web"))
            .AddWorkspaceLocalization(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".ifassistant"))
            .AddLocalUserMemory(o => cfg.GetSection("Memory").Bind(o))
            .AddThirdPartyInstructions()
            .AddProblemSolvingSkill()
            .AddEngTeamSkill()
            .AddNasaSeSkill()
            .AddAzureDevOps(cfg.GetSection("AzureDevOps"))
            .AddVoice(cfg.GetSection("Voice"))
            .AddConsoleShell(cfg.GetSection("ConsoleShell"));

        // The provider is disposed when Main returns, which is after the finally block below has
        // run DisposeFeaturesAsync.
        await using var sp = services.BuildServiceProvider();
        await sp.InitializeFeaturesAsync();
        using var cts = new CancellationTokenSource();
        System.Console.CancelKeyPress += (_, e) =>
        {
            // Setting Cancel stops the runtime from ending the process, so the shell stops through
            // the token and the finally block still runs.
            e.Cancel = true;
            cts.Cancel();
        };
        try
        {
            await sp.GetRequiredService<ConsoleShell>().RunAsync(cts.Token);
        }
        finally
        {
            await sp.DisposeFeaturesAsync();
        }
    }
}
