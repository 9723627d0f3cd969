// Stand-in for the game engine's UI and text classes (namespaces UnityEngine.UI and TMPro): a text
// only holds what it is given, nothing is drawn. What a player would see is its text while its
// GameObject is active.
using UnityEngine;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
    }
}

namespace TMPro
{
    public enum TextAlignmentOptions { Left, Center }

    public enum TextOverflowModes { Overflow }

    public static class ShaderUtilities
    {
        public static readonly int ID_FaceColor = 1;
    }

    public sealed class TMP_FontAsset : ScriptableObject
    {
    }

    public sealed class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text { get; set; }
        public TMP_FontAsset font { get; set; }
        public Material fontSharedMaterial { get; set; }
        public TextAlignmentOptions alignment { get; set; }
        public bool richText { get; set; }
        public bool enableWordWrapping { get; set; }
        public TextOverflowModes overflowMode { get; set; }
        public bool enableAutoSizing { get; set; }
        public float fontSize { get; set; }
        public float fontSizeMin { get; set; }
        public float fontSizeMax { get; set; }
    }
}
