/*
 * Exposes Azure DevOps builds and pipelines as an assistant tool. ExecuteAsync normalizes the
 * requested action and picks a handler. Each handler checks its inputs, calls the external API by
 * operation name with a parameter dictionary, and turns the returned JSON into a short text
 * report. The project comes from the parameters or falls back to the configured default. Starting
 * a run needs an explicit confirmed flag, so a first call without it only explains what would
 * happen. Every formatter reads optional properties with fallbacks and, if the JSON has an
 * unexpected shape, returns the raw JSON text instead of failing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IF.Assistant.Abstractions;
using IF.Assistant.Tool.Abstractions;

namespace IF.Assistant.Tool.AzureDevOps;

/// <summary>
/// Tool for checking Azure DevOps pipeline/build status.
/// </summary>
public sealed class PipelineTool : BaseTool<PipelineParameters>
{
    /// <summary>
    /// Any IExternalApi implementation fits if it accepts the operation names used below; results
    /// come back as JsonDocument.
    /// </summary>
    private readonly IExternalApi _api;
    /// <summary>
    /// Used only as the fallback when the parameters name no project.
    /// </summary>
    private readonly AzureDevOpsConfig _config;

    public PipelineTool(IExternalApi api, AzureDevOpsConfig config)
    {
        _api = api ?? throw new ArgumentNullException(nameof(api));
        _config = config ?? throw new ArgumentNullException(nameof(config));
    }

    public override string Name => "DevOpsPipeline";
    /// <summary>
    /// Lists the main action names; ExecuteAsync also accepts aliases such as "builds", "recent",
    /// "get", "pipelines", "log" and "trigger".
    /// </summary>
    public override string Description => "Check Azure DevOps pipeline/build status. Actions:\n" +
                                         "- 'list': List recent builds\n" +
                                         "- 'status': Get status of a specific build\n" +
                                         "- 'definitions': List pipeline definitions\n" +
                                         "- 'logs': Get build logs\n" +
                                         "- 'run': Trigger a pipeline run (requires confirmation)";

    protected override async Task<ToolResult> ExecuteAsync(PipelineParameters p, CancellationToken cancellationToken)
    {
        // A null action means "list". Lower-casing makes matching case-insensitive, so "Status"
        // reaches the status handler.
        var action = p.Action?.ToLowerInvariant() ?? "list";

        // The fallback arm echoes the lower-cased action in its failure message.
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
        // "top" defaults to 10 when the caller gives none.
        var result = await _api.CallAsync("pipelines_get_builds", new Dictionary<string, object?>
        {
            ["project"] = p.Project ?? _config.Project,
            ["top"] = p.Top ?? 10,
            ["queryOrder"] = "QueueTimeDescending"
        }, ct);

        var formatted = FormatBuildsResult(result);
        return formatted;
    }

    private async Task<ToolResult> GetBuildStatusAsync(PipelineParameters p, CancellationToken ct)
    {
        // A missing build ID fails before any API call is made.
        if (!p.BuildId.HasValue)
            return ToolResult.Failure("Build ID is required. Example: buildId=12345");

        var result = await _api.CallAsync("pipelines_get_build_status", new Dictionary<string, object?>
        {
            ["project"] = p.Project ?? _config.Project,
            ["buildId"] = p.BuildId.Value
        }, ct);

        var formatted = FormatBuildStatusResult(result);
        return formatted;
    }

    private async Task<ToolResult> ListDefinitionsAsync(PipelineParameters p, CancellationToken ct)
    {
        // The definitions list uses a default of 20 rather than the builds default of 10.
        var result = await _api.CallAsync("pipelines_get_build_definitions", new Dictionary<string, object?>
        {
            ["project"] = p.Project ?? _config.Project,
            ["top"] = p.Top ?? 20
        }, ct);

        var formatted = FormatDefinitionsResult(result);
        return formatted;
    }

    private async Task<ToolResult> GetBuildLogsAsync(PipelineParameters p, CancellationToken ct)
    {
        if (!p.BuildId.HasValue)
            return ToolResult.Failure("Build ID is required for logs.");

        var result = await _api.CallAsync("pipelines_get_build_log", new Dictionary<string, object?>
        {
            ["project"] = p.Project ?? _config.Project,
            ["buildId"] = p.BuildId.Value
        }, ct);

        var formatted = FormatLogsResult(result);
        return formatted;
    }

    private async Task<ToolResult> TriggerPipelineAsync(PipelineParameters p, CancellationToken ct)
    {
        // The ID check comes before the confirmation gate, so a missing ID is a failure even when
        // the call is unconfirmed.
        if (!p.PipelineId.HasValue)
            return ToolResult.Failure("Pipeline ID is required to trigger a run.");

        if (!p.Confirmed)
        {
            // Returns success with instructions and sends nothing. The caller must repeat the call
            // with confirmed=true to start a build.
            return ToolResult.Success($"To trigger pipeline {p.PipelineId}, set confirmed=true. This will start a build.");
        }

        var result = await _api.CallAsync("pipelines_run_pipeline", new Dictionary<string, object?>
        {
            ["project"] = p.Project ?? _config.Project,
            ["pipelineId"] = p.PipelineId.Value,
            ["branch"] = p.Branch
        }, ct);

        var formatted = FormatRunResult(result);
        return formatted;
    }

    /// <summary>
    /// Expects a "value" array. A root without one, such as an error wrapper, yields only the
    /// header line. A "value" that is not an array makes EnumerateArray throw, and the catch then
    /// returns the raw JSON.
    /// </summary>
    private static ToolResult FormatBuildsResult(System.Text.Json.JsonDocument result)
    {
        try
        {
            var lines = new List<string> { "== Recent Builds ==" };
            if (result.RootElement.TryGetProperty("value", out var builds))
            {
                foreach (var build in builds.EnumerateArray())
                {
                    // Missing properties fall back to 0 or empty text. A property that is present
                    // but of the wrong type, such as an id given as a string, throws and sends the
                    // whole result to the raw-JSON fallback.
                    var id = build.TryGetProperty("id", out var bid) ? bid.GetInt32() : 0;
                    var def = build.TryGetProperty("definition", out var d) && d.TryGetProperty("name", out var n) ? n.GetString() : "";
                    var status = build.TryGetProperty("status", out var s) ? s.GetString() : "";
                    var res = build.TryGetProperty("result", out var r) ? r.GetString() : "";
                    var reason = build.TryGetProperty("reason", out var rs) ? rs.GetString() : "";

                    // The result decides first, and the status matters only when the result is not
                    // one of the three known values. For example, no result with status
                    // "inProgress" gives "[...]", while "partiallySucceeded" with status
                    // "completed" gives "[?]".
                    var icon = res?.ToLower() switch
                    {
                        "succeeded" => "[OK]",
                        "failed" => "[FAIL]",
                        "canceled" => "[X]",
                        _ when status?.ToLower() == "inprogress" => "[...]",
                        _ => "[?]"
                    };

                    // Produces a line such as "  [OK] #123 CI (manual)".
                    lines.Add($"  {icon} #{id} {def} ({reason})");
                }
            }
            return ToolResult.Success(string.Join("\n", lines));
        }
        catch
        {
            return ToolResult.Success(result.RootElement.GetRawText());
        }
    }

    private static ToolResult FormatBuildStatusResult(System.Text.Json.JsonDocument result)
    {
        try
        {
            // A single build is the whole response, so fields are read straight from the root.
            var build = result.RootElement;
            var id = build.TryGetProperty("id", out var bid) ? bid.GetInt32() : 0;
            var status = build.TryGetProperty("status", out var s) ? s.GetString() : "";
            var res = build.TryGetProperty("result", out var r) ? r.GetString() : "";
            var def = build.TryGetProperty("definition", out var d) && d.TryGetProperty("name", out var n) ? n.GetString() : "";
            var sourceBranch = build.TryGetProperty("sourceBranch", out var b) ? b.GetString() : "";
            var queueTime = build.TryGetProperty("queueTime", out var qt) ? qt.GetString() : "";

            // Known results map to fixed words; otherwise the status is upper-cased, so
            // "inProgress" becomes "INPROGRESS". "UNKNOWN" appears only when status is a JSON
            // null, because a missing status is already "".
            var statusDisplay = res?.ToLower() switch
            {
                "succeeded" => "PASSED",
                "failed" => "FAILED",
                "canceled" => "CANCELED",
                _ => status?.ToUpper() ?? "UNKNOWN"
            };

            // The branch loses its "refs/heads/" prefix, so "refs/heads/main" shows as "main". The
            // queue time is printed as the raw string from the response.
            var lines = new List<string>
            {
                $"== Build #{id} ==",
                $"Pipeline: {def}",
                $"Status: {statusDisplay}",
                $"Branch: {sourceBranch?.Replace("refs/heads/", "")}",
                $"Queued: {queueTime}"
            };

            return ToolResult.Success(string.Join("\n", lines));
        }
        catch
        {
            return ToolResult.Success(result.RootElement.GetRawText());
        }
    }

    private static ToolResult FormatDefinitionsResult(System.Text.Json.JsonDocument result)
    {
        try
        {
            var lines = new List<string> { "== Pipeline Definitions ==" };
            if (result.RootElement.TryGetProperty("value", out var defs))
            {
                foreach (var def in defs.EnumerateArray())
                {
                    var id = def.TryGetProperty("id", out var did) ? did.GetInt32() : 0;
                    var name = def.TryGetProperty("name", out var n) ? n.GetString() : "";
                    var path = def.TryGetProperty("path", out var p) ? p.GetString() : "";
                    // Each line shows the ID in brackets, then the definition's folder path and
                    // name joined by a slash.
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

    private static ToolResult FormatLogsResult(System.Text.Json.JsonDocument result)
    {
        try
        {
            var lines = new List<string> { "== Build Logs ==" };
            // The blank line and the hint below are added only when a "value" array exists.
            if (result.RootElement.TryGetProperty("value", out var logs))
            {
                foreach (var log in logs.EnumerateArray())
                {
                    var id = log.TryGetProperty("id", out var iid) ? iid.GetInt32() : 0;
                    var type = log.TryGetProperty("type", out var t) ? t.GetString() : "";
                    lines.Add($"  Log {id}: {type}");
                }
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

    private static ToolResult FormatRunResult(System.Text.Json.JsonDocument result)
    {
        try
        {
            // An error wrapper has no id or state, so a reply without an id is reported as a
            // failure with the raw response.
            if (!result.RootElement.TryGetProperty("id", out var iid))
                return ToolResult.Failure($"Pipeline run failed: {result.RootElement.GetRawText()}");
            // A non-numeric id throws here and lands in the catch, which reports the run as
            // triggered without an ID.
            var id = iid.GetInt32();
            var state = result.RootElement.TryGetProperty("state", out var s) ? s.GetString() : "";
            return ToolResult.Success($"Pipeline run started. Run ID: {id}, State: {state}");
        }
        catch
        {
            // Any other exception while reading the reply also ends in this generic success
            // message.
            return ToolResult.Success($"Pipeline run triggered.");
        }
    }
}
