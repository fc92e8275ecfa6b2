// Stand-in for the HTTP API service that 003 IF.GALLENEX.App.Http.Api.Client calls (the service cannot be had here).
// It serves the one operation the client builds, GET gallenex/grids/{id}/service-renames (sinceVersion, includeRejected,
// cursor, limit), from the renames POSTed to the same route, which is how it is given data. A grid belongs to the bearer
// token that first posted to it; any other caller, or a grid nobody posted to, gets a 403 problem reply.
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace HttpApi;

public sealed class HttpApiStandIn : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly Dictionary<Guid, (string Owner, List<JsonObject> Renames)> _grids = new();

    public HttpApiStandIn(string prefix)
    {
        _listener.Prefixes.Add(prefix);
        _listener.Start();
        _ = ServeAsync();
    }

    public void Dispose() => _listener.Close();

    private async Task ServeAsync()
    {
        while (true)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) { return; } // listener closed
            var (status, body) = await HandleAsync(context.Request);
            context.Response.StatusCode = status;
            context.Response.ContentType = status < 400 ? "application/json" : "application/problem+json";
            var bytes = Encoding.UTF8.GetBytes(body.ToJsonString());
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
        }
    }

    private async Task<(int, JsonNode)> HandleAsync(HttpListenerRequest request)
    {
        var caller = request.Headers["Authorization"];
        var path = request.Url!.AbsolutePath.Trim('/').Split('/');
        if (caller is null || !caller.StartsWith("Bearer ") || caller.Length == 7)
            return Problem(401, "Unauthorized", "A bearer token is required.");
        if (path is not ["gallenex", "grids", var id, "service-renames"] || !Guid.TryParse(id, out var gridId))
            return Problem(404, "Not Found", "No such route.");
        var known = _grids.TryGetValue(gridId, out var grid);
        if (known && grid.Owner != caller || !known && request.HttpMethod != "POST")
            return Problem(403, "Forbidden", $"The caller has no relationship to grid {gridId}.");

        if (request.HttpMethod == "POST")
        {
            if (!known)
                _grids[gridId] = grid = (caller, new List<JsonObject>());
            var rename = JsonNode.Parse(await new StreamReader(request.InputStream).ReadToEndAsync())!.AsObject();
            rename["version"] = (long)grid.Renames.Count + 1;
            grid.Renames.Add(rename);
            return (201, rename);
        }

        var query = request.QueryString;
        long.TryParse(query["sinceVersion"], out var sinceVersion);
        int.TryParse(query["cursor"], out var offset);
        var limit = int.TryParse(query["limit"], out var value) ? value : 50;
        var matches = grid.Renames.Where(r => (long)r["version"]! > sinceVersion
            && (query["includeRejected"] == "true" || (string?)r["state"] != "rejected")).ToList();
        var nextLink = offset + limit >= matches.Count ? null : request.Url.AbsolutePath.TrimStart('/') + "?"
            + string.Join("&", query.AllKeys.Where(k => k != "cursor").Select(k => $"{k}={query[k]}").Append($"cursor={offset + limit}"));
        return (200, new JsonObject
        {
            ["items"] = new JsonArray(matches.Skip(offset).Take(limit).Select(r => r.DeepClone()).ToArray()),
            ["nextLink"] = nextLink,
            ["totalCount"] = matches.Count
        });
    }

    private static (int, JsonNode) Problem(int status, string title, string detail) =>
        (status, new JsonObject { ["type"] = "about:blank", ["title"] = title, ["status"] = status, ["detail"] = detail });
}
