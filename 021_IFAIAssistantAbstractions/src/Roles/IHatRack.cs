/*
 * Declares a set of hats with exactly one current hat, switched by id, plus registration and
 * persistence of the current choice. HatChanged passes two IHat values, and IHatStatePersister
 * stores the hat only as its string id and may load null.
 */
namespace IF.AI.Assistant.Abstractions.Roles;

public interface IHatRack
{
    IHat CurrentHat { get; }

    IReadOnlyList<IHat> AvailableHats { get; }

    void Wear(string hatId);

    void Register(IHat hat);

    bool Unregister(string hatId);

    event Action<IHat, IHat>? HatChanged;

    Task SaveStateAsync(CancellationToken ct = default);

    Task RestoreStateAsync(CancellationToken ct = default);
}

public interface IHatStatePersister
{
    Task SaveCurrentHatAsync(string hatId, CancellationToken ct = default);

    Task<string?> LoadCurrentHatAsync(CancellationToken ct = default);
}
