/*
 * Exposes Azure DevOps work item operations as a named tool. ExecuteAsync lowercases the action,
 * defaulting to "mine", and maps it with aliases to one handler. Each handler validates its
 * required parameters, fills defaults from the shared config project and fixed values, and sends
 * an argument dictionary through the external API. Responses go to static formatters that build
 * plain text lines and fall back to the raw JSON, still as success, when reading it throws.
 * Single-item descriptions are stripped of HTML tags with a source-generated regex before they are
 * truncated.
 */
using IF.Assistant.Abstractions;
using IF.Assistant.Tool.Abstractions;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace IF.Assistant.Tool.AzureDevOps;

public sealed partial class WorkItemTool : BaseTool<WorkItemParameters>
{
    /// <summary>
    /// All operations reach Azure DevOps through this gateway, each under its own operation name.
    /// </summary>
    private readonly IExternalApi _api;
    private readonly AzureDevOpsConfig _config;

    /// <summary>
    /// A null for either dependency throws here at construction.
    /// </summary>
    public WorkItemTool(IExternalApi api, AzureDevOpsConfig config)
    {
        _api = api ?? throw new ArgumentNullException(nameof(api));
        _config = config ?? throw new ArgumentNullException(nameof(config));
    }

    public override string Name => "DevOpsWorkItem";
    public override string Description => @"Manage Azure DevOps work items. Actions:
- 'mine': List work items assigned to me
- 'get': Get a specific work item by ID
- 'create': Create a new work item
- 'update': Update an existing work item
- 'search': Search for work items by text";

    protected override async Task<ToolResult> ExecuteAsync(WorkItemParameters p, CancellationToken cancellationToken)
    {
        // A null action means 'mine'. Matching is case-insensitive, and anything outside the
        // switch returns a failure that lists the main action names.
        var action = p.Action?.ToLowerInvariant() ?? "mine";

        return action switch
        {
            "mine" or "mywork" or "assigned" => await GetMyWorkItemsAsync(p, cancellationToken),
            "read" or "get" => await GetWorkItemAsync(p, cancellationToken),
            "create" or "new" => await CreateWorkItemAsync(p, cancellationToken),
            "edit" or "update" => await UpdateWorkItemAsync(p, cancellationToken),
            "find" or "search" or "query" => await SearchWorkItemsAsync(p, cancellationToken),
            _ => ToolResult.Failure($"Unknown action '{action}'. Use 'mine', 'get', 'create', 'update', or 'search'.")
        };
    }

    private async Task<ToolResult> GetMyWorkItemsAsync(WorkItemParameters p, CancellationToken ct)
    {
        // Completed items are included only when the caller asks for them, and at most 20 are
        // requested unless Top says otherwise.
        var result = await _api.CallAsync("wit_my_work_items", new Dictionary<string, object?>
        {
            ["project"] = p.Project ?? _config.Project,
            ["type"] = "assignedtome",
            ["includeCompleted"] = p.IncludeCompleted ?? false,
            ["top"] = p.Top ?? 20
        }, ct);

        return FormatWorkItemsResult(result, "My Work Items");
    }

    private async Task<ToolResult> GetWorkItemAsync(WorkItemParameters p, CancellationToken ct)
    {
        // Only the ID is required here; the project comes from config when absent, and relations
        // are expanded unless Expand names something else.
        if (!p.Id.HasValue)
        {
            return ToolResult.Failure("Work item ID is required. Example: id=12345");
        }

        var result = await _api.CallAsync("wit_get_work_item", new Dictionary<string, object?>
        {
            ["project"] = p.Project ?? _config.Project,
            ["id"] = p.Id.Value,
            ["expand"] = p.Expand ?? "relations"
        }, ct);

        return FormatSingleWorkItemResult(result);
    }

    private async Task<ToolResult> CreateWorkItemAsync(WorkItemParameters p, CancellationToken ct)
    {
        if (string.IsNullOrEmpty(p.Title))
        {
            return ToolResult.Failure("Title is required to create a work item.");
        }

        // WorkItemType defaults to 'Task', while a null Description or AssignedTo is sent as null.
        var result = await _api.CallAsync("wit_create_work_item", new Dictionary<string, object?>
        {
            ["project"] = p.Project ?? _config.Project,
            ["workItemType"] = p.WorkItemType ?? "Task",
            ["title"] = p.Title,
            ["description"] = p.Description,
            ["assignedTo"] = p.AssignedTo
        }, ct);

        return FormatCreateResult(result);
    }

    private async Task<ToolResult> UpdateWorkItemAsync(WorkItemParameters p, CancellationToken ct)
    {
        if (!p.Id.HasValue)
        {
            return ToolResult.Failure("Work item ID is required for update.");
        }

        // Fields the caller did not set are sent as null, and no project is included. The response
        // is not read, so success is reported whenever the call returns without throwing.
        await _api.CallAsync("wit_update_work_item", new Dictionary<string, object?>
        {
            ["id"] = p.Id.Value,
            ["title"] = p.Title,
            ["state"] = p.State,
            ["description"] = p.Description
        }, ct);

        return ToolResult.Success($"Work item {p.Id} updated successfully.");
    }

    private async Task<ToolResult> SearchWorkItemsAsync(WorkItemParameters p, CancellationToken ct)
    {
        if (string.IsNullOrEmpty(p.SearchText))
        {
            return ToolResult.Failure("Search text is required.");
        }

        // Top defaults to 10 here, half the default used for the assigned-items list.
        var result = await _api.CallAsync("search_workitem", new Dictionary<string, object?>
        {
            ["searchText"] = p.SearchText,
            ["project"] = p.Project ?? _config.Project,
            ["top"] = p.Top ?? 10
        }, ct);

        return FormatSearchResult(result);
    }

    private static ToolResult FormatWorkItemsResult(JsonDocument result, string header)
    {
        try
        {
            var lines = new List<string> { $"== {header} ==" };
            
            // Accepts either a 'workItems' or a 'value' array, and if neither exists only the
            // header is returned.
            if (result.RootElement.TryGetProperty("workItems", out var items) ||
                result.RootElement.TryGetProperty("value", out items))
            {
                foreach (var item in items.EnumerateArray())
                {
                    var id = item.TryGetProperty("id", out var i) ? i.GetInt32() : 0;
                    var fields = item.TryGetProperty("fields", out var f) ? f : new JsonElement();
                    var title = fields.TryGetProperty("System.Title", out var t) ? t.GetString() : "Untitled";
                    var state = fields.TryGetProperty("System.State", out var s) ? s.GetString() : "";
                    var type = fields.TryGetProperty("System.WorkItemType", out var wt) ? wt.GetString() : "";
                    
                    // For example, this produces '  [Bug] #123: Crash on save (Active)'.
                    lines.Add($"  [{type}] #{id}: {title} ({state})");
                }
                
                // The second enumeration only detects an empty array, so the 'No work items
                // found.' line appears just for an empty list.
                if (!items.EnumerateArray().Any())
                {
                    lines.Add("  No work items found.");
                }
            }

            return ToolResult.Success(string.Join("\n", lines));
        }
        catch
        {
            return ToolResult.Success(result.RootElement.GetRawText());
        }
    }

    private static ToolResult FormatSingleWorkItemResult(JsonDocument result)
    {
        try
        {
            var root = result.RootElement;
            var id = root.TryGetProperty("id", out var i) ? i.GetInt32() : 0;
            // Unlike in the list formatter, 'fields' is required here: GetProperty throws if it is
            // absent, and the catch then returns the raw JSON.
            var fields = root.GetProperty("fields");
            
            var title = fields.TryGetProperty("System.Title", out var t) ? t.GetString() : "";
            var state = fields.TryGetProperty("System.State", out var s) ? s.GetString() : "";
            var type = fields.TryGetProperty("System.WorkItemType", out var wt) ? wt.GetString() : "";
            // AssignedTo is read as an object with a displayName, and if either is missing the
            // line shows 'Unassigned'.
            var assignedTo = fields.TryGetProperty("System.AssignedTo", out var a) && a.TryGetProperty("displayName", out var an) ? an.GetString() : "Unassigned";
            var description = fields.TryGetProperty("System.Description", out var d) ? d.GetString() : "";
            
            var lines = new List<string>
            {
                $"== Work Item #{id} ==",
                $"Type: {type}",
                $"Title: {title}",
                $"State: {state}",
                $"Assigned To: {assignedTo}"
            };

            if (!string.IsNullOrEmpty(description))
            {
                // HTML tags are stripped before truncating, so the 200-character limit counts
                // visible text only; entities such as &amp; are left as they are.
                var cleanDesc = HtmlTagRegex().Replace(description ?? "", "");
                if (cleanDesc.Length > 200) cleanDesc = cleanDesc[..200] + "...";
                lines.Add($"Description: {cleanDesc}");
            }

            return ToolResult.Success(string.Join("\n", lines));
        }
        catch
        {
            return ToolResult.Success(result.RootElement.GetRawText());
        }
    }

    private static ToolResult FormatCreateResult(JsonDocument result)
    {
        try
        {
            // Reads the created item's top-level 'id', so a missing ID prints '#0'.
            var id = result.RootElement.TryGetProperty("id", out var i) ? i.GetInt32() : 0;
            return ToolResult.Success($"Created work item #{id}");
        }
        catch
        {
            return ToolResult.Success("Work item created.");
        }
    }

    private static ToolResult FormatSearchResult(JsonDocument result)
    {
        try
        {
            var lines = new List<string> { "== Search Results ==" };
            var root = result.RootElement;
            
            // Search results sit under 'results' and use lowercase field keys, unlike the
            // 'System.' keys the other formatters read. Entries without 'fields' are skipped.
            if (root.TryGetProperty("results", out var items))
            {
                foreach (var item in items.EnumerateArray())
                {
                    if (item.TryGetProperty("fields", out var fields))
                    {
                        // Each value is read with GetString, so it must be a JSON string; any
                        // other kind makes GetString throw, and the catch returns the raw JSON.
                        var id = fields.TryGetProperty("system.id", out var i) ? i.GetString() : "";
                        var title = fields.TryGetProperty("system.title", out var t) ? t.GetString() : "";
                        var state = fields.TryGetProperty("system.state", out var s) ? s.GetString() : "";
                        lines.Add($"  #{id}: {title} ({state})");
                    }
                }
            }

            return ToolResult.Success(string.Join("\n", lines));
        }
        catch
        {
            var root = result.RootElement;
            return ToolResult.Success(root.GetRawText());
        }
    }

    /// <summary>
    /// Matches any run from '&lt;' to the next '&gt;' with at least one character between, so
    /// '&lt;p&gt;Hi&lt;/p&gt;' becomes 'Hi', while a lone '&lt;' with no closing '&gt;' stays in
    /// place.
    /// </summary>
    [GeneratedRegex(@"<[^>]+>")]
    private static partial Regex HtmlTagRegex();
}
