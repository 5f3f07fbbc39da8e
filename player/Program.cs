// The start: the host's part that the Unity editor and player did. It builds the scenes "Main"
// and "End" as the editor held them, with the inspector values from the command line, then
// reads typed commands and runs the frames of the engine stand-in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace Player
{
    public static class Program
    {
        /// <summary>
        /// Start builds the scene before any input is read, each input line's output is written as
        /// soon as it is run, and end of input ends the loop with exit code 0.
        /// </summary>
        public static int Main(string[] args)
        {
            Host.Start(args);
            string line;
            while ((line = Console.ReadLine()) != null) Console.Write(Host.Run(line));
            return 0;
        }
    }

    /// <summary>
    /// Host keeps no state of its own: the scene, the input and the frames all live in Engine,
    /// which Start sets up and Run drives one command at a time.
    /// </summary>
    public static class Host
    {
        /// <summary>
        /// These frames follow each known command so that the input it queued is applied, reaches
        /// Update and OnGUI, and shows in a Repaint before the next command, such as a screen right
        /// after a click.
        /// </summary>
        private const int FramesAfterCommand = 3;

        /// <summary>
        /// Options: --simulated, --tools, --debug, --free-rotation, --watermark TEXT, --data DIR,
        /// --size WxH. Builds the scene "Main" and runs its first frame.
        /// </summary>
        public static void Start(string[] args)
        {
            List<string> options = args.ToList();
            // Gives the word after the first occurrence of an option, or null when the option is
            // missing or is the last word: --size 800x600 gives 800x600, a trailing --size gives
            // null.
            Func<string, string> value = name => options.IndexOf(name) >= 0 && options.IndexOf(name) + 1 < options.Count ? options[options.IndexOf(name) + 1] : null;
            string size = value("--size");
            // The size splits at 'x', so 800x600 means 800 wide by 600 high; a value without 'x',
            // such as 800, fails at index 1 before any scene is built.
            if (size != null) Engine.SetScreenSize(int.Parse(size.Split('x')[0]), int.Parse(size.Split('x')[1]));
            // The path is made absolute and loses a trailing slash, so --data data/ run from /work
            // gives /work/data; without the option the program's own directory is used.
            Engine.SetDataPath(Path.GetFullPath(value("--data") ?? AppContext.BaseDirectory).TrimEnd('/'));
            // Layers must be declared before the scene loads, because BuildCamera turns each
            // camera's space name into one of these numbers: Stock gives the mask 1 << 8 = 256 and
            // Workspace gives 1 << 9 = 512.
            Engine.DeclareLayer("Stock", 8);
            Engine.DeclareLayer("Workspace", 9);
            // The builder reads the flags each time the scene loads, so a later load of Main
            // through Engine.Frame's pending level rebuilds it with the same command-line values.
            Engine.RegisterScene("Main", () => BuildMain(options.Contains("--simulated"), options.Contains("--tools"), options.Contains("--debug"), options.Contains("--free-rotation"), value("--watermark")));
            // End holds a single object carrying the End component, filled in while inactive like
            // the objects of Main.
            Engine.RegisterScene("End", () => Activate(Inactive("End", null).AddComponent<End>().gameObject));
            Engine.LoadScene("Main");
            // The first frame runs Start and a Repaint pass, so screen has controls to list before
            // any command.
            Engine.Frame();
        }

        /// <summary>Runs one typed command, then a few frames; returns what it prints.</summary>
        public static string Run(string line)
        {
            // A run of spaces gives no empty words, and a blank line returns nothing without
            // running a frame.
            string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return string.Empty;
            // The rest keeps inner spaces: for type hello  world it is hello  world with both
            // spaces, which splitting into words would have lost.
            string rest = line.Trim().Substring(words[0].Length).Trim();
            StringBuilder output = new StringBuilder();
            switch (words[0])
            {
                case "screen":
                    // These are the controls of the last Repaint, which ran before this command's
                    // own frames.
                    foreach (GUI.DrawnControl control in Engine.Drawn) output.AppendLine(control.ToString());
                    break;
                case "objects":
                    // Quotes around the prefix are dropped, so objects "Led Cloth" and objects Led
                    // Cloth match the same names; with no prefix every active object is listed.
                    Objects(rest.Trim('"'), output);
                    break;
                case "move":
                    // Coordinates are GUI pixels from the top-left corner, parsed with a point as
                    // the decimal separator.
                    Engine.MoveMouse(Number(words[1]), Number(words[2]));
                    break;
                case "click":
                    // The frame between press and release is needed: if both events were applied
                    // in one frame, the button would end up released, GetMouseButton would never
                    // be true, and Down and Up would arrive together. Here Down shows in this
                    // frame and Up in the first frame after it.
                    Engine.MoveMouse(Number(words[1]), Number(words[2]));
                    Engine.PressButton(Button(words, 3));
                    Engine.Frame();
                    Engine.ReleaseButton(Button(words, 3));
                    break;
                case "press":
                    // The button stays held until a release, and moves made meanwhile reach the
                    // scripts as drags, since MoveMouse checks the held buttons.
                    Engine.MoveMouse(Number(words[1]), Number(words[2]));
                    Engine.PressButton(Button(words, 3));
                    break;
                case "release":
                    Engine.MoveMouse(Number(words[1]), Number(words[2]));
                    Engine.ReleaseButton(Button(words, 3));
                    break;
                case "scroll":
                    // The amount counts for the next frame only, since ApplyInput clears the wheel
                    // before adding the queued scrolls.
                    Engine.MoveMouse(Number(words[1]), Number(words[2]));
                    Engine.ScrollWheel(Number(words[3]));
                    break;
                case "type":
                    // Each character, spaces included, becomes one key event for the next frame's
                    // OnGUI passes.
                    foreach (char c in rest) Engine.TypeCharacter(c);
                    break;
                case "key":
                    // Return gives a newline; any other key name gives Backspace.
                    Engine.TypeCharacter(words[1] == "Return" ? '\n' : '\b');
                    break;
                case "wait":
                    // Seconds become frames of 1/60 s, rounded: wait 0.5 runs 30 frames, wait 0.01
                    // runs 1, and zero or a negative value runs none, before the usual frames
                    // after the command.
                    for (int frame = (int)Math.Round(Number(words[1]) * 60f); frame > 0; frame--) Engine.Frame();
                    break;
                case "quit":
                    // As a user closing the window: the quit request goes to the scripts, and
                    // frames run on until one of them lets it end the process.
                    Application.Quit();
                    while (true) Engine.Frame();
                default:
                    // An unknown command returns at once and runs no frames.
                    return string.Format("unknown command: {0}\n", words[0]);
            }
            for (int frame = 0; frame < FramesAfterCommand; frame++) Engine.Frame();
            return output.ToString();
        }

        /// <summary>
        /// With the invariant culture, 0.5 parses the same whatever the system's decimal separator.
        /// </summary>
        private static float Number(string text) { return float.Parse(text, CultureInfo.InvariantCulture); }
        /// <summary>
        /// The optional fourth word picks the button: right gives 1, middle gives 2, and left, any
        /// other word or no word gives 0.
        /// </summary>
        private static int Button(string[] words, int index) { return words.Length <= index ? 0 : (words[index] == "right" ? 1 : (words[index] == "middle" ? 2 : 0)); }

        private static void Objects(string prefix, StringBuilder output)
        {
            // Cameras on inactive objects are looked at too, since Engine.Objects leaves out only
            // destroyed objects; a camera is listed for an object only when ScreenRectOf gives it
            // a rect.
            Camera[] cameras = Engine.Objects.Select(o => o.GetComponent<Camera>()).Where(c => c != null).ToArray();
            // Only objects active in the hierarchy are listed, in creation order, with names
            // matched case-sensitively from their start.
            foreach (GameObject go in Engine.Objects.Where(o => o.activeInHierarchy && o.name.StartsWith(prefix)))
            {
                output.AppendFormat("{0} at {1}", go.name, go.transform.position);
                foreach (Camera camera in cameras)
                {
                    Rect? rect = camera.ScreenRectOf(go);
                    if (rect.HasValue) output.AppendFormat(" ; {0} {1}", camera.name, rect.Value);
                }
                output.AppendLine();
            }
        }

        #region Scenes
        /// <summary>
        /// As in Unity, a script on an inactive object gets no Awake, so values set after
        /// AddComponent are in place when it wakes on activation.
        /// </summary>
        private static GameObject Inactive(string name, Transform parent)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            if (parent != null) go.transform.parent = parent;
            return go;
        }

        private static GameObject Activate(GameObject go)
        {
            go.SetActive(true);
            return go;
        }

        private static Material Plain(string name) { return new Material { name = name }; }

        /// <summary>
        /// Every object is created inactive and given its values first; the roots are activated
        /// together only at the end, in the order of the last line.
        /// </summary>
        private static void BuildMain(bool simulated, bool tools, bool debug, bool freeRotation, string watermark)
        {
            GameObject slclu = Inactive("SLCLU", null);
            slclu.AddComponent<SLCLU>();

            StockAndWorkspaceManager manager = Inactive("StockAndWorkspaceManager", null).AddComponent<StockAndWorkspaceManager>();
            // The field values are set on the objects held by the manager, so ColorConfiguration
            // must be a class: a struct would be copied into the tuple and the materials would be
            // set on that copy.
            foreach (var config in new[] { Tuple.Create("Stock", manager.StockColorConfiguration), Tuple.Create("Workspace", manager.WorkspaceColorConfiguration) })
            {
                // Each public Material field gets its own material, named after the space and the
                // field, such as Stock BorderMaterial.
                foreach (FieldInfo field in typeof(StockAndWorkspaceManager.ColorConfiguration).GetFields().Where(f => f.FieldType == typeof(Material)))
                    field.SetValue(config.Item2, Plain(config.Item1 + " " + field.Name));
            }

            MainInterface main = Inactive("MainInterface", null).AddComponent<MainInterface>();
            main.DebugWithOnlySimulatedClothes = simulated;
            main.ToolsOn = tools;
            main.DebugOn = debug;
            main.FreeRotationOn = freeRotation;
            main.WatermarkOrVersion = watermark ?? string.Empty;
            // Icons are art: blank placeholders named after their action.
            string[] actions = Enum.GetNames(typeof(MainInterface).GetNestedType("Actions", BindingFlags.NonPublic));
            // Icon i belongs to the i-th name, and Enum.GetNames orders the names by the actions'
            // values; both icon arrays need at least as many slots as there are actions.
            for (int i = 0; i < actions.Length; i++)
            {
                main.NormalIcons[i] = new Texture2D(32, 32) { name = actions[i] };
                main.DisabledIcons[i] = new Texture2D(32, 32) { name = actions[i] + " (disabled)" };
            }

            // Viewport rects have their origin at the bottom left, so the Stock camera fills the
            // upper half of the screen and the Workspace camera the lower half.
            main.StockCamera = BuildCamera("Stock Camera", CameraController.Spaces.Stock, new Rect(0f, 0.5f, 1f, 0.5f));
            main.WorkspaceCamera = BuildCamera("Workspace Camera", CameraController.Spaces.Workspace, new Rect(0f, 0f, 1f, 0.5f));
            manager.StockCamera = main.StockCamera.GetComponent<CameraController>();
            manager.WorkspaceCamera = main.WorkspaceCamera.GetComponent<CameraController>();

            GameObject flare = Inactive("Flare", null);
            flare.transform.localPosition = new Vector3(-0.5f, 0.25f, 0f);
            flare.AddComponent<LensFlare>();
            flare.AddComponent<FlareEffect>();

            // This must follow the loop above, because the borders take the Stock border material
            // read here, which would still be null before that loop.
            manager.LedClothPrefab = BuildLedClothPrefab(manager.StockColorConfiguration.BorderMaterial);

            foreach (GameObject go in new[] { slclu, manager.gameObject, main.gameObject, main.StockCamera.gameObject, main.WorkspaceCamera.gameObject, flare }) Activate(go);
        }

        private static Camera BuildCamera(string name, CameraController.Spaces space, Rect viewport)
        {
            GameObject go = Inactive(name, null);
            // Every camera sits at z = -10 and renders only its own layer, through a mask with one
            // bit set from the layers declared in Start.
            go.transform.position = new Vector3(0f, 0f, -10f);
            Camera camera = go.AddComponent<Camera>();
            camera.cullingMask = 1 << LayerMask.NameToLayer(space.ToString());
            camera.rect = viewport;
            go.AddComponent<CameraController>().SpaceTarget = space;
            return camera;
        }

        // The prefab sits under an inactive holder: it never runs, and its copies are active.
        private static LedCloth BuildLedClothPrefab(Material borderMaterial)
        {
            // Engine.Clone copies each object's own active flag and gives the copy no parent, so
            // setting the prefab active here is what makes its copies start active.
            GameObject prefab = Inactive("Led Cloth", Inactive("Prefabs", null).transform);
            prefab.SetActive(true);
            Transform root = new GameObject("Root").transform;
            root.parent = prefab.transform;
            foreach (string part in new[] { "Plane", "BorderTop", "BorderBottom", "BorderLeft", "BorderRight", "LedModel" })
            {
                GameObject child = new GameObject(part);
                child.transform.parent = root;
                // Plane gets its own material, the four borders share the one border material
                // passed in, and LedModel has no material.
                child.AddComponent<Renderer>().material = part == "Plane" ? Plain("Plane") : (part == "LedModel" ? null : borderMaterial);
            }
            root.Find("LedModel").localScale = new Vector3(0.008f, 0.008f, 1f);
            // Just behind the LEDs, so that picking meets a LED first, as the LED model's depth does in Unity.
            root.Find("Plane").localPosition = new Vector3(0f, 0f, 0.001f);
            // The Informations text sits directly under the prefab, beside Root rather than under
            // it.
            new GameObject("Informations").AddComponent<TextMesh>().transform.parent = prefab.transform;
            // The component is returned rather than the object, because Engine.Clone of a
            // component gives the matching component on the copy.
            return prefab.AddComponent<LedCloth>();
        }
        #endregion
    }
}
