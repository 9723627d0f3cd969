namespace RentaVex.Core
{
    // Rótulo da entrada do item na mão, só se ela ainda não foi coletada.
    public static class HeldHint
    {
        public static string LabelFor(MuseumCatalog catalog, MuseumState state, int itemKey, int meshIndex, int materialIndex)
        {
            int entry = catalog.FindEntry(itemKey, meshIndex, materialIndex);
            // A negative FindEntry result means no matching entry; collected entries give no hint.
            if (entry < 0 || state.IsCollected(entry)) return null;
            return catalog.Entries[entry].Label;
        }
    }
}
