using IF.Assistant.Abstractions;
using Microsoft.Extensions.Configuration;

namespace IF.Assistant.Core;

/// <summary>
/// Factory delegate that creates an <see cref="IAssistantBackend"/> from backend options.
/// </summary>
/// <param name="options">The LLM options to extract credentials from.</param>
/// <returns>An initialized backend.</returns>
public delegate IAssistantBackend BackendFromOptionsFactory(ILLMOptions options);

/// <summary>
/// Extension methods for <see cref="AssistantBuilder"/> providing LLM configuration.
/// </summary>
public static class AssistantBuilderLLMExtensions
{
  /// <summary>
  /// Keyed by the exact runtime options type, so a subclass of a registered options type finds no
  /// factory. This is a plain Dictionary shared process-wide, so registration is expected to finish
  /// before builders run.
  /// </summary>
  private static readonly Dictionary<Type, BackendFromOptionsFactory> _backendFactories = new();
  private static Backend _defaultBackend = Backend.SemanticKernel;

  /// <summary>
  /// Registers a factory that can create a backend from a specific options type.
  /// Called by backend packages at initialization (e.g., GoogleLLMOptions → GoogleAssistantBackend).
  /// </summary>
  /// <typeparam name="TOptions">The options type (must implement <see cref="ILLMOptions"/>).</typeparam>
  /// <param name="factory">Factory that creates a backend from these options.</param>
  public static void RegisterBackendFactory<TOptions>(BackendFromOptionsFactory factory) where TOptions : ILLMOptions
  {
    // A second registration for the same options type replaces the first; the last caller wins.
    _backendFactories[typeof(TOptions)] = factory ?? throw new ArgumentNullException(nameof(factory));
  }

  /// <summary>
  /// Sets the default backend resolver that creates a backend for a specific RuntimeBackend.
  /// Called by backend packages at initialization (e.g., Backend.ADK → GoogleAssistantBackend).
  /// </summary>
  /// <param name="resolver">Function that resolves a RuntimeBackend into a configured backend.</param>
  public static void SetBackendResolver(Func<Backend, ILLMOptions, IAssistantBackend> resolver)
  {
    // Only stored here; none of the WithLLM overloads shown read _backendResolver.
    _backendResolver = resolver ?? throw new ArgumentNullException(nameof(resolver));
  }

  private static Func<Backend, ILLMOptions, IAssistantBackend>? _backendResolver;

  /// <summary>
  /// Configures the backend from ILLMOptions.
  /// The backend is resolved based on the options type:
  /// - GoogleLLMOptions → Google ADK backend (auto-registered by IF.Assistant.Backend.ADK)
  /// - AnthropicLLMOptions → Anthropic SK backend
  /// - OpenAILLMOptions → OpenAI SK backend
  /// - CoreMLLMOptions → CoreML backend
  /// </summary>
  /// <param name="builder">The builder instance.</param>
  /// <param name="options">LLM options containing API key and configuration.</param>
  /// <returns>The builder for chaining.</returns>
  public static AssistantBuilder WithLLM(this AssistantBuilder builder, ILLMOptions options)
  {
    if (options == null) throw new ArgumentNullException(nameof(options));
    // Validation runs before the factory lookup, so invalid options throw from Validate even when
    // no factory is registered.
    options.Validate();

    var optionsType = options.GetType();

    // GetType() gives the concrete type, so lookup must match the registered TOptions exactly;
    // interfaces and base types are never consulted.
    if (!_backendFactories.TryGetValue(optionsType, out var factory))
      throw new InvalidOperationException(
        $"No backend factory registered for options type '{optionsType.Name}'. " +
        "Ensure the provider package is referenced and its EnsureRegistered() method has been called.");

    var backend = factory(options);
    return builder.WithBackend(backend);
  }

  /// <summary>
  /// Configures the backend from an <see cref="IConfiguration"/> object.
  /// </summary>
  /// <param name="builder">The builder instance.</param>
  /// <param name="configuration">Configuration containing credentials and backend selection.</param>
  /// <returns>The builder for chaining.</returns>
  public static AssistantBuilder WithLLM(this AssistantBuilder builder, IConfiguration configuration)
  {
    if (configuration == null) throw new ArgumentNullException(nameof(configuration));
    var options = LLMOptionsFactory.Create(configuration);
    return builder.WithLLM(options);
  }

  /// <summary>
  /// Configures a specific tier in the model ladder with the backend resolved from options type.
  /// </summary>
  /// <param name="builder">The builder instance.</param>
  /// <param name="tier">The tier (Fast, Standard, or Deep).</param>
  /// <param name="options">LLM options containing API key and configuration.</param>
  /// <returns>The builder for chaining.</returns>
  public static AssistantBuilder WithLLM(this AssistantBuilder builder, OperationTier tier, ILLMOptions options)
  {
    if (options == null) throw new ArgumentNullException(nameof(options));
    options.Validate();

    var optionsType = options.GetType();

    if (!_backendFactories.TryGetValue(optionsType, out var backendFactory))
      throw new InvalidOperationException(
        $"No backend factory registered for options type '{optionsType.Name}'. " +
        "Ensure the provider package is referenced and its EnsureRegistered() method has been called.");

    var backend = backendFactory(options);

    // An existing ladder that is not a ModelLadder is replaced by a new one, dropping whatever it
    // held.
    var ladder = builder.State.ModelLadder as ModelLadder;
    if (ladder == null)
    {
      ladder = new ModelLadder();
      builder.State.ModelLadder = ladder;
    }

    // Tiers accumulate on the shared ladder, so calling once each for Fast, Standard and Deep
    // fills all three; the same tier twice is left to SetTier to resolve.
    ladder.SetTier(tier, backend);
    return builder;
  }

  /// <summary>
  /// Configures Assistant to use a model ladder for tiered LLM selection.
  /// </summary>
  /// <param name="builder">The builder instance.</param>
  /// <param name="modelLadder">The configured model ladder.</param>
  /// <returns>The builder for chaining.</returns>
  public static AssistantBuilder WithModelLadder(this AssistantBuilder builder, ModelLadder modelLadder)
  {
    if (modelLadder == null) throw new ArgumentNullException(nameof(modelLadder));
    // Replaces any ladder built up by earlier per-tier WithLLM calls.
    builder.State.ModelLadder = modelLadder;
    return builder;
  }
}
