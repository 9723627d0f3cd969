/*
 * Calls the Core rule types directly, without the Unity world. Catalog and Scrap build catalogs
 * from plain ItemInfo values, and Empty is the state of an empty catalog with no ship objects.
 * Each test builds its inputs, calls one rule (config language, page building, completion, variant
 * name matching or entry lookup) and asserts the results.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using RentaVex.Core;
using Xunit;

namespace RentaVex.Tests
{
    // The rules the jobs rest on, where a job test does not already take the path.
    public sealed class RuleTests
    {
        /// <summary>
        /// Only countVariants varies between catalogs; the other two rules stay fixed.
        /// </summary>
        private static MuseumCatalog Catalog(bool countVariants, params ItemInfo[] items) =>
            MuseumCatalog.Build(items, new CatalogRules(countVariants, false, ""));

        /// <summary>
        /// Every flag is fixed; only the key, the name and the variant counts vary.
        /// </summary>
        private static ItemInfo Scrap(int key, string name, int meshes = 0, int materials = 0) =>
            new ItemInfo(key, name, true, true, false, false, meshes, materials);

        private static readonly MuseumState Empty = MuseumState.Compute(Catalog(true), new ShipObject[0]);

        [Theory]
        [InlineData("English", true, Language.English, "# Shows the board when you enter the game.")]
        [InlineData("Portugues", false, Language.Portuguese, "# Mostra o quadro ao entrar na partida.")]
        [InlineData("Auto", false, Language.English, "# Shows the board when you enter the game.")]
        public void Language_setting_overrides_the_system_and_sets_the_descriptions(
            string setting, bool systemIsPortuguese, Language expected, string description)
        {
            // Each case writes its own uniquely named config file.
            string path = Path.Combine(Path.GetTempPath(), "rentavex-" + Guid.NewGuid().ToString("N") + ".cfg");
            File.WriteAllText(path, "[0. General]\nLanguage = " + setting + "\n");
            // With "Auto" the system flag decides, so the third case, with a non-Portuguese
            // system, gets English.
            var cfg = new PluginConfig(new ConfigFile(path), systemIsPortuguese);
            Assert.Equal(expected, cfg.Lang);
            Assert.Contains(description, File.ReadAllText(path));
            File.Delete(path);
        }

        [Fact]
        public void English_texts_on_the_board_the_overlay_files_and_the_banner()
        {
            // Sixteen items and nothing in the ship: 0/16 collected, more than one page, and the
            // held "Item 3" counts as new.
            var catalog = Catalog(true, Enumerable.Range(0, 16).Select(i => Scrap(i, "Item " + i)).ToArray());
            var state = MuseumState.Compute(catalog, new ShipObject[0]);
            var page = BoardText.BuildPage(catalog, state, BoardMode.Missing, Language.English, 0, "Item 3");
            Assert.Equal(new[] { "Museum 0/16", "In your hands: Item 3 (new!)", "Page 1/2" }, new[] { page.Header, page.Hint, page.Footer });
            Assert.Equal("Nothing missing!", ObsFiles.Build(Catalog(true), Empty, Language.English).Missing);
            Assert.Equal("MUSEUM COMPLETE", Texts.BannerTitle(Language.English));
        }

        [Fact]
        public void Pages_wrap_both_ways_and_one_page_has_no_footer()
        {
            // 31 items: page -1 wraps to the last page, index 2 of 3, which holds only "Item 30",
            // so pages hold 15 lines each (15 + 15 + 1).
            var catalog = Catalog(true, Enumerable.Range(0, 31).Select(i => Scrap(i, $"Item {i:00}")).ToArray());
            var state = MuseumState.Compute(catalog, new ShipObject[0]);
            var last = BoardText.BuildPage(catalog, state, BoardMode.All, Language.English, -1, null);
            Assert.Equal((2, 3, "[ ] Item 30"), (last.PageIndex, last.PageCount, last.Lines.Single()));
            // Page 3 of three pages (indices 0 to 2) wraps back to 0.
            Assert.Equal(0, BoardText.BuildPage(catalog, state, BoardMode.All, Language.English, 3, null).PageIndex);
            // An empty catalog has a single page, so any page number gives no footer.
            Assert.Null(BoardText.BuildPage(Catalog(true), Empty, BoardMode.All, Language.English, 5, null).Footer);
        }

        [Fact]
        public void Completion_fires_on_each_step_to_complete_and_never_for_an_empty_museum()
        {
            // Observe(collected, total) is true only on a step into a full museum with a total
            // above zero. Staying at 2/2 gives false, and dropping to 1/2 and coming back fires
            // again.
            var tracker = new CompletionTracker();
            Assert.False(tracker.Observe(0, 0));
            Assert.False(tracker.Observe(0, 0));
            Assert.False(tracker.Observe(0, 2));
            Assert.True(tracker.Observe(2, 2));
            Assert.False(tracker.Observe(2, 2));
            Assert.False(tracker.Observe(1, 2));
            Assert.True(tracker.Observe(2, 2));
        }

        [Fact]
        public void Variant_names_drop_every_instance_suffix_and_keep_their_slots()
        {
            // Both suffix forms are stripped. The null slot is skipped but keeps its place, so
            // "Gold" is index 2; a null name, or "Rocky" against "Rock", matches nothing.
            Assert.Equal(2, VariantMatcher.IndexByName(new[] { "Rock", null, "Gold" }, "Gold (Instance) Instance"));
            Assert.Equal(-1, VariantMatcher.IndexByName(new[] { "Rock" }, null));
            Assert.Equal(-1, VariantMatcher.IndexByName(new[] { "Rock" }, "Rocky"));
        }

        [Fact]
        public void Entries_are_found_by_look_only_when_variants_count()
        {
            // With variants counted, each mesh is its own entry, labelled from 1. FindEntry
            // returns the entry index, or -1 for a mesh out of range or an unknown key; without
            // variants, any look maps to the single entry 0.
            var item = Scrap(7, "Vase", meshes: 2);
            var counted = Catalog(true, item);
            Assert.Equal(new[] { "Vase 1", "Vase 2" }, counted.Entries.Select(e => e.Label));
            Assert.Equal(1, counted.FindEntry(7, 1, -1));
            Assert.Equal(-1, counted.FindEntry(7, 2, -1));
            Assert.Equal(-1, counted.FindEntry(8, 0, -1));
            Assert.Equal(0, Catalog(false, item).FindEntry(7, 1, 3));
        }
    }
}
