// The stand-in engine's own frame loop and input queue (not Unity API): the host and the tests
// drive the game through it, and read back what the IMGUI controls and TextMeshPro texts show.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;

namespace UnityEngine
{
    public static class Engine
    {
        public sealed class Drawn
        {
            public string Kind, Text;
            public Rect Rect;
            public bool Enabled;

            public override string ToString() => Kind + " \"" + Text + "\"" + (Enabled ? "" : " disabled") + " " + Rect;
        }

        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static int Serials;
        static readonly List<Event> Queue = new List<Event>();
        static readonly Dictionary<(System.Type, string), MethodInfo> Methods = new Dictionary<(System.Type, string), MethodInfo>();
        static Vector2 _mouse;

        // What the last Repaint pass drew, in screen pixels from the top-left corner.
        public static readonly List<Drawn> Screen = new List<Drawn>();

        public static IEnumerable<GameObject> All => Objects.ToList();

        // Destroys every object and forgets the input, PlayerPrefs and focus; the clock runs on,
        // so whatever the last game published counts as stale.
        public static void Reset()
        {
            foreach (GameObject o in Objects.ToList()) Object.Destroy(o);
            PlayerPrefs.Strings.Clear();
            Queue.Clear();
            GUIUtility.hotControl = GUIUtility.keyboardControl = 0;
            Cursor.lockState = CursorLockMode.None;
            Time.frameCount += 10;
        }

        public static void Press(KeyCode key) => Queue.Add(new Event { type = EventType.KeyDown, keyCode = key, Point = _mouse });

        public static void Type(string text)
        {
            foreach (char c in text) Queue.Add(new Event { type = EventType.KeyDown, character = c, Point = _mouse });
        }

        public static void Move(Vector2 point) => Mouse(EventType.MouseMove, point, false, false);

        public static void Click(Vector2 point, bool shift = false, bool ctrl = false)
        {
            Mouse(EventType.MouseDown, point, shift, ctrl);
            Mouse(EventType.MouseUp, point, shift, ctrl);
        }

        public static void Drag(Vector2 from, Vector2 to)
        {
            Mouse(EventType.MouseDown, from, false, false);
            Mouse(EventType.MouseDrag, (from + to) / 2, false, false);
            Mouse(EventType.MouseDrag, to, false, false);
            Mouse(EventType.MouseUp, to, false, false);
        }

        static void Mouse(EventType type, Vector2 point, bool shift, bool ctrl)
        {
            _mouse = point;
            Queue.Add(new Event { type = type, Point = point, shift = shift, control = ctrl });
        }

        // One frame: the clock moves 1/60 s; Update and LateUpdate run; OnGUI runs once for each
        // queued input event and once to repaint.
        public static void Frame()
        {
            Time.frameCount++;
            Time.unscaledTime += 1f / 60f;
            Input.mousePosition = new Vector3(_mouse.x, UnityEngine.Screen.height - _mouse.y);
            List<Event> events = Queue.ToList();
            Queue.Clear();
            foreach (Event e in events) if (e.type == EventType.KeyDown && e.keyCode != KeyCode.None) Input.Down.Add(e.keyCode);
            foreach (MonoBehaviour b in Live()) Call(b, "Update");
            foreach (MonoBehaviour b in Live()) Call(b, "LateUpdate");
            Input.Down.Clear();
            foreach (Event e in events) Gui(e);
            Screen.Clear();
            Gui(new Event { type = EventType.Repaint, Point = _mouse });
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++) Frame();
        }

        // Each active TextMeshPro text, with its font and its rectangle from the top-left corner.
        public static IEnumerable<Drawn> Texts() =>
            Object.FindObjectsByType<TextMeshProUGUI>(FindObjectsSortMode.None).Select(t =>
            {
                Rect r = ((RectTransform)t.transform).WorldRect();
                return new Drawn { Kind = t.font != null ? "text in " + t.font.name : "text", Text = t.text, Enabled = true, Rect = new Rect(r.x, UnityEngine.Screen.height - r.yMax, r.width, r.height) };
            });

        static List<MonoBehaviour> Live() => Behaviours.Where(b => b != null && b.enabled && b.gameObject.activeInHierarchy).ToList();

        static void Gui(Event e)
        {
            foreach (MonoBehaviour b in Live())
            {
                Event.current = e;
                GUI.matrix = Matrix4x4.identity;
                GUI.color = Color.white;
                GUI.enabled = true;
                GUIUtility.NextId = b.Serial * 10000;
                Call(b, "OnGUI");
            }
        }

        internal static void Record(string kind, Rect rect, string text)
        {
            if (Event.current == null || Event.current.type != EventType.Repaint) return;
            Vector2 min = GUI.matrix.MultiplyPoint(rect.position), max = GUI.matrix.MultiplyPoint(new Vector2(rect.xMax, rect.yMax));
            Screen.Add(new Drawn { Kind = kind, Text = text ?? "", Enabled = GUI.enabled, Rect = new Rect(min.x, min.y, max.x - min.x, max.y - min.y) });
        }

        // Runs a message such as Update on a behaviour, private or inherited; what it throws is
        // printed, as Unity logs it, and the frame goes on.
        internal static void Call(MonoBehaviour b, string message)
        {
            System.Type type = b.GetType();
            if (!Methods.TryGetValue((type, message), out MethodInfo method))
            {
                for (System.Type t = type; t != null && method == null; t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
                Methods[(type, message)] = method;
            }
            try { method?.Invoke(b, null); }
            catch (TargetInvocationException e) when (!(e.InnerException is ExitGUIException)) { Console.Error.WriteLine(e.InnerException); }
            catch (TargetInvocationException) { }
        }
    }
}
