using IF.Auth.Provider.EntraId.AuthenticationSchemes;

namespace IF.GALLENEX.App.Avalonia.Services.Auth;

/// <summary>The clouds the user can sign in to, and the last one used (kept in settings.json).</summary>
public static class CloudProvider
{
    private const string SettingsFile = "settings.json";

    /// <summary>The environment variable DCS_AUTHORITY, when set, replaces every cloud's authority
    /// (e.g. https://127.0.0.1:5443/common for a local sign-in authority).</summary>
    public static IReadOnlyList<CloudOptions> Clouds =>
    [
        Cloud("global", "Global", "https://login.microsoftonline.com/common"),
        Cloud("usgov", "US Government", "https://login.microsoftonline.us/common"),
        Cloud("china", "China", "https://login.chinacloudapi.cn/common"),
    ];

    private static CloudOptions Cloud(string key, string name, string authority) =>
        new(key, name, Environment.GetEnvironmentVariable("DCS_AUTHORITY") ?? authority, CommonScheme.ClientId, CommonScheme.Scopes);

    public static string? GetLastCloudKey() =>
        LocalSettings.Read<Dictionary<string, string>>(SettingsFile)?.GetValueOrDefault("LastCloudKey");

    public static void SaveLastCloudKey(string key)
    {
        var settings = LocalSettings.Read<Dictionary<string, string>>(SettingsFile) ?? new();
        settings["LastCloudKey"] = key;
        LocalSettings.Write(SettingsFile, settings);
    }
}
