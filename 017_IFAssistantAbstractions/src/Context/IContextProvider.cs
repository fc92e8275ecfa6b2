namespace IF.Assistant.Abstractions.Context;

/// <summary>
/// Base contract for all context providers.
/// </summary>
public interface IContextProvider
{
    /// <summary>
    /// Key identifies the provider; this contract does not enforce uniqueness.
    /// </summary>
    string Key { get; }
    ContextCategory Category { get; }
    int Priority { get; }
    string GetContext();
    bool HasChanged { get; }
    void ResetChangeTracking();
}

/// <summary>
/// Provides context that doesn't change between calls.
/// Values are captured at registration time.
/// </summary>
public abstract class StaticContextProvider : IContextProvider
{
    /// <summary>
    /// Starts true, so a new provider reports exactly one change. After ResetChangeTracking it
    /// never reports again, because nothing sets it back.
    /// </summary>
    private bool _initialSet = true;

    protected StaticContextProvider(string key, ContextCategory category = ContextCategory.Situational, int priority = 0)
    {
        Key = key;
        Category = category;
        Priority = priority;
    }

    public string Key { get; }
    public ContextCategory Category { get; }
    public int Priority { get; }
    public bool HasChanged => _initialSet;

    public void ResetChangeTracking() => _initialSet = false;

    public abstract string GetContext();
}

/// <summary>
/// Simple static provider that returns a fixed string.
/// </summary>
public sealed class SimpleContextProvider : StaticContextProvider
{
    private readonly string _context;

    public SimpleContextProvider(
        string key,
        string context,
        ContextCategory category = ContextCategory.Situational,
        int priority = 0)
        : base(key, category, priority)
    {
        _context = context;
    }

    public override string GetContext() => _context;
}

/// <summary>
/// Provides context that may change between calls.
/// Re-evaluated on each GetContext() call.
/// </summary>
public abstract class DynamicContextProvider : IContextProvider
{
    /// <summary>
    /// Starts true, so the first read counts as a change. Subclasses must call MarkChanged when
    /// their value moves. Otherwise HasChanged stays false after a reset, even if GetContext
    /// returns new text.
    /// </summary>
    private bool _hasChanged = true;

    protected DynamicContextProvider(string key, ContextCategory category = ContextCategory.Situational, int priority = 0)
    {
        Key = key;
        Category = category;
        Priority = priority;
    }

    public string Key { get; }
    public ContextCategory Category { get; }
    public int Priority { get; }
    public bool HasChanged => _hasChanged;

    public void ResetChangeTracking() => _hasChanged = false;

    protected void MarkChanged() => _hasChanged = true;

    public abstract string GetContext();
}
