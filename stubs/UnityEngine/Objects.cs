// Stand-in for Unity's object model (UnityEngine): game objects, components, transforms,
// canvases and textures. Plain code of our own, only the members the mod and the host call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }
    public enum FindObjectsSortMode { None, InstanceID }

    public class Object
    {
        internal bool Destroyed;
        public string name;
        public HideFlags hideFlags;

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.Destroyed, bNull = ReferenceEquals(b, null) || b.Destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>
        /// This destroys at once, children and components included, and calls OnDestroy on the
        /// spot. Unity's Object.Destroy waits until the end of the current frame, and until then
        /// the object does not compare equal to null.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                foreach (GameObject child in Engine.Objects.Where(o => o.transform.parent == go.transform).ToList()) Destroy(child);
                foreach (Component c in go.Components.ToList()) Destroy(c);
                Engine.Objects.Remove(go);
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour b) { Engine.Call(b, "OnDestroy"); Engine.Behaviours.Remove(b); }
                c.gameObject.Components.Remove(c);
            }
            obj.Destroyed = true;
        }

        // There are no scenes to load here, so everything already outlives them.
        public static void DontDestroyOnLoad(Object target) { }

        public static T FindAnyObjectByType<T>() where T : Object => FindObjectsByType<T>(FindObjectsSortMode.None).FirstOrDefault();

        /// <summary>
        /// The sort mode is ignored, whereas Unity sorts the results by instance ID when asked for
        /// FindObjectsSortMode.InstanceID.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object =>
            Engine.Objects.Where(o => o.activeInHierarchy).SelectMany(o => o.Components).OfType<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        public Transform transform;
        public bool activeSelf { get; private set; } = true;

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            Components.Add(transform);
            Engine.Objects.Add(this);
            foreach (Type type in components.Where(t => !typeof(Transform).IsAssignableFrom(t))) AddComponent(type);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        // Awake runs at once, as it does in Unity for an active object.
        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            Components.Add(component);
            if (component is MonoBehaviour b)
            {
                b.Serial = ++Engine.Serials;
                Engine.Behaviours.Add(b);
                // Awake runs here even when the object or one of its parents is inactive; Unity
                // holds Awake back until the object first becomes active.
                Engine.Call(b, "Awake");
            }
            return component;
        }

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// This only flips the flag. Unity's SetActive also runs OnEnable or OnDisable on the
        /// object's behaviours.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal int Serial;
    }

    public class Transform : Component
    {
        public Transform parent { get; private set; }
        /// <summary>
        /// Here worldPositionStays is ignored and only the parent changes; Unity, given true,
        /// recomputes the local position so that the world position stays the same.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays) => parent = p;
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition, sizeDelta = new Vector2(100, 100);

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set { Vector2 d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set { Vector2 d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
        }

        // Screen pixels counted up from the bottom-left corner; a parent that isn't a
        // RectTransform stands for the whole screen. Canvas scaling is left out: the screen here
        // is the 1080-high reference size.
        internal Rect WorldRect()
        {
            Rect outer = parent is RectTransform p ? p.WorldRect() : new Rect(0, 0, Screen.width, Screen.height);
            Vector2 lo = outer.position + Vector2.Scale(outer.size, anchorMin), hi = outer.position + Vector2.Scale(outer.size, anchorMax);
            Vector2 size = hi - lo + sizeDelta;
            Vector2 at = lo + Vector2.Scale(hi - lo, pivot) + anchoredPosition - Vector2.Scale(size, pivot);
            return new Rect(at.x, at.y, size.x, size.y);
        }

        // Bottom-left, top-left, top-right, bottom-right.
        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = WorldRect();
            corners[0] = new Vector3(r.xMin, r.yMin);
            corners[1] = new Vector3(r.xMin, r.yMax);
            corners[2] = new Vector3(r.xMax, r.yMax);
            corners[3] = new Vector3(r.xMax, r.yMin);
        }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
    }

    public sealed class CanvasRenderer : Component { }

    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum SpriteMeshType { FullRect, Tight }

    public class Texture : Object
    {
        public int width, height;
        public TextureWrapMode wrapMode;
        public FilterMode filterMode;
    }

    public sealed class Texture2D : Texture
    {
        public static readonly Texture2D whiteTexture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
        internal Color32[] Pixels;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            Pixels = Enumerable.Repeat(new Color32(255, 255, 255, 255), width * height).ToArray();
        }

        public void SetPixels32(Color32[] colors) => Pixels = (Color32[])colors.Clone();
        public void Apply() { }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture;
        public Vector4 border;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border) =>
            new Sprite { texture = texture, border = border };
    }
}
