using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IF.AI.Assistant.Abstractions.Tools;

namespace IF.AI.Assistant.Core.Tools;

/// <summary>
/// Concrete <see cref="IOperationApproval"/> that delegates to an <see cref="IApprovalPresenter"/>,
/// so approval works wherever a presenter is available.
///
/// <para>Identical requests that arrive while one is still pending share that pending outcome,
/// so the user is not asked the same question twice at once.</para>
/// </summary>
public sealed class PresenterBackedOperationApproval : IOperationApproval
{
    private readonly IApprovalPresenter _presenter;

    // Concurrent tool calls can reach RequestApprovalAsync within microseconds of each other, so the
    // pending outcome has to be visible before this method returns. GetOrAdd therefore registers a
    // not-yet-started request, and only the caller whose entry was stored starts it.
    private readonly ConcurrentDictionary<string, Task<ApprovalOutcome>> _inFlight =
        new(StringComparer.Ordinal);

    public PresenterBackedOperationApproval(IApprovalPresenter presenter)
    {
        _presenter = presenter ?? throw new ArgumentNullException(nameof(presenter));
    }

    public Task<ApprovalOutcome> RequestApprovalAsync(
        ToolInvocationRequest request,
        CancellationToken cancellationToken = default)
    {
        if (request == null)
            throw new ArgumentNullException(nameof(request));
        if (cancellationToken.IsCancellationRequested)
            return Task.FromCanceled<ApprovalOutcome>(cancellationToken);

        // The key covers tool, parameters and agent context, so the same call from a different
        // context still gets its own prompt. Full parameters are used when present, so two calls
        // with equal summaries but different arguments are not merged.
        var flightKey = ComputeFlightKey(request.ToolName, request.FullParameters ?? request.ParameterSummary, request.AgentContext);
        // A later identical caller joins the first caller's task and its cancellation token; its
        // own token is checked only above.
        var pending = new Task<Task<ApprovalOutcome>>(() => StartApprovalAsync(request, cancellationToken));
        var candidate = pending.Unwrap();
        var flight = _inFlight.GetOrAdd(flightKey, candidate);
        if (ReferenceEquals(flight, candidate))
            pending.RunSynchronously(TaskScheduler.Default);
        // A task that finished synchronously is dropped at once, so the next identical request
        // prompts again instead of reusing an old answer.
        if (!flight.IsCompleted)
            flight.ContinueWith(_ => RemoveIfStillOurs(flightKey, flight), CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        else
            RemoveIfStillOurs(flightKey, flight);
        return flight;
    }

    private void RemoveIfStillOurs(string key, Task<ApprovalOutcome> ourTask)
    {
        // Removes the entry only if it still maps to this task; a newer flight registered under
        // the same key after removal must not be evicted.
        if (_inFlight.TryGetValue(key, out var current) && ReferenceEquals(current, ourTask))
            ((ICollection<KeyValuePair<string, Task<ApprovalOutcome>>>)_inFlight).Remove(new KeyValuePair<string, Task<ApprovalOutcome>>(key, ourTask));
    }

    private async Task<ApprovalOutcome> StartApprovalAsync(ToolInvocationRequest request, CancellationToken cancellationToken)
    {
        var approvalRequest = new ApprovalRequest
        {
            CorrelationId = Guid.NewGuid(),
            ToolName = request.ToolName,
            ParameterSummary = request.ParameterSummary,
            FullParameters = request.FullParameters,
            Risk = request.Risk,
            AgentContext = request.AgentContext
        };

        // The presenter owns its own gating and its own bound, so this method adds no
        // outer timeout of its own.
        return await _presenter.RequestAsync(approvalRequest, cancellationToken).ConfigureAwait(false);
    }

    private static string ComputeFlightKey(string toolName, string parameters, string agentContext)
    {
        // SHA-256 rather than string.GetHashCode: string hashing is randomized per process,
        // so these keys would not be stable. Length-prefix each field so
        // (tool, "ab" / ctx "c") and (tool, "a" / ctx "bc") cannot produce the same key.
        using var sha = System.Security.Cryptography.SHA256.Create();
        // Example: "ab" becomes "2:ab;" and null becomes "-;", so null and "" ("0:;") give
        // different keys.
        var input = Encoding.UTF8.GetBytes(Prefix(toolName) + Prefix(parameters) + Prefix(agentContext));
        return Convert.ToBase64String(sha.ComputeHash(input));
    }

    internal static string Prefix(string value) => value is { } v ? $"{v.Length}:{v};" : "-;";
}
