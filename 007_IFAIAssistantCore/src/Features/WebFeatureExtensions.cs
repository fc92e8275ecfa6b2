/*
 * Registers fetch, post and search web tools as ITool singletons, each with its own HttpClient
 * created when the tool is first resolved. WebToolsOptions carries the page-character limit for
 * fetch and the host list handed to the post tool.
 */
namespace IF.AI.Assistant.Core.Features;

using System;
using System.Collections.Generic;

using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Core.Tools;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

public class WebToolsOptions
{
    /// <summary>
    /// This property has no setter, so entries are added to the existing list rather than replacing
    /// it.
    /// </summary>
    public List<string> AllowedPostHosts { get; } = new();
    public int FetchPageChars { get; set; } = 14000;
}

public static class WebFeatureExtensions
{
    public static IServiceCollection AddWebTools(this IServiceCollection services)
    {
        return services.AddWebTools(options => { });
    }

    public static IServiceCollection AddWebTools(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        // The null-conditional call means a null configuration leaves the defaults in place
        // instead of throwing.
        return services.AddWebTools(options => configuration?.Bind(options));
    }

    public static IServiceCollection AddWebTools(
        this IServiceCollection services,
        Action<WebToolsOptions> configure)
    {
        var options = new WebToolsOptions();
        // The factories below read these options when each tool is resolved, after this callback
        // has already run.
        configure?.Invoke(options);

        services.AddSingleton<ITool>(sp =>
        {
            var client = WebFetchTool.CreateHttpClient();
            return new WebFetchTool(client, options.FetchPageChars);
        });

        services.AddSingleton<ITool>(sp =>
        {
            var client = WebPostTool.CreateHttpClient();
            // The 8000 is fixed here; only the allowed hosts come from the options.
            return new WebPostTool(client, 8000, options.AllowedPostHosts);
        });

        services.AddSingleton<ITool>(sp =>
        {
            var client = WebSearchTool.CreateHttpClient();
            return new WebSearchTool(client);
        });

        return services;
    }
}
