using System;
using IF.AI.Assistant.Core.Agents;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;

namespace IF.AI.Assistant.Core.Agents.Autonomous;

/// <summary>
/// DI extension for the autonomous tool-calling substrate.
/// </summary>
public static class AutonomousAgentFeatureExtensions
{
    /// <summary>
    /// Registers the autonomous tool-calling substrate: <see cref="AutonomousAgentFactory"/>,
    /// and a default <see cref="NullAuditSink"/>, <see cref="AutonomousRunOptions"/>, and
    /// <see cref="IAutonomousRunOptionsValidator"/> (<see cref="AutonomousRunOptionsCeiling"/>) —
    /// each only if the app hasn't registered its own. The consuming app supplies
    /// <see cref="IAutonomousPlanner"/> and, if it wants one,
    /// <see cref="IAutonomousRunObserver"/> itself. Add durable or filtered sinks with
    /// <see cref="AutonomousAssistantBuilder.WithFileAuditSink"/> or
    /// <see cref="AutonomousAssistantBuilder.WithAuditSink{TSink}"/>.
    /// </summary>
    /// <param name="services">The service collection to add the substrate to.</param>
    /// <returns>A builder for further configuration.</returns>
    public static AutonomousAssistantBuilder AddAutonomousAssistant(this IServiceCollection services)
    {
        if (services is null) throw new ArgumentNullException(nameof(services));

        // TryAdd keeps any sink, options or validator the app registered before this call, so
        // calling this after the app's own registrations never overwrites them.
        services.TryAddSingleton<IAuditSink>(NullAuditSink.Instance);
        // One options instance is built here and shared by every agent that is not given its own
        // options.
        services.TryAddSingleton(AutonomousRunOptions.Recommended());
        services.TryAddSingleton<AutonomousAgentFactory>();
        // Registering the ceiling validator by default means agents built by the factory get a
        // validator unless the app removes or replaces it.
        services.TryAddSingleton<IAutonomousRunOptionsValidator, AutonomousRunOptionsCeiling>();
        return new AutonomousAssistantBuilder(services);
    }
}

/// <summary>
/// Fluent builder for the autonomous substrate's DI registration. Wired sinks answer to
/// <see cref="IAuditSink"/>; wired hooks answer to their specific hook interface.
/// </summary>
public sealed class AutonomousAssistantBuilder
{
    /// <summary>
    /// The underlying service collection, for further registrations.
    /// </summary>
    public IServiceCollection Services { get; }

    internal AutonomousAssistantBuilder(IServiceCollection services)
    {
        Services = services;
    }

    /// <summary>
    /// Registers the built-in file audit sink instead of the default
    /// <see cref="NullAuditSink"/>.
    /// </summary>
    public AutonomousAssistantBuilder WithFileAuditSink(FileAuditSinkOptions options)
    {
        if (options is null) throw new ArgumentNullException(nameof(options));

        // Plain AddSingleton, so calling this twice leaves two option registrations;
        // GetRequiredService then returns the last one added.
        Services.AddSingleton(options);
        // RemoveAll drops the default null sink and any sink registered earlier, so only one
        // IAuditSink remains and single resolution is unambiguous.
        Services.RemoveAll<IAuditSink>();
        // The logger is resolved with GetService, so the file sink still builds when no logging is
        // registered and then receives null.
        Services.AddSingleton<IAuditSink>(sp => new FileAuditSink(
            sp.GetRequiredService<FileAuditSinkOptions>(),
            sp.GetService<ILogger<FileAuditSink>>()));
        return this;
    }

    /// <summary>
    /// Replaces the default audit sink with <typeparamref name="TSink"/> (anything
    /// implementing <see cref="IAuditSink"/>).
    /// </summary>
    public AutonomousAssistantBuilder WithAuditSink<TSink>()
        where TSink : class, IAuditSink
    {
        // Removing first makes this a replacement rather than an addition; without it the earlier
        // sink would still be among the IAuditSink registrations.
        Services.RemoveAll<IAuditSink>();
        Services.AddSingleton<IAuditSink, TSink>();
        return this;
    }

    /// <summary>
    /// Sets the run's <see cref="AutonomousRunOptions"/>, overriding the recommended
    /// defaults.
    /// </summary>
    public AutonomousAssistantBuilder WithRunOptions(AutonomousRunOptions options)
    {
        if (options is null) throw new ArgumentNullException(nameof(options));
        // Clears both the recommended default and any earlier override, so the factory's
        // GetRequiredService sees exactly this instance.
        Services.RemoveAll<AutonomousRunOptions>();
        Services.AddSingleton(options);
        return this;
    }

    /// <summary>
    /// Registers a client-observation hook (<see cref="IAutonomousRunObserver"/>).
    /// </summary>
    public AutonomousAssistantBuilder WithRunObserver<TObserver>()
        where TObserver : class, IAutonomousRunObserver
    {
        // Each With method keeps at most one hook of its kind, so a second call replaces the first
        // rather than adding to it.
        Services.RemoveAll<IAutonomousRunObserver>();
        Services.AddSingleton<IAutonomousRunObserver, TObserver>();
        return this;
    }

    /// <summary>
    /// Registers a display-only status hook (<see cref="IAutonomousStatusHook"/>).
    /// </summary>
    public AutonomousAssistantBuilder WithStatusHook<THook>()
        where THook : class, IAutonomousStatusHook
    {
        Services.RemoveAll<IAutonomousStatusHook>();
        Services.AddSingleton<IAutonomousStatusHook, THook>();
        return this;
    }

    /// <summary>
    /// Registers a model-used-plan hook (<see cref="IAutonomousPlanHook"/>).
    /// </summary>
    public AutonomousAssistantBuilder WithPlanHook<THook>()
        where THook : class, IAutonomousPlanHook
    {
        Services.RemoveAll<IAutonomousPlanHook>();
        Services.AddSingleton<IAutonomousPlanHook, THook>();
        return this;
    }

    /// <summary>
    /// Registers an <see cref="AutonomousRunOptions"/> validator (<see cref="IAutonomousRunOptionsValidator"/>),
    /// replacing the default one.
    /// </summary>
    public AutonomousAssistantBuilder WithRunOptionsValidator<TValidator>()
        where TValidator : class, IAutonomousRunOptionsValidator
    {
        Services.RemoveAll<IAutonomousRunOptionsValidator>();
        Services.AddSingleton<IAutonomousRunOptionsValidator, TValidator>();
        return this;
    }
}
