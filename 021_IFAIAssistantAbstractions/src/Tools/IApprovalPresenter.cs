/*
 * Declares presenting an ApprovalRequest and awaiting its ApprovalOutcome.
 */
namespace IF.AI.Assistant.Abstractions.Tools;

public interface IApprovalPresenter
{
    Task<ApprovalOutcome> RequestAsync(ApprovalRequest request, CancellationToken cancellationToken = default);
}
