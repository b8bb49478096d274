using OnTogetherMods.Shared;
using TMPro;
using UnityEngine;

namespace NameDesigner
{
    // The one place that reads and writes the game. Rectangles are in PanelStack's layout units:
    // 1080 high, top-left origin.
    internal static class Game
    {
        // The PlayerPrefs key the game keeps the player's name under.
        const string NameKey = "PlayerName";

        // The main menu's Create Session panel is up.
        internal static bool MenuBoxShowing => MenuBox() != null;

        // The menu box, or another mod's session-name box.
        internal static bool SessionBoxShowing => MenuBoxShowing || SessionNameLink.BoxShowing;

        // The session-name box of the Create Session panel, null while the panel is down.
        static TMP_InputField MenuBox()
        {
            MainMenu menu = MonoSingleton<MainMenu>.I;
            if (menu == null || menu.CreateSessionPanel == null || !menu.CreateSessionPanel.activeInHierarchy) return null;
            return menu.SessionNameInput;
        }

        internal static bool SessionBoxBounds(out Rect bounds)
        {
            // Screen pixels become layout units.
            float scale = 1080f / Screen.height;
            bounds = default;
            if (MenuBoxShowing)
            {
                var panel = MonoSingleton<MainMenu>.I.CreateSessionPanel.transform as RectTransform;
                if (panel == null) return false;
                // An overlay canvas's world corners are screen pixels counted up from the bottom:
                // 0 is the bottom-left corner and 2 the top-right.
                var corners = new Vector3[4];
                panel.GetWorldCorners(corners);
                bounds = new Rect(corners[0].x * scale, (Screen.height - corners[2].y) * scale,
                                  (corners[2].x - corners[0].x) * scale, (corners[2].y - corners[0].y) * scale);
                return true;
            }
            if (!SessionNameLink.BoxBounds(out Rect box)) return false;
            bounds = new Rect(box.x * scale, box.y * scale, box.width * scale, box.height * scale);
            return true;
        }

        // The showing box's text, the menu box first; null when none shows.
        internal static string ReadSession()
        {
            TMP_InputField box = MenuBox();
            return box != null ? box.text : SessionNameLink.ReadBox();
        }

        // Returns what the box holds afterwards, which is not always what was written.
        internal static string WriteSession(string text)
        {
            TMP_InputField box = MenuBox();
            if (box != null) box.text = text;
            else SessionNameLink.WriteBox(text);
            return ReadSession();
        }

        internal static int SessionLimit()
        {
            TMP_InputField box = MenuBox();
            int limit = box != null ? box.characterLimit : SessionNameLink.BoxLimit;
            // A box with no limit of its own takes the design's.
            return limit > 0 ? limit : Design.MaxLetters;
        }

        internal static int NameLimit() => Design.MaxLetters;

        internal static string SavedName() => PlayerPrefs.GetString(NameKey, "");

        // The local player's label as it stands while in a world, else the saved name.
        internal static string CurrentName()
        {
            PlayerController player = LocalPlayer();
            return player != null ? player.PlayerNameText.text : SavedName();
        }

        // Saves the name and, while the local player is in a world, puts it on their label.
        // Returns whether it went live.
        internal static bool ApplyName(string rich)
        {
            PlayerPrefs.SetString(NameKey, rich);
            PlayerPrefs.Save();
            PlayerController player = LocalPlayer();
            if (player == null) return false;
            player.PlayerNameText.text = rich;
            return true;
        }

        internal static TMP_FontAsset NameFont() => PlayerNames.NameTagFont();

        // The menu box's font while it shows, else null.
        internal static TMP_FontAsset SessionFont()
        {
            TMP_InputField box = MenuBox();
            return box != null ? box.fontAsset : null;
        }

        // Only a player with a label counts, since that label is where the name shows.
        static PlayerController LocalPlayer()
        {
            foreach (PlayerController player in Object.FindObjectsByType<PlayerController>(FindObjectsSortMode.None))
                if (player.IsLocalPlayer && player.PlayerNameText != null) return player;
            return null;
        }
    }
}
