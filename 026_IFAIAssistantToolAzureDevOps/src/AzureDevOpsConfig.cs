using IF.AI.Assistant.Tool.Abstractions;

namespace IF.AI.Assistant.Tool.AzureDevOps;

/// <summary>
///     Configuration for Azure DevOps integration.
/// </summary>
public class AzureDevOpsConfig
{
    /// <summary>
    ///     Azure DevOps organization name.
    /// </summary>
    public string? Organization { get; set; }

    /// <summary>
    ///     Default project name.
    /// </summary>
    public string? Project { get; set; }

    /// <summary>
    ///     Team name (optional).
    /// </summary>
    public string? Team { get; set; }

    /// <summary>
    ///     PAT (Personal Access Token) for authentication.
    /// </summary>
    public string? PAT { get; set; }

    /// <summary>
    ///     REST host; the organization is appended to it.
    /// </summary>
    public string BaseUrl { get; set; } = "https://dev.azure.com/";

    /// <summary>
    ///     Search REST host; the organization is appended to it.
    /// </summary>
    public string SearchBaseUrl { get; set; } = "https://almsearch.dev.azure.com/";

    /// <summary>
    ///     Whether AzureDevOps tools are enabled.
    /// </summary>
    public bool Enabled => !string.IsNullOrEmpty(Organization) && !string.IsNullOrEmpty(Project) &&
                           !string.IsNullOrEmpty(PAT);
}
