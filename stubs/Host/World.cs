// The stand-in game with BepInEx installed: the chat, the main menu and its Create Session box,
// the local player, and the author's other mods (a session-name box and a player card), driven
// by typed commands through the stand-in engine's frame loop.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using BepInEx;
using OnTogetherMods.Shared;
using TMPro;
using UnityEngine;

namespace Host
{
    public sealed class World
    {
        // Frames run after each command, enough for a click on the icon to reach the window and
        // for what stopped drawing to count as gone.
        const int Settle = 6;
        readonly TMP_FontAsset _nameTag = new TMP_FontAsset("NameTag");
        readonly TaskManager _tasks;
        readonly MainMenu _menu;
        readonly OtherMods _others;
        GameObject _player;

        public World()
        {
            Engine.Reset();
            _tasks = new GameObject("TaskManager").AddComponent<TaskManager>();
            var canvas = new GameObject("Menu Canvas", typeof(Canvas));
            _menu = new GameObject("MainMenu").AddComponent<MainMenu>();
            // A 600 x 400 panel in the middle of the screen, with the name box near its top.
            _menu.CreateSessionPanel = new GameObject("Create Session", typeof(RectTransform));
            _menu.CreateSessionPanel.transform.SetParent(canvas.transform, false);
            ((RectTransform)_menu.CreateSessionPanel.transform).sizeDelta = new Vector2(600, 400);
            var box = new GameObject("Session Name", typeof(RectTransform));
            box.transform.SetParent(_menu.CreateSessionPanel.transform, false);
            _menu.SessionNameInput = box.AddComponent<TMP_InputField>();
            _menu.SessionNameInput.fontAsset = new TMP_FontAsset("Menu");
            _menu.CreateSessionPanel.SetActive(false);
            _others = new GameObject("Other Mods").AddComponent<OtherMods>();

            // As BepInEx's chainloader does: every plug-in class in the mod's assembly goes onto
            // the manager object.
            var manager = new GameObject("BepInEx_Manager");
            // Unlike BepInEx's chainloader, which scans the plugins folder, orders plug-ins by
            // their BepInDependency attributes and skips incompatible ones, this loads only the
            // NameDesigner assembly and adds its plug-in classes in reflection order, with none of
            // those checks.
            foreach (Type type in Assembly.Load("NameDesigner").GetTypes())
                if (typeof(BaseUnityPlugin).IsAssignableFrom(type) && type.GetCustomAttribute<BepInPlugin>() != null) manager.AddComponent(type);
            Engine.Frames(Settle);
        }

        public string Run(string line)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return "";
            // What follows the command and one space, spaces kept, for type.
            int after = line.IndexOf(words[0], StringComparison.Ordinal) + words[0].Length + 1;
            string rest = after < line.Length ? line.Substring(after) : "";
            string arg = words.Length > 1 ? words[1] : "";
            switch (words[0] + (words[0] == "menu" || words[0] == "box" || words[0] == "card" ? " " + arg : ""))
            {
                case "screen": return Screen();
                case "state": return State();
                case "press":
                    if (!Enum.TryParse(arg, true, out KeyCode key)) return "no such key: " + arg;
                    Engine.Press(key);
                    break;
                case "type": Engine.Type(rest); break;
                case "click":
                    if (rest.Trim().StartsWith("\""))
                    {
                        string label = rest.Trim().Trim('"');
                        Engine.Drawn drawn = Engine.Screen.FirstOrDefault(d => d.Text == label || Regex.Replace(d.Text, "<[^<>]*>", "") == label);
                        if (drawn == null) return "nothing drawn says \"" + label + "\"";
                        Engine.Click(drawn.Rect.center);
                    }
                    else Engine.Click(Point(words, 1), words.Contains("shift"), words.Contains("ctrl"));
                    break;
                case "drag": Engine.Drag(Point(words, 1), Point(words, 3)); break;
                case "move": Engine.Move(Point(words, 1)); break;
                case "frame": Engine.Frames(words.Length > 1 ? int.Parse(arg) : 1); return "";
                case "wait": Engine.Frames((int)(float.Parse(arg, CultureInfo.InvariantCulture) * 60)); return "";
                case "join": Join(); break;
                case "leave": UnityEngine.Object.Destroy(_player); break;
                case "menu open": _menu.CreateSessionPanel.SetActive(true); break;
                case "menu close": _menu.CreateSessionPanel.SetActive(false); break;
                case "menu text": _menu.SessionNameInput.text = Text(words); break;
                case "chat": _tasks.IsWriting = arg == "open"; break;
                case "cursor": Cursor.lockState = arg == "lock" ? CursorLockMode.Locked : CursorLockMode.None; break;
                case "box show": _others.BoxShown = true; break;
                case "box hide": _others.BoxShown = false; break;
                case "box text": _others.BoxText = Text(words); break;
                case "box designer": SessionNameLink.OpenDesigner(); break;
                case "card show": _others.CardShown = true; break;
                case "card hide": _others.CardShown = false; break;
                case "card designer": NameDesignerLink.OpenDesigner(); break;
                default: return "unknown command: " + line;
            }
            Engine.Frames(Settle);
            return "";
        }

        static Vector2 Point(string[] words, int at) =>
            new Vector2(float.Parse(words[at], CultureInfo.InvariantCulture), float.Parse(words[at + 1], CultureInfo.InvariantCulture));

        static string Text(string[] words) => string.Join(" ", words.Skip(2));

        // The local player enters a world, labelled with the name the game saved for them.
        void Join()
        {
            if (_player != null) return;
            _player = new GameObject("Local Player");
            var label = new GameObject("Name Label", typeof(RectTransform));
            label.transform.SetParent(_player.transform, false);
            var controller = _player.AddComponent<PlayerController>();
            controller.PlayerNameText = label.AddComponent<TextMeshProUGUI>();
            controller.PlayerNameText.font = _nameTag;
            string saved = PlayerPrefs.GetString("PlayerName", "");
            controller.PlayerNameText.text = saved.Length > 0 ? saved : "Player";
            controller.IsLocalPlayer = true;
        }

        static string Screen() =>
            string.Join("\n", Engine.Screen.Concat(Engine.Texts()));

        string State()
        {
            var s = new StringBuilder();
            s.AppendLine("saved name: \"" + PlayerPrefs.GetString("PlayerName", "") + "\"");
            if (_player == null) s.AppendLine("local player: not in a world");
            else
            {
                string of = PlayerNames.Of(_player.GetComponent<PlayerController>());
                s.AppendLine("local player's label: \"" + _player.GetComponent<PlayerController>().PlayerNameText.text + "\"");
                if (of != null) s.AppendLine("as other mods show it: Of \"" + of + "\", WithoutTags \"" + PlayerNames.WithoutTags(of) + "\", Plain \"" + PlayerNames.Plain(of) + "\"");
            }
            s.AppendLine("Create Session box: " + (_menu.CreateSessionPanel.activeSelf ? "shown \"" + _menu.SessionNameInput.text + "\"" : "hidden"));
            s.AppendLine("other mod's session box: " + (_others.BoxShown ? "shown" : "hidden") + " \"" + _others.BoxText + "\"");
            s.AppendLine("other mod's card: " + (_others.CardShown ? "shown" : "hidden"));
            s.AppendLine("DesignerBounds: " + (NameDesignerLink.DesignerBounds(out Rect bounds) ? bounds.ToString() : "none"));
            Type window = Type.GetType("NameDesigner.DesignerWindow, NameDesigner");
            s.AppendLine(string.Join(", ", new[] { "IsTyping", "HoldsKeys", "IsMouseOver" }.Select(p =>
                p + " " + window.GetProperty(p, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null))));
            GameObject blocker = Engine.All.FirstOrDefault(o => o.name == "NameDesigner ClickBlocker");
            GameObject area = Engine.All.FirstOrDefault(o => o.name == "Area" && blocker != null && o.transform.parent == blocker.transform);
            var corners = new Vector3[4];
            if (area != null) ((RectTransform)area.transform).GetWorldCorners(corners);
            s.Append("click blocker: " + (blocker == null ? "none" : blocker.activeSelf
                ? "on " + new Rect(corners[0].x, UnityEngine.Screen.height - corners[1].y, corners[2].x - corners[0].x, corners[1].y - corners[0].y)
                : "off"));
            return s.ToString();
        }
    }

    // The author's other mods, each publishing every frame while it shows: a session-name box
    // (a letter limit of 24) and a player card, both in screen pixels.
    internal sealed class OtherMods : MonoBehaviour
    {
        public bool BoxShown, CardShown;
        public string BoxText = "";

        void Update()
        {
            if (BoxShown) SessionNameLink.ShowBox(new Rect(700, 300, 520, 60), () => BoxText, text => BoxText = text, 24);
            if (CardShown) NameDesignerLink.ShowCard(new Rect(60, 240, 360, 520));
        }
    }
}
