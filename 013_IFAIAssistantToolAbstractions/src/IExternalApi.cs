namespace IF.AI.Assistant.Tool.Abstractions;

using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// A remote service that tools call by operation name with named parameters; the answer is the
/// service's JSON.
/// </summary>
public interface IExternalApi
{
    bool IsConnected { get; }

    Task ConnectAsync(CancellationToken cancellationToken = default);

    Task<JsonDocument> CallAsync(string operation, Dictionary<string, object> parameters, CancellationToken cancellationToken = default);
}

/// <summary>
/// Base of the parameter classes of tools built on an <see cref="IExternalApi"/>.
/// </summary>
public abstract class ToolParameters
{
}
