/*
 * Keeps a list of hats, the one being worn, and an optional persister. Wear, Register and
 * Unregister change the list or the current hat and raise HatChanged. The save and restore calls
 * round-trip the worn hat's id through the persister.
 */
using IF.AI.Assistant.Abstractions.Roles;

namespace IF.AI.Assistant.Core.Roles;

/// <summary>
/// Holds the registered hats and the one being worn; <c>Wear(null)</c> takes the hat off.
/// </summary>
public sealed class HatRack : IHatRack
{
    private readonly List<IHat> _hats;
    private readonly IHatStatePersister? _persister;

    public HatRack(IEnumerable<IHat> hats, IHatStatePersister? persister = null)
    {
        _hats = hats.ToList();
        _persister = persister;
    }

    public IHat CurrentHat { get; private set; }

    public IReadOnlyList<IHat> AvailableHats => _hats;

    public event Action<IHat, IHat>? HatChanged;

    public void Wear(string hatId)
    {
        // Null takes the hat off, while an id that matches no hat, even when compared ignoring
        // case, throws.
        var hat = hatId == null ? null
            : Find(hatId) ?? throw new ArgumentException($"Unknown hat '{hatId}'.", nameof(hatId));
        var old = CurrentHat;
        CurrentHat = hat;
        // The event fires only on a real change and passes the old and new hat, either of which
        // may be null.
        if (!ReferenceEquals(old, hat))
            HatChanged?.Invoke(old, hat);
    }

    public void Register(IHat hat)
    {
        ArgumentNullException.ThrowIfNull(hat);
        // Registering an id that is already present, in any casing, first removes the old hat and
        // takes it off if it is being worn.
        Unregister(hat.Id);
        _hats.Add(hat);
    }

    public bool Unregister(string hatId)
    {
        var hat = Find(hatId);
        if (hat == null)
            return false;
        if (ReferenceEquals(CurrentHat, hat))
            Wear(null);
        return _hats.Remove(hat);
    }

    public Task SaveStateAsync(CancellationToken ct = default) =>
        _persister?.SaveCurrentHatAsync(CurrentHat?.Id ?? string.Empty, ct) ?? Task.CompletedTask;

    public async Task RestoreStateAsync(CancellationToken ct = default)
    {
        if (_persister == null)
            return;
        var hatId = await _persister.LoadCurrentHatAsync(ct).ConfigureAwait(false);
        // An empty id, as saved when no hat was worn, or an id that no longer matches a registered
        // hat, leaves no hat on instead of throwing.
        Wear(string.IsNullOrEmpty(hatId) ? null : Find(hatId)?.Id);
    }

    private IHat? Find(string hatId) =>
        _hats.FirstOrDefault(h => string.Equals(h.Id, hatId, StringComparison.OrdinalIgnoreCase));
}
