using System;
using System.Collections.Generic;
using System.Linq;
using IF.Assistant.Abstractions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace IF.Assistant.Tool.AzureDevOps;

/// <summary>
/// Extension methods for registering Azure DevOps integration.
/// </summary>
public static class AzureDevOpsServiceExtensions
{
    /// <summary>
    /// Add Azure DevOps integration using configuration binding.
    /// </summary>
    public static IServiceCollection AddAzureDevOps(this IServiceCollection services, IConfiguration configuration)
    {
        // Binds from the section that is passed in, so callers supply the Azure DevOps section
        // rather than the root configuration.
        var options = new AzureDevOpsOptions();
        configuration.Bind(options);

        return services.AddAzureDevOps(p =>
        {
            p.Organization = options.Organization;
            p.Project = options.Project;
            p.Team = options.Team;
            p.PAT = options.PAT;
        });
    }

    /// <summary>
    /// Add Azure DevOps integration with custom options.
    /// </summary>
    public static IServiceCollection AddAzureDevOps(this IServiceCollection services, Action<AzureDevOpsOptions> configure)
    {
        var options = new AzureDevOpsOptions();
        configure(options);

        var config = new AzureDevOpsConfig
        {
            Organization = options.Organization,
            Project = options.Project,
            Team = options.Team,
            PAT = options.PAT
        };

        // Without an organization, project and token, nothing is registered, so the tools never
        // appear.
        if (!config.Enabled)
            return services;

        services.AddSingleton(config);
        services.AddSingleton<AzureDevOpsToolsFactory>();
        // Registered as IEnumerable<ITool>, which the resolver below asks for.
        services.AddSingleton<IEnumerable<ITool>>(sp =>
            sp.GetRequiredService<AzureDevOpsToolsFactory>().CreateTools());
        // Resolves to only the first tool, and to null when the list is empty.
        services.AddSingleton<ITool>(sp =>
            sp.GetRequiredService<IEnumerable<ITool>>().FirstOrDefault()!);

        return services;
    }
}

/// <summary>
/// Options for configuring Azure DevOps integration.
/// </summary>
public class AzureDevOpsOptions
{
    /// <summary>
    /// Azure DevOps organization name.
    /// </summary>
    public string? Organization { get; set; }

    /// <summary>
    /// Default project name.
    /// </summary>
    public string? Project { get; set; }

    /// <summary>
    /// Default team name.
    /// </summary>
    public string? Team { get; set; }

    /// <summary>
    /// Personal Access Token for authentication.
    /// </summary>
    public string? PAT { get; set; }
}
