/*
 * Decides whether a ship object counts toward the museum: it must be active, in the ship room, and
 * held by neither a player nor an enemy.
 */
namespace RentaVex.Core;

public static class MuseumRules
{
    public static bool CountsInMuseum(in ShipObject o) =>
        o.Active && o.InShipRoom && !o.HeldByPlayer && !o.HeldByEnemy;
}
