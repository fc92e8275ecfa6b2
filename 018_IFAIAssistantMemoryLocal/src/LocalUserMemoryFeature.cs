using IF.AI.Assistant.Abstractions.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;

namespace IF.AI.Assistant.Memory.Local;

/// <summary>
/// DI registration for <see cref="LocalUserMemory"/>.
///
/// Usage:
/// <code>
/// services.AddLocalUserMemory(options => {
///     options.MaxFacts = 500;
/// });
///
/// // Inject anywhere:
/// public class MyService(IUserMemory memory) { ... }
/// </code>
/// </summary>
public static class LocalUserMemoryFeature
{
    /// <summary>
    /// Registers <see cref="IUserMemory"/> as a singleton.
    /// </summary>
    public static IServiceCollection AddLocalUserMemory(
        this IServiceCollection services,
        Action<LocalUserMemoryOptions>? configure = null)
    {
        // Options are built once at registration, so later changes to the registered instance do
        // reach LocalUserMemory, because it shares the same object.
        var options = new LocalUserMemoryOptions();
        configure?.Invoke(options);

        services.AddSingleton(options);

        // Replace overrides any IUserMemory registered earlier, so calling this last wins.
        services.Replace(ServiceDescriptor.Singleton<IUserMemory>(sp =>
        {
            var logger = sp.GetRequiredService<ILoggerFactory>()
                .CreateLogger("IF.AI.Assistant.Memory.Local");

            return new LocalUserMemory(options, logger);
        }));

        return services;
    }
}
