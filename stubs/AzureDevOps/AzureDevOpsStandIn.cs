// Stand-in for the Azure DevOps REST services (dev.azure.com and almsearch.dev.azure.com) that
// 026 IF.AI.Assistant.Tool.AzureDevOps calls. Work items, build definitions, builds (queued pipeline
// runs, each with one log), pull requests and their threads (with replies) are kept in memory, filled
// only by what is posted to it.
// Run: dotnet AzureDevOps.StandIn.dll [port=5080] [user=me]. "@Me" in WIQL and "me" in pull request
// searches mean the Basic-auth user name when one is sent, else that user.
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace AzureDevOps.StandIn;

public sealed class AzureDevOpsStandIn
{
    private readonly HttpListener _listener = new();
    private readonly string _user;
    private readonly List<JsonObject> _workItems = [], _definitions = [], _builds = [], _pullRequests = [];
    private readonly Dictionary<JsonObject, List<JsonObject>> _threads = [];

    public AzureDevOpsStandIn(int port, string user)
    {
        _user = user;
        _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        _listener.Start();
        _ = Task.Run(LoopAsync);
    }

    public static async Task Main(string[] args)
    {
        var port = args.Length > 0 ? int.Parse(args[0]) : 5080;
        _ = new AzureDevOpsStandIn(port, args.Length > 1 ? args[1] : "me");
        Console.WriteLine($"Azure DevOps stand-in listening on http://127.0.0.1:{port}/");
        await Task.Delay(Timeout.Infinite);
    }

    // One request at a time, so the stores need no locks.
    private async Task LoopAsync()
    {
        while (_listener.IsListening)
        {
            var ctx = await _listener.GetContextAsync();
            (int Status, JsonNode Body) reply;
            try { reply = Handle(ctx.Request); }
            catch (Exception ex) { reply = Error(400, ex.Message); }
            var bytes = Encoding.UTF8.GetBytes(reply.Body.ToJsonString());
            ctx.Response.StatusCode = reply.Status;
            ctx.Response.ContentType = "application/json";
            await ctx.Response.OutputStream.WriteAsync(bytes);
            ctx.Response.Close();
        }
    }

    private (int, JsonNode) Handle(HttpListenerRequest req)
    {
        var auth = req.Headers["Authorization"];
        // Only Basic authentication is accepted here, whereas the real service also accepts Bearer
        // tokens.
        if (auth is null || !auth.StartsWith("Basic "))
        {
            return Error(401, "Authentication required.");
        }

        var name = Encoding.UTF8.GetString(Convert.FromBase64String(auth[6..])).Split(':')[0];
        var user = name.Length > 0 ? name : _user;
        // Path: /{organization}[/{project}]/_apis/{route}
        var seg = req.Url!.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
        var apis = Array.IndexOf(seg, "_apis");
        var project = apis == 2 ? seg[1] : null;
        var route = apis < 0 ? "" : string.Join('/', seg[(apis + 1)..]);
        var q = req.QueryString;
        var body = req.HasEntityBody ? JsonNode.Parse(new StreamReader(req.InputStream).ReadToEnd()) : null;
        var m = Match.Empty;
        bool At(string method, string pattern) =>
            req.HttpMethod == method && (m = Regex.Match(route, $"^{pattern}$")).Success;
        int Id(int group = 1) => int.Parse(m.Groups[group].Value);
        bool InProject(JsonObject o) => project is null || (string?)o["project"] == project;
        string? Me(string? id) => id == "me" ? user : id;
        JsonObject? Pr() => _pullRequests.FirstOrDefault(p =>
            (int)p["pullRequestId"]! == Id(2) && (string?)p["repository"]!["name"] == m.Groups[1].Value);

        if (At("POST", "wit/wiql"))
        {
            var query = (string)body!["query"]!;
            // Only clauses of the form [Field] = or <> a quoted literal or @Me are recognised, and
            // all of them must hold. OR, parentheses and other operators are ignored, unlike real
            // WIQL, which evaluates its full grammar.
            var where = Regex.Matches(query, @"\[([\w.]+)\]\s*(=|<>)\s*(?:'([^']*)'|(@Me))", RegexOptions.IgnoreCase);
            var hits = _workItems.Where(w => InProject(w) && where.All(c =>
                string.Equals(Field(w, c.Groups[1].Value), c.Groups[4].Success ? user : c.Groups[3].Value,
                    StringComparison.OrdinalIgnoreCase) == (c.Groups[2].Value == "=")));
            // ORDER BY honours only its first field and compares values as ordinal strings,
            // whereas WIQL can sort on several fields and compares them by their field types.
            var order = Regex.Match(query, @"ORDER BY \[([\w.]+)\]( DESC)?", RegexOptions.IgnoreCase);
            if (order.Success)
            {
                hits = order.Groups[2].Success
                    ? hits.OrderByDescending(w => Field(w, order.Groups[1].Value), StringComparer.Ordinal)
                    : hits.OrderBy(w => Field(w, order.Groups[1].Value), StringComparer.Ordinal);
            }

            hits = hits.Take(int.TryParse(q["$top"], out var top) ? top : int.MaxValue);

            // Like the service, WIQL answers with ids only.
            return (200, new JsonObject
            {
                ["queryType"] = "flat",
                ["workItems"] = new JsonArray(hits.Select(w => (JsonNode)new JsonObject { ["id"] = (int)w["id"]! }).ToArray())
            });
        }

        if (At("POST", @"wit/workitems/\$(.+)"))
        {
            var id = _workItems.Count + 1;
            var item = new JsonObject
            {
                ["id"] = id, ["rev"] = 0, ["project"] = project,
                ["fields"] = new JsonObject
                {
                    ["System.Id"] = id, ["System.TeamProject"] = project, ["System.WorkItemType"] = m.Groups[1].Value,
                    ["System.State"] = "New", ["System.CreatedBy"] = Person(user)
                }
            };
            _workItems.Add(item);
            return Patch(item, body!.AsArray());
        }

        if (At("GET", "wit/workitems"))
        {
            // Work items by ids, in the order asked, with only the fields named (all when none are).
            var items = q["ids"]!.Split(',').Select(int.Parse).Select(id => _workItems.FirstOrDefault(w => (int)w["id"]! == id)).ToArray();
            if (items.Any(w => w is null))
            {
                return Error(404, "A work item asked for does not exist.");
            }

            var names = q["fields"]?.Split(',');
            return List(items.Select(w => names is null ? w! : new JsonObject
            {
                ["id"] = (int)w!["id"]!,
                ["fields"] = new JsonObject(names.Where(n => w["fields"]![n] is not null)
                    .Select(n => KeyValuePair.Create(n, w["fields"]![n]!.DeepClone())))
            }));
        }

        if (At("GET", @"wit/workitems/(\d+)") || At("PATCH", @"wit/workitems/(\d+)"))
        {
            var item = _workItems.FirstOrDefault(w => (int)w["id"]! == Id());
            return item is null ? Error(404, $"Work item {Id()} does not exist.")
                : req.HttpMethod == "PATCH" ? Patch(item, body!.AsArray()) : (200, item.DeepClone());
        }

        // Matching is a case-insensitive substring test over title plus description, capped at 100
        // by default, unlike the service's term-based full-text search.
        if (At("POST", "search/workitemsearchresults"))
        {
            var text = (string?)body!["searchText"] ?? "";
            var results = _workItems.Where(w => InProject(w) &&
                    $"{Field(w, "System.Title")} {Field(w, "System.Description")}".Contains(text, StringComparison.OrdinalIgnoreCase))
                .Take((int?)body["top"] ?? 100)
                .Select(w => (JsonNode)new JsonObject
                {
                    ["fields"] = new JsonObject
                    {
                        ["system.id"] = Field(w, "System.Id"), ["system.title"] = Field(w, "System.Title"),
                        ["system.state"] = Field(w, "System.State"), ["system.workitemtype"] = Field(w, "System.WorkItemType")
                    }
                }).ToArray();
            return (200, new JsonObject { ["count"] = results.Length, ["results"] = new JsonArray(results) });
        }

        // Only name and path are kept from the posted definition, whereas the service stores the
        // whole definition, including its process and repository.
        if (At("POST", "build/definitions"))
        {
            var definition = new JsonObject
            {
                ["id"] = _definitions.Count + 1, ["name"] = (string?)body!["name"], ["path"] = (string?)body["path"] ?? "\\",
                ["project"] = project
            };
            _definitions.Add(definition);
            return (200, definition.DeepClone());
        }

        if (At("GET", "build/definitions"))
        {
            return List(_definitions.Where(InProject).Take(int.TryParse(q["$top"], out var top) ? top : int.MaxValue));
        }

        if (At("GET", "build/builds"))
        {
            return List(_builds.Where(InProject).Reverse().Take(int.TryParse(q["$top"], out var top) ? top : int.MaxValue));
        }

        if (At("GET", @"build/builds/(\d+)"))
        {
            var build = _builds.FirstOrDefault(b => (int)b["id"]! == Id() && InProject(b));
            return build is null ? Error(404, $"Build {Id()} not found.") : (200, build.DeepClone());
        }

        if (At("GET", @"build/builds/(\d+)/logs"))
        {
            // A held build has one log, its job's, created when the build was queued.
            var build = _builds.FirstOrDefault(b => (int)b["id"]! == Id() && InProject(b));
            return build is null ? Error(404, $"Build {Id()} not found.") : List([new JsonObject
            {
                ["id"] = 1, ["type"] = "Container", ["createdOn"] = (string?)build["queueTime"],
                ["url"] = $"{req.Url.GetLeftPart(UriPartial.Path)}/1"
            }]);
        }

        if (At("POST", @"pipelines/(\d+)/runs"))
        {
            var definition = _definitions.FirstOrDefault(d => (int)d["id"]! == Id() && InProject(d));
            if (definition is null)
            {
                return Error(404, $"Pipeline {Id()} not found.");
            }

            // A queued run stays inProgress forever, since no result or finish time is ever set,
            // unlike real builds, which move on to completed.
            var build = new JsonObject
            {
                ["id"] = _builds.Count + 1, ["project"] = project, ["status"] = "inProgress", ["reason"] = "manual",
                ["definition"] = new JsonObject { ["id"] = Id(), ["name"] = (string?)definition["name"] },
                ["sourceBranch"] = (string?)body?["resources"]?["repositories"]?["self"]?["refName"] ?? "refs/heads/main",
                ["queueTime"] = DateTime.UtcNow.ToString("o"), ["requestedFor"] = Person(user)
            };
            _builds.Add(build);
            return (200, new JsonObject
            {
                ["id"] = (int)build["id"]!, ["state"] = "inProgress",
                ["pipeline"] = new JsonObject { ["id"] = Id(), ["name"] = (string?)definition["name"] }
            });
        }

        if (At("GET", "git/pullrequests"))
        {
            var status = q["searchCriteria.status"] ?? "active";
            var creator = Me(q["searchCriteria.creatorId"]);
            var reviewer = Me(q["searchCriteria.reviewerId"]);
            return List(_pullRequests.Where(p => InProject(p)
                && (status.Equals("all", StringComparison.OrdinalIgnoreCase) || status.Equals((string?)p["status"], StringComparison.OrdinalIgnoreCase))
                && (creator is null || (string?)p["createdBy"]!["id"] == creator)
                && (reviewer is null || p["reviewers"]!.AsArray().Any(r => (string?)r!["id"] == reviewer))));
        }

        if (At("POST", "git/repositories/([^/]+)/pullrequests"))
        {
            var pr = body!.DeepClone().AsObject();
            pr["pullRequestId"] = _pullRequests.Count + 1;
            pr["project"] = project;
            pr["repository"] = new JsonObject { ["id"] = m.Groups[1].Value, ["name"] = m.Groups[1].Value };
            pr["status"] = "active";
            pr["isDraft"] ??= false;
            pr["createdBy"] = Person(user);
            pr["reviewers"] = new JsonArray((pr["reviewers"]?.AsArray() ?? []).Select(r => (JsonNode)Person((string)r!["id"]!, 0)).ToArray());
            _pullRequests.Add(pr);
            _threads[pr] = [];
            return (200, pr.DeepClone());
        }

        if (At("GET", @"git/repositories/([^/]+)/pullrequests/(\d+)"))
        {
            return Pr() is { } pr ? (200, pr.DeepClone()) : Error(404, $"Pull request {Id(2)} not found.");
        }

        if (At("GET", @"git/repositories/([^/]+)/pullrequests/(\d+)/threads") || At("POST", @"git/repositories/([^/]+)/pullrequests/(\d+)/threads"))
        {
            if (Pr() is not { } pr)
            {
                return Error(404, $"Pull request {Id(2)} not found.");
            }

            if (req.HttpMethod == "GET")
            {
                return List(_threads[pr]);
            }

            var thread = body!.DeepClone().AsObject();
            thread["id"] = _threads[pr].Count + 1;
            thread["status"] ??= "active";
            var comments = thread["comments"]?.AsArray() ?? [];
            for (var i = 0; i < comments.Count; i++)
            {
                comments[i]!["id"] = i + 1;
                comments[i]!["author"] = Person(user);
            }

            _threads[pr].Add(thread);
            return (200, thread.DeepClone());
        }

        if (At("POST", @"git/repositories/([^/]+)/pullrequests/(\d+)/threads/(\d+)/comments"))
        {
            var thread = Pr() is { } pr ? _threads[pr].FirstOrDefault(t => (int)t["id"]! == Id(3)) : null;
            if (thread is null)
            {
                return Error(404, $"Thread {Id(3)} not found.");
            }

            var comments = (thread["comments"] ??= new JsonArray()).AsArray();
            var comment = body!.DeepClone().AsObject();
            comment["id"] = comments.Count + 1;
            comment["author"] = Person(user);
            comments.Add(comment);
            return (200, comment.DeepClone());
        }

        return Error(404, $"No route for {req.HttpMethod} {req.Url.AbsolutePath}.");
    }

    // Applies json-patch "add"/"replace"/"remove" on /fields/...; an assignee given as text becomes an identity.
    private static (int, JsonNode) Patch(JsonObject item, JsonArray ops)
    {
        var fields = item["fields"]!.AsObject();
        foreach (var op in ops)
        {
            var field = ((string)op!["path"]!)["/fields/".Length..];
            if ((string?)op["op"] == "remove")
            {
                fields.Remove(field);
                continue;
            }

            var value = op["value"]?.DeepClone();
            fields[field] = field == "System.AssignedTo" && value is JsonValue ? Person((string)value!) : value;
        }

        item["rev"] = (int)item["rev"]! + 1;
        fields["System.ChangedDate"] = DateTime.UtcNow.ToString("o");
        return (200, item.DeepClone());
    }

    private static string Field(JsonObject item, string name) =>
        item["fields"]![name] is JsonObject person ? (string)person["uniqueName"]! : item["fields"]![name]?.ToString() ?? "";

    private static JsonObject Person(string name, int? vote = null)
    {
        var person = new JsonObject { ["id"] = name, ["displayName"] = name, ["uniqueName"] = name };
        if (vote is not null)
        {
            person["vote"] = vote;
        }

        return person;
    }

    private static (int, JsonNode) List(IEnumerable<JsonObject> items)
    {
        var value = items.Select(i => i.DeepClone()).ToArray();
        return (200, new JsonObject { ["count"] = value.Length, ["value"] = new JsonArray(value) });
    }

    private static (int, JsonNode) Error(int status, string message) => (status, new JsonObject { ["message"] = message });
}
