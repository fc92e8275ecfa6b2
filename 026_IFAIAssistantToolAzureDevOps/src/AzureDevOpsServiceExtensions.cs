using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Tool.Abstractions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace IF.AI.Assistant.Tool.AzureDevOps;

/// <summary>
///     Extensions for registering Azure DevOps tools.
/// </summary>
public static class AzureDevOpsServiceExtensions
{
    /// <summary>
    ///     Registers Azure DevOps tools from IConfiguration.
    /// </summary>
    public static IServiceCollection AddAzureDevOps(this IServiceCollection services, IConfiguration configuration)
    {
        // Binds from the section passed in, so callers must hand in the Azure DevOps section
        // itself, not the root.
        var options = new AzureDevOpsOptions();
        configuration.Bind(options);
        return services.AddAzureDevOps(opts =>
        {
            opts.Organization = options.Organization;
            opts.Project = options.Project;
            opts.Team = options.Team;
            opts.PAT = options.PAT;
            opts.BaseUrl = options.BaseUrl;
            opts.SearchBaseUrl = options.SearchBaseUrl;
        });
    }

    /// <summary>
    ///     Registers Azure DevOps tools directly.
    /// </summary>
    public static IServiceCollection AddAzureDevOps(this IServiceCollection services,
        Action<AzureDevOpsOptions> configure)
    {
        var opts = new AzureDevOpsOptions();
        configure(opts);

        var config = new AzureDevOpsConfig
        {
            Organization = opts.Organization,
            Project = opts.Project,
            Team = opts.Team,
            PAT = opts.PAT,
            BaseUrl = opts.BaseUrl,
            SearchBaseUrl = opts.SearchBaseUrl
        };

        // Missing organization, project or PAT silently skips registration, leaving no tools in
        // the container.
        if (!config.Enabled)
        {
            return services;
        }

        // Register individual tools
        services.AddSingleton(config);
        services.AddSingleton<AzureDevOpsToolsFactory>();
        // Tools are created once per container; the factory owns the shared API client they all
        // use. Each is its own ITool service, so GetServices<ITool>() lists them beside the others.
        foreach (var index in Enumerable.Range(0, 3))
        {
            services.AddSingleton<ITool>(sp => sp.GetRequiredService<AzureDevOpsToolsFactory>().CreateTools().ElementAt(index));
        }

        return services;
    }
}

/// <summary>
///     Configuration options for Azure DevOps.
/// </summary>
public class AzureDevOpsOptions
{
    public string? Organization { get; set; }
    public string? Project { get; set; }
    public string? Team { get; set; }
    public string? PAT { get; set; }
    public string BaseUrl { get; set; } = "https://dev.azure.com/";
    public string SearchBaseUrl { get; set; } = "https://almsearch.dev.azure.com/";
}
