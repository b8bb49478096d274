using System.Collections.Generic;
using UnityEngine;

namespace OnTogetherMods.Shared
{
    // Where the mods' panels go. Layout units are 1080 high with the origin at the top-left, so a
    // panel keeps its size relative to the screen's height.
    internal static class PanelStack
    {
        private const float LayoutHeight = 1080f;
        private const float Margin = 10f;
        private static readonly Dictionary<string, Placed> Panels = new Dictionary<string, Placed>();

        private struct Placed
        {
            public int Order;
            public float Height;
            public int Frame;
        }

        // While the game holds the cursor locked the player steers with the mouse: panels step
        // aside, take no clicks and no keys, and stay open for when the cursor is free again.
        public static bool Hidden
        {
            get { return Cursor.lockState == CursorLockMode.Locked; }
        }

        public static float Width
        {
            get { return Screen.width * LayoutHeight / Screen.height; }
        }

        // Scales the GUI so that LayoutHeight units fill the screen's height; hand the returned
        // matrix to End.
        public static Matrix4x4 Begin(out float screenWidth)
        {
            Matrix4x4 previous = GUI.matrix;
            float scale = Screen.height / LayoutHeight;
            GUI.matrix = Matrix4x4.Scale(new Vector3(scale, scale, 1f));
            screenWidth = Width;
            return previous;
        }

        public static void End(Matrix4x4 previous)
        {
            GUI.matrix = previous;
        }

        // A panel attached to nothing stands at the left edge, below the panels of lower order
        // placed in the last couple of frames.
        public static Rect Place(string id, int order, Vector2 size)
        {
            float y = Margin;
            foreach (KeyValuePair<string, Placed> other in Panels)
            {
                if (other.Key != id && other.Value.Order < order && Time.frameCount - other.Value.Frame <= 2)
                    y += other.Value.Height + Margin;
            }
            Panels[id] = new Placed { Order = order, Height = size.y, Frame = Time.frameCount };
            return new Rect(Margin, y, size.x, size.y);
        }

        // A panel body: the skin's box with the given alignment.
        public static GUIStyle MakeStyle(TextAnchor alignment)
        {
            GUIStyle style = new GUIStyle(GUI.skin.box);
            style.alignment = alignment;
            return style;
        }
    }
}
