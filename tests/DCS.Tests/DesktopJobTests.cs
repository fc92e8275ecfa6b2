using System.Runtime.InteropServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Input.Raw;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using IF.AI.Assistant.Abstractions.FileSystem;
using IF.GALLENEX.App.Avalonia;
using IF.GALLENEX.App.Avalonia.Services.Auth;
using IF.GALLENEX.App.Avalonia.ViewModels;
using IF.GALLENEX.App.Avalonia.Views;
using Microsoft.Extensions.Logging.Abstractions;

[assembly: AvaloniaTestApplication(typeof(DCS.Tests.TestApp))]

namespace DCS.Tests;

public static class TestApp
{
    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}

// The workspace list the picker reads (002's manager is not in the build yet).
internal sealed class Workspaces : IUnifiedWorkspaceManager
{
    public List<UnifiedWorkspace> All { get; } = [];
    public Task<IReadOnlyList<UnifiedWorkspace>> ListAllAsync(CancellationToken ct = default) => Task.FromResult<IReadOnlyList<UnifiedWorkspace>>(All.ToList());
    public Task<UnifiedWorkspace> RegisterExternalAsync(string path, string? alias = null, PathConsentLevel consentLevel = PathConsentLevel.Persistent, CancellationToken ct = default)
    {
        All.Add(new UnifiedWorkspace { Name = Path.GetFileName(path), Path = path });
        return Task.FromResult(All[^1]);
    }
    public IReadOnlyList<UnifiedWorkspace> ReferenceWorkspaces => [];
    public Task<bool> UnregisterExternalAsync(string n, CancellationToken ct = default) => throw new NotSupportedException();
    public Task<UnifiedWorkspace> CreateInternalAsync(string n, string? d = null, CancellationToken ct = default) => throw new NotSupportedException();
    public Task<bool> DeleteInternalAsync(string n, CancellationToken ct = default) => throw new NotSupportedException();
    public bool IsPathAllowed(string p) => throw new NotSupportedException();
    public bool IsPathWritable(string p) => throw new NotSupportedException();
    public UnifiedWorkspace? GetWorkspaceForPath(string p) => throw new NotSupportedException();
    public Task<UnifiedWorkspace> AddReferenceAsync(string p, CancellationToken ct = default) => throw new NotSupportedException();
    public Task<bool> RemoveReferenceAsync(string p, CancellationToken ct = default) => throw new NotSupportedException();
    public Task<UnifiedWorkspace> RenameAsync(string n, string m, CancellationToken ct = default) => throw new NotSupportedException();
    public Task InitializeAsync(CancellationToken ct = default) => Task.CompletedTask;
    public string ResolvePath(UnifiedWorkspace w, string r) => throw new NotSupportedException();
}

// One class, so the tests (which share the settings folder variable) run one after another.
public class DesktopJobTests
{
    [DllImport("libc")]
    private static extern int setenv(string name, string value, int overwrite);

    private static string NewFolder()
    {
        var dir = Directory.CreateTempSubdirectory("dcs").FullName;
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
        return dir;
    }

    private static (ShellWindow, MainWindowViewModel) OpenShell(IUnifiedWorkspaceManager workspaces)
    {
        var vm = new MainWindowViewModel(workspaces);
        var shell = new ShellWindow { DataContext = vm };
        shell.FindControl<ContentControl>("ContentArea")!.Content = new ShellView();
        shell.Show();
        vm.RestoreAsync().GetAwaiter().GetResult();
        Dispatcher.UIThread.RunJobs();
        return (shell, vm);
    }

    private static void Click(Window window, Control control, MouseButton button = MouseButton.Left)
    {
        var at = control.TranslatePoint(new Point(control.Bounds.Width / 2, control.Bounds.Height / 2), window)!.Value;
        window.MouseDown(at, button);
        window.MouseUp(at, button);
        Dispatcher.UIThread.RunJobs();
    }

    private static T Find<T>(Visual root, Func<T, bool> match) where T : Visual => root.GetVisualDescendants().OfType<T>().First(match);

    [AvaloniaFact]
    public async Task Sign_in_goes_through_the_browser_step_and_preselects_the_cloud_next_time()
    {
        var dir = NewFolder();
        // The system browser here: fetches the authorize page and follows its redirect to the loopback listener.
        File.WriteAllText(Path.Combine(dir, "xdg-open"), "#!/bin/sh\nexec curl -sSL --cacert \"$SSL_CERT_FILE\" \"$1\" -o /dev/null\n");
        File.SetUnixFileMode(Path.Combine(dir, "xdg-open"), (UnixFileMode)0b111_101_101);
        Environment.SetEnvironmentVariable("PATH", dir + ":" + Environment.GetEnvironmentVariable("PATH"));
        var pem = Path.Combine(AppContext.BaseDirectory, "signin.pem");
        setenv("SSL_CERT_FILE", pem, 1);
        Environment.SetEnvironmentVariable("SSL_CERT_FILE", pem);
        var signIn = SignIn.SignInAuthority.Start("https://127.0.0.1:0", AppContext.BaseDirectory);
        try
        {
            Environment.SetEnvironmentVariable("DCS_AUTHORITY", "http://127.0.0.1:1/common");
            var failing = new LoginViewModel(NullLoggerFactory.Instance, (_, _) => { });
            await failing.SignInCommand.ExecuteAsync(null);
            Assert.True(failing.HasError);
            Assert.StartsWith("Sign-in failed:", failing.StatusText);
            Assert.Null(CloudProvider.GetLastCloudKey());

            Environment.SetEnvironmentVariable("DCS_AUTHORITY", signIn.Urls.First() + "/common");
            string? issuer = null;
            var login = new LoginViewModel(NullLoggerFactory.Instance, (_, iss) => issuer = iss);
            login.SelectedCloud = login.Clouds.Single(c => c.Key == "usgov");
            await login.SignInCommand.ExecuteAsync(null);
            Assert.Equal(signIn.Urls.First() + "/common/v2.0/", issuer);
            Assert.Equal("usgov", new LoginViewModel(NullLoggerFactory.Instance, (_, _) => { }).SelectedCloud!.Key);
        }
        finally
        {
            Environment.SetEnvironmentVariable("DCS_AUTHORITY", null);
            await signIn.StopAsync();
        }
    }

    [AvaloniaFact]
    public void Workspace_picker_lists_adds_selects_cancels_and_opens_from_the_title_chip()
    {
        var folder = NewFolder();
        var workspaces = new Workspaces();
        workspaces.All.Add(new UnifiedWorkspace { Name = "gone-later", Path = Path.Combine(folder, "missing") });
        var (shell, vm) = OpenShell(workspaces);

        // Nothing saved yet: the picker is open; a folder is added and then picked from the list.
        Assert.NotNull(vm.Picker);
        vm.Picker.PickFolder = () => Task.FromResult<string?>(folder);
        vm.Picker.AddWorkspaceCommand.Execute(null);
        Assert.Equal(2, vm.Picker.Workspaces.Count);
        Dispatcher.UIThread.RunJobs();
        Click(shell, Find<Button>(shell, b => b.Classes.Contains("workspace-pick") && b.CommandParameter is UnifiedWorkspace { Path: var p } && p == folder));
        Assert.Null(vm.Picker);
        Assert.Equal(Path.GetFileName(folder), vm.Title);

        // The title chip opens the picker with the current workspace marked; cancel keeps it.
        Click(shell, Find<Button>(shell, b => b.Classes.Contains("workspace-chip")));
        Assert.Equal(folder, vm.Picker!.CurrentOriginStr);
        vm.Picker.CancelCommand.Execute(null);
        Assert.Null(vm.Picker);
        Assert.Equal(folder, vm.ActiveWorkspace!.Path);

        // Saved, then restored: a workspace whose folder is gone opens the picker with that error.
        vm.ActiveWorkspace = workspaces.All[0];
        vm.SaveTabStateOnShutdownAsync().Wait();
        var restored = new MainWindowViewModel(workspaces);
        restored.RestoreAsync().Wait();
        Assert.Equal(workspaces.All[0].Origin, restored.Picker!.CancelError);
    }

    [AvaloniaFact]
    public void Panes_and_tabs_open_close_move_zoom_and_come_back_after_close()
    {
        NewFolder();
        var (shell, vm) = OpenShell(new Workspaces());
        vm.Picker!.CancelCommand.Execute(null);
        var (left, right) = (vm.Panes[0], vm.Panes[1]);
        var leftView = shell.GetVisualDescendants().OfType<PaneView>().First(p => p.DataContext == left);
        var rightView = shell.GetVisualDescendants().OfType<PaneView>().First(p => p.DataContext == right);

        // New tab (+), then middle click closes it and the × closes the first one.
        Click(shell, leftView.FindControl<Button>("AddTabButton")!);
        Click(shell, leftView.FindControl<Button>("AddTabButton")!);
        Assert.Equal(3, left.Tabs.Count);
        Assert.True(left.Tabs[2].IsActive);
        Click(shell, Find<Button>(leftView, b => b.Tag == left.Tabs[2] && b.Classes.Contains("tab-active")), MouseButton.Middle);
        Assert.Equal(2, left.Tabs.Count);
        Assert.True(left.Tabs[1].IsActive);
        Click(shell, Find<Button>(leftView, b => b.Tag == left.Tabs[0] && b.Width == 14));
        var moved = Assert.Single(left.Tabs);

        // A tab dropped on the other pane's tab strip moves there.
        var data = new DataObject();
        data.Set("ChatTab", moved);
        data.Set("SourcePane", left);
        var strip = rightView.FindControl<Border>("TabStrip")!;
        var at = strip.TranslatePoint(new Point(20, 10), shell)!.Value;
        shell.DragDrop(at, RawDragEventType.DragEnter, data, DragDropEffects.Move, RawInputModifiers.None);
        shell.DragDrop(at, RawDragEventType.Drop, data, DragDropEffects.Move, RawInputModifiers.None);
        Assert.Empty(left.Tabs);
        Assert.Same(moved, right.ActiveTab);
        Click(shell, rightView.FindControl<Button>("AddTabButton")!);

        // Ctrl + zooms the shell view, Ctrl 0 resets it.
        shell.KeyPressQwerty(PhysicalKey.NumPadAdd, RawInputModifiers.Control);
        Assert.Equal(1.1, ((ScaleTransform)shell.GetVisualDescendants().OfType<LayoutTransformControl>().First().LayoutTransform!).ScaleX, 3);
        shell.KeyPressQwerty(PhysicalKey.Digit0, RawInputModifiers.Control);
        Assert.Equal(1.0, UiZoom.Scale);

        // Closing saves the tabs; the next shell restores them in their panes, the active one too.
        right.ActiveTab = moved;
        shell.Close();
        Dispatcher.UIThread.RunJobs();
        var (_, next) = OpenShell(new Workspaces());
        Assert.Empty(next.Panes[0].Tabs);
        Assert.Equal(right.Tabs.Select(t => t.TabId), next.Panes[1].Tabs.Select(t => t.TabId));
        Assert.Equal(moved.TabId, next.Panes[1].ActiveTab!.TabId);
    }
}
