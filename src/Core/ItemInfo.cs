/*
 * Immutable record of one item: its key and name, flags for scrap, prefab, player body and modded
 * origin, and its mesh and material variant counts. Values are set once in the constructor.
 */
namespace RentaVex.Core
{
    public sealed class ItemInfo
    {
        public ItemInfo(int key, string name, bool isScrap, bool hasPrefab, bool isPlayerBody, bool isModded, int meshVariantCount, int materialVariantCount)
        {
            Key = key;
            Name = name;
            IsScrap = isScrap;
            HasPrefab = hasPrefab;
            IsPlayerBody = isPlayerBody;
            IsModded = isModded;
            MeshVariantCount = meshVariantCount;
            MaterialVariantCount = materialVariantCount;
        }

        public int Key { get; }
        public string Name { get; }
        public bool IsScrap { get; }
        public bool HasPrefab { get; }
        public bool IsPlayerBody { get; }
        public bool IsModded { get; }
        public int MeshVariantCount { get; }
        public int MaterialVariantCount { get; }
    }
}
