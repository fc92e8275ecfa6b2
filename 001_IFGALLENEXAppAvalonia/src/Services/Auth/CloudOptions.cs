namespace IF.GALLENEX.App.Avalonia.Services.Auth;

/// <summary>One cloud to sign in to.</summary>
public sealed record CloudOptions(string Key, string DisplayName, string Authority, string ClientId, string[] Scopes)
{
    public override string ToString() => DisplayName;
}
