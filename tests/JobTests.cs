/*
 * Tests each job of the program by driving it as a user would, with one test per job. Every test
 * runs its body through Sandbox.Run and starts the program with the helpers of Session, which are
 * imported with using static. A test can start from controller lines, from simulated panels or
 * from a set of files, and then passes text commands such as wait, click, move, press, release,
 * scroll and type to Run. The checks read the screen text, the controls in Engine.Drawn, the
 * objects in Engine.Objects and the singletons StockAndWorkspaceManager, MainInterface and SLCLU.
 * The steps inside a test depend on their order, because each command acts on what the earlier
 * ones left behind, and Job18 calls Sandbox.Run twice to start the program in two setups.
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
    /// <summary>One short test for each job, through the player as a user drives it.</summary>
    public class JobTests
    {
        /// <summary>
        /// Two tab-separated controller lines. The second has a sixth field, and it is the panel,
        /// serial 22, that Job01 expects to be reported as missing a plug.
        /// </summary>
        private const string Controllers = "10.0.0.5\t21\t8\t4\t4\n10.0.0.6\t22\t8\t4\t4\t1\n";

        [Fact]
        public void Job01_ControllersAreDiscoveredReadAndAPanelMissingAPlugIsReported() => Sandbox.Run(() =>
        {
            StartWithControllers(Controllers);
            Assert.Contains("\"Discovering controllers ...\"", Screen());
            // Job01 expects the discovery text at start, the reading text after a wait of 5
            // seconds, and the panels read after 4.2 seconds more.
            Run("wait 5");
            Assert.Contains("\"Reading panel pixel data ...\"", Screen());
            Run("wait 4.2");
            // Counts the lines of the object listing that mention the stock camera. There is one
            // per controller line, so both panels were read even though one of them lacks a plug.
            Assert.Equal(2, Run("objects Led Cloth").Split('\n').Count(l => l.Contains("Stock Camera")));
            Assert.Contains("Missing plugs, please check the setup for panel :\\n* 22 @ 10.0.0.6\"", Screen());
        });

        [Fact]
        public void Job02_WithoutControllersTheRescanButtonStartsANewDiscovery() => Sandbox.Run(() =>
        {
            StartWithControllers(null);
            // A wait of 5.1 goes just past the 5 seconds after which Job01 already sees discovery
            // give way to reading, so here the search has ended with nothing found.
            Run("wait 5.1");
            Assert.Contains("\"None controller found : retry or quit\"", Screen());
            // The Scan button must start discovery again from the failed state.
            Click("Scan");
            Assert.Contains("\"Discovering controllers ...\"", Screen());
        });

        [Fact]
        public void Job03_SimulatedPanelsAppearInTheStock() => Sandbox.Run(() =>
        {
            StartSimulated();
            // Each line of the stock listing is cut to the five characters that start at S/N, such
            // as "S/N 7", so serials 7, 8 and 9 must appear in this order.
            string[] lines = Run("objects Led Cloth").Split('\n').Where(l => l.Contains("Stock Camera")).ToArray();
            Assert.Equal(new[] { "S/N 7", "S/N 8", "S/N 9" }, lines.Select(l => l.Substring(l.IndexOf("S/N"), 5)));
            Assert.Equal(3, StockAndWorkspaceManager.Instance.LedClothesCount);
            // The Informations text mesh carries the index, the serial and the size, which is 8 x
            // 4 for panel 7.
            Assert.Equal("#1 S/N 7 ; Size : (8 x 4)", Panel(7).transform.Find("Informations").GetComponent<TextMesh>().text);
        });

        [Fact]
        public void Job05_ClickingSelectsAPanelAndEmptySpaceUnselectsIt() => Sandbox.Run(() =>
        {
            StartSimulated();
            ClickPanel(7);
            Assert.Same(Panel(7), StockAndWorkspaceManager.Instance.SelectedLedCloth);
            // Collects the distinct colour types of all LEDs over all segments of a panel, sorted
            // so that the comparison does not depend on LED order.
            Func<ushort, SLCL.ColorTypes[]> types = serial => Panel(serial).Data.All.SelectMany(s => s.All).Select(l => l.ColorType).Distinct().OrderBy(t => t).ToArray();
            // When selected, panel 7 shows three pattern types, while the unselected panel 8 stays
            // uniform.
            Assert.Equal(new[] { SLCL.ColorTypes.BorderInBorderPattern, SLCL.ColorTypes.PrimaryInHalfPattern, SLCL.ColorTypes.SecundaryInHalfPattern }, types(7));
            Assert.Equal(new[] { SLCL.ColorTypes.Uniform }, types(8));

            // The test counts on the point 512, 370 hitting no panel. The selection then clears
            // and panel 7 returns to uniform colour.
            Run("click 512 370");
            Assert.Null(StockAndWorkspaceManager.Instance.SelectedLedCloth);
            Assert.Equal(new[] { SLCL.ColorTypes.Uniform }, types(7));
        });

        [Fact]
        public void Job06_PlacePutsThePanelNextToTheLastPlacedAndRestockTakesItOut() => Sandbox.Run(() =>
        {
            StartSimulated();
            Place(7);
            Place(8);
            LedCloth first = Panel(7).LinkedWorkspaceLedCloth, second = Panel(8).LinkedWorkspaceLedCloth;
            Assert.Equal(2, StockAndWorkspaceManager.Instance.LedClothesCountInWorkspace);
            AssertRightOf(first, second);

            // Restock is expected to take out panel 8, the panel placed last, and to leave panel 7
            // in the workspace.
            Click("Restock");
            Assert.Equal(1, StockAndWorkspaceManager.Instance.LedClothesCountInWorkspace);
            Assert.Null(Panel(8).LinkedWorkspaceLedCloth);
            // The stock panel's object listing must no longer mention the workspace camera.
            Assert.DoesNotContain("Workspace Camera", Run("objects " + Panel(8).name));
        });

        [Fact]
        public void Job04_AMaskRemovesTheMaskedLedsOfTheMatchingPanel() => Sandbox.Run(() =>
        {
            // Starts from files instead of StartSimulated. The files hold the simulated panels
            // plus a masking rule whose second field, 7, matches panel 7's serial and names
            // mask.png.
            Start(new Dictionary<string, string>
            {
                { "SimulatedLedClothes.txt", Panels },
                { "LedClothMappingExceptions/masking.txt", "*\t7\t*\t*\tmask.png\n" },
                { "LedClothMappingExceptions/mask.png", "mask.png" }
            }, "--simulated");
            Run("wait 0.1");
            // The mask's left half is black: on the 8 x 4 panel, the columns 0 and 1 go.
            List<SLCL.Led> leds = Panel(7).Data.All.SelectMany(s => s.All).ToList();
            // Worked numbers: 8 x 4 = 32 LEDs, less 2 columns of 4 LEDs = 8, leaves 24, and the
            // lowest X left is 2.
            Assert.Equal(24, leds.Count);
            Assert.Equal(2, leds.Min(l => l.X));
            // Panel 8, which is 6 x 4 as Job12 shows, keeps all 24 of its LEDs, while panel 7's
            // scene holds just its 24 remaining LED objects under Root/Leds.
            Assert.Equal(24, Panel(8).Data.All.Sum(s => s.Count));
            Assert.Equal(24, Panel(7).transform.Find("Root/Leds").childCount);
        });

        [Fact]
        public void Job07_RotationsTurnTheSelectedPanel() => Sandbox.Run(() =>
        {
            StartSimulated("--free-rotation");
            ClickPanel(7);
            SLCL.LedCloth data = Panel(7).Data;
            Click("Rotate90cw");
            Assert.Equal(90.0, data.RotationAngle);
            // A quarter turn swaps the sides of the 8 x 4 panel, so it becomes 0.04 across and
            // 0.08 high, checked to 4 decimals.
            Assert.Equal(0.04f, Panel(7).Bounds.size.x, 4);
            Assert.Equal(0.08f, Panel(7).Bounds.size.y, 4);
            Click("Rotate90ccw");
            // The counter-clockwise turn undoes the clockwise one and brings the angle back to 0.
            Assert.Equal(0.0, data.RotationAngle);
            Click("Rotate180");
            Assert.Equal(180.0, data.RotationAngle);
            Apply("RotateFreely", "30");
            // Turns add up: 180 + 30 = 210.
            Assert.Equal(210.0, data.RotationAngle);
        });

        [Fact]
        public void Job08_SnapMovesAWorkspacePanelAgainstItsNearestNeighbour() => Sandbox.Run(() =>
        {
            StartSimulated();
            Place(7);
            Place(8);
            // The shifts act on panel 8's workspace copy. The check below finds its left edge 0.03
            // beyond panel 7's right edge, so the 3 typed becomes 0.03.
            Apply("ShiftHorizontaly", "3");
            Apply("ShiftVerticaly", "-2");
            LedCloth first = Panel(7).LinkedWorkspaceLedCloth, second = Panel(8).LinkedWorkspaceLedCloth;
            Assert.Equal(first.Bounds.max.x + 0.03f, second.Bounds.min.x, 4);
            // Snap must bring panel 8 back into the placement that Job06 checks after Place.
            Click("Snap");
            AssertRightOf(first, second);
        });

        [Fact]
        public void Job09_ShiftingMovesThePanelByTheTypedCentimetres() => Sandbox.Run(() =>
        {
            StartSimulated();
            // A stock panel can't be shifted: its slider doesn't move the value.
            ClickPanel(7);
            // Takes the first horizontal slider drawn after the ShiftHorizontaly image. The click
            // lands 2 pixels inside the slider's right end, and the matching text field must still
            // read "0" afterwards.
            GUI.DrawnControl slider = Engine.Drawn.SkipWhile(c => c.Text != "image:ShiftHorizontaly").First(c => c.Kind == "HorizontalSlider");
            Run(string.Format("click {0} {1}", slider.Rect.x + slider.Rect.width - 2, slider.Rect.y + 2));
            Assert.Equal("0", Engine.Drawn.SkipWhile(c => c.Text != "image:ShiftHorizontaly").First(c => c.Kind == "TextField").Text);
            Place(7);
            Place(8);
            Vector3 before = Panel(8).LinkedWorkspaceLedCloth.transform.position;
            Apply("ShiftHorizontaly", "12");
            Apply("ShiftVerticaly", "-5");
            Vector3 after = Panel(8).LinkedWorkspaceLedCloth.transform.position;
            // Typing 12 moves x by 0.12 and typing -5 moves y by -0.05, which is one world unit
            // per 100 typed.
            Assert.Equal(0.12f, after.x - before.x, 4);
            Assert.Equal(-0.05f, after.y - before.y, 4);
        });

        [Fact]
        public void Job10_DraggingASelectedWorkspacePanelMovesIt() => Sandbox.Run(() =>
        {
            StartSimulated();
            Place(7);
            LedCloth panel = Panel(7).LinkedWorkspaceLedCloth;
            Vector3 before = panel.transform.position;
            Vector2 center = Center(panel, "Workspace Camera");
            // Presses on the panel's centre in the workspace view, holds for 0.6 seconds, then
            // moves 100 pixels right and releases.
            Run(string.Format("press {0} {1}", center.x, center.y));
            Run("wait 0.6");
            Run(string.Format("move {0} {1}", center.x + 100, center.y));
            Run(string.Format("release {0} {1}", center.x + 100, center.y));
            Vector3 after = panel.transform.position;
            Assert.True(after.x - before.x > 0.01f, "moved right: " + (after.x - before.x));
            // The move must stay horizontal to 3 decimals, and the bounds must follow the
            // transform.
            Assert.Equal(before.y, after.y, 3);
            Assert.Equal(after.x, panel.Bounds.center.x, 4);
        });

        [Fact]
        public void Job11_TheViewsSetTheCamerasAndCenteringFramesThePanels() => Sandbox.Run(() =>
        {
            StartSimulated();
            MainInterface main = MainInterface.Instance;
            Click("ViewStock");
            Assert.True(main.StockCamera.gameObject.activeSelf);
            Assert.False(main.WorkspaceCamera.gameObject.activeSelf);
            Assert.Equal(1f, main.StockCamera.rect.height);
            Click("ViewWorkspace");
            Assert.False(main.StockCamera.gameObject.activeSelf);
            Assert.True(main.WorkspaceCamera.gameObject.activeSelf);
            Click("ViewStockAndWorkspace");
            Assert.True(main.StockCamera.gameObject.activeSelf && main.WorkspaceCamera.gameObject.activeSelf);
            // In the split view the stock viewport sits on the upper half (y 0.5) and the
            // workspace viewport on the lower half (y 0), because viewports have their origin at
            // the bottom left.
            Assert.Equal(new[] { 0.5f, 0f }, new[] { main.StockCamera.rect.y, main.WorkspaceCamera.rect.y });

            // The stock view is framed with the camera over the stock's centre in x. A scroll of 1
            // changes the camera's z, and centring must then restore the position.
            Vector3 framed = main.StockCamera.transform.position;
            Assert.Equal(StockAndWorkspaceManager.Instance.StockBounds.center.x, framed.x, 4);
            Run("scroll 300 200 1");
            Assert.NotEqual(framed.z, main.StockCamera.transform.position.z);
            Click("CenterViewInStock");
            // Assert.Equal goes through Vector3.Equals, which compares exactly, without the 1e-5
            // tolerance of ==, so centring must give the very same position.
            Assert.Equal(framed, main.StockCamera.transform.position);

            Place(8);
            // Puts the workspace camera far off, so that centring has to move it.
            main.WorkspaceCamera.transform.position = new Vector3(5f, 5f, -20f);
            Click("CenterViewInWorkspace");
            Bounds workspace = StockAndWorkspaceManager.Instance.WorkspaceBounds;
            Assert.Equal(workspace.center.x, main.WorkspaceCamera.transform.position.x, 4);
            Assert.Equal(workspace.center.y, main.WorkspaceCamera.transform.position.y, 4);
            Assert.True(main.WorkspaceCamera.transform.position.z > -1f);
        });

        [Fact]
        public void Job12_RightDragStrafesTheWheelZoomsAndHoveringALedNamesIt() => Sandbox.Run(() =>
        {
            StartSimulated();
            // The centre of the 6 x 4 panel is the LED at X 3, Y 2.
            Vector2 center = Center(Panel(8), "Stock Camera");
            Run(string.Format("move {0} {1}", center.x, center.y));
            // LED #15 matches Y 2 × 6 + X 3 on the 6-wide panel.
            Assert.Contains("\"Panel 8 @ 10.0.0.2 : 6 x 4, 1 segments\\n\\nLed #15 on segment #1\"", Screen());

            Transform camera = MainInterface.Instance.StockCamera.transform;
            Vector3 start = camera.position;
            // A right-button drag of 100 pixels to the right must strafe the camera: x grows while
            // z stays the same.
            Run("press 500 300 right");
            Run("move 600 300");
            Run("release 600 300 right");
            Assert.True(camera.position.x > start.x, "strafed right");
            Assert.Equal(start.z, camera.position.z);
            float distance = camera.position.z;
            // The stub camera looks along +z, so a lower z after a wheel step of -1 puts it
            // farther from the panels.
            Run("scroll 512 192 -1");
            Assert.True(camera.position.z < distance, "zoomed out");
        });

        [Fact]
        public void Job13_TheColourPickerChangesTheChosenStockColourAndItsMaterial() => Sandbox.Run(() =>
        {
            StartSimulated("--tools");
            StockAndWorkspaceManager.ColorConfiguration stock = StockAndWorkspaceManager.Instance.StockColorConfiguration;
            Color before = stock.BorderColorForBorderPattern;
            Click("Configure");
            Click("Led Colors / Stock");
            Click("Border for B.P.");
            // Takes the first drawn texture as the picker square and clicks 64 pixels into it.
            GUI.DrawnControl square = Engine.Drawn.First(c => c.Kind == "Texture");
            Run(string.Format("click {0} {1}", square.Rect.x + 64, square.Rect.y + 64));
            Color after = stock.BorderColorForBorderPattern;
            Assert.NotEqual(before, after);
            // Colors compare exactly, field by field. The picked colour must become the
            // configuration's colour, while both materials get the hue that GetHueFor gives for it
            // rather than the colour itself.
            Assert.Equal((Color)MainInterface.Instance.ColorPicker.CurrentColor, after);
            Assert.Equal(MainInterface.Instance.ColorPicker.GetHueFor(after), stock.LedMaterial_BPBoC.color);
            Assert.Equal(MainInterface.Instance.ColorPicker.GetHueFor(after), stock.BorderMaterial.color);
        });

        [Fact]
        public void Job14_TypingAScanTimeoutSetsTheDiscoveryTimeout() => Sandbox.Run(() =>
        {
            StartSimulated("--tools");
            Click("Configure");
            Click("Scan");
            // Typed a character at a time: "1.0" must stay as typed for the 5 to follow.
            Enter("Discovering timeout : ", "1.05");
            // The exact comparison requires the typed text to parse to the same float as the
            // literal 1.05f.
            Assert.Equal(1.05f, SLCLU.Instance.DiscoveryTimeout);
        });

        [Fact]
        public void Job15_SaveWritesTheSlcFileInTheTypedFolderUnderTheTypedName() => Sandbox.Run(() =>
        {
            StartSimulated();
            Directory.CreateDirectory(Path.Combine(Folder, "out"));
            Place(7);
            Place(8);
            Click("SaveSLC");
            // Types the folder into the focused field, then types the name into the last drawn
            // text field, before pressing Select.
            Run("type out/");
            Enter(Engine.Drawn.Last(c => c.Kind == "TextField"), "two.slc");
            Click("Select");
            string[] lines = File.ReadAllLines(Path.Combine(Folder, "out", "two.slc"));
            // The file has two header lines, 4 and 14, then one line per LED: 32 for panel 7 (8 x
            // 4) and 24 for panel 8 (6 x 4), which makes 58 lines in all.
            Assert.Equal(new[] { "4", "14" }, lines.Take(2));
            Assert.Equal(2 + 32 + 24, lines.Length);
            // The set check requires these eight lines to be present, in any order.
            Assert.Subset(new HashSet<string>(lines), new HashSet<string>
            {
                "0A.00.00.02;01;00;0000;0000;10;", "0A.00.00.02;02;03;0007;0000;10;", "0A.00.00.02;01;0C;0000;0003;10;", "0A.00.00.02;02;0F;0007;0003;10;",
                "0A.00.00.02;01;00;0008;0000;18;", "0A.00.00.02;01;05;000D;0000;18;", "0A.00.00.02;01;12;0008;0003;18;", "0A.00.00.02;01;17;000D;0003;18;"
            });
        });

        [Fact]
        public void Job16_QuitSavesThePatchworkAndTheEndSceneDestroysSlclu() => Sandbox.Run(() =>
        {
            StartSimulated();
            Place(7);
            Click("Quit");
            // Quit must write patchwork.slc starting with the same first line, 4, as a saved file.
            // It must then leave only the end scene, with no MainInterface, no SLCLU object and no
            // communicator.
            Assert.Equal("4", File.ReadLines(Path.Combine(Folder, "patchwork.slc")).First());
            Assert.Null(MainInterface.Instance);
            Assert.Contains(Engine.Objects, o => o.GetComponent<End>() != null);
            Assert.DoesNotContain(Engine.Objects, o => o.GetComponent<SLCLU>() != null);
            Assert.Null(SLCLU.Communicator);
        });

        [Fact]
        public void Job17_NotificationsFillTheDebugWindowAndItsSaveWritesThem() => Sandbox.Run(() =>
        {
            StartSimulated("--debug");
            // With --debug the notifications show in a text area. The count of 72 LEDs is 32 for
            // panel 7 and 24 for panel 8, which leaves 16 for panel 9.
            Assert.Contains(Engine.Drawn, c => c.Kind == "TextArea" && c.Text.Contains("Colours sent to 3 panel(s), 72 LED(s)"));
            Click("Save");
            // Single requires exactly one notifications file in the folder.
            string saved = Directory.GetFiles(Folder, "Notifications.*.txt").Single();
            Assert.Contains("Colours sent to 3 panel(s)", File.ReadAllText(saved));
        });

        [Fact]
        public void Job18_TheFlareShinesAndSlidesOnlyWhileTheStockIsEmpty()
        {
            // Runs two setups. Without controllers the flare must brighten within 0.6 seconds and
            // move right of -0.4 after 2 seconds in all, while with simulated panels it stays
            // dark.
            Sandbox.Run(() =>
            {
                StartWithControllers(null);
                LensFlare flare = Engine.Objects.Single(o => o.name == "Flare").GetComponent<LensFlare>();
                Run("wait 0.6");
                Assert.True(flare.brightness > 0.2f, "brightens");
                Run("wait 1.4");
                Assert.True(flare.transform.localPosition.x > -0.4f, "slides");
            });
            Sandbox.Run(() =>
            {
                StartSimulated();
                LensFlare flare = Engine.Objects.Single(o => o.name == "Flare").GetComponent<LensFlare>();
                List<float> seen = new List<float>();
                // Samples the brightness before each wait of 0.3 seconds, so at 0, 0.3 and so on
                // up to 2.7 seconds.
                for (int i = 0; i < 10; i++, Run("wait 0.3")) seen.Add(flare.brightness);
                Assert.All(seen, brightness => Assert.Equal(0f, brightness));
            });
        }

        [Fact]
        public void Job19_TheWatermarkIsDrawnAlongTheBottom() => Sandbox.Run(() =>
        {
            StartSimulated("--watermark", "v1.0");
            // Rect.ToString prints rounded x, y, width and height, so the label spans the full
            // width of 1024 with its bottom edge at 748 + 20 = 768.
            Assert.Contains("Label [0 748 1024 20] \"v1.0\"", Screen());
        });
    }
}
