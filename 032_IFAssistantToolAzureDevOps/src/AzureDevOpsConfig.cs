namespace IF.Assistant.Tool.AzureDevOps;

/// <summary>
/// Configuration for the Azure DevOps integration.
/// </summary>
public class AzureDevOpsConfig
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

    /// <summary>
    /// Whether the integration is properly configured.
    /// </summary>
    public bool Enabled => !string.IsNullOrEmpty(Organization) && !string.IsNullOrEmpty(Project) && !string.IsNullOrEmpty(PAT);
}
