/*
 * Adapts untyped tool calls to a typed parameter class and returns any exception as a failure
 * result instead of throwing it.
 */
namespace IF.AI.Assistant.Tool.Abstractions;

using System;
using System.Threading;
using System.Threading.Tasks;
using IF.AI.Assistant.Abstractions;

public abstract class BaseTool<TParameters> : ITool where TParameters : class, new()
{
    public abstract string Name { get; }
    public abstract string Description { get; }
    public Type ParameterType => typeof(TParameters);

    public async Task<ToolResult> ExecuteAsync(object parameters, CancellationToken cancellationToken = default)
    {
        // A null argument, or one of another type, becomes a fresh default TParameters, so the
        // typed overload never gets null.
        var typedParams = parameters as TParameters ?? new TParameters();
        try
        {
            return await ExecuteAsync(typedParams, cancellationToken);
        }
        catch (Exception ex)
        {
            // Any exception from the typed overload, cancellation included, is returned as a
            // failure prefixed with Name.
            return ToolResult.Failure($"{Name} error: {ex.Message}");
        }
    }

    protected abstract Task<ToolResult> ExecuteAsync(TParameters parameters, CancellationToken cancellationToken);
}
