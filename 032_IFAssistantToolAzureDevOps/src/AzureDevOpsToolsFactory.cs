using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IF.Assistant.Abstractions;

namespace IF.Assistant.Tool.AzureDevOps;

/// <summary>
/// Factory for creating Azure DevOps-backed tools.
/// </summary>
public sealed class AzureDevOpsToolsFactory : IAsyncDisposable
{
    private readonly AzureDevOpsConfig _config;
    private readonly AzureDevOpsApi _api;
    private bool _disposed;

    /// <summary>
    /// Create a new tools factory with the specified configuration.
    /// </summary>
    /// <param name="config">Azure DevOps configuration.</param>
    public AzureDevOpsToolsFactory(AzureDevOpsConfig config)
    {
        _config = config ?? throw new ArgumentNullException(nameof(config));
        // The factory owns this client and disposes it in DisposeAsync; every tool it creates
        // shares the same instance.
        _api = new AzureDevOpsApi(config);
    }

    /// <summary>
    /// Whether the integration is properly configured.
    /// </summary>
    public bool IsEnabled => _config.Enabled;

    /// <summary>
    /// Create all available Azure DevOps tools.
    /// </summary>
    /// <returns>Collection of configured tools.</returns>
    public IEnumerable<ITool> CreateTools()
    {
        // The iterator runs lazily, so this check happens when the tools are enumerated rather
        // than when CreateTools is called.
        if (!IsEnabled)
            yield break;

        // The tools get this factory's client, so they stop working once the factory is disposed.
        yield return new WorkItemTool(_api, _config);
        yield return new PipelineTool(_api, _config);
        yield return new PullRequestTool(_api, _config);
    }

    public async ValueTask DisposeAsync()
    {
        if (!_disposed)
        {
            await _api.DisposeAsync();
            _disposed = true;
        }
    }
}
