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
using Avalonia.Controls.Notifications;
using IF.AI.Assistant.Abstractions.FileSystem;
using IF.AI.Assistant.Tests;
using IF.AI.Assistant.Workspace;
using IF.GALLENEX.App.Avalonia;
using IF.GALLENEX.App.Avalonia.Services;
using IF.GALLENEX.App.Avalonia.Services.Auth;
using IF.GALLENEX.App.Avalonia.ViewModels;
using IF.GALLENEX.App.Avalonia.Views;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;

[assembly: AvaloniaTestApplication(typeof(DCS.Tests.TestApp))]

namespace DCS.Tests;

public static class TestApp
{
    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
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

    private static IUnifiedWorkspaceManager Workspaces(string folder) =>
        new UnifiedWorkspaceManager(new WorkingDirectoryOptions { RootPath = Path.Combine(folder, "assistant") });

    private static async Task<(ShellWindow, MainWindowViewModel)> OpenShell(IUnifiedWorkspaceManager workspaces)
    {
        var vm = new MainWindowViewModel(workspaces);
        var shell = new ShellWindow { DataContext = vm };
        shell.FindControl<ContentControl>("ContentArea")!.Content = new ShellView();
        shell.Show();
        await vm.RestoreAsync();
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
    public async Task Workspace_picker_lists_adds_selects_cancels_and_opens_from_the_title_chip()
    {
        var folder = NewFolder();
        var added = Directory.CreateDirectory(Path.Combine(folder, "alpha")).FullName;
        var (shell, vm) = await OpenShell(Workspaces(folder));

        // Nothing saved yet: the picker is open; a folder is added and then picked from the list.
        Assert.NotNull(vm.Picker);
        var listed = vm.Picker.Workspaces.Count;
        vm.Picker.PickFolder = () => Task.FromResult<string?>(added);
        await vm.Picker.AddWorkspaceCommand.ExecuteAsync(null);
        Assert.Equal(listed + 1, vm.Picker.Workspaces.Count);
        Dispatcher.UIThread.RunJobs();
        Click(shell, Find<Button>(shell, b => b.Classes.Contains("workspace-pick") && b.CommandParameter is UnifiedWorkspace { Name: "alpha" }));
        Assert.Null(vm.Picker);
        Assert.Equal("alpha", vm.Title);

        // The title chip opens the picker with the current workspace marked; cancel keeps it.
        Click(shell, Find<Button>(shell, b => b.Classes.Contains("workspace-chip")));
        Assert.Equal(vm.ActiveWorkspace!.Origin, vm.Picker!.CurrentOriginStr);
        vm.Picker.CancelCommand.Execute(null);
        Assert.Null(vm.Picker);
        Assert.Equal("alpha", vm.ActiveWorkspace!.Name);

        // Saved, then restored after its folder is gone: the picker opens and says so.
        await vm.SaveTabStateOnShutdownAsync();
        Directory.Delete(added);
        var restored = new MainWindowViewModel(Workspaces(folder));
        await restored.RestoreAsync();
        Assert.Equal(vm.ActiveWorkspace.Origin, restored.Picker!.CancelError);
    }

    [AvaloniaFact]
    public async Task Panes_and_tabs_open_close_move_zoom_and_come_back_after_close()
    {
        var folder = NewFolder();
        var (shell, vm) = await OpenShell(Workspaces(folder));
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
        var (_, next) = await OpenShell(Workspaces(folder));
        Assert.Empty(next.Panes[0].Tabs);
        Assert.Equal(right.Tabs.Select(t => t.TabId), next.Panes[1].Tabs.Select(t => t.TabId));
        Assert.Equal(moved.TabId, next.Panes[1].ActiveTab!.TabId);
    }

    // The program's services against the LLM stand-in; the main shell open on workspace "alpha".
    private static async Task<(ServiceProvider, ShellWindow, MainWindowViewModel)> StartWithAssistant()
    {
        var folder = NewFolder();
        var alpha = Directory.CreateDirectory(Path.Combine(folder, "alpha")).FullName;
        var sp = App.BuildServices(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["LLM:Provider"] = "AzureManagedOpenAI", ["LLM:Endpoint"] = LlmStandIn.BaseUrl, ["LLM:DeploymentName"] = "stand-in",
            ["LLM:ApiKey"] = "key", ["LLM:Backend"] = "AgentFramework",
            ["Workspaces:RootPath"] = Path.Combine(folder, "assistant"), ["Memory:StoragePath"] = Path.Combine(folder, "memory"),
        }).Build());
        var shell = App.OpenShell(sp);
        var vm = (MainWindowViewModel)shell.DataContext!;
        await Until(() => vm.Picker is { IsLoading: false });
        vm.Picker!.PickFolder = () => Task.FromResult<string?>(alpha);
        await vm.Picker.AddWorkspaceCommand.ExecuteAsync(null);
        vm.Picker.SelectWorkspaceCommand.Execute(vm.Picker.Workspaces.Single(w => w.Name == "alpha"));
        return (sp, shell, vm);
    }

    private static async Task Until(Func<bool> done)
    {
        for (var i = 0; !done(); i++)
        {
            Assert.True(i < 500, "timed out");
            await Task.Delay(20);
            Dispatcher.UIThread.RunJobs();
        }
    }

    private static Task Say(ChatTabViewModel tab, string message)
    {
        tab.Draft = message;
        return tab.SendCommand.ExecuteAsync(null);
    }

    [AvaloniaFact]
    public async Task A_chat_turn_streams_into_the_tab_and_Esc_cancels_the_running_answer()
    {
        var (sp, shell, vm) = await StartWithAssistant();
        var tab = vm.Panes[0].ActiveTab!;
        var pieces = 0;
        tab.Transcript.CollectionChanged += (_, e) => pieces += e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace ? 1 : 0;

        await Say(tab, "hello there");
        Assert.Equal(["hello there", "You said: hello there"], tab.Transcript);
        Assert.True(pieces > 1);
        Assert.Same(tab, sp.GetRequiredService<IConversationRegistry>().Lookup(tab.Shell!.TrainId)!.Tab);

        var running = Say(tab, "again");
        shell.KeyPressQwerty(PhysicalKey.Escape, RawInputModifiers.None);
        await running;
        Assert.Equal("", tab.Transcript[^1]);
    }

    [AvaloniaFact]
    public async Task Directives_show_toasts_and_open_a_chat_window_and_a_consent_toast_passes_the_choice_back()
    {
        var (sp, shell, vm) = await StartWithAssistant();
        var tab = vm.Panes[0].ActiveTab!;
        var windows = sp.GetRequiredService<IWindowManager>();
        var closedAll = false;
        windows.LastWindowClosed += () => closedAll = true;

        await Say(tab, "call ShowNotification {\"text\":\"Build finished\",\"urgency\":\"High\"}");
        var card = shell.GetVisualDescendants().OfType<NotificationCard>().Single();
        Assert.Equal(NotificationType.Warning, card.NotificationType);
        Assert.Contains(card.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == "Build finished");

        var remember = Say(tab, "call Memory {\"action\":\"remember\",\"scope\":\"user\",\"fact\":\"I like tabs\"}");
        await Until(() => shell.GetVisualDescendants().OfType<MemoryConsentToast>().Any());
        var toast = shell.GetVisualDescendants().OfType<MemoryConsentToast>().Single();
        Assert.Equal("I like tabs", toast.FindControl<TextBlock>("FactText")!.Text);
        toast.FindControl<Button>("AllowButton")!.RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(Button.ClickEvent));
        await remember;
        Assert.StartsWith("Tool Memory returned:", tab.Transcript[^1]);
        Assert.DoesNotContain("consent", tab.Transcript[^1]);

        // The chat window of the workspace opens with the first message and answers it; closing every window ends the app.
        await Say(tab, "call OpenConversation {\"workspace\":\"alpha\",\"initialMessage\":\"hi\"}");
        var chatId = "chat:" + vm.ActiveWorkspace!.Id;
        Assert.Equal(2, windows.WindowCount);
        var chat = (MainWindowViewModel)windows.GetOrOpen(chatId, () => throw new InvalidOperationException()).DataContext!;
        await Until(() => chat.Panes[0].ActiveTab!.Transcript is [_, "You said: hi"]);
        shell.Close();
        windows.GetOrOpen(chatId, () => throw new InvalidOperationException()).Close();
        await Until(() => closedAll);
    }

    [Fact]
    public void The_workspace_guard_keeps_paths_in_the_root_and_refuses_a_link_out_of_it()
    {
        var dir = Directory.CreateTempSubdirectory("guard").FullName;
        var root = Directory.CreateDirectory(Path.Combine(dir, "root")).FullName;
        var outside = Directory.CreateDirectory(Path.Combine(dir, "outside")).FullName;
        var link = Directory.CreateSymbolicLink(Path.Combine(root, "link"), outside).FullName;
        var guard = new WorkspaceGuard();
        var allowed = guard.Canonicalize(root);

        Assert.True(guard.IsWithinAllowedRoot(guard.Canonicalize(Path.Combine(root, "sub", "file.txt")), allowed));
        Assert.False(guard.IsWithinAllowedRoot(guard.Canonicalize(Path.Combine(root, "..", "outside")), allowed));
        Assert.Equal(outside, guard.Canonicalize(link).Value);
        Assert.False(guard.IsWithinAllowedRoot(guard.Canonicalize(Path.Combine(link, "new.txt")), allowed));
        Assert.False(guard.IsSafeToFollow(new DirectoryInfo(link), allowed));
        Assert.True(guard.IsSafeToFollow(new DirectoryInfo(root), allowed));
    }
}
