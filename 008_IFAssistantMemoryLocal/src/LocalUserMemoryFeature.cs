using System;
using IF.Assistant.Abstractions.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace IF.Assistant.Memory.Local;

/// <summary>
/// Extension methods for registering local user memory services.
/// </summary>
public static class LocalUserMemoryFeature
{
    /// <summary>
    /// Adds local file-based user memory to the service collection.
    /// Replaces the default no-op <see cref="IUserMemory"/> registration.
    /// </summary>
    /// <remarks>
    /// This feature must be registered in application code AFTER Core's AddAssistantFeatures().
    /// It cannot be included in the Skills[] list because user memory is application infrastructure,
    /// not an assistant skill — the assistant must never have write access.
    /// </remarks>
    public static IServiceCollection AddLocalUserMemory(
        this IServiceCollection services,
        Action<LocalUserMemoryOptions>? configure = null)
    {
        // The options are created and configured once, here, and the same instance is shared by
        // the registration and the memory.
        var options = new LocalUserMemoryOptions();
        configure?.Invoke(options);

        // The options are also registered so other services can read the same configured limits.
        services.AddSingleton(options);

        // Replace the NullUserMemory registration
        services.Replace(ServiceDescriptor.Singleton<IUserMemory>(sp =>
        {
            var logger = sp.GetRequiredService<Microsoft.Extensions.Logging.ILoggerFactory>()
                .CreateLogger("IF.Assistant.Memory.Local");
            // The store is not loaded here, so the caller must call LoadAsync before the first
            // read.
            return new LocalUserMemory(options, logger);
        }));

        return services;
    }
}
