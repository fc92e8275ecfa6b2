/*
 * Declares a registry keyed by train id that stores a chat tab with an instance id; Lookup's
 * result is nullable.
 */
using IF.GALLENEX.App.Avalonia.ViewModels;

namespace IF.GALLENEX.App.Avalonia.Services;

public interface IConversationRegistry
{
    void Register(string trainId, ChatTabViewModel tab, string instanceId);
    void Unregister(string trainId);
    ConversationEntry? Lookup(string trainId);
}
