/*
 * Builds and draws the application's whole immediate-mode interface as a single MonoBehaviour
 * instance: a main menu bar, a toolbar for the selected LED cloth, a configuration bar, and the
 * color picker, folder selector, message box, debug window and tooltip windows. The first OnGUI
 * call creates every bar and wires each item's event to StockAndWorkspaceManager or SLCLU. Every
 * later pass reads the communicator state and does one of two things: it draws a status box with
 * close and rescan buttons while the communicator is busy or has found no cloth, or it shows the
 * full menus and refreshes the toolbar when the selection has changed. Selection changes arrive
 * through a handler registered in Awake, which only sets a flag; OnGUI consumes that flag and
 * clears it at the end of each pass. Colors picked in the color picker go to one of ten
 * color-configuration fields, chosen by the name of the configuration item that was last selected.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

public class MainInterface : MonoBehaviour {
    /// <summary>
    /// Each member's integer value indexes NormalIcons and DisabledIcons, so reordering or
    /// inserting members changes which icon every menu item and button gets.
    /// </summary>
    enum Actions {
        ViewStock,
        ViewWorkspace,
        ViewStockAndWorkspace,
        CenterViewInStock,
        CenterViewInWorkspace,
        Rotate90cw,
        Rotate90ccw,
        Rotate180,
        Place,
        Restock,
        Snap,
        ShiftHorizontaly,
        ShiftVerticaly,
        Configure,
        Scan,
        SaveSLC,
        Quit,
        RotateFreely
    };

    public GUISkin MainSkin;
    public GUISkin WarningPopupSkin;
    public GUISkin InformationPopupSkin;
    /// <summary>
    /// Both arrays start with one slot per Actions member (18). The items index them with
    /// (int)Actions, so a serialized array shorter than an index used makes the bar construction in
    /// OnGUI throw IndexOutOfRangeException.
    /// </summary>
    public Texture[] NormalIcons = new Texture[Enum.GetNames(typeof(Actions)).Length];
    public Texture[] DisabledIcons = new Texture[Enum.GetNames(typeof(Actions)).Length];
    /// <summary>
    /// This margin goes to all three bars. It is also the vertical gap added between stacked bars,
    /// and it sets the screen inset of the status box and the color picker.
    /// </summary>
    public float MenuBarMargin = 4;
    /// <summary>
    /// This margin is added to MenuBarMargin to inset the close and rescan buttons. Twice this
    /// value is taken off the main bar height to get their height.
    /// </summary>
    public float MenuToolbarMargin = 4;
    public float MenuToolbarSpacing = 16;
    public Camera StockCamera;
    public Camera WorkspaceCamera;
    /// <summary>
    /// When true, Awake subscribes to communicator notifications for the debug window. While a
    /// rescan is awaited, only the timeout entries of the configuration bar are shown.
    /// </summary>
    public bool DebugOn = false;
    /// <summary>
    /// When true, the Scan item stays disabled in each place its Enabled state is computed (at
    /// creation, after Place and after Restock).
    /// </summary>
    public bool DebugWithOnlySimulatedClothes = false;
    /// <summary>
    /// Affects only the visibility of the Configure item in the Application group. Without it, the
    /// configuration bar opens only through the debug shortcut.
    /// </summary>
    public bool ToolsOn = false;
    /// <summary>
    /// Adds the RotateFree entry group to the toolbar. The hover check in OnGUI tests this flag
    /// before looking the group up, so the group is never queried when it was not created.
    /// </summary>
    public bool FreeRotationOn = false;
    /// <summary>
    /// Controls whether the Save item is visible and whether the Quit item writes patchwork.slc
    /// before leaving.
    /// </summary>
    public bool SavePatchworkAvailable = true;
    /// <summary>
    /// When non-empty, this text is drawn as a label across the bottom 20 pixels of the screen on
    /// every pass.
    /// </summary>
    public string WatermarkOrVersion = string.Empty;
    // all internal
    private bool m_DefaultSkinInitialized;
    /// <summary>
    /// Holds whatever GUI.skin is at the skin check in the first OnGUI pass. Every later pass puts
    /// it back before drawing the watermark.
    /// </summary>
    private GUISkin m_DefaultSkin;
    /// <summary>
    /// This content and the rect below are created together on the first pass. The rect is never
    /// recomputed afterwards.
    /// </summary>
    private GUIContent m_CloseButtonContent;
    private Rect m_CloseButtonRect = new Rect(0, 0, 0, 0);
    private GUIContent m_RescanButtonContent;
    private Rect m_RescanButtonRect = new Rect(0, 0, 0, 0);
    /// <summary>
    /// The three bars are created once, in this order, in the first OnGUI pass, and stay non-null
    /// afterwards. The public request methods rely on that.
    /// </summary>
    private GUI_MenuToolbar m_MainMenubar;
    private GUI_MenuToolbar m_Toolbar;
    private GUI_MenuToolbar m_ConfigMenubar;
    private GUI_ColorPicker m_ColorPicker;
    private GUI_Tooltip m_Tooltip;
    /// <summary>
    /// Set by the selection-change handler registered in Awake. OnGUI reads it to recompute toolbar
    /// enablement, then resets it at the end of every pass.
    /// </summary>
    private bool m_SelectedLedClothChanged;
    /// <summary>
    /// Stays null until the first notification arrives with DebugOn set.
    /// </summary>
    private GUI_DebugWindow m_DebugWindow;
    private GUI_SelectFolder m_SelectFolderWindow;
    private GUI_MessageBox m_MessageBox;
    /// <summary>
    /// Holds the FullCode of the color item last selected in a color group.
    /// ConfigureLedColors_OnColorChanged matches it against group/item case labels. While it is
    /// empty, picked colors change nothing.
    /// </summary>
    private string m_ColorPickerTargetName = string.Empty;
    /// <summary>
    /// A copy of the manager's selection, updated by the selection handler. OnGUI uses it to swap
    /// texture parts for the rotation preview.
    /// </summary>
    private LedCloth m_SelectedLedCloth;

    // Singleton
    private static MainInterface s_Instance = null;
    /// <summary>
    /// Returns null until an Awake has registered an instance, and again after that instance is
    /// destroyed.
    /// </summary>
    public static MainInterface Instance {
        get {
            return s_Instance;
        }
    }

    /// <summary>
    /// Stays null until the first OnGUI pass creates the picker.
    /// </summary>
    public GUI_ColorPicker ColorPicker {
        get {
            return m_ColorPicker;
        }
    }

    /// <summary>
    /// Stays null until DebugOn is set and the first communicator notification creates the window.
    /// </summary>
    public GUI_DebugWindow DebugWindow {
        get {
            return m_DebugWindow;
        }
    }

	/// <summary>
	/// The first instance becomes the singleton and subscribes to selection changes. Any later
	/// instance destroys its own GameObject.
	/// </summary>
	void Awake () {
        // the application is beginning
        m_SelectedLedCloth = null;
        if (s_Instance == null) {
            // set singleton
            s_Instance = this;

            // hook for selection change
            StockAndWorkspaceManager.Instance.OnSelectionChange += delegate(object sender, EventArgs e) {
                // The handler only records the change. All toolbar updates are deferred to the
                // next OnGUI pass, which reads this flag.
                m_SelectedLedClothChanged = true;
                m_SelectedLedCloth = StockAndWorkspaceManager.Instance.SelectedLedCloth;
            };
        }
        else {
            Destroy(gameObject);
        }
        // This check sits outside the singleton branch, so it runs for every instance whose
        // DebugOn is set.
        if (DebugOn) {
            // for notification
            SLCLU.Communicator.OnNotification += delegate(object Sender, SLCL.Communicator.NotificationEventArgs e) {
                // The window is created on the first notification only. Each notification then
                // adds one line and reopens the window.
                if (m_DebugWindow == null) {
                    m_DebugWindow = new GUI_DebugWindow { Title = "Notifications" };
                }
                // Time is right-aligned in 12 characters with six decimals, and the type in 10, so
                // a time of 3.5 prints as "    3.500000s" followed by the type and the message.
                m_DebugWindow.AppendFormat("{0,12:0.000000}s, {1,10} : {2}", e.GlobalTime, e.NotificationType, e.Message);
                m_DebugWindow.AppendLine();
                m_DebugWindow.Open();
            };
        }
	}

	/// <summary>
	/// Clears the static reference only when the registered singleton itself is destroyed.
	/// Destroyed duplicates leave it in place.
	/// </summary>
	void OnDestroy () {
        // only if it's the singleton
        if (this == s_Instance) {
            s_Instance = null;
        }
	}

	/// <summary>
	/// Left empty; all per-frame interface work happens in OnGUI.
	/// </summary>
	void Update () {
	}

    /// <summary>
    /// Unity may call this several times per frame. The builders below each run once, guarded by
    /// null checks. The placing logic and the Execute calls run on every call, and the selection
    /// flag is cleared only at the end.
    /// </summary>
    void OnGUI () {
        // MainSkin is applied before anything is built, so the button size measurements below are
        // made with it when it is assigned.
        if (MainSkin != null) {
            GUI.skin = MainSkin;
        }
        // create and initialize toolbars if needed
        if (m_MainMenubar == null) {
            // creation
            m_MainMenubar = new GUI_MenuToolbar {
                MenubarMargin = MenuBarMargin,
                ToolbarMargin = MenuToolbarMargin,
                ToolbarSpacing = MenuToolbarSpacing,
                Visible = false
            };

            // titlebar menu : view group
            GUI_MenuToolbar.MenuGroup titlebarViewGroup = new GUI_MenuToolbar.MenuGroup("View");
            // 1) stock and workspace
            GUI_MenuToolbar.MenuItem titlebarViewStockAndWorkspaceItem = titlebarViewGroup.AddItem(new GUI_MenuToolbar.MenuItem("StockAndWorkspace") {
                Text = "S/W split",
                NormalIcon = NormalIcons[(int)Actions.ViewStockAndWorkspace],
                DisabledIcon = DisabledIcons[(int)Actions.ViewStockAndWorkspace],
                Tooltip = "Split the display between stock and workspace areas",
                Visible = true,
                Enabled = true,
                Selectable = true,
                Selected = false
            });
            // All three View items share OnViewChanged. That handler ignores events whose Selected
            // is false, so only the item that becomes selected switches the cameras.
            titlebarViewStockAndWorkspaceItem.OnSelectionChange += OnViewChanged;
            // 2) stock
            GUI_MenuToolbar.MenuItem titlebarViewStockItem = titlebarViewGroup.AddItem(new GUI_MenuToolbar.MenuItem("Stock") {
                Text = "Stock",
                NormalIcon = NormalIcons[(int)Actions.ViewStock],
                DisabledIcon = DisabledIcons[(int)Actions.ViewStock],
                Tooltip = "Show only stock area",
                Visible = true,
                Enabled = true,
                Selectable = true,
                Selected = true
            });
            titlebarViewStockItem.OnSelectionChange += OnViewChanged;
            // 3) workspace
            GUI_MenuToolbar.MenuItem titlebarViewWorkspaceItem = titlebarViewGroup.AddItem(new GUI_MenuToolbar.MenuItem("Workspace") {
                Text = "Workspace",
                NormalIcon = NormalIcons[(int)Actions.ViewWorkspace],
                DisabledIcon = DisabledIcons[(int)Actions.ViewWorkspace],
                Tooltip = "Show only workspace area",
                Visible = true,
                Enabled = true,
                Selectable = true,
                Selected = false
            });
            titlebarViewWorkspaceItem.OnSelectionChange += OnViewChanged;
            // ready to go
            m_MainMenubar.AddGroup(titlebarViewGroup);

            // titlebar menu : action on view group
            GUI_MenuToolbar.MenuGroup titlebarActionOnViewGroup = new GUI_MenuToolbar.MenuGroup("ActionOnView");
            // 1) center and zoom stock
            GUI_MenuToolbar.MenuItem titlebarCenterInStockItem = titlebarActionOnViewGroup.AddItem(new GUI_MenuToolbar.MenuItem("CenterStock") {
                Text = "Center S",
                NormalIcon = NormalIcons[(int)Actions.CenterViewInStock],
                DisabledIcon = DisabledIcons[(int)Actions.CenterViewInStock],
                Tooltip = "Center and zoom stock view to display all contained items",
                Visible = true,
                Enabled = true,
                Selectable = false,
                Selected = true
            });
            // Center S is not selectable. Clicking it only asks the manager to frame the stock
            // camera on its contents; OnViewChanged triggers the same click after each view
            // switch.
            titlebarCenterInStockItem.OnClicked += delegate(object sender, GUI_MenuToolbar.MenuItem.ItemEventArgs e) {
                StockAndWorkspaceManager.Instance.CenterAndZoomStockCamera();
            };
            // 2) center and zoom workspace
            GUI_MenuToolbar.MenuItem titlebarCenterInWorkspaceItem = titlebarActionOnViewGroup.AddItem(new GUI_MenuToolbar.MenuItem("CenterWorkspace") {
                Text = "Center W",
                NormalIcon = NormalIcons[(int)Actions.CenterViewInWorkspace],
                DisabledIcon = DisabledIcons[(int)Actions.CenterViewInWorkspace],
                Tooltip = "Center and zoom workspace view to display all contained items",
                Visible = true,
                Enabled = true,
                Selectable = false,
                Selected = false
            });
            // Same as Center S, but for the workspace camera; the split view triggers both
            // centers.
            titlebarCenterInWorkspaceItem.OnClicked += delegate(object sender, GUI_MenuToolbar.MenuItem.ItemEventArgs e) {
                StockAndWorkspaceManager.Instance.CenterAndZoomWorkspaceCamera();
            };
            // ready to go
            m_MainMenubar.AddGroup(titlebarActionOnViewGroup);

            // titlebar menu : application group
            GUI_MenuToolbar.MenuGroup titlebarApplicationGroup = new GUI_MenuToolbar.MenuGroup("Application");
            // 0) configure
            GUI_MenuToolbar.MenuItem titlebarConfigureItem = titlebarApplicationGroup.AddItem(new GUI_MenuToolbar.MenuItem("Configure") {
                Text = "Configure",
                NormalIcon = NormalIcons[(int)Actions.Configure],
                DisabledIcon = DisabledIcons[(int)Actions.Configure],
                Tooltip = "Open/hide configuration toolbar",
                Visible = ToolsOn,
                Enabled = true,
                Selectable = true,
                Selected = false
            });
            // Opening or closing the configuration bar also shows or hides the color picker.
            // ShowColorPicker subscribes or unsubscribes the color handler at the same time, so
            // any other code that toggles this item must keep those two in step.
            titlebarConfigureItem.OnSelectionChange += delegate(object sender, GUI_MenuToolbar.MenuItem.ItemEventArgs e) {
                // show/hide color palette
                m_ConfigMenubar.Visible = e.Selected;
                ShowColorPicker(e.Selected);
            };
            // 1) scan controller
            GUI_MenuToolbar.MenuItem titlebarScanControllersItem = titlebarApplicationGroup.AddItem(new GUI_MenuToolbar.MenuItem("ScanControllers") {
                Text = "Scan",
                NormalIcon = NormalIcons[(int)Actions.Scan],
                DisabledIcon = DisabledIcons[(int)Actions.Scan],
                Tooltip = "Scan again the network to find any controller and any connected panel\nAvailable only if there isn't any panel placed into the workspace",
                Visible = true,
                Enabled = StockAndWorkspaceManager.Instance != null && StockAndWorkspaceManager.Instance.LedClothesCountInWorkspace == 0 && !DebugWithOnlySimulatedClothes,
                Selectable = false,
                Selected = false
            });
            // Enabled only when the manager exists, the workspace holds no cloth, and real clothes
            // are in use. Place and Restock recompute this state after they change the workspace.
            titlebarScanControllersItem.OnClicked += delegate(object sender, GUI_MenuToolbar.MenuItem.ItemEventArgs e) {
                // select 
                m_MainMenubar.GetMenuGroup("View")["Stock"].Selected = true;
                // rescan
                m_ConfigMenubar.GetMenuGroup("MainConfig")["LedColorsInStock"].Selected = false;
                // Before the new discovery, the configuration items, the Configure item and both
                // secondary bars are reset to closed. The UI therefore starts from a known state
                // once the communicator reports clothes again.
                m_ConfigMenubar.GetMenuGroup("MainConfig")["LedColorsInWorkspace"].Selected = false;
                m_ConfigMenubar.GetMenuGroup("MainConfig")["Scanning"].Selected = false;
                m_MainMenubar.GetMenuGroup("Application")["Configure"].Selected = false;
                m_Toolbar.Visible = false;
                m_ConfigMenubar.Visible = false;
                // Discovery is requested last. On following passes the communicator is busy, so
                // OnGUI takes the status-box branch and hides the menus.
                StockAndWorkspaceManager.Instance.RequestNewDiscovery();
            };
            // 2) save panels position and rotation
            GUI_MenuToolbar.MenuItem titlebarSaveSLCItem = titlebarApplicationGroup.AddItem(new GUI_MenuToolbar.MenuItem("SavePatchwork") {
                Text = "Save",
                NormalIcon = NormalIcons[(int)Actions.SaveSLC],
                DisabledIcon = DisabledIcons[(int)Actions.SaveSLC],
                Tooltip = "Save the patchwork into SLC file",
                Visible = SavePatchworkAvailable,
                Enabled = false,
                Selectable = false,
                Selected = false
            });
            // Save starts disabled. The selection refresh enables it only while at least one cloth
            // sits in the workspace.
            titlebarSaveSLCItem.OnClicked += delegate(object sender, GUI_MenuToolbar.MenuItem.ItemEventArgs e) {
                // The suggested name embeds the local date as year, month, day and the time as
                // 24-hour hours, minutes, seconds, separated by dots. Two saves in the same second
                // therefore suggest the same name.
                m_SelectFolderWindow.Filename = string.Format("patchwork.{0}.slc", DateTime.Now.ToString("yyyyMMdd.HHmmss"));
                // Saving itself happens in the folder window's OnSelect handler, once the user
                // confirms a folder.
                m_SelectFolderWindow.Open();
            };
            // 3) quit
            GUI_MenuToolbar.MenuItem titlebarQuitItem = titlebarApplicationGroup.AddItem(new GUI_MenuToolbar.MenuItem("Quit") {
                Text = "Quit",
                NormalIcon = NormalIcons[(int)Actions.Quit],
                DisabledIcon = DisabledIcons[(int)Actions.Quit],
                Tooltip = "Quit the application",
                Visible = true,
                Enabled = true,
                Selectable = false,
                Selected = false
            });
            // Quit saves automatically to a fixed file only when SavePatchworkAvailable is set.
            // The close button in the status branch loads the same scene without saving.
            titlebarQuitItem.OnClicked += delegate(object sender, GUI_MenuToolbar.MenuItem.ItemEventArgs e) {
                string QuitFilename;

                // Combining with ".." keeps the parent step as a path segment, giving
                // <DataPath>/../patchwork.slc, one folder above the data path.
                QuitFilename = Path.Combine(Path.Combine(SLCLU.DataPath, ".."), "patchwork.slc");
                if (SavePatchworkAvailable) {
                    // The boolean result of the save is not checked here. The scene change below
                    // happens whether or not the save succeeded.
                    StockAndWorkspaceManager.Instance.SavePatchworkAsSLC(QuitFilename);
                }
                // The folder window is cleared and dropped before the scene change. Later OnGUI
                // passes skip its Execute while it is null, and the builder recreates it if this
                // object is still drawing.
                if (m_SelectFolderWindow != null) {
                    m_SelectFolderWindow.ClearAll();
                    m_SelectFolderWindow = null;
                }
                Application.LoadLevel("End");
            };
            // ready to go
            m_MainMenubar.AddGroup(titlebarApplicationGroup);

            // The bar size is computed after all groups are added. The close and rescan button
            // rects and the status box later read m_MainMenubar.Height and Width.
            m_MainMenubar.ComputeSize();
        }
        // The toolbar acts on the current selection. It stays hidden until the selection refresh
        // finds a selected cloth.
        if (m_Toolbar == null) {
            m_Toolbar = new GUI_MenuToolbar {
                MenubarMargin = MenuBarMargin,
                ToolbarMargin = MenuToolbarMargin,
                ToolbarSpacing = MenuToolbarSpacing,
                Visible = false
            };

            // orthogonal rotations
            GUI_MenuToolbar.MenuGroup toolbarOrthogonalRotationsGroup = new GUI_MenuToolbar.MenuGroup("OrthogonalRotations");
            // 0) 90° CW
            GUI_MenuToolbar.MenuItem toolbarRotate90cwItem = toolbarOrthogonalRotationsGroup.AddItem(new GUI_MenuToolbar.MenuItem("Rotation90CW") {
                Text = "Rotate 90° CW",
                NormalIcon = NormalIcons[(int)Actions.Rotate90cw],
                DisabledIcon = DisabledIcons[(int)Actions.Rotate90cw],
                Tooltip = "Rotate selected panel at 90° in clockwise",
                Visible = true,
                Enabled = false,
                Selectable = false,
                Selected = false
            });
            // SelectedLedCloth is dereferenced without a null check. The rotation items are
            // enabled only while the selection refresh finds a stock or workspace cloth selected.
            toolbarRotate90cwItem.OnClicked += delegate(object sender, GUI_MenuToolbar.MenuItem.ItemEventArgs e) {
                StockAndWorkspaceManager.Instance.SelectedLedCloth.Data.Rotate90CW();
                // After each rotation the manager's selection pattern is switched to the
                // border-and-half pattern, which makes the new orientation visible on the panel.
                StockAndWorkspaceManager.Instance.SelectionPattern = StockAndWorkspaceManager.SelectionPatterns.BorderAndHalfPattern;
            };
            // 1) 90° CCW
            GUI_MenuToolbar.MenuItem toolbarRotate90ccwItem = toolbarOrthogonalRotationsGroup.AddItem(new GUI_MenuToolbar.MenuItem("Rotation90CCW") {
                Text = "Rotate 90° CCW",
                NormalIcon = NormalIcons[(int)Actions.Rotate90ccw],
                DisabledIcon = DisabledIcons[(int)Actions.Rotate90ccw],
                Tooltip = "Rotate selected panel at 90° in counter-clockwise",
                Visible = true,
                Enabled = false,
                Selectable = false,
                Selected = false
            });
            // Same flow as the clockwise rotation, calling Rotate90CCW on the selected cloth's
            // data.
            toolbarRotate90ccwItem.OnClicked += delegate(object sender, GUI_MenuToolbar.MenuItem.ItemEventArgs e) {
                StockAndWorkspaceManager.Instance.SelectedLedCloth.Data.Rotate90CCW();
                StockAndWorkspaceManager.Instance.SelectionPattern = StockAndWorkspaceManager.SelectionPatterns.BorderAndHalfPattern;
            };
            // 2) 180°
            GUI_MenuToolbar.MenuItem toolbarRotate180Item = toolbarOrthogonalRotationsGroup.AddItem(new GUI_MenuToolbar.MenuItem("Rotation180") {
                Text = "Rotate 180°",
                NormalIcon = NormalIcons[(int)Actions.Rotate180],
                DisabledIcon = DisabledIcons[(int)Actions.Rotate180],
                Tooltip = "Rotate selected panel at 180°",
                Visible = true,
                Enabled = false,
                Selectable = false,
                Selected = false
            });
            // Same flow, calling Rotate180; it is enabled under the same conditions as the quarter
            // turns.
            toolbarRotate180Item.OnClicked += delegate(object sender, GUI_MenuToolbar.MenuItem.ItemEventArgs e) {
                StockAndWorkspaceManager.Instance.SelectedLedCloth.Data.Rotate180();
                StockAndWorkspaceManager.Instance.SelectionPattern = StockAndWorkspaceManager.SelectionPatterns.BorderAndHalfPattern;
            };
            // The group code OrthogonalRotations is used later both for enabling its items and for
            // the hover preview.
            m_Toolbar.AddGroup(toolbarOrthogonalRotationsGroup);

            // free rotation
            if (FreeRotationOn) {
                // The entry accepts values from -90 to +90 and starts at 0. Its code RotateFree
                // must match the hover check near the end of OnGUI.
                GUI_MenuToolbar.EntryGroup toolbarFreeRotationEntry = new GUI_MenuToolbar.EntryGroup("RotateFree") {
                    Label = "Free rotation :",
                    LabelIcon = NormalIcons[(int)Actions.RotateFreely],
                    Tooltip = "Rotate freely selected panel",
                    Minimum = -90f,
                    Maximum = +90f,
                    Value = 0f,
                    Visible = true,
                    ButtonText = "Apply"
                };
                toolbarFreeRotationEntry.OnClicked += delegate(object sender, GUI_MenuToolbar.EntryGroup.EntryEventArgs e) {
                    // The entered value goes to Rotate unchanged. Then the same selection pattern
                    // is applied as for the fixed rotations.
                    StockAndWorkspaceManager.Instance.SelectedLedCloth.Data.Rotate(e.Value);
                    StockAndWorkspaceManager.Instance.SelectionPattern = StockAndWorkspaceManager.SelectionPatterns.BorderAndHalfPattern;
                };
                // Added only when FreeRotationOn is set. No other code in this class looks up
                // RotateFree without testing that flag first.
                m_Toolbar.AddGroup(toolbarFreeRotationEntry);
            }

            // workspace placement
            GUI_MenuToolbar.MenuGroup toolbarWorkspacePlacementsGroup = new GUI_MenuToolbar.MenuGroup("WorkspacePlacements");
            // 0) place
            GUI_MenuToolbar.MenuItem toolbarPlaceItem = toolbarWorkspacePlacementsGroup.AddItem(new GUI_MenuToolbar.MenuItem("PlaceLedCloth") {
                Text = "Place",
                NormalIcon = NormalIcons[(int)Actions.Place],
                DisabledIcon = DisabledIcons[(int)Actions.Place],
                Tooltip = "Place selected panel in workspace area",
                Visible = true,
                Enabled = false,
                Selectable = false,
                Selected = false
            });
            // Place is enabled only when the selected cloth is only in stock.
            toolbarPlaceItem.OnClicked += delegate(object sender, GUI_MenuToolbar.MenuItem.ItemEventArgs e) {
                StockAndWorkspaceManager.Instance.PlaceLedCloth(StockAndWorkspaceManager.Instance.SelectedLedCloth);
                // Placing adds a cloth to the workspace, so Scan is disabled here again under the
                // same rule used when the item was created.
                m_MainMenubar.GetMenuGroup("Application")["ScanControllers"].Enabled = StockAndWorkspaceManager.Instance.LedClothesCountInWorkspace == 0 && !DebugWithOnlySimulatedClothes;
            };
            // 1) pull
            GUI_MenuToolbar.MenuItem toolbarPullItem = toolbarWorkspacePlacementsGroup.AddItem(new GUI_MenuToolbar.MenuItem("PullLedCloth") {
                Text = "Restock",
                NormalIcon = NormalIcons[(int)Actions.Restock],
                DisabledIcon = DisabledIcons[(int)Actions.Restock],
                Tooltip = "Pull selected panel out workspace area",
                Visible = true,
                Enabled = false,
                Selectable = false,
                Selected = false
            });
            // Restock is enabled only when the selected cloth is also in the workspace.
            toolbarPullItem.OnClicked += delegate(object sender, GUI_MenuToolbar.MenuItem.ItemEventArgs e) {
                // The manager pulls the selected cloth back out of the workspace.
                StockAndWorkspaceManager.Instance.PullLedCloth(StockAndWorkspaceManager.Instance.SelectedLedCloth);
                // Restocking may empty the workspace again, which re-enables Scan unless only
                // simulated clothes are used.
                m_MainMenubar.GetMenuGroup("Application")["ScanControllers"].Enabled = StockAndWorkspaceManager.Instance.LedClothesCountInWorkspace == 0 && !DebugWithOnlySimulatedClothes;
            };
            // The group code WorkspacePlacements is looked up by RequestPlaceLedCloth and by the
            // selection refresh.
            m_Toolbar.AddGroup(toolbarWorkspacePlacementsGroup);

            // workspace positioning
            GUI_MenuToolbar.MenuGroup toolbarWorkspacePositioningGroup = new GUI_MenuToolbar.MenuGroup("WorkspacePositioning");
            // 0) miss mouse and no direction : stick against nearest panel
            GUI_MenuToolbar.MenuItem toolbarStickNearestItem = toolbarWorkspacePositioningGroup.AddItem(new GUI_MenuToolbar.MenuItem("StickNearest") {
                Text = "Snap",
                NormalIcon = NormalIcons[(int)Actions.Snap],
                DisabledIcon = DisabledIcons[(int)Actions.Snap],
                Tooltip = "Adjust selected panel position to stick against nearest other panel in workspace area",
                Visible = true,
                Enabled = false,
                Selectable = false,
                Selected = false
            });
            // Snap asks the manager to adjust the selected workspace cloth's position. It is
            // enabled only for a cloth that is also in the workspace.
            toolbarStickNearestItem.OnClicked += delegate(object sender, GUI_MenuToolbar.MenuItem.ItemEventArgs e) {
                StockAndWorkspaceManager.Instance.AdjustPosition(StockAndWorkspaceManager.Instance.SelectedLedCloth);
            };
            // The positioning group holds only the Snap item; the two shift entries are added as
            // separate entry groups.
            m_Toolbar.AddGroup(toolbarWorkspacePositioningGroup);
            // 1) horizontaly
            GUI_MenuToolbar.EntryGroup toolbarShiftHorizontalyEntry = new GUI_MenuToolbar.EntryGroup("HorizontalShift") {
                Label = "Horizontal shifting :",
                LabelIcon = NormalIcons[(int)Actions.ShiftHorizontaly],
                Tooltip = "Shift horizontally selected panel by a number of centimeters (+ to the right, - to the left)",
                Minimum = -2000f,
                Maximum = +2000f,
                Value = 0,
                Visible = true,
                ButtonText = "Apply"
            };
            // The value is entered in centimeters between -2000 and +2000. Its sign picks the
            // direction and its magnitude, times 0.01, is the distance. For example, -150 becomes
            // Left with 1.5, and 0 becomes Right with 0.
            toolbarShiftHorizontalyEntry.OnClicked += delegate(object sender, GUI_MenuToolbar.EntryGroup.EntryEventArgs e) {
                if (e.Value >= 0) {
                    StockAndWorkspaceManager.Instance.MoveLedCloth(StockAndWorkspaceManager.Instance.SelectedLedCloth, StockAndWorkspaceManager.Directions.Right, e.Value * 0.01f);
                }
                else {
                    // Negating the value keeps the distance passed to MoveLedCloth non-negative;
                    // the direction carries the sign.
                    StockAndWorkspaceManager.Instance.MoveLedCloth(StockAndWorkspaceManager.Instance.SelectedLedCloth, StockAndWorkspaceManager.Directions.Left, -e.Value * 0.01f);
                }
            };
            // The code HorizontalShift is what the selection refresh uses to enable this entry.
            m_Toolbar.AddGroup(toolbarShiftHorizontalyEntry);
            // 2) verticaly
            GUI_MenuToolbar.EntryGroup toolbarShiftVerticalyEntry = new GUI_MenuToolbar.EntryGroup("VerticalShift") {
                Label = "Vertical shifting :",
                LabelIcon = NormalIcons[(int)Actions.ShiftVerticaly],
                Tooltip = "Shift vertically selected panel by a number of centimeters (+ to the top, - to the bottom)",
                Minimum = -2000f,
                Maximum = +2000f,
                Value = 0,
                Visible = true,
                ButtonText = "Apply"
            };
            // Same conversion as the horizontal shift: +40 becomes Up with 0.4, and -40 becomes
            // Down with 0.4.
            toolbarShiftVerticalyEntry.OnClicked += delegate(object sender, GUI_MenuToolbar.EntryGroup.EntryEventArgs e) {
                if (e.Value >= 0) {
                    StockAndWorkspaceManager.Instance.MoveLedCloth(StockAndWorkspaceManager.Instance.SelectedLedCloth, StockAndWorkspaceManager.Directions.Up, e.Value * 0.01f);
                }
                else {
                    StockAndWorkspaceManager.Instance.MoveLedCloth(StockAndWorkspaceManager.Instance.SelectedLedCloth, StockAndWorkspaceManager.Directions.Down, -e.Value * 0.01f);
                }
            };
            // The code VerticalShift is what the selection refresh uses to enable this entry.
            m_Toolbar.AddGroup(toolbarShiftVerticalyEntry);
        }
        // The configuration bar holds one MainConfig group, two timeout entries and two color
        // groups. All but MainConfig start hidden, and the bar itself starts hidden.
        if (m_ConfigMenubar == null) {
            // Hidden at creation; the Configure item, the debug shortcut and the ready-state reset
            // are what change its visibility.
            m_ConfigMenubar = new GUI_MenuToolbar {
                MenubarMargin = MenuBarMargin,
                ToolbarMargin = MenuToolbarMargin,
                ToolbarSpacing = MenuToolbarSpacing,
                Visible = false
            };

            // configuration bar : main config
            GUI_MenuToolbar.MenuGroup configurationMainConfigGroup = new GUI_MenuToolbar.MenuGroup("MainConfig");
            // 0) led colors for panels in stock
            GUI_MenuToolbar.MenuItem configureColorsInStockItem = configurationMainConfigGroup.AddItem(new GUI_MenuToolbar.MenuItem("LedColorsInStock") {
                Text = "Led Colors / Stock",
                Tooltip = "Configure colors of panels in stock area",
                Visible = true,
                Enabled = true,
                Selectable = true,
                Selected = false
            });
            // Shows or hides the stock color group and the color picker. ApplyCurrentSelection is
            // then called on the stock color group, which starts with its UniformColor item
            // selected.
            configureColorsInStockItem.OnSelectionChange += delegate(object sender, GUI_MenuToolbar.MenuItem.ItemEventArgs e) {
                m_ConfigMenubar["LedColorsInStock"].Visible = e.Selected;
                ShowColorPicker(e.Selected);
                // Looked up by the same code as the indexer on the line before, LedColorsInStock.
                m_ConfigMenubar.GetMenuGroup("LedColorsInStock").ApplyCurrentSelection();
            };
            // 1) led colors for panels in workspace
            GUI_MenuToolbar.MenuItem configureColorsInWorkspaceItem = configurationMainConfigGroup.AddItem(new GUI_MenuToolbar.MenuItem("LedColorsInWorkspace") {
                Text = "Led Colors / Workspace",
                Tooltip = "Configure colors of panels in workspace area",
                Visible = true,
                Enabled = true,
                Selectable = true,
                Selected = false
            });
            // Same flow as the stock item, for the workspace color group.
            configureColorsInWorkspaceItem.OnSelectionChange += delegate(object sender, GUI_MenuToolbar.MenuItem.ItemEventArgs e) {
                m_ConfigMenubar["LedColorsInWorkspace"].Visible = e.Selected;
                ShowColorPicker(e.Selected);
                m_ConfigMenubar.GetMenuGroup("LedColorsInWorkspace").ApplyCurrentSelection();
            };
            // 2) scan
            GUI_MenuToolbar.MenuItem configureScanningItem = configurationMainConfigGroup.AddItem(new GUI_MenuToolbar.MenuItem("Scanning") {
                Text = "Scan",
                Tooltip = "Configure timeouts used during controllers/panels scan",
                Visible = true,
                Enabled = true,
                Selectable = true,
                Selected = false
            });
            // The Scanning item only toggles the two timeout entries. It does not show the color
            // picker.
            configureScanningItem.OnSelectionChange += delegate(object sender, GUI_MenuToolbar.MenuItem.ItemEventArgs e) {
                m_ConfigMenubar["DiscoveryControllerTimeout"].Visible = e.Selected;
                m_ConfigMenubar["ReadingClothDataTimeout"].Visible = e.Selected;
            };
            // ready to go
            m_ConfigMenubar.AddGroup(configurationMainConfigGroup);

            // configuration bar : timeouts
            GUI_MenuToolbar.EntryGroup configureScanningDiscoveryControllerTimeoutEntry = new GUI_MenuToolbar.EntryGroup("DiscoveryControllerTimeout") {
                Label = "Discovering timeout : ",
                Tooltip = "Timeout for a controller discovering",
                Minimum = 0.05f,
                Maximum = 2,
                Value = SLCLU.Instance.DiscoveryTimeout,
                Visible = false
            };
            // Each change of the entry is written straight into SLCLU.Instance.DiscoveryTimeout.
            // The entry range is 0.05 to 2, and its start value was read from SLCLU.Instance when
            // it was built.
            configureScanningDiscoveryControllerTimeoutEntry.OnValueChanged += delegate(object sender, GUI_MenuToolbar.EntryGroup.EntryEventArgs e) {
                SLCLU.Instance.DiscoveryTimeout = e.Value;
            };
            // The code DiscoveryControllerTimeout is what the Scanning item and the debug shortcut
            // use to show this entry.
            m_ConfigMenubar.AddGroup(configureScanningDiscoveryControllerTimeoutEntry);

            // Like the discovery timeout entry, this one is bounded 0.05 to 2 and starts from the
            // current SLCLU value.
            GUI_MenuToolbar.EntryGroup configureScanningReadingClothDataTimeoutEntry = new GUI_MenuToolbar.EntryGroup("ReadingClothDataTimeout") {
                Label = "Reading timeout : ",
                Tooltip = "Timeout for a panel data reading",
                Minimum = 0.05f,
                Maximum = 2,
                Value = SLCLU.Instance.GetInformationsTimeoutPerController,
                Visible = false
            };
            // Each change is written into SLCLU.Instance.GetInformationsTimeoutPerController.
            configureScanningReadingClothDataTimeoutEntry.OnValueChanged += delegate(object sender, GUI_MenuToolbar.EntryGroup.EntryEventArgs e) {
                SLCLU.Instance.GetInformationsTimeoutPerController = e.Value;
            };
            // The code ReadingClothDataTimeout is what the Scanning item and the debug shortcut
            // use to show this entry.
            m_ConfigMenubar.AddGroup(configureScanningReadingClothDataTimeoutEntry);

            // configuration bar : led colors for panels in stock
            GUI_MenuToolbar.MenuGroup configurationLedColorsInStockGroup = new GUI_MenuToolbar.MenuGroup("LedColorsInStock") { Visible = false };
            // 0) uniform color
            GUI_MenuToolbar.MenuItem configureLedColorsInStockUniformColorItem = configurationLedColorsInStockGroup.AddItem(new GUI_MenuToolbar.MenuItem("UniformColor") {
                Text = "Color for U.P.",
                Tooltip = "Configure color for the uniform pattern",
                Visible = true,
                Enabled = true,
                Selectable = true,
                Selected = true
            });
            // Only selection, not deselection, matters. The item's FullCode becomes the routing
            // key and must equal a case label in ConfigureLedColors_OnColorChanged, here
            // "LedColorsInStock/UniformColor".
            configureLedColorsInStockUniformColorItem.OnSelectionChange += delegate(object sender, GUI_MenuToolbar.MenuItem.ItemEventArgs e) {
                if (e.Selected) {
                    m_ColorPickerTargetName = e.Item.FullCode;
                    // The picker is loaded with the color now stored for this target, so it starts
                    // from the stored value rather than the last target's color.
                    m_ColorPicker.CurrentColor = StockAndWorkspaceManager.Instance.StockColorConfiguration.UniformColor;
                    // The tooltip text names the target, so the picker's hints match the field
                    // being edited.
                    ChangeColorPickerTooltips("the uniform pattern in stock area");
                }
            };
            // 1) border color
            GUI_MenuToolbar.MenuItem configureLedColorsInStockBackgroundColorForBorderPatternItem = configurationLedColorsInStockGroup.AddItem(new GUI_MenuToolbar.MenuItem("BackgroundColorForBorderPattern") {
                Text = "Background for B.P.",
                Tooltip = "Configure background color for the framed pattern",
                Visible = true,
                Enabled = true,
                Selectable = true,
                Selected = false
            });
            // Same pattern; the target becomes the stock background color of the border pattern.
            configureLedColorsInStockBackgroundColorForBorderPatternItem.OnSelectionChange += delegate(object sender, GUI_MenuToolbar.MenuItem.ItemEventArgs e) {
                if (e.Selected) {
                    m_ColorPickerTargetName = e.Item.FullCode;
                    // The picker is loaded from the stock configuration's
                    // BackgroundColorForBorderPattern.
                    m_ColorPicker.CurrentColor = StockAndWorkspaceManager.Instance.StockColorConfiguration.BackgroundColorForBorderPattern;
                    ChangeColorPickerTooltips("the background of framed pattern in stock area");
                }
            };
            // The border color item of the stock group; its FullCode routes to
            // BorderColorForBorderPattern.
            GUI_MenuToolbar.MenuItem configureLedColorsInStockBorderColorForBorderPatternItem = configurationLedColorsInStockGroup.AddItem(new GUI_MenuToolbar.MenuItem("BorderColorForBorderPattern") {
                Text = "Border for B.P.",
                Tooltip = "Configure border color for the framed pattern",
                Visible = true,
                Enabled = true,
                Selectable = true,
                Selected = false
            });
            // When selected, it routes picked colors to the stock border color and loads that
            // color into the picker.
            configureLedColorsInStockBorderColorForBorderPatternItem.OnSelectionChange += delegate(object sender, GUI_MenuToolbar.MenuItem.ItemEventArgs e) {
                if (e.Selected) {
                    m_ColorPickerTargetName = e.Item.FullCode;
                    // This color also drives the stock border material's hue when the color picker
                    // is first created.
                    m_ColorPicker.CurrentColor = StockAndWorkspaceManager.Instance.StockColorConfiguration.BorderColorForBorderPattern;
                    ChangeColorPickerTooltips("the border of framed pattern in stock area");
                }
            };
            // 2) half colors
            GUI_MenuToolbar.MenuItem configureLedColorsInStockPrimaryColorForHalfPatternItem = configurationLedColorsInStockGroup.AddItem(new GUI_MenuToolbar.MenuItem("PrimaryColorForHalfPattern") {
                Text = "Primary for H.P.",
                Tooltip = "Configure primary color for the \"fifty-fifty\" pattern",
                Visible = true,
                Enabled = true,
                Selectable = true,
                Selected = false
            });
            // When selected, the target becomes the primary half-pattern color of the stock
            // configuration.
            configureLedColorsInStockPrimaryColorForHalfPatternItem.OnSelectionChange += delegate(object sender, GUI_MenuToolbar.MenuItem.ItemEventArgs e) {
                if (e.Selected) {
                    m_ColorPickerTargetName = e.Item.FullCode;
                    // The picker starts from the stored primary color.
                    m_ColorPicker.CurrentColor = StockAndWorkspaceManager.Instance.StockColorConfiguration.PrimaryColorForHalfPattern;
                    ChangeColorPickerTooltips("the primary part of \"fifty-fifty\" pattern in stock area");
                }
            };
            // The secondary half-pattern item; its code must match the spelling used in the case
            // label, SecundaryColorForHalfPattern.
            GUI_MenuToolbar.MenuItem configureLedColorsInStockSecundaryColorForHalfPatternItem = configurationLedColorsInStockGroup.AddItem(new GUI_MenuToolbar.MenuItem("SecundaryColorForHalfPattern") {
                Text = "Secundary for H.P.",
                Tooltip = "Configure secundary color for the \"fifty-fifty\" pattern",
                Visible = true,
                Enabled = true,
                Selectable = true,
                Selected = false
            });
            // When selected, the target becomes the secondary half-pattern color of the stock
            // configuration.
            configureLedColorsInStockSecundaryColorForHalfPatternItem.OnSelectionChange += delegate(object sender, GUI_MenuToolbar.MenuItem.ItemEventArgs e) {
                if (e.Selected) {
                    m_ColorPickerTargetName = e.Item.FullCode;
                    // The picker starts from the stored secondary color.
                    m_ColorPicker.CurrentColor = StockAndWorkspaceManager.Instance.StockColorConfiguration.SecundaryColorForHalfPattern;
                    ChangeColorPickerTooltips("the secundary part of \"fifty-fifty\" pattern in stock area");
                }
            };
            // The group code LedColorsInStock is what the indexer, the ready-state reset and the
            // debug shortcut look up.
            m_ConfigMenubar.AddGroup(configurationLedColorsInStockGroup);

            // configuration bar : led colors for panels in workspace
            GUI_MenuToolbar.MenuGroup configurationLedColorsInWorkspaceGroup = new GUI_MenuToolbar.MenuGroup("LedColorsInWorkspace") { Visible = false };
            // 0) uniform color
            GUI_MenuToolbar.MenuItem configureLedColorsInWorkspaceUniformColorItem = configurationLedColorsInWorkspaceGroup.AddItem(new GUI_MenuToolbar.MenuItem("UniformColor") {
                Text = "Color for U.P.",
                Tooltip = "Configure color for the uniform pattern",
                Visible = true,
                Enabled = true,
                Selectable = true,
                Selected = true
            });
            // Workspace counterpart of the stock uniform item. Its FullCode starts with
            // LedColorsInWorkspace, which routes writes to WorkspaceColorConfiguration.
            configureLedColorsInWorkspaceUniformColorItem.OnSelectionChange += delegate(object sender, GUI_MenuToolbar.MenuItem.ItemEventArgs e) {
                if (e.Selected) {
                    m_ColorPickerTargetName = e.Item.FullCode;
                    // The picker is loaded from the workspace configuration, not the stock one.
                    m_ColorPicker.CurrentColor = StockAndWorkspaceManager.Instance.WorkspaceColorConfiguration.UniformColor;
                    ChangeColorPickerTooltips("the uniform pattern in workspace area");
                }
            };
            // 1) border color
            GUI_MenuToolbar.MenuItem configureLedColorsInWorkspaceBackgroundColorForBorderPatternItem = configurationLedColorsInWorkspaceGroup.AddItem(new GUI_MenuToolbar.MenuItem("BackgroundColorForBorderPattern") {
                Text = "Background for B.P.",
                Tooltip = "Configure background color for the framed pattern",
                Visible = true,
                Enabled = true,
                Selectable = true,
                Selected = false
            });
            // When selected, the target becomes the workspace background color of the border
            // pattern.
            configureLedColorsInWorkspaceBackgroundColorForBorderPatternItem.OnSelectionChange += delegate(object sender, GUI_MenuToolbar.MenuItem.ItemEventArgs e) {
                if (e.Selected) {
                    m_ColorPickerTargetName = e.Item.FullCode;
                    // The picker starts from the stored workspace background color.
                    m_ColorPicker.CurrentColor = StockAndWorkspaceManager.Instance.WorkspaceColorConfiguration.BackgroundColorForBorderPattern;
                    ChangeColorPickerTooltips("the background of framed pattern in workspace area");
                }
            };
            // The border color item of the workspace group.
            GUI_MenuToolbar.MenuItem configureLedColorsInWorkspaceBorderColorForBorderPatternItem = configurationLedColorsInWorkspaceGroup.AddItem(new GUI_MenuToolbar.MenuItem("BorderColorForBorderPattern") {
                Text = "Border for B.P.",
                Tooltip = "Configure border color for the framed pattern",
                Visible = true,
                Enabled = true,
                Selectable = true,
                Selected = false
            });
            // When selected, the target becomes the workspace border color.
            configureLedColorsInWorkspaceBorderColorForBorderPatternItem.OnSelectionChange += delegate(object sender, GUI_MenuToolbar.MenuItem.ItemEventArgs e) {
                if (e.Selected) {
                    m_ColorPickerTargetName = e.Item.FullCode;
                    // This color also sets the workspace border material's hue when the picker is
                    // first created.
                    m_ColorPicker.CurrentColor = StockAndWorkspaceManager.Instance.WorkspaceColorConfiguration.BorderColorForBorderPattern;
                    ChangeColorPickerTooltips("the border of framed pattern in workspace area");
                }
            };
            // 2) half colors
            GUI_MenuToolbar.MenuItem configureLedColorsInWorkspacePrimaryColorForHalfPatternItem = configurationLedColorsInWorkspaceGroup.AddItem(new GUI_MenuToolbar.MenuItem("PrimaryColorForHalfPattern") {
                Text = "Primary for H.P.",
                Tooltip = "Configure primary color for the \"fifty-fifty\" pattern",
                Visible = true,
                Enabled = true,
                Selectable = true,
                Selected = false
            });
            // When selected, the target becomes the workspace primary half-pattern color.
            configureLedColorsInWorkspacePrimaryColorForHalfPatternItem.OnSelectionChange += delegate(object sender, GUI_MenuToolbar.MenuItem.ItemEventArgs e) {
                if (e.Selected) {
                    m_ColorPickerTargetName = e.Item.FullCode;
                    // The picker starts from the stored workspace primary color.
                    m_ColorPicker.CurrentColor = StockAndWorkspaceManager.Instance.WorkspaceColorConfiguration.PrimaryColorForHalfPattern;
                    ChangeColorPickerTooltips("the primary part of \"fifty-fifty\" pattern in workspace area");
                }
            };
            // The secondary half-pattern item of the workspace group.
            GUI_MenuToolbar.MenuItem configureLedColorsInWorkspaceSecundaryColorForHalfPatternItem = configurationLedColorsInWorkspaceGroup.AddItem(new GUI_MenuToolbar.MenuItem("SecundaryColorForHalfPattern") {
                Text = "Secundary for H.P.",
                Tooltip = "Configure secundary color for the \"fifty-fifty\" pattern",
                Visible = true,
                Enabled = true,
                Selectable = true,
                Selected = false
            });
            // When selected, the target becomes the workspace secondary half-pattern color.
            configureLedColorsInWorkspaceSecundaryColorForHalfPatternItem.OnSelectionChange += delegate(object sender, GUI_MenuToolbar.MenuItem.ItemEventArgs e) {
                if (e.Selected) {
                    m_ColorPickerTargetName = e.Item.FullCode;
                    // The picker starts from the stored workspace secondary color.
                    m_ColorPicker.CurrentColor = StockAndWorkspaceManager.Instance.WorkspaceColorConfiguration.SecundaryColorForHalfPattern;
                    ChangeColorPickerTooltips("the secundary part of \"fifty-fifty\" pattern in workspace area");
                }
            };
            // Last group of the configuration bar; the bar has now been fully built.
            m_ConfigMenubar.AddGroup(configurationLedColorsInWorkspaceGroup);
        }
        // close button
        if (m_CloseButtonContent == null) {
            // The close button reuses the Quit icon. Its size is measured with the skin active at
            // this point.
            m_CloseButtonContent = new GUIContent(NormalIcons[(int)Actions.Quit], "Quit the application");
            Vector2 buttonSize = GUI.skin.button.CalcSize(m_CloseButtonContent);
            // The inset sums both margins; with the defaults that is 4 + 4 = 8 pixels.
            float inset = MenuBarMargin + MenuToolbarMargin;
            // The button is right-aligned and as tall as the main bar minus both toolbar margins.
            // With Screen.width 1024 and a 40-pixel-wide button, x is 1024 - 40 - 8 = 976. It is
            // never recomputed, so a later change of Screen.width does not move it.
            m_CloseButtonRect = new Rect(Screen.width - buttonSize.x - inset, inset, buttonSize.x, m_MainMenubar.Height - 2*MenuToolbarMargin);
        }
        // rescan button
        if (m_RescanButtonContent == null) {
            // The rescan button reuses the Scan icon and is only drawn while a rescan is awaited.
            m_RescanButtonContent = new GUIContent(NormalIcons[(int)Actions.Scan], "Scan again the network to find controllers and panels");
            Vector2 buttonSize = GUI.skin.button.CalcSize(m_RescanButtonContent);
            float inset = MenuBarMargin + MenuToolbarMargin;
            // The button is placed at the same inset from the top-left corner, with the same
            // height rule as the close button.
            m_RescanButtonRect = new Rect(inset, inset, buttonSize.x, m_MainMenubar.Height - 2*MenuToolbarMargin);
        }
        // create proper window if needed
        if (m_ColorPicker == null) {
            // The picker starts hidden. The Configure and color-group items show it through
            // ShowColorPicker.
            m_ColorPicker = new GUI_ColorPicker {
                Visible = false
            };
            // The picker is anchored to the bottom-left corner. With Screen.height 768,
            // MenuBarMargin 4 and a picker height of 200, its y is 768 - 4 - 200 = 564. This
            // position is computed once.
            m_ColorPicker.Position = new Vector2(MenuBarMargin, Screen.height - MenuBarMargin - m_ColorPicker.Rect.height);

            // force ref colors in problematic cases of showing at start
            if (StockAndWorkspaceManager.Instance.StockColorConfiguration.BorderMaterial != null) {
                // Each border material, when present, is set once to the hue the picker derives
                // from the configured border color, so the borders have a color before the picker
                // is ever opened.
                StockAndWorkspaceManager.Instance.StockColorConfiguration.BorderMaterial.color = m_ColorPicker.GetHueFor(StockAndWorkspaceManager.Instance.StockColorConfiguration.BorderColorForBorderPattern);
            }
            if (StockAndWorkspaceManager.Instance.WorkspaceColorConfiguration.BorderMaterial != null) {
                // Same initialization for the workspace border material.
                StockAndWorkspaceManager.Instance.WorkspaceColorConfiguration.BorderMaterial.color = m_ColorPicker.GetHueFor(StockAndWorkspaceManager.Instance.WorkspaceColorConfiguration.BorderColorForBorderPattern);
            }
        }
        // The folder window is created again on the next pass if Quit or the close button has set
        // it to null.
        if (m_SelectFolderWindow == null) {
            // The dialog lets the user edit the file name and opens in the folder that contains
            // SLCLU.DataPath.
            m_SelectFolderWindow = new GUI_SelectFolder {
                Title = "Select folder where the patchwork must be saved",
                CanSetFilename = true,
                InitialFolder = Path.GetDirectoryName(SLCLU.DataPath)
            };
            // OnSelect receives the chosen folder and file name and saves there.
            m_SelectFolderWindow.OnSelect += delegate(object Sender, GUI_SelectFolder.ResultEventArgs e) {
                // The folder and the possibly edited file name are joined into the full save path.
                string Filename = Path.Combine(e.SelectedFolder, e.Filename);
                // A message appears only when the save reports success. A false result shows
                // nothing.
                if (StockAndWorkspaceManager.Instance.SavePatchworkAsSLC(Filename)) {
                    // m_MessageBox is built later in this same pass, before any window's Execute
                    // runs, so it already exists whenever the user can confirm a folder.
                    m_MessageBox.Title = "Configuration saved";
                    m_MessageBox.Message = string.Format("The current configuration has been successfully saved :\n{0}", Filename);
                    // The information skin replaces the warning skin a missing-plug message may
                    // have set on the shared box.
                    m_MessageBox.SpecialSkin = InformationPopupSkin;
                    m_MessageBox.Open();
                }
            };
        }
        // One shared message box serves both the save confirmation and the missing-plug warning;
        // each user sets title, message and skin before opening it.
        if (m_MessageBox == null) {
            // Created with an empty title and message; it is only shown after Open.
            m_MessageBox = new GUI_MessageBox {
                Title = string.Empty,
                Message = string.Empty
            };
        }

        // The tooltip window is fed GUI.tooltip near the end of each pass.
        if (m_Tooltip == null) {
            m_Tooltip = new GUI_Tooltip();
        }

        // toolbars placing
        Vector2 offset = Vector2.zero;
        // The menus are skipped while there is no communicator or it is discovering, reading
        // clothes or waiting for a rescan, and also when it reports zero clothes.
        if (SLCLU.Communicator == null || SLCLU.Communicator.IsDiscovering || SLCLU.Communicator.IsReadingLedClothes || SLCLU.Communicator.IsWaitingRescan || SLCLU.Communicator.ClothesCount == 0) {
            // communication is busy or no controller found, skip menu but show message
            if (MainSkin != null) {
                // The skin is applied again so the status box and buttons use MainSkin.
                GUI.skin = MainSkin;
            }
            // With a null communicator, only the close button is drawn.
            if (SLCLU.Communicator != null) {
                // The configuration bar is hidden on every busy pass; the debug shortcut below may
                // show it again in the same pass.
                m_ConfigMenubar.Visible = false;
                if (SLCLU.Communicator.IsDiscovering) {
                    // The status box takes the main bar's size and position, so it appears where
                    // the menu bar would be.
                    GUI.Box(new Rect(MenuBarMargin, MenuBarMargin, m_MainMenubar.Width, m_MainMenubar.Height), "Discovering controllers ...");
                }
                else if (SLCLU.Communicator.IsReadingLedClothes) {
                    // Shown while the communicator reads panel pixel data.
                    GUI.Box(new Rect(MenuBarMargin, MenuBarMargin, m_MainMenubar.Width, m_MainMenubar.Height), "Reading panel pixel data ...");
                }
                else if (SLCLU.Communicator.IsWaitingRescan) {
                    // A controller count of zero means no controller answered. Otherwise
                    // controllers were found but no panel.
                    if (SLCLU.Communicator.ControllesCount == 0) {
                        // With no controller found, the box asks the user to retry or quit.
                        GUI.Box(new Rect(MenuBarMargin, MenuBarMargin, m_MainMenubar.Width, m_MainMenubar.Height), "None controller found : retry or quit");
                    }
                    else {
                        // Controllers answered but none reported a panel.
                        GUI.Box(new Rect(MenuBarMargin, MenuBarMargin, m_MainMenubar.Width, m_MainMenubar.Height), "None panel found : retry or quit");
                    }
                    // With DebugOn set, the configuration bar shows only the two timeout entries,
                    // so the timeouts can be adjusted before retrying.
                    if (DebugOn) {
                        // offer shortcut to configure timeout
                        m_ConfigMenubar.GetMenuGroup("MainConfig").Visible = false;
                        // The color groups are hidden together with MainConfig, leaving only the
                        // timeout entries.
                        m_ConfigMenubar.GetMenuGroup("LedColorsInStock").Visible = false;
                        m_ConfigMenubar.GetMenuGroup("LedColorsInWorkspace").Visible = false;
                        m_ConfigMenubar.GetEntryGroup("DiscoveryControllerTimeout").Visible = true;
                        m_ConfigMenubar.GetEntryGroup("ReadingClothDataTimeout").Visible = true;
                        // The bar is made visible after its groups are set, so it draws with only
                        // the timeout entries below the status box.
                        m_ConfigMenubar.Visible = true;
                    }
                    // Rescan and close are the only controls offered while waiting.
                    if (GUI.Button(m_RescanButtonRect, m_RescanButtonContent)) {
                        // The rescan button goes through the Scan item's click, so it performs the
                        // same UI reset and discovery request as the menu.
                        RequestRescan();
                    }
                }
            }
            // The close button is drawn in every busy state. It leaves for the End scene without
            // the automatic save done by the Quit item.
            if (GUI.Button(m_CloseButtonRect, m_CloseButtonContent)) {
                // As with Quit, the folder window is cleared and dropped before the scene change.
                if (m_SelectFolderWindow != null) {
                    m_SelectFolderWindow.ClearAll();
                    m_SelectFolderWindow = null;
                }
                Application.LoadLevel("End");
            }
            // Both bars are hidden here. The ready branch tests the main bar's visibility to
            // detect the move from busy to ready.
            m_MainMenubar.Visible = false;
            m_Toolbar.Visible = false;
            // The offset is pushed below the status box, so a configuration bar shown by the debug
            // shortcut does not overlap it. With a main bar height of 40 and a margin of 4, it
            // starts at y 44.
            offset.y += m_MainMenubar.Height + MenuBarMargin;
        }
        else {
            // The main bar is hidden in every busy pass and made visible at the end of this
            // branch, so this block runs once each time the communicator becomes ready, such as
            // after each completed scan.
            if (!m_MainMenubar.Visible) {
                // show the main menu bar
                m_ConfigMenubar.GetMenuGroup("MainConfig").Visible = true;
                // The configuration bar is reset so that it shows only MainConfig when opened, and
                // it starts closed.
                m_ConfigMenubar.GetMenuGroup("LedColorsInStock").Visible = false;
                m_ConfigMenubar.GetMenuGroup("LedColorsInWorkspace").Visible = false;
                m_ConfigMenubar.GetEntryGroup("DiscoveryControllerTimeout").Visible = false;
                m_ConfigMenubar.GetEntryGroup("ReadingClothDataTimeout").Visible = false;
                m_ConfigMenubar.Visible = false;

                // select and show/hide interface parts
                bool areSetupsMissingPlug = false;
                // Each incomplete cloth gets one line: its serial number, then the distinct
                // segment addresses of all its segments, sorted and joined with commas. Segments
                // with addresses b, a, b give "a, b".
                List<string> LedClothesWithMissingPlug = new List<string>();
                foreach (SLCL.LedCloth LedClothIterator in SLCLU.Communicator.AllClothes) {
                    if (LedClothIterator.IsComplete == false) {
                        areSetupsMissingPlug = true;
                        LedClothesWithMissingPlug.Add(string.Format("{0} @ {1}", LedClothIterator.ClothKey.SerialNumber, string.Join(", ", LedClothIterator.All.Select(Segment => Segment.SegmentKey.Ip).OrderBy(Ip => Ip).Distinct().ToArray())));
                    }
                }

                // The View group is put on the split item each time the ready state is entered.
                m_MainMenubar.GetMenuGroup("View")["StockAndWorkspace"].Selected = true;

                // show warning if any plug is missing
                if (areSetupsMissingPlug) {
                    // The warning is raised once per entry into the ready state and lists every
                    // incomplete cloth.
                    m_MessageBox.Title = "Warning about the detected setup";
                    // The suffix "s" is added when two or more clothes are listed. One gives
                    // "panel"; three give "panels".
                    m_MessageBox.Message = string.Format("Missing plugs, please check the setup for panel{0} :\n* {1}", LedClothesWithMissingPlug.Count >= 2 ? "s" : string.Empty, string.Join("\n* ", LedClothesWithMissingPlug.ToArray()));
                    // The warning skin is set on the shared message box; the save confirmation
                    // sets its own skin back.
                    m_MessageBox.SpecialSkin = WarningPopupSkin;
                    m_MessageBox.Open();
                }
            }
            // This refresh runs only on the pass after a selection change. Enablement therefore
            // stays as last computed until the selection changes again.
            if (m_SelectedLedClothChanged) {
                // Stock-only means the cloth is in stock but not placed. Also-in-workspace means
                // it has been placed. Both are false when nothing is selected.
                bool StockIsSelected = StockAndWorkspaceManager.Instance.IsThereSelectedLedCloth && StockAndWorkspaceManager.Instance.SelectedLedCloth.IsOnlyInStock;
                bool WorkspaceIsSelected = StockAndWorkspaceManager.Instance.IsThereSelectedLedCloth && StockAndWorkspaceManager.Instance.SelectedLedCloth.IsAlsoInWorkspace;
                // The toolbar is visible whenever anything is selected, even if all its items end
                // up disabled.
                m_Toolbar.Visible = StockAndWorkspaceManager.Instance.IsThereSelectedLedCloth;
                // Place is enabled only for a stock-only cloth.
                m_Toolbar.GetMenuGroup("WorkspacePlacements")["PlaceLedCloth"].Enabled = StockIsSelected;
                // Rotations are enabled when either kind of selection is present, so they work on
                // stock and workspace clothes alike.
                foreach (GUI_MenuToolbar.MenuItem toolbarOrthogonalRotations_Item in m_Toolbar.GetMenuGroup("OrthogonalRotations").All) {
                    toolbarOrthogonalRotations_Item.Enabled = StockIsSelected || WorkspaceIsSelected;
                }
                // Restock, Snap and both shifts need a placed cloth and are enabled only for a
                // workspace selection.
                m_Toolbar.GetMenuGroup("WorkspacePlacements")["PullLedCloth"].Enabled = WorkspaceIsSelected;
                m_Toolbar.GetMenuGroup("WorkspacePositioning")["StickNearest"].Enabled = WorkspaceIsSelected;
                m_Toolbar.GetEntryGroup("HorizontalShift").Enabled = WorkspaceIsSelected;
                m_Toolbar.GetEntryGroup("VerticalShift").Enabled = WorkspaceIsSelected;

                // Save is enabled when at least one cloth is in the workspace. It is recomputed
                // only here, on selection changes.
                m_MainMenubar.GetMenuGroup("Application")["SavePatchwork"].Enabled = StockAndWorkspaceManager.Instance.LedClothesCountInWorkspace >= 1;
            }
            // Set on every ready pass; the change from false to true is what triggered the block
            // above.
            m_MainMenubar.Visible = true;
        }
        // On the first pass the current GUI.skin is stored. On later passes it is restored before
        // the watermark is drawn.
        if (!m_DefaultSkinInitialized) {
            m_DefaultSkinInitialized = true;
            m_DefaultSkin = GUI.skin;
        }
        else {
            // restore the default skin
            GUI.skin = m_DefaultSkin;
        }
        if (!string.IsNullOrEmpty(WatermarkOrVersion)) {
            // The watermark is a full-width strip 20 pixels high at the bottom of the screen.
            GUI.Label(new Rect(0, Screen.height - 20, Screen.width, 20), WatermarkOrVersion);
        }
        // MainSkin is applied again for the three bars and the popups drawn after it.
        if (MainSkin != null) {
            GUI.skin = MainSkin;
        }
        // perform three bars
        if (m_MainMenubar.Execute(offset, true)) {
            offset.y += m_MainMenubar.Height + MenuBarMargin;
        }
        // The toolbar is drawn below the main bar; the offset grows by its height plus the margin
        // when Execute returns true.
        if (m_Toolbar.Execute(offset, true)) {
            offset.y += m_Toolbar.Height + MenuBarMargin;
        }
        // The configuration bar is drawn last, below whichever bars advanced the offset.
        if (m_ConfigMenubar.Execute(offset, true)) {
            offset.y += m_ConfigMenubar.Height + MenuBarMargin;
        }
        // The popup windows are executed after the bars in a fixed order: color picker, debug
        // window, folder window, then message box.
        if (m_ColorPicker != null) {
            m_ColorPicker.Execute();
        }
        // The debug window is executed only while DebugOn is set, even if it already exists.
        if (DebugOn && m_DebugWindow != null) {
            m_DebugWindow.Execute();
        }
        // Skipped while Quit or the close button has set it to null.
        if (m_SelectFolderWindow != null) {
            m_SelectFolderWindow.Execute();
        }
        // The message box draws only after one of its users has opened it.
        if (m_MessageBox != null) {
            m_MessageBox.Execute();
        }
        // GUI.tooltip holds the tooltip of the control under the mouse among those drawn so far.
        // This runs after every bar and window, and it is skipped while any modal GUI is active.
        if (m_Tooltip != null && !GUI_Global.IsAnyModalActive) {
            m_Tooltip.Text = GUI.tooltip;
            m_Tooltip.Execute();
        }
        // mimics mouse over for toolbars
        if (m_Toolbar.GetMenuGroup("OrthogonalRotations").MouseIsOver || (FreeRotationOn && m_Toolbar.GetEntryGroup("RotateFree").MouseIsOver)) {
            // preview next rotated
            if (m_SelectedLedCloth != null) {
                // While the pointer is over the rotation controls, the selected cloth and its
                // workspace copy, if any, show the half pattern as a rotation preview.
                m_SelectedLedCloth.ChangeTexturePart(LedCloth.TextureParts.HalfPattern);
                if (m_SelectedLedCloth.LinkedWorkspaceLedCloth != null) {
                    // The linked workspace copy is previewed too, so both views show the same
                    // orientation hint.
                    m_SelectedLedCloth.LinkedWorkspaceLedCloth.ChangeTexturePart(LedCloth.TextureParts.HalfPattern);
                }
            }
        }
        else {
            // fallback
            if (m_SelectedLedCloth != null) {
                // Otherwise a cloth that is only in stock goes back to its default texture.
                if (m_SelectedLedCloth.LinkedWorkspaceLedCloth == null) {
                    m_SelectedLedCloth.ChangeTexturePart(LedCloth.TextureParts.Default);
                }
                else {
                    // A cloth with a workspace copy is shown as unavailable in stock, while its
                    // workspace copy shows the default texture.
                    m_SelectedLedCloth.ChangeTexturePart(LedCloth.TextureParts.Unavailable);
                    m_SelectedLedCloth.LinkedWorkspaceLedCloth.ChangeTexturePart(LedCloth.TextureParts.Default);
                }
            }
        }
        // The flag is cleared at the end of the pass, so the toolbar refresh runs once per
        // selection event.
        m_SelectedLedClothChanged = false;
    }

    /// <summary>
    /// Triggers the Place item's click handler from outside. m_Toolbar exists only after the first
    /// OnGUI pass, so an earlier call throws NullReferenceException.
    /// </summary>
    public void RequestPlaceLedCloth() {
        m_Toolbar.GetMenuGroup("WorkspacePlacements")["PlaceLedCloth"].NotifyClick();
    }

    /// <summary>
    /// Triggers the Scan item's click handler, the same path as the rescan button. m_MainMenubar
    /// exists only after the first OnGUI pass.
    /// </summary>
    public void RequestRescan() {
        m_MainMenubar.GetMenuGroup("Application")["ScanControllers"].NotifyClick();
    }

    /// <summary>
    /// Does nothing until the picker exists.
    /// </summary>
    private void ShowColorPicker(bool VisibleState) {
        if (m_ColorPicker != null) {
            // Visibility and the color subscription change together. Each call with true adds one
            // subscription and each call with false removes one, so calls must stay paired to keep
            // exactly one.
            m_ColorPicker.Visible = VisibleState;
            if (m_ColorPicker.Visible) {
                // While subscribed, every color change in the picker goes to the field named by
                // m_ColorPickerTargetName.
                m_ColorPicker.OnColorChanged += ConfigureLedColors_OnColorChanged;
            }
            else {
                m_ColorPicker.OnColorChanged -= ConfigureLedColors_OnColorChanged;
            }
        }
    }

    /// <summary>
    /// Null or empty text clears all four picker tooltips. Any other text is inserted into four
    /// fixed phrases.
    /// </summary>
    private void ChangeColorPickerTooltips(string Text) {
        if (m_ColorPicker != null) {
            if (string.IsNullOrEmpty(Text)) {
                m_ColorPicker.ColorPickerTooltip = string.Empty;
                m_ColorPicker.HuePickerTooltip = string.Empty;
                m_ColorPicker.SelectedHueTooltip = string.Empty;
                m_ColorPicker.SelectedColorTooltip = string.Empty;
            }
            else {
                // With "the uniform pattern in stock area" this gives "Click here to select color
                // for the uniform pattern in stock area".
                m_ColorPicker.ColorPickerTooltip = string.Format("Click here to select color for {0}", Text);
                m_ColorPicker.HuePickerTooltip = string.Format("Click here to change the hue of the color for {0}", Text);
                m_ColorPicker.SelectedHueTooltip = string.Format("This is the current hue of the selected color for {0}", Text);
                m_ColorPicker.SelectedColorTooltip = string.Format("This is the currently selected color for {0}", Text);
            }
        }
    }

    /// <summary>
    /// Deselection events and a missing camera both leave the cameras unchanged. The switch matches
    /// the item's Code, which is the name the item was created with.
    /// </summary>
    private void OnViewChanged(object sender, GUI_MenuToolbar.MenuItem.ItemEventArgs e) {
        if (e.Selected && StockCamera != null && WorkspaceCamera != null) {
            // A code other than the three cases falls through the switch and changes nothing.
            switch (e.Code) {
                case "Stock":
                {
                    // The workspace camera is deactivated before the stock camera is given the
                    // whole viewport.
                    WorkspaceCamera.gameObject.SetActive(false);
                    StockCamera.rect = new Rect(0, 0, 1, 1);
                    StockCamera.gameObject.SetActive(true);
                    // The view is recentered through the Center S item's click, so the same
                    // manager call runs as for a manual click.
                    m_MainMenubar.GetMenuGroup("ActionOnView")["CenterStock"].NotifyClick();
                }
                break;
                case "Workspace":
                {
                    // Mirror of the stock case: the stock camera is turned off and the workspace
                    // camera fills the screen.
                    StockCamera.gameObject.SetActive(false);
                    WorkspaceCamera.rect = new Rect(0, 0, 1, 1);
                    WorkspaceCamera.gameObject.SetActive(true);
                    // The workspace camera is centered through the Center W item's click.
                    m_MainMenubar.GetMenuGroup("ActionOnView")["CenterWorkspace"].NotifyClick();
                }
                break;
                case "StockAndWorkspace":
                {
                    // Viewport rects count from the bottom-left, so y 0.5 with height 0.5 puts the
                    // stock view in the top half.
                    StockCamera.rect = new Rect(0, 0.5f, 1, 0.5f);
                    // The workspace camera takes the bottom half of the screen.
                    WorkspaceCamera.rect = new Rect(0, 0, 1, 0.5f);
                    // Both cameras are reactivated, since a single-area view may have turned one
                    // off.
                    StockCamera.gameObject.SetActive(true);
                    WorkspaceCamera.gameObject.SetActive(true);
                    // Both views are recentered after the split, stock first.
                    m_MainMenubar.GetMenuGroup("ActionOnView")["CenterStock"].NotifyClick();
                    m_MainMenubar.GetMenuGroup("ActionOnView")["CenterWorkspace"].NotifyClick();
                }
                break;
            }
        }
    }

    /// <summary>
    /// The target name chooses one of ten fields: five colors each for the stock and the workspace
    /// configuration. Each write is skipped when the manager has no instance, and an empty or
    /// unknown target falls to the default case.
    /// </summary>
    private void ConfigureLedColors_OnColorChanged(object sender, GUI_ColorPicker.OnColorChangedEventArgs e) {
        switch (m_ColorPickerTargetName) {
            case "LedColorsInStock/UniformColor":
            {
                // The manager instance is checked in every case before it is dereferenced.
                if (StockAndWorkspaceManager.Instance != null) {
                    // The picked color replaces the stock uniform color.
                    StockAndWorkspaceManager.Instance.StockColorConfiguration.UniformColor = e.Color;
                }
            }
            break;
            case "LedColorsInStock/BackgroundColorForBorderPattern":
            {
                if (StockAndWorkspaceManager.Instance != null) {
                    // The picked color replaces the stock background color of the border pattern.
                    StockAndWorkspaceManager.Instance.StockColorConfiguration.BackgroundColorForBorderPattern = e.Color;
                }
            }
            break;
            case "LedColorsInStock/BorderColorForBorderPattern":
            {
                if (StockAndWorkspaceManager.Instance != null) {
                    // The picked color replaces the stock border color; only the picker's creation
                    // in OnGUI derives a material hue from it.
                    StockAndWorkspaceManager.Instance.StockColorConfiguration.BorderColorForBorderPattern = e.Color;
                }
            }
            break;
            case "LedColorsInStock/PrimaryColorForHalfPattern":
            {
                if (StockAndWorkspaceManager.Instance != null) {
                    // The picked color replaces the stock primary half-pattern color.
                    StockAndWorkspaceManager.Instance.StockColorConfiguration.PrimaryColorForHalfPattern = e.Color;
                }
            }
            break;
            case "LedColorsInStock/SecundaryColorForHalfPattern":
            {
                if (StockAndWorkspaceManager.Instance != null) {
                    // The picked color replaces the stock secondary half-pattern color.
                    StockAndWorkspaceManager.Instance.StockColorConfiguration.SecundaryColorForHalfPattern = e.Color;
                }
            }
            break;
            case "LedColorsInWorkspace/UniformColor":
            {
                if (StockAndWorkspaceManager.Instance != null) {
                    // Workspace cases write into WorkspaceColorConfiguration instead.
                    StockAndWorkspaceManager.Instance.WorkspaceColorConfiguration.UniformColor = e.Color;
                }
            }
            break;
            case "LedColorsInWorkspace/BackgroundColorForBorderPattern":
            {
                if (StockAndWorkspaceManager.Instance != null) {
                    // The picked color replaces the workspace background color of the border
                    // pattern.
                    StockAndWorkspaceManager.Instance.WorkspaceColorConfiguration.BackgroundColorForBorderPattern = e.Color;
                }
            }
            break;
            case "LedColorsInWorkspace/BorderColorForBorderPattern":
            {
                if (StockAndWorkspaceManager.Instance != null) {
                    // The picked color replaces the workspace border color.
                    StockAndWorkspaceManager.Instance.WorkspaceColorConfiguration.BorderColorForBorderPattern = e.Color;
                }
            }
            break;
            case "LedColorsInWorkspace/PrimaryColorForHalfPattern":
            {
                if (StockAndWorkspaceManager.Instance != null) {
                    // The picked color replaces the workspace primary half-pattern color.
                    StockAndWorkspaceManager.Instance.WorkspaceColorConfiguration.PrimaryColorForHalfPattern = e.Color;
                }
            }
            break;
            case "LedColorsInWorkspace/SecundaryColorForHalfPattern":
            {
                if (StockAndWorkspaceManager.Instance != null) {
                    // The picked color replaces the workspace secondary half-pattern color.
                    StockAndWorkspaceManager.Instance.WorkspaceColorConfiguration.SecundaryColorForHalfPattern = e.Color;
                }
            }
            break;
            // Reached while no color item has been selected yet, because the target name starts
            // empty.
            default:
                break;
        }
    }
}
