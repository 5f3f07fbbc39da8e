/*
 * Holds process-wide GUI state in static fields: a stack of modal keys with a short cooldown flag,
 * and a registry of screen rectangles keyed by generated ids. Modal callers push a unique key and
 * must pop keys in reverse order. Area owners call AddArea once, keep the returned id, update its
 * rectangle as it moves, and remove it when done. Other code can then ask which registered
 * rectangles contain a point.
 */
using System.Collections.Generic;
using UnityEngine;

public static class GUI_Global
{
    #region Modal

    /// <summary>
    /// Setting false at frame 100 stores 103, so the getter returns false through frame 103 and
    /// true from frame 104. Setting true changes nothing.
    /// </summary>
    public static bool ReadyForModal
    {
        get
        {
            return (Time.frameCount > ModalFrameCounter);
        }
        set
        {
            if (!value)
            {
                ModalFrameCounter = Time.frameCount + 3;
            }
        }
    }

    public static bool ModalPush(string Key)
    {
        // Rejects null, empty or duplicate keys and logs the current stack, so each key appears at
        // most once.
        if (string.IsNullOrEmpty(Key) || ModalKeys.Contains(Key))
        {
            Debug.LogError(string.Format("GUI_Global error : ModalPush({0}) with null, empty or duplicate key !\nStack of modal keys : {1}", Key, string.Join(", ", ModalKeys.ToArray())));
            return false;
        }

        ModalKeys.Add(Key);
        return true;
    }

    public static bool ModalPop(string Key)
    {
        if (string.IsNullOrEmpty(Key) || !ModalKeys.Contains(Key))
        {
            Debug.LogError(string.Format("GUI_Global error : ModalPop({0}) with null, empty or non-existent key !\nStack of modal keys : {1}", Key, string.Join(", ", ModalKeys.ToArray())));
            return false;
        }

        // Only the most recently pushed key may be popped, which keeps pushes and pops strictly
        // nested.
        if (!ModalKeys[ModalKeys.Count - 1].Equals(Key))
        {
            Debug.LogError(string.Format("GUI_Global error : ModalPop({0}) with non-topmost key !\nStack of modal keys : {1}", Key, string.Join(", ", ModalKeys.ToArray())));
            return false;
        }

        ModalKeys.RemoveAt(ModalKeys.Count - 1);
        return true;
    }

    public static bool IsAnyModalActive
    {
        get
        {
            return (ModalKeys.Count > 0);
        }
    }

    private static List<string> ModalKeys = new List<string>();
    private static int ModalFrameCounter = 0;

    #endregion

    #region Areas

    public static long AddArea(Rect Rect)
    {
        // Pre-increment makes the first id 1, so 0 is never issued and can mean no area.
        long Id = ++AreaId;
        GuiArea.Add(Id, Rect);
        return Id;
    }

    public static bool UpdateAreaRect(long Id, Rect NewRect)
    {
        // Unknown ids are ignored and reported by returning false, as in the other update methods.
        if (GuiArea.ContainsKey(Id))
        {
            GuiArea[Id] = NewRect;
            return true;
        }
        return false;
    }

    public static bool UpdateAreaPosition(long Id, Vector2 NewPosition)
    {
        if (GuiArea.ContainsKey(Id))
        {
            Rect PreviousRect = GuiArea[Id];
            GuiArea[Id] = new Rect(NewPosition.x, NewPosition.y, PreviousRect.width, PreviousRect.height);
            return true;
        }
        return false;
    }

    public static bool UpdateAreaSize(long Id, Vector2 NewSize)
    {
        if (GuiArea.ContainsKey(Id))
        {
            Rect PreviousRect = GuiArea[Id];
            GuiArea[Id] = new Rect(PreviousRect.x, PreviousRect.y, NewSize.x, NewSize.y);
            return true;
        }
        return false;
    }

    public static bool RemoveArea(long Id)
    {
        try
        {
            // Returns false when the id is not registered, including 0.
            return GuiArea.Remove(Id);
        }
        catch
        {
            return false;
        }
    }

    public static bool IsOverAnyArea(Vector2 Position)
    {
        foreach (Rect Rect in GuiArea.Values)
        {
            if (Rect.Contains(Position))
            {
                return true;
            }
        }
        return false;
    }

    public static IEnumerable<long> GetAreaIdsOver(Vector2 Position)
    {
        // Evaluated lazily, so the dictionary is read while the caller enumerates, and areas must
        // not be added or removed during that loop.
        foreach (var Item in GuiArea)
        {
            if (Item.Value.Contains(Position))
            {
                yield return Item.Key;
            }
        }
    }

    public static IEnumerable<Rect> GetAreaRectsOver(Vector2 Position)
    {
        foreach (Rect Rect in GuiArea.Values)
        {
            if (Rect.Contains(Position))
            {
                yield return Rect;
            }
        }
    }

    public static bool TryGetAreaRect(long Id, out Rect Rect)
    {
        // On a miss Rect becomes the default rectangle.
        return GuiArea.TryGetValue(Id, out Rect);
    }


    /// <summary>
    /// Last issued id. It only grows, so ids of removed areas are not handed out again.
    /// </summary>
    private static long AreaId = 0L;
    private static Dictionary<long, Rect> GuiArea = new Dictionary<long, Rect>();

    #endregion
}
