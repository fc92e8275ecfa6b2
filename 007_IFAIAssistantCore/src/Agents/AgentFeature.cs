namespace IF.AI.Assistant.Core.Agents
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using IF.AI.Assistant.Abstractions;
    using IF.AI.Assistant.Abstractions.FileSystem;
    using IF.AI.Assistant.Core.Context;
    using IF.AI.Assistant.Core.Tools;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.DependencyInjection.Extensions;
    using Microsoft.Extensions.Logging;

    /// <summary>
    /// Extension methods for registering sub-agent system services.
    /// </summary>
    public static class AgentFeature
    {
        /// <summary>
        /// Adds the complete sub-agent system (factory, orchestrator, tool permission filter, prompt builder).
        /// </summary>
        /// <param name="services">The service collection to configure.</param>
        /// <param name="configure">Optional configuration callback.</param>
        /// <returns>The service collection for chaining.</returns>
        public static IServiceCollection AddAgentOrchestration(
            this IServiceCollection services,
            Action<AgentOrchestrationBuilder>? configure = null)
        {
            // The configure callback runs before any registration, so the singletons below capture
            // the builder's final state. The factory lambdas read the builder lazily, when the
            // service is first resolved.
            var builder = new AgentOrchestrationBuilder(services);
            configure?.Invoke(builder);

            // Register ToolPermissionFilter as singleton — the agent system's core tool filter.
            // Unlike the per-service PermissionFilter (IToolMiddleware), this one enforces the
            // AgentToolPermissionLevel (ReadOnly/FullAccess) and depth-based restrictions.
            // Additional tools from the builder (e.g., AllowToolsAtReadOnlyPermission) join the allowlist.
            services.TryAddSingleton(_ => new ToolPermissionFilter(
                additionalFullAccessTools: builder.AdditionalFullAccessTools,
                additionalReadOnlyTools: builder.AdditionalReadOnlyTools));

            // Register prompt builder
            services.TryAddSingleton<AgentPromptBuilder>();

            // Register agent factory
            services.TryAddSingleton<IAgentFactory>(sp =>
            {
                var options = builder.BuildFactoryOptions(sp);
                var permissionFilter = sp.GetService<ToolPermissionFilter>();
                // The approval manager can be null, and the factory then skips the approval
                // wrappers.
                var approvalManager = Core.Tools.ToolApprovalRegistration.RequireApprovalManagerIfIntended(sp);
                var promptBuilder = sp.GetService<AgentPromptBuilder>();
                var agentLogger = sp.GetService<ILogger<Agent>>();
                var logger = sp.GetService<ILogger<AgentFactory>>();
                // Because the factory is a singleton, the backends, tools and workspace services
                // it uses are resolved once from the root provider.
                return new AgentFactory(options, permissionFilter, approvalManager, promptBuilder, agentLogger, logger);
            });

            // Register agent orchestrator
            services.TryAddSingleton<IAgentOrchestrator>(sp =>
            {
                var factory = sp.GetRequiredService<IAgentFactory>();
                var logger = sp.GetService<ILogger<AgentOrchestrator>>();
                return new AgentOrchestrator(factory, builder.OrchestrationOptions, logger);
            });

            // Register sub-agent tool runner
            services.TryAddSingleton<ISubAgentRunner>(sp =>
            {
                var factory = sp.GetRequiredService<IAgentFactory>();
                var orchestrator = sp.GetRequiredService<IAgentOrchestrator>();
                var logger = sp.GetService<ILogger<SubAgentRunner>>();
                return new SubAgentRunner(factory, orchestrator, logger);
            });

            return services;
        }
    }

    /// <summary>
    /// Fluent builder for configuring the sub-agent orchestration system.
    /// </summary>
    public sealed class AgentOrchestrationBuilder
    {
        private readonly IServiceCollection _services;
        private Func<IServiceProvider, IAssistantBackend?>? _fastBackendFactory;
        private Func<IServiceProvider, IAssistantBackend?>? _standardBackendFactory;
        private Func<IServiceProvider, IAssistantBackend?>? _advancedBackendFactory;
        private Func<IServiceProvider, IAssistantBackend?>? _defaultBackendFactory;
        private Func<IServiceProvider, IReadOnlyList<ITool>>? _toolsFactory;

        /// <summary>
        /// Gets the orchestration options.
        /// </summary>
        internal AgentOrchestrationOptions OrchestrationOptions { get; } = new();

        /// <summary>
        /// Gets additional tool names to add at FullAccess permission level.
        /// </summary>
        internal List<string> AdditionalFullAccessTools { get; } = new();

        /// <summary>
        /// Gets additional tool names to add at ReadOnly permission level.
        /// </summary>
        internal List<string> AdditionalReadOnlyTools { get; } = new();

        internal AgentOrchestrationBuilder(IServiceCollection services)
        {
            _services = services;
        }

        /// <summary>
        /// Sets the default backend for all agent tiers.
        /// </summary>
        /// <param name="backend">The backend to use.</param>
        /// <returns>The builder for chaining.</returns>
        public AgentOrchestrationBuilder WithDefaultBackend(IAssistantBackend backend)
        {
            // The backend passed in is captured as is; a null argument leaves this tier unset
            // rather than failing.
            _defaultBackendFactory = _ => backend;
            return this;
        }

        /// <summary>
        /// Sets the default backend from DI.
        /// </summary>
        /// <returns>The builder for chaining.</returns>
        public AgentOrchestrationBuilder WithDefaultBackendFromServices()
        {
            // If no IAssistantBackend is registered, GetService returns null and the default
            // backend stays unset. Factory construction then fails unless another backend exists.
            _defaultBackendFactory = sp => sp.GetService<IAssistantBackend>();
            return this;
        }

        /// <summary>
        /// Sets the backend for Fast tier agents.
        /// </summary>
        /// <param name="backend">The backend to use.</param>
        /// <returns>The builder for chaining.</returns>
        public AgentOrchestrationBuilder WithFastBackend(IAssistantBackend backend)
        {
            _fastBackendFactory = _ => backend;
            return this;
        }

        /// <summary>
        /// Sets the backend for Standard tier agents.
        /// </summary>
        /// <param name="backend">The backend to use.</param>
        /// <returns>The builder for chaining.</returns>
        public AgentOrchestrationBuilder WithStandardBackend(IAssistantBackend backend)
        {
            _standardBackendFactory = _ => backend;
            return this;
        }

        /// <summary>
        /// Sets the backend for Advanced tier agents.
        /// </summary>
        /// <param name="backend">The backend to use.</param>
        /// <returns>The builder for chaining.</returns>
        public AgentOrchestrationBuilder WithAdvancedBackend(IAssistantBackend backend)
        {
            _advancedBackendFactory = _ => backend;
            return this;
        }

        /// <summary>
        /// Sets the available tools for agents.
        /// </summary>
        /// <param name="tools">Enumerable of tools.</param>
        /// <returns>The builder for chaining.</returns>
        public AgentOrchestrationBuilder WithTools(IEnumerable<ITool> tools)
        {
            // The sequence is materialized right away, so later changes to the source do not
            // affect agents, and a lazy query runs only once.
            var toolList = tools.ToList();
            _toolsFactory = _ => toolList;
            return this;
        }

        /// <summary>
        /// Sets tools from DI services. Excludes the Task tool — it requires a full
        /// SubAgentRunner which agents cannot self-host without accessing ISubAgentRunner.
        /// </summary>
        /// <returns>The builder for chaining.</returns>
        public AgentOrchestrationBuilder WithToolsFromServices()
        {
            // "Task" is excluded by name; a tool registered under that exact name is never offered
            // to agents.
            _toolsFactory = sp => sp.GetServices<ITool>()
                .Where(t => t.Name != "Task")
                .ToList();
            return this;
        }

        /// <summary>
        /// Adds tool names to the FullAccess permission level allowlist.
        /// Use this for domain-specific tools that agents need but that aren't built-in.
        /// </summary>
        /// <param name="toolNames">Tool names to allow at FullAccess level.</param>
        /// <returns>The builder for chaining.</returns>
        public AgentOrchestrationBuilder AllowToolsAtFullPermission(params string[] toolNames)
        {
            if (toolNames == null)
            {
                throw new ArgumentNullException(nameof(toolNames));
            }

            // Duplicates are added as given, and each call appends rather than replaces.
            AdditionalFullAccessTools.AddRange(toolNames);
            return this;
        }

        /// <summary>
        /// Adds tool names to the ReadOnly permission level allowlist.
        /// Use this for domain-specific read-only tools (e.g., query tools).
        /// </summary>
        /// <param name="toolNames">Tool names to allow at ReadOnly level.</param>
        /// <returns>The builder for chaining.</returns>
        public AgentOrchestrationBuilder AllowToolsAtReadOnlyPermission(params string[] toolNames)
        {
            if (toolNames == null)
            {
                throw new ArgumentNullException(nameof(toolNames));
            }

            AdditionalReadOnlyTools.AddRange(toolNames);
            return this;
        }

        /// <summary>
        /// Sets the maximum number of concurrent agents.
        /// </summary>
        /// <param name="max">Maximum concurrent agents (1-20).</param>
        /// <returns>The builder for chaining.</returns>
        public AgentOrchestrationBuilder WithMaxConcurrentAgents(int max)
        {
            // No range check is done here; any limit on the value is left to the orchestrator.
            OrchestrationOptions.MaxConcurrentAgents = max;
            return this;
        }

        /// <summary>
        /// Sets the default output directory for agent results.
        /// </summary>
        /// <param name="directory">Output directory path.</param>
        /// <returns>The builder for chaining.</returns>
        public AgentOrchestrationBuilder WithOutputDirectory(string directory)
        {
            OrchestrationOptions.OutputDirectory = directory;
            return this;
        }

        /// <summary>
        /// Sets the result retention period.
        /// </summary>
        /// <param name="retention">How long to keep agent results.</param>
        /// <returns>The builder for chaining.</returns>
        public AgentOrchestrationBuilder WithResultRetention(TimeSpan retention)
        {
            OrchestrationOptions.ResultRetentionPeriod = retention;
            return this;
        }

        internal AgentFactoryOptions BuildFactoryOptions(IServiceProvider sp)
        {
            return new AgentFactoryOptions
            {
                FastBackend = _fastBackendFactory?.Invoke(sp),
                StandardBackend = _standardBackendFactory?.Invoke(sp),
                AdvancedBackend = _advancedBackendFactory?.Invoke(sp),
                DefaultBackend = _defaultBackendFactory?.Invoke(sp),
                LazyTools = new Lazy<IReadOnlyList<ITool>>(() =>
                    _toolsFactory?.Invoke(sp) ?? sp.GetServices<ITool>().Where(t => t.Name != "Task").ToList()),

                // Wire workspace registry + path-redactor options +
                // logger factory through so sub-agent file/shell tools can be
                // re-bound to a per-ambient workspace at spawn time.
                WorkspaceManager = sp.GetService<IUnifiedWorkspaceManager>(),
                WorkspaceContextOptions = sp.GetService<WorkspaceContextOptions>(),
                LoggerFactory = sp.GetService<ILoggerFactory>(),
            };
        }
    }
}
