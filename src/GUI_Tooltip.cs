/*
 * Draws a single-line text tooltip near the mouse cursor in Unity's immediate-mode GUI and keeps
 * it inside the screen. Setting Text only stages a new value. Execute, called from GUI drawing
 * code on each pass, commits that value and measures it once with the label style. It then draws a
 * bordered box, or returns false when there is nothing to show.
 */
using UnityEngine;
using System;


public class GUI_Tooltip
{

    private string m_Text = string.Empty;
    private string m_NewText = string.Empty;

    private GUIContent m_CurrentContent = null;

    public string Text
    {
        get { return m_Text; }
        // Null becomes empty and surrounding whitespace is trimmed; the getter keeps returning the
        // old text until Execute commits this one.
        set
        {
            m_NewText = (value == null) ? string.Empty : value;
            if (!String.IsNullOrEmpty(m_NewText))
            {
                m_NewText = m_NewText.Trim();
            }

        }

    }

    public GUIContent CurrentContent
    {
        get { return m_CurrentContent; }
    }

    public Vector2 CursorShiftVector = new Vector2(9, 18);






    public bool Execute()
    {
        if (m_NewText != m_Text)
        {
            m_Text = m_NewText;
            if (String.IsNullOrEmpty(m_Text))
            {
                m_CurrentContent = null;
                return false;
            }
            else
            {
                m_CurrentContent = new GUIContent(m_Text);
                Vector2 txtSize = GUI.skin.label.CalcSize(m_CurrentContent);
                m_ContentRect = new Rect(BorderSize, BorderSize, txtSize.x, txtSize.y);
                m_BoxRect = new Rect(0, 0, m_ContentRect.width + 2 * BorderSize, m_ContentRect.height + 2 * BorderSize);
            }
        }
        else if (m_CurrentContent == null)
        {
            return false;
        }


        // The box origin is the cursor plus the shift. Example: cursor x 1000 with a 120-wide box
        // on a 1024 screen gives x 1009, which overflows by 105, so x moves to 904.
        Vector2 pos = Event.current.mousePosition + CursorShiftVector;

        Vector2 bottomRight = pos + new Vector2(m_BoxRect.width, m_BoxRect.height);
        if (bottomRight.x > Screen.width)
        {
            pos.x -= (bottomRight.x - Screen.width);
        }
        if (bottomRight.y > Screen.height)
        {
            pos.y -= (bottomRight.y - Screen.height);
        }

        GUI.BeginGroup(new Rect(pos.x, pos.y, Screen.width, Screen.height));
        GUI.Box(m_BoxRect, String.Empty);
        GUI.Label(m_ContentRect, m_CurrentContent);
        GUI.EndGroup();

        return true;

    }




    private const float BorderSize = 4.0f;
    private Rect m_BoxRect;
    private Rect m_ContentRect;



}
