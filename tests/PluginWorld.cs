/*
 * Builds one shared test world for the Plugin collection. The constructor points the BepInEx root
 * at a fresh temp folder and writes a config file there. It then loads Plugin with console output
 * captured and the UI culture changed, restoring both afterwards, and sets up the first round, a
 * canvas-hosted HUD and a local player with a keyboard. Tests call Reset, build rounds with
 * NewRound, Spawn and Hold, drive the HUD through Frame and Press, and read results through Board,
 * Banner and Overlay.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx;
using GameNetcodeStuff;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace RentaVex.Tests
{
    /// <summary>
    /// xUnit creates one PluginWorld for every test class in the "Plugin" collection and disposes
    /// it after the last of them.
    /// </summary>
    [CollectionDefinition("Plugin")]
    public sealed class PluginCollection : ICollectionFixture<PluginWorld>
    {
    }

    // The plug-in loaded once, as the loader does, with a Portuguese system and an edited config;
    // a HUD and a local player. The first round's items (Bell, Vase, Kettle, ...) are the game's;
    // each test builds its own round.
    public sealed class PluginWorld : IDisposable
    {
        /// <summary>
        /// A GUID in "N" format gives 32 hex digits without dashes, so every run gets its own
        /// folder, which Dispose deletes.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "rentavex-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Everything written to Console while the plug-in loaded and the first round was built.
        /// </summary>
        public readonly string StartLog;
        public readonly HUDManager Hud;
        public readonly PlayerControllerB Player;
        public readonly Item Bell, Vase, Kettle, Shovel, Body, Corpse, Ghost;
        /// <summary>
        /// Holds round objects and spawned objects alike, through Keep, so NewRound destroys both.
        /// </summary>
        private readonly List<GameObject> _roundObjects = new List<GameObject>();

        public PluginWorld()
        {
            // Set before anything else so BepInEx paths resolve under Root when the Plugin
            // component is added below.
            Paths.BepInExRootPath = Root;
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            // Written before loading, so the plug-in starts from this edited file rather than from
            // a new one.
            File.WriteAllText(ConfigPath, "[2. Board]\nBoard scale (%) = 300\n");

            // Console and culture are saved so the finally block can restore them even if loading
            // throws.
            var console = Console.Out;
            var log = new StringWriter();
            var culture = CultureInfo.CurrentUICulture;
            Console.SetOut(log);
            CultureInfo.CurrentUICulture = new CultureInfo("pt-BR");
            try
            {
                // Adding the component to a fresh object is how the plug-in gets loaded here.
                new GameObject("Loader").AddComponent<Plugin>();
                Bell = NewItem("Bell");
                Vase = NewItem("Vase", meshes: 2, materials: 2);
                Kettle = NewItem("Kettle", materials: 3);
                Shovel = NewItem("Shovel");
                // Shovel, Corpse and Ghost differ from plain scrap: one is not scrap, one has a
                // ragdoll component on its prefab, one has no prefab.
                Shovel.isScrap = false;
                Body = NewItem("Body");
                Corpse = NewItem("Corpse");
                Corpse.spawnPrefab.AddComponent<RagdollGrabbableObject>();
                Ghost = NewItem("Ghost");
                Ghost.spawnPrefab = null;
                // Built inside the try, so its console output also lands in StartLog.
                NewRound(Bell, Vase, Kettle, Shovel, Body, Corpse, Ghost);
            }
            finally
            {
                Console.SetOut(console);
                CultureInfo.CurrentUICulture = culture;
            }
            StartLog = log.ToString();

            // Shown searches the parent of HUDContainer, so objects the plug-in puts under this
            // canvas are the ones Board and Banner can find.
            var canvas = new GameObject("Canvas", typeof(RectTransform));
            ((RectTransform)canvas.transform).sizeDelta = new Vector2(1920f, 1080f);
            var container = new GameObject("HUDContainer", typeof(RectTransform));
            container.transform.SetParent(canvas.transform, false);
            Hud = new GameObject("HUD").AddComponent<HUDManager>();
            Hud.HUDContainer = container;
            Hud.weightCounter = new GameObject("weightCounter", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
            Hud.weightCounter.font = new TMP_FontAsset { name = "Font" };

            // The local player is reached through GameNetworkManager.Instance; Keyboard.current is
            // what Press writes to.
            GameNetworkManager.Instance = new GameObject("Network").AddComponent<GameNetworkManager>();
            Player = new GameObject("Player").AddComponent<PlayerControllerB>();
            Player.quickMenuManager = Player.gameObject.AddComponent<QuickMenuManager>();
            GameNetworkManager.Instance.localPlayerController = Player;
            Keyboard.current = new Keyboard();
        }

        public void Dispose() => Directory.Delete(Root, true);

        /// <summary>
        /// Root/config/&lt;PluginGuid&gt;.cfg, the same file the constructor writes before loading.
        /// </summary>
        public string ConfigPath => Path.Combine(Root, "config", Plugin.PluginGuid + ".cfg");

        /// <summary>
        /// Null when the object is absent, has no TextMeshProUGUI, or is not active itself.
        /// </summary>
        public string Board => Shown("QuadenexMuseumBoard");
        public string Banner => Shown("QuadenexMuseumBanner");

        // The options as they are by default, and a player doing nothing.
        public void Reset()
        {
            // Only the options and player flags change; the current round and spawned objects stay
            // until NewRound.
            var cfg = Plugin.Cfg;
            cfg.CountVariants.Value = true;
            cfg.IncludeModdedItems.Value = false;
            cfg.ExcludedItems.Value = "";
            cfg.ShowBoard.Value = true;
            cfg.BoardModeOption.Value = Core.BoardMode.Missing;
            cfg.HeldItemHint.Value = true;
            cfg.CompletionBanner.Value = true;
            cfg.WriteObsFiles.Value = true;
            Player.currentlyHeldObjectServer = null;
            // A chained assignment clears all four flags at once.
            Player.isTypingChat = Player.inTerminalMenu = Player.inSpecialMenu = Player.quickMenuManager.isMenuOpen = false;
        }

        /// <summary>
        /// The prefab starts inactive. Variant names count from 1, so NewItem("Vase", meshes: 2)
        /// gives "Vase mesh 1" and "Vase mesh 2"; zero gives empty arrays, not null.
        /// </summary>
        public Item NewItem(string name, int meshes = 0, int materials = 0)
        {
            var prefab = new GameObject(name);
            prefab.SetActive(false);
            return new Item
            {
                name = name,
                itemName = name,
                isScrap = true,
                spawnPrefab = prefab,
                meshVariants = Enumerable.Range(1, meshes).Select(i => new Mesh { name = name + " mesh " + i }).ToArray(),
                materialVariants = Enumerable.Range(1, materials).Select(i => new Material { name = name + " material " + i }).ToArray(),
            };
        }

        // A new round object with these items; the last round's objects are gone.
        public void NewRound(params Item[] items)
        {
            // Destroys the previous round and everything spawned in it.
            foreach (var go in _roundObjects) UnityEngine.Object.Destroy(go);
            _roundObjects.Clear();
            var roundObject = Keep(new GameObject("Round"));
            // The item list is assigned while the object is inactive, so it is in place before the
            // object becomes active.
            roundObject.SetActive(false);
            roundObject.AddComponent<StartOfRound>().allItemsList = new AllItemsList { itemsList = items.ToList() };
            roundObject.SetActive(true);
        }

        // An object of the item wearing the given look (-1: none); its Start runs.
        public GrabbableObject Spawn(Item item, int mesh = -1, int material = -1, bool inShip = true)
        {
            var go = Keep(new GameObject(item.itemName));
            // A look of -1 leaves the mesh or material null; an index past the variant array
            // throws.
            go.AddComponent<MeshFilter>().sharedMesh = mesh >= 0 ? item.meshVariants[mesh] : null;
            go.AddComponent<MeshRenderer>().sharedMaterial = material >= 0 ? item.materialVariants[material] : null;
            var obj = go.AddComponent<GrabbableObject>();
            obj.itemProperties = item;
            obj.isInShipRoom = inShip;
            // Start is called by hand, after itemProperties and isInShipRoom are set.
            obj.Start();
            return obj;
        }

        /// <summary>
        /// Sets both sides, the object's held state and the player's held object.
        /// </summary>
        public void Hold(GrabbableObject obj)
        {
            obj.isHeld = true;
            obj.playerHeldBy = Player;
            Player.currentlyHeldObjectServer = obj;
        }

        /// <summary>
        /// Advances unscaled time, 10 ms by default, then runs exactly one HUD Update.
        /// </summary>
        public void Frame(float seconds = 0.01f)
        {
            Time.unscaledTime += seconds;
            Hud.Update();
        }

        public void Press(Key key)
        {
            // The key reads as pressed for exactly one frame and is cleared afterwards, so later
            // frames do not see it again.
            Keyboard.current[key].wasPressedThisFrame = true;
            Frame();
            Keyboard.current[key].wasPressedThisFrame = false;
        }

        public string Overlay(string file)
        {
            // Null when the plug-in has not written that file under Root/MuseumTracker.
            string path = Path.Combine(Root, "MuseumTracker", file);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        private GameObject Keep(GameObject go)
        {
            _roundObjects.Add(go);
            return go;
        }

        private string Shown(string name)
        {
            // Transform.Find looks among direct children by name, so only objects placed right
            // under the canvas are found.
            var found = Hud.HUDContainer.transform.parent.Find(name);
            var text = found != null ? found.GetComponent<TextMeshProUGUI>() : null;
            return text != null && text.gameObject.activeSelf ? text.text : null;
        }
    }
}
