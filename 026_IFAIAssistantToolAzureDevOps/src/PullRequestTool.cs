/*
 * Exposes Azure DevOps pull request operations as an assistant tool. ExecuteAsync reads the Action
 * string and picks a handler. Each handler checks its required fields, fills defaults from the
 * shared config and makes one named call through the external API. List, details, create and
 * thread replies come back as JsonDocument and go through static formatters that turn them into
 * short text, while both comment paths ignore the reply and return a fixed message. Each of the
 * four formatters catches any exception and returns a success instead: the list, details and
 * threads formatters return the raw JSON and the create formatter returns a generic message.
 */
using System.Text.Json;
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Tool.Abstractions;

namespace IF.AI.Assistant.Tool.AzureDevOps;

/// <summary>
///     Parameters for pull request tool.
/// </summary>
public class PullRequestParameters : ToolParameters
{
    /// <summary>
    /// Every member is nullable so a caller can send only what its action needs; each handler
    /// checks its own required members and fills others with defaults.
    /// </summary>
    public string? Action { get; set; }
    public string? Project { get; set; }
    public string? Status { get; set; }
    public int? Top { get; set; }
    public int? PullRequestId { get; set; }
    public string? RepositoryId { get; set; }
    public string? SourceBranch { get; set; }
    public string? TargetBranch { get; set; }
    public string? Title { get; set; }
    public string? Description { get; set; }
    public bool? IsDraft { get; set; }
    public string? Comment { get; set; }
    public int? ThreadId { get; set; }
    public string? FilePath { get; set; }
}

/// <summary>
/// Tool for managing Azure DevOps pull requests.
/// Supports listing, creating, and commenting on PRs. Note: Cannot approve PRs.
/// </summary>
public sealed class PullRequestTool : BaseTool<PullRequestParameters>
{
    /// <summary>
    /// Sends each named operation with an argument dictionary and returns the reply as a
    /// JsonDocument; every handler goes through it.
    /// </summary>
    private readonly IExternalApi _api;
    /// <summary>
    /// Supplies the project for the list and details calls when the caller gives none.
    /// </summary>
    private readonly AzureDevOpsConfig _config;

    /// <summary>
    /// Both dependencies are checked once here, so no handler has to null-check them later.
    /// </summary>
    public PullRequestTool(IExternalApi api, AzureDevOpsConfig config)
    {
        _api = api ?? throw new ArgumentNullException(nameof(api));
        _config = config ?? throw new ArgumentNullException(nameof(config));
    }

    public override string Name => "DevOpsPullRequest";

    public override string Description =>
        "Manage Azure DevOps pull requests. Actions:\n" +
        "- 'mine': List PRs I created\n" +
        "- 'reviewing': List PRs where I'm a reviewer\n" +
        "- 'get': Get details of a specific PR\n" +
        "- 'create': Create a new PR\n" +
        "- 'comment': Add a comment to a PR\n" +
        "- 'threads': List comment threads on a PR\n" +
        "NOTE: Cannot approve PRs - human approval required.";

    protected override async Task<ToolResult> ExecuteAsync(PullRequestParameters p, CancellationToken cancellationToken)
    {
        // The action is lowercased first, so matching is case-insensitive and "APPROVE" is caught
        // below; a null action falls back to listing the caller's own PRs.
        var action = p.Action?.ToLowerInvariant() ?? "mine";

        // Block approval attempts
        if (action == "approve")
        {
            // This check runs before the switch, so approval gets its own refusal message instead
            // of the generic unknown-action failure.
            return ToolResult.Failure("Cannot approve pull requests. Human approval is required.");
        }

        // Each action has one alias, e.g. "created" runs the same handler as "mine"; anything
        // else, including an empty string (which is not null), gets a failure listing the accepted
        // names.
        return action switch
        {
            "mine" or "created" => await ListMyPRsAsync(p, cancellationToken),
            "reviewing" or "review" => await ListReviewingPRsAsync(p, cancellationToken),
            "details" or "get" => await GetPRDetailsAsync(p, cancellationToken),
            "create" or "new" => await CreatePRAsync(p, cancellationToken),
            "comment" or "reply" => await AddCommentAsync(p, cancellationToken),
            "threads" or "comments" => await ListThreadsAsync(p, cancellationToken),
            _ => ToolResult.Failure($"Unknown action '{action}'. Use 'mine', 'reviewing', 'get', 'create', 'comment', or 'threads'.")
        };
    }

    private async Task<ToolResult> ListMyPRsAsync(PullRequestParameters p, CancellationToken ct)
    {
        // Lists PRs created by the current user, defaulting to Active status and at most 10
        // results; ListReviewingPRsAsync sends the same operation with the reviewer flag instead.
        var result = await _api.CallAsync("repo_list_pull_requests", new Dictionary<string, object?>
        {
            ["project"] = p.Project ?? _config.Project,
            ["created_by_me"] = true,
            ["status"] = p.Status ?? "Active",
            ["top"] = p.Top ?? 10
        }, ct);

        return FormatPRListResult(result, "My Pull Requests");
    }

    private async Task<ToolResult> ListReviewingPRsAsync(PullRequestParameters p, CancellationToken ct)
    {
        var result = await _api.CallAsync("repo_list_pull_requests", new Dictionary<string, object?>
        {
            ["project"] = p.Project ?? _config.Project,
            ["i_am_reviewer"] = true,
            ["status"] = p.Status ?? "Active",
            ["top"] = p.Top ?? 10
        }, ct);

        return FormatPRListResult(result, "PRs I'm Reviewing");
    }

    private async Task<ToolResult> GetPRDetailsAsync(PullRequestParameters p, CancellationToken ct)
    {
        // The lookup is scoped to one repository, so both IDs are needed; a missing one fails
        // before any API call.
        if (!p.PullRequestId.HasValue || string.IsNullOrEmpty(p.RepositoryId))
        {
            return ToolResult.Failure("Pull request ID and repository ID are required.");
        }

        var result = await _api.CallAsync("repo_get_pull_request", new Dictionary<string, object?>
        {
            ["project"] = p.Project ?? _config.Project,
            ["repositoryId"] = p.RepositoryId,
            ["pullRequestId"] = p.PullRequestId.Value
        }, ct);

        return FormatPRDetailsResult(result);
    }

    private async Task<ToolResult> CreatePRAsync(PullRequestParameters p, CancellationToken ct)
    {
        // TargetBranch is optional and defaults to "main", but these three have no default and
        // must be non-empty.
        if (string.IsNullOrEmpty(p.RepositoryId) || string.IsNullOrEmpty(p.SourceBranch) || string.IsNullOrEmpty(p.Title))
        {
            return ToolResult.Failure("Repository ID, source branch, and title are required to create a PR.");
        }

        var targetBranch = p.TargetBranch ?? "main";
        // Branch names are expected bare: a SourceBranch of "feature/x" is sent as
        // "refs/heads/feature/x". A missing description becomes an empty string and drafts are off
        // unless requested.
        var result = await _api.CallAsync("repo_create_pull_request", new Dictionary<string, object?>
        {
            ["repositoryId"] = p.RepositoryId,
            ["sourceRefName"] = $"refs/heads/{p.SourceBranch}",
            ["targetRefName"] = $"refs/heads/{targetBranch}",
            ["title"] = p.Title,
            ["description"] = p.Description ?? "",
            ["isDraft"] = p.IsDraft ?? false
        }, ct);

        return FormatCreatePRResult(result);
    }

    private async Task<ToolResult> AddCommentAsync(PullRequestParameters p, CancellationToken ct)
    {
        // Comment is checked for both null and empty, so a blank comment never reaches the API.
        if (!p.PullRequestId.HasValue || string.IsNullOrEmpty(p.RepositoryId) || string.IsNullOrEmpty(p.Comment))
        {
            return ToolResult.Failure("Repository ID, pull request ID, and comment content are required.");
        }

        // If thread ID provided, reply to existing thread
        if (p.ThreadId.HasValue)
        {
            // A ThreadId turns the comment into a reply on that thread; the reply is not read, so
            // success here only means the call returned without throwing.
            await _api.CallAsync("repo_reply_to_comment", new Dictionary<string, object?>
            {
                ["repositoryId"] = p.RepositoryId,
                ["pullRequestId"] = p.PullRequestId.Value,
                ["threadId"] = p.ThreadId.Value,
                ["content"] = p.Comment
            }, ct);

            return ToolResult.Success("Reply added to thread.");
        }

        // Create new thread
        await _api.CallAsync("repo_create_thread", new Dictionary<string, object?>
        {
            ["repositoryId"] = p.RepositoryId,
            ["pullRequestId"] = p.PullRequestId.Value,
            ["content"] = p.Comment,
            ["filePath"] = p.FilePath,
            ["status"] = "Active"
        }, ct);

        // Like the reply branch, the new thread is not read back, so no thread ID is reported;
        // FilePath is passed even when null.
        return ToolResult.Success("Comment thread created.");
    }

    private async Task<ToolResult> ListThreadsAsync(PullRequestParameters p, CancellationToken ct)
    {
        if (!p.PullRequestId.HasValue || string.IsNullOrEmpty(p.RepositoryId))
        {
            return ToolResult.Failure("Repository ID and pull request ID are required.");
        }

        // Thread listing defaults to 20 threads, twice the PR list default.
        var result = await _api.CallAsync("repo_list_threads", new Dictionary<string, object?>
        {
            ["repositoryId"] = p.RepositoryId,
            ["pullRequestId"] = p.PullRequestId.Value,
            ["top"] = p.Top ?? 20
        }, ct);

        return FormatThreadsResult(result);
    }

    #region Formatting

    /// <summary>
    /// Each PR becomes one line with missing fields shown as 0 or empty, for example "  [DRAFT] #42
    /// (web): Fix login [active]"; without a "value" property only the header is returned.
    /// </summary>
    private static ToolResult FormatPRListResult(JsonDocument result, string header)
    {
        try
        {
            var lines = new List<string> { $"== {header} ==" };

            if (result.RootElement.TryGetProperty("value", out var values))
            {
                foreach (var pr in values.EnumerateArray())
                {
                    var id = pr.TryGetProperty("pullRequestId", out var i) ? i.GetInt32() : 0;
                    var title = pr.TryGetProperty("title", out var t) ? t.GetString() : "";
                    var status = pr.TryGetProperty("status", out var s) ? s.GetString() : "";
                    var isDraft = pr.TryGetProperty("isDraft", out var d) && d.GetBoolean();
                    var repo = pr.TryGetProperty("repository", out var r) && r.TryGetProperty("name", out var rn)
                        ? rn.GetString() : "";
                    var draftTag = isDraft ? "[DRAFT] " : "";

                    lines.Add($"  {draftTag}#{id} ({repo}): {title} [{status}]");
                }

                // The array is enumerated a second time only to detect emptiness, so an empty
                // "value" yields the header plus this notice.
                if (!values.EnumerateArray().Any())
                {
                    lines.Add("  No pull requests found.");
                }
            }

            return ToolResult.Success(string.Join("\n", lines));
        }
        catch
        {
            // Any exception, such as "value" not being an array or an ID not fitting Int32,
            // returns the raw JSON as a success so the caller still sees the data.
            return ToolResult.Success(result.RootElement.GetRawText());
        }
    }

    /// <summary>
    /// Reads the PR object straight from the root, unlike the list formatter, which expects a
    /// "value" array.
    /// </summary>
    private static ToolResult FormatPRDetailsResult(JsonDocument result)
    {
        try
        {
            var pr = result.RootElement;
            var id = pr.TryGetProperty("pullRequestId", out var i) ? i.GetInt32() : 0;
            var title = pr.TryGetProperty("title", out var t) ? t.GetString() : "";
            var status = pr.TryGetProperty("status", out var s) ? s.GetString() : "";
            var isDraft = pr.TryGetProperty("isDraft", out var d) && d.GetBoolean();
            var desc = pr.TryGetProperty("description", out var ds) ? ds.GetString() : "";
            var sourceRef = pr.TryGetProperty("sourceRefName", out var sr) ? sr.GetString() : "";
            var targetRef = pr.TryGetProperty("targetRefName", out var tr) ? tr.GetString() : "";
            var createdBy = pr.TryGetProperty("createdBy", out var cb) && cb.TryGetProperty("displayName", out var cbn)
                ? cbn.GetString() : "";

            // Branch refs are shown without the "refs/heads/" prefix, so "refs/heads/main" prints
            // as "main".
            var lines = new List<string>
            {
                $"== Pull Request #{id} ==",
                $"Title: {title}",
                $"Status: {status}{(isDraft ? " (Draft)" : "")}",
                $"Created By: {createdBy}",
                $"Source: {sourceRef?.Replace("refs/heads/", "")}",
                $"Target: {targetRef?.Replace("refs/heads/", "")}"
            };

            if (!string.IsNullOrEmpty(desc))
            {
                // Descriptions over 200 characters are cut to the first 200 plus "...", so a
                // 250-character text prints as 203 characters.
                var descText = desc.Length > 200 ? desc[..200] + "..." : desc;
                lines.Add($"Description: {descText}");
            }

            // Reviewers
            if (pr.TryGetProperty("reviewers", out var reviewers))
            {
                lines.Add("Reviewers:");
                foreach (var reviewer in reviewers.EnumerateArray())
                {
                    var name = reviewer.TryGetProperty("displayName", out var rn) ? rn.GetString() : "";
                    var vote = reviewer.TryGetProperty("vote", out var v) ? v.GetInt32() : 0;
                    // Numeric vote codes map to labels; 0 and any unlisted value both read as
                    // pending, so a vote of 3 shows "[PENDING]".
                    var voteText = vote switch
                    {
                        10 => "[APPROVED]",
                        5 => "[APPROVED-SUGGESTIONS]",
                        0 => "[PENDING]",
                        -5 => "[WAIT]",
                        -10 => "[REJECTED]",
                        _ => "[PENDING]"
                    };
                    lines.Add($"  {name} {voteText}");
                }
            }

            return ToolResult.Success(string.Join("\n", lines));
        }
        catch
        {
            return ToolResult.Success(result.RootElement.GetRawText());
        }
    }

    private static ToolResult FormatCreatePRResult(JsonDocument result)
    {
        try
        {
            // A reply without "pullRequestId" reports "#0"; only an exception switches to the
            // generic message.
            var id = result.RootElement.TryGetProperty("pullRequestId", out var i) ? i.GetInt32() : 0;
            return ToolResult.Success($"Created pull request #{id}");
        }
        catch
        {
            return ToolResult.Success("Pull request created.");
        }
    }

    private static ToolResult FormatThreadsResult(JsonDocument result)
    {
        try
        {
            var lines = new List<string> { "== Comment Threads ==" };

            if (result.RootElement.TryGetProperty("value", out var values))
            {
                foreach (var thread in values.EnumerateArray())
                {
                    // Each thread prints its ID, the file path when threadContext carries one, and
                    // its status, e.g. "  Thread #7 on /src/a.cs [active]".
                    var id = thread.TryGetProperty("id", out var i) ? i.GetInt32() : 0;
                    var status = thread.TryGetProperty("status", out var s) ? s.GetString() : "";
                    var filePath = thread.TryGetProperty("threadContext", out var tc) && tc.TryGetProperty("filePath", out var fp)
                        ? fp.GetString() : null;
                    var fileText = filePath != null ? $" on {filePath}" : "";

                    lines.Add($"  Thread #{id}{fileText} [{status}]");

                    // First comment preview
                    if (thread.TryGetProperty("comments", out var comments))
                    {
                        // Only the first comment is previewed, cut to 50 characters plus "...", so
                        // each thread stays at most two lines.
                        foreach (var c in comments.EnumerateArray().Take(1))
                        {
                            var author = c.TryGetProperty("author", out var a) && a.TryGetProperty("displayName", out var an)
                                ? an.GetString() : "";
                            var content = c.TryGetProperty("content", out var ct) ? ct.GetString() : "";
                            var preview = content?.Length > 50 ? content[..50] + "..." : content;
                            lines.Add($"    {author}: {preview}");
                        }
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
