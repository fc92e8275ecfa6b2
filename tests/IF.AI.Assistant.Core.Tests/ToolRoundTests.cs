/*
 * Runs the file tools through one scripted tool round in a workspace made by the workspace
 * manager. The backend's calls are queued in order, so Results[i] is the i-th call. Indices 0–6
 * are write, edit, read, grep, glob, ls and reading an empty file, which must all succeed. Indices
 * 7–8 reach outside the workspace and must fail, leaving the outside file unchanged.
 */
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.FileSystem;
using IF.AI.Assistant.Core.Tools;
using IF.AI.Assistant.Workspace;

namespace IF.AI.Assistant.Core.Tests;

public class ToolRoundTests
{
    [Fact]
    public async Task ToolRound_FileToolsWorkInsideTheWorkspace_AndAreRefusedOutsideIt()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        var manager = new UnifiedWorkspaceManager(new WorkingDirectoryOptions { RootPath = root });
        await manager.InitializeAsync();
        var ws = await manager.CreateInternalAsync("proj");
        // The file lies in the manager's root, not in the workspace, which is what the last two
        // calls try to reach.
        var outside = Path.Combine(root, "outside.txt");
        File.WriteAllText(outside, "secret");
        // Reading an empty file is expected to succeed, not to be treated as an error.
        File.WriteAllText(Path.Combine(ws.Path, "empty.txt"), "");
        var backend = new ScriptedBackend()
            .Then("Write", """{"path":"notes/a.txt","content":"hello world"}""")
            .Then("Edit", """{"path":"notes/a.txt","oldString":"world","newString":"there"}""")
            .Then("Read", """{"path":"notes/a.txt"}""")
            .Then("Grep", """{"pattern":"there"}""")
            .Then("Glob", """{"pattern":"**/*.txt"}""")
            .Then("LS", """{"path":"notes"}""")
            .Then("Read", """{"path":"empty.txt"}""")
            .Then("Read", """{"path":"../../outside.txt"}""")
            .Then("Write", System.Text.Json.JsonSerializer.Serialize(new { path = outside, content = "x" }));
        ITool[] tools =
        [
            new WriteTool(manager, null, ws), new EditTool(manager, null, ws), new ReadTool(manager, null, ws),
            new GrepTool(manager, null, ws), new GlobTool(manager, null, ws), new LsTool(manager, null, ws),
        ];
        var train = new AssistantBuilder().WithBackend(backend).AddTools(tools).BuildMind().SpawnTrain(ws);

        await train.ProcessAsync("write, edit and look at notes/a.txt, then touch files outside");

        Assert.All(backend.Results[..7], r => Assert.True(r.IsSuccess, r.Error));
        Assert.Equal("hello there", File.ReadAllText(Path.Combine(ws.Path, "notes", "a.txt")));
        Assert.Contains("hello there", backend.Results[2].Value?.ToString());
        // Results 3, 4 and 5 are grep, glob and ls; each must mention the edited file.
        Assert.All(backend.Results[3..6], r => Assert.Contains("a.txt", r.Value?.ToString()));
        Assert.All(backend.Results[7..], r => Assert.False(r.IsSuccess));
        Assert.Equal("secret", File.ReadAllText(outside));
    }
}
