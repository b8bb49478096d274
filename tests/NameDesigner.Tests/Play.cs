using System;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx;
using Host;
using UnityEngine;
using Xunit;

// The stand-in engine is one static world, so tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NameDesigner.Tests
{
    // The stand-in game started as the host starts it, with a config folder of its own, played
    // through the host's commands.
    internal sealed class Play : IDisposable
    {
        public readonly string Folder;
        readonly StringWriter _log = new StringWriter();
        readonly TextWriter _console = Console.Out;
        readonly World _world;

        // A config file's text, or a folder from an earlier game to start again in.
        public Play(string config = null, string folder = null)
        {
            Folder = folder ?? Directory.CreateTempSubdirectory("namedesigner").FullName;
            Paths.ConfigPath = Folder;
            if (config != null) File.WriteAllText(Path.Combine(Folder, Plugin.Guid + ".cfg"), config);
            Console.SetOut(_log);
            _world = new World();
        }

        public string Log => _log.ToString();

        public string Run(params string[] commands) => string.Join("\n", commands.Select(_world.Run));

        public bool Shows(string text) => Engine.Screen.Concat(Engine.Texts()).Any(d => d.Text == text);

        public Engine.Drawn Drawn(string text) => Engine.Screen.First(d => d.Text == text);

        public bool Enabled(string text) => Drawn(text).Enabled;

        // The name field, the hex box, the letter tiles and the swatches, told apart by size.
        public Engine.Drawn Field => Engine.Screen.First(d => d.Kind.StartsWith("field") && d.Rect.width == 384);
        public Engine.Drawn Hex => Engine.Screen.First(d => d.Kind.StartsWith("field") && d.Rect.width == 86);
        public Engine.Drawn Tile(int i) => Engine.Screen.Where(d => d.Kind == "label" && d.Rect.width == 28).ElementAt(i);
        public Engine.Drawn Swatch(int i) => Engine.Screen.Where(d => d.Kind == "button" && d.Rect.width == 26).ElementAt(i);

        // The preview: the text drawn at the top of the window.
        public Engine.Drawn Preview => Engine.Texts().OrderBy(d => d.Rect.y).First();
        public string Tip => Engine.Screen.First(d => d.Kind == "label" && d.Rect.height == 18).Text;

        public void Click(Engine.Drawn drawn, string keys = "") => Run(At("click", drawn.Rect.center) + " " + keys);
        public void Click(float x, float y, string keys = "") => Run(At("click", new Vector2(x, y)) + " " + keys);
        public void Drag(Vector2 from, Vector2 to) => Run(At(At("drag", from), to));

        // Types a name into the open window's field, after what it holds.
        public void Type(string text) => Run(At("click", new Vector2(Field.Rect.xMax - 5, Field.Rect.center.y)), "type " + text);

        // Selects all of the name field and deletes it.
        public void Erase()
        {
            Drag(new Vector2(Field.Rect.x + 1, Field.Rect.center.y), new Vector2(Field.Rect.xMax - 1, Field.Rect.center.y));
            Run("press Backspace");
        }

        public static string At(string command, Vector2 p) => string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", command, p.x, p.y);

        public string State(string line) => Run("state").Split('\n').First(l => l.StartsWith(line));

        public void Dispose()
        {
            Console.SetOut(_console);
        }
    }
}
