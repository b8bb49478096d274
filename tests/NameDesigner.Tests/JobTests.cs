using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace NameDesigner.Tests
{
    // One test a job, each played from the host as a player would.
    public sealed class JobTests
    {
        [Fact]
        public void StartLoadsThePluginWritesTheSettingsAndShowsTheIconWithTheWindowClosed()
        {
            // With no settings text given, the plugin writes its default settings file, which the
            // next lines read back.
            using var play = new Play();
            Assert.Contains("[Info:Name Designer] Name Designer loaded.", play.Log);
            string cfg = File.ReadAllText(Path.Combine(play.Folder, Plugin.Guid + ".cfg"));
            foreach (string line in new[] { "ToggleKey = F8", "ShowIcon = True", "OpenWithCreateSession = True", "DebugLog = False" })
                Assert.Contains(line, cfg);
            // Exactly four lines starting with "## " are expected, one for each setting checked
            // above.
            Assert.Equal(4, cfg.Split('\n').Count(l => l.StartsWith("## ")));
            Assert.False(play.Shows("F8 to close"));
            Engine.Drawn icon = play.Drawn("NameDesigner");
            Assert.Equal("toggle off", icon.Kind);
            // The icon is expected near the top-right corner, with its right edge past 1880 and
            // its top above 20.
            Assert.True(icon.Rect.xMax > 1880 && icon.Rect.y < 20);
        }

        [Fact]
        public void TheSettingsFileChangesTheKeyAndHidesTheIcon()
        {
            // Only two settings are given here: F8 must then do nothing, F9 must open the window,
            // and the window's hint must name the new key.
            using var play = new Play("[General]\nToggleKey = F9\nShowIcon = false\n");
            play.Run("press F8");
            Assert.False(play.Shows("F8 to close"));
            play.Run("press F9");
            Assert.True(play.Shows("F9 to close"));
            Assert.DoesNotContain(Engine.Screen, d => d.Text == "NameDesigner");
        }

        [Fact]
        public void TheKeyAndTheIconOpenAndCloseAndEnterEscapeOrAClickAwayBlurTheField()
        {
            using var play = new Play();
            play.Run("press F8");
            Assert.True(play.Shows("F8 to close"));
            play.Run("press F8");
            Assert.False(play.Shows("F8 to close"));
            play.Run("chat open", "press F8");
            Assert.False(play.Shows("F8 to close"));
            play.Run("chat close");
            play.Click(play.Drawn("NameDesigner"));
            Assert.True(play.Shows("F8 to close"));
            Assert.Equal("toggle on", play.Drawn("NameDesigner").Kind);

            // Each pass focuses the field first, then checks that Return, Escape and a click far
            // from the window each end typing without closing the window.
            foreach (string blur in new[] { "press Return", "press Escape", "click 1000 900" })
            {
                play.Click(play.Field);
                Assert.Equal("IsTyping True, HoldsKeys True, IsMouseOver True", play.State("IsTyping"));
                play.Run(blur);
                Assert.StartsWith("IsTyping False", play.State("IsTyping"));
                Assert.True(play.Shows("F8 to close"));
            }
            play.Click(play.Drawn("NameDesigner"));
            Assert.False(play.Shows("F8 to close"));
        }

        [Fact]
        public void TypedLettersKeepTheirColoursThroughEditsAndTheLimitHolds()
        {
            using var play = new Play();
            play.Run("press F8");
            play.Type("Alice");
            // As the expected preview shows, swatch 0 gives FF5C5C and swatch 4 gives 4D96FF; tile
            // 0 is the A and tile 4 is the e.
            play.Click(play.Tile(0));
            play.Click(play.Swatch(0));
            play.Click(play.Tile(4));
            play.Click(play.Swatch(4));
            // Select the "e" and type over it.
            Rect field = play.Field.Rect;
            // The drag starts 8 + 4 × 7.5 = 38 units right of the field's left edge, four letter
            // widths of 7.5 in, which is the left of the e, and ends just inside the right edge.
            play.Drag(new Vector2(field.x + 8 + 4 * 7.5f, field.center.y), new Vector2(field.xMax - 5, field.center.y));
            play.Run("type ia");
            // Both typed letters replace the blue e and take its colour, so "ia" shares one tag,
            // while "lic", never coloured, stays outside any tag.
            Assert.Equal("<#FF5C5C>A</color>lic<#4D96FF>ia</color>", play.Preview.Text);
            // Fifty letters run past the cap, and the field must keep exactly Design.MaxLetters.
            play.Type(new string('x', 50));
            Assert.Equal(Design.MaxLetters, play.Field.Text.Length);
        }

        [Fact]
        public void ClicksShiftCtrlDragsTheColonAndGapsPickLettersAndTheTipSaysSo()
        {
            using var play = new Play();
            play.Run("press F8");
            play.Type("Alice");
            // With no letters picked, the pick is the whole name.
            Assert.Equal("Colouring the whole name. Click letters to colour just those.", play.Tip);
            play.Click(play.Tile(1));
            Assert.StartsWith("Colouring 1 letter.", play.Tip);
            // Clicking a picked tile again unpicks it, which leaves nothing picked and so falls
            // back to the whole name.
            play.Click(play.Tile(1));
            Assert.StartsWith("Colouring the whole name.", play.Tip);
            play.Click(play.Tile(1));
            // Shift extends from the last click at tile 1 to tile 3, which picks letters 1, 2 and
            // 3.
            play.Click(play.Tile(3), "shift");
            Assert.StartsWith("Colouring 3 letters.", play.Tip);
            // Ctrl toggles one tile: adding tile 4 makes four, and ctrl on tile 2 then removes it,
            // leaving three.
            play.Click(play.Tile(4), "ctrl");
            Assert.StartsWith("Colouring 4 letters.", play.Tip);
            play.Click(play.Tile(2), "ctrl");
            Assert.StartsWith("Colouring 3 letters.", play.Tip);
            // A drag from tile 0 to tile 1 replaces the earlier pick rather than adding to it,
            // leaving two letters.
            play.Drag(play.Tile(0).Rect.center, play.Tile(1).Rect.center);
            Assert.StartsWith("Colouring 2 letters.", play.Tip);
            // Alice has tiles 0 to 4, so tile 5 is the colon that follows the name in chat.
            play.Click(play.Tile(5));
            Assert.StartsWith("Colouring the colon in chat.", play.Tip);
            // One unit right of tile 0 lies the gap between tiles; a click there clears the pick
            // back to the whole name.
            play.Click(play.Tile(0).Rect.xMax + 1, play.Tile(0).Rect.center.y);
            Assert.StartsWith("Colouring the whole name.", play.Tip);
        }

        [Fact]
        public void SwatchesTheHexBoxThePickerAndNoColourColourThePickAndThePickerFollows()
        {
            using var play = new Play();
            play.Run("press F8");
            play.Type("Bob");
            play.Click(play.Tile(0));
            play.Click(play.Swatch(0));
            Assert.Equal("<#FF5C5C>B</color>ob", play.Preview.Text);
            Rect hex = play.Hex.Rect;
            // Dragging from just inside the hex box's left edge to just inside its right edge
            // selects all its text, so the typing replaces it.
            play.Drag(new Vector2(hex.x + 1, hex.center.y), new Vector2(hex.xMax - 1, hex.center.y));
            play.Run("type 00F");
            // After three digits the box holds 00F and the preview is unchanged; the next type
            // makes the box hold 00FF00, which does apply.
            Assert.Equal("<#FF5C5C>B</color>ob", play.Preview.Text);
            play.Run("type F00");
            Assert.Equal("<#00FF00>B</color>ob", play.Preview.Text);

            // The square's top-right corner is the strip's hue at full strength; the strip's top
            // quarter is hue 0.75.
            Engine.Drawn square = Engine.Screen.First(d => d.Kind == "texture" && d.Rect.width == 150);
            Engine.Drawn strip = Engine.Screen.First(d => d.Kind == "texture" && d.Rect.width == 22);
            play.Click(play.Tile(1));
            // The square drag ends 50 units right of and above the top-right corner, so the pick
            // is expected to clamp to that corner at full saturation and brightness.
            play.Drag(square.Rect.center, new Vector2(square.Rect.xMax + 50, square.Rect.y - 50));
            play.Drag(strip.Rect.center, new Vector2(strip.Rect.center.x, strip.Rect.y + strip.Rect.height / 4));
            // Hue 0.75 is 270 degrees, halfway from blue to magenta, so at full strength red is
            // 0.5 (0x80), green is 0 and blue is 1, giving 8000FF on the o.
            Assert.Equal("<#00FF00>B</color><#8000FF>o</color>b", play.Preview.Text);

            play.Click(play.Tile(0));
            // Picking a single coloured letter loads its colour into the hex box.
            Assert.Equal("00FF00", play.Hex.Text);
            play.Click(play.Drawn("No colour"));
            // No colour removes the B's tag entirely instead of setting B to some colour.
            Assert.Equal("B<#8000FF>o</color>b", play.Preview.Text);
            play.Click(play.Drawn("Whole name"));
            Assert.StartsWith("Colouring the whole name.", play.Tip);
            // With B now uncoloured, the whole-name pick shows 8000FF, the o's colour and the only
            // one left.
            Assert.Equal("8000FF", play.Hex.Text);
        }

        [Fact]
        public void GradientBlendsTheEndsRainbowSpreadsHuesAndBothRefuseWhatTheyCannotDo()
        {
            using var play = new Play();
            play.Run("press F8");
            play.Type("Bob");
            play.Click(play.Tile(0));
            // A one-letter pick cannot hold a gradient, so the button is refused with a message.
            play.Click(play.Drawn("Gradient"));
            Assert.True(play.Shows("A gradient needs at least 2 letters"));
            play.Click(play.Drawn("Whole name"));
            // The whole name is picked but no letter has a colour yet, so the two ends match and
            // the gradient is refused.
            play.Click(play.Drawn("Gradient"));
            Assert.True(play.Shows("Give the first and last letters different colours, then click Gradient."));
            play.Click(play.Tile(0));
            play.Click(play.Swatch(0));
            play.Click(play.Tile(2));
            play.Click(play.Swatch(4));
            play.Click(play.Drawn("Whole name"));
            play.Click(play.Drawn("Gradient"));
            // For three letters the middle one sits at t = 0.5 between the ends; the expected hex
            // is built with the same Lerp and ToHex calls rather than written out.
            string middle = Design.ToHex(Color.Lerp(Design.FromHex("FF5C5C"), Design.FromHex("4D96FF"), 0.5f));
            Assert.Equal("<#FF5C5C>B</color><#" + middle + ">o</color><#4D96FF>b</color>", play.Preview.Text);
            play.Click(play.Drawn("Rainbow"));
            // Rainbow starts from the first letter's colour. The hues run at about 0, 144 and 288
            // degrees, and each keeps FF5C5C's saturation and full brightness.
            Assert.Equal("<#FF5C5C>B</color><#5CFF9D>o</color><#DE5CFF>b</color>", play.Preview.Text);
        }

        [Fact]
        public void ApplyingSavesOutOfAWorldGoesLiveInOneAndResetGoesBack()
        {
            using var play = new Play();
            play.Run("press F8");
            Assert.False(play.Enabled("Apply name"));
            play.Type("Bob");
            play.Click(play.Swatch(0));
            play.Click(play.Drawn("Apply name"));
            // Without a world the name is only stored, and Apply name is disabled again until the
            // design changes.
            Assert.True(play.Shows("Name saved. Everyone sees it when you join a world."));
            Assert.False(play.Enabled("Apply name"));
            Assert.Equal("saved name: \"<#FF5C5C>Bob</color>\"", play.State("saved name"));
            play.Run("join");
            // Joining a world puts the saved name on the local player's label.
            Assert.Equal("local player's label: \"<#FF5C5C>Bob</color>\"", play.State("local player"));
            // The typed s joins the red run by taking its neighbour's colour, as the applied label
            // then shows.
            play.Type("s");
            play.Click(play.Drawn("Apply name"));
            Assert.True(play.Shows("Name applied. Everyone sees it now."));
            Assert.Equal("local player's label: \"<#FF5C5C>Bobs</color>\"", play.State("local player"));
            play.Type("y");
            // Reset drops the unapplied y and returns the field to the applied Bobs.
            play.Click(play.Drawn("Reset"));
            Assert.Equal("Bobs", play.Field.Text);
            Assert.True(play.Shows("Back to your current name"));
            play.Erase();
            // After the field is erased, a lone space is typed; a blank name keeps Apply name
            // disabled.
            play.Run("type  ");
            Assert.False(play.Enabled("Apply name"));
        }

        [Fact]
        public void TheCreateSessionBoxOpensTheSessionTabBesideItAndTheTwoFollowEachOther()
        {
            // Debug logging is switched on so that the Create Session box's position appears in
            // the log.
            using var play = new Play("[Debug]\nDebugLog = true\n");
            play.Run("menu open");
            // Opening the menu opens the window on the Session tab by itself.
            Assert.Equal("toggle on", play.Drawn("Session").Kind);
            Assert.Contains("Create Session box at (x:660.00, y:340.00, width:600.00, height:400.00)", play.Log);
            // The box spans x 660 to 660 + 600 = 1260; the title's x less 10 is expected at 1280,
            // which is 20 past that edge.
            Assert.Equal(1280, play.Drawn("<b>NAME DESIGNER</b>").Rect.x - 10);
            play.Type("Party");
            Assert.Equal("Create Session box: shown \"Party\"", play.State("Create Session"));
            Assert.True(play.Shows("The Create Session box uses this name."));
            // Text typed into the menu box flows back into the field.
            play.Run("menu text Fun");
            Assert.Equal("Fun", play.Field.Text);
            play.Click(play.Drawn("Clear"));
            Assert.Equal("", play.Field.Text);
            Assert.Equal("Create Session box: shown \"\"", play.State("Create Session"));
            play.Run("menu close");
            Assert.False(play.Shows("F8 to close"));

            // A second Play with OpenWithCreateSession off must leave the window shut for the same
            // menu step.
            using var shut = new Play("[General]\nOpenWithCreateSession = false\n");
            shut.Run("menu open");
            Assert.False(shut.Shows("F8 to close"));
        }

        [Fact]
        public void AnotherModsBoxOpensTheSessionTabAndTakesItsLetterLimit()
        {
            using var play = new Play();
            // Both script steps run before the checks; together they open the Session tab with
            // that mod's hint.
            play.Run("box show", "box designer");
            Assert.Equal("toggle on", play.Drawn("Session").Kind);
            Assert.True(play.Shows("In Session Manager's name box. Click Rename there."));
            play.Type(new string('z', 30));
            // Of 30 typed letters only 24 reach the box, which is that box's own limit in place of
            // Design.MaxLetters.
            Assert.Equal("other mod's session box: shown \"" + new string('z', 24) + "\"", play.State("other mod's session box"));
            play.Run("box text Pals");
            Assert.Equal("Pals", play.Field.Text);
            play.Run("box hide");
            Assert.False(play.Shows("F8 to close"));
        }

        [Fact]
        public void AnotherModsCardOpensTheNameTabBesideItAndClosesWithIt()
        {
            using var play = new Play();
            play.Run("card show", "card designer");
            Assert.Equal("toggle on", play.Drawn("Name").Kind);
            // The first drawn item of kind "box" is taken as the window body.
            Engine.Drawn body = Engine.Screen.First(d => d.Kind == "box");
            Assert.Equal(440, body.Rect.x);
            // The window is 500 by 513 here, as in the other tests, and DesignerBounds and the
            // click blocker report that same rectangle.
            Assert.Equal("DesignerBounds: (x:440.00, y:243.50, width:500.00, height:513.00)", play.State("DesignerBounds"));
            Assert.Equal("click blocker: on (x:440.00, y:243.50, width:500.00, height:513.00)", play.State("click blocker"));
            play.Run("card hide");
            Assert.False(play.Shows("F8 to close"));
        }

        [Fact]
        public void PresetsSaveReplaceOnASecondClickAndLoadAfterARestart()
        {
            string folder;
            using (var play = new Play())
            {
                folder = play.Folder;
                play.Run("press F8");
                // A lone space counts as no name, so saving is refused and all five slots stay
                // Empty.
                play.Type(" ");
                play.Click(play.Drawn("Save 1"));
                Assert.True(play.Shows("Type a name first"));
                Assert.Equal(5, Engine.Screen.Count(d => d.Text == "Empty"));
                play.Type("Bob");
                play.Click(play.Swatch(0));
                play.Click(play.Drawn("Save 1"));
                Assert.True(play.Shows("Saved to preset 1"));
                // The slot label keeps the leading space typed earlier and gives each letter its
                // own full colour tag.
                string saved = " <color=#FF5C5C>B</color><color=#FF5C5C>o</color><color=#FF5C5C>b</color>";
                // Changing the design and saving into a filled slot first asks Replace? instead of
                // writing.
                play.Type("!");
                play.Click(play.Drawn("Save 1"));
                Assert.True(play.Shows("Replace?"));
                // After four waits the slot is clicked again, and the old design is still shown
                // until Replace? itself is clicked.
                play.Run("wait 4");
                play.Click(play.Drawn("Save 1"));
                Assert.True(play.Shows(saved));
                play.Click(play.Drawn("Replace?"));
                Assert.False(play.Shows(saved));

                play.Click(play.Drawn("Session"));
                // On the Session tab the empty slots are disabled, since there is nothing in them
                // to load.
                Assert.False(play.Enabled("Empty"));
                play.Type(new string('s', 30));
                // The second preset is saved from the Session tab with 30 letters typed; the next
                // Play loads it under a box limit of 24.
                play.Click(play.Drawn("Save 2"));
            }
            // A new Play on the same folder reads back the presets file that the first one wrote.
            using (var play = new Play(folder: folder))
            {
                play.Run("press F8");
                // The preset 1 button is found by the ! that only its saved design holds.
                play.Click(Engine.Screen.First(d => d.Kind == "button" && d.Text.Contains("!")));
                Assert.Equal(" Bob!", play.Field.Text);
                Assert.True(play.Shows("Loaded preset 1. Click Apply name to use it."));
                play.Run("box show", "box designer");
                play.Click(Engine.Screen.First(d => d.Kind == "button" && d.Text.Contains("sss")));
                Assert.True(play.Shows("Loaded preset 2"));
                // Preset 2 is cut to the other mod's box limit of 24 as it loads.
                Assert.Equal(new string('s', 24), play.Field.Text);
            }
        }

        [Fact]
        public void ThePreviewShowsTheColouredNameInTheFontOfWhereItGoes()
        {
            using var play = new Play();
            play.Run("join", "press F8", "wait 1");
            play.Erase();
            // An empty field shows a placeholder, "(empty)", in white with alpha 66, in place of
            // the name.
            Assert.Equal("<color=#FFFFFF66>(empty)</color>", play.Preview.Text);
            play.Type("Bob");
            play.Click(play.Swatch(0));
            Assert.Equal("<#FF5C5C>Bob</color>", play.Preview.Text);
            // In a world on the Name tab the preview is drawn in the name tag's font; on the
            // Session tab with the menu open it switches to the menu's font.
            Assert.Equal("text in NameTag", play.Preview.Kind);
            play.Run("menu open");
            play.Click(play.Drawn("Session"));
            play.Type("Party");
            Assert.Equal("text in Menu", play.Preview.Kind);
        }

        [Fact]
        public void OtherCodeSeesTypingAndTheMouseAndALockedCursorHidesTheWindow()
        {
            using var play = new Play();
            play.Run("press F8");
            play.Click(play.Field);
            Assert.Equal("IsTyping True, HoldsKeys True, IsMouseOver True", play.State("IsTyping"));
            // The click blocker covers the window's 500 by 513 rectangle at its place near the
            // top-left.
            Assert.Equal("click blocker: on (x:10.00, y:10.00, width:500.00, height:513.00)", play.State("click blocker"));
            play.Run("move 1000 900");
            // Moving the mouse away clears only IsMouseOver; the field stays focused.
            Assert.Equal("IsTyping True, HoldsKeys True, IsMouseOver False", play.State("IsTyping"));
            play.Run("cursor lock");
            Assert.False(play.Shows("F8 to close"));
            Assert.DoesNotContain(Engine.Texts(), t => t.Text.Contains("(empty)"));
            // With the cursor locked, the window and its placeholder are gone, keys are released
            // and the click blocker is off, though IsTyping stays True.
            Assert.Equal("IsTyping True, HoldsKeys False, IsMouseOver False", play.State("IsTyping"));
            Assert.Equal("click blocker: off", play.State("click blocker"));
            play.Run("cursor free");
            Assert.True(play.Shows("F8 to close"));
            Assert.Contains(Engine.Texts(), t => t.Text.Contains("(empty)"));
        }

        [Fact]
        public void OtherModsShowTheAppliedNameThroughTheSharedHelpers()
        {
            using var play = new Play();
            play.Run("join", "press F8");
            play.Erase();
            // In "Al", tile 2 is the colon, so the colon takes the blue swatch while both letters
            // are red.
            play.Type("Al");
            play.Click(play.Swatch(0));
            play.Click(play.Tile(2));
            play.Click(play.Swatch(4));
            play.Click(play.Drawn("Apply name"));
            // The colon's colour is left open, and the helpers close it.
            Assert.Equal("as other mods show it: Of \"<#FF5C5C>Al</color></color><#4D96FF></color>\", WithoutTags \"Al\", "
                + "Plain \"‹#FF5C5C>Al‹/color>‹/color>‹#4D96FF>‹/color>\"",
                play.State("as other mods"));
        }

        [Fact]
        public void TheIconShowsItsStateItsTooltipWithTheKeyAndTakesClicks()
        {
            using var play = new Play();
            Engine.Drawn icon = play.Drawn("NameDesigner");
            // Play.At builds a move step to the icon's centre; hovering there shows a tooltip that
            // names the key.
            play.Run(Play.At("move", icon.Rect.center));
            Assert.True(play.Shows("Name Designer (F8)"));
            play.Run("move 1000 900");
            Assert.False(play.Shows("Name Designer (F8)"));
            play.Click(icon);
            Assert.Equal("toggle on", play.Drawn("NameDesigner").Kind);
            play.Click(icon);
            Assert.Equal("toggle off", play.Drawn("NameDesigner").Kind);
            Assert.False(play.Shows("F8 to close"));
        }
    }
}
