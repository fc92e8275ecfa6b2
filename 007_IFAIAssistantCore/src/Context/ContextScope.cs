/*
 * Binds one pushed context entry to a disposable handle. The constructor pushes content onto a
 * shared ContextStack and keeps the returned id, and DisposeAsync pops exactly that id. Processing
 * calls are forwarded to the Assistant, and each With* method creates a child scope on the same
 * stack. Entries therefore build up until their scopes are disposed, and they can be disposed in
 * any order because removal is by id rather than by position.
 */
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.Context;

namespace IF.AI.Assistant.Core.Context;

/// <summary>
/// Implementation of <see cref="IContextScope"/> for scoped context injection.
/// </summary>
internal sealed class ContextScope : IContextScope
{
    private readonly Assistant _assistant;
    private readonly ContextStack _stack;
    private readonly string _id;
    private readonly string? _key;
    private bool _disposed;

    /// <summary>
    /// Push can throw on empty content or when a limit is exceeded. The exception escapes the
    /// constructor, so no scope object exists and there is nothing to dispose. Both collaborators
    /// are null-checked before the push, so a null argument fails without leaving an entry on the
    /// stack.
    /// </summary>
    internal ContextScope(Assistant assistant, ContextStack stack, string content, string? key, ContextCategory category = ContextCategory.Situational)
    {
        _assistant = assistant ?? throw new ArgumentNullException(nameof(assistant));
        _stack = stack ?? throw new ArgumentNullException(nameof(stack));
        _key = key;

        // Push the context immediately on creation
        _id = stack.Push(key, content, category);
    }

    /// <inheritdoc/>
    public string Id => _id;

    /// <inheritdoc/>
    public string? Key => _key;

    /// <inheritdoc/>
    public bool IsDisposed => _disposed;

    /// <inheritdoc/>
    public async Task<AssistantResponse> ProcessAsync(string input, CancellationToken cancellationToken = default)
    {
        ThrowIfDisposed();
        // Only the input and the token are forwarded; this scope's id and key are not passed
        // along.
        return await _assistant.ProcessWithContextStackAsync(input, cancellationToken);
    }

    /// <inheritdoc/>
    public async Task<AssistantResponse> ProcessAsync(IEnumerable<ContentPart> contentParts, CancellationToken cancellationToken = default)
    {
        ThrowIfDisposed();
        return await _assistant.ProcessWithContextStackAsync(contentParts, cancellationToken);
    }

    /// <inheritdoc/>
    public async IAsyncEnumerable<string> ProcessStreamingAsync(string input, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // As an async iterator, this check runs when enumeration starts, not when the method is
        // called. A scope disposed in between still throws on the first MoveNextAsync.
        ThrowIfDisposed();
        await foreach (var chunk in _assistant.ProcessStreamingWithContextStackAsync(input, cancellationToken))
        {
            yield return chunk;
        }
    }

    /// <inheritdoc/>
    public IContextScope WithContext(string context)
    {
        ThrowIfDisposed();
        // Nested scopes get Situational category by default
        return new ContextScope(_assistant, _stack, context, null, ContextCategory.Situational);
    }

    /// <inheritdoc/>
    public IContextScope WithContext(string key, string context)
    {
        ThrowIfDisposed();
        // Nested scopes with key get Situational category by default
        return new ContextScope(_assistant, _stack, context, key, ContextCategory.Situational);
    }

    /// <inheritdoc/>
    public IContextScope WithContext(ContextCategory category, string context)
    {
        ThrowIfDisposed();
        // The child shares this stack but gets its own id. Disposing the parent does not pop the
        // child's entry, so each scope must be disposed separately.
        return new ContextScope(_assistant, _stack, context, null, category);
    }

    /// <inheritdoc/>
    public IContextScope WithContext(ContextCategory category, string key, string context)
    {
        ThrowIfDisposed();
        return new ContextScope(_assistant, _stack, context, key, category);
    }

    /// <inheritdoc/>
    public IContextScope WithBehavior(string context)
    {
        ThrowIfDisposed();
        return new ContextScope(_assistant, _stack, context, null, ContextCategory.Behavioral);
    }

    /// <inheritdoc/>
    public IContextScope WithSituation(string context)
    {
        ThrowIfDisposed();
        return new ContextScope(_assistant, _stack, context, null, ContextCategory.Situational);
    }

    /// <inheritdoc/>
    public IContextScope WithEnvironment(string context)
    {
        ThrowIfDisposed();
        return new ContextScope(_assistant, _stack, context, null, ContextCategory.Environmental);
    }

    /// <inheritdoc/>
    public ValueTask DisposeAsync()
    {
        // Guarding on _disposed makes repeated disposal a no-op. If a later Push with the same key
        // has already replaced this entry, Pop finds no match and returns false, and that result
        // is ignored.
        if (!_disposed)
        {
            _stack.Pop(_id);
            _disposed = true;
        }
        return Polyfills.Polyfill.CompletedTask;
    }

    private void ThrowIfDisposed()
    {
        if (_disposed)
        {
            throw new ObjectDisposedException(nameof(ContextScope), "Cannot use a disposed context scope.");
        }
    }
}
