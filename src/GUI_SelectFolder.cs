/*
 * Lets the user pick a folder, and optionally type a filename, in a modal Unity GUI window. The
 * folder tree is filled from the file system only as the user walks into it. Scan seeds the root
 * with drive letters, or with the directories under "/" when none are found, and rescans the
 * current folder. Navigation comes from two selection panels or from a typed path ending in a
 * separator. Open sets a flag and Execute must run every GUI pass; Select or Cancel raises its
 * event with a ResultEventArgs, then the next Execute tears the window down.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GUI_SelectFolder
{
    public class ResultEventArgs : EventArgs
    {
        private string m_SelectedFolder;
        private string m_Filename;

        public ResultEventArgs()
        {
        }

        public string SelectedFolder { get { return m_SelectedFolder; } }

        /// <summary>
        /// A null or empty folder counts as canceled, so args from OnCancel always report
        /// IsCanceled.
        /// </summary>
        public bool IsCanceled { get { return string.IsNullOrEmpty(m_SelectedFolder); } }

        public bool IsSelected { get { return !string.IsNullOrEmpty(m_SelectedFolder); } }

        public string Filename { get { return m_Filename; } }

        public static ResultEventArgs OnSelect(string SelectedFolder, string Filename)
        {
            return new ResultEventArgs() { m_SelectedFolder = SelectedFolder, m_Filename = Filename };
        }

        public static ResultEventArgs OnCancel()
        {
            return new ResultEventArgs();
        }
    }

    public class Folder
    {
        private string m_Name, m_InternalName;
        private Folder m_Parent;
        private SortedList<string, Folder> m_SubFolders;

        /// <summary>
        /// A new node links itself into its parent under InternalName, replacing any child stored
        /// under that key; a rescan therefore swaps in fresh nodes whose own sub-folder lists start
        /// empty.
        /// </summary>
        public Folder(Folder Parent, string Name, string InternalName = null)
        {
            m_Parent = Parent;
            m_Name = Name;
            m_InternalName = InternalName;
            m_SubFolders = new SortedList<string, Folder>();
            if (m_Parent != null)
            {
                int index = m_Parent.m_SubFolders.IndexOfKey(this.InternalName);
                if (index >= 0)
                    m_Parent.m_SubFolders.RemoveAt(index);
                m_Parent.m_SubFolders.Add(this.InternalName, this);
            }
        }

        public string Name { get { return m_Name; } }

        /// <summary>
        /// A null internal name falls back to the display name; the root passes an empty string,
        /// which is kept.
        /// </summary>
        public string InternalName { get { return (m_InternalName == null) ? m_Name : m_InternalName; } }

        public Folder Parent { get { return m_Parent; } }

        /// <summary>
        /// Values come in the sorted list's key order, so indexes here match IndexOfKey and the
        /// selection grids.
        /// </summary>
        public IList<Folder> SubFolders { get { return m_SubFolders.Values; } }

        /// <summary>
        /// Linear search over the keys (internal names), case-insensitive with the current culture
        /// by default; returns -1 when none match.
        /// </summary>
        public int SubFolderIndexByName(string Name, bool CaseInsensitive = true)
        {
            for (int i = 0; i < m_SubFolders.Count; i++)
            {
                if (m_SubFolders.Keys[i].Equals(Name, (CaseInsensitive ? StringComparison.CurrentCultureIgnoreCase : StringComparison.Ordinal)))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// The root, having no parent, reports 0.
        /// </summary>
        public int FolderIndex { get { return (m_Parent != null) ? m_Parent.m_SubFolders.IndexOfKey(InternalName) : 0; } }

        /// <summary>
        /// Clears the subtree depth first and detaches each node from its parent.
        /// </summary>
        public void ClearAll()
        {
            foreach (Folder f in m_SubFolders.Values)
                f.ClearAll();
            m_SubFolders.Clear();
            m_Parent = null;
        }

        /// <summary>
        /// Joins internal names from the root down; the root's empty name makes the result start
        /// with "/", so root, "C:" and "Win" give "/C:/Win".
        /// </summary>
        static public string CreateUrl(Folder Folder)
        {
            if (Folder == null)
                return string.Empty;
            List<string> lsList = new List<string>();
            while (Folder != null)
            {
                lsList.Insert(0, Folder.InternalName);
                Folder = Folder.Parent;
            }
            return string.Join("/", lsList.ToArray());
        }

        /// <summary>
        /// Root is left out. A top segment holding ":" is a drive, joined with backslashes plus a
        /// trailing one: "C:\Win\". Any other top segment gets a leading and a trailing "/":
        /// "/usr/lib/", and the root alone gives "/".
        /// </summary>
        static public string CreateRealPath(Folder Folder)
        {
            if (Folder == null)
                return string.Empty;
            List<string> lsList = new List<string>();
            // prev ends on the top segment under the root, which decides the separator style.
            Folder prev = Folder;
            while (Folder.Parent != null)
            {
                lsList.Insert(0, Folder.InternalName);
                prev = Folder;
                Folder = Folder.Parent;
            }
            bool InsertEmptyAtEnd = prev.InternalName.Contains(":");
            if (!InsertEmptyAtEnd)
                lsList.Insert(0, string.Empty);
            lsList.Add(string.Empty);
            return (InsertEmptyAtEnd) ? string.Join("\\", lsList.ToArray()) : string.Join("/", lsList.ToArray());
        }

        /// <summary>
        /// Walks a CreateUrl-style path, skipping its first segment, which stands for the root. On
        /// the first missing segment it returns null, or with ExactMatch false the deepest folder
        /// reached: "/C:/Win/Nope" then yields the "Win" node.
        /// </summary>
        static public Folder GetByUrl(Folder RootFolder, string Url, bool ExactMatch = true)
        {
            if (string.IsNullOrEmpty(Url))
                return null;
            string[] lsUrl = Url.Split('/');
            Folder pCurrentFolder = RootFolder;
            if (pCurrentFolder == null)
                return null;
            foreach (string FolderInternalName in lsUrl.Skip(1))
            {
                int index = pCurrentFolder.m_SubFolders.IndexOfKey(FolderInternalName);
                if (index >= 0)
                {
                    pCurrentFolder = pCurrentFolder.m_SubFolders.Values[index];
                }
                else
                {
                    return (ExactMatch) ? null : pCurrentFolder;
                }
            }
            return pCurrentFolder;
        }

        /// <summary>
        /// Adds one child per drive letter, shown as "Drive [C:]" with "C:" as internal name, then
        /// reports whether the root has any children; any exception yields false.
        /// </summary>
        static public bool SearchDrives(Folder RootFolder)
        {
            try
            {
                string[] DrivesList = Directory.GetLogicalDrives();
                foreach (string drive in DrivesList)
                {
                    // Only drive letters ("C:\") are drives; a Unix mount point such as "/" is not.
                    if (drive.Length < 2 || drive[1] != ':')
                        continue;
                    char letter = drive[0];
                    new Folder(RootFolder, string.Format("Drive [{0}:]", letter), string.Format("{0}:", letter));
                }
                return RootFolder.SubFolders.Count > 0;
            }
            catch
            { }
            return false;
        }

        /// <summary>
        /// Lists the folder's real path and adds a child for each entry that is not system,
        /// temporary or hidden; entries whose attributes can't be read are skipped. Returns false
        /// only when the listing itself fails.
        /// </summary>
        static public bool SearchDirectories(Folder MainFolder)
        {
            if (MainFolder == null)
                return false;
            string Path = CreateRealPath(MainFolder);
            string[] DirectoryList;
            try
            {
                DirectoryList = Directory.GetDirectories(Path);
            }
            catch
            {
                return false;
            }
            foreach (string d in DirectoryList)
            {
                FileAttributes atts = FileAttributes.Normal;
                try
                {
                    atts = File.GetAttributes(d);
                }
                catch
                { continue; }
                if ((((atts) & FileAttributes.System) != FileAttributes.System) && (((atts) & FileAttributes.Temporary) != FileAttributes.Temporary) && (((atts) & FileAttributes.Hidden) != FileAttributes.Hidden))
                {
                    new Folder(MainFolder, System.IO.Path.GetFileName(d), null);
                }
            }
            return true;
        }
    }

    private string m_TitleText = string.Empty;
    private float m_Margin = 4;
    private GUIContent m_TitleContent = null;
    private GUIContent[] m_ButtonContents = null, m_FolderPanelTitleContents = null;
    /// <summary>
    /// Window rects: [0] is the screen rect, [1] the inset content group. The panel arrays use [0]
    /// for the left (current folder) panel and [1] for the right (sub folders) one.
    /// </summary>
    private Rect[] m_WindowRects = null, m_ButtonRects = null, m_FolderPanelTitleRects = null, m_FolderPanelRects = null, m_FolderPanelScrollbarRects = null;
    private Rect m_TitleRect, m_SelectedFolderRect, m_FilenameRect;
    private bool m_IsOpened = false;
    private long m_AreaId = 0;
    /// <summary>
    /// Real path handed to OnSelect; empty disables Select, and clearing it makes the next pass
    /// rebuild it from CurrentFolder.
    /// </summary>
    private string m_SelectedFolder = string.Empty;
    private GUIContent[][] m_FolderContents = null;
    private float[] m_FolderPanelScrollbarPos = null;
    /// <summary>
    /// Text shown in the path field; it may differ from m_SelectedFolder while the user types.
    /// </summary>
    private string m_EncodedFolderText = string.Empty;
    public string InitialFolder = string.Empty;
    private Folder m_RootFolder = new Folder(null, "Computer", string.Empty);
    /// <summary>
    /// Name of the text field that keeps keyboard focus; each pass hands focus back to it.
    /// </summary>
    private string m_LastFocusControlName = null;
    private const string AvailableSpecialCharacters = "_.";
    private bool m_CanSetFilename = false;

    public float Margin
    {
        get { return m_Margin; }
        set { m_Margin = value; m_WindowRects = null; }
    }

    public string Title
    {
        get { return m_TitleText; }
        set { m_TitleText = value.Trim(); m_TitleContent = null; }
    }

    public bool Open()
    {
        if (m_IsOpened)
            return false;
        m_IsOpened = true;
        return true;
    }

    public bool IsOpened { get { return m_IsOpened; } }

    public string SelectedFolder { get { return m_SelectedFolder; } }
    
    public Folder CurrentFolder
    {
        get
        {
            // Going through the setter assigns the root and triggers its first scan.
            if (m_CurrentFolder == null)
                CurrentFolder = m_RootFolder;
            return m_CurrentFolder;
        }
        set
        {
            // Null and the same folder are ignored; a real change drops the panel contents so they
            // are rebuilt.
            if ((value != m_CurrentFolder) && (value != null))
            {
                m_FolderContents = null;
                m_CurrentFolder = value;
                Scan();
            }
        }
    }

    private Folder m_CurrentFolder = null;
    private Queue<string> m_InitialFolderToScan = null;   //the list of folders to sequencially scan starting from the root folder.
    public Texture UpButtonTexture = null;
    public string Filename;

    public bool CanSetFilename
    {
        get { return m_CanSetFilename; }
        set { m_WindowRects = null; m_CanSetFilename = value; }
    }

    public void ClearAll()
    {
        try
        {
            GUI_Global.RemoveArea(m_AreaId);
            m_CurrentFolder = null;
            if (m_RootFolder != null)
                m_RootFolder.ClearAll();
            m_RootFolder = null;
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }
    }

    public event EventHandler<ResultEventArgs> OnCancel;

    public event EventHandler<ResultEventArgs> OnSelect;

    /// <summary>
    /// Does nothing while closed. Seeds the root once, then walks any queued path from the root by
    /// name match, scanning each matched folder so the next segment can be found, and stops at the
    /// first miss, leaving the deepest match current. m_CurrentFolder is set directly, so callers
    /// that need the panels rebuilt clear m_FolderContents themselves.
    /// </summary>
    private void Scan()
    {
        if (!m_IsOpened)
            return;
        if (m_RootFolder.SubFolders.Count == 0)
        {
            // When no drive letters are found, the root's real path is "/", so its directories
            // become the top level.
            bool DrivesFound = Folder.SearchDrives(m_RootFolder);
            if (!DrivesFound)
                Folder.SearchDirectories(m_RootFolder);
            else
                foreach (Folder DriveFolder in m_RootFolder.SubFolders)
                    Folder.SearchDirectories(DriveFolder);
        }

        if (m_InitialFolderToScan != null)
        {
            m_CurrentFolder = m_RootFolder;
            while (m_InitialFolderToScan.Count > 0)
            {
                string Name = m_InitialFolderToScan.Dequeue();
                // The empty segment before a leading "/" stands for the root itself.
                if (Name.Length == 0)
                    continue;
                int index = m_CurrentFolder.SubFolderIndexByName(Name);
                if (index >= 0)
                {
                    m_CurrentFolder = m_CurrentFolder.SubFolders[index];
                    Folder.SearchDirectories(m_CurrentFolder);
                }
                else
                {
                    break;
                }
            }
            m_InitialFolderToScan = null;
        }

        // Rescanning the current folder last refreshes its children, replacing nodes from any
        // earlier scan.
        if (m_CurrentFolder != null)
            Folder.SearchDirectories(m_CurrentFolder);
    }

    public void Execute()
    {
        if (m_IsOpened)
        {
            // Rebuilt when nothing is cached or a non-empty title changed.
            if ((m_WindowRects == null) || (((m_TitleContent == null) && (!string.IsNullOrEmpty(m_TitleText)))))
            {
                // The sample mixes tall and descending glyphs so the measured heights fit any
                // line.
                GUIContent gcSize = new GUIContent("bdfghijklpqtyzW|/\\+-*²X");
                float labelHeight = GUI.skin.label.CalcSize(gcSize).y;
                float editHeight = GUI.skin.textField.CalcSize(gcSize).y;
                m_TitleContent = new GUIContent(m_TitleText);
                Vector2 MeasuredSize = GUI.skin.box.CalcSize(m_TitleContent);
                m_TitleRect = new Rect(0, 0, MeasuredSize.x, MeasuredSize.y);
                float ContentWidth = Mathf.Max(480, m_TitleRect.width);
                m_TitleRect.width = ContentWidth;
                // Content is at least 480x320 and grows to half the screen height.
                float ContentHeight = Mathf.Max(320, Screen.height * 0.5f);
                float WindowWidth = (2 * m_Margin) + ContentWidth;
                float WindowHeight = (2 * m_Margin) + ContentHeight;
                m_WindowRects = new Rect[] { new Rect((Screen.width - WindowWidth) * 0.5f, (Screen.height - WindowHeight) * 0.5f, WindowWidth, WindowHeight), new Rect(m_Margin, m_Margin, ContentWidth, ContentHeight) };
                if (m_ButtonContents == null)
                    m_ButtonContents = new GUIContent[] { new GUIContent("Cancel"), new GUIContent("Select") };
                Vector2 CancelButtonSize = GUI.skin.box.CalcSize(m_ButtonContents[0]);
                Vector2 SelectButtonSize = GUI.skin.box.CalcSize(m_ButtonContents[1]);
                MeasuredSize = Vector2.Max(CancelButtonSize, SelectButtonSize);
                MeasuredSize.x += (2 * m_Margin);
                m_ButtonRects = new Rect[] { new Rect(m_TitleRect.xMin, ContentHeight - m_Margin - MeasuredSize.y, MeasuredSize.x, MeasuredSize.y), new Rect(m_TitleRect.xMax - MeasuredSize.x, ContentHeight - m_Margin - MeasuredSize.y, MeasuredSize.x, MeasuredSize.y) };
                MeasuredSize = GUI.skin.verticalScrollbar.CalcSize(new GUIContent(string.Empty));
                float fp0xMin = m_TitleRect.xMin;
                // Margin 4, a 15-pixel scrollbar and a 480-wide title at x 0: the left panel ends
                // at (480-30-16)*0.5-4-15=198, the right one spans 198+12+15=225 to 480-15-4=461,
                // and each scrollbar sits one margin right of its panel.
                float fp0xMax = fp0xMin + ((m_TitleRect.width - (2 * MeasuredSize.x) - (4 * Margin)) * 0.5f) - Margin - MeasuredSize.x;
                float fp1xMin = fp0xMax + (3 * Margin) + MeasuredSize.x;
                float fp1xMax = m_TitleRect.xMax - MeasuredSize.x - Margin;
                float yMin = m_TitleRect.yMax + Margin;
                float yMax = yMin + labelHeight;
                float fpyMin = yMax + Margin;
                float fpyMax = m_ButtonRects[0].yMin - Margin;
                // The path field takes one text-field height just above the buttons; the panels
                // stop two margins above it.
                float sfrMin = fpyMax - editHeight;
                float fpyMaxScrollbars = sfrMin - (2 * Margin);
                m_FolderPanelTitleRects = new Rect[] { new Rect(fp0xMin, yMin, fp0xMax - fp0xMin + 1, yMax - yMin + 1), new Rect(fp1xMin, yMin, fp1xMax - fp1xMin + 1, yMax - yMin + 1) };
                m_FolderPanelRects = new Rect[] { new Rect(fp0xMin, fpyMin, fp0xMax - fp0xMin + 1, fpyMaxScrollbars - fpyMin + 1), new Rect(fp1xMin, fpyMin, fp1xMax - fp1xMin + 1, fpyMaxScrollbars - fpyMin + 1) };
                m_FolderPanelScrollbarRects = new Rect[] { new Rect(fp0xMax + Margin, m_FolderPanelRects[0].y, MeasuredSize.x, m_FolderPanelRects[0].height), new Rect(fp1xMax + Margin, m_FolderPanelRects[1].y, MeasuredSize.x, m_FolderPanelRects[1].height) };
                m_SelectedFolderRect = new Rect(fp0xMin, sfrMin, fp1xMax - fp0xMin + 1, fpyMax - sfrMin + 1);
                if (m_FolderPanelTitleContents == null)
                    m_FolderPanelTitleContents = new GUIContent[] { new GUIContent("Current folder"), new GUIContent("Sub folders") };
                // The filename field takes the path field's place; the path field moves up and
                // both panels and scrollbars shrink by one field height plus two margins.
                if (m_CanSetFilename)
                {
                    m_FilenameRect = m_SelectedFolderRect;
                    float FilenameHeight = (2 * Margin) + editHeight;
                    m_SelectedFolderRect.y -= FilenameHeight;
                    for (int i = 0; i < 2; i++)
                    {
                        m_FolderPanelRects[i].height -= FilenameHeight;
                        m_FolderPanelScrollbarRects[i].height -= FilenameHeight;
                    }
                }
            }
        }
        if (m_IsOpened)
        {
            // Seeds the root, then queues InitialFolder's segments with backslashes turned to
            // slashes for the first-pass Scan below: "C:\Users" gives "C:" and "Users", and
            // "/home/me" starts with an empty segment, which Scan skips.
            if ((m_CurrentFolder == null) && (!string.IsNullOrEmpty(InitialFolder)))
            {
                Scan();
                m_InitialFolderToScan = new Queue<string>(InitialFolder.Replace("\\", "/").Split('/'));
            }
            // First pass after Open: registers the window, pushes a key that ModalPop must match,
            // resets focus tracking and scans.
            if (m_AreaId == 0)
            {
                m_AreaId = GUI_Global.AddArea(m_WindowRects[0]);
                GUI_Global.ModalPush(string.Format("GUI_SelectFolder#{0}", m_AreaId));
                m_LastFocusControlName = null;
                Scan();
            }
            if (GUI_Global.ReadyForModal)
                m_WindowRects[0] = GUI.ModalWindow(1, m_WindowRects[0], WindowFunction, string.Empty);
            // Unlike the message box, the window is kept fully on screen.
            if (m_WindowRects[0].xMin < 0)
            {
                m_WindowRects[0].x = 0;
            }
            else if (m_WindowRects[0].xMax > Screen.width)
            {
                m_WindowRects[0].x = Screen.width - m_WindowRects[0].width;
            }
            if (m_WindowRects[0].yMin < 0)
            {
                m_WindowRects[0].y = 0;
            }
            else if (m_WindowRects[0].yMax > Screen.height)
            {
                m_WindowRects[0].y = Screen.height - m_WindowRects[0].height;
            }
            GUI_Global.UpdateAreaRect(m_AreaId, m_WindowRects[0]);
        }
        else if (m_AreaId != 0)
        {
            // Runs once after Select or Cancel closed the window.
            GUI_Global.ModalPop(string.Format("GUI_SelectFolder#{0}", m_AreaId));
            GUI_Global.RemoveArea(m_AreaId);
            m_AreaId = 0;
        }
    }

    private void WindowFunction(int WindowId)
    {
        GUI.BeginGroup(m_WindowRects[1]);
        GUI.Box(m_TitleRect, m_TitleContent);
        if (CurrentFolder != null)
        {
            Folder pParentFolder = CurrentFolder.Parent;
            // Left panel: an up entry of eight '^' followed by the parent's children, which
            // include the current folder, or just the current folder's name when there is no
            // parent; the first entry is drawn with UpButtonTexture whenever one is set. Right
            // panel: the current folder's children. Rebuilding resets both scroll positions and
            // the selected path.
            if (m_FolderContents == null)
            {
                List<string> lsFolders = ((pParentFolder != null) ? pParentFolder.SubFolders.Select(Folder => Folder.Name).ToList() : (new string[] { CurrentFolder.Name }).ToList());
                if (pParentFolder != null)
                    lsFolders.Insert(0, new string('^', 8));
                m_FolderContents = new GUIContent[][] {
                    lsFolders.Select((Name, Index) => ((Index == 0) && (UpButtonTexture != null)) ? new GUIContent(UpButtonTexture) : new GUIContent(Name)).ToArray(),
                    CurrentFolder.SubFolders.Select(Folder => new GUIContent(Folder.Name)).ToArray()
                };
                m_FolderPanelScrollbarPos = new float[] { 0, 0 };
                m_SelectedFolder = string.Empty;
            }
            if (string.IsNullOrEmpty(m_SelectedFolder))
            {
                m_SelectedFolder = Folder.CreateRealPath(CurrentFolder);
                m_EncodedFolderText = m_SelectedFolder;
            }

            // The left selection is the current folder's index shifted past the up entry; the
            // right panel starts at -1 so any click there counts as a change.
            int[] FrontPos = new int[] { CurrentFolder.FolderIndex + ((pParentFolder != null) ? 1 : 0), -1 }, NewFrontPos = new int[2];
            for (int i = 0; i < 2; i++)
            {
                // Each row is a button height plus a margin: 12 rows of 22 with margin 4 make 312,
                // so a 200-high panel gets a scroll range of 112, and the grid shifts up by the
                // scroll position inside the clipped group.
                Rect SelGridRect = new Rect(0, 0, m_FolderPanelRects[i].width, m_FolderContents[i].Length * (m_ButtonRects[0].height + Margin));
                if (SelGridRect.height < m_FolderPanelRects[i].height)
                    SelGridRect.height = m_FolderPanelRects[i].height;
                float SliderRange = SelGridRect.height - m_FolderPanelRects[i].height;
                GUI.Box(m_FolderPanelTitleRects[i], m_FolderPanelTitleContents[i]);
                GUI.BeginGroup(m_FolderPanelRects[i]);
                SelGridRect.y = -m_FolderPanelScrollbarPos[i];
                NewFrontPos[i] = GUI.SelectionGrid(SelGridRect, FrontPos[i], m_FolderContents[i], 1);
                GUI.EndGroup();
                if (SliderRange > 0)
                    m_FolderPanelScrollbarPos[i] = GUI.VerticalScrollbar(m_FolderPanelScrollbarRects[i], m_FolderPanelScrollbarPos[i], m_FolderPanelRects[i].height, 0, SliderRange + m_FolderPanelRects[i].height);
                else
                    m_FolderPanelScrollbarPos[i] = 0;
            }

            // Focus returns each pass to the last text field that held it, starting with the path
            // field.
            if (string.IsNullOrEmpty(m_LastFocusControlName))
                m_LastFocusControlName = "SelectedFolder";
            GUI.SetNextControlName("SelectedFolder");
            string ResultFolder = GUI.TextField(m_SelectedFolderRect, m_EncodedFolderText);
            if (GUI.GetNameOfFocusedControl().Equals("SelectedFolder"))
                m_LastFocusControlName = "SelectedFolder";
            
            string ResultFilename = Filename;
            if (m_CanSetFilename)
            {
                GUI.SetNextControlName("Filename");
                ResultFilename = GUI.TextField(m_FilenameRect, Filename);
                if (GUI.GetNameOfFocusedControl().Equals("Filename"))
                    m_LastFocusControlName = "Filename";
                // Only letters, digits, '_' and '.' survive, so typing "my file!.txt" stores
                // "myfile.txt".
                if (!ResultFilename.Equals(Filename))
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (char Character in ResultFilename)
                        if (char.IsLetterOrDigit(Character) || AvailableSpecialCharacters.Contains(Character))
                            sb.Append(Character);
                    Filename = sb.ToString();
                }
            }
            if (!string.IsNullOrEmpty(m_LastFocusControlName) && (m_LastFocusControlName != GUI.GetNameOfFocusedControl()))
                GUI.FocusControl(m_LastFocusControlName);

            // A left-panel change wins over a right-panel click, which wins over a path edit; at
            // most one navigation happens per pass.
            if ((NewFrontPos[0] != FrontPos[0]) && (pParentFolder != null))
            {
                if (NewFrontPos[0] == 0)    //go to the parent
                    CurrentFolder = pParentFolder;
                else //go to a sub-folder in the parent folder
                    CurrentFolder = pParentFolder.SubFolders[NewFrontPos[0] - 1];
            }
            else if (NewFrontPos[1] != -1)  //sub folders
            {
                CurrentFolder = CurrentFolder.SubFolders[NewFrontPos[1]];
            }
            else if (!ResultFolder.Equals(m_EncodedFolderText))
            {
                m_LastFocusControlName = GUI.GetNameOfFocusedControl();
                m_EncodedFolderText = ResultFolder;
                // Typed text navigates only once it ends with a separator: "C:\Win\" is trimmed
                // and split into "C:" and "Win", then walked from the root. The cleared state
                // makes the next pass rebuild the panels and replace the text with the deepest
                // match's real path. Until then, m_SelectedFolder keeps the last browsed path.
                if (m_EncodedFolderText.EndsWith("/") || m_EncodedFolderText.EndsWith("\\"))
                {
                    m_SelectedFolder = string.Empty;
                    m_FolderContents = null;
                    m_InitialFolderToScan = new Queue<string>(m_EncodedFolderText.Substring(0, m_EncodedFolderText.Length - 1).Replace("\\", "/").Split('/'));
                    Scan();
                }
            }
        }
        else
        {
            m_SelectedFolder = string.Empty;
        }
        bool CancelResult = GUI.Button(m_ButtonRects[0], m_ButtonContents[0]);
        // Select stays disabled without a selected path.
        GUI.enabled = !string.IsNullOrEmpty(m_SelectedFolder);
        bool SelectResult = GUI.Button(m_ButtonRects[1], m_ButtonContents[1]);
        GUI.enabled = true;
        GUI.EndGroup();
        GUI.DragWindow(m_TitleRect);
        // Events fire during the GUI pass, before the open flag clears; the next Execute removes
        // the window.
        if (CancelResult)
        {
            m_SelectedFolder = string.Empty;
            GUI_Global.ReadyForModal = false;
            if (OnCancel != null)
                OnCancel(this, ResultEventArgs.OnCancel());
            m_IsOpened = false;
        }
        else if (SelectResult && !string.IsNullOrEmpty(m_SelectedFolder))
        {
            GUI_Global.ReadyForModal = false;
            if (OnSelect != null)
                OnSelect(this, ResultEventArgs.OnSelect(m_SelectedFolder, Filename));
            m_IsOpened = false;
        }
    }
}
