using System;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace IF.GALLENEX.App.Avalonia.Views;

/// <summary>
/// Consent toast shown when Tessa requests a cross-workspace memory save.
/// It renders the fact and offers "Allow across workspaces" vs. "Keep to this workspace";
/// the choice is handed to the host callback (<c>true</c> = allow).
/// </summary>
public partial class MemoryConsentToast : UserControl
{
    private readonly Action<bool>? _onDecision;

    /// <summary>Raised after a decision so the host can remove the toast from its overlay.</summary>
    public event EventHandler? Dismiss;

    /// <summary>Design-time / XAML ctor — no callback (decisions will be a no-op).</summary>
    public MemoryConsentToast() : this("a fact about you", null)
    {
    }

    public MemoryConsentToast(string factText, Action<bool>? onDecision)
    {
        InitializeComponent();
        _onDecision = onDecision;

        // Lookups go by x:Name. If a control is renamed in XAML, its step silently does nothing,
        // leaving a button that neither decides nor dismisses.
        var fact = this.FindControl<TextBlock>("FactText");
        if (fact is not null)
            fact.Text = string.IsNullOrWhiteSpace(factText) ? "a fact about you" : factText;

        var allow = this.FindControl<Button>("AllowButton");
        if (allow is not null)
            allow.Click += (_, _) => Decide(allow: true);

        var keep = this.FindControl<Button>("KeepButton");
        if (keep is not null)
            keep.Click += (_, _) => Decide(allow: false);
    }

    private void Decide(bool allow)
    {
        // The finally raises Dismiss even if the host callback throws, so the toast is always
        // removed. The exception still propagates out of the click handler.
        try
        {
            _onDecision?.Invoke(allow);
        }
        finally
        {
            Dismiss?.Invoke(this, EventArgs.Empty);
        }
    }
}
