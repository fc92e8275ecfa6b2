using Microsoft.Extensions.Logging;

namespace IF.Assistant.Core;

/// <summary>
/// Circuit breaker pattern implementation for external service calls.
/// </summary>
/// <remarks>
/// The last failure time is kept as UTC ticks in a <see cref="long"/> that is written with
/// Interlocked.Exchange and read with Interlocked.Read, so concurrent readers never observe a torn value.
/// </remarks>
internal sealed class CircuitBreaker
{
  private readonly int _failureThreshold;
  private readonly TimeSpan _recoveryTimeout;
  private readonly ILogger _logger;
  /// <summary>
  /// Changed only through Interlocked, so concurrent failures are all counted.
  /// </summary>
  private int _failureCount;

  // UTC ticks of the last failure. Stored as long so Interlocked.Exchange / Interlocked.Read
  // are atomic on every platform. Reconstruct with new DateTime(ticks, DateTimeKind.Utc).
  private long _lastFailureTimeTicks;

  /// <summary>
  /// volatile so an open or close made by one thread is seen by readers on other threads without a
  /// lock.
  /// </summary>
  private volatile bool _isOpen;

  /// <summary>
  /// Initializes a new CircuitBreaker.
  /// </summary>
  /// <param name="failureThreshold">Number of failures before opening circuit.</param>
  /// <param name="recoveryTimeout">Time to wait before allowing retry.</param>
  /// <param name="logger">Logger for diagnostics.</param>
  public CircuitBreaker(int failureThreshold, TimeSpan recoveryTimeout, ILogger logger)
  {
    _failureThreshold = failureThreshold;
    _recoveryTimeout = recoveryTimeout;
    _logger = logger;
  }

  /// <summary>
  /// Whether the circuit is available for requests.
  /// </summary>
  public bool IsAvailable
  {
    get
    {
      // 1. Fast path — closed circuit, no work needed.
      if (!_isOpen)
        return true;

      // 2. Recovery-timeout path — read the atomically stored ticks.
      var lastFailureTimeTicks = Interlocked.Read(ref _lastFailureTimeTicks);
      var lastFailureTime = new DateTime(lastFailureTimeTicks, DateTimeKind.Utc);

      // Half-open in effect: every caller is allowed through once the timeout passes. The circuit
      // stays flagged open until RecordSuccess, so one new failure re-arms the 30 s wait, because
      // the count is still at or above the threshold.
      if (DateTime.UtcNow - lastFailureTime > _recoveryTimeout)
      {
        _logger.LogDebug("Circuit breaker recovery timeout passed, allowing retry");
        return true;
      }

      // 3. Default — circuit open and recovery timeout not elapsed.
      return false;
    }
  }

  /// <summary>
  /// Records a successful operation, resetting the circuit.
  /// </summary>
  public void RecordSuccess()
  {
    Interlocked.Exchange(ref _failureCount, 0);
    // Closes at once, whatever the prior count.
    _isOpen = false;
  }

  /// <summary>
  /// Records a failed operation, potentially opening the circuit.
  /// </summary>
  public void RecordFailure()
  {
    var count = Interlocked.Increment(ref _failureCount);
    // Store UTC ticks atomically so concurrent IsAvailable readers never see a torn value.
    Interlocked.Exchange(ref _lastFailureTimeTicks, DateTime.UtcNow.Ticks);

    // Uses >= so each failure past the threshold keeps the circuit open and refreshes the failure
    // time.
    if (count >= _failureThreshold)
    {
      _isOpen = true;
      _logger.LogWarning("Circuit breaker opened after {Count} failures", count);
    }
  }
}
