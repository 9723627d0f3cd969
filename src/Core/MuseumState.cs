/*
 * Records which catalog entries are present on the ship, computed once from a sequence of ship
 * objects and read-only afterwards. Compute filters objects with MuseumRules, resolves each to an
 * entry through the catalog and marks that slot, so the flags are indexed like the catalog's
 * Entries.
 */
using System.Collections.Generic;

namespace RentaVex.Core;

public sealed class MuseumState
{
    private readonly bool[] _collected;

    private MuseumState(bool[] collected, int count)
    {
        _collected = collected;
        CollectedCount = count;
    }

    public int Total => _collected.Length;
    public int CollectedCount { get; }
    /// <summary>
    /// An empty catalog never counts as complete.
    /// </summary>
    public bool IsComplete => Total > 0 && CollectedCount == Total;

    public static MuseumState Compute(MuseumCatalog catalog, IEnumerable<ShipObject> objects)
    {
        var collected = new bool[catalog.Total];
        var count = 0;
        foreach (var o in objects)
        {
            if (!MuseumRules.CountsInMuseum(o)) continue;
            var idx = catalog.FindEntry(o.ItemKey, o.MeshIndex, o.MaterialIndex);
            // Unknown items give -1 and are skipped, and a second copy of an already collected
            // entry is ignored, so CollectedCount counts distinct entries.
            if (idx < 0 || idx >= collected.Length || collected[idx]) continue;
            collected[idx] = true;
            count++;
        }
        return new MuseumState(collected, count);
    }

    public bool IsCollected(int entryIndex) =>
        entryIndex >= 0 && entryIndex < _collected.Length && _collected[entryIndex];

    public int CollectedIn(MuseumItem item)
    {
        var n = 0;
        foreach (var i in item.EntryIndexes)
            if (IsCollected(i)) n++;
        return n;
    }

    /// <summary>
    /// Equal only when both states have the same length and identical flags; CollectedCount follows
    /// from the flags.
    /// </summary>
    public bool SameAs(MuseumState other)
    {
        if (other == null || other.Total != Total) return false;
        for (var i = 0; i < _collected.Length; i++)
            if (_collected[i] != other._collected[i]) return false;
        return true;
    }
}
