// The host's part, where the mod loader and the game would stand: it loads the plug-in as the
// loader does, builds a HUD, a player and a round on the stand-ins in stubs/, and plays frames.
// All the museum's logic is the plug-in's own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using GameNetcodeStuff;
using RentaVex.Core;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

namespace RentaVex.Example
{
    /// <summary>
    /// Plays a scripted session on the stubs: Main builds the scene and then advances frames, and
    /// after each frame PrintIfChanged prints the board or banner text only when it differs from
    /// what Shown last held for that label.
    /// </summary>
    internal static class Program
    {
        private static HUDManager _hud;
        /// <summary>
        /// Last text printed for each label. A label with no entry counts as "(not shown)", so
        /// nothing is printed for it until its text first appears.
        /// </summary>
        private static readonly Dictionary<string, string> Shown = new Dictionary<string, string>();

        private static void Main(string[] args)
        {
            // 1. The loader's folder, and the plug-in added to a GameObject: its Awake binds the
            // config and applies the patches.
            Paths.BepInExRootPath = Path.GetFullPath(args.Length > 0 ? args[0] : "BepInEx");
            // The root path must be set first, because the stub BaseUnityPlugin constructor builds
            // the config path from BepInExRootPath when AddComponent creates the plug-in. With no
            // argument, "BepInEx" is resolved against the current directory. This GameObject is
            // active, so Awake runs at once and the patches are in place before any patched method
            // below is called.
            new GameObject("BepInEx_Manager").AddComponent<Plugin>();

            // 2. The HUD (1920x1080), the local player and the keyboard.
            var canvas = new GameObject("Canvas", typeof(RectTransform));
            ((RectTransform)canvas.transform).sizeDelta = new Vector2(1920f, 1080f);
            var container = new GameObject("HUDContainer", typeof(RectTransform));
            // The canvas becomes the container's parent, and PrintIfChanged looks for the board
            // and the banner among that parent's direct children.
            container.transform.SetParent(canvas.transform, false);
            _hud = new GameObject("HUDManager").AddComponent<HUDManager>();
            _hud.HUDContainer = container;
            _hud.weightCounter = new GameObject("weightCounter", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
            _hud.weightCounter.font = new TMP_FontAsset { name = "HudFont SDF" };
            _hud.weightCounter.fontSharedMaterial = new Material { name = "HudFont Material" };
            _hud.weightCounter.fontSharedMaterial.SetColor(ShaderUtilities.ID_FaceColor, new Color(1f, 0.6f, 0.2f, 1f));

            GameNetworkManager.Instance = new GameObject("GameNetworkManager").AddComponent<GameNetworkManager>();
            var player = new GameObject("Player").AddComponent<PlayerControllerB>();
            player.quickMenuManager = player.gameObject.AddComponent<QuickMenuManager>();
            GameNetworkManager.Instance.localPlayerController = player;
            // Press indexes Keyboard.current, so it has to be set before the first Press.
            Keyboard.current = new Keyboard();

            // 3. The round's item list: scrap with and without looks, a tool, a body, an item with
            // no spawn prefab and one item listed twice. StartOfRound's Awake runs on it; then
            // another mod adds an item.
            var items = new[] { "Brass bell", "Candle", "Clock", "Comb", "Cup", "Dice", "Fan", "Flask",
                "Globe", "Lamp", "Mirror", "Pen", "Ring", "Spoon" }.Select(name => NewItem(name, true)).ToList();
            // Two meshes and two materials give 2 x 2 = 4 looks, so four vase objects are spawned
            // below. The kettle's three materials give three objects.
            var vase = NewItem("Vase", true, meshes: 2, materials: 2);
            var kettle = NewItem("Tea kettle", true, materials: 3);
            // items[0] is the Brass bell, listed a second time here. Distinct in the spawning loop
            // spawns it only once.
            items.AddRange(new[] { vase, kettle, NewItem("Shovel", false), NewItem("Body", true), items[0] });
            var lostCoin = NewItem("Lost coin", true);
            // With no spawn prefab, the coin is skipped by the spawning loop.
            lostCoin.spawnPrefab = null;
            items.Add(lostCoin);
            var roundObject = new GameObject("StartOfRound");
            // The object stays inactive while its fields are filled in. The stub runs
            // StartOfRound's Awake only at SetActive(true), so Awake already sees the full list
            // and gameStats.
            roundObject.SetActive(false);
            var round = roundObject.AddComponent<StartOfRound>();
            round.allItemsList = new AllItemsList { itemsList = items };
            round.gameStats = new EndOfGameStats { daysSpent = 2 };
            roundObject.SetActive(true);
            // The duck is added to the same list object after Awake has run. The spawning loop
            // below still includes it.
            items.Add(NewItem("Rubber duck", true));

            // 4. One object for each look of each item, outside the ship; one kettle wears a copy
            // of its material, named "... (Instance)".
            var objects = new List<GrabbableObject>();
            // Math.Max(1, ...) makes one pass when an item has no variants, and ElementAtOrDefault
            // then yields null, so that object gets a null mesh or material. The bell gives one
            // object and the vase gives four.
            foreach (var item in items.Distinct().Where(i => i.spawnPrefab != null))
                for (int mesh = 0; mesh < Math.Max(1, item.meshVariants.Length); mesh++)
                    for (int material = 0; material < Math.Max(1, item.materialVariants.Length); material++)
                        objects.Add(Spawn(item, item.meshVariants.ElementAtOrDefault(mesh), item.materialVariants.ElementAtOrDefault(material)));
            // The last kettle object wears material 3. Its copy takes over the source's name and
            // colours, and " (Instance)" is then appended to the name.
            var copied = objects.Last(o => o.itemProperties == kettle).GetComponent<MeshRenderer>();
            copied.sharedMaterial = new Material(copied.sharedMaterial) { name = copied.sharedMaterial.name + " (Instance)" };

            // 5. Frames.
            Say("The round starts.");
            Frames(3);
            Say("The player carries a vase into the ship.");
            var firstVase = objects.First(o => o.itemProperties == vase);
            // The stub method sets firstVase.isInShipRoom from its first argument, true here.
            player.SetItemInElevator(true, true, firstVase);
            Frames(1);
            Say("The player picks up a tea kettle whose look is still missing.");
            var heldKettle = objects.First(o => o.itemProperties == kettle);
            // Holding takes three fields set together: the object's isHeld and playerHeldBy, and
            // the player's currentlyHeldObjectServer.
            heldKettle.isHeld = true;
            heldKettle.playerHeldBy = player;
            player.currentlyHeldObjectServer = heldKettle;
            Frames(3);
            Say("...and drops it in the ship.");
            // Letting go runs in reverse order. The player releases the kettle, the kettle enters
            // the ship, and then DiscardItem clears isHeld and playerHeldBy.
            player.currentlyHeldObjectServer = null;
            player.SetItemInElevator(true, true, heldKettle);
            heldKettle.DiscardItem();
            Frames(1);
            Say("The player presses the page key (N), then the toggle key (M) twice.");
            // Each Press holds its key for exactly one frame.
            Press(Key.N);
            Press(Key.M);
            Press(Key.M);
            Say("An enemy carries the vase out of the ship.");
            // The stub EnemyAI method sets isInShipRoom to false for the vase that was carried in
            // first.
            new GameObject("Enemy").AddComponent<EnemyAI>().SetItemInElevatorNonPlayer(false, false, firstVase);
            Frames(1);
            Say("The player brings everything else in.");
            // This loop also covers the vase the enemy took out, so that vase returns to the ship.
            foreach (var obj in objects) player.SetItemInElevator(true, true, obj);
            Frames(3);
            Say("Nine seconds later:");
            // 90 frames of 0.1 s each make nine seconds.
            Frames(90);

            // 6. The files.
            Say("Config file: " + Path.Combine(Paths.BepInExRootPath, "config", Plugin.PluginGuid + ".cfg"));
            // Each overlay file is looked for under <root>/MuseumTracker. A file that is absent
            // prints "(not written)".
            foreach (var file in new[] { ObsFiles.CountFile, ObsFiles.MissingFile, ObsFiles.AllFile })
            {
                string path = Path.Combine(Paths.BepInExRootPath, "MuseumTracker", file);
                Say(path + ":");
                Console.WriteLine(File.Exists(path) ? File.ReadAllText(path) : "(not written)");
            }
        }

        /// <summary>
        /// Builds an Item whose prefab is an inactive placeholder. The name drops the spaces while
        /// itemName keeps them. With no count given, the variant arrays are empty rather than null,
        /// which the spawning loop relies on when it reads Length. Variants are numbered from 1, so
        /// the vase gets "Vase mesh 1" and "Vase mesh 2".
        /// </summary>
        private static Item NewItem(string name, bool isScrap, int meshes = 0, int materials = 0)
        {
            var prefab = new GameObject(name + " prefab");
            prefab.SetActive(false);
            return new Item
            {
                name = name.Replace(" ", ""),
                itemName = name,
                isScrap = isScrap,
                spawnPrefab = prefab,
                meshVariants = Enumerable.Range(1, meshes).Select(i => new Mesh { name = name + " mesh " + i }).ToArray(),
                materialVariants = Enumerable.Range(1, materials).Select(i => new Material { name = name + " material " + i }).ToArray(),
            };
        }

        /// <summary>
        /// Builds one object wearing the given look; the mesh or the material may be null for an
        /// item without variants.
        /// </summary>
        private static GrabbableObject Spawn(Item item, Mesh mesh, Material material)
        {
            var go = new GameObject(item.itemName);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterial = material;
            var obj = go.AddComponent<GrabbableObject>();
            obj.itemProperties = item;
            // Start is called by hand, as the game would call it, because the stubs have no frame
            // loop.
            obj.Start();
            return obj;
        }

        private static void Press(Key key)
        {
            // The flag is cleared after the frame, so later frames do not see the key as pressed
            // again.
            Keyboard.current[key].wasPressedThisFrame = true;
            Frames(1);
            Keyboard.current[key].wasPressedThisFrame = false;
        }

        // A frame is 0.1 s; the board and the banner are printed whenever what they show changes.
        private static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                // Time moves forward before Update, so each Update sees the new frame's time. The
                // first frame runs at 0.1 s.
                Time.unscaledTime += 0.1f;
                _hud.Update();
                PrintIfChanged("Board", "QuadenexMuseumBoard");
                PrintIfChanged("Banner", "QuadenexMuseumBanner");
            }
        }

        private static void PrintIfChanged(string label, string objectName)
        {
            // Find searches only the direct children of the canvas, which is the container's
            // parent.
            var found = _hud.HUDContainer.transform.parent.Find(objectName);
            var text = found != null ? found.GetComponent<TextMeshProUGUI>() : null;
            // An object that exists but is inactive counts as not shown.
            string now = text != null && text.gameObject.activeSelf ? text.text : "(not shown)";
            // If a value was printed before, the label prints again only when its text changes. If
            // none was, it prints only once something is shown, so a label that is never shown
            // prints nothing.
            if (Shown.TryGetValue(label, out var before) ? before == now : now == "(not shown)") return;
            Shown[label] = now;
            Console.WriteLine($"--- {label} at {Time.unscaledTime:0.0} s ---\n{now}");
        }

        private static void Say(string line) => Console.WriteLine("\n== " + line);
    }
}
