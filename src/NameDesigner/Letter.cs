using BepInEx;
using Newtonsoft.Json;
using UnityEngine;

namespace NameDesigner
{
    // One character of a session name.
    internal sealed class Letter
    {
        public string Text;
        public string Color; // hex without the leading '#', null for "whatever colour the name tag draws in"

        public bool IsBlank
        {
            // A null, empty or all-space Text counts as blank.
            get { return string.IsNullOrWhiteSpace(Text); }
        }
    }
}
