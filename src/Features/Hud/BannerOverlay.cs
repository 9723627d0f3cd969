using RentaVex.Core;
using HarmonyLib;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RentaVex.Features.Hud
{
    // Mostra no HUD o aviso de museu completo quando o último item é coletado,
    // com a contagem embaixo. Fica alguns segundos e some; com o config do
    // aviso desligado não desenha. O objeto não é destruído, só escondido.
    [HarmonyPatch]
    internal static class BannerOverlay
    {
        private const string BannerName = "QuadenexMuseumBanner";

        /// <summary>
        /// Seconds on the unscaled clock, so a paused or slowed game does not stretch or freeze the
        /// banner.
        /// </summary>
        private const float ShowSeconds = 8f;
        /// <summary>
        /// Cap on distinct errors logged per round; once reached, further errors stay silent until
        /// the round changes.
        /// </summary>
        private const int MaxErrorsPerMatch = 20;

        // Em fração do tamanho do parent do texto no HUD.
        private const float OffsetFraction = 0.20f;
        private const float WidthFraction = 0.40f;
        private const float HeightFraction = 0.20f;
        private const float FontFraction = 0.07f;
        private const float MinFontFraction = 0.03f;

        private static readonly Color BannerColor = new Color(1f, 0.82f, 0.29f, 1f);

        // A inscrição no evento de museu completo é feita no primeiro Update do HUD.
        private static bool _subscribed;

        // Partida vista por último; quando muda, os erros já logados são esquecidos.
        private static StartOfRound _seenRound;

        /// <summary>
        /// The banner is created once and then only hidden and shown; the round, message and hide
        /// time below decide whether it is drawn.
        /// </summary>
        private static TextMeshProUGUI _banner;
        private static StartOfRound _bannerRound;
        private static string _message;
        private static float _hideAt;
        private static bool _laidOut;
        private static Vector2 _layoutSize;

        private static readonly HashSet<string> LoggedErrors = new HashSet<string>(StringComparer.Ordinal);

        [HarmonyPatch(typeof(HUDManager), "Update")]
        [HarmonyPostfix]
        private static void AfterHudUpdate(HUDManager __instance)
        {
            // The postfix runs every HUD frame, so an exception here is caught and logged at most
            // once per round instead of breaking the HUD update.
            try
            {
                // Subscribing lazily here, guarded by the flag, keeps the handler from being added
                // more than once.
                if (!_subscribed)
                {
                    _subscribed = true;
                    MuseumTracker.Completed += OnCompleted;
                }
                Tick(__instance);
            }
            catch (Exception e)
            {
                ReportOnce("Falha ao mostrar o aviso de museu completo", e);
            }
        }

        private static void OnCompleted()
        {
            try
            {
                // With the banner config off at completion time, no message is stored, so
                // switching it on later shows nothing for this completion.
                if (!Plugin.Cfg.CompletionBanner.Value) return;

                var state = MuseumTracker.State;
                if (state == null) return;

                // The banner is bound to this round; Tick drops it if the round object changes.
                _bannerRound = StartOfRound.Instance;
                // Example: with 12 of 12 collected the second line reads "12/12".
                _message = Texts.BannerTitle(Plugin.Cfg.Lang) + "\n"
                    + state.CollectedCount + "/" + state.Total;
                _hideAt = Time.unscaledTime + ShowSeconds;
            }
            catch (Exception e)
            {
                ReportOnce("Falha ao preparar o aviso de museu completo", e);
            }
        }

        private static void Tick(HUDManager hud)
        {
            var round = StartOfRound.Instance;
            // Compared by reference, so a new round object, even a null one, resets the
            // logged-error set.
            if (!ReferenceEquals(round, _seenRound))
            {
                _seenRound = round;
                LoggedErrors.Clear();
            }

            // Fora de uma partida, numa partida diferente da do aviso ou depois do tempo, o
            // aviso é descartado.
            if (_message != null
                && (round == null || !ReferenceEquals(round, _bannerRound) || Time.unscaledTime >= _hideAt))
            {
                _message = null;
            }

            // Sem mensagem ou com o config desligado: o objeto fica (servindo de base
            // para o próximo aviso e reaparecendo sozinho ao religar o config).
            if (_message == null || !Plugin.Cfg.CompletionBanner.Value)
            {
                Hide();
                return;
            }

            // Creation can fail when the HUD template is not ready; the method then tries again on
            // the next frame.
            var banner = _banner != null ? _banner : CreateBanner(hud);
            if (banner == null) return;

            // Layout runs before the text is set, so sizes and fonts follow the current parent
            // size.
            Layout(banner);
            // The text is assigned only when it differs, which avoids a TextMeshPro mesh rebuild
            // every frame.
            if (!string.Equals(banner.text, _message, StringComparison.Ordinal)) banner.text = _message;

            if (!banner.gameObject.activeSelf)
            {
                // Ordering is redone on each reappearance, because the board may have been
                // recreated or moved in between.
                PlaceAboveBoard(banner);
                banner.gameObject.SetActive(true);
            }
        }

        private static void Hide()
        {
            if (_banner != null && _banner.gameObject.activeSelf) _banner.gameObject.SetActive(false);
        }

        private static TextMeshProUGUI CreateBanner(HUDManager hud)
        {
            // Reuses an object with the same name if one already exists under the HUD parent.
            var banner = BoardOverlay.FindOrCreateText(hud, BannerName);
            if (banner == null) return null;

            banner.alignment = TextAlignmentOptions.Center;
            banner.color = BannerColor;
            _banner = banner;
            // Forces Layout to run for the new object even if the parent size has not changed.
            _laidOut = false;
            PlaceAboveBoard(banner);
            return banner;
        }

        // Põe o aviso logo depois do quadro na ordem de desenho, quando os dois
        // têm o mesmo parent.
        private static void PlaceAboveBoard(TextMeshProUGUI banner)
        {
            var board = BoardOverlay.Board;
            if (board == null) return;

            var bannerTransform = banner.transform;
            var boardTransform = board.transform;
            // Sibling order only sets draw order between children of the same parent.
            if (!ReferenceEquals(bannerTransform.parent, boardTransform.parent)) return;

            int boardIndex = boardTransform.GetSiblingIndex();
            int bannerIndex = bannerTransform.GetSiblingIndex();
            if (bannerIndex == boardIndex + 1) return;

            // When the banner sits before the board, removing it shifts the board down one place,
            // so the board's old index becomes the slot right after it.
            bannerTransform.SetSiblingIndex(bannerIndex < boardIndex ? boardIndex : boardIndex + 1);
        }

        private static void Layout(TextMeshProUGUI banner)
        {
            var rect = banner.rectTransform.parent as RectTransform;
            if (rect == null) return;

            Vector2 size = rect.rect.size;
            // Layout is recomputed only on the first call or when the parent size changes.
            if (_laidOut && size == _layoutSize) return;

            _laidOut = true;
            _layoutSize = size;

            var transform = banner.rectTransform;
            Vector2 centered = new Vector2(0.5f, 0.5f);
            transform.anchorMin = centered;
            transform.anchorMax = centered;
            transform.pivot = centered;
            // Example: with a parent 1080 high, the center sits 216 units above the middle.
            transform.anchoredPosition = new Vector2(0f, size.y * OffsetFraction);
            transform.localScale = Vector3.one;
            // Clamped to at least 1 so a zero-sized parent never produces an empty rect.
            transform.sizeDelta = new Vector2(
                Mathf.Max(size.x * WidthFraction, 1f),
                Mathf.Max(size.y * HeightFraction, 1f));

            // Auto-size range; example: a height of 1080 gives fonts from 32.4 to 75.6.
            banner.fontSizeMin = size.y * MinFontFraction;
            banner.fontSizeMax = size.y * FontFraction;
            banner.fontSize = banner.fontSizeMax;
        }

        private static void ReportOnce(string what, Exception e)
        {
            string message = what + ": " + e;
            // The message includes the exception text, so only identical failures count as
            // duplicates.
            if (LoggedErrors.Count >= MaxErrorsPerMatch || !LoggedErrors.Add(message)) return;
            Plugin.Log.LogError(message);
        }
    }
}
