using IF.Assistant.Abstractions;

namespace IF.Assistant.Core;

/// <summary>
/// Registry for LLM backend factories.
/// Allows adapters to register themselves with Core.
/// </summary>
public static class BackendRegistry
{
  /// <summary>
  /// One factory per Backend value; this Dictionary is not synchronised, so registration should
  /// complete before lookups run concurrently.
  /// </summary>
  private static readonly Dictionary<Backend, Func<AssistantBuilder, IProviderBuilder<AssistantBuilder>>> _providerBuilders = new();

  /// <summary>
  /// Registers a provider builder factory for a backend.
  /// </summary>
  /// <param name="backend">The backend type.</param>
  /// <param name="factory">Factory function that creates a typed provider builder.</param>
  public static void Register(
      Backend backend,
      Func<AssistantBuilder, IProviderBuilder<AssistantBuilder>> factory)
  {
    // Re-registering a backend overwrites the earlier factory.
    _providerBuilders[backend] = factory ?? throw new ArgumentNullException(nameof(factory));
  }

  /// <summary>
  /// Creates a provider builder for the specified backend.
  /// Used internally by Core to obtain a typed builder.
  /// </summary>
  /// <param name="backend">The backend type.</param>
  /// <param name="builder">The assistant builder.</param>
  /// <returns>A typed provider builder.</returns>
  internal static IProviderBuilder<AssistantBuilder> CreateProviderBuilder(Backend backend, AssistantBuilder builder)
  {
    // Unregistered backends fail here with a hint rather than with a null builder later.
    if (!_providerBuilders.TryGetValue(backend, out var factory))
    {
      throw new InvalidOperationException(
          $"Backend '{backend}' is not registered. Ensure the backend package is referenced " +
          "(e.g., IF.Assistant.Backend.SemanticKernel or IF.Assistant.Backend.AgentFramework).");
    }
    return factory(builder);
  }

  /// <summary>
  /// Whether a backend has been registered.
  /// </summary>
  public static bool IsRegistered(Backend backend) => _providerBuilders.ContainsKey(backend);
}
