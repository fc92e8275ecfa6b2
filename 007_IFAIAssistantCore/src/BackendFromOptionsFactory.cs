using IF.AI.Assistant.Abstractions;

namespace IF.AI.Assistant.Core;

/// <summary>
/// Factory delegate that creates an <see cref="IAssistantBackend"/> from backend options.
/// </summary>
/// <param name="options">The LLM options to extract credentials from.</param>
/// <returns>An initialized backend.</returns>
public delegate IAssistantBackend BackendFromOptionsFactory(ILLMOptions options);
