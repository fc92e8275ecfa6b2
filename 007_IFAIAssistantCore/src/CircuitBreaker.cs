using System;
using Microsoft.Extensions.Logging;

namespace IF.AI.Assistant.Core;

/// <summary>
/// Prevents excessive API calls when the service is overloaded or down.
/// Opens after N consecutive failures; half-opens after recovery timeout.
/// </summary>
internal sealed class CircuitBreaker
{
	/// <summary>
	/// Consecutive failures needed to open; a value of zero or less opens on the first failure.
	/// </summary>
	private readonly int _failureThreshold;
	private readonly TimeSpan _recoveryTimeout;
	private readonly ILogger _logger;
	private int _failureCount = 0;
	private long _lastFailureTimeTicks = 0;
	private volatile bool _isOpen = false;

	public CircuitBreaker(int failureThreshold, TimeSpan recoveryTimeout, ILogger logger)
	{
		this._failureThreshold = failureThreshold;
		this._recoveryTimeout = recoveryTimeout;
		this._logger = logger;
	}

	/// <summary>
	/// Checks if the circuit is available for API calls.
	/// </summary>
	public bool IsAvailable
	{
		get
		{
			// The open flag is volatile so readers on other threads see the latest state without a
			// lock.
			if (!this._isOpen) return true;

			var lastFailureTime = new DateTime(System.Threading.Interlocked.Read(ref this._lastFailureTimeTicks), DateTimeKind.Utc);
			// After the timeout this lets calls through but leaves the circuit open; only
			// RecordSuccess closes it, and one more failure refreshes the timestamp and blocks
			// again.
			if (DateTime.UtcNow - lastFailureTime > this._recoveryTimeout)
			{
				this._logger.LogDebug("Circuit breaker recovery timeout passed, allowing retry");
				return true;
			}

			return false;
		}
	}

	/// <summary>
	/// Records a successful API call, resetting failure count.
	/// </summary>
	public void RecordSuccess()
	{
		System.Threading.Interlocked.Exchange(ref this._failureCount, 0);
		this._isOpen = false;
	}

	/// <summary>
	/// Records a failed API call, potentially opening the circuit.
	/// </summary>
	public void RecordFailure()
	{
		var failures = System.Threading.Interlocked.Increment(ref this._failureCount);
		// Ticks are stored as a long via Interlocked so the timestamp is never read half-written.
		System.Threading.Interlocked.Exchange(ref this._lastFailureTimeTicks, DateTime.UtcNow.Ticks);

		if (failures >= this._failureThreshold)
		{
			this._isOpen = true;
			this._logger.LogWarning("Circuit breaker opened after {Count} failures", failures);
		}
	}
}
