using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace RentaVex.Features
{
    // Every item object runs GrabbableObject.Start, so its postfix registers each item as it
    // comes into the scene.
    [HarmonyPatch]
    internal static class ItemRegistry
    {
        private static readonly HashSet<GrabbableObject> Objects = new HashSet<GrabbableObject>();
        /// <summary>
        /// Unity overloads == so that destroyed objects compare equal to null; the predicate relies
        /// on that.
        /// </summary>
        private static readonly Predicate<GrabbableObject> IsDestroyed =
            obj => obj == null;

        private static StartOfRound _round;

        public static int Count { get { return Objects.Count; } }

        [HarmonyPatch(typeof(GrabbableObject), "Start")]
        [HarmonyPostfix]
        private static void AfterStart(GrabbableObject __instance)
        {
            try { Add(__instance); }
            catch (Exception e) { Plugin.Log.LogError($"Falha ao registrar um item: {e}"); }
        }

        public static void StartMatch(StartOfRound round)
        {
            UseRound(round);
            // The sweep finds items that started before this plugin's postfix could see them.
            Sweep();
        }

        // Picks up the items that already exist in the scene. FindObjectsOfType only sees
        // active objects.
        public static void Sweep()
        {
            var live = UnityEngine.Object.FindObjectsOfType<GrabbableObject>();
            for (int i = 0; i < live.Length; i++) Add(live[i]);
        }

        public static void Clear()
        {
            Objects.Clear();
        }

        // Copies the live items into a caller-owned buffer, dropping destroyed entries.
        public static void CopyLiveTo(List<GrabbableObject> buffer)
        {
            // Destroyed objects are pruned here, since nothing removes an item from the set when
            // it is destroyed.
            Objects.RemoveWhere(IsDestroyed);
            buffer.Clear();
            buffer.AddRange(Objects);
        }

        private static void Add(GrabbableObject obj)
        {
            if (obj == null) return;
            // Any item seen under a new round object first wipes the old round's entries, so items
            // never carry over from one match to the next.
            UseRound(StartOfRound.Instance);
            Objects.Add(obj);
        }

        // StartMatch normally does this first; this covers items that start before it runs.
        private static void UseRound(StartOfRound round)
        {
            // This compares references, because a new match brings a new round object.
            if (object.ReferenceEquals(round, _round)) return;
            Clear();
            _round = round;
        }
    }
}
