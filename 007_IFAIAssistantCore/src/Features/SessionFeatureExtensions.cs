/*
 * Registers session persistence: a SessionOptions singleton filled from configuration or a
 * callback, and an ISessionManager with a lifetime the caller chooses. Both overloads defer to
 * CreateSessionManager, which roots sessions in the configured working directory or, when none is
 * set, in a ".ifa" folder under the user profile.
 */
namespace IF.AI.Assistant.Core.Features;

using IF.AI.Assistant.Abstractions.Session;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

public static class SessionFeatureExtensions
{
    public static IServiceCollection AddSessionPersistence(
        this IServiceCollection services,
        IConfiguration? configuration = null,
        ServiceLifetime lifetime = ServiceLifetime.Singleton)
    {
        var options = new SessionOptions();
        // With no configuration, the options keep their defaults; Bind copies matching keys onto
        // the properties.
        configuration?.Bind(options);
        services.AddSingleton(options);

        // The factory runs each time the container creates an instance, so for scoped or transient
        // lifetimes it runs once per scope or per resolve.
        services.Add(new ServiceDescriptor(
            typeof(IF.AI.Assistant.Abstractions.Session.ISessionManager),
            sp => CreateSessionManager(sp, isolateInstance: lifetime != ServiceLifetime.Singleton),
            lifetime));

        return services;
    }

    public static IServiceCollection AddSessionPersistence(
        this IServiceCollection services,
        System.Action<SessionOptions> configure,
        ServiceLifetime lifetime = ServiceLifetime.Singleton)
    {
        var options = new SessionOptions();
        configure(options);
        services.AddSingleton(options);

        services.Add(new ServiceDescriptor(
            typeof(IF.AI.Assistant.Abstractions.Session.ISessionManager),
            sp => CreateSessionManager(sp, isolateInstance: lifetime != ServiceLifetime.Singleton),
            lifetime));

        return services;
    }

    private static IF.AI.Assistant.Abstractions.Session.ISessionManager CreateSessionManager(
        System.IServiceProvider sp,
        bool isolateInstance)
    {
        var options = sp.GetRequiredService<SessionOptions>();
        var workingDirectory = options.WorkingDirectory ?? GetDefaultAgentWorkingDirectory();

        // For any lifetime other than singleton, each manager gets its own folder so instances do
        // not share files; for example, a transient manager under ~/.ifa writes to
        // ~/.ifa/instances/ followed by 32 hex digits.
        if (isolateInstance)
        {
            workingDirectory = System.IO.Path.Combine(
                workingDirectory,
                "instances",
                System.Guid.NewGuid().ToString("N"));
        }

        return new Session.SessionManager(workingDirectory, options);
    }

    private static string GetDefaultAgentWorkingDirectory()
    {
        return System.IO.Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile),
            ".ifa");
    }
}
