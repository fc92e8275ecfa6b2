namespace IF.AI.Assistant.Abstractions;

/// <summary>
/// Contract for backends that accept a per-task tool-invocation round cap from
/// the host. Both adapters (SK and AF) implement
/// this; the bridge wires it via <c>ApplyPerTaskPolicy</c>.
///
/// Adapters do not consult a budget — <see cref="MaxToolRounds"/> is set
/// directly by the bridge from <c>MaxToolRoundsMode.GetCap(spendPolicy)</c>
/// (no extension-method indirection — .NET Standard 2.0 cannot declare
/// extension members, so the wire step is inlined into the bridge).
/// </summary>
public interface IConfigurableToolRoundsBackend
{
	/// <summary>
	/// Maximum number of model→tool→model round-trips the adapter will allow
	/// for one <c>ProcessAsync</c> / <c>ProcessStreamingAsync</c> call.
	///
	/// <para>Defaults to <c>10</c> (matches the earlier hardcoded behaviour
	/// in the SK adapter and the AF adapter's default). Each adapter's
	/// invocation path reads this on demand; in practice the bridge sets it
	/// before each call.</para>
	/// </summary>
	int MaxToolRounds { get; set; }
}
