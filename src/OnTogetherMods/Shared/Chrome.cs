using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace OnTogetherMods.Shared
{
    internal sealed class IconBarHost : MonoBehaviour
    {
        private void OnGUI()
        {
            IconBar.HostGUI(gameObject);
        }

        private void OnDestroy()
        {
            IconBar.HostDestroyed();
        }
    }

    // A screen-space overlay that catches clicks over our own windows. The root stays disabled until there is something to block.
    internal sealed class ClickBlocker
    {
        private readonly GameObject _root;
        private readonly RectTransform _area;

        public ClickBlocker(string name)
        {
            _root = new GameObject(name);
            UnityEngine.Object.DontDestroyOnLoad(_root);
            Canvas canvas = _root.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // 32767 is the highest sorting order a canvas takes, so this sits above every other
            // canvas, the TextBox canvas at 32766 included.
            canvas.sortingOrder = 32767;
            _root.AddComponent<GraphicRaycaster>();

            GameObject area = new GameObject("Area", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            area.transform.SetParent(_root.transform, false);
            area.GetComponent<Image>().color = Color.clear;
            _area = (RectTransform)area.transform;
            // With all anchors and the pivot at the bottom-left corner, anchoredPosition is a
            // plain offset. This canvas has no CanvasScaler, so one unit is one screen pixel.
            _area.anchorMin = Vector2.zero;
            _area.anchorMax = Vector2.zero;
            _area.pivot = Vector2.zero;
            _root.SetActive(false);
        }

        public void Update(bool shown, Rect screenRect)
        {
            // Unity's null check also catches a root that Destroy has already removed.
            if (_root == null)
                return;
            if (shown)
            {
                // Screen rects are top-down; the canvas is bottom-up.
                _area.anchoredPosition = new Vector2(screenRect.x, Screen.height - screenRect.yMax);
                _area.sizeDelta = screenRect.size;
            }
            // Only flip the flag when it changes.
            if (_root.activeSelf != shown)
                _root.SetActive(shown);
        }

        public void Destroy()
        {
            if (_root != null)
                UnityEngine.Object.Destroy(_root);
        }

        public static bool MouseIn(Rect screenRect)
        {
            // Input.mousePosition counts up from the bottom; flipping it puts it in the same
            // top-down space as the rect.
            Vector3 mouse = Input.mousePosition;
            return screenRect.Contains(new Vector2(mouse.x, Screen.height - mouse.y));
        }
    }

    // One shared screen-space TextMeshPro box: dark background, plain white text. Used for tooltips and for the
    // one-line keycap hints.
    internal sealed class TextBox
    {
        public const float FontSize = 18f;
        private static readonly RectOffset Padding = new RectOffset(12, 12, 10, 10);
        private static Sprite _boxSprite;
        private static bool _lookedForBox;
        private readonly string _name;
        private readonly TextAlignmentOptions _alignment;
        private GameObject _root;
        private RectTransform _box;
        private TextMeshProUGUI _text;
        private string _measured;
        private TMP_FontAsset _measuredFont;
        private Vector2 _measuredSize;
        /// <summary>
        /// Far enough back that the first LateUpdate finds nothing drawn and keeps the box hidden.
        /// </summary>
        private int _drawnFrame = -100;

        public TextBox(string name, TextAlignmentOptions alignment)
        {
            _name = name;
            _alignment = alignment;
        }

        public TMP_FontAsset Font { get; set; }

        // Same box Draw will be given: text plus the padding, rounded up so the content never sits on a sub-pixel edge.
        public Vector2 Measure(string text)
        {
            Prepare();
            // Re-measure only when the text or the font changed, since a font swap alters the size
            // of the same string.
            if (text != _measured || _text.font != _measuredFont)
            {
                Vector2 preferred = _text.GetPreferredValues(text);
                // Example: a preferred size of 101.3 by 21.6 becomes 102 + 24 by 22 + 20, that is
                // 126 by 42.
                _measuredSize = new Vector2(Mathf.Ceil(preferred.x) + Padding.horizontal, Mathf.Ceil(preferred.y) + Padding.vertical);
                _measured = text;
                _measuredFont = _text.font;
            }
            return _measuredSize;
        }

        // Call this every frame the box should show; it goes away on its own the first frame it stops.
        public void Draw(Rect rect, string text)
        {
            Prepare();
            if (_text.text != text)
                _text.text = text;
            // The box is anchored top-left and canvas y grows upward, so a top-down y goes in
            // negated. Units are those of the scaled canvas.
            _box.anchoredPosition = new Vector2(rect.x, -rect.y);
            _box.sizeDelta = rect.size;
            _drawnFrame = Time.frameCount;
        }

        public void LateUpdate()
        {
            if (_root == null)
                return;
            // OnGUI runs after LateUpdate, so a Draw from last frame's OnGUI is one frame old
            // here. Allowing a gap of one keeps the box from flickering, and hidden panels hide it
            // too.
            bool visible = Time.frameCount - _drawnFrame <= 1 && !PanelStack.Hidden;
            if (_root.activeSelf != visible)
                _root.SetActive(visible);
        }

        public void Destroy()
        {
            if (_root != null)
                UnityEngine.Object.Destroy(_root);
        }

        private void Prepare()
        {
            if (_root == null)
                Build();
            // An explicit Font wins; otherwise the game's name-label font is used, once one can be
            // found.
            TMP_FontAsset font = Font != null ? Font : PlayerNames.NameTagFont();
            if (font != null && _text.font != font)
                _text.font = font;
            // Build() leaves the root disabled; activate it so the text can be measured.
            if (!_root.activeSelf && !PanelStack.Hidden)
                _root.SetActive(true);
        }

        private void Build()
        {
            _root = new GameObject("OnTogetherMods " + _name);
            UnityEngine.Object.DontDestroyOnLoad(_root);
            Canvas canvas = _root.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // One below ClickBlocker's canvas, so a blocker area is drawn over a tooltip.
            canvas.sortingOrder = 32766;
            CanvasScaler scaler = _root.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            // Matching height only means canvas units scale with screen height against a 1080
            // reference, so text keeps its size relative to screen height.
            scaler.matchWidthOrHeight = 1f;

            GameObject box = new GameObject("Box", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            box.transform.SetParent(_root.transform, false);
            _box = (RectTransform)box.transform;
            _box.anchorMin = _box.anchorMax = _box.pivot = new Vector2(0, 1); // top-left, so mouse coordinates map straight across
            Image image = box.GetComponent<Image>();
            // Neither the box nor the text takes raycasts, so a tooltip under the pointer never
            // swallows clicks meant for what lies beneath it.
            image.raycastTarget = false;
            Sprite sprite = BoxSprite();
            if (sprite != null)
            {
                image.sprite = sprite;
                image.type = Image.Type.Sliced; // 9-sliced, so it keeps its corners at whatever size the text needs
            }
            else
            {
                image.color = new Color(0f, 0f, 0f, 0.65f);
            }

            GameObject text = new GameObject("Text", typeof(RectTransform), typeof(CanvasRenderer));
            text.transform.SetParent(box.transform, false);
            RectTransform textRect = (RectTransform)text.transform;
            textRect.anchorMin = Vector2.zero;
            textRect.anchorMax = Vector2.one;
            textRect.offsetMin = new Vector2(Padding.left, Padding.bottom);
            textRect.offsetMax = new Vector2(-Padding.right, -Padding.top);
            _text = text.AddComponent<TextMeshProUGUI>();
            _text.raycastTarget = false;
            _text.richText = true;
            _text.fontSize = FontSize;
            _text.color = Color.white;
            _text.alignment = _alignment;
            _text.textWrappingMode = TextWrappingModes.NoWrap;
            _text.overflowMode = TextOverflowModes.Overflow; // horizontal overflow is allowed, so the box just grows to the text
            _root.SetActive(false);
        }

        // The IMGUI skin's box background, turned once into a 9-sliced sprite using the skin's own border.
        private static Sprite BoxSprite()
        {
            if (!_lookedForBox)
            {
                // Set before the lookup, so a skin without a background is tried once rather than
                // on every call.
                _lookedForBox = true;
                GUIStyle box = GUI.skin.box;
                Texture2D source = box.normal.background;
                if (source != null)
                {
                    RectOffset border = box.border;
                    // Sprite.Create takes its border as left, bottom, right, top, hence the
                    // reordering of the RectOffset.
                    _boxSprite = Sprite.Create(source, new Rect(0, 0, source.width, source.height), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, new UnityEngine.Vector4(border.left, border.bottom, border.right, border.top));
                }
            }
            return _boxSprite;
        }
    }

    internal static class PlayerNames
    {
        // Tags that change how the following text is drawn. Self-closing tags (<sprite>, <br>) and mesh-level tags (<page>, <margin>) are left out on purpose.
        private static readonly HashSet<string> Closable = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "color", "b", "i", "u", "s", "size", "font", "font-weight", "material", "mark", "gradient",
            "cspace", "mspace", "voffset", "alpha", "indent", "line-height", "line-indent", "align", "rotate",
            "lowercase", "uppercase", "allcaps", "smallcaps", "sup", "sub", "width", "margin", "nobr", "link", "style", "noparse",
        };

        /// <summary>
        /// Group 1 is the slash of a closing tag; group 2 is the name, or '#' for the &lt;#...&gt;
        /// colour shorthand. A tag's body cannot contain '&lt;' or '&gt;'.
        /// </summary>
        private static readonly Regex Tag = new Regex("<(/?)(#|[A-Za-z][\\w-]*)[^<>]*>");
        private static TMP_FontAsset _font; // the font the game draws its own player labels with
        private static float _nextFontLookup;

        // A player's own tagged name, unclosed tags included. Null when they have none yet.
        public static string Of(PlayerController player)
        {
            TMP_Text label = player != null ? player.PlayerNameText : null;
            string name = label != null ? label.text : null;
            // A missing or whitespace-only label reads as no name; otherwise the trimmed text gets
            // its open tags closed.
            return string.IsNullOrWhiteSpace(name) ? null : ForText(name.Trim());
        }

        // A name with every tag opener fenced off, so nothing in it reads as markup.
        public static string Plain(string name)
        {
            // Replacing every '<' with a lookalike means no tag can start, even after the name is
            // joined to other text.
            return name.Replace("<", "‹");
        }

        // A name with its markup dropped, for work on the text a player sees rather than the text they sent.
        public static string WithoutTags(string name)
        {
            return Tag.Replace(name, "");
        }

        // A tagged name made complete on its own: every tag left open at the end is closed, so the label pieces joined around it still draw in the game's own face.
        public static string ForText(string name)
        {
            List<string> open = new List<string>();
            bool inNoparse = false; // set while a noparse is open, so only its own close tag is read
            foreach (Match match in Tag.Matches(name))
            {
                // The '#' shorthand is a colour tag, so it is closed with </color>. Names are
                // compared in lower case.
                string tag = match.Groups[2].Value == "#" ? "color" : match.Groups[2].Value.ToLowerInvariant();
                bool closing = match.Groups[1].Value == "/";
                if (!Closable.Contains(tag))
                    continue;
                // noparse switches the parser to raw text until it closes, so a </tag> inside it is characters to it.
                if (inNoparse && !(closing && tag == "noparse"))
                    continue;
                if (closing)
                {
                    // A closer removes the most recent matching opener, even past other open tags.
                    // A closer with nothing to match is ignored.
                    int last = open.LastIndexOf(tag);
                    if (last >= 0)
                        open.RemoveAt(last);
                }
                else
                {
                    open.Add(tag);
                }
                // Recomputed after each tag, so it stays set for as long as any noparse is still
                // open.
                inNoparse = open.Contains("noparse");
            }
            if (open.Count == 0)
                return name;
            System.Text.StringBuilder result = new System.Text.StringBuilder(name);
            // Tags are closed innermost first. Example: "<b><#f00>Al" gains "</color></b>", and
            // "<b><b>x</b>" gains one "</b>".
            for (int i = open.Count - 1; i >= 0; i--)
                result.Append("</").Append(open[i]).Append('>');
            return result.ToString();
        }

        // The game's own name-label font, cached once it has built one; null while there are no players to read it from.
        public static TMP_FontAsset NameTagFont()
        {
            // A destroyed font asset compares equal to null here, so the lookup starts over.
            if (_font == null && Time.unscaledTime >= _nextFontLookup)
            {
                // FindAnyObjectByType searches the scene, so after a miss the next try waits a
                // second of unscaled time.
                _nextFontLookup = Time.unscaledTime + 1f;
                PlayerController player = UnityEngine.Object.FindAnyObjectByType<PlayerController>();
                if (player != null && player.PlayerNameText != null)
                    _font = player.PlayerNameText.font;
            }
            return _font;
        }
    }

    // The session-name box and the action that opens its designer, shared through the current domain so either mod can reach them.
    internal static class SessionNameLink
    {
        private const string BoxKey = "OnTogetherMods.SessionNameLink.Box";
        private const string DesignerKey = "OnTogetherMods.SessionNameLink.OpenDesigner";

        public static void ShowBox(Rect bounds, Func<string> read, Action<string> write, int letterLimit)
        {
            // Layout is frame, bounds as x, y, width, height, reader, writer, letter limit. Only
            // framework types go in, so code in another assembly can cast them back without
            // sharing these types. Call this every frame the box shows.
            AppDomain.CurrentDomain.SetData(BoxKey, new object[] { Time.frameCount, new double[] { bounds.x, bounds.y, bounds.width, bounds.height }, read, write, letterLimit });
        }

        public static bool HasDesigner
        {
            get { return AppDomain.CurrentDomain.GetData(DesignerKey) is Action; }
        }

        public static void OpenDesigner()
        {
            Action open = AppDomain.CurrentDomain.GetData(DesignerKey) as Action;
            if (open != null)
                open();
        }

        public static void SetDesigner(Action open)
        {
            // Passing null clears the action, and HasDesigner then reads false.
            AppDomain.CurrentDomain.SetData(DesignerKey, open);
        }

        public static bool BoxShowing
        {
            get { return Box() != null; }
        }

        // Screen pixels, top-left origin.
        public static bool BoxBounds(out Rect bounds)
        {
            object[] state = Box();
            if (state != null && state[1] is double[] stored && stored.Length == 4)
            {
                bounds = new Rect((float)stored[0], (float)stored[1], (float)stored[2], (float)stored[3]);
                return true;
            }
            bounds = default;
            return false;
        }

        public static string ReadBox()
        {
            object[] state = Box();
            return state != null && state[2] is Func<string> read ? read() : null;
        }

        public static bool WriteBox(string text)
        {
            object[] state = Box();
            if (state != null && state[3] is Action<string> write)
            {
                write(text);
                return true;
            }
            return false;
        }

        public static int BoxLimit
        {
            get
            {
                object[] state = Box();
                // Returns 0 when no box is showing or no limit was stored.
                return state != null && state[4] is int limit ? limit : 0;
            }
        }

        private static object[] Box()
        {
            // A box last published more than two frames ago counts as closed, so one that stops
            // calling ShowBox drops out on its own.
            return AppDomain.CurrentDomain.GetData(BoxKey) is object[] state
                && state.Length == 5
                && state[0] is int frame
                && Time.frameCount - frame <= 2
                ? state
                : null;
        }
    }

    // The name designer's open action and the on-screen bounds of its windows, shared through the current domain.
    // Bounds count as showing only for a couple of frames after they were last published.
    internal static class NameDesignerLink
    {
        private const string OpenKey = "OnTogetherMods.NameDesignerLink.Open";
        private const string CardKey = "OnTogetherMods.NameDesignerLink.Card";
        private const string DesignerKey = "OnTogetherMods.NameDesignerLink.Designer";

        public static bool HasDesigner
        {
            get { return AppDomain.CurrentDomain.GetData(OpenKey) is Action; }
        }

        public static void OpenDesigner()
        {
            Action open = AppDomain.CurrentDomain.GetData(OpenKey) as Action;
            if (open != null)
                open();
        }

        public static void ShowCard(Rect bounds)
        {
            Share(CardKey, bounds);
        }

        public static bool DesignerBounds(out Rect bounds)
        {
            return Read(DesignerKey, out bounds);
        }

        public static void SetDesigner(Action open)
        {
            AppDomain.CurrentDomain.SetData(OpenKey, open);
        }

        public static bool CardShowing
        {
            get { return CardBounds(out _); }
        }

        public static bool CardBounds(out Rect bounds)
        {
            return Read(CardKey, out bounds);
        }

        public static void ShowDesigner(Rect bounds)
        {
            Share(DesignerKey, bounds);
        }

        private static void Share(string key, Rect bounds)
        {
            // Layout is frame, then x, y, width, height, all as doubles; a double holds any frame
            // count exactly.
            AppDomain.CurrentDomain.SetData(key, new double[] { Time.frameCount, bounds.x, bounds.y, bounds.width, bounds.height });
        }

        private static bool Read(string key, out Rect bounds)
        {
            bounds = default;
            double[] shared = AppDomain.CurrentDomain.GetData(key) as double[];
            // A wrong shape, or data older than two frames, reads as not showing.
            if (shared == null || shared.Length != 5 || Time.frameCount - shared[0] > 2)
                return false;
            bounds = new Rect((float)shared[1], (float)shared[2], (float)shared[3], (float)shared[4]);
            return true;
        }
    }

    // An IMGUI HSV picker: a saturation/value square beside a hue strip.
    internal sealed class ColorPicker
    {
        private const int SquareSize = 64;
        private const int StripSize = 128;

        /// <summary>
        /// H, S and V each run from 0 to 1. V starts at 1 so a fresh picker shows white rather than
        /// black.
        /// </summary>
        public float H;
        public float S;
        public float V = 1f;
        private Texture2D _square;
        private Texture2D _strip;
        /// <summary>
        /// 0 when idle, 1 while dragging in the square, 2 while dragging in the hue strip.
        /// </summary>
        private int _dragging;
        /// <summary>
        /// Below any real hue, so the first paint always fills the square.
        /// </summary>
        private float _squareHue = -1f;

        public Color Value
        {
            get { return Color.HSVToRGB(H, S, V); }
        }

        public void Set(Color color)
        {
            float h, s, v;
            UnityEngine.Color.RGBToHSV(color, out h, out s, out v);
            if (s > 0.001f && v > 0.001f)
                H = h; // greys reach back through RGBToHSV as 0.0, which would yank the hue slider to red every time a panel read the value back
            S = s;
            V = v;
        }

        // Returns true on the frames the value moved.
        public bool Draw(Rect square, Rect strip)
        {
            // The id must be requested on every event, in the same order, so it matches between
            // MouseDown and the later drag and release.
            int id = GUIUtility.GetControlID(FocusType.Passive);
            Event e = Event.current;
            bool changed = false;
            switch (e.GetTypeForControl(id))
            {
                case EventType.MouseDown:
                    // Only the left button counts. Other buttons, and clicks outside both areas,
                    // fall through unused.
                    if (e.button != 0)
                        break;
                    if (square.Contains(e.mousePosition))
                        _dragging = 1;
                    else if (strip.Contains(e.mousePosition))
                        _dragging = 2;
                    else
                        break;
                    // Holding hotControl keeps drag and release events coming here after the
                    // pointer leaves the picker. Clearing keyboard focus takes it off any text
                    // field.
                    GUIUtility.hotControl = id;
                    GUIUtility.keyboardControl = 0;
                    changed = Move(e.mousePosition, square, strip);
                    e.Use();
                    break;
                case EventType.MouseDrag:
                    if (GUIUtility.hotControl == id)
                    {
                        changed = Move(e.mousePosition, square, strip);
                        e.Use();
                    }
                    break;
                case EventType.MouseUp:
                    if (GUIUtility.hotControl == id)
                    {
                        GUIUtility.hotControl = 0;
                        _dragging = 0;
                        e.Use();
                    }
                    break;
                case EventType.Repaint:
                    Paint(square, strip);
                    break;
            }
            return changed;
        }

        public void Destroy()
        {
            if (_square != null)
                UnityEngine.Object.Destroy(_square);
            if (_strip != null)
                UnityEngine.Object.Destroy(_strip);
        }

        private bool Move(Vector2 mouse, Rect square, Rect strip)
        {
            if (_dragging == 1)
            {
                S = Mathf.Clamp01((mouse.x - square.x) / square.width);
                // GUI y grows downward, so the top of the square is full value. Clamping pins
                // drags outside the square to its edge.
                V = 1f - Mathf.Clamp01((mouse.y - square.y) / square.height);
                return true;
            }
            if (_dragging == 2)
            {
                // The top of the strip is hue 1 and the bottom is 0. Example: a quarter of the way
                // down gives 0.75.
                H = Mathf.Clamp01(1f - (mouse.y - strip.y) / strip.height);
                return true;
            }
            return false;
        }

        private void Paint(Rect square, Rect strip)
        {
            if (_strip == null)
            {
                _strip = NewTexture(1, StripSize);
                // The texture is stretched across the whole strip, so a one-pixel-wide texture is already enough to draw the full rainbow.
                Color32[] hues = new Color32[StripSize];
                // Texture row 0 is drawn at the bottom, so hue runs from 0 at the bottom to 1 at
                // the top, matching Move. Dividing by size minus one makes the last row exactly 1.
                for (int y = 0; y < StripSize; y++)
                    hues[y] = UnityEngine.Color.HSVToRGB(y / (float)(StripSize - 1), 1f, 1f);
                _strip.SetPixels32(hues);
                _strip.Apply();
            }
            if (_square == null)
                _square = NewTexture(SquareSize, SquareSize);
            // The square depends only on hue, so its 4096 pixels are refilled only when H has
            // changed.
            if (!Mathf.Approximately(_squareHue, H))
            {
                Color32[] shades = new Color32[SquareSize * SquareSize];
                for (int y = 0; y < SquareSize; y++)
                {
                    for (int x = 0; x < SquareSize; x++)
                        shades[y * SquareSize + x] = UnityEngine.Color.HSVToRGB(H, x / (float)(SquareSize - 1), y / (float)(SquareSize - 1));
                }
                _square.SetPixels32(shades);
                _square.Apply();
                _squareHue = H;
            }

            GUI.DrawTexture(square, _square);
            GUI.DrawTexture(strip, _strip);

            Vector2 knob = new Vector2(square.x + S * square.width, square.y + (1f - V) * square.height);
            // A black ring with a white one inside stays visible on light and dark colours alike.
            Outline(new Rect(knob.x - 5f, knob.y - 5f, 10f, 10f), UnityEngine.Color.black);
            Outline(new Rect(knob.x - 4f, knob.y - 4f, 8f, 8f), UnityEngine.Color.white);
            float hueY = strip.y + (1f - H) * strip.height;
            Outline(new Rect(strip.x - 3f, hueY - 3f, strip.width + 6f, 6f), UnityEngine.Color.black);
            Outline(new Rect(strip.x - 2f, hueY - 2f, strip.width + 4f, 4f), UnityEngine.Color.white);
        }

        public static void Outline(Rect rect, Color color)
        {
            // GUI.color tints every later draw, so it is put back afterwards.
            Color old = GUI.color;
            GUI.color = color;
            Texture2D line = Texture2D.whiteTexture;
            GUI.DrawTexture(new Rect(rect.x, rect.y, rect.width, 1f), line);
            GUI.DrawTexture(new Rect(rect.x, rect.yMax - 1f, rect.width, 1f), line);
            GUI.DrawTexture(new Rect(rect.x, rect.y, 1f, rect.height), line);
            GUI.DrawTexture(new Rect(rect.xMax - 1f, rect.y, 1f, rect.height), line);
            GUI.color = old;
        }

        public static void Fill(Rect rect, Color color)
        {
            Color old = GUI.color;
            GUI.color = color;
            GUI.DrawTexture(rect, Texture2D.whiteTexture);
            GUI.color = old;
        }

        private static Texture2D NewTexture(int width, int height)
        {
            Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
            // Clamp keeps bilinear filtering from blending one edge with the opposite one.
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.filterMode = FilterMode.Bilinear;
            // HideAndDontSave keeps the textures across scene loads; they are removed only through
            // Destroy.
            texture.hideFlags = HideFlags.HideAndDontSave;
            return texture;
        }
    }
}
