using System.Net;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using AzureDevOps.StandIn;
using IF.AI.Assistant.Abstractions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace IF.AI.Assistant.Tool.AzureDevOps.Tests;

// The three tools as the program registers them, against the Azure DevOps stand-in on a free loopback port.
public class AzureDevOpsToolTests
{
    private const string Me = "dev@example.com";
    /// <summary>
    /// Url must stay declared above Tools because static initializers run in textual order and
    /// Register reads Url, which would otherwise still be null.
    /// </summary>
    private static readonly string Url = StartStandIn();
    private static readonly ITool[] Tools = Register(new ServiceCollection());

    private static string StartStandIn()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _ = new AzureDevOpsStandIn(port, Me);
        return $"http://127.0.0.1:{port}/";
    }

    private static ITool[] Register(IServiceCollection services)
    {
        var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["AzureDevOps:Organization"] = "org", ["AzureDevOps:Project"] = "proj", ["AzureDevOps:PAT"] = "pat",
            ["AzureDevOps:BaseUrl"] = Url, ["AzureDevOps:SearchBaseUrl"] = Url
        }).Build();
        // Returns every ITool in the container, including any registered before AddAzureDevOps.
        return services.AddAzureDevOps(config.GetSection("AzureDevOps")).BuildServiceProvider().GetServices<ITool>().ToArray();
    }

    /// <summary>
    /// Picks the one tool whose ParameterType is exactly T; Single throws if none or several match.
    /// </summary>
    private static Task<ToolResult> Execute<T>(T parameters) =>
        Tools.Single(t => t.ParameterType == typeof(T)).ExecuteAsync(parameters!);

    private static async Task<string> Run<T>(T parameters)
    {
        var result = await Execute(parameters);
        Assert.True(result.IsSuccess, result.Error);
        // The assertion carries the tool's error as its message, so a failed action shows why, and
        // the reply text comes from Value's ToString.
        return result.Value!.ToString()!;
    }

    /// <summary>
    /// Parses the id out of the create reply, so "Created work item #7" gives 7; a reply without
    /// that pattern leaves the group empty and int.Parse throws.
    /// </summary>
    private static async Task<int> Create(string title, string? assignedTo = null, string? description = null) =>
        int.Parse(Regex.Match(await Run(new WorkItemParameters
            { Action = "create", WorkItemType = "Bug", Title = title, AssignedTo = assignedTo, Description = description }),
            @"Created work item #(\d+)").Groups[1].Value);

    // Seeds and reads the stand-in through the service's own REST calls (what the tools cannot create or show);
    // without json it is a GET.
    private static async Task<JsonNode> Rest(string path, string? json, string user = "")
    {
        using var http = new HttpClient();
        // Basic credentials are user:pat, so the default empty user sends ":pat"; tests pass
        // another name to act as a different person, such as a pull request's creator or a
        // commenter.
        http.DefaultRequestHeaders.Authorization =
            new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes($"{user}:pat")));
        var response = json is null ? await http.GetAsync($"{Url}org/{path}")
            : await http.PostAsync($"{Url}org/{path}", new StringContent(json, Encoding.UTF8, "application/json"));
        // EnsureSuccessStatusCode makes a non-2xx reply throw instead of being parsed.
        return JsonNode.Parse(await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync())!;
    }

    /// <summary>
    /// The raw literal writes the path with two backslashes, which JSON decodes to one, so a
    /// definition named Nightly is listed as "[id] \Ops/Nightly"; the id is read from the reply's
    /// id field.
    /// </summary>
    private static async Task<(int Id, string Name)> Definition(string name) =>
        ((int)(await Rest("proj/_apis/build/definitions", $$"""{"name":"{{name}}","path":"\\Ops"}"""))["id"]!, name);

    [Fact]
    public void Registration_AddsTheThreeToolsBesideTheOthers()
    {
        // A tool registered beforehand stays first in the result, showing that AddAzureDevOps adds
        // its three tools rather than replacing existing ones.
        var tools = Register(new ServiceCollection().AddSingleton(Tools[0]));

        Assert.Equal(new[] { "DevOpsWorkItem", "DevOpsWorkItem", "DevOpsPipeline", "DevOpsPullRequest" }, tools.Select(t => t.Name));
    }

    [Fact]
    public async Task WorkItemCreate_StoresTypeTitleAndAssignee()
    {
        var id = await Create("Login fails", Me);

        var text = await Run(new WorkItemParameters { Action = "get", Id = id });
        // Fields appear one per line in this order, and a new item starts in state New.
        Assert.Contains("Type: Bug\nTitle: Login fails\nState: New\nAssigned To: dev@example.com", text);
    }

    [Fact]
    public async Task WorkItemGet_ShowsDescriptionWithoutHtml()
    {
        var id = await Create("Slow page", description: "<p>Takes <b>10s</b></p>");

        // Tags are stripped from the description, so "<p>Takes <b>10s</b></p>" shows as "Takes
        // 10s".
        Assert.Contains("Description: Takes 10s", await Run(new WorkItemParameters { Action = "get", Id = id }));
    }

    [Fact]
    public async Task WorkItemUpdate_ChangesState()
    {
        var id = await Create("Typo");

        Assert.Equal($"Work item {id} updated successfully.", await Run(new WorkItemParameters { Action = "update", Id = id, State = "Active" }));
        Assert.Contains("State: Active", await Run(new WorkItemParameters { Action = "get", Id = id }));
    }

    [Fact]
    public async Task WorkItemSearch_FindsByText()
    {
        var id = await Create("Zebra stripes render wrong");

        // Lowercase search text finds the capitalized title.
        Assert.Contains($"#{id}: Zebra stripes render wrong (New)", await Run(new WorkItemParameters { Action = "search", SearchText = "zebra" }));
    }

    [Fact]
    public async Task WorkItemMine_ListsOpenItemsAssignedToMe_DoneOnlyWhenCompletedAreIncluded()
    {
        var mine = await Create("Mine", Me);
        var done = await Create("Mine but done", Me);
        var other = await Create("Someone else's", "bob@example.com");
        // Moving one of these items to Done lets the default listing be checked for leaving
        // completed items out, and IncludeCompleted for bringing them back.
        await Run(new WorkItemParameters { Action = "update", Id = done, State = "Done" });

        var open = await Run(new WorkItemParameters { Action = "mine" });
        Assert.Contains($"[Bug] #{mine}: Mine (New)", open);
        Assert.DoesNotContain($"#{done}:", open);
        Assert.DoesNotContain($"#{other}:", open);
        Assert.Contains($"[Bug] #{done}: Mine but done (Done)", await Run(new WorkItemParameters { Action = "mine", IncludeCompleted = true }));
    }

    [Fact]
    public async Task MissingParameters_AreReportedWithoutACall()
    {
        // Each tool answers a missing required id with its own error text.
        Assert.Equal("Work item ID is required. Example: id=12345", (await Execute(new WorkItemParameters { Action = "get" })).Error);
        Assert.Equal("Build ID is required. Example: buildId=12345", (await Execute(new PipelineParameters { Action = "status" })).Error);
        Assert.Equal("Pull request ID and repository ID are required.", (await Execute(new PullRequestParameters { Action = "get" })).Error);
    }

    [Fact]
    public async Task PipelineDefinitions_ListsDefinitions()
    {
        var (id, name) = await Definition("Nightly");

        Assert.Contains($"[{id}] \\Ops/{name}", await Run(new PipelineParameters { Action = "definitions" }));
    }

    [Fact]
    public async Task PipelineRun_QueuesOnlyWhenConfirmed()
    {
        var (id, name) = await Definition("Deploy");

        // Without Confirmed the tool only replies with instructions, and the list that follows
        // lacks the name, so no run was queued. With Confirmed it returns a positive run id in
        // state inProgress.
        Assert.StartsWith("To trigger pipeline", await Run(new PipelineParameters { Action = "run", PipelineId = id }));
        Assert.DoesNotContain(name, await Run(new PipelineParameters { Action = "list" }));
        Assert.Matches(@"Run ID: [1-9]\d*, State: inProgress", await Run(new PipelineParameters { Action = "run", PipelineId = id, Confirmed = true }));
        // A definition id 1000 past the one just created is expected not to exist, so this run
        // fails.
        Assert.False((await Execute(new PipelineParameters { Action = "run", PipelineId = id + 1000, Confirmed = true })).IsSuccess);
    }

    [Fact]
    public async Task PipelineList_ShowsQueuedRuns()
    {
        var (id, name) = await Definition("Build");
        var run = await Run(new PipelineParameters { Action = "run", PipelineId = id, Confirmed = true });

        // A queued run shows [...] because it has no result yet and (manual) as its reason; its
        // number is taken from the run reply.
        Assert.Contains($"[...] #{Regex.Match(run, @"Run ID: (\d+)").Groups[1].Value} {name} (manual)", await Run(new PipelineParameters { Action = "list" }));
    }

    [Fact]
    public async Task PipelineStatus_ShowsTheBuild()
    {
        var (id, name) = await Definition("Release");
        var run = await Run(new PipelineParameters { Action = "run", PipelineId = id, Branch = "release/1", Confirmed = true });
        var buildId = int.Parse(Regex.Match(run, @"Run ID: (\d+)").Groups[1].Value);

        // The status is shown in upper case, and the branch given to the run is reported back.
        Assert.Contains($"== Build #{buildId} ==\nPipeline: {name}\nStatus: INPROGRESS\nBranch: release/1",
            await Run(new PipelineParameters { Action = "status", BuildId = buildId }));
    }

    [Fact]
    public async Task PipelineLogs_ListsTheBuildsLog()
    {
        var (id, _) = await Definition("Lint");
        var run = await Run(new PipelineParameters { Action = "run", PipelineId = id, Confirmed = true });
        var buildId = int.Parse(Regex.Match(run, @"Run ID: (\d+)").Groups[1].Value);

        // The whole reply is compared, so a new run must have exactly one log, named Container.
        Assert.Equal("== Build Logs ==\n  Log 1: Container\n\nUse buildId and logId to get specific log content.",
            await Run(new PipelineParameters { Action = "logs", BuildId = buildId }));
    }

    /// <summary>
    /// The creator's name goes into the Basic credentials, and an empty creator counts as the
    /// current user, which the mine test relies on.
    /// </summary>
    private static async Task<int> PullRequest(string title, string creator, string reviewer) =>
        (int)(await Rest("proj/_apis/git/repositories/web/pullrequests",
            $$"""{"title":"{{title}}","sourceRefName":"refs/heads/feature/x","targetRefName":"refs/heads/main","reviewers":[{"id":"{{reviewer}}"}]}""",
            creator))["pullRequestId"]!;

    [Fact]
    public async Task PullRequestMine_AndReviewing_SplitByRole()
    {
        var mine = await PullRequest("My change", "", "bob@example.com");
        var theirs = await PullRequest("Alice's change", "alice@example.com", Me);

        var created = await Run(new PullRequestParameters { Action = "mine" });
        var reviewing = await Run(new PullRequestParameters { Action = "reviewing" });
        Assert.Contains($"#{mine} (web): My change [active]", created);
        // The trailing space keeps an id such as 12 from also matching 123.
        Assert.DoesNotContain($"#{theirs} ", created);
        Assert.Contains($"#{theirs} (web): Alice's change [active]", reviewing);
        Assert.DoesNotContain($"#{mine} ", reviewing);
    }

    [Fact]
    public async Task PullRequestGet_ShowsDetailsAndReviewers()
    {
        var id = await PullRequest("Refactor", "alice@example.com", Me);

        Assert.Contains("Created By: alice@example.com\nSource: feature/x\nTarget: main\nReviewers:\n  dev@example.com [PENDING]",
            await Run(new PullRequestParameters { Action = "get", RepositoryId = "web", PullRequestId = id }));
    }

    [Fact]
    public async Task PullRequestThreads_ListsThreadsWithFirstComment()
    {
        // The thread is posted directly so its author and file context can be set; the first
        // thread on a new pull request is numbered 1.
        var id = await PullRequest("Docs", "", "bob@example.com");
        await Rest($"_apis/git/repositories/web/pullrequests/{id}/threads",
            """{"comments":[{"content":"Please rename"}],"threadContext":{"filePath":"/src/a.cs"}}""", "carol@example.com");

        Assert.Contains("Thread #1 on /src/a.cs [active]\n    carol@example.com: Please rename",
            await Run(new PullRequestParameters { Action = "threads", RepositoryId = "web", PullRequestId = id }));
    }

    [Fact]
    public async Task PullRequestCreate_IsListedAsMine()
    {
        var created = await Run(new PullRequestParameters { Action = "create", RepositoryId = "api", SourceBranch = "feature/y", Title = "Add endpoint", IsDraft = true });
        // The anchored pattern requires the reply to be exactly this one line with a positive id,
        // and a draft is then listed with a [DRAFT] prefix.
        var id = Regex.Match(created, @"^Created pull request #([1-9]\d*)$").Groups[1].Value;

        Assert.Contains($"[DRAFT] #{id} (api): Add endpoint [active]", await Run(new PullRequestParameters { Action = "mine" }));
    }

    [Fact]
    public async Task PullRequestComment_ThenReply_AddsToTheThread()
    {
        var id = await PullRequest("Naming", "", "bob@example.com");
        await Run(new PullRequestParameters { Action = "comment", RepositoryId = "web", PullRequestId = id, Comment = "Rename this" });
        // Without a ThreadId the first comment opens thread #1, and giving ThreadId 1 adds the
        // second comment as a reply to it.
        await Run(new PullRequestParameters { Action = "comment", RepositoryId = "web", PullRequestId = id, ThreadId = 1, Comment = "Renamed" });

        Assert.Contains($"Thread #1 [Active]\n    {Me}: Rename this",
            await Run(new PullRequestParameters { Action = "threads", RepositoryId = "web", PullRequestId = id }));
        // The threads action shows only each thread's first comment, so the reply is checked in
        // the raw thread data, in posting order.
        var comments = (await Rest($"proj/_apis/git/repositories/web/pullrequests/{id}/threads", null))["value"]![0]!["comments"]!;
        Assert.Equal(["Rename this", "Renamed"], comments.AsArray().Select(c => (string?)c!["content"]));
    }

    [Fact]
    public async Task PullRequestApprove_IsRefused()
    {
        var result = await Execute(new PullRequestParameters { Action = "Approve", RepositoryId = "web", PullRequestId = 1 });

        Assert.Equal("Cannot approve pull requests. Human approval is required.", result.Error);
    }
}
