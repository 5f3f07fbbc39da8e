/*
 * Shows one LED cloth as a textured plane with four border bars, an optional caption and one LED
 * object per distinct (X, Y) position in its SLCL.LedCloth data. Setting Data only raises a flag.
 * LateUpdate then rebuilds the LEDs, resizes the plane, borders and caption, reapplies the
 * rotation and recolours the LEDs. A cloth links to at most one counterpart, a stock cloth or a
 * workspace cloth. That link picks its colour configuration and whether Update lets it be dragged,
 * which also refreshes the workspace bounds held by StockAndWorkspaceManager.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class LedCloth : MonoBehaviour
{

    /// <summary>
    /// World thickness of each border bar; AdjustBorder also uses it to push the bars outward.
    /// </summary>
    public const float BorderThickness = 0.02f;
    /// <summary>
    /// Alpha that FillTexture writes into every band colour, replacing the alpha passed in.
    /// </summary>
    private const byte TextureAlphaLevel = 224;

    /// <summary>
    /// Declared in the index order Awake uses to fill m_BorderParts, so each member cast to int
    /// indexes that array; the names must match the child objects under Root.
    /// </summary>
    private enum BorderParts
    {
        BorderTop,
        BorderBottom,
        BorderLeft,
        BorderRight,
    }


    /// <summary>
    /// Each value selects a vertical band of the 4x16 texture built in Awake; see
    /// ChangeTexturePart.
    /// </summary>
    public enum TextureParts
    {
        Default,
        HalfPattern,
        Unavailable,
    }

    #region Data
    /// <summary>
    /// Set by the Data setter and cleared by LateUpdate once it has rebuilt from the new data.
    /// </summary>
    private bool m_ConfigurationUpdated = false;

    private SLCL.LedCloth m_Data = null;
    /// <summary>
    /// Data object whose colour-mapping event this cloth is subscribed to; LateUpdate compares it
    /// with m_Data to detect a replaced object.
    /// </summary>
    private SLCL.LedCloth m_PreviousData = null;

    private Material m_Material;
    private Texture2D m_Texture;
    /// <summary>
    /// Pixel buffer for the 4x16 texture, reused by FillTexture.
    /// </summary>
    private Color32[] m_Pixels = null;

    private Transform m_Transform;
    private Transform m_PlaneTransform;
    private Transform m_LedsRootTransform;

    /// <summary>
    /// LED objects indexed by X, then by Y, so each coordinate pair maps to one transform; built in
    /// LateUpdate and read by Data_OnColorMappingPatternChanged.
    /// </summary>
    private SortedDictionary<ushort, SortedDictionary<ushort, Transform>> m_LedTransforms = null;

    private GameObject m_LedModelObject;
    private TextMesh m_InformationsText = null;


    private string m_Description = null;

    private Transform[] m_BorderParts;
    /// <summary>
    /// Angle last applied to the plane's parent; float.MaxValue forces LateUpdate to reapply the
    /// rotation.
    /// </summary>
    private float m_CurrentRotationAngle;

    public string Description
    {
        get { return m_Description; }
    }


    /// <summary>
    /// True when a counterpart is linked in either direction.
    /// </summary>
    public bool IsAlsoInWorkspace
    {
        get { return (m_InStockLedCloth != null) || (m_InWorkspaceLedCloth != null); }
    }

    public bool IsOnlyInStock
    {
        // True when no counterpart is linked; LateUpdate then manages the event subscription
        // itself.
        get { return (m_InWorkspaceLedCloth == null) && (m_InStockLedCloth == null); }
    }



    public LedCloth LinkedStockLedCloth { get { return m_InStockLedCloth; } }
    public LedCloth LinkedWorkspaceLedCloth { get { return m_InWorkspaceLedCloth; } }

    /// <summary>
    /// The two links exclude each other: each Link method clears the other field, so at most one
    /// counterpart is set.
    /// </summary>
    public void LinkToStock(LedCloth InStockLedCloth)
    {
        m_InWorkspaceLedCloth = null;
        m_InStockLedCloth = InStockLedCloth;
    }

    public void LinkToWorkspace(LedCloth InWorkspaceLedCloth)
    {
        m_InStockLedCloth = null;
        m_InWorkspaceLedCloth = InWorkspaceLedCloth;
    }



    /// <summary>
    /// Assigning data, even the same object again, only raises the flag; the rebuild happens in the
    /// next LateUpdate.
    /// </summary>
    public SLCL.LedCloth Data
    {
        get { return m_Data; }
        set
        {
            m_Data = value;
            m_ConfigurationUpdated = true;
        }
    }


    public void ChangeLayer(string LayerName)
    {
        int LayerValue = LayerMask.NameToLayer(LayerName);
        Tools.ApplyInHierarchy(this.transform, delegate(Transform Node)
        {
            Node.gameObject.layer = LayerValue;
        });
    }


    public void ShowInformations(bool Visible = true)
    {
        if (m_InformationsText != null)
        {
            m_InformationsText.gameObject.SetActive(Visible);
        }
    }


    /// <summary>
    /// FillTexture leaves four bands of four rows, C1 at the bottom (v 0 to 0.25) up to C4 at the
    /// top. Default shows the C1 band, HalfPattern shows C2 and C3 (v 0.25 to 0.75), and
    /// Unavailable shows C4. This needs Awake to have found the plane.
    /// </summary>
    public void ChangeTexturePart(TextureParts TexturePart)
    {


        switch (TexturePart)
        {
            case TextureParts.Default:
                m_PlaneTransform.renderer.material.mainTextureOffset = new Vector2(0.0f, 0.0f);
                m_PlaneTransform.renderer.material.mainTextureScale = new Vector2(1.0f, 0.25f);
                break;

            case TextureParts.HalfPattern:
                m_PlaneTransform.renderer.material.mainTextureOffset = new Vector2(0.0f, 0.25f);
                m_PlaneTransform.renderer.material.mainTextureScale = new Vector2(1.0f, 0.5f);
                break;

            case TextureParts.Unavailable:
                m_PlaneTransform.renderer.material.mainTextureOffset = new Vector2(0.0f, 0.75f);
                m_PlaneTransform.renderer.material.mainTextureScale = new Vector2(1.0f, 0.25f);
                break;



        }
    }

    #endregion

    #region Selection & Dragging
    private Bounds m_Bounds;

    private bool m_Selected;
    private bool m_SelectionChanged;

    private Plane m_DragPlane;
    /// <summary>
    /// Time from which a held left button starts dragging; float.MaxValue means no press is
    /// pending.
    /// </summary>
    private float m_DragStartTimeout = float.MaxValue;
    /// <summary>
    /// Offset from the cloth position to the grabbed point; it stays NaN until the first drag frame
    /// captures it.
    /// </summary>
    private Vector3 m_DragPositionDelta = new Vector3(float.NaN, float.NaN, float.NaN);


    public Bounds Bounds { get { return m_Bounds; } }

    /// <summary>
    /// Only raises the SelectionChanged flag; that flag stays set until a caller clears it.
    /// </summary>
    public void Select()
    {
        m_SelectionChanged = true;
        m_Selected = true;
        ShowBorder();
    }

    public void Unselect()
    {
        m_SelectionChanged = true;
        m_Selected = false;
        ShowBorder(false);
    }


    public bool Selected
    {
        get { return m_Selected; }
    }

    public bool SelectionChanged
    {
        get { return m_SelectionChanged; }
        set { m_SelectionChanged = value; }
    }


    /// <summary>
    /// Does nothing before Awake or when any of the four border children was missing.
    /// </summary>
    private void ShowBorder(bool Visible = true)
    {
        if (m_Transform == null || m_BorderParts == null)
        {
            return;
        }

        foreach (Transform B in m_BorderParts)
        {
            B.renderer.enabled = Visible;
        }
    }

    #endregion

    #region Monobehaviour
    private void Awake()
    {
        m_ConfigurationUpdated = false;

        m_Transform = this.transform;
        m_CurrentRotationAngle = 0.0f;

        // The plane and its parent, which LateUpdate rotates, are used without null checks.
        m_PlaneTransform = m_Transform.Find("Root/Plane");
        // Plane facing along the z axis at the cloth's z at Awake time; Update projects the mouse
        // ray onto it.
        m_DragPlane = new Plane(Vector3.back, new Vector3(0.0f, 0.0f, this.transform.position.z));


        Transform InfoT = m_Transform.Find("Informations");
        if (InfoT != null)
        {
            InfoT.gameObject.SetActive(false);
        }

        m_InformationsText = (InfoT != null) ? InfoT.GetComponent<TextMesh>() : null;
        if (m_InformationsText != null)
        {
            m_InformationsText.text = String.Empty;
        }



        // A 4-wide, 16-high texture, so its 64 pixels form four 16-pixel bands of four rows, one
        // band per colour given to FillTexture.
        m_Pixels = new Color32[16 * 4];

        m_Texture = new Texture2D(4, 16, TextureFormat.RGBA32, false, false);
        m_Texture.anisoLevel = 0;
        m_Texture.filterMode = FilterMode.Point;
        m_Texture.wrapMode = TextureWrapMode.Clamp;

        FillTexture
        (
            new Color32(0x00, 0x00, 0x00, 0xFF),
            new Color32(0x80, 0x00, 0x00, 0xFF),
            new Color32(0x00, 0x80, 0x00, 0xFF),
            new Color32(0x80, 0x80, 0x80, 0xFF)
        );


        // Copies the plane's material so that texture and offset changes affect only this cloth.
        m_Material = new Material(m_PlaneTransform.renderer.material);
        m_Material.mainTexture = m_Texture;
        m_PlaneTransform.renderer.material = m_Material;

        ChangeTexturePart(TextureParts.Default);


        // When data already exists, the plane is sized now at 0.01 world units per cloth unit.
        if (m_Data != null)
        {
            m_PlaneTransform.localScale = new Vector3(0.01f * m_Data.Width, 0.01f * m_Data.Height, 1.0f);
        }


        List<Transform> BorderPartsList = new List<Transform>();

        // Looks up the children named after each BorderParts member in enum order and hides them
        // until Select.
        for (int i = 0; i < 4; ++i)
        {
            Transform BorderTransform = m_Transform.Find("Root/" + Enum.GetName(typeof(BorderParts), (BorderParts)i));
            if (BorderTransform != null)
            {
                BorderTransform.renderer.enabled = false;
                BorderPartsList.Add(BorderTransform);
            }
        }

        // The array is kept only if all four were found, so array index equals enum value;
        // otherwise borders are never shown or adjusted.
        m_BorderParts = (BorderPartsList.Count == 4) ? BorderPartsList.ToArray() : null;


        Transform LedModelT = m_Transform.Find("Root/LedModel");
        if (LedModelT != null)
        {
            m_LedModelObject = LedModelT.gameObject;
            // The LED model is a hidden template; LateUpdate clones it for each LED and activates
            // each clone.
            m_LedModelObject.SetActive(false);
        }
        else
        {
            m_LedModelObject = null;
        }

        m_LedsRootTransform = null;
        m_LedTransforms = new SortedDictionary<ushort, SortedDictionary<ushort, Transform>>();

        AdjustBorder();
    }



    /// <summary>
    /// With 64 pixels, PixelsCount is 16. SetPixels32 fills rows from the bottom, so C1 covers rows
    /// 0-3, C2 rows 4-7, C3 rows 8-11 and C4 rows 12-15.
    /// </summary>
    private void FillTexture(Color32 C1, Color32 C2, Color32 C3, Color32 C4)
    {
        C1.a = TextureAlphaLevel;
        C2.a = TextureAlphaLevel;
        C3.a = TextureAlphaLevel;
        C4.a = TextureAlphaLevel;



        int j = 0;
        int PixelsCount = m_Pixels.Length / 4;

        for (int i = PixelsCount; i > 0; --i)
        {
            m_Pixels[j++] = C1;
        }
        for (int i = PixelsCount; i > 0; --i)
        {
            m_Pixels[j++] = C2;
        }
        for (int i = PixelsCount; i > 0; --i)
        {
            m_Pixels[j++] = C3;
        }
        for (int i = PixelsCount; i > 0; --i)
        {
            m_Pixels[j++] = C4;
        }


        m_Texture.SetPixels32(m_Pixels);
        m_Texture.Apply();
    }

    private void Update()
    {

        // Only a selected cloth with a stock link set reacts to drag input.
        if (m_Selected && (LinkedStockLedCloth != null))
        {
            if (Input.GetMouseButtonDown(0))
            {
                // Input.mousePosition has its origin at the bottom left; Screen.height - 1 - y
                // converts it to the top-left origin of GUI areas. A press over a GUI area does
                // not arm the drag.
                if (!GUI_Global.IsOverAnyArea(new Vector2(Input.mousePosition.x, Screen.height - 1 - Input.mousePosition.y)))
                {
                    // Arms the drag, which starts only after the button is held past the camera's
                    // delay. Example: a press at 10.0 s with a 0.3 s delay starts moving at 10.3
                    // s.
                    m_DragStartTimeout = Time.time + StockAndWorkspaceManager.Instance.WorkspaceCamera.LedClothDragStartTimeout;
                    m_DragPositionDelta = new Vector3(float.NaN, float.NaN, float.NaN);
                    return;
                }
            }

            // Releasing the button disarms the drag and drops the grab offset; holding the right
            // button pauses movement without disarming.
            if (Input.GetMouseButtonUp(0))
            {
                m_DragStartTimeout = float.MaxValue;
                m_DragPositionDelta = new Vector3(float.NaN, float.NaN, float.NaN);
            }
            else if (Input.GetMouseButton(0) && !Input.GetMouseButton(1))
            {
                if (Time.time >= m_DragStartTimeout)
                {
                    if (!GUI_Global.IsOverAnyArea(new Vector2(Input.mousePosition.x, Screen.height - 1 - Input.mousePosition.y)))
                    {


                        Camera WorkspaceCamera = StockAndWorkspaceManager.Instance.WorkspaceCamera.camera;

                        if (!GUI_Global.IsAnyModalActive)
                        {
                            if (!GUI_Global.IsOverAnyArea(new Vector2(Input.mousePosition.x, Screen.height - 1 - Input.mousePosition.y)))
                            {
                                if (WorkspaceCamera.enabled)
                                {
                                    Vector3 ViewportPos = WorkspaceCamera.ScreenToViewportPoint(Input.mousePosition);
                                    // Ignores cursor positions outside the workspace camera's
                                    // viewport range of 0 to 1.
                                    if (ViewportPos.x >= 0 && ViewportPos.x <= 1 && ViewportPos.y >= 0 && ViewportPos.y <= 1)
                                    {
                                        Ray Mouse = WorkspaceCamera.ScreenPointToRay(Input.mousePosition);
                                        float T;
                                        if (m_DragPlane.Raycast(Mouse, out T))
                                        {
                                            Vector3 WorldPoint = Mouse.GetPoint(T);
                                            // The first moving frame stores the offset from cloth
                                            // to grab point, so the cloth keeps its place under
                                            // the cursor instead of jumping its centre there; z is
                                            // zeroed so only x and y follow.
                                            if (float.IsNaN(m_DragPositionDelta.x))
                                            {
                                                m_DragPositionDelta = WorldPoint - this.transform.position;
                                                m_DragPositionDelta.z = 0;
                                            }
                                            // Example: with the cloth at (1, 2, 5), a first hit at
                                            // (1.3, 2.1) gives an offset of (0.3, 0.1, 0); a later
                                            // hit at (2.3, 2.6) moves the cloth to (2, 2.5, 5).
                                            WorldPoint.z = this.transform.position.z;
                                            this.transform.position = WorldPoint - m_DragPositionDelta;
                                            ComputeBounds();

                                            // Bounds are refreshed on every moving frame, so the
                                            // workspace bounds include the new position.
                                            StockAndWorkspaceManager.Instance.InitializeWorkspaceBounds();
                                            StockAndWorkspaceManager.Instance.ComputeWorkspaceBounds();

                                        }
                                    }
                                }
                            }
                        }
                    }


                }
            }





        }


    }


    /// <summary>
    /// Subscribes to colour-mapping changes only when a stock link is set; each call adds one more
    /// handler, so it pairs with one OnPullOutWorkspace call.
    /// </summary>
    public void OnPlaceInWorkspace()
    {
        if (m_Data != null && m_InStockLedCloth != null)
        {
            m_PreviousData = m_Data;
            m_Data.OnColorMappingPatternChanged += Data_OnColorMappingPatternChanged;



        }
    }

    /// <summary>
    /// Removes the handler only while the stock link is still set, so it must run before that link
    /// changes.
    /// </summary>
    public void OnPullOutWorkspace()
    {
        if (m_Data != null && m_InStockLedCloth != null)
        {
            m_Data.OnColorMappingPatternChanged -= Data_OnColorMappingPatternChanged;
        }
    }


    private void LateUpdate()
    {
        if (m_Data != null)
        {
            // A stock-only cloth moves its subscription whenever its data object changes;
            // m_PreviousData keeps this from repeating every frame.
            if ((m_Data != m_PreviousData) && IsOnlyInStock)
            {
                if (m_PreviousData != null) m_PreviousData.OnColorMappingPatternChanged -= Data_OnColorMappingPatternChanged;
                m_PreviousData = m_Data;
                m_Data.OnColorMappingPatternChanged += Data_OnColorMappingPatternChanged;
            }





            // Rebuild: this clears the grid and destroys the previous LED root with everything
            // under it, then recreates every LED.
            if (m_ConfigurationUpdated)
            {
                m_ConfigurationUpdated = false;


                m_Description = m_Data.Description;

                m_LedTransforms.Clear();

                if (m_LedsRootTransform != null)
                {
                    UnityEngine.Object.Destroy(m_LedsRootTransform.gameObject);
                }


                m_LedsRootTransform = new GameObject("Leds").transform;
                m_LedsRootTransform.parent = m_LedModelObject.transform.parent;
                // The LED root sits at the plane's top-left corner. For Width 40 and Height 20 it
                // is at (-0.2, 0.1), and the plane is 0.4 by 0.2.
                m_LedsRootTransform.localPosition = new Vector3(-0.005f * m_Data.Width, +0.005f * m_Data.Height, 0.0f);
                m_LedsRootTransform.localRotation = Quaternion.identity;
                m_LedsRootTransform.localScale = Vector3.one;




                foreach (SLCL.LedClothSegment Seg in m_Data.All)
                {
                    foreach (SLCL.Led LedD in Seg.All)
                    {
                        SortedDictionary<ushort, Transform> Row;
                        // Groups LEDs by X, then by Y; a second LED at an already used (X, Y) gets
                        // no object of its own.
                        if (!m_LedTransforms.TryGetValue(LedD.X, out Row))
                        {
                            Row = new SortedDictionary<ushort, Transform>();
                            m_LedTransforms.Add(LedD.X, Row);
                        }

                        if (!Row.ContainsKey(LedD.Y))
                        {
                            Transform LedModelInstance = (UnityEngine.Object.Instantiate(m_LedModelObject) as GameObject).transform;
                            LedModelInstance.parent = m_LedsRootTransform;
                            LedModelInstance.name = String.Format("Led #{0} at ({1} ; {2})", LedD.LogicalAddress, LedD.X, LedD.Y);
                            // X grows to the right and Y grows downward at 0.01 per unit, so LED
                            // (10, 5) sits at (0.1, -0.05) from the corner.
                            LedModelInstance.localPosition = new Vector3(0.01f * LedD.X, -0.01f * LedD.Y, 0.0f);

                            // Each clone carries a Led component holding its data record.
                            LedModelInstance.gameObject.AddComponent<Led>().Initialize(LedD);
                            LedModelInstance.gameObject.SetActive(true);

                            Row.Add(LedD.Y, LedModelInstance);

                        }

                    }
                }

                m_Transform.name = String.Format("Led Cloth {0}", m_Data.ClothKey);
                m_PlaneTransform.localScale = new Vector3(0.01f * m_Data.Width, 0.01f * m_Data.Height, 1.0f);



                if (m_InformationsText != null)
                {
                    m_InformationsText.text = String.Format("{0} ; Size : ({1} x {2})", m_Data.ClothKey, m_Data.Width, m_Data.Height);
                }


                AdjustBorder();


                // Forces the rotation block below to run this frame, because the caption position
                // and bounds depend on the new size.
                m_CurrentRotationAngle = float.MaxValue;

                // Applies the colours at once instead of waiting for the data's change event.
                Data_OnColorMappingPatternChanged(null, null);



            }



            // Runs every frame but acts only when the angle changed or a rebuild forced it.
            float NewRotation = (float)m_Data.RotationAngle;

            if (NewRotation != m_CurrentRotationAngle)
            {
                m_CurrentRotationAngle = NewRotation;

                Vector3 EulerAngles = m_PlaneTransform.parent.localEulerAngles;
                // The parent turns by 360 minus the angle, i.e. clockwise; an angle of 90 sets z
                // to 270.
                EulerAngles.z = 360 - m_CurrentRotationAngle;
                m_PlaneTransform.parent.localEulerAngles = EulerAngles;

                float W = 0.01f * m_Data.Width;
                float H = 0.01f * m_Data.Height;


                // Corners at twice the plane's half extents; halving MinY below gives the lowest
                // point of the rotated plane.
                Vector3[] Points = new Vector3[]
				{
					new Vector3(-W, -H, 0),
					new Vector3(-W,  H, 0),
					new Vector3( W,  H, 0),
					new Vector3( W, -H, 0)
				};


                float MinY = float.MaxValue;

                foreach (Vector3 P in Points)
                {
                    Vector3 RotatedP = Quaternion.AngleAxis(m_CurrentRotationAngle, Vector3.forward) * P;

                    if (RotatedP.y < MinY)
                    {
                        MinY = RotatedP.y;
                    }
                }

                if (m_InformationsText != null)
                {
                    // The caption sits 0.01 below that lowest point. With W 0.4 and H 0.2, angle 0
                    // gives MinY -0.2 and y -0.11, and angle 90 gives MinY -0.4 and y -0.21.
                    m_InformationsText.transform.localPosition = new Vector3(0.0f, 0.5f * MinY - 0.01f, 0.0f);
                }

                ComputeBounds();

                // When a stock link is set, the workspace bounds and camera framing are refreshed
                // for the new extent.
                if (LinkedStockLedCloth != null)
                {
                    StockAndWorkspaceManager.Instance.InitializeWorkspaceBounds();
                    StockAndWorkspaceManager.Instance.ComputeWorkspaceBounds();

                    StockAndWorkspaceManager.Instance.CenterAndZoomWorkspaceCamera();
                }

            }


        }
    }

    /// <summary>
    /// Gives each LED one material by colour type: from the workspace configuration when a stock
    /// link is set, otherwise from the stock configuration. LEDs with no object in the grid, and
    /// unlisted types, keep their current material. When two LEDs share coordinates, the later one
    /// decides. The arguments are unused, so LateUpdate passes nulls.
    /// </summary>
    private void Data_OnColorMappingPatternChanged(System.Object sender, EventArgs e)
    {
        // With no stock link, this cloth itself is coloured as a stock cloth.
        bool IsInStock = (m_InStockLedCloth == null);


        foreach (SLCL.LedClothSegment Seg in m_Data.All)
        {
            foreach (SLCL.Led LedD in Seg.All)
            {
                SortedDictionary<ushort, Transform> Row;
                Transform LedModel;

                if (m_LedTransforms.TryGetValue(LedD.X, out Row) && Row.TryGetValue(LedD.Y, out LedModel))
                {
                    if (IsInStock)
                    {
                        switch (LedD.ColorType)
                        {
                            case SLCL.ColorTypes.Uniform:
                                LedModel.renderer.material = StockAndWorkspaceManager.Instance.StockColorConfiguration.LedMaterial_UPC;
                                break;
                            case SLCL.ColorTypes.BackgroundInBorderPattern:
                                LedModel.renderer.material = StockAndWorkspaceManager.Instance.StockColorConfiguration.LedMaterial_BPBaC;
                                break;
                            case SLCL.ColorTypes.BorderInBorderPattern:
                                LedModel.renderer.material = StockAndWorkspaceManager.Instance.StockColorConfiguration.LedMaterial_BPBoC;
                                break;
                            case SLCL.ColorTypes.PrimaryInHalfPattern:
                                LedModel.renderer.material = StockAndWorkspaceManager.Instance.StockColorConfiguration.LedMaterial_HPPC;
                                break;
                            case SLCL.ColorTypes.SecundaryInHalfPattern:
                                LedModel.renderer.material = StockAndWorkspaceManager.Instance.StockColorConfiguration.LedMaterial_HPSC;
                                break;

                        }
                    }
                    else
                    {
                        switch (LedD.ColorType)
                        {
                            case SLCL.ColorTypes.Uniform:
                                LedModel.renderer.material = StockAndWorkspaceManager.Instance.WorkspaceColorConfiguration.LedMaterial_UPC;
                                break;
                            case SLCL.ColorTypes.BackgroundInBorderPattern:
                                LedModel.renderer.material = StockAndWorkspaceManager.Instance.WorkspaceColorConfiguration.LedMaterial_BPBaC;
                                break;
                            case SLCL.ColorTypes.BorderInBorderPattern:
                                LedModel.renderer.material = StockAndWorkspaceManager.Instance.WorkspaceColorConfiguration.LedMaterial_BPBoC;
                                break;
                            case SLCL.ColorTypes.PrimaryInHalfPattern:
                                LedModel.renderer.material = StockAndWorkspaceManager.Instance.WorkspaceColorConfiguration.LedMaterial_HPPC;
                                break;
                            case SLCL.ColorTypes.SecundaryInHalfPattern:
                                LedModel.renderer.material = StockAndWorkspaceManager.Instance.WorkspaceColorConfiguration.LedMaterial_HPSC;
                                break;

                        }
                    }
                }
            }
        }
    }


    /// <summary>
    /// Example with W 0.4, H 0.2 and thickness 0.02: top and bottom are 0.44 by 0.02 at y ±0.11,
    /// and left and right are 0.02 by 0.2 at x ±0.21, so the horizontal bars span the corners.
    /// </summary>
    private void AdjustBorder()
    {
        if (m_Data == null || m_BorderParts == null)
        {
            return;
        }


        float W = 0.01f * m_Data.Width;
        float H = 0.01f * m_Data.Height;

        m_BorderParts[(int)BorderParts.BorderTop].localScale = new Vector3(W + 2 * BorderThickness, BorderThickness, BorderThickness);
        m_BorderParts[(int)BorderParts.BorderBottom].localScale = m_BorderParts[(int)BorderParts.BorderTop].localScale;

        m_BorderParts[(int)BorderParts.BorderLeft].localScale = new Vector3(BorderThickness, H, BorderThickness);
        m_BorderParts[(int)BorderParts.BorderRight].localScale = m_BorderParts[(int)BorderParts.BorderLeft].localScale;



        m_BorderParts[(int)BorderParts.BorderTop].localPosition = new Vector3(0.0f, +(0.5f * (H + BorderThickness)), 0.0f);
        m_BorderParts[(int)BorderParts.BorderBottom].localPosition = new Vector3(0.0f, -(0.5f * (H + BorderThickness)), 0.0f);
        m_BorderParts[(int)BorderParts.BorderLeft].localPosition = new Vector3(-(0.5f * (W + BorderThickness)), 0.0f, 0.0f);
        m_BorderParts[(int)BorderParts.BorderRight].localPosition = new Vector3(+(0.5f * (W + BorderThickness)), 0.0f, 0.0f);
    }

    /// <summary>
    /// Uses the plane renderer's world-space bounds, so it must follow any move or rotation; Update
    /// and LateUpdate call it after each.
    /// </summary>
    public void ComputeBounds()
    {
        m_Bounds = this.m_PlaneTransform.renderer.bounds;
    }

    #endregion

    #region Workspace / Stock Object Linkage
    private LedCloth m_InWorkspaceLedCloth = null;
    private LedCloth m_InStockLedCloth = null;
    #endregion

}
