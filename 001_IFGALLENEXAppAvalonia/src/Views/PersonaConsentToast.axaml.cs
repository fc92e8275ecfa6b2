using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

namespace IF.GALLENEX.App.Avalonia.Views;

/// <summary>
/// Consent toast shown when a workspace contributes trusted persona content.
/// Allowing adopts the persona as a TRUSTED instruction (Tessa takes on the workspace's
/// persona, name and voice); denying keeps persona loading off.
/// </summary>
public partial class PersonaConsentToast : UserControl
{
    public event EventHandler? Dismiss;
    private readonly Action<bool>? _onDecision;

    /// <summary>
    /// This form passes no callback, so a click only raises Dismiss.
    /// </summary>
    public PersonaConsentToast()
        : this(purpose: null, payloadPreview: null, onDecision: null)
    {
    }

    public PersonaConsentToast(string? purpose, string? payloadPreview, Action<bool>? onDecision)
    {
        // Must run before the FindControl lookups, which find nothing until the XAML is loaded.
        InitializeComponent();
        _onDecision = onDecision;

        if (this.FindControl<TextBlock>("PurposeText") is { } purposeText)
        {
            // Blank or whitespace input falls back to default wording.
            purposeText.Text = string.IsNullOrWhiteSpace(purpose)
                ? "This workspace defines a persona for Tessa."
                : purpose;
        }
        if (this.FindControl<TextBlock>("PayloadText") is { } payloadText)
        {
            payloadText.Text = string.IsNullOrWhiteSpace(payloadPreview)
                ? "(no file preview)"
                : payloadPreview;
        }

        // Allow
        if (this.FindControl<Button>("AllowButton") is { } allowBtn)
        {
            allowBtn.Click += (_, _) => Decide(allow: true);
        }

        // Deny
        if (this.FindControl<Button>("DenyButton") is { } denyBtn)
        {
            denyBtn.Click += (_, _) => Decide(allow: false);
        }
    }

    private void Decide(bool allow)
    {
        // The finally raises Dismiss even if the callback throws, so the toast still closes; the
        // exception still propagates.
        try { _onDecision?.Invoke(allow); }
        finally { Dismiss?.Invoke(this, EventArgs.Empty); }
    }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
