/*
 * Builds the fixed list of collectible museum slots from item data and maps ship objects back to
 * one of those slots. Build filters and sorts the items, then expands each into a single entry or,
 * when variant counting is on, one entry per mesh and material combination. Each MuseumItem keeps
 * the indexes of its own entries in the flat entry list. FindEntry uses the key dictionary and
 * those indexes to turn an item key plus variant indexes into an entry index, which MuseumState
 * uses as a position in its collected array.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RentaVex.Core;

public sealed class MuseumCatalog
{
    private readonly List<MuseumEntry> _entries;
    private readonly List<MuseumItem> _items;
    private readonly Dictionary<int, MuseumItem> _byKey;
    private readonly bool _countVariants;

    private MuseumCatalog(List<MuseumEntry> entries, List<MuseumItem> items, bool countVariants)
    {
        _entries = entries;
        _items = items;
        _countVariants = countVariants;
        // ToDictionary throws on duplicate keys, so the items passed to Build must have distinct
        // keys.
        _byKey = items.ToDictionary(i => i.Key);
    }

    public IReadOnlyList<MuseumEntry> Entries => _entries;
    public IReadOnlyList<MuseumItem> Items => _items;

    /// <summary>
    /// Total counts entries, not items, so with variants one item contributes several slots.
    /// </summary>
    public int Total => _entries.Count;

    public static MuseumCatalog Build(IEnumerable<ItemInfo> items, CatalogRules rules)
    {
        // Only scrap with a prefab is kept, player bodies and excluded names are dropped, and
        // modded items stay only when the rules allow; sorting by name ignoring case, then by key,
        // gives a stable order.
        var candidates = items
            .Where(i => i.IsScrap && i.HasPrefab && !i.IsPlayerBody && !rules.IsExcluded(i.Name) &&
                        (rules.IncludeModded || !i.IsModded))
            .OrderBy(i => i.Name, StringComparer.OrdinalIgnoreCase)
            .ThenBy(i => i.Key)
            .ToList();

        var entries = new List<MuseumEntry>();
        var itemsOut = new List<MuseumItem>();
        foreach (var item in candidates)
        {
            var indexes = new List<int>();
            var meshCount = item.MeshVariantCount;
            var materialCount = item.MaterialVariantCount;
            // Without variant counting, or when the item reports no variants, it gets one entry
            // with -1 for both indexes.
            if (!rules.CountVariants || (meshCount <= 0 && materialCount <= 0))
            {
                indexes.Add(entries.Count);
                entries.Add(new MuseumEntry(item.Key, item.Name, -1, -1, item.Name));
            }
            else
            {
                // A missing dimension is run once so the nested loop still executes; e.g. 2 meshes
                // and 0 materials yield entries "Name 1" and "Name 2", each with material index
                // -1.
                var meshes = Math.Max(1, meshCount);
                var mats = Math.Max(1, materialCount);
                for (var mi = 0; mi < meshes; mi++)
                for (var ma = 0; ma < mats; ma++)
                {
                    // With both dimensions the label is mesh-material, 1-based; e.g. 2 meshes and
                    // 3 materials give six entries from "Name 1-1" to "Name 2-3".
                    string label = meshCount > 0 && materialCount > 0 ? $"{item.Name} {mi + 1}-{ma + 1}" :
                        $"{item.Name} {(meshCount > 0 ? mi : ma) + 1}";
                    indexes.Add(entries.Count);
                    entries.Add(new MuseumEntry(item.Key, item.Name, meshCount > 0 ? mi : -1, materialCount > 0 ? ma : -1, label));
                }
            }
            itemsOut.Add(new MuseumItem(item.Key, item.Name, indexes));
        }

        return new MuseumCatalog(entries, itemsOut, rules.CountVariants);
    }

    public bool Contains(int itemKey) => _byKey.ContainsKey(itemKey);

    public int FindEntry(int itemKey, int meshIndex, int materialIndex)
    {
        if (!_byKey.TryGetValue(itemKey, out var item)) return -1;
        // Build gives every item at least one entry, so index 0 exists; -1 for both indexes marks
        // an item without variants, and then any mesh or material index matches it.
        var first = _entries[item.EntryIndexes[0]];
        if (!_countVariants || (first.MeshIndex < 0 && first.MaterialIndex < 0))
            return item.EntryIndexes[0];

        // Otherwise the object's indexes must match an entry exactly; e.g. a mesh-only item stores
        // material -1, so the object must also report -1 for material.
        foreach (var idx in item.EntryIndexes)
        {
            var e = _entries[idx];
            if (e.MeshIndex == meshIndex && e.MaterialIndex == materialIndex)
                return idx;
        }
        return -1;
    }
}

/// <summary>
/// One collectible slot: an item, the mesh and material index it stands for (-1 where that
/// dimension is not counted), and its display label.
/// </summary>
public sealed class MuseumEntry
{
    public MuseumEntry(int itemKey, string itemName, int meshIndex, int materialIndex, string label)
    {
        ItemKey = itemKey;
        ItemName = itemName;
        MeshIndex = meshIndex;
        MaterialIndex = materialIndex;
        Label = label;
    }

    public int ItemKey { get; }
    public string ItemName { get; }
    public int MeshIndex { get; }
    public int MaterialIndex { get; }
    public string Label { get; }
}

/// <summary>
/// Groups an item's entries; EntryIndexes point into the catalog's Entries list in creation order.
/// </summary>
public sealed class MuseumItem
{
    public MuseumItem(int key, string name, IReadOnlyList<int> entryIndexes)
    {
        Key = key;
        Name = name;
        EntryIndexes = entryIndexes;
    }

    public int Key { get; }
    public string Name { get; }
    public IReadOnlyList<int> EntryIndexes { get; }
}
