/*
 * Declares an asynchronous toast display taking text, an urgency that defaults to Background,
 * optional surfacing actions and cancellation.
 */
using IF.AI.Assistant.Abstractions.Directives;

namespace IF.GALLENEX.App.Avalonia.Services;

public interface IToastService
{
    Task ShowAsync(string text, DirectiveUrgency urgency = DirectiveUrgency.Background, SurfacingActions? actions = null, CancellationToken ct = default);
}
