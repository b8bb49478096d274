/*
 * Checks the rules under the player-facing flows directly: Design's text, colour, hex and
 * rich-text handling, PlayerNames' tag closing, the two cross-mod link classes, PanelStack
 * placement, Game's choice between session boxes, and the presets file's failure paths. Make and
 * Colors build a design from letters and per-letter colours and print it back, with - for a letter
 * left uncoloured.
 */
using System.IO;
using System.Linq;
using OnTogetherMods.Shared;
using UnityEngine;
using Xunit;

namespace NameDesigner.Tests
{
    // The rules the jobs rest on, and their error paths.
    public sealed class RuleTests
    {
        static Design Make(string text, params string[] colors)
        {
            var design = new Design();
            // The text is capped at Design.MaxLetters and the colours are then set by index, so
            // colors must not outnumber the letters.
            design.SetText(text, Design.MaxLetters);
            for (int i = 0; i < colors.Length; i++) design.Letters[i].Color = colors[i];
            return design;
        }

        static string Colors(Design design) => string.Join(",", design.Letters.Select(l => l.Color ?? "-"));

        [Fact]
        public void SetTextKeepsColoursAndGivesNewLettersTheirNeighbours()
        {
            Design d = Make("abc", "A", "B", "C");
            d.SetText("aXYc", 40);
            // b became XY, so both new letters take B, the colour of the letter they replaced.
            Assert.Equal("A,B,B,C", Colors(d));
            d = Make("aa", "A", "B");
            d.SetText("aaa", 40);
            Assert.Equal("A,B,B", Colors(d));
            d = Make("bc", "B", "C");
            d.SetText("abc", 40);
            // A letter inserted at the front has no left neighbour, so it takes its right
            // neighbour's B.
            Assert.Equal("B,B,C", Colors(d));
            d = Make("abc", "A", "B", "C");
            d.SetText("abcdef", 4);
            Assert.Equal("abcd", d.Plain);
            // A limit of 4 cuts abcdef to abcd, and the new d takes C from its left.
            Assert.Equal("A,B,C,C", Colors(d));
            d.SetText("a<b>\u0007", 40);
            // The angle brackets and the control character are dropped, leaving only a and b.
            Assert.Equal("ab", d.Plain);
        }

        [Fact]
        public void RichTextOpensATagOnlyWhereTheColourChangesAndParseReadsItBack()
        {
            Design d = Make("ab c", "F00000", "F00000", "F00000", null);
            // The three letters sharing F00000, the space included, share one tag, and the
            // uncoloured c sits outside any tag.
            Assert.Equal("<#F00000>ab </color>c", d.ToRichText());
            d.ColonColor = "00FF00";
            string rich = d.ToRichText();
            // A colon colour adds a closing tag, then opens its own tag at the end and leaves it
            // open for the colon that follows in chat.
            Assert.Equal("<#F00000>ab </color>c</color><#00FF00>", rich);

            Design back = Design.Parse(rich, true, out bool dropped);
            Assert.False(dropped);
            Assert.Equal("ab c", back.Plain);
            Assert.Equal("F00000,F00000,F00000,-", Colors(back));
            Assert.Equal("00FF00", back.ColonColor);
            Assert.Null(Design.Parse(rich, false, out _).ColonColor);
            // A tag left open over letters is theirs, not the colon's.
            Assert.Null(Design.Parse("<#FF0000>Bob", true, out _).ColonColor);

            back = Design.Parse("<size=20><color=red>R</color><color=\"#0f0\">G</size>", false, out dropped);
            // The size tag is not kept, which sets dropped; the named red and the quoted short
            // #0f0 both read back as full hex.
            Assert.True(dropped);
            Assert.Equal("FF0000,00FF00", Colors(back));
            Assert.Equal(Design.MaxLetters, Design.Parse(new string('x', 50), false, out _).Count);
        }

        [Fact]
        public void NormalizeHexTakesThreeFourSixOrEightDigits()
        {
            // Three digits are doubled, four drop the last digit as alpha, and a leading # and
            // surrounding spaces are removed, with lower case raised.
            Assert.Equal("FF0000", Design.NormalizeHex("#f00"));
            Assert.Equal("FF0000", Design.NormalizeHex("F00A"));
            Assert.Equal("DEADBE", Design.NormalizeHex(" deadbe "));
            Assert.Equal("FF0000", Design.NormalizeHex("FF0000AA"));
            Assert.Null(Design.NormalizeHex("FF"));
            Assert.Null(Design.NormalizeHex("GG0000"));
            Assert.Null(Design.NormalizeHex(null));
        }

        [Fact]
        public void ForTextClosesWhatIsLeftOpenAndNoparseHidesTags()
        {
            // Tags left open are closed at the end, in reverse order of opening.
            Assert.Equal("<b><#f00>Al</color></b>", PlayerNames.ForText("<b><#f00>Al"));
            Assert.Equal("<b><b>x</b></b>", PlayerNames.ForText("<b><b>x</b>"));
            // A closer takes its own opener even past another open tag.
            Assert.Equal("<b><i>x</b></i>", PlayerNames.ForText("<b><i>x</b>"));
            // Inside noparse nothing counts as a tag, so only the noparse itself is closed.
            Assert.Equal("<noparse></b><i></noparse>", PlayerNames.ForText("<noparse></b><i>"));
            Assert.Equal("<sprite=1>x", PlayerNames.ForText("<sprite=1>x"));
            Assert.Null(PlayerNames.Of(null));
        }

        [Fact]
        public void TheLinksGoStaleTwoFramesAfterTheyWereLastPublished()
        {
            using var play = new Play();
            SessionNameLink.ShowBox(new Rect(1, 2, 3, 4), () => "x", _ => { }, 9);
            NameDesignerLink.ShowCard(new Rect(1, 2, 3, 4));
            // Both links still read as showing two frames after publishing. One more frame makes
            // them stale, and the box's read, limit and flag fall back to null, 0 and false.
            Engine.Frames(2);
            Assert.True(SessionNameLink.BoxShowing);
            Assert.Equal(9, SessionNameLink.BoxLimit);
            Assert.True(NameDesignerLink.CardShowing);
            Engine.Frame();
            Assert.False(SessionNameLink.BoxShowing);
            Assert.Null(SessionNameLink.ReadBox());
            Assert.Equal(0, SessionNameLink.BoxLimit);
            Assert.False(NameDesignerLink.CardShowing);
        }

        [Fact]
        public void PlaceStacksRecentPanelsOfLowerOrderAndALockedCursorHides()
        {
            using var play = new Play();
            PanelStack.Place("low", 10, new Vector2(100, 200));
            PanelStack.Place("same", 50, new Vector2(100, 50));
            // high has order 50, so it stacks below low (order 10) but not below same (equal
            // order): y = 10 + 200 + 10 = 220.
            Assert.Equal(new Rect(10, 220, 300, 80), PanelStack.Place("high", 50, new Vector2(300, 80)));
            Engine.Frames(3);
            // After three frames the earlier panels no longer count as recent, so high goes back
            // to the top at y 10.
            Assert.Equal(new Rect(10, 10, 300, 80), PanelStack.Place("high", 50, new Vector2(300, 80)));
            Assert.False(PanelStack.Hidden);
            play.Run("cursor lock");
            Assert.True(PanelStack.Hidden);
        }

        [Fact]
        public void GameReadsTheMenuBoxBeforeAnotherModsAndFallsBackWithoutABoxOrAPlayer()
        {
            using var play = new Play();
            // With no box of either kind, reads give null, the limit falls back to MaxLetters and
            // there is no font.
            Assert.False(Game.SessionBoxShowing);
            Assert.False(Game.SessionBoxBounds(out _));
            Assert.Null(Game.ReadSession());
            Assert.Equal(Design.MaxLetters, Game.SessionLimit());
            Assert.Null(Game.SessionFont());

            play.Run("box show", "box text Pals");
            Assert.True(Game.SessionBoxShowing);
            Assert.False(Game.MenuBoxShowing);
            Assert.Equal("Pals", Game.ReadSession());
            Assert.Equal(24, Game.SessionLimit());
            Assert.True(Game.SessionBoxBounds(out Rect box));
            Assert.Equal(new Rect(700, 300, 520, 60), box);

            play.Run("menu open", "menu text Menu");
            // Once the menu box is open it wins for reading and for the limit; the write returns
            // the text and leaves the other mod's box at Pals.
            Assert.Equal("Menu", Game.ReadSession());
            Assert.Equal("Both", Game.WriteSession("Both"));
            Assert.Equal("other mod's session box: shown \"Pals\"", play.State("other mod's session box"));
            Assert.Equal(Design.MaxLetters, Game.SessionLimit());

            Assert.Equal("", Game.CurrentName());
            // With no player, ApplyName returns false, yet CurrentName afterwards gives the new
            // name.
            Assert.False(Game.ApplyName("<#FF0000>Ann</color>"));
            Assert.Equal("<#FF0000>Ann</color>", Game.CurrentName());
        }

        [Fact]
        public void AnUnreadablePresetsFileIsLoggedAndLeavesTheSlotsEmpty()
        {
            string folder;
            using (var play = new Play())
            {
                folder = play.Folder;
                // The broken JSON is left for the next Play on this folder to read when it starts.
                File.WriteAllText(Path.Combine(folder, "NameDesigner.presets.json"), "{ not json");
            }
            using (var play = new Play(folder: folder))
            {
                Assert.Contains("[Error:Name Designer] Couldn't read the presets file", play.Log);
                play.Run("press F8");
                Assert.Equal(5, Engine.Screen.Count(d => d.Text == "Empty"));

                // A folder where the file should be can't be written over.
                File.Delete(Path.Combine(folder, "NameDesigner.presets.json"));
                Directory.CreateDirectory(Path.Combine(folder, "NameDesigner.presets.json"));
                play.Type("Bob");
                play.Click(play.Drawn("Save 1"));
                Assert.True(play.Shows("Couldn't save the presets file. See the BepInEx log."));
                Assert.Contains("[Error:Name Designer] Couldn't save the presets file", play.Log);
            }
        }
    }
}
