// Stand-in for Unity's immediate-mode GUI (UnityEngine): controls that answer clicks and typed
// keys, and in the Repaint pass record what they drew into Engine.Drawn, the stand-in's screen.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum EventType { MouseDown, MouseUp, MouseMove, MouseDrag, KeyDown, Repaint, Used }
    public enum FocusType { Passive, Keyboard }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum TextClipping { Overflow, Clip }

    public sealed class ExitGUIException : Exception { }

    public sealed class Event
    {
        public static Event current { get; internal set; }
        public EventType type;
        public int button;
        public bool shift, control, command;
        public KeyCode keyCode;
        public char character;
        // Top-left screen point; mousePosition reads it through the GUI matrix.
        internal Vector2 Point;

        public Vector2 mousePosition => GUI.matrix.Inverse(Point);
        public EventType GetTypeForControl(int controlId) => type;
        public void Use() => type = EventType.Used;
    }

    public static class GUIUtility
    {
        internal static int NextId;
        public static int hotControl, keyboardControl;

        // The same calls in the same order give the same ids in every pass.
        public static int GetControlID(FocusType focus) => ++NextId;
    }

    public sealed class GUIStyleState
    {
        public Color textColor;
        public Texture2D background;
    }

    public sealed class GUIStyle
    {
        public static GUIStyle none => new GUIStyle();
        public GUIStyleState normal = new GUIStyleState();
        public RectOffset padding = new RectOffset(), margin = new RectOffset(), border = new RectOffset();
        public int fontSize;
        public TextAnchor alignment;
        public bool richText, wordWrap;
        public TextClipping clipping;

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
            padding = other.padding; margin = other.margin; border = other.border;
            fontSize = other.fontSize; alignment = other.alignment; richText = other.richText;
            wordWrap = other.wordWrap; clipping = other.clipping;
        }
    }

    public sealed class GUISkin
    {
        public GUIStyle box = new GUIStyle(), button = new GUIStyle(), label = new GUIStyle();
        public GUIStyle textField = new GUIStyle { padding = new RectOffset(3, 3, 3, 3) };
    }

    public sealed class GUIContent
    {
        public static GUIContent none => new GUIContent("");
        public string text;
        public Texture image;
        public GUIContent(string text) { this.text = text; }
        public GUIContent(Texture image) { this.image = image; }
    }

    public static class GUI
    {
        static readonly Dictionary<int, string> Names = new Dictionary<int, string>();
        static string _nextName;
        // The focused field's caret and the other end of its selection.
        static int _caret, _select;

        public static GUISkin skin { get; } = new GUISkin();
        public static Matrix4x4 matrix = Matrix4x4.identity;
        public static Color color = Color.white;
        public static bool enabled = true;

        /// <summary>
        /// Label and Box ignore the style here: Unity lays out and paints the text with it, while
        /// this stub only records the rect and the text.
        /// </summary>
        public static void Label(Rect rect, string text, GUIStyle style) => Engine.Record("label", rect, text);
        public static void Box(Rect rect, GUIContent content, GUIStyle style) => Engine.Record("box", rect, content.text);

        // The plain white fills and outlines aren't worth listing; pictures are.
        public static void DrawTexture(Rect rect, Texture image)
        {
            if (image != Texture2D.whiteTexture) Engine.Record("texture", rect, image.name);
        }

        public static bool Button(Rect rect, string text, GUIStyle style) => Button(rect, new GUIContent(text), style);
        public static bool Button(Rect rect, GUIContent content, GUIStyle style) => Pressed(rect, "button", content);
        public static bool Toggle(Rect rect, bool value, string text, GUIStyle style) => Toggle(rect, value, new GUIContent(text), style);
        public static bool Toggle(Rect rect, bool value, GUIContent content, GUIStyle style) =>
            Pressed(rect, value ? "toggle on" : "toggle off", content) ? !value : value;

        // A left press inside the rect, while the GUI is enabled.
        static bool Pressed(Rect rect, string kind, GUIContent content)
        {
            GUIUtility.GetControlID(FocusType.Passive);
            Event e = Event.current;
            // This reports the click on the left MouseDown itself. Unity's GUI.Button and
            // GUI.Toggle instead take the hot control on the press and report it on the MouseUp
            // inside the rect.
            if (e.type == EventType.MouseDown && e.button == 0 && enabled && rect.Contains(e.mousePosition))
            {
                e.Use();
                return true;
            }
            Engine.Record(kind, rect, content.text ?? content.image?.name);
            return false;
        }

        // Every character is drawn half the font size wide, which places the caret under a click.
        public static string TextField(Rect rect, string text, int maxLength, GUIStyle style)
        {
            int id = GUIUtility.GetControlID(FocusType.Keyboard);
            if (_nextName != null) { Names[id] = _nextName; _nextName = null; }
            text = text ?? "";
            Event e = Event.current;
            float charWidth = (style.fontSize > 0 ? style.fontSize : 13) / 2f;
            int At(Vector2 p) => Mathf.Clamp(Mathf.RoundToInt((p.x - rect.x - style.padding.left) / charWidth), 0, text.Length);
            bool focused = GUIUtility.keyboardControl == id;
            int from = Math.Min(Math.Min(_caret, _select), text.Length), to = Math.Min(Math.Max(_caret, _select), text.Length);
            switch (e.type)
            {
                case EventType.MouseDown:
                    if (e.button != 0 || !enabled || !rect.Contains(e.mousePosition)) break;
                    GUIUtility.keyboardControl = GUIUtility.hotControl = id;
                    _caret = _select = At(e.mousePosition);
                    e.Use();
                    break;
                case EventType.MouseDrag:
                    if (GUIUtility.hotControl != id) break;
                    _caret = At(e.mousePosition);
                    e.Use();
                    break;
                case EventType.MouseUp:
                    if (GUIUtility.hotControl != id) break;
                    GUIUtility.hotControl = 0;
                    e.Use();
                    break;
                // This stub handles only Backspace and printable characters. Unity's text field
                // also moves the caret with the arrows, Home and End, deletes with Delete, and
                // takes copy, cut, paste and select-all.
                case EventType.KeyDown:
                    if (!focused || !enabled) break;
                    if (e.keyCode == KeyCode.Backspace)
                    {
                        if (from == to && from > 0) from--;
                        text = text.Remove(from, to - from);
                        _caret = _select = from;
                        e.Use();
                    }
                    else if (e.character != '\0' && !char.IsControl(e.character))
                    {
                        string rest = text.Remove(from, to - from);
                        // Text that is already longer than maxLength passes through untouched
                        // here, and only new letters are refused; Unity's GUI.TextField cuts such
                        // text down to maxLength.
                        if (rest.Length < maxLength) { text = rest.Insert(from, e.character.ToString()); _caret = _select = from + 1; }
                        e.Use();
                    }
                    break;
            }
            Engine.Record(focused ? "field focused" : "field", rect, text);
            return text;
        }

        public static void SetNextControlName(string name) => _nextName = name;
        public static string GetNameOfFocusedControl() => Names.TryGetValue(GUIUtility.keyboardControl, out string name) ? name : "";
    }
}
