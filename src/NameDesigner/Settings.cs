/*
 * Binds four entries in the plug-in's BepInEx config file under General and Debug. Bind returns
 * the value already saved in the file when there is one, and otherwise writes the default given
 * here, so each entry holds the player's current choice.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace NameDesigner
{
    // What the player can change in BepInEx/config, read by the window every frame.
    internal sealed class Settings
    {
        public readonly ConfigEntry<KeyCode> ToggleKey;
        public readonly ConfigEntry<bool> ShowIcon;
        public readonly ConfigEntry<bool> OpenWithCreateSession;
        public readonly ConfigEntry<bool> DebugLog;

        public Settings(ConfigFile config)
        {
            // The section and key strings name each saved value; renaming either one makes BepInEx
            // start again from the default.
            ToggleKey = config.Bind("General", "ToggleKey", KeyCode.F8, "The key that opens and closes the Name Designer window.");
            ShowIcon = config.Bind("General", "ShowIcon", true, "Show the Name Designer icon in the top-right icon bar.");
            OpenWithCreateSession = config.Bind("General", "OpenWithCreateSession", true,
                "Open the window on the Session tab by itself when the main menu's Create Session box appears.");
            DebugLog = config.Bind("Debug", "DebugLog", false, "Log where the Create Session box was found on screen.");
        }
    }
}
