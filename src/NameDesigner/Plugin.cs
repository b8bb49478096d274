using BepInEx;
using BepInEx.Logging;
using UnityEngine;

namespace NameDesigner
{
    // The start: BepInEx creates this once the game has loaded.
    [BepInPlugin(Guid, "Name Designer", "1.0.0")]
    internal sealed class Plugin : BaseUnityPlugin
    {
        public const string Guid = "OnTogetherMods.NameDesigner";

        internal static ManualLogSource Log;
        internal static Settings Settings;

        void Awake()
        {
            Log = Logger;
            Settings = new Settings(Config);
            // The window gets an object of its own that lives for the whole game, so it outlasts
            // every scene change.
            var host = new GameObject("NameDesigner");
            DontDestroyOnLoad(host);
            host.AddComponent<DesignerWindow>();
            Log.LogInfo("Name Designer loaded. " + Settings.ToggleKey.Value + " opens the window.");
        }
    }
}
