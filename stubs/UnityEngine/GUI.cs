// Stand-in for Unity 4's immediate-mode GUI (GUI, GUILayout, GUIContent, GUIStyle, GUISkin,
// Event). Nothing is drawn: each control answers the input events as Unity's does, and each
// Repaint pass keeps a list of what was drawn, for the host to print.
//
// Metrics used by GUIStyle.CalcSize, in place of fonts:
//   text  : 7 px a character of its longest line, 16 px a line;
//   image : the texture's width and height;
//   each style then adds its padding (left + right, top + bottom), as set in GUISkin below.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, ScrollWheel = 6, Repaint = 7, Used = 12 }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

    public sealed class Event
    {
        internal Vector2 m_Mouse, m_Delta;
        internal int m_Button;
        internal char m_Character;

        internal Event(EventType type, Vector2 mouse) { this.type = type; m_Mouse = mouse; }

        public static Event current { get; internal set; }
        public EventType type { get; internal set; }
        /// <summary>Origin top-left, relative to the current group.</summary>
        public Vector2 mousePosition { get { return m_Mouse - GUI.s_Offset; } }
        internal void Use() { type = EventType.Used; }
    }

    public class GUIContent
    {
        public GUIContent() { text = string.Empty; tooltip = string.Empty; }
        public GUIContent(string text) : this(text, string.Empty) { }
        public GUIContent(string text, string tooltip) { this.text = text ?? string.Empty; this.tooltip = tooltip ?? string.Empty; }
        public GUIContent(Texture image) : this(image, string.Empty) { }
        public GUIContent(Texture image, string tooltip) : this(string.Empty, tooltip) { this.image = image; }

        public string text { get; set; }
        public Texture image { get; set; }
        public string tooltip { get; set; }
    }

    public class GUIStyle
    {
        internal float m_PaddingX, m_PaddingY;

        internal GUIStyle(float paddingX, float paddingY) { m_PaddingX = paddingX; m_PaddingY = paddingY; }
        public GUIStyle(GUIStyle other) : this(other.m_PaddingX, other.m_PaddingY) { alignment = other.alignment; wordWrap = other.wordWrap; }

        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }

        public Vector2 CalcSize(GUIContent content)
        {
            Vector2 size;
            if (content.image != null) size = new Vector2(content.image.width, content.image.height);
            else
            {
                string[] lines = (content.text ?? string.Empty).Split('\n');
                size = new Vector2(7f * lines.Max(line => line.Length), 16f * lines.Length);
            }
            return new Vector2(size.x + m_PaddingX, size.y + m_PaddingY);
        }
    }

    public sealed class GUISkin : Object
    {
        // Paddings of the default skin: left + right, top + bottom.
        public GUIStyle box { get; set; } = new GUIStyle(12f, 8f);
        public GUIStyle label { get; set; } = new GUIStyle(4f, 4f);
        public GUIStyle button { get; set; } = new GUIStyle(12f, 8f);
        public GUIStyle textField { get; set; } = new GUIStyle(6f, 6f);
        public GUIStyle textArea { get; set; } = new GUIStyle(6f, 6f);
        public GUIStyle horizontalSlider { get; set; } = new GUIStyle(0f, 0f);
        public GUIStyle verticalScrollbar { get; set; } = new GUIStyle(16f, 0f);
    }

    public sealed class GUILayoutOption
    {
        internal readonly bool m_IsWidth;
        internal readonly float m_Value;

        internal GUILayoutOption(bool isWidth, float value) { m_IsWidth = isWidth; m_Value = value; }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) { return new GUILayoutOption(true, width); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption(false, height); }
        public static string TextArea(string text, params GUILayoutOption[] options) { return TextArea(text, GUI.skin.textArea, options); }

        /// <summary>
        /// Does no layout or editing: the area is recorded at (0, 0) of the current group with its
        /// content size, replaced by any Width or Height option, and the text comes back unchanged,
        /// whereas Unity places it after the previous layout control and returns the text as the
        /// user edits it.
        /// </summary>
        public static string TextArea(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            Vector2 size = style.CalcSize(new GUIContent(text));
            foreach (GUILayoutOption option in options)
            {
                if (option.m_IsWidth) size.x = option.m_Value;
                else size.y = option.m_Value;
            }
            GUI.Record("TextArea", new Rect(0f, 0f, size.x, size.y), new GUIContent(text), null);
            return text;
        }
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        /// <summary>One control drawn in a Repaint pass; Rect is on the screen, origin top-left.</summary>
        public sealed class DrawnControl
        {
            public string Kind, Text, Tooltip, State;
            public Rect Rect;
            public bool Enabled;

            public override string ToString()
            {
                return string.Format("{0} {1} \"{2}\"{3}{4}{5}", Kind, Rect, Escape(Text),
                    string.IsNullOrEmpty(Tooltip) ? string.Empty : " tooltip \"" + Escape(Tooltip) + "\"",
                    Enabled ? string.Empty : " disabled", string.IsNullOrEmpty(State) ? string.Empty : " " + State);
            }

            private static string Escape(string s) { return (s ?? string.Empty).Replace("\n", "\\n"); }
        }

        internal static Vector2 s_Offset;
        internal static List<DrawnControl> s_LastDrawn = new List<DrawnControl>();
        private static List<DrawnControl> s_Drawing;
        private static Rect s_Clip;
        private static readonly Stack<Tuple<Vector2, Rect>> s_Groups = new Stack<Tuple<Vector2, Rect>>();
        private static readonly List<Action> s_PendingWindows = new List<Action>();
        private static GUISkin s_Skin, s_DefaultSkin;
        private static string s_FocusKey, s_NextControlName;
        private static int s_OnGUIId, s_ControlCount, s_DragWindowId = -1, s_WindowId = -1;
        private static Vector2 s_MouseDownAt;
        private static bool s_ModalShown, s_ModalShownBefore, s_InModal;

        public static bool enabled { get; set; } = true;
        public static bool changed { get; set; }
        /// <summary>
        /// Only stored: recorded controls carry no colour, while Unity tints all GUI drawing with
        /// it.
        /// </summary>
        public static Color color { get; set; } = Color.white;
        public static string tooltip { get; set; } = string.Empty;
        public static GUISkin skin { get { return s_Skin ?? (s_Skin = s_DefaultSkin ?? (s_DefaultSkin = new GUISkin())); } set { s_Skin = value; } }

        #region Passes
        internal static void BeginPass(Event e)
        {
            Event.current = e;
            if (e.type == EventType.MouseDown) s_MouseDownAt = e.m_Mouse;
            if (e.type == EventType.MouseUp && e.m_Button == 0) s_DragWindowId = -1;
            s_ModalShownBefore = s_ModalShown;
            s_ModalShown = false;
            s_Drawing = e.type == EventType.Repaint ? new List<DrawnControl>() : null;
        }

        internal static void EndPass()
        {
            if (s_Drawing != null) s_LastDrawn = s_Drawing;
            s_Drawing = null;
        }

        // Each script's OnGUI starts with the default state, as in Unity.
        internal static void BeginOnGUI(int scriptId)
        {
            s_OnGUIId = scriptId;
            s_ControlCount = 0;
            s_Offset = Vector2.zero;
            s_Clip = new Rect(0f, 0f, Screen.width, Screen.height);
            s_Groups.Clear();
            s_Skin = null;
            enabled = true;
            changed = false;
            color = Color.white;
            tooltip = string.Empty;
        }
        #endregion

        #region Hit testing and recording
        private static Vector2 Mouse { get { return Event.current.m_Mouse; } }
        private static Rect Absolute(Rect r) { return new Rect(r.x + s_Offset.x, r.y + s_Offset.y, r.width, r.height); }
        private static bool Over(Rect r) { return s_Clip.Contains(Mouse) && Absolute(r).Contains(Mouse); }

        // While a modal window is open, only the controls inside it take mouse events.
        private static bool TakesMouse(Rect r, params EventType[] types)
        {
            return enabled && (!s_ModalShownBefore || s_InModal) && types.Contains(Event.current.type) && Over(r);
        }

        private static bool Clicked(Rect r)
        {
            if (TakesMouse(r, EventType.MouseDown)) Event.current.Use();
            else if (TakesMouse(r, EventType.MouseUp) && Absolute(r).Contains(s_MouseDownAt))
            {
                Event.current.Use();
                return true;
            }
            return false;
        }

        internal static void Record(string kind, Rect r, GUIContent content, string state)
        {
            if (content != null && !string.IsNullOrEmpty(content.tooltip) && Over(r)) tooltip = content.tooltip;
            Rect shown = Absolute(r);
            if (s_Drawing == null || shown.xMax <= s_Clip.xMin || shown.xMin >= s_Clip.xMax || shown.yMax <= s_Clip.yMin || shown.yMin >= s_Clip.yMax) return;
            string text = content == null ? string.Empty : (content.image != null ? "image:" + content.image.name : content.text);
            s_Drawing.Add(new DrawnControl { Kind = kind, Rect = shown, Text = text, Tooltip = content == null ? null : content.tooltip, Enabled = enabled, State = state });
        }
        #endregion

        #region Controls
        public static void Box(Rect position, string text) { Box(position, new GUIContent(text)); }
        public static void Box(Rect position, GUIContent content) { Record("Box", position, content, null); }
        public static void Label(Rect position, string text) { Label(position, new GUIContent(text)); }
        /// <summary>
        /// The style is ignored and the label is recorded as with the default one, whereas Unity
        /// draws it with the given style.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) { Label(position, new GUIContent(text)); }
        public static void Label(Rect position, GUIContent content) { Record("Label", position, content, null); }
        /// <summary>
        /// scaleMode is ignored and only the position rectangle is recorded; Unity uses it to fit
        /// the texture's aspect into position.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { Record("Texture", position, new GUIContent(image), null); }

        public static bool Button(Rect position, GUIContent content)
        {
            Record("Button", position, content, null);
            return Clicked(position);
        }

        public static int Toolbar(Rect position, int selected, GUIContent[] contents) { return Grid("Toolbar", position, selected, contents, contents.Length); }
        public static int SelectionGrid(Rect position, int selected, GUIContent[] contents, int xCount) { return Grid("SelectionGrid", position, selected, contents, xCount); }

        // The cell clicked is returned, and GUI.changed set, even when it was already selected.
        private static int Grid(string kind, Rect position, int selected, GUIContent[] contents, int xCount)
        {
            int rows = Math.Max(1, (contents.Length + xCount - 1) / xCount);
            float cellWidth = position.width / xCount, cellHeight = position.height / rows;
            int result = selected;
            for (int i = 0; i < contents.Length; i++)
            {
                Rect cell = new Rect(position.x + (i % xCount) * cellWidth, position.y + (i / xCount) * cellHeight, cellWidth, cellHeight);
                Record(kind, cell, contents[i], i == selected ? "selected" : null);
                if (Clicked(cell))
                {
                    result = i;
                    changed = true;
                }
            }
            return result;
        }

        public static void SetNextControlName(string name) { s_NextControlName = name; }
        public static string GetNameOfFocusedControl() { return s_FocusKey == null || s_FocusKey.StartsWith("#") ? string.Empty : s_FocusKey; }
        public static void FocusControl(string name) { s_FocusKey = name; }

        // Takes the focus on MouseDown, then typed characters, Backspace and Return while focused.
        public static string TextField(Rect position, string text)
        {
            string key = s_NextControlName ?? string.Format("#{0}:{1}", s_OnGUIId, ++s_ControlCount);
            s_NextControlName = null;
            if (TakesMouse(position, EventType.MouseDown))
            {
                s_FocusKey = key;
                Event.current.Use();
            }
            else if (Event.current.type == EventType.KeyDown && s_FocusKey == key && enabled)
            {
                // Characters are always added or removed at the end of the text; Unity keeps a
                // cursor, moved by arrow keys and clicks, and edits there.
                char c = Event.current.m_Character;
                string typed = c == '\b' ? (text.Length > 0 ? text.Substring(0, text.Length - 1) : text) : (c == '\n' ? text : text + c);
                changed |= typed != text;
                text = typed;
                Event.current.Use();
            }
            Record("TextField", position, new GUIContent(text), s_FocusKey == key ? "focused" : null);
            return text;
        }

        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            if (TakesMouse(position, EventType.MouseDown, EventType.MouseDrag))
            {
                value = Mathf.Lerp(leftValue, rightValue, (Mouse.x - Absolute(position).x) / position.width);
                changed = true;
                Event.current.Use();
            }
            Record("HorizontalSlider", position, null, "value " + value);
            return value;
        }

        public static float VerticalScrollbar(Rect position, float value, float size, float topValue, float bottomValue)
        {
            if (TakesMouse(position, EventType.MouseDown, EventType.MouseDrag))
            {
                float t = (Mouse.y - Absolute(position).y) / position.height;
                value = Mathf.Clamp(topValue + t * (bottomValue - topValue) - size * 0.5f, topValue, bottomValue - size);
                changed = true;
                Event.current.Use();
            }
            Record("VerticalScrollbar", position, null, "value " + value);
            return value;
        }
        #endregion

        #region Groups and windows
        public static void BeginGroup(Rect position) { BeginGroup(position, null); }

        public static void BeginGroup(Rect position, GUIContent content)
        {
            if (content != null && !string.IsNullOrEmpty(content.tooltip) && Over(position)) tooltip = content.tooltip;
            Push(Absolute(position), new Vector2(0f, 0f));
        }

        public static void EndGroup() { Pop(); }

        // As in Unity, the scroll position is kept within the part of viewRect that overflows position.
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical)
        {
            // No scrollbars are drawn or recorded and both alwaysShow flags are ignored; Unity
            // draws a scrollbar where viewRect overflows position or the flag asks for one, and
            // shrinks the visible area by its width.
            scrollPosition = new Vector2(Mathf.Clamp(scrollPosition.x, 0f, Math.Max(0f, viewRect.width - position.width)), Mathf.Clamp(scrollPosition.y, 0f, Math.Max(0f, viewRect.height - position.height)));
            Push(Absolute(position), scrollPosition);
            return scrollPosition;
        }

        /// <summary>
        /// handleScrollWheel is ignored, so the wheel never scrolls the view here, unlike Unity,
        /// where true lets ScrollWheel events move it.
        /// </summary>
        public static void EndScrollView(bool handleScrollWheel) { Pop(); }

        private static void Push(Rect area, Vector2 scroll)
        {
            s_Groups.Push(Tuple.Create(s_Offset, s_Clip));
            s_Offset = new Vector2(area.x - scroll.x, area.y - scroll.y);
            float xMin = Math.Max(s_Clip.xMin, area.xMin), yMin = Math.Max(s_Clip.yMin, area.yMin);
            s_Clip = new Rect(xMin, yMin, Math.Max(0f, Math.Min(s_Clip.xMax, area.xMax) - xMin), Math.Max(0f, Math.Min(s_Clip.yMax, area.yMax) - yMin));
        }

        private static void Pop()
        {
            Tuple<Vector2, Rect> saved = s_Groups.Pop();
            s_Offset = saved.Item1;
            s_Clip = saved.Item2;
        }

        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) { return DoWindow(id, clientRect, func, text, false); }
        public static Rect ModalWindow(int id, Rect clientRect, WindowFunction func, string text) { return DoWindow(id, clientRect, func, text, true); }

        // As in Unity, the window function runs after the rest of the script's OnGUI, at the
        // window's offset; a drag started on its DragWindow area moves the window.
        private static Rect DoWindow(int id, Rect clientRect, WindowFunction func, string text, bool modal)
        {
            if (s_DragWindowId == id && Event.current.type == EventType.MouseDrag)
            {
                clientRect.x += Event.current.m_Delta.x;
                clientRect.y += Event.current.m_Delta.y;
                Event.current.Use();
            }
            Rect shown = Absolute(clientRect);
            s_ModalShown |= modal;
            s_PendingWindows.Add(() =>
            {
                Record(modal ? "ModalWindow" : "Window", shown, new GUIContent(text), null);
                s_InModal = modal;
                s_WindowId = id;
                Push(shown, new Vector2(0f, 0f));
                func(id);
                Pop();
                s_InModal = false;
                s_WindowId = -1;
            });
            return clientRect;
        }

        internal static void EndOnGUI()
        {
            while (s_PendingWindows.Count > 0)
            {
                Action window = s_PendingWindows[0];
                s_PendingWindows.RemoveAt(0);
                s_Offset = Vector2.zero;
                s_Clip = new Rect(0f, 0f, Screen.width, Screen.height);
                window();
            }
        }

        public static void DragWindow(Rect position)
        {
            if (TakesMouse(position, EventType.MouseDown))
            {
                s_DragWindowId = s_WindowId;
                Event.current.Use();
            }
        }
        #endregion
    }
}
