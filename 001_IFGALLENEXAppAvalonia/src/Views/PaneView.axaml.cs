/*
 * Shows one pane's tab strip and the chat views behind it, keeping exactly one ChatView per tab in
 * the pane's Tabs collection. Tab changes and ActiveTab changes from the bound PaneViewModel
 * rebuild or re-show those views, and only the active tab's view is visible. Pointer handlers on
 * the strip sort each press into close, context menu, middle-click close or select-and-maybe-drag.
 * A tab dragged far enough carries itself and its source pane in a DataObject, and another pane's
 * drop handler moves it into its own Tabs.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using IF.GALLENEX.App.Avalonia.ViewModels;

namespace IF.GALLENEX.App.Avalonia.Views;

public partial class PaneView : UserControl
{
    /// <summary>
    /// Drag state is set by a left press on a tab and cleared on release or once a drag has been
    /// started.
    /// </summary>
    private Point _dragStart;
    private bool _isDragging;
    private ChatTabViewModel? _dragTab;

    /// <summary>
    /// ChatViews keyed by TabId, so an existing view is reused rather than recreated when the Tabs
    /// collection changes.
    /// </summary>
    private readonly Dictionary<string, ChatView> _chatViews = new();
    private Grid? _contentArea;

    public PaneView()
    {
        InitializeComponent();
        Loaded += OnLoaded;
        DataContextChanged += OnDataContextChanged;
        AddTabButton.Click += OnAddTabClick;
        TabStrip.AddHandler(DragDrop.DragOverEvent, OnTabDragOver);
        TabStrip.AddHandler(DragDrop.DropEvent, OnTabDrop);
    }

    private void OnAddTabClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is PaneViewModel pane && this.FindAncestorOfType<ShellView>() is { DataContext: MainWindowViewModel window })
            window.NewTab(pane);
    }

    private void OnTabDragOver(object? sender, DragEventArgs e) =>
        e.DragEffects = e.Data.Contains("ChatTab") ? DragDropEffects.Move : DragDropEffects.None;

    // A tab dropped on another pane's tab strip moves there and becomes its active tab.
    private void OnTabDrop(object? sender, DragEventArgs e)
    {
        if (e.Data.Get("ChatTab") is ChatTabViewModel tab && e.Data.Get("SourcePane") is PaneViewModel source
            && DataContext is PaneViewModel target && source != target)
        {
            source.Tabs.Remove(tab);
            target.Tabs.Add(tab);
            target.ActiveTab = tab;
        }
    }

    private void OnDataContextChanged(object? sender, EventArgs e)
    {
        if (DataContext is PaneViewModel pane)
        {
            pane.Tabs.CollectionChanged += OnTabsChanged;
            pane.PropertyChanged += (s, ev) =>
            {
                if (ev.PropertyName == nameof(PaneViewModel.ActiveTab))
                    UpdateVisibility();
            };
            // The content grid may not be found yet, in which case RebuildContent returns early
            // and OnLoaded builds the views instead.
            RebuildContent();
        }
    }

    private void OnLoaded(object? sender, RoutedEventArgs e)
    {
        Loaded -= OnLoaded;
        _contentArea = this.FindControl<Grid>("ContentArea");
        RebuildContent();
        // Tunnel routing lets the pane see each press before the buttons inside the tab strip do.
        AddHandler(PointerPressedEvent, OnTabStripPointerPressed, RoutingStrategies.Tunnel);
        AddHandler(PointerMovedEvent, OnTabStripPointerMoved, RoutingStrategies.Tunnel);
        AddHandler(PointerReleasedEvent, OnTabStripPointerReleased, RoutingStrategies.Tunnel);
    }

    private void OnTabsChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        RebuildContent();
    }

    private void RebuildContent()
    {
        // Both the content grid and a pane are needed; it is called from load, DataContext and
        // collection changes, whichever comes first.
        if (_contentArea is null || DataContext is not PaneViewModel pane)
            return;

        foreach (var tab in pane.Tabs)
        {
            if (!_chatViews.ContainsKey(tab.TabId))
            {
                var chatView = new ChatView { DataContext = tab };
                _chatViews[tab.TabId] = chatView;
                _contentArea.Children.Add(chatView);
            }
        }

        var tabIds = new HashSet<string>(pane.Tabs.Select(t => t.TabId));
        // ToList takes a snapshot because entries are removed from the dictionary inside the loop.
        foreach (var key in _chatViews.Keys.Where(k => !tabIds.Contains(k)).ToList())
        {
            _contentArea.Children.Remove(_chatViews[key]);
            _chatViews.Remove(key);
        }

        UpdateVisibility();
    }

    private void UpdateVisibility()
    {
        if (DataContext is not PaneViewModel pane) return;
        foreach (var (tabId, chatView) in _chatViews)
        {
            // A null ActiveTab hides every view.
            chatView.IsVisible = pane.ActiveTab?.TabId == tabId;
        }
    }

    private void OnTabStripPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        var visual = e.Source as Visual;
        // The close button is checked first because it is tagged with the same tab as the tab
        // button that contains it.
        if (FindCloseButton(visual) is { Tag: ChatTabViewModel closeTab } && DataContext is PaneViewModel p)
        {
            if (this.FindAncestorOfType<ShellView>() is { DataContext: MainWindowViewModel window })
            {
                // The pane and tab are passed as a tuple so the window model knows which pane to
                // remove the tab from.
                window.CloseTabFromPaneCommand.Execute((p, closeTab));
            }
            e.Handled = true;
            return;
        }

        var tabButton = FindTabButton(visual);
        var props = e.GetCurrentPoint(this).Properties;

        if (tabButton?.Tag is ChatTabViewModel tab && props.IsRightButtonPressed && DataContext is PaneViewModel pane)
        {
            ShowTabContextMenu(tabButton, tab, pane);
            e.Handled = true;
            return;
        }

        if (tabButton?.Tag is ChatTabViewModel clickedTab && props.IsMiddleButtonPressed && DataContext is PaneViewModel midPane)
        {
            if (this.FindAncestorOfType<ShellView>() is { DataContext: MainWindowViewModel window })
            {
                window.CloseTabFromPaneCommand.Execute((midPane, clickedTab));
            }
            e.Handled = true;
            return;
        }

        if (tabButton?.Tag is ChatTabViewModel pressedTab)
        {
            // A left press selects the tab at once and records where a possible drag started.
            if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            {
                _dragStart = e.GetPosition(this);
                _dragTab = pressedTab;
                _isDragging = false;
                if (DataContext is PaneViewModel ownerPane)
                    ownerPane.ActiveTab = pressedTab;
            }
        }
    }

    private void OnTabStripPointerMoved(object? sender, PointerEventArgs e)
    {
        if (_dragTab is null || _isDragging) return;

        var pos = e.GetPosition(this) - _dragStart;
        // Over 8 pixels on either axis starts the drag; a move of (5, 9) starts it because 9
        // exceeds 8.
        if (Math.Abs(pos.X) > 8 || Math.Abs(pos.Y) > 8)
        {
            _isDragging = true;
            var data = new DataObject();
            data.Set("ChatTab", _dragTab);
            // A new PaneViewModel stands in as the source when this control has no pane.
            data.Set("SourcePane", DataContext as PaneViewModel ?? new PaneViewModel());
            DragDrop.DoDragDrop(e, data, DragDropEffects.Move);
            _isDragging = false;
            _dragTab = null;
        }
    }

    private void OnTabStripPointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        _dragTab = null;
        _isDragging = false;
    }

    private void ShowTabContextMenu(Button tabBtn, ChatTabViewModel tab, PaneViewModel pane)
    {
        var window = this.FindAncestorOfType<ShellView>();
        var vm = window?.DataContext as MainWindowViewModel;
        if (vm is null) return;

        var closeItem = new MenuItem { Header = "Close" };
        closeItem.Click += (s, e) => vm.CloseTabFromPaneCommand.Execute((pane, tab));

        var closeOthersItem = new MenuItem { Header = "Close Others" };
        closeOthersItem.Click += (s, e) =>
        {
            // Snapshot the other tabs first, since each close changes pane.Tabs.
            foreach (var other in pane.Tabs.Where(t => t != tab).ToList())
                vm.CloseTabFromPaneCommand.Execute((pane, other));
        };

        var menu = new ContextMenu();
        menu.Items.Add(closeItem);
        menu.Items.Add(closeOthersItem);
        menu.Open(tabBtn);
    }

    private static Button? FindTabButton(Visual? visual)
    {
        while (visual is not null)
        {
            // Tab and close buttons both carry the tab in Tag; width tells them apart, so an
            // auto-sized (NaN) or wider-than-14 button counts as a tab.
            if (visual is Button { Tag: ChatTabViewModel } btn && (!double.IsFinite(btn.Width) || btn.Width > 14))
                return btn;
            visual = visual.GetVisualParent();
        }
        return null;
    }

    private static Button? FindCloseButton(Visual? visual)
    {
        while (visual is not null)
        {
            // Only a button with a finite width of 14 or less counts as a close button, the
            // complement of the test in FindTabButton.
            if (visual is Button { Tag: ChatTabViewModel } btn && double.IsFinite(btn.Width) && btn.Width <= 14)
                return btn;
            visual = visual.GetVisualParent();
        }
        return null;
    }
}
