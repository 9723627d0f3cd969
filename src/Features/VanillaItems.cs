using HarmonyLib;
using System;
using System.Collections.Generic;

namespace RentaVex.Features
{
    // Guarda o nome dos itens da lista do jogo no primeiro Awake do
    // StartOfRound, antes dos outros patches: é esse instantâneo que diz o que
    // é do jogo e o que foi acrescentado por mod.
    [HarmonyPatch]
    internal static class VanillaItems
    {
        /// <summary>
        /// This is null until a capture succeeds; an empty set is treated the same as null.
        /// </summary>
        private static HashSet<string> _names;
        private static bool _captureTried;
        private static bool _warned;

        [HarmonyPatch(typeof(StartOfRound), "Awake")]
        [HarmonyPrefix]
        [HarmonyPriority(Priority.First)] // antes do que quer que seja que acrescente item à lista
        private static void BeforeRoundAwake(StartOfRound __instance)
        {
            try
            {
                // Only the first Awake counts; later rounds keep the first snapshot, even if the
                // capture failed.
                if (_captureTried) return;
                _captureTried = true;
                Capture(__instance);
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Falha ao guardar a lista de itens do jogo: " + e);
            }
        }

        private static void Capture(StartOfRound round)
        {
            // A missing list leaves _names null, so IsVanilla then treats every item as from the
            // game.
            var list = round.allItemsList != null ? round.allItemsList.itemsList : null;
            if (list == null)
            {
                Plugin.Log.LogWarning("A lista de itens do jogo não estava disponível no começo; todos os itens vão contar como do jogo");
                return;
            }

            var names = new HashSet<string>(StringComparer.Ordinal);
            foreach (var item in list)
            {
                // Names are compared ordinally, and duplicate names collapse into one entry.
                if (item != null) names.Add(item.name);
            }

            _names = names;
            Plugin.Log.LogInfo($"Itens do jogo guardados: {names.Count} (o que outros mods acrescentarem depois conta como item de mod)");
        }

        // Sem o instantâneo, todo item conta como do jogo: logamos o aviso uma
        // vez pra ficar claro o porquê.
        public static bool IsVanilla(Item item)
        {
            var names = _names;
            // The warning is logged only once per session, no matter how often this fallback is
            // hit.
            if (names == null || names.Count == 0)
            {
                if (!_warned)
                {
                    _warned = true;
                    Plugin.Log.LogWarning("Não deu para saber quais itens são do jogo; todos os itens vão contar como do jogo");
                }
                return true;
            }
            return names.Contains(item.name);
        }
    }
}
