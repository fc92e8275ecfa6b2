/*
 * Maps a requested operation tier to one of three backend slots (heavy, medium, light), falling
 * back downward when the requested slot is empty. Slots can be filled through the constructor,
 * replaced one at a time with SetTier, swapped together with UpdateAll, or emptied with ClearAll.
 * Every read and write of the slots happens under one lock, so a lookup never sees a half-applied
 * UpdateAll. TryGetBackend and TryGetVisionBackend walk the slots in the same order; GetBackend
 * wraps TryGetBackend and throws when nothing qualifies.
 */
using System;
using IF.AI.Assistant.Abstractions;

namespace IF.AI.Assistant.Core;

/// <summary>
/// Resolves assistant model tiers from client-configured backend slots.
/// </summary>
public sealed class ModelLadder : IModelLadder
{
	/// <summary>
	/// A null slot means that tier is disabled; any slot may be null at any time.
	/// </summary>
	private IAssistantBackend? _heavyBackend;
	private IAssistantBackend? _mediumBackend;
	private IAssistantBackend? _lightBackend;
	private readonly object _lock = new object();

	public ModelLadder(
		IAssistantBackend? heavyBackend = null,
		IAssistantBackend? mediumBackend = null,
		IAssistantBackend? lightBackend = null)
	{
		_heavyBackend = heavyBackend;
		_mediumBackend = mediumBackend;
		_lightBackend = lightBackend;
	}

	/// <summary>
	/// Passing null disables that single tier; an undefined enum value throws instead of being
	/// ignored.
	/// </summary>
	public void SetTier(OperationTier tier, IAssistantBackend? backend)
	{
		lock (_lock)
		{
			switch (tier)
			{
				case OperationTier.Heavy:
					_heavyBackend = backend;
					break;
				case OperationTier.Medium:
					_mediumBackend = backend;
					break;
				case OperationTier.Light:
					_lightBackend = backend;
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(tier));
			}
		}
	}

	public void UpdateAll(
		IAssistantBackend? heavyBackend,
		IAssistantBackend? mediumBackend,
		IAssistantBackend? lightBackend)
	{
		lock (_lock)
		{
			_heavyBackend = heavyBackend;
			_mediumBackend = mediumBackend;
			_lightBackend = lightBackend;
		}
	}

	/// <inheritdoc />
	public void ClearAll()
	{
		lock (_lock)
		{
			_heavyBackend = null;
			_mediumBackend = null;
			_lightBackend = null;
		}
	}

	/// <summary>
	/// Throws when TryGetBackend finds no slot the request may use.
	/// </summary>
	public IAssistantBackend GetBackend(OperationTier requestedTier)
	{
		if (TryGetBackend(requestedTier, out var backend, out _)) return backend;
		throw new InvalidOperationException(
			"No model tiers are currently available. The assistant is unavailable - all tiers have been disabled by the client.");
	}

	/// <summary>
	/// A slot is eligible only when the request is at or above it in the enum's order, so a request
	/// never resolves to a higher tier, only downward. Light is always eligible, so a filled light
	/// slot serves every request. On false, backend is null and resolvedTier is Light, so callers
	/// must check the return value.
	/// </summary>
	public bool TryGetBackend(OperationTier requestedTier, out IAssistantBackend? backend, out OperationTier resolvedTier)
	{
		lock (_lock)
		{
			if (requestedTier >= OperationTier.Heavy && _heavyBackend != null)
			{
				backend = _heavyBackend;
				resolvedTier = OperationTier.Heavy;
				return true;
			}

			if (requestedTier >= OperationTier.Medium && _mediumBackend != null)
			{
				backend = _mediumBackend;
				resolvedTier = OperationTier.Medium;
				return true;
			}

			if (_lightBackend != null)
			{
				backend = _lightBackend;
				resolvedTier = OperationTier.Light;
				return true;
			}

			backend = null;
			resolvedTier = OperationTier.Light;
			return false;
		}
	}

	/// <summary>
	/// Tests exactly one slot with no fallback, unlike TryGetBackend; undefined enum values report
	/// false.
	/// </summary>
	public bool IsTierAvailable(OperationTier tier)
	{
		lock (_lock)
		{
			return tier switch
			{
				OperationTier.Heavy => _heavyBackend != null,
				OperationTier.Medium => _mediumBackend != null,
				OperationTier.Light => _lightBackend != null,
				_ => false
			};
		}
	}

	public bool IsAvailable
	{
		get
		{
			lock (_lock)
			{
				return _heavyBackend != null || _mediumBackend != null || _lightBackend != null;
			}
		}
	}

	/// <summary>
	/// Ignores any request and reports the top filled slot, or null when all three are empty.
	/// </summary>
	public OperationTier? HighestAvailableTier
	{
		get
		{
			lock (_lock)
			{
				if (_heavyBackend != null) return OperationTier.Heavy;
				if (_mediumBackend != null) return OperationTier.Medium;
				if (_lightBackend != null) return OperationTier.Light;
				return null;
			}
		}
	}

	/// <summary>
	/// Same downward walk as TryGetBackend, but a filled slot is skipped unless it implements
	/// IVisionCapableBackend and reports SupportsVision true. A heavy slot without vision therefore
	/// falls through to medium or light.
	/// </summary>
	public bool TryGetVisionBackend(OperationTier requestedTier, out IAssistantBackend? backend, out OperationTier resolvedTier)
	{
		lock (_lock)
		{
			if (requestedTier >= OperationTier.Heavy && _heavyBackend is IVisionCapableBackend { SupportsVision: true })
			{
				backend = _heavyBackend;
				resolvedTier = OperationTier.Heavy;
				return true;
			}

			if (requestedTier >= OperationTier.Medium && _mediumBackend is IVisionCapableBackend { SupportsVision: true })
			{
				backend = _mediumBackend;
				resolvedTier = OperationTier.Medium;
				return true;
			}

			if (_lightBackend is IVisionCapableBackend { SupportsVision: true })
			{
				backend = _lightBackend;
				resolvedTier = OperationTier.Light;
				return true;
			}

			backend = null;
			resolvedTier = OperationTier.Light;
			return false;
		}
	}
}
