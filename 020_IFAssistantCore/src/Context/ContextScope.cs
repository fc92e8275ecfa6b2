using IF.Assistant.Abstractions;
using IF.Assistant.Abstractions.Context;

namespace IF.Assistant.Core.Context;

/// <summary>
/// A cohesive execution scope for prompt processing with automatic context management.
/// Encapsulates context injection and processing in a single disposable unit.
/// </summary>
/// <remarks>
/// <para>
/// <see cref="IContextScope"/> pushes ephemeral context layers upon creation - before
/// any <c>ProcessAsync</c> call - and pops them on disposal. This guarantees that context
/// is present for exactly the prompts processed within the scope, with no manual cleanup
/// required even when exceptions occur.
/// </para>
/// <para>
/// Scopes are lightweight; create one per request or per logical conversation unit.
/// The underlying <see cref="ContextStack"/> is thread-safe, but each scope should remain
/// on one logical execution path for deterministic push/pop ordering.
/// </para>
/// </remarks>
internal sealed class ContextScope : IContextScope
{
    private readonly Assistant _assistant;
    private readonly ContextStack _stack;
    private readonly string _id;
    private readonly string? _key;
    private bool _disposed;

    /// <summary>
    /// Initializes a new scope, pushing the supplied context onto the stack.
    /// </summary>
    internal ContextScope(
        Assistant assistant,
        ContextStack stack,
        string content,
        string? key,
        ContextCategory category = ContextCategory.Situational)
    {
        // Pushing happens in the constructor, so a scope only exists once its layer is on the
        // stack. If Push throws for empty content or a limit, no scope is created and there is
        // nothing to pop.
        _assistant = assistant ?? throw new ArgumentNullException(nameof(assistant));
        _stack = stack ?? throw new ArgumentNullException(nameof(stack));
        _key = key;
        // The scope keeps the generated id rather than the key and pops by it. Disposal therefore
        // removes only this scope's own entry, never a later entry that reused the same key.
        _id = stack.Push(key, content, category);
    }

    // ─────────────────── IContextScope ───────────────────

    /// <inheritdoc />
    public string Id => _id;

    /// <inheritdoc />
    public string? Key => _key;

    /// <inheritdoc />
    public bool IsDisposed => _disposed;

    /// <inheritdoc />
    public async Task<AssistantResponse> ProcessAsync(string input, CancellationToken cancellationToken = default)
    {
        ThrowIfDisposed();
        // The disposed check runs before the call. A scope disposed afterwards no longer blocks
        // work already started.
        return await _assistant.ProcessWithContextStackAsync(input, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<AssistantResponse> ProcessAsync(
        IEnumerable<ContentPart> contentParts,
        CancellationToken cancellationToken = default)
    {
        ThrowIfDisposed();
        return await _assistant.ProcessWithContextStackAsync(contentParts, cancellationToken);
    }

    /// <inheritdoc />
    public async IAsyncEnumerable<string> ProcessStreamingAsync(
        string input,
        [System.Runtime.CompilerServices.EnumeratorCancellation]
        CancellationToken cancellationToken = default)
    {
        // This method is an async iterator, so the check runs on the first MoveNextAsync call, not
        // when the method is called.
        ThrowIfDisposed();
        await foreach (var chunk in _assistant.ProcessStreamingWithContextStackAsync(input, cancellationToken))
        {
            yield return chunk;
        }
    }

    // ─────────────────── Chained scope creation ───────────────────

    /// <inheritdoc />
    public IContextScope WithContext(string context)
    {
        ThrowIfDisposed();
        // Chained scopes share the same assistant and stack but are disposed on their own.
        // Disposing this scope leaves a child's layer in place until the child itself is disposed.
        return new ContextScope(_assistant, _stack, context, null, ContextCategory.Situational);
    }

    /// <inheritdoc />
    public IContextScope WithContext(string key, string context)
    {
        ThrowIfDisposed();
        // A keyed push replaces any existing entry with that key, including one owned by another
        // live scope. When that other scope is disposed, its Pop by id then finds nothing.
        return new ContextScope(_assistant, _stack, context, key, ContextCategory.Situational);
    }

    /// <inheritdoc />
    public IContextScope WithContext(ContextCategory category, string context)
    {
        ThrowIfDisposed();
        return new ContextScope(_assistant, _stack, context, null, category);
    }

    /// <inheritdoc />
    public IContextScope WithContext(ContextCategory category, string key, string context)
    {
        ThrowIfDisposed();
        return new ContextScope(_assistant, _stack, context, key, category);
    }

    /// <inheritdoc />
    public IContextScope WithBehavior(string context)
    {
        ThrowIfDisposed();
        return new ContextScope(_assistant, _stack, context, null, ContextCategory.Behavioral);
    }

    /// <inheritdoc />
    public IContextScope WithSituation(string context)
    {
        ThrowIfDisposed();
        return new ContextScope(_assistant, _stack, context, null, ContextCategory.Situational);
    }

    /// <inheritdoc />
    public IContextScope WithEnvironment(string context)
    {
        ThrowIfDisposed();
        return new ContextScope(_assistant, _stack, context, null, ContextCategory.Environmental);
    }

    // ─────────────────── IAsyncDisposable ───────────────────

    /// <inheritdoc />
    public ValueTask DisposeAsync()
    {
        // Disposal is idempotent: only the first call pops. Pop returns false if the entry has
        // already expired or been replaced, and the scope still counts as disposed.
        if (!_disposed)
        {
            _stack.Pop(_id);
            _disposed = true;
        }
        return ValueTask.CompletedTask;
    }

    // ─────────────────── Private Helpers ───────────────────

    private void ThrowIfDisposed()
    {
        if (_disposed)
        {
            throw new ObjectDisposedException(nameof(ContextScope), "Cannot use a disposed context scope.");
        }
    }
}
