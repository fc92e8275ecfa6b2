/*
 * Exposes Azure DevOps work item operations as an assistant tool. ExecuteAsync lowercases the
 * Action and routes it to a handler. Each handler validates its required fields, fills defaults
 * from the shared config and makes one named call through the external API. Replies for listing,
 * reading, creating and searching go through static formatters that build short text. On any
 * exception, the list, single-item and search formatters return the raw JSON and the create
 * formatter returns a generic message, each as a success. Update ignores the reply and returns a
 * fixed message.
 */
using System.Text.Json;
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Tool.Abstractions;

namespace IF.AI.Assistant.Tool.AzureDevOps;

/// <summary>
///     Parameters for work item tool.
/// </summary>
public class WorkItemParameters : ToolParameters
{
    /// <summary>
    /// All members are optional; Id, Title and SearchText are the only ones any handler checks as
    /// required, and only for the actions that need them.
    /// </summary>
    public string? Action { get; set; }
    public string? Project { get; set; }
    public int? Id { get; set; }
    public string? Expand { get; set; }
    public bool? IncludeCompleted { get; set; }
    public int? Top { get; set; }
    public string? Title { get; set; }
    public string? Description { get; set; }
    public string? WorkItemType { get; set; }
    public string? AssignedTo { get; set; }
    public string? State { get; set; }
    public string? SearchText { get; set; }
}

/// <summary>
/// Tool for managing Azure DevOps work items.
/// Supports listing, getting, creating, and updating work items.
/// </summary>
public sealed class WorkItemTool : BaseTool<WorkItemParameters>
{
    /// <summary>
    /// Sends each named operation with its argument dictionary and returns the reply as a
    /// JsonDocument.
    /// </summary>
    private readonly IExternalApi _api;
    /// <summary>
    /// Supplies the default project for calls that take one.
    /// </summary>
    private readonly AzureDevOpsConfig _config;

    public WorkItemTool(IExternalApi api, AzureDevOpsConfig config)
    {
        _api = api ?? throw new ArgumentNullException(nameof(api));
        _config = config ?? throw new ArgumentNullException(nameof(config));
    }

    public override string Name => "DevOpsWorkItem";

    public override string Description =>
        "Manage Azure DevOps work items. Actions:\n" +
        "- 'mine': List work items assigned to me\n" +
        "- 'get': Get a specific work item by ID\n" +
        "- 'create': Create a new work item\n" +
        "- 'update': Update an existing work item\n" +
        "- 'search': Search for work items by text";

    protected override async Task<ToolResult> ExecuteAsync(WorkItemParameters p, CancellationToken cancellationToken)
    {
        // A null action lists the caller's items; an empty string is not null, so it falls to the
        // unknown-action failure.
        var action = p.Action?.ToLowerInvariant() ?? "mine";

        // Several aliases share a handler, e.g. "find", "search" and "query" all search.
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
        // Asks for items assigned to the current user, open only unless IncludeCompleted is set,
        // up to 20 by default.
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
        if (!p.Id.HasValue)
        {
            return ToolResult.Failure("Work item ID is required. Example: id=12345");
        }

        // Expand defaults to "relations" when not given.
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

        // Type defaults to "Task"; Description and AssignedTo stay in the dictionary as null when
        // absent.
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

        // Title, State and Description are sent even when null, and the reply is not read, so the
        // success message only reflects that the call returned without throwing.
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

        // Returns up to 10 matches by default.
        var result = await _api.CallAsync("search_workitem", new Dictionary<string, object?>
        {
            ["searchText"] = p.SearchText,
            ["project"] = p.Project ?? _config.Project,
            ["top"] = p.Top ?? 10
        }, ct);

        return FormatSearchResult(result);
    }

    #region Formatting

    private static ToolResult FormatWorkItemsResult(JsonDocument result, string header)
    {
        try
        {
            var lines = new List<string> { $"== {header} ==" };

            // List replies may hold the array under "workItems" or "value"; the first found is
            // used, and if neither exists only the header is returned.
            if (result.RootElement.TryGetProperty("workItems", out var items) ||
                result.RootElement.TryGetProperty("value", out items))
            {
                foreach (var item in items.EnumerateArray())
                {
                    var id = item.TryGetProperty("id", out var i) ? i.GetInt32() : 0;
                    // A missing "fields" object or title shows "Untitled"; state and type are read
                    // from the same fields element.
                    var title = item.TryGetProperty("fields", out var f) && f.TryGetProperty("System.Title", out var t)
                        ? t.GetString() : "Untitled";
                    var state = f.TryGetProperty("System.State", out var s) ? s.GetString() : "";
                    var type = f.TryGetProperty("System.WorkItemType", out var wt) ? wt.GetString() : "";

                    lines.Add($"  [{type}] #{id}: {title} ({state})");
                }

                // A second enumeration only detects emptiness, so an empty array yields the header
                // plus this notice.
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
            var item = result.RootElement;
            var id = item.TryGetProperty("id", out var i) ? i.GetInt32() : 0;
            // GetProperty throws when "fields" is absent, which sends the whole reply through the
            // raw-JSON fallback.
            var fields = item.GetProperty("fields");

            var title = fields.TryGetProperty("System.Title", out var t) ? t.GetString() : "";
            var state = fields.TryGetProperty("System.State", out var s) ? s.GetString() : "";
            var type = fields.TryGetProperty("System.WorkItemType", out var wt) ? wt.GetString() : "";
            // AssignedTo is read as an object with a displayName; when either is missing the line
            // shows "Unassigned".
            var assignedTo = fields.TryGetProperty("System.AssignedTo", out var at) && at.TryGetProperty("displayName", out var atn)
                ? atn.GetString() : "Unassigned";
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
                // Strip HTML tags for cleaner display
                var cleanDesc = System.Text.RegularExpressions.Regex.Replace(description ?? "", "<[^>]+>", "");
                // Tags are removed before measuring, so "<p>Fix bug</p>" becomes "Fix bug" and
                // only visible text counts toward the 200-character cut.
                if (cleanDesc.Length > 200)
                    cleanDesc = cleanDesc[..200] + "...";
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
            // A reply without "id" reports "#0"; only an exception switches to the generic
            // message.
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

            // Search hits sit under "results" with lowercase field keys, and the ID is read as a
            // string; items without "fields" are skipped, and an empty or missing array gives just
            // the header with no not-found line.
            if (root.TryGetProperty("results", out var items))
            {
                foreach (var item in items.EnumerateArray())
                {
                    if (item.TryGetProperty("fields", out var fields))
                    {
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
            return ToolResult.Success(result.RootElement.GetRawText());
        }
    }

    #endregion
}
