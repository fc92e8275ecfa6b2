using IF.Assistant.Abstractions;
using Microsoft.Extensions.Logging;

namespace IF.Assistant.Core.Agents;

/// <summary>
/// A tool wrapper that enforces permission constraints.
/// Wraps the inner tool to check if it's allowed before execution.
/// </summary>
public sealed class PermissionGuardedTool : ITool
{
    private readonly ITool _inner;
    private readonly ToolPermissions _permissions;
    private readonly ToolPermissionFilter _filter;

    /// <summary>
    /// Creates a permission-guarded wrapper around a tool.
    /// </summary>
    /// <param name="inner">The tool to wrap.</param>
    /// <param name="permissions">The permission level to enforce.</param>
    /// <param name="filter">The permission filter.</param>
    public PermissionGuardedTool(ITool inner, ToolPermissions permissions, ToolPermissionFilter filter)
    {
        _inner = inner;
        _permissions = permissions;
        _filter = filter;
    }

    /// <inheritdoc />
    public string Name => _inner.Name;

    /// <inheritdoc />
    public string Description => _inner.Description;

    /// <inheritdoc />
    public Type ParameterType => _inner.ParameterType;

    /// <inheritdoc />
    public async Task<ToolResult> ExecuteAsync(object parameters, CancellationToken cancellationToken = default)
    {
        // The check runs on every call rather than once at construction, so a wrapped tool that is
        // outside the permission level is still listed by name but always fails. Task is refused
        // here because IsAllowed excludes it by default.
        if (!_filter.IsAllowed(_inner.Name, _permissions))
        {
            return ToolResult.Failure($"Permission denied: tool '{_inner.Name}' requires higher permissions than '{_permissions}'.");
        }

        // Failures and null values pass through unwrapped; only successful non-null output is
        // marked as untrusted.
        var result = await _inner.ExecuteAsync(parameters, cancellationToken);

        // Wrap external tool output for prompt injection defense
        if (result.IsSuccess && result.Value is not null)
        {
            // The value is replaced by its string form, so callers that expected a typed result
            // get the wrapped text instead.
            var output = result.Value.ToString() ?? "";
            result.Value = UntrustedOutputWrapper.Wrap(_inner.Name, output);
        }

        return result;
    }
}
