/*
 * Draws a movable, centred window that shows accumulated debug text in a scroll view with a Save
 * button, and registers its screen rectangle with GUI_Global while it is open. Text is appended
 * through AppendFormat and AppendLine into one StringBuilder, and each append drops the cached
 * GUIContent so the next WindowFunction call rebuilds and remeasures it. Execute must be called
 * from an OnGUI pass each frame. It recomputes the layout when that layout has been invalidated,
 * then draws and clamps the window while opened, or unregisters its area when closed. Open and
 * Close only toggle the flag that Execute reads.
 */
using System.IO;
using System.Text;
using UnityEngine;

public class GUI_DebugWindow
{
    #region Properties

    public float Margin
    {
        get
        {
            return m_Margin;
        }
        set
        {
            // Dropping the window rectangles makes the next Execute recompute the whole layout
            // with the new margin.
            m_Margin = value;
            m_WindowRects = null;
        }
    }

    public string Title
    {
        get
        {
            return m_TitleText;
        }
        set
        {
            m_TitleText = value.Trim();
            // Clearing the content makes Execute rebuild the layout. An empty title does not
            // trigger that rebuild unless the rectangles were also invalidated.
            m_TitleContent = null;
        }
    }

    #endregion

    #region Members

    private GUIContent m_TitleContent;
    private GUIContent[] m_ButtonContents;
    private Rect[] m_WindowRects;
    private Rect[] m_ButtonRects;
    private Rect m_TitleRect;
    private Rect m_ScrollViewDebugAreaRect = new Rect(0.0f, 0.0f, 0.0f, 0.0f);
    private Vector2 m_ScrollViewDebugAreaValue = Vector2.zero;
    /// <summary>
    /// Full log. Only its last 10000 characters are displayed, but Save writes all of it.
    /// </summary>
    private StringBuilder m_DebugInformations = new StringBuilder();
    private Rect m_DebugContentRect = new Rect(0.0f, 0.0f, 0.0f, 0.0f);
    private GUIContent m_DebugContent;
    private GUIStyle m_DebugContentStyle;
    /// <summary>
    /// Height from the last measurement, used to push the scroll position down by however much the
    /// content grew.
    /// </summary>
    private float m_PreviousDebugContentHeight = 0.0f;

    private bool m_IsOpened = false;
    private float m_Margin = 4.0f;
    private string m_TitleText = string.Empty;
    /// <summary>
    /// Zero means no area is registered with GUI_Global, because AddArea issues ids starting at 1.
    /// </summary>
    private long m_AreaId = 0L;

    #endregion

    #region Appending informations

    public void AppendFormat(string Format, params object[] Arguments)
    {
        m_DebugInformations.AppendFormat(Format, Arguments);
        // Resetting the measured rect and cached content makes WindowFunction rebuild and
        // remeasure the text on its next call.
        m_DebugContentRect = new Rect(0.0f, 0.0f, 0.0f, 0.0f);
        m_DebugContent = null;
    }

    public void AppendLine()
    {
        m_DebugInformations.AppendLine();
        m_DebugContentRect = new Rect(0.0f, 0.0f, 0.0f, 0.0f);
        m_DebugContent = null;
    }

    #endregion

    #region Open / Close

    /// <summary>
    /// Returns false when already opened, so callers can tell whether the state actually changed.
    /// </summary>
    public bool Open()
    {
        if (m_IsOpened)
        {
            return false;
        }

        m_IsOpened = true;
        return true;
    }

    public bool Close()
    {
        if (!m_IsOpened)
        {
            return false;
        }

        m_IsOpened = false;
        return true;
    }

    public bool IsOpened
    {
        get
        {
            return m_IsOpened;
        }
    }

    #endregion

    #region Destructor

    ~GUI_DebugWindow()
    {
        // Unregisters the area if the object is collected while still registered. With id 0 the
        // removal finds nothing and returns false.
        GUI_Global.RemoveArea(m_AreaId);
    }

    #endregion

    #region Draw

    public void Execute()
    {
        // Layout example with a 1000x600 screen, margin 4 and an 80x22 title: content is 900x300
        // and the window is 908x308, centred at (46, 146). A 40x22 Save label becomes a 48x22
        // button at (426, 274), and the scroll view fills y 26 to 270 between the title and the
        // button.
        if ((m_WindowRects == null) || ((m_TitleContent == null) && !string.IsNullOrEmpty(m_TitleText)))
        {
            m_TitleContent = new GUIContent(m_TitleText);
            Vector2 TitleSize = GUI.skin.box.CalcSize(m_TitleContent);
            m_TitleRect = new Rect(0.0f, 0.0f, TitleSize.x, TitleSize.y);

            // Content is 90% of the screen width and half its height, but never smaller than the
            // title plus its margins.
            float ContentWidth = Mathf.Max(Screen.width * 0.9f, m_TitleRect.width);
            m_TitleRect.width = ContentWidth;
            float ContentHeight = Mathf.Max(Screen.height * 0.5f, m_TitleRect.height + 2.0f * m_Margin);
            float WindowWidth = 2.0f * m_Margin + ContentWidth;
            float WindowHeight = 2.0f * m_Margin + ContentHeight;
            // Index 0 is the window in screen space, and index 1 is the inner content group inside
            // the window.
            m_WindowRects = new Rect[2]
            {
                new Rect((Screen.width - WindowWidth) * 0.5f, (Screen.height - WindowHeight) * 0.5f, WindowWidth, WindowHeight),
                new Rect(m_Margin, m_Margin, ContentWidth, ContentHeight)
            };

            m_ButtonContents = new GUIContent[1] { new GUIContent("Save") };
            Vector2 ButtonSize = GUI.skin.box.CalcSize(m_ButtonContents[0]);
            // Each button takes the largest label size, so all buttons share one size.
            for (int i = 1; i < m_ButtonContents.Length; ++i)
            {
                Vector2 NewButtonSize = GUI.skin.box.CalcSize(m_ButtonContents[i]);
                ButtonSize = Vector2.Max(ButtonSize, NewButtonSize);
            }
            ButtonSize.x += 2.0f * m_Margin;
            m_ButtonRects = new Rect[1] { new Rect((m_TitleRect.width - ButtonSize.x) * 0.5f, ContentHeight - m_Margin - ButtonSize.y, ButtonSize.x, ButtonSize.y) };

            m_ScrollViewDebugAreaRect = new Rect(m_TitleRect.xMin, m_TitleRect.yMax + m_Margin, m_TitleRect.width, m_ButtonRects[0].yMin - (m_TitleRect.yMax + 2.0f * m_Margin));
        }

        if (m_IsOpened)
        {
            // Registration happens on the first opened frame and again after each reopen, since
            // closing resets the id to 0.
            if (m_AreaId == 0L)
            {
                m_AreaId = GUI_Global.AddArea(m_WindowRects[0]);
            }

            // Window id is fixed at 1. The returned rect carries any drag the user made this
            // frame.
            m_WindowRects[0] = GUI.Window(1, m_WindowRects[0], WindowFunction, string.Empty);

            // Horizontal clamp keeps the whole window on screen.
            if (m_WindowRects[0].xMin < 0.0f)
            {
                m_WindowRects[0].x = 0;
            }
            else if (m_WindowRects[0].xMax > Screen.width)
            {
                m_WindowRects[0].x = Screen.width - m_WindowRects[0].width;
            }

            // The window may slide below the bottom edge until only the margin and title strip
            // stay visible, so it can still be dragged back. The lowest top edge is Screen.height
            // - margin - title height.
            float WindowMaxY = Screen.height + m_WindowRects[0].height - m_Margin - m_TitleRect.height;
            if (m_WindowRects[0].yMin < 0.0f)
            {
                m_WindowRects[0].y = 0;
            }
            else if (m_WindowRects[0].yMax > WindowMaxY)
            {
                m_WindowRects[0].y = WindowMaxY - m_WindowRects[0].height;
            }

            // Keeps the registered area in step with dragging and clamping.
            GUI_Global.UpdateAreaRect(m_AreaId, m_WindowRects[0]);
        }
        else
        {
            // Closing unregisters the area and resets the id so that reopening registers it again.
            if (m_AreaId != 0L)
            {
                GUI_Global.RemoveArea(m_AreaId);
                m_AreaId = 0L;
            }
        }
    }

    private void WindowFunction(int WindowId)
    {
        if (m_DebugContent == null)
        {
            // Only the last 10000 characters are shown, which bounds what is measured and drawn on
            // each rebuild.
            m_DebugContent = new GUIContent((m_DebugInformations.Length < 10000) ? m_DebugInformations.ToString() : m_DebugInformations.ToString(m_DebugInformations.Length - 10000, 10000));
            if (m_DebugContentStyle == null)
            {
                m_DebugContentStyle = new GUIStyle(GUI.skin.textArea);
                // Without wrapping, long lines widen the content and the horizontal scroll bar
                // handles them.
                m_DebugContentStyle.wordWrap = false;
            }
            Vector2 DebugContentSize = m_DebugContentStyle.CalcSize(m_DebugContent);
            m_DebugContentRect = new Rect(0.0f, 0.0f, DebugContentSize.x, DebugContentSize.y);
            // The content rect is at least as large as the scroll view, so the text area fills the
            // view.
            if (m_DebugContentRect.width < m_ScrollViewDebugAreaRect.width)
            {
                m_DebugContentRect.width = m_ScrollViewDebugAreaRect.width;
            }
            if (m_DebugContentRect.height < m_ScrollViewDebugAreaRect.height)
            {
                m_DebugContentRect.height = m_ScrollViewDebugAreaRect.height;
            }
            if (m_DebugContentRect.height > m_PreviousDebugContentHeight)
            {
                // Auto-follow: if the height grew from 500 to 540, scroll y advances by 40, so a
                // view resting at the bottom stays at the bottom.
                m_ScrollViewDebugAreaValue.y += m_DebugContentRect.height - m_PreviousDebugContentHeight;
            }
            m_PreviousDebugContentHeight = m_DebugContentRect.height;
        }

        GUI.BeginGroup(m_WindowRects[1]);

        GUI.Box(m_TitleRect, m_TitleContent);
        // Both scroll bars are always shown.
        m_ScrollViewDebugAreaValue = GUI.BeginScrollView(m_ScrollViewDebugAreaRect, m_ScrollViewDebugAreaValue, m_DebugContentRect, true, true);
        if ((m_DebugContent != null) && (m_DebugContentStyle != null) && (m_DebugContentRect.width > 0.0f))
        {
            GUILayout.TextArea(m_DebugContent.text, m_DebugContentStyle, GUILayout.Width(m_DebugContentRect.width), GUILayout.Height(m_DebugContentRect.height));
        }
        else
        {
            GUILayout.TextArea(string.Empty);
        }
        GUI.EndScrollView(false);
        // The press is stored and only acted on after the group ends and the title strip is made
        // draggable.
        bool SaveIsPressed = GUI.Button(m_ButtonRects[0], m_ButtonContents[0]);

        GUI.EndGroup();

        GUI.DragWindow(m_TitleRect);

        if (SaveIsPressed)
        {
            try
            {
                // The file goes to the parent of SLCLU.DataPath with a timestamp in its name. Any
                // exception from writing is caught and ignored, so a failed save leaves the window
                // drawing as before.
                File.WriteAllText(Path.Combine(SLCLU.DataPath, Path.Combine("..", string.Format("Notifications.{0}.txt", System.DateTime.Now.ToString("yyyyMMdd.HHmmss")))), m_DebugInformations.ToString());
            }
            catch
            {
            }
        }
    }

    #endregion
}
