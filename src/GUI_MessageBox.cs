/*
 * Shows a centered modal box with a title, a message and one Ok button through Unity's
 * immediate-mode GUI. Open only sets a flag, and Execute must run on every GUI pass. On its first
 * pass after Open it measures the texts, caches the layout, registers the window rect with
 * GUI_Global and pushes a modal key. Later passes draw the window, keep it in bounds and report
 * its rect back. Ok clears the flag, and the next Execute pops the key and removes the area.
 */
using UnityEngine;

public class GUI_MessageBox
{
    private string m_TitleText = string.Empty;
    private string m_MessageText = string.Empty;
    private float m_Margin = 4;
    private GUIContent m_TitleContent = null, m_MessageContent = null;
    private GUIContent[] m_ButtonContents = null;
    /// <summary>
    /// Index 0 is the window rect in screen coordinates, moved by dragging; index 1 is the content
    /// group inset by the margin.
    /// </summary>
    private Rect[] m_WindowRects = null;
    private Rect[] m_ButtonRects = null;
    private Rect m_TitleRect, m_MessageRect;
    private bool m_IsOpened = false;
    private long m_AreaId = 0;
    private GUISkin m_SpecialSkin = null;

    public GUISkin SpecialSkin
    {
        get { return m_SpecialSkin; }
        set { m_SpecialSkin = value; }
    }

    public float Margin
    {
        get { return m_Margin; }
        set { m_Margin = value; m_WindowRects = null; }
    }

    public string Title
    {
        get { return m_TitleText; }
        // Clearing the cached content forces a relayout on the next pass; a null value throws from
        // Trim.
        set { m_TitleText = value.Trim(); m_TitleContent = null; }
    }

    public string Message
    {
        get { return m_MessageText; }
        set { m_MessageText = value.Trim(); m_MessageContent = null; }
    }

    public bool Open()
    {
        if (m_IsOpened)
            return false;
        m_IsOpened = true;
        return true;
    }

    public bool IsOpened { get { return m_IsOpened; } }

    ~GUI_MessageBox()
    {
        GUI_Global.RemoveArea(m_AreaId);
    }

    public void Execute()
    {
        if (m_IsOpened)
        {
            // Layout is rebuilt only when nothing is cached or when the title or message changed
            // since the last build.
            if ((m_WindowRects == null) || (m_TitleContent == null) || (m_MessageContent == null))
            {
                m_TitleContent = new GUIContent(m_TitleText);
                Vector2 MeasuredSize = GUI.skin.box.CalcSize(m_TitleContent);
                m_TitleRect = new Rect(0, 0, MeasuredSize.x, MeasuredSize.y);
                m_MessageContent = new GUIContent(m_MessageText);
                MeasuredSize = GUI.skin.label.CalcSize(m_MessageContent);
                m_MessageRect = new Rect(0, m_TitleRect.yMax + m_Margin, MeasuredSize.x, MeasuredSize.y);
                m_ButtonContents = new GUIContent[] { new GUIContent("Ok") };
                MeasuredSize = GUI.skin.box.CalcSize(m_ButtonContents[0]);
                // With the single Ok button the body never runs; with more buttons the largest
                // size would win.
                for (int i = 1; i < m_ButtonContents.Length; i++)
                {
                    Vector2 NewButtonSize = GUI.skin.box.CalcSize(m_ButtonContents[i]);
                    MeasuredSize = Vector2.Max(MeasuredSize, NewButtonSize);
                }
                MeasuredSize.x += (2 * m_Margin);
                // Title 120x22, message 200x18, margin 4, Ok button 30x20 widened to 38: width
                // max(80,120,200)=200, height max(40,22+18+20+8)=68, window 208x76, button at
                // x=(200-38)/2=81, y=68-4-20=44, right where the message (y 26, height 18) ends.
                float ContentWidth = Mathf.Max(80, m_TitleRect.width, m_MessageRect.width);
                m_TitleRect.width = ContentWidth;
                float ContentHeight = Mathf.Max(40, m_TitleRect.height + m_MessageRect.height + MeasuredSize.y + (2 * m_Margin));
                float WindowWidth = (2 * m_Margin) + ContentWidth;
                float WindowHeight = (2 * m_Margin) + ContentHeight;
                m_WindowRects = new Rect[] { new Rect((Screen.width - WindowWidth) * 0.5f, (Screen.height - WindowHeight) * 0.5f, WindowWidth, WindowHeight), new Rect(m_Margin, m_Margin, ContentWidth, ContentHeight) };
                m_ButtonRects = new Rect[] { new Rect((m_TitleRect.width - MeasuredSize.x) * 0.5f, ContentHeight - m_Margin - MeasuredSize.y, MeasuredSize.x, MeasuredSize.y) };
            }
        }
        if (m_IsOpened)
        {
            GUISkin PrevSkin = GUI.skin;
            if (m_SpecialSkin != null)
                GUI.skin = m_SpecialSkin;
            // Only the first drawn pass registers; the key built here must match the one passed to
            // ModalPop.
            if (m_AreaId == 0)
            {
                m_AreaId = GUI_Global.AddArea(m_WindowRects[0]);
                GUI_Global.ModalPush(string.Format("GUI_MessageBox#{0}", m_AreaId));
            }
            if (GUI_Global.ReadyForModal)
                m_WindowRects[0] = GUI.ModalWindow(0, m_WindowRects[0], WindowFunction, string.Empty);
            if (m_WindowRects[0].xMin < 0)
            {
                m_WindowRects[0].x = 0;
            }
            else if (m_WindowRects[0].xMax > Screen.width)
            {
                m_WindowRects[0].x = Screen.width - m_WindowRects[0].width;
            }
            // The window may slide down until only the margin and title strip remain: screen 600,
            // height 76, margin 4, title 22 give a limit of 650, so y stops at 574 with 26 pixels
            // visible.
            float WindowMaxY = Screen.height + m_WindowRects[0].height - m_Margin - m_TitleRect.height;
            if (m_WindowRects[0].yMin < 0)
            {
                m_WindowRects[0].y = 0;
            }
            else if (m_WindowRects[0].yMax > WindowMaxY)
            {
                m_WindowRects[0].y = WindowMaxY - m_WindowRects[0].height;
            }
            GUI_Global.UpdateAreaRect(m_AreaId, m_WindowRects[0]);
            if (m_SpecialSkin != null)
                GUI.skin = PrevSkin;
        }
        else if (m_AreaId != 0)
        {
            // Runs once after Ok closed the box; resetting the id lets a later Open register
            // again.
            GUI_Global.ModalPop(string.Format("GUI_MessageBox#{0}", m_AreaId));
            GUI_Global.RemoveArea(m_AreaId);
            m_AreaId = 0;
        }
    }

    private void WindowFunction(int WindowId)
    {
        GUI.BeginGroup(m_WindowRects[1]);
        GUI.Box(m_TitleRect, m_TitleContent);
        GUI.Label(m_MessageRect, m_MessageContent);
        bool Result = GUI.Button(m_ButtonRects[0], m_ButtonContents[0]);
        GUI.EndGroup();
        // Called after EndGroup, so the drag handle is the title rect in window coordinates,
        // without the margin offset.
        GUI.DragWindow(m_TitleRect);
        if (Result)
        {
            // The window stays registered until the next Execute sees the cleared flag.
            GUI_Global.ReadyForModal = false;
            m_IsOpened = false;
        }
    }
}
