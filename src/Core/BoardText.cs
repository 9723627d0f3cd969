/*
 * Turns catalog and collection state into board text lines and cuts them into pages of PageSize.
 * Missing mode lists what is still uncollected and falls back to a single "nothing missing" line.
 * All mode lists every entry with a checkbox. BuildPage wraps the requested index, so callers can
 * keep incrementing it.
 */
using System;
using System.Collections.Generic;

namespace RentaVex.Core
{
    public static class BoardText
    {
        public const int PageSize = 15;

        // Item de uma entrada só aparece pelo nome; com várias, com a contagem.
        public static IReadOnlyList<string> MissingLines(MuseumCatalog catalog, MuseumState state)
        {
            var lines = new List<string>();
            foreach (var item in catalog.Items)
            {
                // For an item with 3 entries and 1 collected, the line reads "Name 1/3"; once
                // collected reaches total, the item drops out.
                int total = item.EntryIndexes.Count;
                int collected = state.CollectedIn(item);
                if (total == 1)
                {
                    if (collected == 0) lines.Add(item.Name);
                }
                else if (collected < total)
                {
                    lines.Add(item.Name + " " + collected + "/" + total);
                }
            }
            return lines;
        }

        public static IReadOnlyList<string> AllLines(MuseumCatalog catalog, MuseumState state)
        {
            var lines = new List<string>();
            for (int entry = 0; entry < catalog.Entries.Count; entry++)
            {
                lines.Add((state.IsCollected(entry) ? "[x] " : "[ ] ") + catalog.Entries[entry].Label);
            }
            return lines;
        }

        // A página pedida dá a volta nas duas direções.
        public static BoardPage BuildPage(MuseumCatalog catalog, MuseumState state, BoardMode mode, Language lang, int pageIndex, string heldLabel)
        {
            IReadOnlyList<string> lines;
            if (mode == BoardMode.All)
            {
                lines = AllLines(catalog, state);
            }
            else
            {
                var missing = MissingLines(catalog, state);
                lines = missing.Count != 0 ? missing : new[] { Texts.NothingMissing(lang) };
            }

            // Ceiling division with at least one page: 0 lines gives 1 page, 15 lines give 1, and
            // 16 lines give 2.
            int pageCount = Math.Max(1, (lines.Count + PageSize - 1) / PageSize);
            // Wraps in both directions: with 3 pages, index 4 gives (1 + 3) % 3 = 1, and -1 gives
            // (-1 + 3) % 3 = 2.
            int page = (pageIndex % pageCount + pageCount) % pageCount;
            int start = page * PageSize;
            // Example: with 20 lines on page 1, start is 15 and count is 5.
            int count = Math.Max(0, Math.Min(PageSize, lines.Count - start));

            var pageLines = new List<string>(count);
            for (int i = 0; i < count; i++) pageLines.Add(lines[start + i]);

            // The footer is null when everything fits on one page; the page number it shows is
            // one-based.
            return new BoardPage(
                Texts.Header(lang, state.CollectedCount, state.Total),
                heldLabel == null ? null : Texts.HeldHint(lang, heldLabel),
                pageLines,
                pageCount > 1 ? Texts.Page(lang, page + 1, pageCount) : null,
                page,
                pageCount);
        }
    }
}
