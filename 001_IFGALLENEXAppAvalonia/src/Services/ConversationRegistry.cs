using System.Collections.Concurrent;
using IF.GALLENEX.App.Avalonia.ViewModels;

namespace IF.GALLENEX.App.Avalonia.Services;

/// <summary>A chat tab that holds a train of the mind, and the window (instance id) it is in.</summary>
public sealed record ConversationEntry(string TrainId, ChatTabViewModel Tab, string InstanceId);

/// <summary>The open conversations by train id.</summary>
public sealed class ConversationRegistry : IConversationRegistry
{
    private readonly ConcurrentDictionary<string, ConversationEntry> _entries = new();

    public void Register(string trainId, ChatTabViewModel tab, string instanceId) => _entries[trainId] = new(trainId, tab, instanceId);

    public void Unregister(string trainId) => _entries.TryRemove(trainId, out _);

    public ConversationEntry? Lookup(string trainId) => _entries.GetValueOrDefault(trainId);
}
