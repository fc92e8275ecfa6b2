/*
 * Bridges the untyped ITool call to a subclass's typed ExecuteAsync overload, converting the
 * parameter object and reporting any exception as a failed ToolResult.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IF.Assistant.Abstractions;

namespace IF.Assistant.Tool.Abstractions;

public abstract class BaseTool<TParameters> : ITool where TParameters : class, new()
{
    public abstract string Name { get; }
    public abstract string Description { get; }
    public Type ParameterType => typeof(TParameters);

    public async Task<ToolResult> ExecuteAsync(object parameters, CancellationToken cancellationToken = default)
    {
        // A null or wrongly typed argument becomes a default-constructed TParameters, which is why
        // the new() constraint is required.
        var typedParams = parameters as TParameters ?? new TParameters();
        try
        {
            return await ExecuteAsync(typedParams, cancellationToken);
        }
        catch (Exception ex)
        {
            // Cancellation exceptions land here too, so a cancelled run returns a failure rather
            // than throwing.
            return ToolResult.Failure($"{Name} error: {ex.Message}");
        }
    }

    protected abstract Task<ToolResult> ExecuteAsync(TParameters parameters, CancellationToken cancellationToken);
}
