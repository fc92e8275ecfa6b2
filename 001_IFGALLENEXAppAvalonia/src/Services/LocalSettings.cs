using System.IO;
using System.Text.Json;

namespace IF.GALLENEX.App.Avalonia.Services;

/// <summary>Small JSON files in the user's application data folder (…/DCS).</summary>
internal static class LocalSettings
{
    public static string Folder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "DCS");

    /// <summary>A missing or unreadable file reads as default.</summary>
    public static T? Read<T>(string file)
    {
        try { return JsonSerializer.Deserialize<T>(File.ReadAllText(Path.Combine(Folder, file))); }
        catch (Exception ex) when (ex is IOException or JsonException) { return default; }
    }

    public static void Write<T>(string file, T value)
    {
        Directory.CreateDirectory(Folder);
        File.WriteAllText(Path.Combine(Folder, file), JsonSerializer.Serialize(value));
    }
}
