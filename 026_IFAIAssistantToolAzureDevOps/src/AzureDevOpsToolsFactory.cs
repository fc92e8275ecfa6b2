using IF.AI.Assistant.Abstractions;

namespace IF.AI.Assistant.Tool.AzureDevOps;

/// <summary>
///     Factory for creating Azure DevOps tools.
/// </summary>
public sealed class AzureDevOpsToolsFactory : IAsyncDisposable
{
    private readonly AzureDevOpsConfig _config;
    private readonly AzureDevOpsApi _api;
    private bool _disposed;

    public AzureDevOpsToolsFactory(AzureDevOpsConfig config)
    {
        _config = config ?? throw new ArgumentNullException(nameof(config));
        _api = new AzureDevOpsApi(config);
    }

    /// <summary>
    ///     Whether the integration is fully configured (organization, project and PAT).
    /// </summary>
    public bool IsEnabled => _config.Enabled;

    /// <summary>
    ///     Creates all Azure DevOps tools.
    /// </summary>
    public IEnumerable<ITool> CreateTools()
    {
        // Yields nothing when the configuration is incomplete.
        if (!IsEnabled)
        {
            yield break;
        }

        // All three tools share the single API instance, so disposing the factory disposes it for
        // all of them.
        yield return new WorkItemTool(_api, _config);
        yield return new PipelineTool(_api, _config);
        yield return new PullRequestTool(_api, _config);
    }

    public async ValueTask DisposeAsync()
    {
        if (!_disposed)
        {
            // Delegates to the API, which releases the HttpClient used by every tool created here.
            await _api.DisposeAsync();
            _disposed = true;
        }
    }
}
