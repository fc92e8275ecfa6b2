using System;
using System.Threading;
using System.Threading.Tasks;
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.Activity;

namespace IF.AI.Assistant.Core.Agents;

/// <summary>
/// The single permission gate for an agent tool. Sub-agents expose no tool-access boundary of
/// their own — every agent gets the host registry <b>minus Task</b>, so nobody spawns a nested
/// agent. The prompt and <see cref="AgentSpec.Permissions"/> are guidance; this is the enforcement.
///
/// Decorate the full host tool list, not a category-filtered subset — the filter is the one
/// authority for a tool's tier.
///
/// Decoration preserves the inner tool's marker interfaces (<see cref="IUntrustedOutput"/>,
/// <see cref="IToolWithActionSummary"/>), so the turn loop's defense and the activity log's
/// verb/subject summaries survive the permission wrapper.
/// </summary>
public sealed class PermissionGuardedTool : ITool
{
    private readonly ITool _inner;
    private readonly ToolPermissions _permissions;
    private readonly ToolPermissionFilter _filter;

    /// <summary>
    /// Holds the tier and filter for one tool; the check runs on every call rather than at
    /// construction, so a wrapped tool can never bypass the tier.
    /// </summary>
    public PermissionGuardedTool(ITool inner, ToolPermissions permissions, ToolPermissionFilter filter)
    {
        _inner = inner;
        _permissions = permissions;
        _filter = filter;
    }

    /// <summary>Decorate <paramref name="inner"/>, preserving optional marker interfaces.</summary>
    internal static ITool Create(ITool inner, ToolPermissions permissions, ToolPermissionFilter filter) =>
        (inner is IUntrustedOutput, inner is IToolWithActionSummary) switch
        {
            (true, true) => new PermissionGuardedUntrustedSummaryTool(inner, permissions, filter),
            (true, false) => new PermissionGuardedUntrustedTool(inner, permissions, filter),
            (false, true) => new PermissionGuardedSummaryTool(inner, permissions, filter),
            (false, false) => new PermissionGuardedPlainTool(inner, permissions, filter),
        };

    public string Name => _inner.Name;
    public string Description => _inner.Description;
    public Type ParameterType => _inner.ParameterType;

    public async Task<ToolResult> ExecuteAsync(object parameters, CancellationToken cancellationToken = default)
    {
        // The tier check comes first so a denied tool never reaches the action check or the inner
        // tool.
        if (!_filter.IsAllowed(_inner.Name, _permissions))
        {
            return ToolResult.Failure(
                $"Permission denied: tool '{_inner.Name}' requires higher permissions than '{_permissions}'.");
        }

        // At ReadOnly some tools are mutating for some action values; only the listed read
        // actions pass.
        if (_permissions == ToolPermissions.ReadOnly
            && _filter.IsReadOnlyMutationBlocked(_inner.Name, parameters, out var action))
        {
            return ToolResult.Failure(
                $"Permission denied: '{_inner.Name}' action '{action ?? "(none)"}' requires higher permissions than '{_permissions}'. " +
                $"ReadOnly may only read or list.");
        }

        // Failure results from the inner tool are not rethrown; they flow through the wrapping
        // below like successes.
        var result = await _inner.ExecuteAsync(parameters, cancellationToken);

        // Tool output comes from elsewhere — mark it so the <untrusted_output> delimiters and
        // the turn loop's untrusted-taint scan see it.
        if (result.IsSuccess && result.Value != null)
        {
            // A value whose ToString returns null is wrapped as an empty string, so success output
            // is always a string after this point.
            var raw = result.Value.ToString() ?? string.Empty;
            result.Value = UntrustedOutputWrapper.Wrap(_inner.Name, raw);
        }
        else if (!result.IsSuccess && !string.IsNullOrEmpty(result.Error))
        {
            // Errors are wrapped too, since error text can also carry content from outside the
            // process.
            result.Error = UntrustedOutputWrapper.Wrap(_inner.Name, result.Error);
        }
        return result;
    }
}

/// <summary>
/// Each variant holds a PermissionGuardedTool rather than inheriting, because that class is sealed;
/// all enforcement stays in one place.
/// </summary>
internal sealed class PermissionGuardedPlainTool : ITool
{
    private readonly PermissionGuardedTool _guarded;

    internal PermissionGuardedPlainTool(ITool inner, ToolPermissions permissions, ToolPermissionFilter filter)
    {
        _guarded = new PermissionGuardedTool(inner, permissions, filter);
    }

    public string Name => _guarded.Name;
    public string Description => _guarded.Description;
    public Type ParameterType => _guarded.ParameterType;
    public Task<ToolResult> ExecuteAsync(object parameters, CancellationToken cancellationToken = default) =>
        _guarded.ExecuteAsync(parameters, cancellationToken);
}

internal sealed class PermissionGuardedSummaryTool : ITool, IToolWithActionSummary
{
    private readonly PermissionGuardedTool _guarded;
    private readonly IToolWithActionSummary _summarySource;

    internal PermissionGuardedSummaryTool(ITool inner, ToolPermissions permissions, ToolPermissionFilter filter)
    {
        _guarded = new PermissionGuardedTool(inner, permissions, filter);
        // The cast is valid only because Create picks this class just for inners that implement
        // the summary interface.
        _summarySource = (IToolWithActionSummary)inner;
    }

    public string Name => _guarded.Name;
    public string Description => _guarded.Description;
    public Type ParameterType => _guarded.ParameterType;
    public Task<ToolResult> ExecuteAsync(object parameters, CancellationToken cancellationToken = default) =>
        _guarded.ExecuteAsync(parameters, cancellationToken);

    public AssistantAction GetActionSummary(object? parameters, ToolResult? result) =>
        _summarySource.GetActionSummary(parameters, result);
}

internal sealed class PermissionGuardedUntrustedTool : ITool, IUntrustedOutput
{
    private readonly PermissionGuardedTool _guarded;

    internal PermissionGuardedUntrustedTool(ITool inner, ToolPermissions permissions, ToolPermissionFilter filter)
    {
        _guarded = new PermissionGuardedTool(inner, permissions, filter);
    }

    public string Name => _guarded.Name;
    public string Description => _guarded.Description;
    public Type ParameterType => _guarded.ParameterType;
    public Task<ToolResult> ExecuteAsync(object parameters, CancellationToken cancellationToken = default) =>
        _guarded.ExecuteAsync(parameters, cancellationToken);
}

internal sealed class PermissionGuardedUntrustedSummaryTool : ITool, IToolWithActionSummary, IUntrustedOutput
{
    private readonly PermissionGuardedTool _guarded;
    private readonly IToolWithActionSummary _summarySource;

    internal PermissionGuardedUntrustedSummaryTool(ITool inner, ToolPermissions permissions, ToolPermissionFilter filter)
    {
        _guarded = new PermissionGuardedTool(inner, permissions, filter);
        // Same precondition as above: Create selects this class only when the inner implements
        // both markers.
        _summarySource = (IToolWithActionSummary)inner;
    }

    public string Name => _guarded.Name;
    public string Description => _guarded.Description;
    public Type ParameterType => _guarded.ParameterType;
    public Task<ToolResult> ExecuteAsync(object parameters, CancellationToken cancellationToken = default) =>
        _guarded.ExecuteAsync(parameters, cancellationToken);

    public AssistantAction GetActionSummary(object? parameters, ToolResult? result) =>
        _summarySource.GetActionSummary(parameters, result);
}
