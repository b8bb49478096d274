using System;
using System.IO;
using BepInEx;
using Newtonsoft.Json;

namespace NameDesigner
{
    // Five presets for each tab, kept in a JSON file beside BepInEx's config. A null slot is
    // empty.
    internal sealed class PresetStore
    {
        const int SlotCount = 5;

        public readonly Design[] Names = new Design[SlotCount];
        public readonly Design[] Sessions = new Design[SlotCount];

        sealed class SavedPresets
        {
            public Design[] Names;
            public Design[] Sessions;
        }

        static string FilePath => Path.Combine(Paths.ConfigPath, "NameDesigner.presets.json");

        // No file leaves every slot empty, and so does one that can't be read.
        public void Load()
        {
            Array.Clear(Names, 0, SlotCount);
            Array.Clear(Sessions, 0, SlotCount);
            if (!File.Exists(FilePath)) return;
            try
            {
                var saved = JsonConvert.DeserializeObject<SavedPresets>(File.ReadAllText(FilePath));
                Copy(saved?.Names, Names);
                Copy(saved?.Sessions, Sessions);
            }
            catch (Exception e)
            {
                Array.Clear(Names, 0, SlotCount);
                Array.Clear(Sessions, 0, SlotCount);
                Plugin.Log.LogError("Couldn't read the presets file " + FilePath + ": " + e.Message);
            }
        }

        public bool Save()
        {
            try
            {
                Directory.CreateDirectory(Paths.ConfigPath);
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(new SavedPresets { Names = Names, Sessions = Sessions }, Formatting.Indented));
                return true;
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Couldn't save the presets file " + FilePath + ": " + e.Message);
                return false;
            }
        }

        // A file with more slots than these keeps the first five.
        static void Copy(Design[] from, Design[] to)
        {
            if (from != null) Array.Copy(from, to, Math.Min(from.Length, SlotCount));
        }
    }
}
