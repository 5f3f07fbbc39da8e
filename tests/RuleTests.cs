/*
 * Runs each rule and error-path test through Sandbox.Run, so every test gets a fresh program
 * state. Each test starts a player through Session, either on the three simulated panels or on its
 * own config files and controllers. It then drives the player only through console commands such
 * as clicks, typed text and waits. Finally it checks the StockAndWorkspaceManager state, the drawn
 * controls, the screen text or a saved file. Session.Folder, set by each start, is where
 * AssertSaved writes its files, so a test must start the player before saving.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static Tests.Session;

namespace Tests
{
    /// <summary>The rules, branches and error paths that the jobs rest on.</summary>
    public class RuleTests
    {
        [Fact]
        public void PlaceLedCloth_FirstPanelKeepsItsPlaceThenTheLowestRightmostPanelIsTheAnchor() => Sandbox.Run(() =>
        {
            // Loads panel 7 (8 x 4), panel 8 (6 x 4) and panel 9 (4 x 4) into the stock and waits
            // for them to arrive.
            StartSimulated();
            Place(7);
            // The first panel placed in an empty workspace stays at the origin.
            Assert.Equal(Vector3.zero, Panel(7).LinkedWorkspaceLedCloth.transform.position);
            Place(8);
            // Nothing selected before 9: of the two panels whose tops tie, the rightmost is the anchor.
            Run("click 512 370");
            Place(9);
            LedCloth anchor = Panel(8).LinkedWorkspaceLedCloth, placed = Panel(9).LinkedWorkspaceLedCloth;
            // The new panel's left edge must meet the anchor's right edge and their tops must
            // match, to 4 decimal places.
            AssertRightOf(anchor, placed);
        });

        [Fact]
        public void AdjustPosition_LeavesAPanelFartherThanItsDiagonalFromAnyOther() => Sandbox.Run(() =>
        {
            StartSimulated();
            Place(7);
            Place(8);
            // The 6 x 4 panel's diagonal is 7.2 cm: 8 cm away, Snap leaves it.
            Apply("ShiftHorizontaly", "8");
            Vector3 shifted = Panel(8).LinkedWorkspaceLedCloth.transform.position;
            // The position is compared exactly, so any move made by Snap, however small, fails the
            // test.
            Click("Snap");
            Assert.Equal(shifted, Panel(8).LinkedWorkspaceLedCloth.transform.position);
        });

        [Fact]
        public void MoveLedCloth_DoesNothingWithFewerThanTwoWorkspacePanels() => Sandbox.Run(() =>
        {
            StartSimulated();
            Place(7);
            // With a single workspace panel, the shift must leave it at the origin.
            Apply("ShiftHorizontaly", "10");
            Assert.Equal(Vector3.zero, Panel(7).LinkedWorkspaceLedCloth.transform.position);
            // Calling the manager directly gives the same result: false, and no move.
            Assert.False(StockAndWorkspaceManager.Instance.MoveLedCloth(Panel(7), StockAndWorkspaceManager.Directions.Up, 1f));
        });

        [Fact]
        public void SelectLedCloth_RefusesThePanelOrItsCopyWhenAlreadySelected() => Sandbox.Run(() =>
        {
            StartSimulated();
            StockAndWorkspaceManager manager = StockAndWorkspaceManager.Instance;
            // The click on the stock camera makes panel 7 the selection, so selecting it again
            // must be refused.
            ClickPanel(7);
            Assert.False(manager.SelectLedCloth(Panel(7)));
            Place(7);
            // The workspace copy counts as the same selection, so it is refused as well and the
            // stock panel stays selected.
            Assert.False(manager.SelectLedCloth(Panel(7).LinkedWorkspaceLedCloth));
            Assert.Same(Panel(7), manager.SelectedLedCloth);
            Assert.True(manager.SelectLedCloth(Panel(8)));
            // Selecting a different panel clears the old stock panel and its workspace copy
            // together.
            Assert.False(Panel(7).Selected || Panel(7).LinkedWorkspaceLedCloth.Selected);
        });

        [Fact]
        public void ComputeBounds_IsTheUnionOfThePanelsOrLeavesTheBoundsWhenThereIsNone() => Sandbox.Run(() =>
        {
            StartSimulated();
            StockAndWorkspaceManager manager = StockAndWorkspaceManager.Instance;
            Bounds before = manager.WorkspaceBounds;
            // With no panel in the workspace there is nothing to measure, so the call returns
            // false and the bounds keep their earlier value.
            Assert.False(manager.ComputeWorkspaceBounds());
            Assert.Equal(before, manager.WorkspaceBounds);

            Assert.True(manager.ComputeStockBounds());
            LedCloth[] panels = { Panel(7), Panel(8), Panel(9) };
            // The stock spans from the leftmost left edge to the rightmost right edge. Its height
            // is checked only as the tallest panel's height, not its vertical position. All checks
            // use 5 decimal places.
            Assert.Equal(panels.Min(p => p.Bounds.min.x), manager.StockBounds.min.x, 5);
            Assert.Equal(panels.Max(p => p.Bounds.max.x), manager.StockBounds.max.x, 5);
            Assert.Equal(panels.Max(p => p.Bounds.size.y), manager.StockBounds.size.y, 5);
        });

        [Fact]
        public void SavePatchworkAsSLC_KeepsOneLedACellAndWarnsOfTheOthers() => Sandbox.Run(() =>
        {
            StartSimulated();
            Place(7);
            Place(8);
            // 3 cm to the left, the 6 x 4 panel lies over the last 3 columns of the 8 x 4 one.
            Apply("ShiftHorizontaly", "-3");
            // Height 4, width 8 + 6 - 3 = 11, and 32 + 24 LEDs less the 3 x 4 = 12 that share a
            // cell, with one warning for each dropped LED.
            AssertSaved("overlap.slc", 4, 11, 32 + 24 - 12, 12);
            // Turned upright and shifted back, the 4 x 6 panel lies clear of the other: every LED on its own cell.
            Click("Rotate90cw");
            Apply("ShiftHorizontaly", "3");
            // The turned panel makes the patchwork 6 high, and all 56 LEDs are kept with no
            // warnings.
            AssertSaved("turned.slc", 6, 13, 32 + 24, 0);
        });

        /// <summary>Saves the patchwork and checks its size, its LEDs each on a cell of their own, and the warnings.</summary>
        private static void AssertSaved(string name, int height, int width, int leds, int warnings)
        {
            // The save's warnings go to Console.Out, so the console is captured here and its lines
            // are counted afterwards.
            StringWriter console = new StringWriter();
            TextWriter previous = Console.Out;
            Console.SetOut(console);
            // The file goes in the session's folder, so Start must have run first.
            string file = Path.Combine(Folder, name);
            try
            {
                Assert.True(StockAndWorkspaceManager.Instance.SavePatchworkAsSLC(file));
            }
            finally
            {
                // Restoring the console in finally keeps a failing save from leaving later output
                // redirected.
                Console.SetOut(previous);
            }
            string[] lines = File.ReadAllLines(file);
            // The first two lines hold the height, then the width.
            Assert.Equal(new[] { height.ToString(), width.ToString() }, lines.Take(2));
            // Each line after the header is one LED.
            Assert.Equal(2 + leds, lines.Length);
            Assert.Equal(warnings, console.ToString().Split('\n').Count(l => l.Contains("has same position")));
            // The 9 characters from column 18 must differ between all LED lines; a line shorter
            // than 27 characters makes Substring throw.
            Assert.Equal(leds, lines.Skip(2).Select(l => l.Substring(18, 9)).Distinct().Count());
        }

        [Fact]
        public void Slclu_SkipsBadConfigLinesAndAMaskWhoseImageIsMissing() => Sandbox.Run(() =>
        {
            // Of the five panel lines, only the first and last are well formed; the others have a
            // three-part address, a non-numeric serial or only four fields. Of the mask lines, the
            // ones with a bad address or serial are skipped.
            Start(new Dictionary<string, string>
            {
                { "SimulatedLedClothes.txt", "10.0.0.2\t7\t8\t4\t4\n10.0.0\t5\t4\t4\t4\n10.0.0.2\tx\t4\t4\t4\n10.0.0.2\t6\t4\t4\n10.0.0.3\t9\t4\t4\t4\n" },
                { "LedClothMappingExceptions/masking.txt", "*\t7\t*\t*\tmask.png\n10.0.0\t9\t*\t*\tmask.png\n*\tx\t*\t*\tmask.png\n*\t9\t*\t*\tmissing.png\n*\t9\t*\t*\tmask.png\n" },
                { "LedClothMappingExceptions/mask.png", "mask.png" }
            }, "--simulated");
            // Gives the panels time to reach the stock before they are read.
            Run("wait 0.1");
            Assert.Equal(new ushort[] { 7, 9 }, SLCLU.Communicator.AllClothes.Select(c => c.ClothKey.SerialNumber));
            // The mask leaves 24 of panel 7's 32 LEDs.
            Assert.Equal(24, Panel(7).Data.All.Sum(s => s.Count));
            // The line after the missing image still masks the 4 x 4 panel: its first column goes.
            Assert.Equal(12, Panel(9).Data.All.Sum(s => s.Count));
        });

        [Fact]
        public void GuiGlobal_RefusesEmptyDuplicateUnknownAndNonTopmostModalKeys() => Sandbox.Run(() =>
        {
            // An empty key is refused, and so is a key already on the stack.
            Assert.False(GUI_Global.ModalPush(string.Empty));
            Assert.True(GUI_Global.ModalPush("first"));
            Assert.False(GUI_Global.ModalPush("first"));
            Assert.True(GUI_Global.ModalPush("second"));
            // Only the topmost key can be popped; a key lower in the stack or an unknown key is
            // refused and leaves the stack as it was.
            Assert.False(GUI_Global.ModalPop("first"));
            Assert.False(GUI_Global.ModalPop("third"));
            Assert.True(GUI_Global.ModalPop("second"));
            Assert.True(GUI_Global.ModalPop("first"));
            Assert.False(GUI_Global.IsAnyModalActive);
        });

        [Fact]
        public void GuiSelectFolder_BuildsPathsAndKeepsOnlyAllowedFilenameCharacters() => Sandbox.Run(() =>
        {
            // The root has an empty path and the drive has "C:"; the other folders give no path of
            // their own.
            GUI_SelectFolder.Folder root = new GUI_SelectFolder.Folder(null, "Computer", string.Empty);
            GUI_SelectFolder.Folder drive = new GUI_SelectFolder.Folder(root, "Drive [C:]", "C:");
            GUI_SelectFolder.Folder windows = new GUI_SelectFolder.Folder(drive, "Windows");
            GUI_SelectFolder.Folder lib = new GUI_SelectFolder.Folder(new GUI_SelectFolder.Folder(root, "usr"), "lib");
            // Under a drive the path uses backslashes, without a drive it starts at "/"; either
            // way it ends with a separator.
            Assert.Equal("C:\\Windows\\", GUI_SelectFolder.Folder.CreateRealPath(windows));
            Assert.Equal("/usr/lib/", GUI_SelectFolder.Folder.CreateRealPath(lib));
            Assert.Equal("/", GUI_SelectFolder.Folder.CreateRealPath(root));
            // The URL joins the names with "/" and has no trailing separator.
            Assert.Equal("/C:/Windows", GUI_SelectFolder.Folder.CreateUrl(windows));
            Assert.Same(windows, GUI_SelectFolder.Folder.GetByUrl(root, "/C:/Windows"));
            Assert.Null(GUI_SelectFolder.Folder.GetByUrl(root, "/C:/Temp"));
            // With false, the lookup returns the deepest folder it found, here the drive, instead
            // of null.
            Assert.Same(drive, GUI_SelectFolder.Folder.GetByUrl(root, "/C:/Temp", false));

            StartSimulated();
            Place(7);
            Click("SaveSLC");
            // Replaces the save dialog's name field text; the space and the question mark must be
            // dropped.
            Enter(Engine.Drawn.Last(c => c.Kind == "TextField"), "my file?.slc");
            Assert.Equal("myfile.slc", Engine.Drawn.Last(c => c.Kind == "TextField").Text);
        });

        [Fact]
        public void GuiMenuToolbar_ToggleFlipsOncePerHalfSecondAndRadioKeepsOneSelected() => Sandbox.Run(() =>
        {
            StartSimulated("--tools");
            Click("Configure");
            Assert.Contains("\"Led Colors / Stock\"", Screen());
            // A second click within half a second is ignored, so the configuration panel stays
            // open.
            Click("Configure");
            Assert.Contains("\"Led Colors / Stock\"", Screen());
            Run("wait 0.5");
            Click("Configure");
            Assert.DoesNotContain("\"Led Colors / Stock\"", Screen());

            Click("ViewWorkspace");
            Click("ViewStock");
            // After both clicks, only the last View item is drawn as selected.
            Assert.Equal(new[] { "image:ViewStock" }, Engine.Drawn.Where(c => c.Text.StartsWith("image:View") && c.State == "selected").Select(c => c.Text));
        });

        [Fact]
        public void GuiMenuToolbar_ARadioItemClearedByAScanOpensAgainOnOneClick() => Sandbox.Run(() =>
        {
            StartWithControllers("10.2.0.1\t41\t16\t8\t8\n", "--tools");
            Run("wait 7.5");
            Click("Configure");
            // The config bar's Scan item is drawn as text, the main menu's Scan as its icon.
            Click(Engine.Drawn.First(c => c.Text == "Scan"));
            // Runs a scan from the main menu, which clears the config bar's radio item.
            Click("image:Scan");
            Run("wait 7.5");
            Click("Configure");
            Click(Engine.Drawn.First(c => c.Text == "Scan"));
            // One click on the config bar's Scan item must bring its panel back.
            Assert.Contains("\"Discovering timeout : \"", Screen());
        });

        [Fact]
        public void GuiColorPicker_AClickOnTheHueStripChangesTheColourAtOnce() => Sandbox.Run(() =>
        {
            StartSimulated("--tools");
            StockAndWorkspaceManager.ColorConfiguration stock = StockAndWorkspaceManager.Instance.StockColorConfiguration;
            Click("Configure");
            Click("Led Colors / Stock");
            Click("Border for B.P.");
            Color before = stock.BorderColorForBorderPattern;
            // The hue strip is the second texture drawn; a second click on the same hue changes nothing more.
            GUI.DrawnControl strip = Engine.Drawn.Where(c => c.Kind == "Texture").ElementAt(1);
            // Clicks at the middle of the strip, two thirds of the way down.
            string click = string.Format("click {0} {1}", strip.Rect.x + strip.Rect.width / 2, strip.Rect.y + strip.Rect.height * 2 / 3);
            Run(click);
            Color once = stock.BorderColorForBorderPattern;
            Run(click);
            Assert.NotEqual(before, once);
            // The first click must change the colour, and the second, on the same spot, must leave
            // it unchanged.
            Assert.Equal(stock.BorderColorForBorderPattern, once);
        });
    }
}
