/*
 * Draws the museum board as a TextMeshPro text on the HUD, driven by a postfix on
 * HUDManager.Update every frame. Tick hides the text when there is no match, no local player, no
 * tracker data, or the rules say so. Otherwise it creates the text once. It redoes the layout only
 * when the parent size or scale changes, and rebuilds the string only when tracker version, page
 * or mode changed. A new StartOfRound instance resets visibility, page and the logged errors. The
 * completion banner reuses FindOrCreateText and Board.
 */
using RentaVex.Core;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;

namespace RentaVex.Features.Hud
{
    [HarmonyPatch]
    internal static class BoardOverlay
    {
        private const string BoardName = "QuadenexMuseumBoard";

        /// <summary>
        /// Once 20 distinct messages are logged in a match, later ones are dropped until the next
        /// match clears the set.
        /// </summary>
        private const int MaxErrorsPerMatch = 20;

        // Margem, fonte e altura da caixa do texto, em fração do tamanho do
        // parent do texto no HUD.
        private const float MarginFraction = 0.0125f;
        /// <summary>
        /// With a parent 1080 units tall, the font ranges from 12.96 to 23.76 and the box is at
        /// most 669.6 high.
        /// </summary>
        private const float FontFraction = 0.022f;
        private const float MinFontFraction = 0.012f;
        private const float BoxHeightFraction = 0.62f;

        /// <summary>
        /// Hex colors placed inside rich-text color tags for the header and the hint.
        /// </summary>
        private const string HeaderColor = "#FFD24A";
        private const string HintColor = "#5CFF5C";

        // Partida atual; uma partida nova volta visibilidade e página ao padrão.
        private static StartOfRound _round;

        /// <summary>
        /// The checks use Unity's overloaded null comparison, so a destroyed object counts as
        /// missing and is created again.
        /// </summary>
        private static TextMeshProUGUI _board;

        /// <summary>
        /// The toggle key flips _visible. Each page press increments _page with no bound, and
        /// BuildPage wraps it at the next rebuild.
        /// </summary>
        private static bool _visible;
        private static int _page;

        /// <summary>
        /// These record the inputs of the last rebuild; Tick compares against them to avoid
        /// rebuilding the string every frame.
        /// </summary>
        private static bool _built;
        private static int _builtVersion;
        private static int _builtPage;
        private static BoardMode _builtMode;

        /// <summary>
        /// These record the inputs of the last layout, so Layout can return early when nothing
        /// changed.
        /// </summary>
        private static bool _laidOut;
        private static Vector2 _layoutSize;
        private static float _layoutScale;

        // Material própria por nome de texto, clonada da do template e refeita
        // quando a Material do template muda.
        private static readonly Dictionary<string, (Material Template, Material Own)> OwnMaterials
            = new Dictionary<string, (Material, Material)>(StringComparer.Ordinal);

        // Erros já logados nesta partida, para não repetir o mesmo a cada frame.
        private static readonly HashSet<string> LoggedErrors = new HashSet<string>(StringComparer.Ordinal);

        /// <summary>
        /// Reused across rebuilds to avoid new allocations; only Rebuild touches it.
        /// </summary>
        private static readonly StringBuilder Builder = new StringBuilder();

        /// <summary>
        /// Exposed so the completion banner can place itself right after the board among the
        /// siblings.
        /// </summary>
        internal static TextMeshProUGUI Board => _board;

        [HarmonyPatch(typeof(HUDManager), "Update")]
        [HarmonyPostfix]
        private static void AfterHudUpdate(HUDManager __instance)
        {
            // Catching here keeps a board failure out of the game's HUD update; ReportOnce logs
            // each distinct message once per match.
            try
            {
                Tick(__instance);
            }
            catch (Exception e)
            {
                ReportOnce("Falha ao mostrar o quadro do museu", e);
            }
        }

        private static void Tick(HUDManager hud)
        {
            var round = StartOfRound.Instance;
            if (round == null) // lobby/menus: sem partida não tem museu
            {
                Hide();
                return;
            }

            // Compared by reference: a different StartOfRound object means a new match.
            if (!ReferenceEquals(round, _round)) StartMatch(round);

            // If GameNetworkManager or the local player is not available yet, the board is hidden
            // for this frame.
            var localPlayer = GameNetworkManager.Instance != null ? GameNetworkManager.Instance.localPlayerController : null;
            if (localPlayer == null)
            {
                Hide();
                return;
            }

            // Special menus and the open quick menu both count as a menu, and the same flag feeds
            // both rules.
            bool menuOpen = localPlayer.inSpecialMenu
                || (localPlayer.quickMenuManager != null && localPlayer.quickMenuManager.isMenuOpen);

            // Keys are read before any hide check, so the toggle key can bring back a hidden
            // board.
            if (BoardRules.KeysEnabled(localPlayer.isTypingChat, localPlayer.inTerminalMenu, menuOpen)) ReadKeys();

            var catalog = MuseumTracker.Catalog;
            var state = MuseumTracker.State;
            // If the tracker has no catalog or state yet, the board is hidden just as when the
            // rules say not to show it.
            if (catalog == null || state == null || !BoardRules.ShouldShowBoard(_visible, localPlayer.inTerminalMenu, menuOpen))
            {
                Hide();
                return;
            }

            // The text is created on the first frame it must be shown. If the HUD lacks a
            // container, template or font, nothing is drawn and creation is tried again next
            // frame.
            var board = _board != null ? _board : CreateBoard(hud);
            if (board == null) return;

            // Runs every frame but returns early unless the parent size or scale changed.
            Layout(board);

            var mode = Plugin.Cfg.BoardModeOption.Value;
            // The string is rebuilt only when one of its inputs changed: tracker version,
            // requested page or board mode.
            if (!_built || _builtVersion != MuseumTracker.Version || _builtPage != _page || _builtMode != mode)
            {
                Rebuild(board, catalog, state, mode);
            }

            // The activeSelf check avoids calling SetActive every frame.
            if (!board.gameObject.activeSelf) board.gameObject.SetActive(true);
        }

        private static void StartMatch(StartOfRound round)
        {
            _round = round;
            // Errors seen in the previous match can be logged again in this one.
            LoggedErrors.Clear();

            // Cada partida nova começa com a visibilidade do config e na primeira página.
            _visible = Plugin.Cfg.ShowBoard.Value;
            _page = 0;
            // Setting this to false forces a rebuild at the reset page.
            _built = false;
        }

        private static void ReadKeys()
        {
            var cfg = Plugin.Cfg;
            // Toggling also clears the built flag, so showing the board again rebuilds it from
            // current data.
            if (BoardKeys.WasPressed(cfg.ToggleKey.Value))
            {
                _visible = !_visible;
                _built = false;
            }

            // There is no wrap here. For example, with 3 pages, a press on page 2 gives 3;
            // BuildPage turns that into 0, and Rebuild stores 0 back.
            if (BoardKeys.WasPressed(cfg.PageKey.Value)) _page++;
        }

        private static void Hide()
        {
            // Only deactivates the object; it and its material stay for reuse.
            if (_board != null && _board.gameObject.activeSelf) _board.gameObject.SetActive(false);
        }

        private static TextMeshProUGUI CreateBoard(HUDManager hud)
        {
            var board = FindOrCreateText(hud, BoardName);
            if (board == null) return null;

            board.alignment = TextAlignmentOptions.Left;
            _board = board;
            // A newly created or found text gets fresh content and layout on its first shown
            // frame.
            _built = false;
            _laidOut = false;

            // Logs the parent size and font each time the board text is created, to help diagnose
            // HUD placement.
            if (board.rectTransform.parent is RectTransform parent)
            {
                Vector2 size = parent.rect.size;
                Plugin.Log.LogInfo($"Quadro do museu no HUD: dentro de {parent.name} ({size.x:0}x{size.y:0}), "
                    + $"fonte {(board.font != null ? board.font.name : "nenhuma")}");
            }
            return board;
        }

        // Cria (ou reaproveita pelo nome) um texto no mesmo parent do
        // HUDContainer, logo depois dele na ordem de desenho, com a fonte do
        // weightCounter.
        internal static TextMeshProUGUI FindOrCreateText(HUDManager hud, string name)
        {
            // The weightCounter supplies the font and the base color. Without the container, the
            // template or its font, the method returns null.
            var container = hud.HUDContainer;
            var template = hud.weightCounter;
            if (container == null || template == null || template.font == null) return null;
            // The text goes under the container's parent, not inside the container.
            if (!(container.transform.parent is RectTransform parent)) return null;

            // An object with this name already under the parent is reused if it has a
            // TextMeshProUGUI, so repeated calls don't stack duplicates. Its material and color
            // are refreshed.
            var existing = parent.Find(name);
            if (existing != null)
            {
                var found = existing.GetComponent<TextMeshProUGUI>();
                if (found != null)
                {
                    UseOwnMaterial(found, template, name);
                    return found;
                }
            }

            // Takes the container's layer, so the same layer rules apply to it.
            var go = new GameObject(name, typeof(RectTransform)) { layer = container.layer };
            var rect = (RectTransform)go.transform;
            rect.SetParent(parent, false);
            // Placed right after the container among the siblings, so it draws on top of it.
            rect.SetSiblingIndex(container.transform.GetSiblingIndex() + 1);

            var text = go.AddComponent<TextMeshProUGUI>();
            text.font = template.font;
            UseOwnMaterial(text, template, name);
            text.richText = true;
            // Text does not wrap, may overflow the box, auto-sizes between the font bounds Layout
            // sets, and ignores pointer raycasts.
            text.enableWordWrapping = false;
            text.overflowMode = TextOverflowModes.Overflow;
            text.raycastTarget = false;
            text.enableAutoSizing = true;
            return text;
        }

        // A cor do texto é a do template vezes a cor de face da Material dele,
        // opaca; a Material própria é um clone da do template com a face branca,
        // refeito quando a Material do template muda.
        private static void UseOwnMaterial(TextMeshProUGUI text, TextMeshProUGUI template, string name)
        {
            // Example: template color (1, 1, 1, 0.5) times face color (1, 0.8, 0.2, 1) gives (1,
            // 0.8, 0.2, 0.5), and the alpha is then forced to 1.
            int faceColorId = ShaderUtilities.ID_FaceColor;
            var templateMaterial = template.fontSharedMaterial;
            var templateFace = templateMaterial != null && templateMaterial.HasProperty(faceColorId)
                ? templateMaterial.GetColor(faceColorId) : Color.white;
            var color = template.color * templateFace;
            color.a = 1f;
            text.color = color;

            // Without a template material, only the color is applied.
            if (templateMaterial == null) return;

            // The cache is keyed by text name. A missing entry, a destroyed clone or a different
            // template material leads to a new clone.
            if (!OwnMaterials.TryGetValue(name, out var own)
                || own.Own == null || !ReferenceEquals(own.Template, templateMaterial))
            {
                // The stale clone is destroyed, so clones do not pile up when the template
                // material changes.
                if (own.Own != null) UnityEngine.Object.Destroy(own.Own);
                var material = new Material(templateMaterial) { name = templateMaterial.name + " (" + name + ")" };
                // This keeps Resources.UnloadUnusedAssets from unloading the clone while it is
                // cached.
                material.hideFlags = HideFlags.DontUnloadUnusedAsset;
                // A white face leaves the final color to text.color, which already includes the
                // template's face color, so that color is applied only once.
                if (material.HasProperty(faceColorId)) material.SetColor(faceColorId, Color.white);
                own = (templateMaterial, material);
                OwnMaterials[name] = own;
            }

            text.fontSharedMaterial = own.Own;
        }

        private static void Layout(TextMeshProUGUI board)
        {
            if (!(board.rectTransform.parent is RectTransform parent)) return;

            Vector2 size = parent.rect.size;
            // The configured percentage is clamped and turned into a factor: 150 gives 1.5, and 30
            // becomes 0.5.
            float scale = Mathf.Clamp(Plugin.Cfg.BoardScalePercent.Value, 50, 200) / 100f;
            // Approximately keeps tiny float differences in the scale from triggering a new
            // layout.
            if (_laidOut && size == _layoutSize && Mathf.Approximately(scale, _layoutScale)) return;

            _laidOut = true;
            _layoutSize = size;
            _layoutScale = scale;

            float margin = size.x * MarginFraction;
            var transform = board.rectTransform;
            // Anchor and pivot sit at the left middle, so the box is vertically centered, one
            // margin in from the left edge.
            transform.anchorMin = new Vector2(0f, 0.5f);
            transform.anchorMax = new Vector2(0f, 0.5f);
            transform.pivot = new Vector2(0f, 0.5f);
            transform.anchoredPosition = new Vector2(margin, 0f);
            transform.localScale = new Vector3(scale, scale, 1f);

            // Caixa em unidades sem escala: largura até um terço do parent e, com a
            // escala, até a metade dele; altura pela fração da caixa, limitada pela
            // altura do parent menos as margens.
            float width = Mathf.Min(size.x / 3f - margin, (size.x / 2f - 2f * margin) / scale);
            float height = Mathf.Min(size.y * BoxHeightFraction, (size.y - 2f * margin) / scale);
            // A minimum of 1 keeps a tiny or zero-size parent from producing a negative box.
            transform.sizeDelta = new Vector2(Mathf.Max(width, 1f), Mathf.Max(height, 1f));

            // Font bounds are in unscaled units, so localScale scales the text together with the
            // box.
            board.fontSizeMin = size.y * MinFontFraction;
            board.fontSizeMax = size.y * FontFraction;
            board.fontSize = board.fontSizeMax;
        }

        private static void Rebuild(TextMeshProUGUI board, MuseumCatalog catalog, MuseumState state, BoardMode mode)
        {
            // Records the inputs first, so later frames with the same inputs skip the rebuild.
            _built = true;
            _builtVersion = MuseumTracker.Version;
            _builtPage = _page;
            _builtMode = mode;

            // A página é normalizada pelo BuildPage: com o total mudando, a página
            // salva pode não existir mais.
            var page = BoardText.BuildPage(catalog, state, mode, Plugin.Cfg.Lang, _page, MuseumTracker.HeldLabel);
            _page = page.PageIndex;
            // Recorded again after wrapping. Left at the unwrapped value, it would differ from
            // _page and force a rebuild every frame.
            _builtPage = _page;

            Builder.Clear();
            // The header comes first in its color, then the optional hint, the page lines and the
            // footer, one per line.
            Builder.Append("<color=").Append(HeaderColor).Append('>').Append(page.Header).Append("</color>");
            if (page.Hint != null) Builder.Append('\n').Append("<color=").Append(HintColor).Append('>').Append(Plain(page.Hint)).Append("</color>");
            foreach (string line in page.Lines) Builder.Append('\n').Append(Plain(line));
            if (page.Footer != null) Builder.Append('\n').Append(page.Footer);
            board.text = Builder.ToString();
        }

        // Nomes com "<" não podem virar tag de rich text.
        private static string Plain(string text) => text.IndexOf('<') >= 0
            ? text.Replace("<", "<noparse><</noparse>")
            : text;

        private static void ReportOnce(string what, Exception e)
        {
            string message = what + ": " + e;
            // Once 20 messages are stored, new ones are skipped. Add returns false for a repeat,
            // so each exact message, including its stack trace, is logged once per match.
            if (LoggedErrors.Count >= MaxErrorsPerMatch || !LoggedErrors.Add(message)) return;
            Plugin.Log.LogError(message);
        }
    }
}
