/*
 * Exposes Azure DevOps pull request operations as a named tool. ExecuteAsync lowercases the
 * requested action, defaulting to "mine", and dispatches it, with aliases, to one handler per
 * operation. Each handler checks its required parameters and builds an argument dictionary, using
 * the shared config project and fixed defaults where the caller gave none. It then sends the
 * dictionary through the injected external API under an operation name. The JSON response goes to
 * a static formatter that renders plain text lines, and any exception while reading it makes the
 * formatter return the raw JSON instead, still as success.
 */
using IF.Assistant.Abstractions;
using IF.Assistant.Tool.Abstractions;
using System.Text.Json;

namespace IF.Assistant.Tool.AzureDevOps;

public sealed class PullRequestTool : BaseTool<PullRequestParameters>
{
    /// <summary>
    /// Every handler goes through this gateway, passing an operation name and an argument
    /// dictionary to CallAsync.
    /// </summary>
    private readonly IExternalApi _api;
    /// <summary>
    /// Supplies the default project whenever the caller's parameters leave Project null.
    /// </summary>
    private readonly AzureDevOpsConfig _config;

    /// <summary>
    /// Both dependencies are required, so a null for either throws here at construction rather than
    /// on the first call.
    /// </summary>
    public PullRequestTool(IExternalApi api, AzureDevOpsConfig config)
    {
        _api = api ?? throw new ArgumentNullException(nameof(api));
        _config = config ?? throw new ArgumentNullException(nameof(config));
    }

    public override string Name => "DevOpsPullRequest";
    /// <summary>
    /// This is the text the caller reads to pick an action; the extra aliases ExecuteAsync accepts,
    /// such as 'created', 'review' or 'new', are not listed in it.
    /// </summary>
    public override string Description => @"Manage Azure DevOps pull requests. Actions:
- 'mine': List PRs I created
- 'reviewing': List PRs where I'm a reviewer
- 'get': Get details of a specific PR
- 'create': Create a new PR
- 'comment': Add a comment to a PR
- 'threads': List comment threads on a PR
NOTE: Cannot approve PRs - human approval required.";

    protected override async Task<ToolResult> ExecuteAsync(PullRequestParameters p, CancellationToken cancellationToken)
    {
        // Matching is case-insensitive, so 'GET' and 'Get' both become 'get'. A null action means
        // 'mine', but an empty string is not null and falls through to the unknown-action failure.
        var action = p.Action?.ToLowerInvariant() ?? "mine";

        // Explicitly prevent any approval logic
        if (action == "approve")
        {
            // 'approve' is checked before the switch so that it gets this specific refusal rather
            // than the generic unknown-action message.
            return ToolResult.Failure("Cannot approve pull requests. Human approval is required.");
        }

        // Each action has one alias that maps to the same handler, and the handlers are awaited
        // inside the arms so the switch yields a ToolResult directly.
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
        // A Status or Top given by the caller overrides the defaults of 'Active' and 10. The
        // created_by_me flag is the only thing that separates this request from the reviewing
        // list, which calls the same operation.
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
        // Uses the same operation and defaults as ListMyPRsAsync, but filters with i_am_reviewer
        // instead of created_by_me.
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
        // Both the numeric ID and the repository are needed. If either is missing the method fails
        // without making any API call.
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
        // TargetBranch and Description are optional and defaulted below; the three values checked
        // here have no default.
        if (string.IsNullOrEmpty(p.RepositoryId) || string.IsNullOrEmpty(p.SourceBranch) || string.IsNullOrEmpty(p.Title))
        {
            return ToolResult.Failure("Repository ID, source branch, and title are required to create a PR.");
        }

        // Branch names arrive bare and are prefixed into full refs: SourceBranch 'feature/x'
        // becomes 'refs/heads/feature/x', and a null TargetBranch becomes 'refs/heads/main'. No
        // project is sent for this operation.
        var result = await _api.CallAsync("repo_create_pull_request", new Dictionary<string, object?>
        {
            ["repositoryId"] = p.RepositoryId,
            ["sourceRefName"] = $"refs/heads/{p.SourceBranch}",
            ["targetRefName"] = $"refs/heads/{p.TargetBranch ?? "main"}",
            ["title"] = p.Title,
            ["description"] = p.Description ?? "",
            ["isDraft"] = p.IsDraft ?? false
        }, ct);

        return FormatCreatePRResult(result);
    }

    private async Task<ToolResult> AddCommentAsync(PullRequestParameters p, CancellationToken ct)
    {
        // This check covers both paths below, because replying to an existing thread and opening a
        // new one both need the repository, the PR and the text.
        if (!p.PullRequestId.HasValue || string.IsNullOrEmpty(p.RepositoryId) || string.IsNullOrEmpty(p.Comment))
        {
            return ToolResult.Failure("Repository ID, pull request ID, and comment content are required.");
        }

        // A ThreadId switches from opening a new thread to replying inside that thread, and
        // FilePath is ignored in that case.
        if (p.ThreadId.HasValue)
        {
            await _api.CallAsync("repo_reply_to_comment", new Dictionary<string, object?>
            {
                ["repositoryId"] = p.RepositoryId,
                ["pullRequestId"] = p.PullRequestId.Value,
                ["threadId"] = p.ThreadId.Value,
                ["content"] = p.Comment
            }, ct);
            // The API response is not read; success is reported as soon as CallAsync returns
            // without throwing.
            return ToolResult.Success("Reply added to thread.");
        }

        // FilePath may be null and is passed on as it is. The new thread is opened with status
        // 'Active', and here too the response is not inspected.
        await _api.CallAsync("repo_create_thread", new Dictionary<string, object?>
        {
            ["repositoryId"] = p.RepositoryId,
            ["pullRequestId"] = p.PullRequestId.Value,
            ["content"] = p.Comment,
            ["filePath"] = p.FilePath,
            ["status"] = "Active"
        }, ct);

        return ToolResult.Success("Comment thread created.");
    }

    private async Task<ToolResult> ListThreadsAsync(PullRequestParameters p, CancellationToken ct)
    {
        if (!p.PullRequestId.HasValue || string.IsNullOrEmpty(p.RepositoryId))
        {
            return ToolResult.Failure("Repository ID and pull request ID are required.");
        }

        // The default page size here is 20, larger than the 10 used for PR lists.
        var result = await _api.CallAsync("repo_list_threads", new Dictionary<string, object?>
        {
            ["repositoryId"] = p.RepositoryId,
            ["pullRequestId"] = p.PullRequestId.Value,
            ["top"] = p.Top ?? 20
        }, ct);

        return FormatThreadsResult(result);
    }

    /// <summary>
    /// Renders one line per PR under the header, for example '  [DRAFT] #42 (web): Fix login
    /// [active]'. Missing fields fall back to 0 or empty text rather than failing.
    /// </summary>
    private static ToolResult FormatPRListResult(JsonDocument result, string header)
    {
        try
        {
            var lines = new List<string> { $"== {header} ==" };
            
            // If the response has no 'value' property, the result is the header alone, without the
            // 'No pull requests found.' line.
            if (result.RootElement.TryGetProperty("value", out var items))
            {
                foreach (var pr in items.EnumerateArray())
                {
                    var id = pr.TryGetProperty("pullRequestId", out var i) ? i.GetInt32() : 0;
                    var title = pr.TryGetProperty("title", out var t) ? t.GetString() : "";
                    var status = pr.TryGetProperty("status", out var s) ? s.GetString() : "";
                    var isDraft = pr.TryGetProperty("isDraft", out var d) && d.GetBoolean();
                    var repo = pr.TryGetProperty("repository", out var r) && r.TryGetProperty("name", out var rn) ? rn.GetString() : "";
                    
                    var draftTag = isDraft ? "[DRAFT] " : "";
                    lines.Add($"  {draftTag}#{id} ({repo}): {title} [{status}]");
                }
                
                // The array is enumerated a second time to detect emptiness after the loop, so
                // this message appears only when 'value' is an empty array.
                if (!items.EnumerateArray().Any())
                {
                    lines.Add("  No pull requests found.");
                }
            }

            return ToolResult.Success(string.Join("\n", lines));
        }
        catch
        {
            // Any read error, such as 'value' not being an array or an ID too large for Int32,
            // falls back to the unformatted JSON, which is still returned as success.
            return ToolResult.Success(result.RootElement.GetRawText());
        }
    }

    /// <summary>
    /// Builds a multi-line summary of one PR from the response's top-level fields, then adds
    /// optional description and reviewer sections.
    /// </summary>
    private static ToolResult FormatPRDetailsResult(JsonDocument result)
    {
        try
        {
            var root = result.RootElement;
            var id = root.TryGetProperty("pullRequestId", out var i) ? i.GetInt32() : 0;
            var title = root.TryGetProperty("title", out var t) ? t.GetString() : "";
            var status = root.TryGetProperty("status", out var s) ? s.GetString() : "";
            var isDraft = root.TryGetProperty("isDraft", out var d) && d.GetBoolean();
            var description = root.TryGetProperty("description", out var desc) ? desc.GetString() : "";
            var sourceBranch = root.TryGetProperty("sourceRefName", out var sb) ? sb.GetString() : "";
            var targetBranch = root.TryGetProperty("targetRefName", out var tb) ? tb.GetString() : "";
            var createdBy = root.TryGetProperty("createdBy", out var cb) && cb.TryGetProperty("displayName", out var cbn) ? cbn.GetString() : "";
            
            // The source and target lines drop the 'refs/heads/' prefix, so 'refs/heads/main'
            // shows as 'main'; other ref forms are shown unchanged.
            var lines = new List<string>
            {
                $"== Pull Request #{id} ==",
                $"Title: {title}",
                $"Status: {status}{(isDraft ? " (Draft)" : "")}",
                $"Created By: {createdBy}",
                $"Source: {sourceBranch?.Replace("refs/heads/", "")}",
                $"Target: {targetBranch?.Replace("refs/heads/", "")}"
            };

            if (!string.IsNullOrEmpty(description))
            {
                // A 250-character description is cut to its first 200 characters plus '...', while
                // one of 200 or fewer characters is shown whole.
                var truncated = description.Length > 200 ? description[..200] + "..." : description;
                lines.Add($"Description: {truncated}");
            }

            // The Reviewers heading is added whenever the property exists, even if the array is
            // empty.
            if (root.TryGetProperty("reviewers", out var reviewers))
            {
                lines.Add("Reviewers:");
                foreach (var reviewer in reviewers.EnumerateArray())
                {
                    var name = reviewer.TryGetProperty("displayName", out var rn) ? rn.GetString() : "";
                    var vote = reviewer.TryGetProperty("vote", out var v) ? v.GetInt32() : 0;
                    // Vote numbers map to labels: 10 is approved, 5 is approved with suggestions,
                    // -5 is waiting and -10 is rejected. A vote of 0, a missing vote and any other
                    // value all show as pending.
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

    /// <summary>
    /// Only the new ID is read, so a missing ID prints '#0', and a read error still reports
    /// success, just without an ID.
    /// </summary>
    private static ToolResult FormatCreatePRResult(JsonDocument result)
    {
        try
        {
            var id = result.RootElement.TryGetProperty("pullRequestId", out var i) ? i.GetInt32() : 0;
            return ToolResult.Success($"Created pull request #{id}");
        }
        catch
        {
            return ToolResult.Success("Pull request created.");
        }
    }

    /// <summary>
    /// Lists each thread with its optional file path and status, then previews only the first
    /// comment of each thread.
    /// </summary>
    private static ToolResult FormatThreadsResult(JsonDocument result)
    {
        try
        {
            var lines = new List<string> { "== Comment Threads ==" };
            
            if (result.RootElement.TryGetProperty("value", out var items))
            {
                foreach (var thread in items.EnumerateArray())
                {
                    var id = thread.TryGetProperty("id", out var i) ? i.GetInt32() : 0;
                    var status = thread.TryGetProperty("status", out var s) ? s.GetString() : "";
                    // Threads without threadContext or filePath get null here, so their line gets
                    // no ' on ...' text.
                    var filePath = thread.TryGetProperty("threadContext", out var tc) && tc.TryGetProperty("filePath", out var fp) ? fp.GetString() : null;
                    
                    var fileInfo = filePath != null ? $" on {filePath}" : "";
                    lines.Add($"  Thread #{id}{fileInfo} [{status}]");
                    
                    if (thread.TryGetProperty("comments", out var comments))
                    {
                        foreach (var comment in comments.EnumerateArray().Take(1))
                        {
                            var author = comment.TryGetProperty("author", out var a) && a.TryGetProperty("displayName", out var an) ? an.GetString() : "";
                            var content = comment.TryGetProperty("content", out var c) ? c.GetString() : "";
                            // Content longer than 50 characters is cut to 50 plus '...', and null
                            // content stays null and prints as empty.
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
}
