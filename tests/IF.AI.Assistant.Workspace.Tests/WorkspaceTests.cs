/*
 * Tests workspace handling over a temporary directory. The areas covered are the default internal
 * workspace, external and reference folders registered by path, and consent levels that decide
 * what survives a restart. They also cover path checks that keep resolved paths inside a
 * workspace, working-directory file operations, and a settings file. xUnit makes a new class
 * instance per test, so each test gets its own temporary folder, deleted in Dispose.
 * StartManagerAsync builds a fresh manager over the same Root, which is how the tests check what
 * was persisted.
 */
using IF.AI.Assistant.Abstractions.FileSystem;
using IF.AI.Assistant.Abstractions.Roles;
using IF.AI.Assistant.Core.Features;
using IF.AI.Assistant.Workspace;
using Microsoft.Extensions.DependencyInjection;

namespace IF.AI.Assistant.Workspace.Tests;

public sealed class WorkspaceTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("ws-tests-").FullName;
    /// <summary>
    /// The tests never create Root themselves; the tests expect the managers to build their folders
    /// under it.
    /// </summary>
    private string Root => Path.Combine(_dir, "root");

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    private string NewFolder(string name) => Directory.CreateDirectory(Path.Combine(_dir, name)).FullName;

    private async Task<UnifiedWorkspaceManager> StartManagerAsync()
    {
        var manager = new UnifiedWorkspaceManager(new WorkingDirectoryOptions { RootPath = Root });
        await manager.InitializeAsync();
        return manager;
    }

    [Fact]
    public async Task InitializeFeatures_CreatesDefaultWorkspace_AndKeepsTheHatInIt()
    {
        // AddWorkspace registers the services, and InitializeFeaturesAsync is expected to create
        // the default workspace with its files folder.
        var services = new ServiceCollection().AddWorkspace(o => o.RootPath = Root).BuildServiceProvider();

        await services.InitializeFeaturesAsync();

        var manager = (UnifiedWorkspaceManager)services.GetRequiredService<IUnifiedWorkspaceManager>();
        Assert.True(Directory.Exists(Path.Combine(Root, "workspaces", "default", "files")));
        Assert.Contains(manager.ListAll(), w => w.IsDefault && w.Kind == WorkspaceKind.Internal);
        await services.GetRequiredService<IHatStatePersister>().SaveCurrentHatAsync("coder");
        // The hat persister writes into the default workspace's folder, not into Root itself.
        Assert.True(File.Exists(Path.Combine(Root, "workspaces", "default", "current-hat.json")));
    }

    [Fact]
    public async Task RegisterListAndRemoveExternalWorkspace()
    {
        var manager = await StartManagerAsync();
        var project = NewFolder("project");

        var ws = await manager.RegisterExternalAsync(project, "proj");
        // The reference is added by the registered name "proj" rather than by path.
        await manager.AddReferenceAsync("proj");

        Assert.Contains(manager.ListAll(), w => w.Id == ws.Id && w.Path == project);
        Assert.True(manager.IsPathAllowed(Path.Combine(project, "a.txt")));
        var other = NewFolder("other");
        // A name already bound to one folder cannot be given to another folder.
        await Assert.ThrowsAsync<InvalidOperationException>(() => manager.RegisterExternalAsync(other, "proj"));
        var external = new ExternalWorkspaceManager(Root);
        // A standalone ExternalWorkspaceManager over the same Root accepts the same folder under
        // the same name again, but still rejects a different folder for that name.
        await external.RegisterAsync(project, "proj");
        await Assert.ThrowsAsync<InvalidOperationException>(() => external.RegisterAsync(other, "proj"));
        Assert.True(await manager.UnregisterExternalAsync("proj"));
        Assert.DoesNotContain(manager.ListAll(), w => w.Path == project);
        Assert.False(manager.IsPathAllowed(Path.Combine(project, "a.txt")));
        Assert.Null(manager.GetWorkspaceForPath(Path.Combine(project, "a.txt")));
        // A fresh manager shows no reference workspaces, so the unregistration was also saved.
        Assert.Empty((await StartManagerAsync()).ReferenceWorkspaces);
    }

    [Fact]
    public async Task CreateInternalAndReferenceWorkspace_AttributesPathsToTheReference()
    {
        var manager = await StartManagerAsync();
        var internalWs = await manager.CreateInternalAsync("Notes");
        var shared = NewFolder("shared");

        var reference = await manager.AddReferenceAsync(shared);

        // A path under an internal workspace maps to that workspace, and a path under the shared
        // folder maps to the reference.
        Assert.Equal(internalWs.Id, manager.GetWorkspaceForPath(Path.Combine(internalWs.Path, "files", "x"))?.Id);
        Assert.Equal(reference.Id, manager.GetWorkspaceForPath(Path.Combine(shared, "x"))?.Id);
        Assert.Contains((await StartManagerAsync()).ReferenceWorkspaces, w => w.Path == shared);
        Assert.True(await manager.RemoveReferenceAsync(shared));
        Assert.True(await manager.DeleteInternalAsync("Notes"));
        // Deleting an internal workspace removes its folder from disk.
        Assert.False(Directory.Exists(internalWs.Path));
    }

    [Fact]
    public async Task ConsentLevels_OnlyPersistentRegistrationsSurviveARestart()
    {
        var manager = await StartManagerAsync();
        var kept = NewFolder("kept");
        var session = NewFolder("session");
        await manager.RegisterExternalAsync(kept, consentLevel: PathConsentLevel.Persistent);
        await manager.RegisterExternalAsync(session, consentLevel: PathConsentLevel.SessionOnly);

        // Only the registration made with Persistent consent is still listed after the restart.
        var restarted = (await StartManagerAsync()).ListAll();
        Assert.Contains(restarted, w => w.Path == kept && w.ConsentLevel == PathConsentLevel.Persistent);
        Assert.DoesNotContain(restarted, w => w.Path == session);

        var external = new ExternalWorkspaceManager(Root);
        await external.RegisterAsync(kept, consentLevel: PathConsentLevel.Persistent);
        // With no consent level given, the registration is not kept after a reload.
        await external.RegisterAsync(session);
        var upgraded = NewFolder("upgraded");
        await external.RegisterAsync(upgraded);
        // Registering the same folder again with Persistent upgrades the earlier session-only
        // entry, so it is allowed after the reload.
        await external.RegisterAsync(upgraded, consentLevel: PathConsentLevel.Persistent);
        var reloaded = new ExternalWorkspaceManager(Root);
        await reloaded.InitializeAsync();
        Assert.True(reloaded.IsPathAllowed(Path.Combine(kept, "a")));
        Assert.False(reloaded.IsPathAllowed(Path.Combine(session, "a")));
        Assert.True(reloaded.IsPathAllowed(Path.Combine(upgraded, "a")));
        // A sibling folder whose name merely starts with an allowed path is not allowed, so
        // matching works by path segment, not by string prefix.
        Assert.False(reloaded.IsPathAllowed(kept + "2"));
    }

    [Fact]
    public async Task Paths_CannotLeaveAWorkspaceByTraversalOrSymlink()
    {
        var manager = await StartManagerAsync();
        var ws = manager.ListAll().Single(w => w.IsDefault);
        var outside = NewFolder("outside");
        // This link sits inside the workspace but points outside it.
        Directory.CreateSymbolicLink(Path.Combine(ws.Path, "files", "link"), outside);
        var throughLink = Path.Combine(ws.Path, "files", "link", "secret.txt");

        // A ".." path that climbs out of the workspace is refused.
        Assert.Throws<UnauthorizedAccessException>(() => manager.ResolvePath(ws, "../../outside/secret.txt"));
        // A path that looks inside the workspace but passes through the link is refused as well.
        Assert.Throws<UnauthorizedAccessException>(() => manager.ResolvePath(ws, "files/link/secret.txt"));
        Assert.False(manager.IsPathAllowed(throughLink));
        Assert.False(manager.IsPathAllowed(ws.Path + "2"));
        // Forward slashes in a relative path come back as platform separators.
        Assert.Equal(Path.Combine(ws.Path, "files", "a.txt"), manager.ResolvePath(ws, "files/a.txt"));

        var wd = manager.GetWorkingDirectory();
        // The working directory applies the same traversal and symlink rules to each location.
        Assert.Throws<UnauthorizedAccessException>(() => wd.GetPath(WorkspaceLocation.Files, "../../x"));
        Assert.Throws<UnauthorizedAccessException>(() => wd.GetPath(WorkspaceLocation.Files, "link/secret.txt"));
    }

    [Fact]
    public async Task WorkingDirectory_WritesReadsListsAndMovesFiles()
    {
        var wd = (await StartManagerAsync()).GetWorkingDirectory();

        // Writing to a nested path creates its "state" subfolder.
        await wd.WriteJsonAsync(WorkspaceLocation.Data, "state/s.json", new Dictionary<string, int> { ["turns"] = 3 });
        await wd.AppendTextAsync(WorkspaceLocation.Files, "log.txt", "a");
        await wd.AppendTextAsync(WorkspaceLocation.Files, "log.txt", "b");
        // The move crosses locations, from Files to Cache, and creates "old" on the way.
        await wd.MoveFileAsync(WorkspaceLocation.Files, "log.txt", WorkspaceLocation.Cache, "old/log.txt");

        Assert.Equal(3, (await wd.ReadJsonAsync<Dictionary<string, int>>(WorkspaceLocation.Data, "state/s.json"))["turns"]);
        Assert.Equal("ab", await wd.ReadTextAsync(WorkspaceLocation.Cache, "old/log.txt"));
        // Listed files are relative to their location and use platform separators.
        Assert.Equal(new[] { Path.Combine("state", "s.json") }, await wd.ListFilesAsync(WorkspaceLocation.Data, recursive: true));
        Assert.False(await wd.FileExistsAsync(WorkspaceLocation.Files, "log.txt"));
        Assert.Equal(2, await wd.CleanCacheAsync());
        // The Data location of the default workspace lives at workspaces/default/data under Root.
        Assert.Equal(Path.Combine(Root, "workspaces", "default", "data", "state"), wd.GetPath(WorkspaceLocation.Data, "state"));
    }

    [Fact]
    public void GlobalSettings_KeepsValuesInItsFile()
    {
        var settings = new GlobalSettings(filename: "voice-settings.json", globalPath: _dir);
        // A new instance reads the value back, so Set saves it to the file.
        settings.Set("voice", "en-GB-Sonia");

        var reread = new GlobalSettings(filename: "voice-settings.json", globalPath: _dir);
        Assert.Equal("en-GB-Sonia", reread.Get<string>("voice"));
        Assert.Equal(new[] { "voice" }, reread.Keys);
        Assert.True(reread.Remove("voice"));
        // After Remove, a third instance finds nothing, so removal is saved too.
        Assert.Null(new GlobalSettings("voice-settings.json", _dir).Get<string>("voice"));
    }
}
