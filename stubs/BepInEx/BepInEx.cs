// Stand-in for BepInEx 5: the plug-in attribute and base class, the config file and the log.
// Plain code of our own; the .cfg format is a simple one that this stand-in reads back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public string GUID, Name, Version;
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; Version = version; }
    }

    public static class Paths
    {
        // The game's folder/BepInEx/config; a test points it at a folder of its own.
        public static string ConfigPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigEntry<T>
    {
        /// <summary>
        /// A plain property in this stub: setting Value fires no SettingChanged event and does not
        /// save the file, unlike BepInEx's entry.
        /// </summary>
        public T Value { get; set; }
    }

    // Values come from the file where it holds the key; the file is written again with every
    // bound entry, its description, type and default.
    public sealed class ConfigFile
    {
        readonly string _path;
        readonly Dictionary<string, string> _read = new Dictionary<string, string>();
        readonly List<(string Section, string Text)> _bound = new List<(string, string)>();

        public ConfigFile(string path)
        {
            _path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && eq > 0) _read[section + "." + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            // Binding the same key twice here gives a new entry and writes its text a second time,
            // where BepInEx hands back the entry already bound.
            var entry = new ConfigEntry<T> { Value = defaultValue };
            if (_read.TryGetValue(section + "." + key, out string text))
            {
                try { entry.Value = (T)(typeof(T).IsEnum ? Enum.Parse(typeof(T), text, true) : Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture)); }
                catch (Exception) { }
            }
            _bound.Add((section, "## " + description + "\n# Setting type: " + typeof(T).Name + "\n# Default value: "
                                 + defaultValue + "\n" + key + " = " + entry.Value + "\n"));
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllLines(_path, _bound.GroupBy(b => b.Section).Select(g => "[" + g.Key + "]\n\n" + string.Join("\n", g.Select(b => b.Text))));
            return entry;
        }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        readonly string _source;
        public ManualLogSource(string source) { _source = source; }
        public void LogInfo(object message) => Log("Info", message);
        public void LogError(object message) => Log("Error", message);
        /// <summary>
        /// Writes straight to the console, whereas BepInEx passes each message to its log
        /// listeners.
        /// </summary>
        void Log(string level, object message) => Console.WriteLine("[" + level + ":" + _source + "] " + message);
    }
}
