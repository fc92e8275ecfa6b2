using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace IF.AI.Assistant.Workspace;

/// <summary>
/// Provides access to a global settings JSON file stored in the global settings directory.
/// </summary>
public class GlobalSettings
{
    private readonly string _settingsPath;
    private readonly JsonSerializerOptions _jsonOptions = new() { WriteIndented = true };
    /// <summary>
    /// Loaded once and never reread, so changes made to the file by another process after the first
    /// load are not seen.
    /// </summary>
    private System.Text.Json.Nodes.JsonObject? _cache;

    /// <summary>
    /// Initializes a new instance of the GlobalSettings class.
    /// </summary>
    /// <param name="filename">JSON file name (e.g., "registered_repos.json").</param>
    /// <param name="globalPath">Optional custom global path (defaults to ~/.ifa/global).</param>
    public GlobalSettings(string filename, string? globalPath = null)
    {
        // Used as given without ~ expansion, unlike ExternalWorkspaceManager.
        var globalDir = globalPath
            ?? Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                ".ifa",
                "global");
        _settingsPath = Path.Combine(globalDir, filename);
    }

    /// <summary>
    /// Gets a setting value by key.
    /// </summary>
    /// <typeparam name="T">Type to deserialize to.</typeparam>
    /// <param name="key">Setting key.</param>
    /// <param name="defaultValue">Default value if key not found.</param>
    /// <returns>The setting value or default.</returns>
    public T? Get<T>(string key, T? defaultValue = default)
    {
        try
        {
            EnsureLoaded();
            // A key whose value is JSON null returns the default, the same as a missing key.
            if (_cache != null && _cache.TryGetPropertyValue(key, out var node) && node != null)
            {
                return JsonSerializer.Deserialize<T>(node);
            }
        }
        catch
        {
            // Ignore cache errors
        }

        return defaultValue;
    }

    /// <summary>
    /// Sets a setting value.
    /// </summary>
    /// <typeparam name="T">Value type.</typeparam>
    /// <param name="key">Setting key.</param>
    /// <param name="value">Value to set.</param>
    public void Set<T>(string key, T value)
    {
        try
        {
            EnsureLoaded();
            // Guards the case where EnsureLoaded threw before assigning the cache.
            _cache ??= new System.Text.Json.Nodes.JsonObject();
            _cache[key] = JsonSerializer.SerializeToNode(value);
            
            // Every write stamps "updatedAt" into the same object, so a caller key named
            // "updatedAt" is overwritten and is hidden from Keys.
            _cache["updatedAt"] = DateTime.UtcNow.ToString("o");
            Save();
        }
        catch
        {
            // Best effort
        }
    }

    /// <summary>
    /// Deletes a setting by key.
    /// </summary>
    /// <param name="key">Setting key.</param>
    /// <returns>True if key was found and deleted.</returns>
    public bool Remove(string key)
    {
        try
        {
            EnsureLoaded();
            if (_cache?.Remove(key) == true)
            {
                _cache["updatedAt"] = DateTime.UtcNow.ToString("o");
                Save();
                return true;
            }
        }
        catch
        {
            // Ignore
        }

        return false;
    }

    /// <summary>
    /// Check if a setting exists.
    /// </summary>
    /// <param name="key">Setting key.</param>
    /// <returns>True if setting exists.</returns>
    public bool Contains(string key)
    {
        try
        {
            EnsureLoaded();
            return _cache?.ContainsKey(key) == true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Get all setting keys.
    /// </summary>
    public IEnumerable<string> Keys
    {
        get
        {
            try
            {
                EnsureLoaded();
                // Enumerated lazily over the live cache, so a Set or Remove during enumeration may
                // throw outside this try block.
                return _cache?.Select(p => p.Key).Where(k => k != "updatedAt") ?? Array.Empty<string>();
            }
            catch
            {
                return Array.Empty<string>();
            }
        }
    }

    private void EnsureLoaded()
    {
        if (_cache != null) return;

        if (File.Exists(_settingsPath))
        {
            var json = File.ReadAllText(_settingsPath);
            // A file whose root is not an object, such as an array, is replaced by an empty object
            // and overwritten on the next save.
            _cache = System.Text.Json.Nodes.JsonNode.Parse(json) as System.Text.Json.Nodes.JsonObject 
                     ?? new System.Text.Json.Nodes.JsonObject();
        }
        else
        {
            _cache = new System.Text.Json.Nodes.JsonObject();
        }
    }

    private void Save()
    {
        var directory = Path.GetDirectoryName(_settingsPath);
        if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }

        var json = _cache?.ToJsonString(_jsonOptions) ?? "{}";
        // Rewrites the whole file each time, dropping any keys added to it by others after this
        // instance loaded.
        File.WriteAllText(_settingsPath, json);
    }
}
