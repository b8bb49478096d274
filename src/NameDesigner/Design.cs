using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace NameDesigner
{
    // The name being built: an ordered sequence of letters, each carrying its own hex colour, plus
    // the colour the ':' that joins actions to requests picks up. Letters are grapheme clusters, so
    // an emoji and the combining marks riding on it always resize as one.
    //
    // ToRichText writes the short tag form (<#RRGGBB>, </color>); ToGuiText writes the
    // "color=#RRGGBB" form used by the colour widgets.
    internal sealed class Design
    {
        public const int MaxLetters = 40;

        public readonly List<Letter> Letters = new List<Letter>();

        // Six hex digits without '#', matching <name color="FF8000">; null = inherit the base tint.
        public string ColonColor;

        public int Count => Letters.Count;

        public string Plain
        {
            get
            {
                var sb = new StringBuilder();
                foreach (var letter in Letters)
                    sb.Append(letter.Text);
                return sb.ToString();
            }
        }

        public bool IsBlank => string.IsNullOrWhiteSpace(Plain);

        public Design Clone()
        {
            var design = new Design { ColonColor = ColonColor };
            // Each letter is copied into a new Letter, so editing the clone never changes the
            // source.
            foreach (var letter in Letters)
                design.Letters.Add(new Letter { Text = letter.Text, Color = letter.Color });
            return design;
        }

        public void Trim(int maxLetters)
        {
            // maxLetters must not be negative; a negative value makes RemoveRange throw.
            if (Letters.Count > maxLetters) Letters.RemoveRange(maxLetters, Letters.Count - maxLetters);
        }

        // Take a new string of the whole name: keep the colours of what's unchanged, invent one for
        // whatever is new - beside an edit, else from the nearest survivor.
        public void SetText(string text, int maxLetters)
        {
            var newLetters = SplitLetters(Clean(text));
            // Trimming happens before the diff, so head and tail are matched against letters that
            // will actually be kept.
            if (newLetters.Count > maxLetters) newLetters.RemoveRange(maxLetters, newLetters.Count - maxLetters);

            int head = 0;
            while (head < newLetters.Count && head < Letters.Count && newLetters[head] == Letters[head].Text) head++;
            int tail = 0;
            // The tail may not reach into the matched head. For old "aa" and new "aaa", head is 2
            // and tail stays 0, so exactly one letter counts as new.
            while (tail < newLetters.Count - head && tail < Letters.Count - head
                   && newLetters[newLetters.Count - 1 - tail] == Letters[Letters.Count - 1 - tail].Text) tail++;

            var oldMiddle = Letters.GetRange(head, Letters.Count - head - tail);
            // The colour to the left of the edit wins, then the one to its right. It is null only
            // when no letter survives at either end.
            string flank = head > 0 ? Letters[head - 1].Color
                         : tail > 0 ? Letters[Letters.Count - tail].Color : null;

            var middle = new List<Letter>();
            for (int i = head; i < newLetters.Count - tail; i++)
            {
                int o = i - head;
                // Edited letters take over the old middle's colours position by position. Any
                // extra letters repeat the last old colour. For old "abc" and new "aXYc", both X
                // and Y take b's colour.
                string color = o < oldMiddle.Count ? oldMiddle[o].Color
                             : oldMiddle.Count > 0 ? oldMiddle[oldMiddle.Count - 1].Color : flank;
                middle.Add(new Letter { Text = newLetters[i], Color = color });
            }

            // oldMiddle.Count is the number of letters between head and tail. They are removed
            // first so the insert lands where they stood.
            Letters.RemoveRange(head, oldMiddle.Count);
            Letters.InsertRange(head, middle);
        }

        // Turn it in for <name color="FF8000">. A new tag is opened only when a letter's colour
        // differs from the open one; a blank letter never takes a colour; the ':' colour is left
        // open at the end.
        public string ToRichText()
        {
            var sb = new StringBuilder();
            string open = null;
            foreach (var letter in Letters)
            {
                // A blank letter neither opens nor closes a tag, so it sits inside whatever colour
                // is open.
                if (!letter.IsBlank && letter.Color != open)
                {
                    if (open != null) sb.Append("</color>");
                    // A null-coloured letter after a coloured one closes the tag and opens none.
                    // Letters a and b in FF0000 followed by an uncoloured c give
                    // "<#FF0000>ab</color>c".
                    if (letter.Color != null) sb.Append("<#").Append(letter.Color).Append('>');
                    open = letter.Color;
                }
                sb.Append(letter.Text);
            }
            if (open != null) sb.Append("</color>");
            if (ColonColor != null) sb.Append("</color><#").Append(ColonColor).Append('>');
            return sb.ToString();
        }

        // Every coloured letter in its own tag, followed by a coloured ':' if one is set.
        public string ToGuiText()
        {
            var sb = new StringBuilder();
            foreach (var letter in Letters)
            {
                if (letter.Color != null && !letter.IsBlank)
                    sb.Append("<color=#").Append(letter.Color).Append('>').Append(letter.Text).Append("</color>");
                else sb.Append(letter.Text);
            }
            if (ColonColor != null) sb.Append("<color=#").Append(ColonColor).Append(">:</color>");
            return sb.ToString();
        }

        // Read back a styled string: each letter takes the colour of the innermost open tag, and
        // tags that can't be read are skipped and reported through "dropped". With withColon, a
        // colour tag still open right at the end becomes the ':' colour.
        public static Design Parse(string styled, bool withColon, out bool dropped)
        {
            dropped = false;
            var design = new Design();
            if (string.IsNullOrEmpty(styled)) return design;

            var chars = new StringBuilder();
            var letterColors = new List<string>();       // colour of the tag open above each kept char
            var stack = new List<string>();              // colours of the currently open tags
            var colorsAt = new List<int>();              // text position where each open tag began

            for (int i = 0; i < styled.Length; i++)
            {
                char c = styled[i];
                if (c == '<')
                {
                    int end = styled.IndexOf('>', i + 1);
                    // With no '>' after it, the '<' falls through and IsAllowed discards it
                    // without setting dropped.
                    if (end > i)
                    {
                        if (!ReadTag(styled.Substring(i + 1, end - i - 1).Trim(), stack)) dropped = true;
                        // Comparing stack depth before and after ReadTag shows whether a tag was
                        // pushed or popped. A close with an empty stack, or an unreadable tag,
                        // changes neither list.
                        if (colorsAt.Count > stack.Count) colorsAt.RemoveAt(colorsAt.Count - 1);
                        else if (colorsAt.Count < stack.Count) colorsAt.Add(chars.Length);
                        i = end;
                        continue;
                    }
                }
                if (IsAllowed(c))
                {
                    chars.Append(c);
                    letterColors.Add(stack.Count > 0 ? stack[stack.Count - 1] : null);
                }
            }

            string text = chars.ToString();
            var starts = StringInfo.ParseCombiningCharacters(text);
            // Each letter takes the colour of its first char. Input beyond MaxLetters is cut off.
            for (int k = 0; k < starts.Length && design.Letters.Count < MaxLetters; k++)
            {
                int start = starts[k];
                int len = (k + 1 < starts.Length ? starts[k + 1] : text.Length) - start;
                design.Letters.Add(new Letter { Text = text.Substring(start, len), Color = letterColors[start] });
            }

            // The ':' colour is only taken from a tag that opened after the last kept char.
            // "<#FF0000>Bob</color><#00FF00>" gives Bob in red and a green ':'. A tag left open
            // over letters does not count.
            if (withColon && stack.Count > 0 && colorsAt[colorsAt.Count - 1] == text.Length)
                design.ColonColor = stack[stack.Count - 1];
            return design;
        }

        // Update the stack for one tag. A closing tag or a readable colour returns true; any
        // other tag leaves the stack alone and returns false.
        private static readonly Dictionary<string, string> NamedColors =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "red", "FF0000" }, { "lightblue", "ADD8E6" }, { "blue", "0000FF" }, { "grey", "808080" },
            { "black", "000000" }, { "green", "00FF00" }, { "white", "FFFFFF" }, { "orange", "FF8000" },
            { "purple", "A020F0" }, { "yellow", "FFFF00" },
        };

        private static bool ReadTag(string tag, List<string> stack)
        {
            if (tag.Equals("/color", StringComparison.OrdinalIgnoreCase))
            {
                if (stack.Count > 0) stack.RemoveAt(stack.Count - 1);
                return true;
            }

            string lit = null;                 // "#hex" or a colour name
            if (tag.StartsWith("#", StringComparison.Ordinal)) lit = tag;
            else if (tag.StartsWith("color=", StringComparison.OrdinalIgnoreCase)) lit = tag.Substring(6).Trim().Trim('"', '\'');
            if (lit == null) return false;

            string color;
            if (lit.StartsWith("#", StringComparison.Ordinal)) color = NormalizeHex(lit.Substring(1));
            else if (!NamedColors.TryGetValue(lit, out color)) color = null;
            if (color == null) return false;

            stack.Add(color);
            return true;
        }

        // "DEADBE" -> "DEADBE", "FF0000AA" -> "FF0000", "#F00" -> "FF0000" (RGB). Six and eight
        // digits are RRGGBB(AA), three and four are their doubled forms, anything else isn't a colour.
        public static string NormalizeHex(string hex)
        {
            if (hex == null) return null;
            hex = hex.Trim().TrimStart('#');
            foreach (char c in hex)
                if (!Uri.IsHexDigit(c)) return null;

            switch (hex.Length)
            {
                case 3:
                case 4:
                    // In four-digit input the fourth digit is alpha and is dropped, so "F00A"
                    // gives "FF0000".
                    return new string(new[] { hex[0], hex[0], hex[1], hex[1], hex[2], hex[2] }).ToUpperInvariant();
                case 6:
                case 8:
                    return hex.Substring(0, 6).ToUpperInvariant();  // alpha is ignored, this is RGB
                default:
                    return null;
            }
        }

        // "RRGGBB" without '#', and back; an unreadable or missing value reads as white.
        public static string ToHex(UnityEngine.Color color) => ColorUtility.ToHtmlStringRGB(color);

        public static UnityEngine.Color FromHex(string hex) =>
            hex != null && ColorUtility.TryParseHtmlString("#" + hex, out var color) ? color : Color.white;

        private static List<string> SplitLetters(string text)
        {
            var letters = new List<string>();
            var enumerator = StringInfo.GetTextElementEnumerator(text);
            while (enumerator.MoveNext()) letters.Add(enumerator.GetTextElement());
            return letters;
        }

        // Anything a caller didn't type through the colour widgets is screened on the way in,
        // same as the colour tags themselves.
        private static string Clean(string text)
        {
            if (string.IsNullOrEmpty(text)) return "";
            var clean = new StringBuilder(text.Length);
            foreach (char c in text)
                if (IsAllowed(c)) clean.Append(c);
            return clean.ToString();
        }

        // Tag brackets and control characters are never kept as letters.
        private static bool IsAllowed(char c) => c != '<' && c != '>' && !char.IsControl(c);
    }
}
