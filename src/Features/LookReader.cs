/*
 * Works out which mesh and material variant a scene item currently shows, as indices into its
 * Item's variant arrays. MuseumTracker uses the indices both for the snapshot and for the
 * held-item hint. A look that matches no variant is reported once per item name, and the unmatched
 * kind stays -1.
 */
using System.Collections.Generic;
using RentaVex.Core;
using UnityEngine;

namespace RentaVex.Features
{
    internal static class LookReader
    {
        /// <summary>
        /// Holds item display names that have already been warned about. Nothing in this class
        /// clears it, so each name is warned about at most once while the game runs, and items that
        /// share a name share that one warning.
        /// </summary>
        private static readonly HashSet<string> WarnedItems =
            new HashSet<string>(System.StringComparer.Ordinal);

        // Finds which look an item wears by matching its own mesh and material against its
        // item's meshVariants and materialVariants, first by reference and then by asset name.
        // Each kind is matched against its own pool, so an item with variants in only one of them
        // keeps that look.
        public static void Read(GrabbableObject obj, out int meshIndex, out int materialIndex)
        {
            // -1 stays the result for a kind whose variant array is null or empty, and for both
            // kinds when the object has no Item.
            meshIndex = -1;
            materialIndex = -1;

            Item item = obj.itemProperties;
            if (item == null) return;

            Mesh[] meshVariants = item.meshVariants;
            bool hasMeshes = meshVariants != null && meshVariants.Length > 0;
            string meshName = null;
            if (hasMeshes)
            {
                var filter = obj.GetComponent<MeshFilter>();
                // A missing MeshFilter or mesh leaves current null, which IndexOf turns into -1.
                Mesh mesh = filter != null ? filter.sharedMesh : null;
                meshName = mesh != null ? mesh.name : null;
                meshIndex = IndexOf(meshVariants, mesh);
            }

            Material[] materialVariants = item.materialVariants;
            bool hasMaterials = materialVariants != null && materialVariants.Length > 0;
            string materialName = null;
            if (hasMaterials)
            {
                var renderer = obj.GetComponent<MeshRenderer>();
                Material material = renderer != null ? renderer.sharedMaterial : null;
                materialName = material != null ? material.name : null;
                materialIndex = IndexOf(materialVariants, material);
            }

            // && binds before ||, so this warns when either kind has variants yet found no match.
            // A kind with no variants never triggers it.
            if (hasMeshes && meshIndex < 0 || hasMaterials && materialIndex < 0)
                WarnOnce(item, hasMeshes, meshName, hasMaterials, materialName);
        }

        private static int IndexOf(UnityEngine.Object[] variants, UnityEngine.Object current)
        {
            // Unity's null check also treats a destroyed mesh or material as null.
            if (current == null) return -1;
            for (int i = 0; i < variants.Length; i++)
                if (object.ReferenceEquals(variants[i], current)) return i;

            // No variant is the same object, so fall back to matching by asset name.
            var names = new string[variants.Length];
            for (int i = 0; i < variants.Length; i++)
            {
                UnityEngine.Object variant = variants[i];
                names[i] = variant != null ? variant.name : null;
            }
            return VariantMatcher.IndexByName(names, current.name);
        }

        private static void WarnOnce(Item item, bool hasMeshes, string meshName,
            bool hasMaterials, string materialName)
        {
            string name = CatalogSource.NameOf(item);
            if (!WarnedItems.Add(name)) return;

            var parts = new List<string>();
            if (hasMeshes)
                parts.Add("modelo \"" + (meshName ?? "nenhum") + "\" (variações: " +
                    NamesOf(item.meshVariants) + ")");
            if (hasMaterials)
                parts.Add("textura \"" + (materialName ?? "nenhuma") + "\" (variações: " +
                    NamesOf(item.materialVariants) + ")");

            Plugin.Log.LogWarning("Aparência de \"" + name + "\" fora da lista de variações: " +
                string.Join("; ", parts) + ". Esse objeto não conta para nenhuma entrada do museu.");
        }

        private static string NamesOf(UnityEngine.Object[] variants)
        {
            var names = new List<string>();
            // Null slots in a variant array show as "nulo" rather than being dropped, so the
            // listed positions still match the array.
            foreach (var variant in variants)
                names.Add(variant != null ? variant.name : "nulo");
            return string.Join(", ", names);
        }
    }
}
