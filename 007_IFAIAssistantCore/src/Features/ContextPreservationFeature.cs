/*
 * Registers the context-preservation services for dependency injection: one configured options
 * instance, then a token budget manager, importance scorer, conversation summarizer and
 * preservation manager. Each of these is built from the container and resolves that same options
 * singleton.
 */
namespace IF.AI.Assistant.Core.Features;

using System;

using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.Context;
using IF.AI.Assistant.Core.Context;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

public static class ContextPreservationFeature
{
    public static IServiceCollection AddContextPreservation(this IServiceCollection services)
    {
        return services.AddContextPreservation(_ => { });
    }

    public static IServiceCollection AddContextPreservation(
        this IServiceCollection services,
        Action<ContextPreservationOptions> configure)
    {
        var opts = new ContextPreservationOptions();
        // The callback runs right away, during registration, and not later when services are
        // resolved.
        configure(opts);

        // This is a plain AddSingleton, unlike the TryAdd calls below, so calling this method
        // twice adds two options registrations; GetRequiredService then returns the last one.
        services.AddSingleton(opts);
        services.TryAddSingleton<ITokenBudgetManager>(sp => new TokenBudgetManager(sp.GetRequiredService<ContextPreservationOptions>()));
        services.TryAddSingleton<IMessageImportanceScorer, MessageImportanceScorer>();
        // The summarizer needs an IAssistantBackend registered by the host, and resolving it
        // throws when none is present.
        services.TryAddSingleton<IConversationSummarizer>(sp => new ConversationSummarizer(sp.GetRequiredService<IAssistantBackend>(), sp.GetRequiredService<Microsoft.Extensions.Logging.ILogger<ConversationSummarizer>>()));
        services.TryAddSingleton<ContextPreservationManager>(sp => new ContextPreservationManager(sp.GetRequiredService<ITokenBudgetManager>(), sp.GetRequiredService<IMessageImportanceScorer>(), sp.GetRequiredService<IConversationSummarizer>(), sp.GetRequiredService<ContextPreservationOptions>(), sp.GetRequiredService<Microsoft.Extensions.Logging.ILogger<ContextPreservationManager>>()));

        return services;
    }
}
