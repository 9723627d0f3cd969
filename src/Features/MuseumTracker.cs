/*
 * Keeps the museum board's data current by running a Tick after every HUDManager.Update. Postfixes
 * on player and enemy moves into or out of the ship, and on item drops, only set a dirty flag.
 * Tick resets everything when StartOfRound.Instance changes and rebuilds the catalog when the item
 * list's size changes. It refreshes at most every quarter second unless the flag is set. A refresh
 * turns live items from ItemRegistry into ShipObject records and computes a MuseumState. It then
 * updates HeldLabel and Version, writes the OBS files and raises Completed.
 */
using System;
using System.Collections.Generic;
using RentaVex.Core;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;
using Object = UnityEngine.Object;

namespace RentaVex.Features
{
    [HarmonyPatch]
    internal static class MuseumTracker
    {
        [HarmonyPatch(typeof(HUDManager), "Update")]
        [HarmonyPostfix]
        private static void AfterHudUpdate()
        {
            // Any exception is caught so the game's HUD update carries on. A failure that repeats
            // every frame goes through ReportOnce.
            try { Tick(); }
            catch (Exception e) { ReportOnce("Falha ao atualizar o museu", e); }
        }

        public static event Action Completed;

        public static MuseumCatalog Catalog { get; private set; }
        public static MuseumState State { get; private set; }

        /// <summary>Name of the item the local player is holding, when it is new to the museum.
        /// Null when there is no hint to show.</summary>
        public static string HeldLabel { get; private set; }

        /// <summary>Bumps whenever something the board needs to redraw changes.</summary>
        public static int Version { get; private set; }

        /// <summary>
        /// Without a dirty mark, state is recomputed at most once per 0.25 s of unscaled time. If
        /// the last refresh was at 10.0, the next timed one happens at 10.25 or later.
        /// </summary>
        private const float RefreshSeconds = 0.25f;
        /// <summary>
        /// Caps how many distinct error messages ReportOnce writes between two matches.
        /// </summary>
        private const int MaxErrorsPerMatch = 20;

        /// <summary>
        /// These buffers are reused and cleared before each fill, so a refresh does not allocate
        /// new lists.
        /// </summary>
        private static readonly List<GrabbableObject> Live = new List<GrabbableObject>();
        private static readonly List<ShipObject> Snapshot = new List<ShipObject>();
        private static readonly HashSet<string> LoggedErrors =
            new HashSet<string>(StringComparer.Ordinal);
        private static readonly CompletionTracker Completion = new CompletionTracker();

        /// <summary>
        /// Maps the game's Item assets to catalog keys. Each catalog build replaces the whole map,
        /// and a new match empties it.
        /// </summary>
        private static Dictionary<Item, int> _keys = new Dictionary<Item, int>();

        private static StartOfRound _round;
        /// <summary>
        /// -1 is never a real list size, so setting it forces the next Tick to rebuild the catalog.
        /// </summary>
        private static int _itemCount = -1;
        private static bool _dirty;
        private static float _lastRefresh;
        /// <summary>
        /// Set when the OBS files could not all be written, so the next refresh tries again even if
        /// nothing changed.
        /// </summary>
        private static bool _obsWritePending;

        // A patch that fails must never stop the methods written after it in this class from
        // being patched; PatchEachClass applies each class on its own and reports what failed.
        [HarmonyPatch]
        private static class SetItemInElevatorPatch
        {
            [HarmonyPatch(typeof(PlayerControllerB), "SetItemInElevator",
                new[] { typeof(bool), typeof(bool), typeof(GrabbableObject) })]
            [HarmonyPostfix]
            private static void AfterSetItemInElevator()
            {
                try { MarkDirty(); }
                catch (Exception e)
                {
                    Plugin.Log.LogError($"Falha ao olhar um item entrando ou saindo da nave: {e}");
                }
            }
        }

        [HarmonyPatch]
        private static class DiscardItemPatch
        {
            [HarmonyPatch(typeof(GrabbableObject), "DiscardItem")]
            [HarmonyPostfix]
            private static void AfterDiscardItem()
            {
                try { MarkDirty(); }
                catch (Exception e)
                {
                    Plugin.Log.LogError($"Falha ao olhar um item largado: {e}");
                }
            }
        }

        // Items that an enemy carries in or out of the ship.
        [HarmonyPatch]
        private static class EnemyDropPatch
        {
            [HarmonyPatch(typeof(EnemyAI), "SetItemInElevatorNonPlayer",
                new[] { typeof(bool), typeof(bool), typeof(GrabbableObject) })]
            [HarmonyPostfix]
            private static void AfterSetItemInElevatorNonPlayer()
            {
                try { MarkDirty(); }
                catch (Exception e)
                {
                    Plugin.Log.LogError($"Falha ao olhar um item largado por um monstro: {e}");
                }
            }
        }

        /// <summary>
        /// Called from the move and drop postfixes. The work is left to the next Tick, which then
        /// refreshes at once instead of waiting for the timer.
        /// </summary>
        public static void MarkDirty()
        {
            _dirty = true;
        }

        // Two signals reset the board: a new round object (a new match) and a change in the
        // size of the game's item list (the catalog is rebuilt).
        private static void Tick()
        {
            var round = StartOfRound.Instance;
            if (round == null) return;

            // This runs before the size check. StartMatch sets _itemCount to -1, so the same Tick
            // goes on to rebuild the catalog and refresh.
            if (!object.ReferenceEquals(round, _round)) StartMatch(round);

            var items = round.allItemsList != null ? round.allItemsList.itemsList : null;
            int count = items != null ? items.Count : 0;
            if (count != _itemCount) RebuildCatalog(round, count);

            float now = Time.unscaledTime;
            if (_dirty || now - _lastRefresh >= RefreshSeconds) Refresh(round, now);
        }

        private static void StartMatch(StartOfRound round)
        {
            _round = round;
            LoggedErrors.Clear();
            ObsWriter.ResetErrors();
            Completion.Reset();
            Catalog = null;
            State = null;
            HeldLabel = null;
            _keys = new Dictionary<Item, int>();
            _itemCount = -1;
            _dirty = true;
            _obsWritePending = false;
            // Bumped so anything watching Version sees the cleared Catalog, State and HeldLabel.
            Version++;

            // Also refills ItemRegistry with the new round's items that are already in the scene.
            ItemRegistry.StartMatch(round);
            Plugin.Log.LogInfo($"Partida nova: museu recomeçado, {ItemRegistry.Count} itens na cena");
        }

        private static void RebuildCatalog(StartOfRound round, int count)
        {
            _itemCount = count;
            Dictionary<Item, int> keys;
            Catalog = CatalogSource.Build(round, Plugin.Cfg, out keys);
            _keys = keys;
            // State and HeldLabel from the old catalog are dropped, because keys are list
            // positions and may now point at other items. The refresh in the same Tick fills them
            // again.
            State = null;
            HeldLabel = null;
            _dirty = true;
            Version++;
        }

        private static void Refresh(StartOfRound round, float now)
        {
            // Cleared and timestamped before any work, so a refresh that throws waits for the
            // timer instead of retrying every frame.
            _dirty = false;
            _lastRefresh = now;

            var catalog = Catalog;
            if (catalog == null) return;

            ItemRegistry.CopyLiveTo(Live);

            Snapshot.Clear();
            foreach (var obj in Live)
            {
                Item item = obj.itemProperties;
                if (item == null) continue;
                int key;
                // Objects whose Item is not in the key map from the last build are left out of the
                // snapshot.
                if (!_keys.TryGetValue(item, out key)) continue;
                int mesh = -1;
                int material = -1;
                // The look is only read for items that are part of the catalog; the rest keep -1.
                if (catalog.Contains(key))
                    LookReader.Read(obj, out mesh, out material);
                Snapshot.Add(new ShipObject(
                    itemKey: key,
                    meshIndex: mesh,
                    materialIndex: material,
                    active: obj.gameObject.activeInHierarchy,
                    inShipRoom: obj.isInShipRoom,
                    heldByPlayer: obj.isHeld || obj.playerHeldBy != null,
                    heldByEnemy: obj.isHeldByEnemy
                ));
            }
            Live.Clear();

            var newState = MuseumState.Compute(catalog, Snapshot);
            string newLabel = HeldLabelFor(catalog, newState);
            // State is replaced only when it differs, so quiet refreshes skip the Version bump and
            // the OBS write. A label change alone bumps Version but keeps the old State object.
            bool changed = !newState.SameAs(State);
            bool labelChanged = !string.Equals(newLabel, HeldLabel, StringComparison.Ordinal);
            if (changed || labelChanged)
            {
                if (changed) State = newState;
                HeldLabel = newLabel;
                Version++;
            }

            if (changed || _obsWritePending)
                if (Plugin.Cfg.WriteObsFiles.Value)
                    _obsWritePending = !ObsWriter.Write(catalog, newState, Plugin.Cfg.Lang);

            // Completion is fed only when the state changed, and a true result from it triggers
            // the announcement.
            if (changed && Completion.Observe(newState.CollectedCount, newState.Total))
                AnnounceComplete(round, newState);
        }

        private static string HeldLabelFor(MuseumCatalog catalog, MuseumState state)
        {
            if (!Plugin.Cfg.HeldItemHint.Value) return null;
            var gnm = GameNetworkManager.Instance;
            var player = gnm != null ? gnm.localPlayerController : null;
            if (player == null) return null;
            var held = player.currentlyHeldObjectServer;
            if (held == null) return null;
            var item = held.itemProperties;
            int key;
            // The hint needs a scrap item in the key map whose key the catalog contains. Anything
            // else gives null, including no local player, no held object or the option being off.
            if (item == null || !item.isScrap || !_keys.TryGetValue(item, out key) ||
                !catalog.Contains(key))
                return null;
            int mesh, material;
            LookReader.Read(held, out mesh, out material);
            return HeldHint.LabelFor(catalog, state, key, mesh, material);
        }

        private static void AnnounceComplete(StartOfRound round, MuseumState state)
        {
            // gameStats.daysSpent counts completed days, so the day being played is daysSpent + 1.
            int day = round.gameStats != null ? round.gameStats.daysSpent + 1 : 0;
            Plugin.Log.LogInfo($"Museu completo: {state.CollectedCount}/{state.Total}, dia {day}, " +
                $"{DateTime.Now:HH:mm:ss}");
            try { Completed?.Invoke(); }
            catch (Exception e) { ReportOnce("Falha ao avisar que o museu ficou completo", e); }
        }

        // One exception every frame would bury the whole log; every distinct message is still
        // reported, just not over and over.
        private static void ReportOnce(string what, Exception e)
        {
            string message = what + ": " + e;
            // The cap is checked first, so after 20 distinct messages nothing more is logged until
            // StartMatch clears the set.
            if (LoggedErrors.Count >= MaxErrorsPerMatch) return;
            if (!LoggedErrors.Add(message)) return;
            Plugin.Log.LogError(message);
        }
    }
}
