/*
 * Wraps the Azure DevOps REST API behind one string-keyed entry point. CallAsync maps an operation
 * name to a private method, which builds a URL relative to the organization base address, sends it
 * with the shared HttpClient and passes the response to ParseResponseAsync. Every handled path
 * ends in a JsonDocument, so non-success status codes and non-JSON bodies come back as small
 * wrapper objects. Parameters arrive as a loosely typed dictionary and are read through GetParam,
 * GetIntParam and GetBoolParam, which fall back to null, a default number or false. The client and
 * its Basic auth header are built once in the constructor and released by DisposeAsync.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using IF.Assistant.Tool.Abstractions;

namespace IF.Assistant.Tool.AzureDevOps;

/// <summary>
/// Azure DevOps API client for work items, pipelines, and repositories.
/// </summary>
public sealed class AzureDevOpsApi : IExternalApi, IAsyncDisposable
{
    /// <summary>
    /// Read again on each call for the default project and the PAT check. The base address and auth
    /// header are fixed at construction, so later changes to the organization or PAT have no effect
    /// on them.
    /// </summary>
    private readonly AzureDevOpsConfig _config;
    /// <summary>
    /// Serves every request except search, which needs a different host. It is disposed only in
    /// DisposeAsync.
    /// </summary>
    private readonly HttpClient _httpClient;
    /// <summary>
    /// Lets the body of DisposeAsync run only once.
    /// </summary>
    private bool _disposed;

    public AzureDevOpsApi(AzureDevOpsConfig config)
    {
        _config = config ?? throw new ArgumentNullException(nameof(config));
        _httpClient = new HttpClient();
        // The trailing slash matters: relative paths such as "{project}/_apis/..." are appended
        // after the organization segment instead of replacing it.
        _httpClient.BaseAddress = new Uri($"https://dev.azure.com/{_config.Organization}/");

        // With no PAT, no Authorization header is set and requests go out without credentials.
        if (!string.IsNullOrEmpty(_config.PAT))
        {
            // Basic auth with an empty user name: a colon followed by the PAT is ASCII-encoded and
            // then base64-encoded. For example, a token "abc" becomes ":abc" and then "OmFiYw==".
            var authBytes = Encoding.ASCII.GetBytes($":{_config.PAT}");
            _httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(
                "Basic", Convert.ToBase64String(authBytes));
        }
    }

    /// <summary>
    /// Only reports whether a PAT is present. It makes no request and does not show whether the
    /// token is valid.
    /// </summary>
    public bool IsConnected => !string.IsNullOrEmpty(_config.PAT);

    public Task ConnectAsync(CancellationToken cancellationToken = default)
    {
        // There is nothing to open because the client is ready after construction, so this
        // completes at once.
        return Task.CompletedTask;
    }

    /// <summary>
    /// Operation names are matched exactly and case-sensitively, and an unknown name yields an
    /// empty JSON object rather than an error. Integer IDs that are missing or unparsable become 0,
    /// and the request is still sent with 0 in the path.
    /// </summary>
    public async Task<JsonDocument> CallAsync(string operation, Dictionary<string, object?> parameters, CancellationToken cancellationToken = default)
    {
        // A project given by the caller overrides the configured default.
        var project = GetParam(parameters, "project") ?? _config.Project;

        return operation switch
        {
            "wit_my_work_items" => await GetMyWorkItemsAsync(project, cancellationToken),
            "wit_get_work_item" => await GetWorkItemAsync(GetIntParam(parameters, "id", 0), cancellationToken),
            "wit_create_work_item" => await CreateWorkItemAsync(project, parameters, cancellationToken),
            "wit_update_work_item" => await UpdateWorkItemAsync(GetIntParam(parameters, "id", 0), parameters, cancellationToken),
            "search_workitem" => await SearchWorkItemsAsync(project, GetParam(parameters, "searchText"), cancellationToken),
            "pipelines_get_builds" => await GetBuildsAsync(project, parameters, cancellationToken),
            "pipelines_get_build_status" => await GetBuildStatusAsync(project, GetIntParam(parameters, "buildId", 0), cancellationToken),
            "pipelines_get_build_definitions" => await GetBuildDefinitionsAsync(project, cancellationToken),
            "pipelines_run_pipeline" => await RunPipelineAsync(project, GetIntParam(parameters, "pipelineId", 0), cancellationToken),
            "repo_list_pull_requests" => await GetPullRequestsAsync(project, parameters, cancellationToken),
            "repo_get_pull_request" => await GetPullRequestAsync(project, GetParam(parameters, "repositoryId"), GetIntParam(parameters, "pullRequestId", 0), cancellationToken),
            "repo_list_threads" => await GetPullRequestThreadsAsync(GetParam(parameters, "repositoryId"), GetIntParam(parameters, "pullRequestId", 0), cancellationToken),
            _ => JsonDocument.Parse("{}")
        };
    }

    private async Task<JsonDocument> GetMyWorkItemsAsync(string project, CancellationToken ct)
    {
        // WIQL query for items assigned to the token's own identity (@Me), excluding the Closed
        // and Done states, newest change first. It selects only System.Id, so the reply lists work
        // item references rather than full field sets.
        var query = new
        {
            query = "SELECT [System.Id] FROM WorkItems WHERE [System.AssignedTo] = @Me AND [System.State] <> 'Closed' AND [System.State] <> 'Done' ORDER BY [System.ChangedDate] DESC"
        };
        var content = new StringContent(JsonSerializer.Serialize(query), Encoding.UTF8, "application/json");
        // Posted under the project path, so the query is scoped to that project.
        var response = await _httpClient.PostAsync($"{project}/_apis/wit/wiql?api-version=7.1", content, ct);
        return await ParseResponseAsync(response, ct);
    }

    private async Task<JsonDocument> GetWorkItemAsync(int id, CancellationToken ct)
    {
        // The path has no project segment, so the lookup is by ID alone. $expand=relations adds
        // the item's links to the response.
        var response = await _httpClient.GetAsync($"_apis/wit/workitems/{id}?api-version=7.1&$expand=relations", ct);
        return await ParseResponseAsync(response, ct);
    }

    private async Task<JsonDocument> CreateWorkItemAsync(string project, Dictionary<string, object?> parameters, CancellationToken ct)
    {
        // The type defaults to "Task" when none is given.
        var workItemType = GetParam(parameters, "workItemType") ?? "Task";
        var title = GetParam(parameters, "title");
        var description = GetParam(parameters, "description");

        // Builds a JSON Patch list with one "add" per supplied field. A missing title or
        // description simply adds no operation.
        var operations = new List<object>();
        if (title != null)
            operations.Add(new { op = "add", path = "/fields/System.Title", value = title });
        if (description != null)
            operations.Add(new { op = "add", path = "/fields/System.Description", value = description });

        var content = new StringContent(JsonSerializer.Serialize(operations), Encoding.UTF8, "application/json-patch+json");
        // The literal "$" before the type is part of the route, so type "Bug" gives
        // ".../workitems/$Bug". The body uses the json-patch media type set on the content above.
        var response = await _httpClient.PostAsync($"{project}/_apis/wit/workitems/${workItemType}?api-version=7.1", content, ct);
        return await ParseResponseAsync(response, ct);
    }

    private async Task<JsonDocument> UpdateWorkItemAsync(int id, Dictionary<string, object?> parameters, CancellationToken ct)
    {
        // Only keys that are present with non-null values become operations. For example,
        // {"id":5,"state":"Active"} sends a single operation that sets System.State. With none of
        // the three keys, the body is an empty array.
        var operations = new List<object>();

        if (parameters.TryGetValue("title", out var title) && title != null)
            operations.Add(new { op = "add", path = "/fields/System.Title", value = title.ToString() });
        if (parameters.TryGetValue("state", out var state) && state != null)
            operations.Add(new { op = "add", path = "/fields/System.State", value = state.ToString() });
        if (parameters.TryGetValue("description", out var desc) && desc != null)
            operations.Add(new { op = "add", path = "/fields/System.Description", value = desc.ToString() });

        var content = new StringContent(JsonSerializer.Serialize(operations), Encoding.UTF8, "application/json-patch+json");
        // A PATCH request is built by hand and sent through SendAsync. The ID is in the path, so
        // an ID of 0 still produces a request.
        var request = new HttpRequestMessage(new HttpMethod("PATCH"), $"_apis/wit/workitems/{id}?api-version=7.1")
        {
            Content = content
        };

        var response = await _httpClient.SendAsync(request, ct);
        return await ParseResponseAsync(response, ct);
    }

    private async Task<JsonDocument> SearchWorkItemsAsync(string project, string? searchText, CancellationToken ct)
    {
        // Results are capped at 20, and a null searchText is serialized as JSON null.
        var query = new
        {
            searchText = searchText,
            top = 20
        };
        var content = new StringContent(JsonSerializer.Serialize(query), Encoding.UTF8, "application/json");
        // Search runs on a separate almsearch host, so each call creates a second client with its
        // own base address.
        var searchClient = new HttpClient();
        try
        {
            searchClient.BaseAddress = new Uri($"https://almsearch.dev.azure.com/{_config.Organization}/");
            // Copies the main client's auth header object so search authenticates the same way.
            searchClient.DefaultRequestHeaders.Authorization = _httpClient.DefaultRequestHeaders.Authorization;
            var response = await searchClient.PostAsync($"{project}/_apis/search/workitemsearchresults?api-version=7.1", content, ct);
            return await ParseResponseAsync(response, ct);
        }
        finally
        {
            // Disposing in finally releases the per-call client even when the request throws or is
            // canceled.
            searchClient?.Dispose();
        }
    }

    private async Task<JsonDocument> GetBuildsAsync(string project, Dictionary<string, object?> parameters, CancellationToken ct)
    {
        // Uses 10 builds when "top" is missing or unparsable.
        var top = GetIntParam(parameters, "top", 10);
        var response = await _httpClient.GetAsync($"{project}/_apis/build/builds?api-version=7.1&$top={top}", ct);
        return await ParseResponseAsync(response, ct);
    }

    private async Task<JsonDocument> GetBuildStatusAsync(string project, int buildId, CancellationToken ct)
    {
        var response = await _httpClient.GetAsync($"{project}/_apis/build/builds/{buildId}?api-version=7.1", ct);
        return await ParseResponseAsync(response, ct);
    }

    private async Task<JsonDocument> GetBuildDefinitionsAsync(string project, CancellationToken ct)
    {
        var response = await _httpClient.GetAsync($"{project}/_apis/build/definitions?api-version=7.1", ct);
        return await ParseResponseAsync(response, ct);
    }

    private async Task<JsonDocument> RunPipelineAsync(string project, int pipelineId, CancellationToken ct)
    {
        // The body carries only an empty resources object.
        var body = new
        {
            resources = new { }
        };
        var content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
        var response = await _httpClient.PostAsync($"{project}/_apis/pipelines/{pipelineId}/runs?api-version=7.1", content, ct);
        return await ParseResponseAsync(response, ct);
    }

    private async Task<JsonDocument> GetPullRequestsAsync(string project, Dictionary<string, object?> parameters, CancellationToken ct)
    {
        var status = GetParam(parameters, "status") ?? "Active";
        var createdByMe = GetBoolParam(parameters, "created_by_me");
        var iAmReviewer = GetBoolParam(parameters, "i_am_reviewer");

        // The status goes straight into the query string and defaults to "Active". For example,
        // status "completed" with created_by_me true gives
        // "...searchCriteria.status=completed&searchCriteria.creatorId=me".
        var url = $"{project}/_apis/git/pullrequests?api-version=7.1&searchCriteria.status={status}";
        if (createdByMe) url += "&searchCriteria.creatorId=me";
        if (iAmReviewer) url += "&searchCriteria.reviewerId=me";

        var response = await _httpClient.GetAsync(url, ct);
        return await ParseResponseAsync(response, ct);
    }

    private async Task<JsonDocument> GetPullRequestAsync(string project, string? repositoryId, int pullRequestId, CancellationToken ct)
    {
        var response = await _httpClient.GetAsync($"{project}/_apis/git/repositories/{repositoryId}/pullrequests/{pullRequestId}?api-version=7.1", ct);
        return await ParseResponseAsync(response, ct);
    }

    private async Task<JsonDocument> GetPullRequestThreadsAsync(string? repositoryId, int pullRequestId, CancellationToken ct)
    {
        // The path has no project segment, so the repository ID alone locates the pull request.
        var response = await _httpClient.GetAsync($"_apis/git/repositories/{repositoryId}/pullrequests/{pullRequestId}/threads?api-version=7.1", ct);
        return await ParseResponseAsync(response, ct);
    }

    /// <summary>
    /// The body is read before the status check so that error text can be returned to the caller.
    /// </summary>
    private static async Task<JsonDocument> ParseResponseAsync(HttpResponseMessage response, CancellationToken ct)
    {
        var json = await response.Content.ReadAsStringAsync(ct);
        if (!response.IsSuccessStatusCode)
        {
            // Serialize turns the body into a quoted, escaped JSON string, so quotes or newlines
            // in it can't break the wrapper. For example, a 404 with body Not found becomes
            // {"error": true, "statusCode": 404, "message": "Not found"}.
            return JsonDocument.Parse($"{{\"error\": true, \"statusCode\": {(int)response.StatusCode}, \"message\": {JsonSerializer.Serialize(json)}}}");
        }
        try
        {
            // A successful body is parsed as is. If it is not valid JSON, including an empty body,
            // Parse throws JsonException and the text is wrapped as {"text": "..."} instead.
            return JsonDocument.Parse(json);
        }
        catch (JsonException)
        {
            return JsonDocument.Parse($"{{\"text\": {JsonSerializer.Serialize(json)}}}");
        }
    }

    private static string? GetParam(Dictionary<string, object?>? p, string key)
    {
        // Returns null when the dictionary is null, the key is missing or the value is null.
        // Otherwise it returns ToString, so the number 5 becomes "5".
        return p?.TryGetValue(key, out var v) == true ? v?.ToString() : null;
    }

    private static int GetIntParam(Dictionary<string, object?>? p, string key, int def = 0)
    {
        // Accepts an int, a long, or anything whose text parses as an int. For example, "42" gives
        // 42, while "abc" or 1.5 give def.
        if (p?.TryGetValue(key, out var value) == true && value != null)
        {
            if (value is int i) return i;
            if (value is long l) return (int)l;
            if (int.TryParse(value.ToString(), out var parsed)) return parsed;
        }
        return def;
    }

    private static bool GetBoolParam(Dictionary<string, object?>? p, string key)
    {
        // Accepts a bool, or the text "true" or "false" in any letter case. Anything else,
        // including "1" or "yes", gives false.
        if (p?.TryGetValue(key, out var value) == true && value != null)
        {
            if (value is bool b) return b;
            if (bool.TryParse(value.ToString(), out var parsed)) return parsed;
        }
        return false;
    }

    public ValueTask DisposeAsync()
    {
        // The client is disposed only on the first call.
        if (!_disposed)
        {
            _httpClient.Dispose();
            _disposed = true;
        }
        return ValueTask.CompletedTask;
    }
}
