// Stand-ins for Unity's uGUI (UnityEngine.UI) and TextMeshPro (TMPro): the components the mod
// builds its overlays from. Nothing is rendered; texts measure themselves plainly.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace UnityEngine.UI
{
    public sealed class Image : MonoBehaviour
    {
        public enum Type { Simple, Sliced }
        public Color color = Color.white;
        public Sprite sprite;
        public Type type;
        public bool raycastTarget = true;
    }

    public sealed class GraphicRaycaster : MonoBehaviour { }

    public sealed class CanvasScaler : MonoBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }
        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution;
        public ScreenMatchMode screenMatchMode;
        public float matchWidthOrHeight;
    }
}

namespace TMPro
{
    public enum TextAlignmentOptions { Left, Center, Right }
    public enum TextWrappingModes { NoWrap, Normal }
    public enum TextOverflowModes { Overflow, Ellipsis }

    public sealed class TMP_FontAsset : UnityEngine.Object
    {
        public TMP_FontAsset(string name) { this.name = name; }
    }

    public class TMP_Text : MonoBehaviour
    {
        public string text = "";
        public TMP_FontAsset font;
        public float fontSize = 36;
        public Color color = Color.white;
        public bool richText = true, raycastTarget = true;
        public TextAlignmentOptions alignment;
        public TextWrappingModes textWrappingMode;
        public TextOverflowModes overflowMode;

        // Each visible character half the font size wide, each line 1.2 font sizes high.
        public Vector2 GetPreferredValues(string value)
        {
            // Every span in angle brackets is dropped as a tag, and font, wrapping and overflow
            // are ignored, unlike TextMeshPro, whose measure comes from the font's glyph metrics.
            string[] lines = (richText ? Regex.Replace(value ?? "", "<[^<>]*>", "") : value ?? "").Split('\n');
            return new Vector2(lines.Max(l => l.Length) * fontSize / 2, lines.Length * fontSize * 1.2f);
        }
    }

    public sealed class TextMeshProUGUI : TMP_Text { }

    public sealed class TMP_InputField : MonoBehaviour
    {
        public string text = "";
        public int characterLimit;
        public TMP_FontAsset fontAsset;
    }
}
