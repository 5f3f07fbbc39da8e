using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Player;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>A user's session with the player: its data folder, its commands and what they show.</summary>
    public static class Session
    {
        /// <summary>Three panels on two controllers: 8 x 4 in two segments, 6 x 4, and 4 x 4.</summary>
        public const string Panels = "10.0.0.2\t7\t8\t4\t4\n10.0.0.2\t8\t6\t4\t6\n10.0.0.3\t9\t4\t4\t4\n";

        /// <summary>The session's folder; the data path is its Data/ and config/ is beside it.</summary>
        public static string Folder;

        /// <summary>Starts the player on a new folder whose config/ holds the given files.</summary>
        public static void Start(IDictionary<string, string> configFiles, params string[] options)
        {
            Folder = Directory.CreateTempSubdirectory("patchwork").FullName;
            foreach (KeyValuePair<string, string> file in configFiles)
            {
                string path = Path.Combine(Folder, "config", file.Key);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // An image is copied from the tests' data folder; any other file holds the text given.
                if (path.EndsWith(".png")) File.Copy(Path.Combine(AppContext.BaseDirectory, "data", file.Value), path);
                else File.WriteAllText(path, file.Value);
            }
            Host.Start(options.Concat(new[] { "--data", Path.Combine(Folder, "Data") }).ToArray());
        }

        /// <summary>Starts with --simulated on the three Panels, and lets them reach the stock.</summary>
        public static void StartSimulated(params string[] options)
        {
            Start(new Dictionary<string, string> { { "SimulatedLedClothes.txt", Panels } }, options.Concat(new[] { "--simulated" }).ToArray());
            Run("wait 0.1");
        }

        /// <summary>Starts the player with the stand-in controllers of SLCL_CONTROLLERS reading these lines (null: none).</summary>
        public static void StartWithControllers(string lines, params string[] options)
        {
            string file = lines == null ? null : Path.GetTempFileName();
            if (file != null) File.WriteAllText(file, lines);
            Environment.SetEnvironmentVariable("SLCL_CONTROLLERS", file);
            Start(new Dictionary<string, string>(), options);
        }

        public static string Run(string command) { return Host.Run(command); }

        public static string Screen() { return Run("screen"); }

        /// <summary>Clicks the drawn control that shows this text or this icon.</summary>
        public static void Click(string text)
        {
            Click(Engine.Drawn.First(c => c.Text == text || c.Text == "image:" + text));
        }

        public static void Click(GUI.DrawnControl control)
        {
            Run(string.Format(CultureInfo.InvariantCulture, "click {0} {1}", control.Rect.x + control.Rect.width / 2, control.Rect.y + control.Rect.height / 2));
        }

        /// <summary>Clicks the first entry field drawn after this label, empties it and types the text.</summary>
        public static void Enter(string label, string text)
        {
            Enter(Engine.Drawn.SkipWhile(c => c.Text != label && c.Text != "image:" + label).First(c => c.Kind == "TextField"), text);
        }

        public static void Enter(GUI.DrawnControl field, string text)
        {
            Run(string.Format(CultureInfo.InvariantCulture, "click {0} {1}", field.Rect.x + 2, field.Rect.y + 2));
            for (int i = field.Text.Length; i > 0; i--) Run("key Backspace");
            Run("type " + text);
        }

        /// <summary>Enters the value in the entry group of this label and clicks its Apply button.</summary>
        public static void Apply(string label, string value)
        {
            Enter(label, value);
            GUI.DrawnControl button = Engine.Drawn.SkipWhile(c => c.Text != "image:" + label).First(c => c.Kind == "Button");
            Run(string.Format(CultureInfo.InvariantCulture, "click {0} {1}", button.Rect.x + button.Rect.width / 2, button.Rect.y + button.Rect.height / 2));
        }

        /// <summary>The stock panel of this serial number.</summary>
        public static LedCloth Panel(ushort serial)
        {
            return Engine.Objects.Select(o => o.GetComponent<LedCloth>()).First(c => c != null && c.Data != null && c.Data.ClothKey.SerialNumber == serial && c.LinkedStockLedCloth == null);
        }

        /// <summary>The centre of the panel as `objects` shows it in that camera.</summary>
        public static Vector2 Center(LedCloth panel, string camera)
        {
            string line = Run("objects " + panel.name).Split('\n').First(l => l.Contains(camera));
            Match rect = Regex.Match(line, Regex.Escape(camera) + @" \[(-?\d+) (-?\d+) (\d+) (\d+)\]");
            Func<int, float> value = group => float.Parse(rect.Groups[group].Value, CultureInfo.InvariantCulture);
            return new Vector2(value(1) + value(3) / 2, value(2) + value(4) / 2);
        }

        public static void ClickPanel(ushort serial, string camera = "Stock Camera")
        {
            Vector2 center = Center(Panel(serial), camera);
            Run(string.Format(CultureInfo.InvariantCulture, "click {0} {1}", center.x, center.y));
        }

        /// <summary>Asserts that the second panel's left edge touches the first one's right edge, their tops aligned.</summary>
        public static void AssertRightOf(LedCloth left, LedCloth right)
        {
            Assert.Equal(left.Bounds.max.x, right.Bounds.min.x, 4);
            Assert.Equal(left.Bounds.max.y, right.Bounds.max.y, 4);
        }

        /// <summary>Selects the panel in the stock and places it in the workspace.</summary>
        public static void Place(ushort serial)
        {
            ClickPanel(serial);
            Click("Place");
        }
    }
}
