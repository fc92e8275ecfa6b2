using System;
using IF.AI.Assistant.Abstractions.Context;

namespace IF.AI.Assistant.Core.Context;

/// <summary>
/// Represents a context entry in the stack.
/// </summary>
internal sealed record ContextEntry(
    string Id,
    string Key,
    string Content,
    ContextCategory Category,
    DateTime Added
);
