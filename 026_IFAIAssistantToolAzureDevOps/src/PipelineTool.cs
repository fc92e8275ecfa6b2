/*
 * Exposes Azure DevOps build and pipeline operations as a tool. ExecuteAsync maps a lowercased
 * action and its aliases, defaulting to "list", onto a handler that checks required ids, fills a
 * parameter dictionary and calls the external API with a pipelines_* operation name. Each
 * handler's JsonDocument then goes to a static formatter that turns it into plain text lines. The
 * list, status, definitions and logs formatters return the raw JSON as a success when reading
 * throws, while the run formatter reports failures. Triggering a run needs a pipeline id and
 * Confirmed set to true; otherwise only instructions are returned.
 */
using System.Text.Json;
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Tool.Abstractions;

namespace IF.AI.Assistant.Tool.AzureDevOps;

/// <summary>
///     Parameters for pipeline tool.
/// </summary>
public class PipelineParameters : ToolParameters
{
    /// <summary>
    /// Compared after lowercasing; null means "list".
    /// </summary>
    public string? Action { get; set; }
    /// <summary>
    /// Overrides the configured default project for this call.
    /// </summary>
    public string? Project { get; set; }
    /// <summary>
    /// Required by the status and logs actions.
    /// </summary>
    public int? BuildId { get; set; }
    /// <summary>
    /// Required by the run action.
    /// </summary>
    public int? PipelineId { get; set; }
    /// <summary>
    /// Used only by the run action and may be null.
    /// </summary>
    public string? Branch { get; set; }
    /// <summary>
    /// Count for list, 10 when unset; also sent for definitions, with 20 as the default there.
    /// </summary>
    public int? Top { get; set; }
    /// <summary>
    /// Must be true before run starts a pipeline; false returns instructions instead.
    /// </summary>
    public bool Confirmed { get; set; }
}

/// <summary>
///     Tool for Azure DevOps pipeline/build operations.
///     Thread-safe via BaseTool.
/// </summary>
public sealed class PipelineTool : BaseTool<PipelineParameters>
{
    private readonly IExternalApi _api;
    /// <summary>
    /// Supplies the default project when a call gives none.
    /// </summary>
    private readonly AzureDevOpsConfig _config;

    public PipelineTool(IExternalApi api, AzureDevOpsConfig config)
    {
        _api = api ?? throw new ArgumentNullException(nameof(api));
        _config = config ?? throw new ArgumentNullException(nameof(config));
    }

    public override string Name => "DevOpsPipeline";

    /// <summary>
    /// Lists the main action names; ExecuteAsync also accepts aliases such as "builds", "get",
    /// "log" and "trigger".
    /// </summary>
    public override string Description =>
        "Check Azure DevOps pipeline/build status. Actions:\n" +
        "- 'list': List recent builds\n" +
        "- 'status': Get status of a specific build\n" +
        "- 'definitions': List pipeline definitions\n" +
        "- 'logs': Get build logs\n" +
        "- 'run': Trigger a pipeline run (requires confirmation)";

    /// <summary>
    /// Lowercasing with the invariant culture lets "LIST" and "List" both reach ListBuildsAsync; an
    /// unknown action becomes a failure that names the accepted ones.
    /// </summary>
    protected override async Task<ToolResult> ExecuteAsync(PipelineParameters p, CancellationToken cancellationToken)
    {
        var action = p.Action?.ToLowerInvariant() ?? "list";

        return action switch
        {
            "list" or "builds" or "recent" => await ListBuildsAsync(p, cancellationToken),
            "status" or "get" => await GetBuildStatusAsync(p, cancellationToken),
            "definitions" or "pipelines" => await ListDefinitionsAsync(p, cancellationToken),
            "logs" or "log" => await GetBuildLogsAsync(p, cancellationToken),
            "run" or "trigger" => await TriggerPipelineAsync(p, cancellationToken),
            _ => ToolResult.Failure($"Unknown action '{action}'. Use 'list', 'status', 'definitions', 'logs', or 'run'.")
        };
    }

    private async Task<ToolResult> ListBuildsAsync(PipelineParameters p, CancellationToken ct)
    {
        // When the tool comes from the factory, the configuration has passed Enabled, which
        // requires a project, so the fallback project is set.
        var parameters = new Dictionary<string, object>
        {
            ["project"] = p.Project ?? _config.Project!,
            ["top"] = p.Top ?? 10,
            ["queryOrder"] = "QueueTimeDescending"
        };

        var result = await _api.CallAsync("pipelines_get_builds", parameters, ct);
        return FormatBuildsResult(result);
    }

    private async Task<ToolResult> GetBuildStatusAsync(PipelineParameters p, CancellationToken ct)
    {
        // A missing build id returns a failure before any request is made.
        if (!p.BuildId.HasValue)
        {
            return ToolResult.Failure("Build ID is required. Example: buildId=12345");
        }

        var parameters = new Dictionary<string, object>
        {
            ["project"] = p.Project ?? _config.Project!,
            ["buildId"] = p.BuildId.Value
        };

        var result = await _api.CallAsync("pipelines_get_build_status", parameters, ct);
        return FormatBuildStatusResult(result);
    }

    private async Task<ToolResult> ListDefinitionsAsync(PipelineParameters p, CancellationToken ct)
    {
        var parameters = new Dictionary<string, object>
        {
            ["project"] = p.Project ?? _config.Project!,
            ["top"] = p.Top ?? 20
        };

        var result = await _api.CallAsync("pipelines_get_build_definitions", parameters, ct);
        return FormatDefinitionsResult(result);
    }

    private async Task<ToolResult> GetBuildLogsAsync(PipelineParameters p, CancellationToken ct)
    {
        if (!p.BuildId.HasValue)
        {
            return ToolResult.Failure("Build ID is required for logs.");
        }

        var parameters = new Dictionary<string, object>
        {
            ["project"] = p.Project ?? _config.Project!,
            ["buildId"] = p.BuildId.Value
        };

        var result = await _api.CallAsync("pipelines_get_build_log", parameters, ct);
        return FormatLogsResult(result);
    }

    private async Task<ToolResult> TriggerPipelineAsync(PipelineParameters p, CancellationToken ct)
    {
        if (!p.PipelineId.HasValue)
        {
            return ToolResult.Failure("Pipeline ID is required to trigger a run.");
        }

        if (!p.Confirmed)
        {
            return ToolResult.Success(
                $"To trigger pipeline {p.PipelineId}, set confirmed=true. This will start a build.");
        }

        // A null Branch is stored as a null value; the API's GetParam turns it back into null, and
        // the run body then has no branch.
        var parameters = new Dictionary<string, object>
        {
            ["project"] = p.Project ?? _config.Project!,
            ["pipelineId"] = p.PipelineId.Value,
            ["branch"] = p.Branch!
        };

        var result = await _api.CallAsync("pipelines_run_pipeline", parameters, ct);
        return FormatRunResult(result);
    }

    /// <summary>
    /// Expects a "value" array; a document without one yields only the header line. The icon comes
    /// from result first and from status otherwise: result "failed" gives a line like "[FAIL] #42
    /// CI (manual)", while a build with no result and status "inProgress" gives "[...]".
    /// </summary>
    private static ToolResult FormatBuildsResult(JsonDocument result)
    {
        try
        {
            var lines = new List<string> { "== Recent Builds ==" };

            if (result.RootElement.TryGetProperty("value", out var items))
            {
                foreach (var b in items.EnumerateArray())
                {
                    // Missing fields default to 0 or an empty string; a present value of the wrong
                    // JSON kind throws and drops to the raw-JSON fallback.
                    var id = b.TryGetProperty("id", out var idP) ? idP.GetInt32() : 0;
                    var name = b.TryGetProperty("definition", out var defP) && defP.TryGetProperty("name", out var nameP)
                        ? nameP.GetString()
                        : "";
                    var status = b.TryGetProperty("status", out var statusP) ? statusP.GetString() : "";
                    var resultVal = b.TryGetProperty("result", out var resP) ? resP.GetString() : "";
                    var reason = b.TryGetProperty("reason", out var reasonP) ? reasonP.GetString() : "";

                    // ToLower on a null result yields null, which falls to the default arm and
                    // uses status instead.
                    var icon = resultVal?.ToLower() switch
                    {
                        "succeeded" => "[OK]",
                        "failed" => "[FAIL]",
                        "canceled" => "[X]",
                        _ => status?.ToLower() == "inprogress" ? "[...]" : "[?]"
                    };

                    lines.Add($"  {icon} #{id} {name} ({reason})");
                }
            }

            return ToolResult.Success(string.Join("\n", lines));
        }
        catch
        {
            // Any exception while reading returns the raw JSON text as a success, so the caller
            // still sees the data.
            return ToolResult.Success(result.RootElement.GetRawText());
        }
    }

    private static ToolResult FormatBuildStatusResult(JsonDocument result)
    {
        try
        {
            var root = result.RootElement;
            var id = root.TryGetProperty("id", out var idP) ? idP.GetInt32() : 0;
            var status = root.TryGetProperty("status", out var statusP) ? statusP.GetString() : "";
            var resultVal = root.TryGetProperty("result", out var resP) ? resP.GetString() : "";
            var definition =
                root.TryGetProperty("definition", out var defP) && defP.TryGetProperty("name", out var nameP)
                    ? nameP.GetString()
                    : "";
            var sourceBranch = root.TryGetProperty("sourceBranch", out var branchP) ? branchP.GetString() : "";
            var queueTime = root.TryGetProperty("queueTime", out var qtP) ? qtP.GetString() : "";

            // A finished result takes priority; otherwise status is shown uppercased, e.g.
            // "inProgress" becomes "INPROGRESS". "UNKNOWN" appears only when status is JSON null,
            // since a missing status is already an empty string.
            var statusStr = resultVal?.ToLower() switch
            {
                "succeeded" => "PASSED",
                "failed" => "FAILED",
                "canceled" => "CANCELED",
                _ => status?.ToUpper() ?? "UNKNOWN"
            };

            // The branch line drops the "refs/heads/" prefix, so "refs/heads/main" shows as
            // "main".
            var lines = new List<string>
            {
                $"== Build #{id} ==",
                "Pipeline: " + definition,
                "Status: " + statusStr,
                "Branch: " + sourceBranch?.Replace("refs/heads/", ""),
                "Queued: " + queueTime
            };

            return ToolResult.Success(string.Join("\n", lines));
        }
        catch
        {
            return ToolResult.Success(result.RootElement.GetRawText());
        }
    }

    private static ToolResult FormatDefinitionsResult(JsonDocument result)
    {
        try
        {
            var lines = new List<string> { "== Pipeline Definitions ==" };

            if (result.RootElement.TryGetProperty("value", out var items))
            {
                foreach (var d in items.EnumerateArray())
                {
                    var id = d.TryGetProperty("id", out var idP) ? idP.GetInt32() : 0;
                    var name = d.TryGetProperty("name", out var nameP) ? nameP.GetString() : "";
                    var path = d.TryGetProperty("path", out var pathP) ? pathP.GetString() : "";

                    // Each definition reads "[id] path/name", e.g. id 7, path "\Team" and name
                    // "CI" give "[7] \Team/CI".
                    lines.Add($"  [{id}] {path}/{name}");
                }
            }

            return ToolResult.Success(string.Join("\n", lines));
        }
        catch
        {
            return ToolResult.Success(result.RootElement.GetRawText());
        }
    }

    private static ToolResult FormatLogsResult(JsonDocument result)
    {
        try
        {
            var lines = new List<string> { "== Build Logs ==" };

            if (result.RootElement.TryGetProperty("value", out var items))
            {
                foreach (var item in items.EnumerateArray())
                {
                    var id = item.TryGetProperty("id", out var idP) ? idP.GetInt32() : 0;
                    var type = item.TryGetProperty("type", out var typeP) ? typeP.GetString() : "";

                    lines.Add($"  Log {id}: {type}");
                }

                // The blank line and hint are added only when a "value" property was found.
                lines.Add("");
                lines.Add("Use buildId and logId to get specific log content.");
            }

            return ToolResult.Success(string.Join("\n", lines));
        }
        catch
        {
            return ToolResult.Success(result.RootElement.GetRawText());
        }
    }

    /// <summary>
    /// An error document from the API has no "id", so a rejected run comes back here as a failure
    /// with its raw JSON. For a reply with id 81 and state "inProgress" the text reads "Pipeline
    /// run started. Run ID: 81, State: inProgress".
    /// </summary>
    private static ToolResult FormatRunResult(JsonDocument result)
    {
        try
        {
            // Reads "state", not "status", from the run response; a reply without an "id" is
            // reported as a failure.
            if (!result.RootElement.TryGetProperty("id", out var idP))
            {
                return ToolResult.Failure("Pipeline run was not accepted: " + result.RootElement.GetRawText());
            }
            var id = idP.GetInt32();
            var statusStr = result.RootElement.TryGetProperty("state", out var stateP) ? stateP.GetString() : "";

            return ToolResult.Success($"Pipeline run started. Run ID: {id}, State: {statusStr}");
        }
        catch
        {
            // Reached when reading throws, for example when "id" is not a number.
            return ToolResult.Failure("Pipeline run result could not be read.");
        }
    }
}
