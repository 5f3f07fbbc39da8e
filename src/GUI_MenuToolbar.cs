/*
 * Draws a menubar across the top of the screen with Unity's immediate-mode GUI. The bar holds
 * groups laid out left to right: MenuGroup draws a row of equal-width toolbar buttons built from
 * MenuItem contents, and EntryGroup draws a label, slider, numeric text field and optional button.
 * Whenever a MenuItem property changes it rebuilds its GUIContent and raises OnContentChanged, and
 * its owning MenuGroup uses that event to rebuild its visible list and toolbar size. The outer
 * Execute must be called from GUI code every frame; it sizes the bar lazily whenever the bar width
 * is zero, draws a box, then draws each group at a position advanced by the previous group's Size.
 * Adding a group or changing a margin or the spacing zeroes that width, and the bar rect is kept
 * registered with GUI_Global through an area id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// Define a menubar with multiple group of buttons (probably one too!)...
/// 
/// Display many buttons at the top of the screen
/// </summary>
public class GUI_MenuToolbar
{
    #region // Internal nested classes : EntryGroup, MenuGroup, MenuItem
    
    /// <summary>
    /// Single button that can be invoked when clicked
    /// </summary>
    public class MenuItem
    {
        /// <summary>
        /// Owning group, assigned once by MenuGroup.AddItem; FullCode reads its Code, so FullCode
        /// needs the item to be in a group first.
        /// </summary>
        private MenuGroup m_Group = null;
        private string m_Code = null;

        private string m_Text = null;
        private Texture m_NormalIcon = null;
        private Texture m_DisabledIcon = null;

        private string m_Tooltip = null;

        /// <summary>
        /// Stays null until a non-empty Text reaches Compute; after that each change replaces it
        /// with a new GUIContent.
        /// </summary>
        private GUIContent m_Content = null;
        private Vector2 m_ContentSize = Vector2.zero;

        /// <summary>
        /// All flags start false, so a new item is hidden, disabled and not selectable until they
        /// are set after Text.
        /// </summary>
        private bool m_Visible = false;
        private bool m_Enabled = false;
        private bool m_Selectable = false;
        private bool m_Selected = false;

        /// <summary>
        /// The accessors read through to the item, so Code, Selected and ContentSize give the
        /// item's state at the time they are read.
        /// </summary>
        public class ItemEventArgs : EventArgs
        {
            private MenuItem m_Item = null;

            public ItemEventArgs(MenuItem Item)
            {
                m_Item = Item;
            }

            public MenuItem Item { get { return m_Item; } }

            public string Code { get { return m_Item.Code; } }
            public bool Selected { get { return m_Item.Selected; } }
            public Vector2 ContentSize { get { return m_Item.ContentSize; } }
        }
        /// <summary>
        /// Raised at the end of every Compute that runs past the empty-text check; MenuGroup
        /// subscribes in AddItem to rebuild its layout.
        /// </summary>
        public event EventHandler<ItemEventArgs> OnContentChanged;

        /// <summary>
        /// Raised by NotifyClick, which MenuGroup.Execute calls for enabled, non-selectable items.
        /// </summary>
        public event EventHandler<ItemEventArgs> OnClicked;

        /// <summary>
        /// Raised when Selected really flips, and by ApplyCurrentSelection to replay the current
        /// selection.
        /// </summary>
        public event EventHandler<ItemEventArgs> OnSelectionChange;

        public MenuItem(string Code)
        {
            this.m_Code = Code;
            this.m_Text = string.Empty;
            this.m_Tooltip = string.Empty;
            this.m_Content = null;
            this.m_ContentSize = Vector2.zero;
            this.m_Enabled = false;
            this.m_Selectable = false;
            this.m_Selected = false;
            this.m_Visible = false;
        }

        /// <summary>
        /// Only the first assignment is kept and later ones are ignored, so an item cannot be moved
        /// into a second group.
        /// </summary>
        public MenuGroup Group { get { return m_Group; } set { if (m_Group == null) m_Group = value; } }
        public string FullCode { get { return string.Format("{0}/{1}", m_Group.Code, m_Code); } }

        public string Code { get { return m_Code; } }
        public string Text
        {
            set
            {
                // Null or empty text is ignored, so once set the text cannot be cleared; Visible,
                // Enabled and Selectable all need it to be non-empty.
                if (!string.IsNullOrEmpty(value))
                {
                    m_Text = value;
                    Compute();
                }
            }
            get { return m_Text; }
        }
        public Texture NormalIcon
        {
            set
            {
                // Null is accepted here, and Compute then falls back to showing the text.
                m_NormalIcon = value;
                Compute();
            }
            get { return m_NormalIcon; }
        }
        public Texture DisabledIcon
        {
            set
            {
                m_DisabledIcon = value;
                Compute();
            }
            get { return m_DisabledIcon; }
        }
        public string Tooltip
        {
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    m_Tooltip = value;
                    Compute();
                }
            }
            get { return m_Tooltip; }
        }

        public GUIContent Content { get { return this.m_Content; } }
        public Vector2 ContentSize { get { return this.m_ContentSize; } }

        public bool Visible
        {
            set
            {
                // Visible can only become true once Text is non-empty, so set Text first: on a
                // fresh item, Visible = true leaves it hidden.
                this.m_Visible = value && !string.IsNullOrEmpty(m_Text);
                Compute();
            }
            get { return m_Visible; }
        }
        public bool Enabled
        {
            set
            {
                this.m_Enabled = value && !string.IsNullOrEmpty(m_Text);
                Compute();
            }
            get { return m_Enabled; }
        }
        public bool Selectable
        {
            set
            {
                this.m_Selectable = value && !string.IsNullOrEmpty(m_Text);
                // Turning selectability off also clears the selection, which raises
                // OnSelectionChange if the item was selected.
                if (!this.m_Selectable) this.Selected = false;
                Compute();
            }
            get { return m_Selectable; }
        }
        public bool Selected
        {
            set
            {
                // The event is raised only when the selection really changes.
                bool WasSelected = m_Selected;
                // Non-selectable items are forced to false, so Selectable has to be set before
                // Selected.
                this.m_Selected = value && this.m_Selectable;

                if (m_Selected != WasSelected)
                {
                    RaiseSelectionChange();
                }
            }
            get { return m_Selected; }
        }

        /// <summary>
        /// Chooses the content from the state. Visible and enabled uses NormalIcon, or Text if
        /// there is no icon. Visible and disabled uses DisabledIcon, or the text in brackets, and
        /// appends " [disabled]" to the tooltip. Hidden uses the plain text with a zero size. An
        /// icon replaces the text completely. For example, Text "Save" while disabled with no icon
        /// gives "[Save]". With an empty Text it returns early and raises no event.
        /// </summary>
        private void Compute()
        {
            if (string.IsNullOrEmpty(m_Text)) return;

            if (m_Visible)
            {
                if (m_Enabled)
                {
                    if (m_NormalIcon == null)
                        m_Content = string.IsNullOrEmpty(Tooltip) ? new GUIContent(m_Text) : new GUIContent(m_Text, m_Tooltip);
                    else
                        m_Content = string.IsNullOrEmpty(Tooltip) ? new GUIContent(m_NormalIcon) : new GUIContent(m_NormalIcon, m_Tooltip);
                }
                else
                {
                    if (m_DisabledIcon == null)
                        m_Content = string.IsNullOrEmpty(Tooltip) ? new GUIContent("[" + m_Text + "]") : new GUIContent("[" + m_Text + "]", m_Tooltip + " [disabled]");
                    else
                        m_Content = string.IsNullOrEmpty(Tooltip) ? new GUIContent(m_DisabledIcon) : new GUIContent(m_DisabledIcon, m_Tooltip + " [disabled]");
                }

                // Measured with the button style of the current GUI.skin, so the size depends on
                // the skin active when the property was set.
                m_ContentSize = GUI.skin.button.CalcSize(m_Content);
            }
            else
            {
                m_Content = new GUIContent(m_Text);
                m_ContentSize = Vector2.zero;
            }

            // Also raised for hidden items, so the owning group drops them from its visible list.
            if (this.OnContentChanged != null) OnContentChanged(this, new ItemEventArgs(this));
        }
        public void NotifyClick()
        {
            if (this.OnClicked != null) OnClicked(this, new ItemEventArgs(this));
        }
        /// <summary>
        /// Re-raises OnSelectionChange for a visible, selected item without changing its state, so
        /// listeners can sync to the current selection.
        /// </summary>
        public void ApplyCurrentSelection()
        {
            if (m_Visible && m_Selected)
            {
                RaiseSelectionChange();
            }
        }
        private void RaiseSelectionChange()
        {
            if (this.OnSelectionChange != null) OnSelectionChange(this, new ItemEventArgs(this));
        }
    }

    /// <summary>
    /// Base class for hierarchy, anyway this is supposed to be used only through EntryGroup() or MenuGroup() classes
    /// </summary>
    public abstract class Group
    {
        private string m_Code = null;
        private bool m_Visible = true;

        #region // Abstract members

        /// <summary>
        /// Space the group takes in the bar; the outer Execute advances by Size.x and uses the
        /// largest Size.y for the bar height.
        /// </summary>
        public abstract Vector2 Size { get; }

        protected abstract void Compute();
        /// <summary>
        /// Called every GUI pass to draw the group with its top-left corner at Position and to
        /// refresh MouseIsOver.
        /// </summary>
        public abstract void Execute(Vector2 Position);

        #endregion

        protected Group(string Code)
        {
            this.m_Code = Code;
            this.m_Visible = true;
            this.m_MouseIsOver = false;
        }

        public string Code { get { return m_Code; } }
        public bool Visible
        {
            set
            {
                this.m_Visible = value;
                // Every change calls the subclass Compute so sizes follow visibility.
                Compute();
            }
            get { return m_Visible; }
        }

        /// <summary>
        /// Cleared at the start of each Execute and set when the mouse lies inside one of the rects
        /// drawn in that pass.
        /// </summary>
        protected bool m_MouseIsOver = false;

        public bool MouseIsOver { get { return m_MouseIsOver; } }
    }

    /// <summary>
    /// Group with several buttons
    /// </summary>
    public class MenuGroup : Group
    {
        /// <summary>
        /// Keyed by item Code; buttons appear in the order this dictionary enumerates its values.
        /// </summary>
        private Dictionary<string, MenuItem> m_Items = new Dictionary<string, MenuItem>();
        /// <summary>
        /// Kept parallel to m_VisibleContents: toolbar index i is m_VisibleItems[i].
        /// </summary>
        private List<MenuItem> m_VisibleItems = new List<MenuItem>();
        private GUIContent[] m_VisibleContents = new GUIContent[0];
        private Vector2 m_ToolbarSize = Vector2.zero;
        private Rect m_ToolbarRect = new Rect(0, 0, 0, 0);

        private MenuItem m_CurrentlySelectedItem = null;
        /// <summary>
        /// Exactly one visible selectable item switches Execute to toggle mode; more than one gives
        /// radio mode.
        /// </summary>
        private int m_SelectableAndVisibleItemsCount = 0;

        /// <summary>
        /// Time.time before which toggle mode ignores another flip.
        /// </summary>
        private float m_ToogleTimeout = 0;


        public MenuGroup(string Code) : base(Code)
        {
        }
        public IEnumerable<MenuItem> All { get { return m_Items.Values; } }

        public void ApplyCurrentSelection()
        {
            foreach (MenuItem CurrentItem in m_Items.Values)
            {
                CurrentItem.ApplyCurrentSelection();
            }
        }

        public MenuItem this[string Code]
        {
            get
            {
                MenuItem CurrentItem;
                return m_Items.TryGetValue(Code, out CurrentItem) ? CurrentItem : null;
            }
        }

        public override Vector2 Size { get { return Visible ? m_ToolbarSize : Vector2.zero; } }

        public MenuItem AddItem(MenuItem NewItem)
        {
            // Returns null and adds nothing for a null item, an empty code, an item already in a
            // group or a duplicate code.
            if (NewItem == null || string.IsNullOrEmpty(NewItem.Code) || NewItem.Group != null || m_Items.ContainsKey(NewItem.Code)) return null;

            NewItem.Group = this;
            m_Items.Add(NewItem.Code, NewItem);

            NewItem.OnContentChanged += Item_OnContentChanged;
            NewItem.OnSelectionChange += Item_OnSelectionChange;

            // Rebuilds the layout straight away; the handler ignores its arguments, so null is
            // acceptable here.
            Item_OnContentChanged(null, null);

            // An item that was already selected when added becomes the current selection, but only
            // if no item holds that role yet.
            if (NewItem.Selected && m_CurrentlySelectedItem == null)
                m_CurrentlySelectedItem = NewItem;

            return NewItem;
        }

        /// <summary>
        /// Keeps at most one item selected. When one becomes selected the others are deselected,
        /// and each of those raises its own event with Selected false, which this handler ignores.
        /// </summary>
        private void Item_OnSelectionChange(object sender, MenuItem.ItemEventArgs e)
        {
            if (e.Selected)
            {
                m_CurrentlySelectedItem = e.Item;

                foreach (MenuItem CurrentItem in m_Items.Values)
                    if (CurrentItem.Selectable && CurrentItem.Selected && !CurrentItem.Code.Equals(e.Code)) CurrentItem.Selected = false;
            }
        }
        /// <summary>
        /// Rebuilds the visible list and the size. Every button takes the width of the widest
        /// visible item plus 8. For example, visible sizes 40x20, 60x22 and 50x20 give a toolbar of
        /// 3 * (8 + 60) = 204 by 22.
        /// </summary>
        private void Item_OnContentChanged(object sender, MenuItem.ItemEventArgs e)
        {
            // Compute all buttons with same size
            Vector2 maxSize = Vector2.zero;
            m_VisibleItems.Clear();
            m_SelectableAndVisibleItemsCount = 0;

            foreach (MenuItem CurrentItem in m_Items.Values)
            {
                if (CurrentItem.Visible)
                {
                    if (CurrentItem.Selectable) m_SelectableAndVisibleItemsCount++;

                    m_VisibleItems.Add(CurrentItem);

                    if (CurrentItem.ContentSize.x > maxSize.x) maxSize.x = CurrentItem.ContentSize.x;
                    if (CurrentItem.ContentSize.y > maxSize.y) maxSize.y = CurrentItem.ContentSize.y;
                }
            }
            // Compute creates a new GUIContent on each change, so this array is rebuilt here every
            // time to pick up the new objects.
            m_VisibleContents = m_VisibleItems.Select(Item => Item.Content).ToArray();

            this.m_ToolbarSize = new Vector2(m_VisibleItems.Count * (8f + maxSize.x), maxSize.y);
            this.m_ToolbarRect = new Rect(0, 0, m_ToolbarSize.x, m_ToolbarSize.y);
        }
        /// <summary>
        /// In this group visibility only affects Size and Execute, so Compute just clears the hover
        /// flag.
        /// </summary>
        protected override void Compute()
        {
            m_MouseIsOver = false;
        }
        public override void Execute(Vector2 Position)
        {
            m_MouseIsOver = false;

            // Nothing is drawn while the group is hidden, has no visible items or has zero width.
            if (m_ToolbarSize.x == 0 || m_VisibleContents.Length == 0 || !Visible) return;

            int previousId = -1;

            // The toolbar index of the current selection, or -1 so that no button appears pressed;
            // IndexOf also gives -1 if the selected item is hidden.
            if (m_CurrentlySelectedItem != null && m_CurrentlySelectedItem.Selected)
                previousId = m_VisibleItems.IndexOf(m_CurrentlySelectedItem);

            // Change only position
            this.m_ToolbarRect.x = Position.x;
            this.m_ToolbarRect.y = Position.y;
            // Saved so toggle mode can tell whether GUI.changed was raised by this toolbar call
            // rather than by an earlier control.
            bool initialGUIChanged = GUI.changed;

            // Returns the index of a clicked button, or previousId when nothing was clicked.
            int newId = GUI.Toolbar(m_ToolbarRect, previousId, m_VisibleContents);

            m_MouseIsOver = m_MouseIsOver || m_ToolbarRect.Contains(Event.current.mousePosition);

            // For plain buttons previousId stays -1, so newId is 0 or more only in the frame a
            // button is pressed. For selectable groups it stays 0 or more while an item is
            // selected, and the radio branch then does nothing because the item is already
            // current and selected.
            if (newId >= 0)
            {
                // Valid because m_VisibleContents was built from m_VisibleItems in the same order.
                MenuItem SelectedItem = m_VisibleItems[newId];

                // Presses on disabled items are ignored.
                if (SelectedItem.Enabled)
                {
                    if (SelectedItem.Selectable)
                    {
                        // Toggle button mode
                        if (m_SelectableAndVisibleItemsCount == 1)
                        {
                            // The flip needs the change to come from this toolbar call and needs
                            // 0.5 seconds to have passed since the last flip, so a single press
                            // does not toggle again on the frames right after it.
                            if (GUI.changed && !initialGUIChanged && Time.time > m_ToogleTimeout)
                            {
                                // The selection handler only records items that become selected,
                                // so clearing the current item on deselect has to be done here,
                                // before the flip.
                                m_CurrentlySelectedItem = (SelectedItem.Selected ? null : SelectedItem);
                                SelectedItem.Selected = !SelectedItem.Selected;

                                m_ToogleTimeout = Time.time + 0.5f;
                            }
                        }
                        // Radio button mode
                        else if (SelectedItem != m_CurrentlySelectedItem || !SelectedItem.Selected)
                        {
                            // The previous item is deselected before the new one is selected, so
                            // the handler's sweep over the other items finds nothing left to
                            // clear.
                            MenuItem PreviouslySelectedItem = m_CurrentlySelectedItem;

                            m_CurrentlySelectedItem = SelectedItem;
                            if (PreviouslySelectedItem != null) PreviouslySelectedItem.Selected = false;
                            m_CurrentlySelectedItem.Selected = true;
                        }
                    }
                    else
                    {
                        // Plain buttons raise OnClicked once for each press.
                        SelectedItem.NotifyClick();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Group that contains an entry field (with an optionnal button)
    /// </summary>
    public class EntryGroup : Group
    {
        /// <summary>
        /// Value is always kept inside [Minimum, Maximum], which defaults to 0 to 1.
        /// </summary>
        private float m_MinimumValue = 0;
        private float m_MaximumValue = 1;
        private float m_Increment = 0.01f;
        private float m_Value = 0;

        private string m_Label = null;
        private string m_Tooltip = null;
        private string m_ButtonText = null;
        /// <summary>
        /// Text shown in the field; while the user types it may hold text that does not parse.
        /// </summary>
        private string m_ValueText = "0";

        private Texture m_LabelIcon = null;

        /// <summary>
        /// Null until the first Compute; Execute runs Compute itself if this is still null.
        /// </summary>
        private GUIContent m_AreaContent = null;
        private GUIContent m_LabelContent = null;
        private GUIContent m_ButtonContent = null;

        private Vector2 m_LabelSize = Vector2.zero;
        private Vector2 m_SliderSize = Vector2.zero;
        private Vector2 m_TextSize = Vector2.zero;
        private Vector2 m_ButtonSize = Vector2.zero;

        /// <summary>
        /// Height of the tallest part; each part is centred vertically within it.
        /// </summary>
        private float m_Height = 0;

        private bool m_Enabled = true;

        /// <summary>
        /// Reads live from the group, like ItemEventArgs.
        /// </summary>
        public class EntryEventArgs : EventArgs
        {
            private EntryGroup m_Item = null;

            public EntryEventArgs(EntryGroup Item)
            {
                m_Item = Item;
            }

            public EntryGroup Item { get { return m_Item; } }

            public string Code { get { return m_Item.Code; } }
            public float Value { get { return m_Item.Value; } }
            public Vector2 ContentSize { get { return m_Item.Size; } }
        }
        public event EventHandler<EntryEventArgs> OnValueChanged;
        public event EventHandler<EntryEventArgs> OnClicked;

        public EntryGroup(string Code) : base(Code)
        {
            // The label is the trimmed code followed by " :", or "? :" for an empty code; for
            // example, code " Speed " gives "Speed :".
            m_Label = (string.IsNullOrEmpty(Code) ? "?" : Code.Trim()) + " :";
            m_MinimumValue = 0;
            m_MaximumValue = 1;
            m_Increment = 0.01f;
            m_Value = 0;
            m_ValueText = "0";

            m_AreaContent = null;
            m_ButtonText = null;
            m_ButtonContent = null;
            m_Enabled = true;
        }

        public string Label
        {
            set
            {
                m_Label = string.IsNullOrEmpty(value) ? string.Empty : value;
                Compute();
            }
            get { return m_Label; }
        }
        public Texture LabelIcon
        {
            set
            {
                m_LabelIcon = value;
                Compute();
            }
            get { return m_LabelIcon; }
        }
        public string Tooltip
        {
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    m_Tooltip = value;
                    Compute();
                }
            }
            get { return m_Tooltip; }
        }
        public float Minimum
        {
            set
            {
                m_MinimumValue = value;
                // A minimum above the maximum is pulled down to it: with maximum 1, Minimum = 5
                // gives 1 to 1. Value is then clamped again through its setter, which also
                // refreshes the text.
                m_MinimumValue = Mathf.Min(m_MinimumValue, m_MaximumValue);
                m_MaximumValue = Mathf.Max(m_MinimumValue, m_MaximumValue);
                this.Value = Mathf.Clamp(m_Value, m_MinimumValue, m_MaximumValue);
            }
            get { return m_MinimumValue; }
        }
        public float Maximum
        {
            set
            {
                m_MaximumValue = value;
                // A maximum below the minimum drags the minimum down with it: with minimum 0,
                // Maximum = -2 gives -2 to -2.
                m_MinimumValue = Mathf.Min(m_MinimumValue, m_MaximumValue);
                m_MaximumValue = Mathf.Max(m_MinimumValue, m_MaximumValue);
                this.Value = Mathf.Clamp(m_Value, m_MinimumValue, m_MaximumValue);
            }
            get { return m_MaximumValue; }
        }
        public float Value
        {
            get { return m_Value; }
            set
            {
                this.m_Value = Mathf.Clamp(value, m_MinimumValue, m_MaximumValue);
                // Formats with the current culture and then turns commas into dots, so the field
                // always shows a dot as separator. Setting Value raises no event; OnValueChanged
                // only comes from Execute.
                this.m_ValueText = m_Value.ToString().Replace(',', '.');
            }
        }
        public float Increment
        {
            set
            {
                // Zero or negative increments become float.Epsilon, the smallest positive float.
                m_Increment = Mathf.Max(float.Epsilon, value);
            }
            get { return m_Increment; }
        }
        public string ButtonText
        {
            set
            {
                // Empty or null means the group has no button.
                m_ButtonText = string.IsNullOrEmpty(value) ? null : value;
                Compute();
            }
            get { return m_ButtonText; }
        }

        public bool Enabled
        {
            set
            {
                m_Enabled = value;
                Compute();
            }
            get { return m_Enabled; }
        }

        /// <summary>
        /// The sum of the four part widths; each width is zero while the group is hidden, and the
        /// button width is zero when there is no button.
        /// </summary>
        public override Vector2 Size
        {
            get { return new Vector2(m_LabelSize.x + m_SliderSize.x + m_TextSize.x + m_ButtonSize.x, m_Height); }
        }

        /// <summary>
        /// While visible, the parts are measured with the current skin: the text field fits the
        /// sample "99.99" plus 4, and the slider is given the same width. While hidden, all sizes
        /// are zero, so Size is zero and the outer bar skips the group's width.
        /// </summary>
        protected override void Compute()
        {
            if (this.Visible)
            {
                m_AreaContent = string.IsNullOrEmpty(m_Tooltip) ? new GUIContent(string.Empty) : new GUIContent(string.Empty, m_Tooltip);
                m_LabelContent = (m_LabelIcon == null) ? new GUIContent(m_Label) : new GUIContent(m_LabelIcon);

                m_LabelSize = GUI.skin.label.CalcSize(m_LabelContent);
                m_LabelSize.x += 4;

                m_TextSize = GUI.skin.textField.CalcSize(new GUIContent("99.99"));
                m_SliderSize = GUI.skin.horizontalSlider.CalcSize(new GUIContent("99.99"));

                m_TextSize.x += 4;
                m_SliderSize.x = m_TextSize.x;

                if (string.IsNullOrEmpty(m_ButtonText))
                {
                    m_ButtonContent = null;
                    m_ButtonSize = Vector2.zero;
                }
                else
                {
                    // A disabled button shows its text in brackets.
                    m_ButtonContent = new GUIContent(Enabled ? m_ButtonText : "[" + m_ButtonText + "]");

                    m_ButtonSize = GUI.skin.button.CalcSize(m_ButtonContent);
                    m_ButtonSize.x += 4;
                }
            }
            else
            {
                m_AreaContent = new GUIContent(string.Empty);
                m_LabelContent = new GUIContent(m_Label);

                m_LabelSize = Vector2.zero;
                m_SliderSize = Vector2.zero;
                m_TextSize = Vector2.zero;
                m_ButtonSize = Vector2.zero;
            }

            m_Height = Mathf.Max(m_LabelSize.y, m_SliderSize.y, m_TextSize.y, m_ButtonSize.y);
            m_MouseIsOver = false;
        }

        public override void Execute(Vector2 Position)
        {
            m_MouseIsOver = false;

            if (!Visible) return;

            // Covers a group that no setter has touched since construction, so its contents are
            // still unbuilt.
            if (m_AreaContent == null) Compute();

            // Rects are local to the group opened by BeginGroup, each placed right after the
            // previous one. Inside the group Event.current.mousePosition is in the same local
            // coordinates, so these rects can be hit-tested directly.
            Rect LabelRect = new Rect(0, (m_Height - m_LabelSize.y) * 0.5f, m_LabelSize.x, m_Height);
            Rect SliderRect = new Rect(LabelRect.xMax, (m_Height - m_SliderSize.y) * 0.5f, m_SliderSize.x, m_SliderSize.y);
            Rect TextRect = new Rect(SliderRect.xMax, (m_Height - m_TextSize.y) * 0.5f, m_TextSize.x, m_TextSize.y);
            Rect ButtonRect = new Rect(TextRect.xMax, (m_Height - m_ButtonSize.y) * 0.5f, m_ButtonSize.x, m_ButtonSize.y);

            // The empty area content carries the tooltip for the whole group.
            GUI.BeginGroup(new Rect(Position.x, Position.y, Size.x, Size.y), m_AreaContent);

            GUI.Label(LabelRect, m_LabelContent);
            m_MouseIsOver = m_MouseIsOver || LabelRect.Contains(Event.current.mousePosition);

            float SliderValue = m_Value;
            float NewSliderValue = GUI.HorizontalSlider(SliderRect, SliderValue, m_MinimumValue, m_MaximumValue);
            m_MouseIsOver = m_MouseIsOver || SliderRect.Contains(Event.current.mousePosition);

            // When disabled the slider is still drawn, but its result is dropped, so it goes back
            // to m_Value on the next pass.
            if (m_Enabled && NewSliderValue != SliderValue)
            {
                this.Value = NewSliderValue;
            }

            string ValueTextValue = m_ValueText;
            string NewValueTextValue = GUI.TextField(TextRect, ValueTextValue);
            m_MouseIsOver = m_MouseIsOver || TextRect.Contains(Event.current.mousePosition);

            if (m_Enabled && !NewValueTextValue.Equals(ValueTextValue))
            {
                // After trimming and turning commas into dots, the text is parsed as en-US with
                // only a sign and a decimal point allowed. For example, "0,5" becomes "0.5",
                // giving 0.5, which is accepted within 0 to 1.
                if (float.TryParse(NewValueTextValue.Trim().Replace(',', '.'), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.GetCultureInfo("EN-US"), out NewSliderValue) && NewSliderValue >= m_MinimumValue && NewSliderValue <= m_MaximumValue)
                {
                    this.Value = NewSliderValue;

                    // Let's your fingers be more precise...
                    //
                    if (NewValueTextValue.Contains(",") || NewValueTextValue.Contains("."))
                    {
                        // The Value setter rewrote the text from the float; when the user typed a
                        // separator their own text is kept, so "0." or "0.50" is not turned into
                        // "0" or "0.5" while typing.
                        m_ValueText = NewValueTextValue;
                    }
                }
                else
                {
                    // Text that cannot be parsed or is out of range is kept as typed so editing
                    // can continue, and Value is left unchanged.
                    m_ValueText = NewValueTextValue;
                }
            }

            // The button is drawn only if content exists and counts as pressed only while enabled;
            // when disabled it is still drawn.
            bool ButtonValue = (m_ButtonContent != null && GUI.Button(ButtonRect, m_ButtonContent) && m_Enabled);

            GUI.EndGroup();

            // Fires once when the slider or the text field changed m_Value in this pass, compared
            // with the value at its start.
            if (this.m_Value != SliderValue)
            {
                if (this.OnValueChanged != null) OnValueChanged(this, new EntryEventArgs(this));
            }
            if (ButtonValue)
            {
                if (this.OnClicked != null) OnClicked(this, new EntryEventArgs(this));
            }
        }
    }
    #endregion

    #region // Class members

    /// <summary>
    /// Id returned by GUI_Global.AddArea for the bar rect; it is passed back to UpdateAreaRect and
    /// RemoveArea.
    /// </summary>
    private long m_AreaId = 0;
    private bool m_Visible = true;

    /// <summary>
    /// Groups keyed by code and drawn in the order this dictionary enumerates them.
    /// </summary>
    private Dictionary<string, Group> m_Groups = null;
    /// <summary>
    /// A width of zero means the bar needs sizing again: the setters and AddGroup zero it, and
    /// Execute then calls ComputeSize.
    /// </summary>
    private Rect m_MenubarRect = new Rect(0, 0, 0, 0);

    private float m_MenubarMargin = 4;
    private float m_ToolbarMargin = 4;
    private float m_ToolbarSpacing = 16;

    #endregion

    public GUI_MenuToolbar()
    {
        this.m_Groups = new Dictionary<string, Group>();

        this.m_Visible = true;
        this.m_MenubarRect = new Rect(0, 0, 0, 0);
    }

    public IEnumerable<Group> All { get { return m_Groups.Values; } }

    public Group this[string Code]
    {
        get
        {
            Group CurrentGroup;
            return m_Groups.TryGetValue(Code, out CurrentGroup) ? CurrentGroup : null;
        }
    }

    public TGroup Get<TGroup>(string Code) where TGroup : Group
    {
        Group CurrentGroup = this[Code];

        // Returns null when the code is missing or the group is of another type.
        return (CurrentGroup != null && CurrentGroup is TGroup) ? CurrentGroup as TGroup : null;
    }

    public MenuGroup GetMenuGroup(string Code)
    {
        return this.Get<MenuGroup>(Code);
    }

    public EntryGroup GetEntryGroup(string Code)
    {
        return this.Get<EntryGroup>(Code);
    }

    public bool Visible
    {
        set
        {
            // Only a real change touches the area: showing registers m_MenubarRect under a new id,
            // and hiding removes the current id.
            if (this.m_Visible != value)
            {
                this.m_Visible = value;

                if (m_Visible)
                {
                    this.m_AreaId = GUI_Global.AddArea(m_MenubarRect);
                }
                else
                {
                    GUI_Global.RemoveArea(m_AreaId);
                }
            }
        }
        get { return m_Visible; }
    }

    public float MenubarMargin
    {
        set
        {
            // Clamped to the range 0 to 1000; zeroing the width makes the next Execute size the
            // bar again. The two setters below do the same.
            this.m_MenubarMargin = Mathf.Clamp(value, 0, 1000);
            this.m_MenubarRect.width = 0;
        }
        get { return m_MenubarMargin; }
    }
    public float ToolbarMargin
    {
        set
        {
            this.m_ToolbarMargin = Mathf.Clamp(value, 0, 1000);
            this.m_MenubarRect.width = 0;
        }
        get { return m_ToolbarMargin; }
    }
    public float ToolbarSpacing
    {
        set
        {
            this.m_ToolbarSpacing = Mathf.Clamp(value, 0, 1000);
            this.m_MenubarRect.width = 0;
        }
        get { return m_ToolbarSpacing; }
    }

    /// <summary>
    /// These come from the last ComputeSize and do not include the StartPosition adjustments made
    /// in Execute.
    /// </summary>
    public float Width { get { return m_MenubarRect.width; } }
    public float Height { get { return m_MenubarRect.height; } }

    ~GUI_MenuToolbar()
    {
        // Removes the registered area when the object is finalized.
        GUI_Global.RemoveArea(m_AreaId);
    }

    public bool AddGroup(Group NewGroup)
    {
        // Returns false and adds nothing for a null group, an empty code or a duplicate code.
        if (NewGroup == null || string.IsNullOrEmpty(NewGroup.Code) || m_Groups.ContainsKey(NewGroup.Code)) return false;

        m_Groups.Add(NewGroup.Code, NewGroup);
        
        this.m_MenubarRect.width = 0;

        return true;
    }

    /// <summary>
    /// Allow you to update MenubarMargin, ToolbarMargin and Spacing parameters before recomputing size
    /// </summary>
    public void ComputeSize()
    {
        // Measured with the button style; only its height is used, as the bar height when there
        // are no groups.
        GUIContent fullsize = new GUIContent("bdfghijklpqtyzW|/\\+-*²X");
        Vector2 ButtonSize = GUI.skin.button.CalcSize(fullsize);
        // The width spans the screen minus the menubar margin on each side; the height is the
        // tallest group plus the toolbar margin above and below. For example, a 1024 wide screen,
        // both margins 4 and a tallest group of 22 give 1016 by 30.
        Vector2 CenterSize = new Vector2(Screen.width - 2f * m_MenubarMargin, (m_Groups.Count == 0 ? ButtonSize.y : m_Groups.Values.Select(Group => Group.Size.y).Max()) + 2.0f * m_ToolbarMargin);

        this.m_MenubarRect = new Rect(m_MenubarMargin, m_MenubarMargin, CenterSize.x, CenterSize.y);

        // The old area is always removed, and the new rect is registered only while visible, so
        // the stored id matches the current rect.
        GUI_Global.RemoveArea(m_AreaId);
        if (m_Visible) this.m_AreaId = GUI_Global.AddArea(m_MenubarRect);
    }

    /// <summary>
    /// Should be called in GUI() to guarantee that GUI calls are done when needed...
    /// Give the upper-left position where to start drawing the menubar
    /// </summary>
    public bool Execute(Vector2 StartPosition, bool KeepCenterAlignment = true)
    {
        // Sizing runs even while hidden, so the sizes are ready when the bar is shown again.
        if (m_MenubarRect.width == 0) ComputeSize();

        if (!m_Visible) return false;

        Rect CurrentArea = new Rect(m_MenubarRect);

        CurrentArea.x += StartPosition.x;
        // With KeepCenterAlignment the offset is taken off both sides so the bar stays centred:
        // width 1016 with StartPosition.x 10 becomes 996, starting at x 14.
        CurrentArea.width -= (KeepCenterAlignment ? 2f * StartPosition.x : StartPosition.x);
        CurrentArea.y += StartPosition.y;

        // The area registered for this frame is the offset rect.
        GUI_Global.UpdateAreaRect(m_AreaId, CurrentArea);
        GUI.Box(CurrentArea, string.Empty);

        CurrentArea.width -= 2f * m_ToolbarMargin;
        CurrentArea.height -= 2f * m_ToolbarMargin;

        // Groups start inside the toolbar margin.
        Vector2 CurrentPosition = new Vector2(CurrentArea.xMin + m_ToolbarMargin, CurrentArea.y + m_ToolbarMargin);

        foreach (Group CurrentGroup in m_Groups.Values)
        {
            CurrentGroup.Execute(CurrentPosition);

            // Each group moves the pen by its width plus the spacing; hidden groups report zero
            // width but still add the spacing.
            CurrentPosition.x += CurrentGroup.Size.x + m_ToolbarSpacing;
        }

        return true;
    }
}
