/*
 * Wraps the Azure DevOps REST services behind one CallAsync entry point. It maps an operation name
 * and a loose parameter dictionary onto one HTTP request per operation, or two when listing the
 * caller's work items. The constructor sets a base address of BaseUrl plus organization and, when
 * a PAT is configured, a Basic authorization header that every call on the shared HttpClient
 * reuses. Work item search alone builds a short-lived client against SearchBaseUrl that copies
 * that header. Each handler passes its response to ParseResponseAsync, so an HTTP error status or
 * a non-JSON body still comes back as a JsonDocument rather than an exception. GetParam,
 * GetIntParam and GetBoolParam coerce dictionary values, falling back to null, a default number or
 * false.
 */
using System.Net.Http.Headers;
using System.Text.Json;

namespace IF.AI.Assistant.Tool.AzureDevOps;

using System.Net.Http.Headers;
using System.Text.Json;
using IF.AI.Assistant.Tool.Abstractions;

/// <summary>
///     Azure DevOps API client.
///     Thread-safe via HttpClient.
/// </summary>
public sealed class AzureDevOpsApi : IExternalApi, IAsyncDisposable
{
    /// <summary>
    /// Read at construction and again on each call, for the default project, the search host and
    /// IsConnected.
    /// </summary>
    private readonly AzureDevOpsConfig _config;
    /// <summary>
    /// Created in the constructor and disposed in DisposeAsync; its base address ends in a slash,
    /// so relative paths such as "proj/_apis/..." resolve beneath the organization.
    /// </summary>
    private readonly HttpClient _httpClient;
    /// <summary>
    /// Guards DisposeAsync so a second call does not dispose the client again.
    /// </summary>
    private bool _disposed;

    /// <summary>
    /// Throws ArgumentNullException for a null config; a null or relative BaseUrl makes the Uri
    /// constructor throw before any request is possible.
    /// </summary>
    public AzureDevOpsApi(AzureDevOpsConfig config)
    {
        _config = config ?? throw new ArgumentNullException(nameof(config));
        _httpClient = new HttpClient();
        _httpClient.BaseAddress = new Uri(new Uri(_config.BaseUrl), $"{_config.Organization}/");

        // Without a PAT no authorization header is set, and IsConnected then reports false.
        if (!string.IsNullOrEmpty(_config.PAT))
        {
            // Basic auth with an empty user name: the string ":" followed by the PAT is
            // ASCII-encoded and then Base64-encoded.
            var auth = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes($":{_config.PAT}"));
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", auth);
        }
    }

    /// <summary>
    /// True whenever a PAT is configured; no request is made to check that it works.
    /// </summary>
    public bool IsConnected => !string.IsNullOrEmpty(_config.PAT);

    /// <summary>
    /// Completes at once, because the credentials already sit in the default headers set by the
    /// constructor.
    /// </summary>
    public Task ConnectAsync(CancellationToken cancellationToken = default)
    {
        // Azure DevOps uses PAT for auth, no explicit connect needed
        return Task.CompletedTask;
    }

    /// <summary>
    /// Dispatches on the exact, case-sensitive operation name; an unknown name returns an empty
    /// JSON object rather than throwing. Missing integer ids default to 0 through GetIntParam, so
    /// the request still goes out with id 0.
    /// </summary>
    public async Task<JsonDocument> CallAsync(string operation, Dictionary<string, object> parameters,
        CancellationToken cancellationToken = default)
    {
        // A "project" entry overrides the configured default for every operation that uses a
        // project; it is computed even for operations that don't.
        var project = GetParam(parameters, "project") ?? _config.Project;

        return operation switch
        {
            "wit_my_work_items" => await GetMyWorkItemsAsync(project, GetBoolParam(parameters, "includeCompleted"),
                GetIntParam(parameters, "top", 20), cancellationToken),
            "wit_get_work_item" => await GetWorkItemAsync(GetIntParam(parameters, "id"), cancellationToken),
            "wit_create_work_item" => await CreateWorkItemAsync(project, parameters, cancellationToken),
            "wit_update_work_item" => await UpdateWorkItemAsync(GetIntParam(parameters, "id"), parameters,
                cancellationToken),
            "search_workitem" => await SearchWorkItemsAsync(project, GetParam(parameters, "searchText"),
                GetIntParam(parameters, "top", 20), cancellationToken),
            "pipelines_get_builds" => await GetBuildsAsync(project, parameters, cancellationToken),
            "pipelines_get_build_status" => await GetBuildStatusAsync(project, GetIntParam(parameters, "buildId"),
                cancellationToken),
            "pipelines_get_build_log" => await GetBuildLogsAsync(project, GetIntParam(parameters, "buildId"),
                cancellationToken),
            "pipelines_get_build_definitions" => await GetBuildDefinitionsAsync(project, cancellationToken),
            "pipelines_run_pipeline" => await RunPipelineAsync(project, GetIntParam(parameters, "pipelineId"),
                GetParam(parameters, "branch"), cancellationToken),
            "repo_list_pull_requests" => await GetPullRequestsAsync(project, parameters, cancellationToken),
            "repo_get_pull_request" => await GetPullRequestAsync(project, GetParam(parameters, "repositoryId"),
                GetIntParam(parameters, "pullRequestId"), cancellationToken),
            "repo_create_pull_request" => await CreatePullRequestAsync(project, parameters, cancellationToken),
            "repo_list_threads" => await GetPullRequestThreadsAsync(GetParam(parameters, "repositoryId"),
                GetIntParam(parameters, "pullRequestId"), cancellationToken),
            "repo_create_thread" => await CreatePullRequestThreadAsync(project, GetParam(parameters, "repositoryId"),
                GetIntParam(parameters, "pullRequestId"), parameters, cancellationToken),
            "repo_reply_to_comment" => await ReplyToThreadAsync(project, GetParam(parameters, "repositoryId"),
                GetIntParam(parameters, "pullRequestId"), GetIntParam(parameters, "threadId"),
                GetParam(parameters, "content"), cancellationToken),
            _ => JsonDocument.Parse("{}")
        };
    }

    /// <summary>
    /// Runs a WIQL query for items assigned to the caller, most recently changed first, then
    /// fetches four fields for the returned ids in a second request.
    /// </summary>
    private async Task<JsonDocument> GetMyWorkItemsAsync(string project, bool includeCompleted, int top,
        CancellationToken ct)
    {
        // Closed and Done items are left out unless completed ones are asked for.
        var open = includeCompleted ? "" : " AND [System.State] <> 'Closed' AND [System.State] <> 'Done'";
        var query = new
        {
            query =
                $"SELECT [System.Id] FROM WorkItems WHERE [System.AssignedTo] = @Me{open} ORDER BY [System.ChangedDate] DESC"
        };
        var content = new StringContent(JsonSerializer.Serialize(query), System.Text.Encoding.UTF8, "application/json");
        // $top caps the number of ids the query returns, 20 by default from CallAsync.
        var response = await _httpClient.PostAsync($"{project}/_apis/wit/wiql?$top={top}&api-version=7.1", content,
            ct);
        var wiql = await ParseResponseAsync(response, ct);
        // The WIQL query returns only IDs, so the listed items' fields are fetched by id; an error
        // or an empty list is returned as it is.
        if (!wiql.RootElement.TryGetProperty("workItems", out var items) || items.GetArrayLength() == 0)
        {
            return wiql;
        }

        // Joins the ids into a comma list, e.g. items 5, 9 and 12 give "5,9,12"; this batch
        // request path carries no project segment.
        var ids = string.Join(",", items.EnumerateArray().Select(i => i.GetProperty("id").GetInt32()));
        var fields = await _httpClient.GetAsync(
            $"_apis/wit/workitems?ids={ids}&fields=System.Id,System.Title,System.State,System.WorkItemType&api-version=7.1",
            ct);
        return await ParseResponseAsync(fields, ct);
    }

    private async Task<JsonDocument> GetWorkItemAsync(int id, CancellationToken ct)
    {
        // $expand=relations asks for the item's links as well as its fields; the path carries no
        // project segment.
        var response = await _httpClient.GetAsync($"_apis/wit/workitems/{id}?api-version=7.1&$expand=relations", ct);
        return await ParseResponseAsync(response, ct);
    }

    /// <summary>
    /// Creates a work item of the given workItemType, or "Task" when none is given.
    /// </summary>
    private async Task<JsonDocument> CreateWorkItemAsync(string project, Dictionary<string, object> parameters,
        CancellationToken ct)
    {
        var type = GetParam(parameters, "workItemType") ?? "Task";
        var title = GetParam(parameters, "title");
        var description = GetParam(parameters, "description");
        var assignedTo = GetParam(parameters, "assignedTo");

        var patch = new List<object>();
        // Title, description and assignee are added only when present, so an empty patch array is
        // sent when none is given.
        if (title != null)
        {
            patch.Add(new { op = "add", path = "/fields/System.Title", value = title });
        }

        if (description != null)
        {
            patch.Add(new { op = "add", path = "/fields/System.Description", value = description });
        }

        if (assignedTo != null)
        {
            patch.Add(new { op = "add", path = "/fields/System.AssignedTo", value = assignedTo });
        }

        var content = new StringContent(JsonSerializer.Serialize(patch), System.Text.Encoding.UTF8,
            "application/json-patch+json");
        // The "$" before the type is a literal part of the REST path, so type "Bug" posts to
        // ".../workitems/$Bug".
        var response = await _httpClient.PostAsync($"{project}/_apis/wit/workitems/${type}?api-version=7.1", content,
            ct);
        return await ParseResponseAsync(response, ct);
    }

    /// <summary>
    /// Builds a JSON Patch from whichever of title, state and description are present and non-null,
    /// converting each with ToString; only those fields appear in the patch.
    /// </summary>
    private async Task<JsonDocument> UpdateWorkItemAsync(int id, Dictionary<string, object> parameters,
        CancellationToken ct)
    {
        var patch = new List<object>();

        if (parameters.TryGetValue("title", out var title) && title != null)
        {
            patch.Add(new { op = "add", path = "/fields/System.Title", value = title.ToString() });
        }

        if (parameters.TryGetValue("state", out var state) && state != null)
        {
            patch.Add(new { op = "add", path = "/fields/System.State", value = state.ToString() });
        }

        if (parameters.TryGetValue("description", out var desc) && desc != null)
        {
            patch.Add(new { op = "add", path = "/fields/System.Description", value = desc.ToString() });
        }

        var content = new StringContent(JsonSerializer.Serialize(patch), System.Text.Encoding.UTF8,
            "application/json-patch+json");
        // The PATCH is built as an HttpRequestMessage and sent through SendAsync, so it still uses
        // the client's base address and default headers.
        var request = new HttpRequestMessage(HttpMethod.Patch, $"_apis/wit/workitems/{id}?api-version=7.1")
        {
            Content = content
        };
        var response = await _httpClient.SendAsync(request, ct);
        return await ParseResponseAsync(response, ct);
    }

    private async Task<JsonDocument> SearchWorkItemsAsync(string project, string? searchText, int top,
        CancellationToken ct)
    {
        // At most "top" hits (20 when not given) are requested; a null searchText is serialized as
        // JSON null.
        var searchBody = new { searchText, top };
        var content = new StringContent(JsonSerializer.Serialize(searchBody), System.Text.Encoding.UTF8,
            "application/json");
        // Search uses a different host (SearchBaseUrl), so a separate client is built; the using
        // declaration disposes it when the method returns. It takes the main client's
        // Authorization header object.
        using var searchClient = new HttpClient();
        searchClient.BaseAddress = new Uri(new Uri(_config.SearchBaseUrl), $"{_config.Organization}/");
        searchClient.DefaultRequestHeaders.Authorization = _httpClient.DefaultRequestHeaders.Authorization;
        var response = await searchClient.PostAsync($"{project}/_apis/search/workitemsearchresults?api-version=7.1",
            content, ct);
        return await ParseResponseAsync(response, ct);
    }

    private async Task<JsonDocument> GetBuildsAsync(string project, Dictionary<string, object> parameters,
        CancellationToken ct)
    {
        // Defaults to 10 builds when no top is given; the value goes into the $top query
        // parameter.
        var top = GetIntParam(parameters, "top", 10);
        var response = await _httpClient.GetAsync($"{project}/_apis/build/builds?api-version=7.1&$top={top}", ct);
        return await ParseResponseAsync(response, ct);
    }

    private async Task<JsonDocument> GetBuildStatusAsync(string project, int buildId, CancellationToken ct)
    {
        var response = await _httpClient.GetAsync($"{project}/_apis/build/builds/{buildId}?api-version=7.1", ct);
        return await ParseResponseAsync(response, ct);
    }

    private async Task<JsonDocument> GetBuildLogsAsync(string project, int buildId, CancellationToken ct)
    {
        // Lists the build's logs (id and type each), not their text.
        var response = await _httpClient.GetAsync($"{project}/_apis/build/builds/{buildId}/logs?api-version=7.1", ct);
        return await ParseResponseAsync(response, ct);
    }

    private async Task<JsonDocument> GetBuildDefinitionsAsync(string project, CancellationToken ct)
    {
        var response = await _httpClient.GetAsync($"{project}/_apis/build/definitions?api-version=7.1", ct);
        return await ParseResponseAsync(response, ct);
    }

    private async Task<JsonDocument> RunPipelineAsync(string project, int pipelineId, string? branch,
        CancellationToken ct)
    {
        // Without a branch an empty resources object starts the run on the pipeline's default
        // branch; a branch name is prefixed with "refs/heads/", like the pull request refs.
        object runBody = branch == null
            ? new { resources = new { } }
            : new { resources = new { repositories = new { self = new { refName = $"refs/heads/{branch}" } } } };
        var content = new StringContent(JsonSerializer.Serialize(runBody), System.Text.Encoding.UTF8,
            "application/json");
        // Posts to the Pipelines runs endpoint rather than the Build API used by the other build
        // operations.
        var response =
            await _httpClient.PostAsync($"{project}/_apis/pipelines/{pipelineId}/runs?api-version=7.1", content, ct);
        return await ParseResponseAsync(response, ct);
    }

    private async Task<JsonDocument> GetPullRequestsAsync(string project, Dictionary<string, object> parameters,
        CancellationToken ct)
    {
        // status defaults to "Active" and is inserted into the query unchanged.
        var status = GetParam(parameters, "status") ?? "Active";
        var createdByMe = GetBoolParam(parameters, "created_by_me");
        var reviewerMe = GetBoolParam(parameters, "i_am_reviewer");

        var url = $"{project}/_apis/git/pullrequests?api-version=7.1&searchCriteria.status={status}";
        // Each flag appends "me" as the creator or reviewer id; with both set, both filters are
        // sent.
        if (createdByMe)
        {
            url += "&searchCriteria.creatorId=me";
        }

        if (reviewerMe)
        {
            url += "&searchCriteria.reviewerId=me";
        }

        var response = await _httpClient.GetAsync(url, ct);
        return await ParseResponseAsync(response, ct);
    }

    private async Task<JsonDocument> GetPullRequestAsync(string project, string? repositoryId, int pullRequestId,
        CancellationToken ct)
    {
        var response = await _httpClient.GetAsync(
            $"{project}/_apis/git/repositories/{repositoryId}/pullrequests/{pullRequestId}?api-version=7.1", ct);
        return await ParseResponseAsync(response, ct);
    }

    /// <summary>
    /// Every property is serialized even when absent, so missing values go out as JSON null and
    /// isDraft as false.
    /// </summary>
    private async Task<JsonDocument> CreatePullRequestAsync(string project, Dictionary<string, object> parameters,
        CancellationToken ct)
    {
        var pullRequest = new
        {
            sourceRefName = GetParam(parameters, "sourceRefName"),
            targetRefName = GetParam(parameters, "targetRefName"),
            title = GetParam(parameters, "title"),
            description = GetParam(parameters, "description"),
            isDraft = GetBoolParam(parameters, "isDraft")
        };
        var content = new StringContent(JsonSerializer.Serialize(pullRequest), System.Text.Encoding.UTF8,
            "application/json");
        var response = await _httpClient.PostAsync(
            $"{project}/_apis/git/repositories/{GetParam(parameters, "repositoryId")}/pullrequests?api-version=7.1",
            content, ct);
        return await ParseResponseAsync(response, ct);
    }

    private async Task<JsonDocument> GetPullRequestThreadsAsync(string? repositoryId, int pullRequestId,
        CancellationToken ct)
    {
        // Unlike the other pull request calls, this URL has no project segment.
        var response = await _httpClient.GetAsync(
            $"_apis/git/repositories/{repositoryId}/pullrequests/{pullRequestId}/threads?api-version=7.1", ct);
        return await ParseResponseAsync(response, ct);
    }

    private async Task<JsonDocument> CreatePullRequestThreadAsync(string project, string? repositoryId,
        int pullRequestId, Dictionary<string, object> parameters, CancellationToken ct)
    {
        // The thread opens with one text comment (commentType 1) that has no parent.
        var thread = new Dictionary<string, object?>
        {
            ["comments"] = new[] { new { parentCommentId = 0, content = GetParam(parameters, "content"), commentType = 1 } },
            ["status"] = GetParam(parameters, "status")
        };
        // Only a comment on a file gets a thread context; a general comment is sent without one.
        var filePath = GetParam(parameters, "filePath");
        if (filePath != null)
        {
            // The thread context carries only the file path, with no line positions.
            thread["threadContext"] = new { filePath };
        }

        var content = new StringContent(JsonSerializer.Serialize(thread), System.Text.Encoding.UTF8,
            "application/json");
        var response = await _httpClient.PostAsync(
            $"{project}/_apis/git/repositories/{repositoryId}/pullrequests/{pullRequestId}/threads?api-version=7.1",
            content, ct);
        return await ParseResponseAsync(response, ct);
    }

    private async Task<JsonDocument> ReplyToThreadAsync(string project, string? repositoryId, int pullRequestId,
        int threadId, string? text, CancellationToken ct)
    {
        // The reply answers the thread's first comment, which the service numbers 1.
        var comment = new { parentCommentId = 1, content = text, commentType = 1 };
        var content = new StringContent(JsonSerializer.Serialize(comment), System.Text.Encoding.UTF8,
            "application/json");
        var response = await _httpClient.PostAsync(
            $"{project}/_apis/git/repositories/{repositoryId}/pullrequests/{pullRequestId}/threads/{threadId}/comments?api-version=7.1",
            content, ct);
        return await ParseResponseAsync(response, ct);
    }

    /// <summary>
    /// Turns any response into a JsonDocument: an error status becomes {"error": true,
    /// "statusCode": n, "message": body}, a JSON body is parsed as is, and a non-JSON success body
    /// is wrapped as {"text": body}. For example a 404 with body "Not found" yields statusCode 404
    /// and message "Not found".
    /// </summary>
    private static async Task<JsonDocument> ParseResponseAsync(HttpResponseMessage response, CancellationToken ct)
    {
        var content = await response.Content.ReadAsStringAsync(ct);
        if (!response.IsSuccessStatusCode)
        {
            // Serializing the body produces a quoted, escaped JSON string, so any body text keeps
            // the built document well formed.
            return JsonDocument.Parse($"{{\"error\": true, \"statusCode\": {(int)response.StatusCode}, \"message\": {JsonSerializer.Serialize(content)}}}");
        }

        try
        {
            return JsonDocument.Parse(content);
        }
        catch (JsonException)
        {
            return JsonDocument.Parse("{\"text\": " + JsonSerializer.Serialize(content) + "}");
        }
    }

    /// <summary>
    /// Returns the value's ToString, or null when the key is missing or maps to null; e.g. an int 7
    /// yields "7".
    /// </summary>
    private static string? GetParam(Dictionary<string, object> p, string key)
    {
        return p.TryGetValue(key, out var v) ? v?.ToString() : null;
    }

    /// <summary>
    /// Accepts int and long directly and otherwise parses the text form; a missing, null or
    /// unparsable value gives def, e.g. "15" gives 15 while "abc" or 1.5 gives def. In the default
    /// unchecked context a long outside int range keeps only its low 32 bits.
    /// </summary>
    private static int GetIntParam(Dictionary<string, object> p, string key, int def = 0)
    {
        if (p.TryGetValue(key, out var v) && v != null)
        {
            if (v is int i)
            {
                return i;
            }

            if (v is long l)
            {
                return (int)l;
            }

            if (int.TryParse(v.ToString(), out var parsed))
            {
                return parsed;
            }
        }

        return def;
    }

    /// <summary>
    /// True only when the value's text parses as boolean true, such as true or "True"; "yes", 1,
    /// null or a missing key give false.
    /// </summary>
    private static bool GetBoolParam(Dictionary<string, object> p, string key)
    {
        return p.TryGetValue(key, out var v) && v != null &&
               bool.TryParse(v.ToString(), out var b) && b;
    }

    /// <summary>
    /// Disposes the shared client once; later calls do nothing.
    /// </summary>
    public ValueTask DisposeAsync()
    {
        if (!_disposed)
        {
            _httpClient.Dispose();
            _disposed = true;
        }

        return ValueTask.CompletedTask;
    }
}
