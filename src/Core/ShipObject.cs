/*
 * An immutable snapshot of one object on the ship: the item key and variant indexes that FindEntry
 * matches, plus the flags that MuseumRules checks.
 */
namespace RentaVex.Core;

public readonly struct ShipObject
{
    public ShipObject(int itemKey, int meshIndex, int materialIndex, bool active, bool inShipRoom,
                      bool heldByPlayer, bool heldByEnemy)
    {
        ItemKey = itemKey;
        MeshIndex = meshIndex;
        MaterialIndex = materialIndex;
        Active = active;
        InShipRoom = inShipRoom;
        HeldByPlayer = heldByPlayer;
        HeldByEnemy = heldByEnemy;
    }

    public int ItemKey { get; }
    /// <summary>
    /// Variant indexes are compared with catalog entries as they are, so -1 must be used where the
    /// item has no such variant.
    /// </summary>
    public int MeshIndex { get; }
    public int MaterialIndex { get; }
    public bool Active { get; }
    public bool InShipRoom { get; }
    public bool HeldByPlayer { get; }
    public bool HeldByEnemy { get; }
}
