/*
 * Builds the museum catalog from the game's item list. Each non-null item in round.allItemsList
 * gets its list position as its key and is described as an ItemInfo. The infos and the config's
 * rules then go into MuseumCatalog.Build. The Item-to-key map comes back through the out
 * parameter, so callers can turn a scene object's item into its catalog key. A summary, per-item
 * variant counts and any repeated items are logged.
 */
using System.Collections.Generic;
using RentaVex.Core;
using UnityEngine;

namespace RentaVex.Features
{
    internal static class CatalogSource
    {
        public static MuseumCatalog Build(StartOfRound round, PluginConfig cfg,
            out Dictionary<Item, int> keys)
        {
            // Keys are positions in the game's list, not a running count. For example, [A, null,
            // B] gives A→0 and B→2, because a null slot is skipped but still uses up its index.
            keys = new Dictionary<Item, int>();
            var items = new List<ItemInfo>();
            var byKey = new Dictionary<int, ItemInfo>();
            var repeated = new List<string>();

            var list = round.allItemsList != null ? round.allItemsList.itemsList : null;
            int count = list != null ? list.Count : 0;
            for (int i = 0; i < count; i++)
            {
                var item = list[i];
                if (item == null) continue;
                if (keys.ContainsKey(item))
                {
                    // The game's own item list repeats an entry. One item maps to one key, so the
                    // repeat neither joins a second entry nor counts twice.
                    repeated.Add(NameOf(item));
                    continue;
                }
                keys.Add(item, i);
                var info = Describe(item, i);
                items.Add(info);
                byKey[i] = info;
            }

            // The config values are read here, so a changed option shows up only the next time the
            // catalog is rebuilt.
            var rules = new CatalogRules(cfg.CountVariants.Value,
                cfg.IncludeModdedItems.Value, cfg.ExcludedItems.Value);
            var catalog = MuseumCatalog.Build(items, rules);
            LogSummary(catalog, rules, byKey, count, repeated);
            return catalog;
        }

        public static string NameOf(Item item)
        {
            var name = item.itemName;
            if (string.IsNullOrWhiteSpace(name)) name = item.name;
            // itemName is used unless it is blank; then the Unity object name is used instead. A
            // null name becomes an empty string, and "  Vase " comes back as "Vase".
            return (name ?? "").Trim();
        }

        private static ItemInfo Describe(Item item, int key)
        {
            string name = NameOf(item);
            var prefab = item.spawnPrefab;
            bool hasPrefab = prefab != null;
            // An item counts as a player body either by the exact name "Body" or by its prefab
            // carrying a RagdollGrabbableObject. An item without a prefab relies on the name
            // alone.
            bool isBody = name == "Body" ||
                (hasPrefab && prefab.GetComponent<RagdollGrabbableObject>() != null);
            return new ItemInfo(
                key: key,
                name: name,
                isScrap: item.isScrap,
                hasPrefab: hasPrefab,
                isPlayerBody: isBody,
                isModded: !VanillaItems.IsVanilla(item),
                meshVariantCount: item.meshVariants != null ? item.meshVariants.Length : 0,
                materialVariantCount: item.materialVariants != null ? item.materialVariants.Length : 0
            );
        }

        private static void LogSummary(MuseumCatalog catalog, CatalogRules rules,
            Dictionary<int, ItemInfo> byKey, int listCount, List<string> repeated)
        {
            Plugin.Log.LogInfo(
                $"Catálogo do museu: {catalog.Total} entradas de {catalog.Items.Count} itens " +
                $"({listCount} itens na lista do jogo; variações contam: " +
                $"{(rules.CountVariants ? "sim" : "não")}; " +
                $"itens de mods: {(rules.IncludeModded ? "incluídos" : "fora")}; " +
                $"nomes excluídos na config: {rules.ExcludedNames.Count})");

            foreach (var entry in catalog.Items)
            {
                ItemInfo info;
                // Catalog entries whose key has no ItemInfo from this build are skipped. Only
                // entries with at least one mesh or material variant get a line.
                if (!byKey.TryGetValue(entry.Key, out info)) continue;
                int meshes = info.MeshVariantCount;
                int materials = info.MaterialVariantCount;
                if (meshes > 0 || materials > 0)
                    Plugin.Log.LogInfo($"Variações de {info.Name}: {VariantText(meshes, materials)}");
            }

            if (repeated.Count > 0)
                Plugin.Log.LogWarning("Itens repetidos na lista do jogo (contados uma vez só): " +
                    string.Join(", ", repeated));
        }

        private static string VariantText(int mesh, int material)
        {
            // This is reached only when at least one count is positive. 2 meshes and 0 materials
            // give "2 modelos"; 1 mesh and 3 materials give "1 modelo e 3 texturas".
            string meshText = mesh + (mesh == 1 ? " modelo" : " modelos");
            string materialText = material + (material == 1 ? " textura" : " texturas");
            if (mesh > 0 && material > 0) return meshText + " e " + materialText;
            return mesh > 0 ? meshText : materialText;
        }
    }
}
