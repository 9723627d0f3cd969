/*
 * Drives the plug-in end to end through the shared PluginWorld fixture. Each test starts rounds
 * with NewRound, spawns looks, moves or holds objects and advances frames. It then checks the
 * board and banner texts, the overlay files and the config file. Settings are changed through
 * Plugin.Cfg, the plug-in's static config. The Collection attribute keeps tests that share the
 * fixture from running in parallel.
 */
using System.IO;
using System.Linq;
using RentaVex.Core;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace RentaVex.Tests
{
    // One test a job, through the plug-in as the loader and the game join it.
    [Collection("Plugin")]
    public sealed class JobTests
    {
        private readonly PluginWorld _w;

        public JobTests(PluginWorld world)
        {
            _w = world;
            // xUnit builds a new instance of the class for each test, so Reset runs before every
            // test.
            _w.Reset();
        }

        private static PluginConfig Cfg => Plugin.Cfg;

        [Fact]
        public void Start_writes_the_config_and_reads_the_edited_scale_clamped()
        {
            var lines = File.ReadAllLines(_w.ConfigPath);
            // Section headers must appear in the order of ConfigKeys.Sections. The stub's Save
            // writes sections in ordinal order, so that list has to be ordinal-sorted as well.
            Assert.Equal(ConfigKeys.Sections.Select(s => "[" + s + "]"), lines.Where(l => l.StartsWith("[")));
            // Each setting line is cut just after "= ", keeping "Key = ". This checks the keys and
            // their order without their values.
            Assert.Equal(ConfigKeys.All.Select(k => k.Key + " = "),
                lines.Where(l => !l.StartsWith("#") && l.Contains(" = ")).Select(l => l[..(l.IndexOf('=') + 2)]));
            Assert.Contains("Board scale (%) = 200", lines);
            Assert.Contains("RentaVex 1.0.0 carregado", _w.StartLog);
            Assert.DoesNotContain("Falha", _w.StartLog);

            _w.NewRound(_w.Bell);
            _w.Frame();
            // A scale of 200 per cent reaches the board as a localScale of 2.
            Assert.Equal(2f, _w.Hud.HUDContainer.transform.parent.Find("QuadenexMuseumBoard").localScale.x);
        }

        [Fact]
        public void Language_auto_follows_the_portuguese_system_on_the_board_files_and_descriptions()
        {
            // With the language left on automatic, Lang resolves to Portuguese. The stub's
            // Application.systemLanguage derives this from CurrentUICulture.
            Assert.Equal(Language.Portuguese, Cfg.Lang);
            Assert.Contains("# Mostra o quadro ao entrar na partida.", File.ReadAllText(_w.ConfigPath));
            _w.NewRound(_w.Bell);
            _w.Frame();
            // With one bell catalogued and none in the ship, the header reads 0/1.
            Assert.StartsWith("<color=#FFD24A>Museu 0/1</color>", _w.Board);
        }

        [Fact]
        public void Catalog_counts_scrap_with_a_prefab_that_is_no_body_and_follows_the_options()
        {
            var duck = _w.NewItem("Duck");
            // The list repeats Bell and also holds Shovel, Body, Corpse, Ghost and Duck. With
            // default settings, only Bell, Kettle and Vase are catalogued, and Bell only once.
            var list = new[] { _w.Bell, _w.Vase, _w.Kettle, _w.Bell, _w.Shovel, _w.Body, _w.Corpse, _w.Ghost, duck };
            _w.NewRound(list);
            _w.Frame();
            // Variants are numbered from 1. The kettle's three materials give Kettle 1 to 3, and
            // the vase's 2 x 2 looks give 1-1 to 2-2, for eight lines in all.
            Assert.Equal("[ ] Bell\n[ ] Kettle 1\n[ ] Kettle 2\n[ ] Kettle 3\n[ ] Vase 1-1\n[ ] Vase 1-2\n[ ] Vase 2-1\n[ ] Vase 2-2",
                _w.Overlay(ObsFiles.AllFile));

            Cfg.IncludeModdedItems.Value = true;
            // With variants off, each item takes one line; with modded items on, Duck joins the
            // list.
            Cfg.CountVariants.Value = false;
            _w.NewRound(list);
            _w.Frame();
            Assert.Equal("[ ] Bell\n[ ] Duck\n[ ] Kettle\n[ ] Vase", _w.Overlay(ObsFiles.AllFile));

            // Exclusions match trimmed names regardless of case and skip empty entries, so "
            // kettle,,VASE " removes both Kettle and Vase.
            Cfg.ExcludedItems.Value = " kettle,,VASE ";
            _w.NewRound(list);
            _w.Frame();
            Assert.Equal("[ ] Bell\n[ ] Duck", _w.Overlay(ObsFiles.AllFile));
        }

        [Fact]
        public void Tracking_counts_each_look_lying_in_the_ship_and_sees_changes()
        {
            _w.NewRound(_w.Vase, _w.Kettle);
            _w.Frame();
            _w.Spawn(_w.Vase, 0, 1);
            // A second object with the same look adds nothing.
            _w.Spawn(_w.Vase, 0, 1);
            var copy = _w.Spawn(_w.Kettle, material: 2);
            var renderer = copy.GetComponent<MeshRenderer>();
            // A material copy whose name ends in " (Instance)" still counts as kettle material 3.
            renderer.sharedMaterial = new Material(renderer.sharedMaterial) { name = "Kettle material 3 (Instance)" };
            var held = _w.Spawn(_w.Kettle, material: 0);
            _w.Hold(held);
            var inactive = _w.Spawn(_w.Kettle, material: 1);
            inactive.gameObject.SetActive(false);
            var enemyHeld = _w.Spawn(_w.Vase, 1, 1);
            enemyHeld.isHeldByEnemy = true;
            // Two of the 7 looks (4 vase plus 3 kettle) are counted: one vase look and the kettle
            // copy. The held, inactive and enemy-held objects are left out.
            _w.Frame(0.3f);
            Assert.Equal("2/7", _w.Overlay(ObsFiles.CountFile));

            held.DiscardItem();
            _w.Frame();
            // Dropping the held kettle in the ship adds its look.
            Assert.Equal("3/7", _w.Overlay(ObsFiles.CountFile));

            // Moving the copy out of the ship removes its look.
            _w.Player.SetItemInElevator(false, false, copy);
            _w.Frame();
            Assert.Equal("2/7", _w.Overlay(ObsFiles.CountFile));

            enemyHeld.isHeldByEnemy = false;
            // An enemy dropping the vase inside the ship adds its look back.
            new GameObject("Enemy").AddComponent<EnemyAI>().SetItemInElevatorNonPlayer(true, true, enemyHeld);
            _w.Frame();
            Assert.Equal("3/7", _w.Overlay(ObsFiles.CountFile));

            inactive.gameObject.SetActive(true);
            _w.Frame();
            Assert.Equal("3/7", _w.Overlay(ObsFiles.CountFile));
            // Re-activating the object raises no ship event, so one plain frame leaves the count
            // at 3/7. The count rises only after another 0.25 s has passed.
            _w.Frame(0.25f);
            Assert.Equal("4/7", _w.Overlay(ObsFiles.CountFile));
        }

        [Fact]
        public void Board_shows_pages_modes_and_hides_by_keys_terminal_and_menus()
        {
            Cfg.ShowBoard.Value = false;
            Cfg.IncludeModdedItems.Value = true;
            // Sixteen modded trinkets, the vase and an item whose name holds a rich-text tag: 16 +
            // 4 vase looks + 1 = 21 looks.
            var trinkets = Enumerable.Range(1, 16).Select(i => _w.NewItem($"Trinket {i:00}"));
            _w.NewRound(trinkets.Append(_w.Vase).Append(_w.NewItem("<b>Ruby")).ToArray());
            _w.Spawn(_w.Vase, 0, 0);
            _w.Frame();
            // With ShowBoard off, the board stays hidden at the start of a round until M is
            // pressed.
            Assert.Null(_w.Board);

            _w.Press(Key.M);
            Assert.Contains("Museu 1/21", _w.Board);
            // The tag in the name is escaped with noparse, so it shows as plain text.
            Assert.Contains("\n<noparse><</noparse>b>Ruby\n", _w.Board);
            // Missing mode gives each item one line, with the vase shown as found/total. Page 1
            // holds Ruby and Trinket 01 to 14, and page 2 holds the other three lines.
            Assert.EndsWith("\nTrinket 14\nPágina 1/2", _w.Board);
            _w.Press(Key.N);
            Assert.EndsWith("\nTrinket 15\nTrinket 16\nVase 1/4\nPágina 2/2", _w.Board);
            _w.Press(Key.N);
            // Paging past the last page wraps back to page 1.
            Assert.EndsWith("Página 1/2", _w.Board);

            _w.Player.isTypingChat = true;
            // M is ignored while the player is typing in chat.
            _w.Press(Key.M);
            Assert.NotNull(_w.Board);
            _w.Player.isTypingChat = false;
            _w.Press(Key.M);
            Assert.Null(_w.Board);
            _w.Press(Key.M);
            Assert.NotNull(_w.Board);

            _w.Player.inTerminalMenu = true;
            _w.Frame();
            Assert.Null(_w.Board);
            _w.Player.inTerminalMenu = false;
            _w.Player.quickMenuManager.isMenuOpen = true;
            _w.Frame();
            Assert.Null(_w.Board);
            _w.Player.quickMenuManager.isMenuOpen = false;

            Cfg.BoardModeOption.Value = BoardMode.All;
            // In All mode each look takes its own line, marked [x] or [ ]. N moves from page 1 to
            // page 2, which ends with the vase's four looks.
            _w.Press(Key.N);
            Assert.EndsWith("\n[ ] Trinket 16\n[x] Vase 1-1\n[ ] Vase 1-2\n[ ] Vase 2-1\n[ ] Vase 2-2\nPágina 2/2", _w.Board);
        }

        [Fact]
        public void Held_hint_names_a_held_look_still_missing()
        {
            _w.NewRound(_w.Kettle);
            // The kettle is held outside the ship, so its look is still missing.
            var kettle = _w.Spawn(_w.Kettle, material: 1, inShip: false);
            _w.Hold(kettle);
            _w.Frame();
            // Material index 1 shows as Kettle 2, because variants are numbered from 1.
            Assert.Contains("\n<color=#5CFF5C>Na sua mão: Kettle 2 (nova!)</color>\n", _w.Board);

            Cfg.HeldItemHint.Value = false;
            _w.Frame(0.3f);
            Assert.DoesNotContain("Na sua mão", _w.Board);

            Cfg.HeldItemHint.Value = true;
            _w.Frame(0.3f);
            Assert.Contains("Na sua mão", _w.Board);
            // Once the same look lies in the ship, the held one is no longer new and the hint
            // disappears.
            _w.Spawn(_w.Kettle, material: 1);
            _w.Frame(0.3f);
            Assert.DoesNotContain("Na sua mão", _w.Board);
        }

        [Fact]
        public void Banner_shows_on_completion_for_8_seconds_only()
        {
            CompleteBellRound();
            Assert.Equal("MUSEU COMPLETO\n1/1", _w.Banner);
            Assert.EndsWith("\nNão falta nada!", _w.Board);
            // At 7.9 s after completion the banner is still up; 0.2 s more passes 8 s and hides
            // it.
            _w.Frame(7.9f);
            Assert.NotNull(_w.Banner);
            _w.Frame(0.2f);
            Assert.Null(_w.Banner);

            // A new round drops the banner, and one that starts complete shows none.
            CompleteBellRound();
            // The bell lies in the ship before the first frame, so the round starts complete and
            // raises no banner.
            _w.NewRound(_w.Bell);
            _w.Spawn(_w.Bell);
            _w.Frame();
            Assert.Null(_w.Banner);
            Assert.Equal("1/1", _w.Overlay(ObsFiles.CountFile));

            Cfg.CompletionBanner.Value = false;
            CompleteBellRound();
            Assert.Null(_w.Banner);
        }

        [Fact]
        public void Overlay_files_follow_the_state_unless_turned_off()
        {
            _w.NewRound(_w.Bell);
            _w.Frame();
            Assert.Equal(new[] { "0/1", "Bell", "[ ] Bell" }, OverlayFiles());
            CompleteBellRound();
            Assert.Equal(new[] { "1/1", "Não falta nada!", "[x] Bell" }, OverlayFiles());

            // With overlay files turned off, the deleted count file is not written again.
            Cfg.WriteObsFiles.Value = false;
            File.Delete(Path.Combine(_w.Root, "MuseumTracker", ObsFiles.CountFile));
            _w.NewRound(_w.Bell);
            _w.Frame();
            Assert.Null(_w.Overlay(ObsFiles.CountFile));
        }

        private string[] OverlayFiles() =>
            new[] { ObsFiles.CountFile, ObsFiles.MissingFile, ObsFiles.AllFile }.Select(_w.Overlay).ToArray();

        /// <summary>
        /// The bell spawns outside the ship, so the first frame sees 0/1. Moving the bell in then
        /// completes the round on the next frame, and that change is what raises the banner.
        /// </summary>
        private void CompleteBellRound()
        {
            _w.NewRound(_w.Bell);
            var bell = _w.Spawn(_w.Bell, inShip: false);
            _w.Frame();
            _w.Player.SetItemInElevator(true, true, bell);
            _w.Frame();
        }
    }
}
