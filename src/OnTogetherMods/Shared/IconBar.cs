using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace OnTogetherMods.Shared
{
    // A row of the mods' icons in the top-right corner. Each mod calls Draw every frame; one
    // IconBarHost object, made on first use, draws the row and catches its clicks.
    internal static class IconBar
    {
        public enum State
        {
            Off,
            Open,
        }

        public enum Click
        {
            None,
            Left,
            Right,
        }

        private const float Size = 32f;
        private const float Gap = 6f;
        private const float Margin = 10f;
        private static readonly Dictionary<string, Entry> Icons = new Dictionary<string, Entry>();
        private static readonly TextBox Tooltip = new TextBox("IconBar Tooltip", TextAlignmentOptions.Left);
        private static GameObject _host;

        private sealed class Entry
        {
            public int Order;
            public Texture2D Texture;
            public State State;
            public string Tooltip;
            public KeyCode Key;
            public string Note;
            public int Frame;
            public Click Click;
        }

        // Registers the icon for this frame and returns the click that landed on it since the
        // last call. Pixels are rows of '#' for opaque and '.' for clear, the top row first.
        public static Click Draw(string id, int order, string[] pixels, State state, string tooltip, KeyCode key, string note)
        {
            if (_host == null)
            {
                _host = new GameObject("OnTogetherMods IconBar", typeof(IconBarHost));
                Object.DontDestroyOnLoad(_host);
            }
            Entry icon;
            if (!Icons.TryGetValue(id, out icon))
            {
                icon = new Entry { Texture = MakeTexture(id, pixels) };
                Icons[id] = icon;
            }
            icon.Order = order;
            icon.State = state;
            icon.Tooltip = tooltip;
            icon.Key = key;
            icon.Note = note;
            icon.Frame = Time.frameCount;
            Click click = icon.Click;
            icon.Click = Click.None;
            return click;
        }

        public static void HostGUI(GameObject host)
        {
            // A stray second host draws nothing, so no icon shows twice.
            if (host != _host)
                return;
            Event e = Event.current;
            Matrix4x4 previous = PanelStack.Begin(out float screenWidth);
            try
            {
                List<Entry> shown = Icons.Values.Where(i => Time.frameCount - i.Frame <= 2).OrderBy(i => i.Order).ToList();
                Entry hovered = null;
                for (int i = 0; i < shown.Count; i++)
                {
                    Entry icon = shown[i];
                    Rect rect = new Rect(screenWidth - Margin - (shown.Count - i) * (Size + Gap) + Gap, Margin, Size, Size);
                    if (e.type == EventType.MouseDown && e.button == 1 && rect.Contains(e.mousePosition))
                    {
                        icon.Click = Click.Right;
                        e.Use();
                    }
                    // An open icon stands pressed in.
                    bool open = icon.State == State.Open;
                    if (GUI.Toggle(rect, open, new GUIContent(icon.Texture), GUI.skin.button) != open)
                        icon.Click = Click.Left;
                    if (rect.Contains(e.mousePosition))
                        hovered = icon;
                }
                if (e.type != EventType.Repaint)
                    return;
                if (hovered != null)
                {
                    string text = hovered.Tooltip + " (" + hovered.Key + ")" + (hovered.Note != null ? "\n" + hovered.Note : "");
                    Vector2 size = Tooltip.Measure(text);
                    Tooltip.Draw(new Rect(Mathf.Min(e.mousePosition.x, screenWidth - Margin - size.x), Margin + Size + Gap, size.x, size.y), text);
                }
                // The host has no LateUpdate of its own, so the tooltip is hidden from here once it
                // stops being drawn.
                Tooltip.LateUpdate();
            }
            finally
            {
                PanelStack.End(previous);
            }
        }

        public static void HostDestroyed()
        {
            _host = null;
            Tooltip.Destroy();
        }

        private static Texture2D MakeTexture(string id, string[] pixels)
        {
            int height = pixels.Length, width = pixels[0].Length;
            Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
            texture.name = id;
            texture.filterMode = FilterMode.Point;
            texture.hideFlags = HideFlags.HideAndDontSave;
            Color32[] colors = new Color32[width * height];
            // Texture row 0 is the bottom one, so the rows go in upside down.
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                    colors[(height - 1 - y) * width + x] = pixels[y][x] == '#' ? new Color32(255, 255, 255, 255) : new Color32(0, 0, 0, 0);
            }
            texture.SetPixels32(colors);
            texture.Apply();
            return texture;
        }
    }
}
