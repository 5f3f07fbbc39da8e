using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using System.Text;

// Manager class that handles the stock and workspace views
public partial class StockAndWorkspaceManager : MonoBehaviour {
	// Enumeration to specify directions
	public enum Directions {						
		/// <summary>
		/// Direction passed to MoveLedCloth; Down and Left negate the distance.
		/// </summary>
		Down,				// Down
		Up,					// Up
		Right,				// Right
		Left				// Left
	}
	
	
	// Enumeration to specify the different selection patterns
	public enum SelectionPatterns {									
		BorderPattern,				// One color for the border of the LED cloth, another one for the background
		HalfPattern,				// Two colors split by a horizontal axis
		BorderAndHalfPattern		// One color for the border, one for the upper half, one for the lower half
	}
	
	
	// Class representing the patterns needed to show the selected cloth
	[Serializable]
	public class ColorConfiguration {
		// Variables storing colors for uniform pattern
		private Boolean m_MaterialsAreInitialized = false;
		public Color UniformColor = new Color(0f, 0f ,.1f);
		private Color m_UniformColor;
		
		
		// Variables storing colors for border pattern
		public Color BackgroundColorForBorderPattern = new Color(0f, .1f, 0f);
		private Color m_BackgroundColorForBorderPattern;
		public Color BorderColorForBorderPattern = new Color(.2f, 0f, 0f);
		private Color m_BorderColorForBorderPattern;

		// Variables storing colors for half pattern
		public Color PrimaryColorForHalfPattern = new Color(.2f, 0f, 0f);
		private Color m_PrimaryColorForHalfPattern;
		public Color SecundaryColorForHalfPattern = new Color(0f, .2f, 0f);
		private Color m_SecundaryColorForHalfPattern;
		
		
		// Expose border material and LED material
		public Material BorderMaterial;
		public Material LedMaterial_UPC; // Uniform pattern
		public Material LedMaterial_BPBaC; // Border pattern background
		public Material LedMaterial_BPBoC; // Border pattern border
		public Material LedMaterial_HPPC; // Half pattern color
		public Material LedMaterial_HPSC; // Half pattern color
		
		
		// Events that are raised when a color configuration is changed
		public event EventHandler OnUpdateAllLedClothes;
		public event EventHandler OnUpdateSelectedCloth;
		
		
		// Method that initializes the color configuration
		public void Initialize() {
			this.Update(true);
		}
		
		// Method that updates the cloth due to the color changes
		public void Update() {
			// The update stays forced until the uniform material has been written once, because
			// m_MaterialsAreInitialized is only set when LedMaterial_UPC and the colour picker are
			// both available.
			this.Update(!m_MaterialsAreInitialized);
		}
		
		/// <summary>
		/// A colour only counts as changed when it differs from its cached copy, unless ForceUpdate
		/// is set. Each material is written only while it and MainInterface.Instance.ColorPicker
		/// exist; otherwise the cache is still refreshed, so the material keeps its old colour
		/// until the next forced update.
		/// </summary>
		private void Update(Boolean ForceUpdate) {
			Boolean UniformColorIsDirty = false;
			Boolean PatternColorIsDirty = false;
			
			if(ForceUpdate || !UniformColor.Equals(m_UniformColor)) {
				m_UniformColor = UniformColor;
				if(LedMaterial_UPC != null && MainInterface.Instance != null && MainInterface.Instance.ColorPicker != null) {
					m_MaterialsAreInitialized = true;
					LedMaterial_UPC.color = MainInterface.Instance.ColorPicker.GetHueFor( m_UniformColor );
				}
				UniformColorIsDirty = true;
			}
			
			if(ForceUpdate || !BackgroundColorForBorderPattern.Equals(m_BackgroundColorForBorderPattern)) {
				m_BackgroundColorForBorderPattern = BackgroundColorForBorderPattern;
				if(LedMaterial_BPBaC != null && MainInterface.Instance != null && MainInterface.Instance.ColorPicker != null) {
					LedMaterial_BPBaC.color = MainInterface.Instance.ColorPicker.GetHueFor( m_BackgroundColorForBorderPattern );
				}
				PatternColorIsDirty = true;
			}
			
			if(ForceUpdate || !BorderColorForBorderPattern.Equals(m_BorderColorForBorderPattern)) {
				m_BorderColorForBorderPattern = BorderColorForBorderPattern;
				if(LedMaterial_BPBoC != null && MainInterface.Instance != null && MainInterface.Instance.ColorPicker != null) {
					LedMaterial_BPBoC.color = MainInterface.Instance.ColorPicker.GetHueFor( m_BorderColorForBorderPattern );
				}
				PatternColorIsDirty = true;
				
				// The border material follows the border colour of the border pattern, not a
				// colour of its own.
				if(BorderMaterial != null && MainInterface.Instance != null && MainInterface.Instance.ColorPicker != null) {
					BorderMaterial.color = MainInterface.Instance.ColorPicker.GetHueFor( m_BorderColorForBorderPattern );
				}
			}

			if(ForceUpdate || !PrimaryColorForHalfPattern.Equals(m_PrimaryColorForHalfPattern)) {
				m_PrimaryColorForHalfPattern = PrimaryColorForHalfPattern;
				if(LedMaterial_HPPC != null && MainInterface.Instance != null && MainInterface.Instance.ColorPicker != null) {
					LedMaterial_HPPC.color = MainInterface.Instance.ColorPicker.GetHueFor( m_PrimaryColorForHalfPattern );
				}
				PatternColorIsDirty = true;
			}
			
			if(ForceUpdate || !SecundaryColorForHalfPattern.Equals(m_SecundaryColorForHalfPattern)) {
				m_SecundaryColorForHalfPattern = SecundaryColorForHalfPattern;
				if(LedMaterial_HPSC != null && MainInterface.Instance != null && MainInterface.Instance.ColorPicker != null) {
					LedMaterial_HPSC.color = MainInterface.Instance.ColorPicker.GetHueFor( m_SecundaryColorForHalfPattern );
				}
				PatternColorIsDirty = true;
			}
			
			// A uniform colour change affects every unselected cloth, so it queues all clothes. It
			// takes precedence over a pattern change, which only queues the selected cloth; one
			// event is raised per update at most.
			if(UniformColorIsDirty) {
				if(OnUpdateAllLedClothes != null) {
					OnUpdateAllLedClothes(this, null);
				}
			}
			else if(PatternColorIsDirty) {
				if(OnUpdateSelectedCloth != null) {
					OnUpdateSelectedCloth(this, null);
				}
			}
		}
	}
	
	
	// Color configurations for stock and workspace
	public ColorConfiguration StockColorConfiguration = new ColorConfiguration();
	public ColorConfiguration WorkspaceColorConfiguration = new ColorConfiguration();
	
	
	// Expose both camera controllers (stock and workspace)
	public CameraController StockCamera;
	public CameraController WorkspaceCamera;
	
	
	// Expose the LED cloth prefab
	public LedCloth LedClothPrefab;
	
	
	// Dictionary storing the all LED cloth game objects
	private	SortedDictionary<Int32, LedCloth>	m_LedClothObjects;
	
	private LedCloth m_SelectedLedCloth;
	/// <summary>
	/// Keys are signed by view: a stock cloth is stored under +Id and its workspace copy under -Id,
	/// so both can live in one dictionary and a sign test tells the views apart. This field holds
	/// the Id of the cloth that was selected before the current one, or -1 when there is none.
	/// </summary>
	private Int32 m_LastSelectedLedClothKey = -1; // Note that the key of a LED cloth is -(cloth ID) if it is in the workspace, (cloth ID) if it is in the stock.
	private SelectionPatterns m_SelectionPattern = SelectionPatterns.BorderAndHalfPattern;
	private List<LedCloth> m_LedClothesToUpdate = new List<LedCloth>();
	private List<LedCloth> m_LedClothesToUnselect = new List<LedCloth>();
	public event EventHandler OnSelectionChange;
	
	private Boolean m_MustCenterAndZoomStockCamera, m_MustCenterAndZoomWorkspaceCamera;
	
	private Bounds m_StockBounds, m_WorkspaceBounds;	
	
	
	// Member to hold the only instance of this class (singleton pattern)
	private static StockAndWorkspaceManager s_Instance = null;
	
	// Accessor to the member that holds the only instance of this class (singleton pattern)
	public static StockAndWorkspaceManager Instance {
		get {
			return s_Instance;
		}
	}
	
	public SelectionPatterns SelectionPattern { 
		get { 
			return m_SelectionPattern;
		}
		set { 
			m_SelectionPattern = value;
			// The selected cloth is queued so that LateUpdate repaints it with the new pattern on
			// the next frame.
			if(m_SelectedLedCloth != null && !m_LedClothesToUpdate.Contains(m_SelectedLedCloth)) {
				m_LedClothesToUpdate.Add(m_SelectedLedCloth);
			}
		}
	}
	
	public Int32 LedClothesCount {
		get {
			// Stock clothes have positive keys, so this counts clothes in the stock view.
			return m_LedClothObjects.Where(Item => Item.Key > 0).Count();
		}
	}
	
	public Int32 LedClothesCountInWorkspace {
		get {
			// Workspace copies have negative keys.
			return m_LedClothObjects.Where(Item => Item.Key < 0).Count();
		}
	}
	
	public Bounds StockBounds { 
		get { 
			return m_StockBounds;
		}
	}
	
	public Bounds WorkspaceBounds { 
		get { 
			return m_WorkspaceBounds;
		}
	}
	
	public Boolean IsThereSelectedLedCloth { 
		get { 
			return m_SelectedLedCloth != null;
		}
	}

	public LedCloth SelectedLedCloth { 
		get { 
			return m_SelectedLedCloth;
		}
	}
	
	
	// Method to place given LED cloth onto workspace
	// Returns true if the operation has been performed with success.
	public Boolean PlaceLedCloth( LedCloth LedClothObject ) {
		// A stock cloth can have only one workspace copy.
		if(LedClothObject == null || LedClothObject.IsAlsoInWorkspace) {
			return false;
		}
		
		// Create the new LED cloth instance
		LedCloth NewLedClothObject = 
			(Instantiate(LedClothPrefab.gameObject, Vector3.zero, Quaternion.identity) as GameObject
			).GetComponent<LedCloth>();
		NewLedClothObject.transform.parent = transform;
		NewLedClothObject.Data = LedClothObject.Data;
		LedClothObject.ChangeTexturePart( LedCloth.TextureParts.Unavailable );
		
		// Change its parent
		NewLedClothObject.transform.parent = LedClothObject.transform.parent;
		
		// Configure the object
		NewLedClothObject.Data = LedClothObject.Data;
		NewLedClothObject.ChangeLayer("Workspace");
		NewLedClothObject.ShowInformations( false );
		NewLedClothObject.ChangeTexturePart( LedCloth.TextureParts.Default );
		NewLedClothObject.LinkToStock( LedClothObject );
		LedClothObject.LinkToWorkspace( NewLedClothObject );
		
		// Add to list
		m_LedClothObjects.Add( -LedClothObject.Data.ClothKey.Id, NewLedClothObject );
		
		// Place it, taking into account last selected item
		Boolean PlaceAtRightOfLast = false;
		Vector3 NewPosition = NewLedClothObject.transform.position;
		LedCloth LastSelectedLedClothObject;
		// m_LastSelectedLedClothKey holds a stock Id, so negating it looks up the workspace copy
		// of the previously selected cloth. -1 means no previous selection and is not looked up.
		if(m_LastSelectedLedClothKey > 0 && m_LedClothObjects.TryGetValue( -m_LastSelectedLedClothKey, out LastSelectedLedClothObject )) {
			PlaceAtRightOfLast = true;
			NewPosition.x = LastSelectedLedClothObject.Bounds.max.x;
			NewPosition.y = LastSelectedLedClothObject.Bounds.max.y;
		}
		else {
			NewPosition = NewLedClothObject.transform.position;
			// Otherwise the anchor is the cloth with the lowest top edge (smallest Bounds.max.y).
			// Among clothes that tie on that edge, the one with the largest right edge wins. The
			// new cloth itself is excluded.
			NewPosition.y = Single.PositiveInfinity;
			
			// Find cloth with most little y max
			List<LedCloth> CurrentLedClothObjects = m_LedClothObjects.Where(Item => 
				Item.Key < 0 && -Item.Key != LedClothObject.Data.ClothKey.Id
				).Select(Item => Item.Value).ToList();
			NewPosition.x = Single.NegativeInfinity;
			foreach(LedCloth LedClothObjectToLookForMaximumCorner in CurrentLedClothObjects) {
				Single LedClothYMax = LedClothObjectToLookForMaximumCorner.Bounds.max.y;
				if(LedClothYMax <= NewPosition.y) {
					if(LedClothYMax < NewPosition.y) {
						NewPosition.y = LedClothYMax;
						NewPosition.x = Single.NegativeInfinity;
					}
					Single LedClothXMax = LedClothObjectToLookForMaximumCorner.Bounds.max.x;
					if(LedClothXMax > NewPosition.x) {
						NewPosition.x = LedClothXMax;
						PlaceAtRightOfLast = true;
					}
				}
			}
		}
		
		// Call event
		NewLedClothObject.OnPlaceInWorkspace();
		
		// Set new position
		if(PlaceAtRightOfLast) {
			// The anchor corner is offset by half the stock cloth's width to the right and half
			// its height downward. When the workspace holds no other cloth, the prefab position is
			// kept unchanged.
			NewLedClothObject.transform.position = NewPosition + .5f * new Vector3( NewLedClothObject.LinkedStockLedCloth.Bounds.size.x, - NewLedClothObject.LinkedStockLedCloth.Bounds.size.y, 0f );
		}
		
		// Compute new bounds
		NewLedClothObject.ComputeBounds();
		
		// Select it
		LedClothObject.Select();
		// Both the stock original and the workspace copy are marked selected.
		NewLedClothObject.Select();
		InitializeWorkspaceBounds(); // Workspace dirty: Initialize
		CenterAndZoomWorkspaceCamera();
	
		return true;
	}
	
	// Method to adjust position of LED cloth to avoid placing it in an existing LED cloth
	// Returns true if the operation has been performed with success.
	public Boolean AdjustPosition( LedCloth LedClothObject ) {
		// Checks if the LED cloth is in workspace
		if(LedClothObject == null || !LedClothObject.IsAlsoInWorkspace || LedClothesCountInWorkspace < 2) {
			return false;
		}
		
		// Recover the LED cloth in workspace
		if(LedClothObject.LinkedWorkspaceLedCloth != null) {
			// Callers may pass either the stock or the workspace instance; work continues on the
			// workspace copy.
			LedClothObject = LedClothObject.LinkedWorkspaceLedCloth;
		}

		// Find clothes in workspace
		List<LedCloth> CurrentLedClothObjects = m_LedClothObjects.Where(Item => 
				Item.Key < 0 && -Item.Key != LedClothObject.Data.ClothKey.Id
				).Select(Item => Item.Value).ToList();
		
		// Get the bounds of moved cloth
		Single MovedBoundsXMin = LedClothObject.Bounds.min.x;
		Single MovedBoundsYMin = LedClothObject.Bounds.min.y;
		Single MovedBoundsXMax = LedClothObject.Bounds.max.x;
		Single MovedBoundsYMax = LedClothObject.Bounds.max.y;
		
		// Prepare computation
		Single BestDistanceFound = Single.PositiveInfinity;
		Vector2 BestDistanceFoundVector = Vector2.zero;
		
		// { Iterate through all other clothes in workspace }
		foreach(LedCloth LedClothObjectInWorkspace in CurrentLedClothObjects) {
			// Get the bounds of mobile cloth
			Single MobileBoundsXMin = LedClothObjectInWorkspace.Bounds.min.x;
			Single MobileBoundsYMin = LedClothObjectInWorkspace.Bounds.min.y;
			Single MobileBoundsXMax = LedClothObjectInWorkspace.Bounds.max.x;
			Single MobileBoundsYMax = LedClothObjectInWorkspace.Bounds.max.y;
			
			// Compute the 8 possible distances between two corners (moved and mobile)
			Vector2[] MappingsBetweenCorners = new Vector2[]
			{
				new Vector2(MobileBoundsXMax - MovedBoundsXMin, MobileBoundsYMin - MovedBoundsYMin),
				new Vector2(MobileBoundsXMax - MovedBoundsXMin, MobileBoundsYMax - MovedBoundsYMax),
				new Vector2(MobileBoundsXMin - MovedBoundsXMax, MobileBoundsYMin - MovedBoundsYMin),
				new Vector2(MobileBoundsXMin - MovedBoundsXMax, MobileBoundsYMax - MovedBoundsYMax),
				new Vector2(MobileBoundsXMin - MovedBoundsXMin, MobileBoundsYMax - MovedBoundsYMin),
				new Vector2(MobileBoundsXMax - MovedBoundsXMax, MobileBoundsYMax - MovedBoundsYMin),
				new Vector2(MobileBoundsXMin - MovedBoundsXMin, MobileBoundsYMin - MovedBoundsYMax),
				new Vector2(MobileBoundsXMax - MovedBoundsXMax, MobileBoundsYMin - MovedBoundsYMax)	
			};
			
			// Find the best found mapping
			foreach(Vector2 CurrentMappingBetweenCorners in MappingsBetweenCorners) {
				Single CurrentDistance = CurrentMappingBetweenCorners.magnitude;
				// The shortest translation over all other clothes wins; ties keep the first one
				// found.
				if(CurrentDistance < BestDistanceFound) {
					BestDistanceFound = CurrentDistance;
					BestDistanceFoundVector = CurrentMappingBetweenCorners;
				}
			}
		}
		
		// If better distance is larger or equal to diagonal of cloth, exit
		if(BestDistanceFound >= LedClothObject.Bounds.size.magnitude) {
			return false;
		}
		
		// Else, adjust position and recompute bounds
		LedClothObject.transform.position += new Vector3( BestDistanceFoundVector.x, BestDistanceFoundVector.y, 0f );
		LedClothObject.ComputeBounds();
		InitializeWorkspaceBounds(); // Workspace dirty: Initialize
		CenterAndZoomWorkspaceCamera();

		return true;
	}
	
	
	// Method to pull out given LED cloth from workspace
	// Returns true if the operation has been performed with success.
	public Boolean PullLedCloth( LedCloth LedClothObject ) {
		if(LedClothObject == null || !LedClothObject.IsAlsoInWorkspace) {
			return false;
		}
		
		// Recover the LED cloth in stock
		if(LedClothObject.LinkedStockLedCloth != null) {
			LedClothObject = LedClothObject.LinkedStockLedCloth;
		}
		LedCloth LedClothObjectInWorkspace = LedClothObject.LinkedWorkspaceLedCloth;
		
		// If there is no opposite LED cloth, exit
		if(LedClothObjectInWorkspace == null) {
			return false;
		}
		
		// Unlink cloths
		LedClothObject.LinkedWorkspaceLedCloth.OnPullOutWorkspace();
		LedClothObject.LinkToWorkspace(null);
		
		// Set back up the color
		LedClothObject.ChangeTexturePart( LedCloth.TextureParts.Default );
		
		// Select it
		LedClothObject.Select();
		
		// Remove the LED cloth in workspace
		m_LedClothObjects.Remove( -LedClothObjectInWorkspace.Data.ClothKey.Id );
		// Unity defers Destroy to the end of the frame; the dictionary entry is already removed,
		// so later loops in this frame skip it.
		Destroy( LedClothObjectInWorkspace.gameObject );
		
		InitializeWorkspaceBounds(); // Workspace dirty: Initialize
		CenterAndZoomWorkspaceCamera();
		
		return true;
	}
	
	// Method to move LED cloth in given direction
	// Returns true if the operation has been performed with success.
	public Boolean MoveLedCloth( LedCloth LedClothObject, Directions Direction, Single Distance ) {
		// Checks if the LED cloth is in workspace
		if(LedClothObject == null || !LedClothObject.IsAlsoInWorkspace || LedClothesCountInWorkspace < 2) {
			return false;
		}
		
		// Recover the LED cloth in workspace
		if(LedClothObject.LinkedWorkspaceLedCloth != null) {
			LedClothObject = LedClothObject.LinkedWorkspaceLedCloth;
		}
		
		// Adjust position to right or left
		if(Direction == Directions.Right || Direction == Directions.Left) {
			// If left, take negative
			if(Direction == Directions.Left) {
				// Right and Up are positive in world coordinates.
				Distance = -Distance;
			}
			Vector3 NewPosition = LedClothObject.transform.position;
			NewPosition.x += Distance;
			LedClothObject.transform.position = NewPosition;	
		}
		// Else, adjust position up or down
		else {
			// If down, take negative
			if(Direction == Directions.Down) {
				Distance = -Distance;
			}
			
			Vector3 NewPosition = LedClothObject.transform.position;
			NewPosition.y += Distance;
			LedClothObject.transform.position = NewPosition;
		}
		
		// Compute new bounds
		LedClothObject.ComputeBounds();
		InitializeWorkspaceBounds(); // Workspace dirty: Initialize
		CenterAndZoomWorkspaceCamera();
		
		return true;
	}
	
	// Unselect all LED clothes
	public void UnselectLedClothes() {
		foreach(LedCloth LedClothObject in m_LedClothObjects.Values)
		{
			if(LedClothObject.Selected) {
				LedClothObject.Unselect();
			}
		}
		m_SelectedLedCloth = null;
		// Resetting to -1 makes the next placement use the lowest-edge search instead of the
		// previous selection.
		m_LastSelectedLedClothKey = -1;
	}
	
	// Select the given LED cloth
	// Returns true if the operation has been performed with success.
	public Boolean SelectLedCloth( LedCloth LedClothToSelect ) {
		// Exit if cloth is null
		if(LedClothToSelect == null) {
			return false;
		}
		
		// Memorize selected key
		Int32 SelectedKey = (m_SelectedLedCloth != null? m_SelectedLedCloth.Data.ClothKey.Id: -1);
		
		// Exit if there is already selected cloth
		foreach(LedCloth LedClothObject in m_LedClothObjects.Values)
		{
			// If the cloth or its linked counterpart is already selected, nothing changes and
			// false is returned, so the last-selected key is not overwritten.
			if(LedClothObject.Selected) {
				if(LedClothObject == LedClothToSelect 
   					|| LedClothObject.LinkedStockLedCloth == LedClothToSelect
					|| LedClothObject.LinkedWorkspaceLedCloth == LedClothToSelect) {
					return false;
				}
			}
		}
		
		// Unselect all clothes
		foreach(LedCloth LedClothObject in m_LedClothObjects.Values)
		{
			if(LedClothObject.Selected) {
				LedClothObject.Unselect();
			}
			
			// Both the stock and the workspace instance of the chosen cloth are selected together.
			if(LedClothObject == LedClothToSelect 
				|| LedClothObject.LinkedStockLedCloth == LedClothToSelect
				|| LedClothObject.LinkedWorkspaceLedCloth == LedClothToSelect) {
				LedClothObject.Select();
			}
		}
		
		// The stored selection is always the stock instance when one is linked.
		m_SelectedLedCloth = (LedClothToSelect.LinkedStockLedCloth != null? LedClothToSelect.LinkedStockLedCloth: LedClothToSelect);
		m_LastSelectedLedClothKey = SelectedKey;
		
		return true;
	}
	
	// Method to retry a new discovery
	public void RequestNewDiscovery() {
		// Clean object
		foreach(LedCloth LedClothObject in m_LedClothObjects.Values) {
			Destroy(LedClothObject.gameObject);
		}
		
		// The update buffers are cleared along with the dictionary so LateUpdate never iterates
		// clothes that are being destroyed.
		m_LedClothesToUnselect.Clear ();
		m_LedClothesToUpdate.Clear ();
	
		m_LedClothObjects.Clear();
		m_SelectedLedCloth = null;
		m_LastSelectedLedClothKey = -1;
		m_MustCenterAndZoomStockCamera = false;
		m_MustCenterAndZoomWorkspaceCamera = false;
		
		// Try to discover
		SLCLU.TryAnotherDiscovery();		
	}

	/// <summary>
	/// Only the first instance becomes the singleton; any later one destroys its own game object.
	/// The dictionary is created here, so every member that reads m_LedClothObjects depends on
	/// Awake having run first.
	/// </summary>
	void Awake () {
		// Place only one instance of stock and workspace manager
		if(s_Instance == null) {	
			// Store singleton instance
			s_Instance = this;			
			
			// Initialize dictionnary
			m_LedClothObjects = new SortedDictionary<Int32, LedCloth>();
			
			// Initialize the color configuration
			StockColorConfiguration.Initialize();
			WorkspaceColorConfiguration.Initialize();
			
			// Initialize update buffer
			m_LedClothesToUpdate.Clear();
			m_LedClothesToUnselect.Clear();
			// A uniform change repaints every cloth; a pattern change repaints only the current
			// selection.
			foreach(ColorConfiguration Configuration in new ColorConfiguration[] { StockColorConfiguration, WorkspaceColorConfiguration }) {
				Configuration.OnUpdateAllLedClothes += delegate(object sender, EventArgs e) {
					m_LedClothesToUpdate.Clear();
					m_LedClothesToUpdate.AddRange(m_LedClothObjects.Values);
				};
				
				Configuration.OnUpdateSelectedCloth += delegate(object sender, EventArgs e) {
					if(m_SelectedLedCloth != null) {
						if(!m_LedClothesToUpdate.Contains(m_SelectedLedCloth)) {
							m_LedClothesToUpdate.Add(m_SelectedLedCloth);
						}
					}
				};
			}
			
			// Listen for a clothes availability
			SLCLU.OnClothesAvailability += OnClothesAvailability;
			
			// Set the position of inner cameras
			InitializeBounds();
			
			m_MustCenterAndZoomStockCamera = false;
			m_MustCenterAndZoomWorkspaceCamera = false;
		}
		// Else destroy
		else {
			Destroy( gameObject );
		}
	}

	// Called before the first frame
	void Start () {
		// Initialize the color configuration
		StockColorConfiguration.Initialize();
		// This runs a second forced update once other objects have completed Awake, because
		// colours can only reach the materials when MainInterface.Instance.ColorPicker exists.
		WorkspaceColorConfiguration.Initialize();
	}
	
	// Called when the manager is destroyed
	void OnDestroy () {
		// Only the registered instance clears the singleton and stops listening for clothes
		// availability, so a destroyed duplicate does not unset it.
		if(this == s_Instance)
		{
			s_Instance = null;
			SLCLU.OnClothesAvailability -= OnClothesAvailability;
		}
	}
		
	// Called just after update method
	void LateUpdate() {
		// Update frustrum
		if(m_MustCenterAndZoomStockCamera && ComputeStockBounds()) {
			CenterAndZoomCamera(StockCamera.camera, m_StockBounds);
			m_MustCenterAndZoomStockCamera = false;
		}
		if(m_MustCenterAndZoomWorkspaceCamera && ComputeWorkspaceBounds()) {
			CenterAndZoomCamera(WorkspaceCamera.camera, m_WorkspaceBounds);
			m_MustCenterAndZoomWorkspaceCamera = false;
		}
		
		// Update selection
		Boolean SelectionHasChanged = false;
		foreach(LedCloth LedClothObject in m_LedClothObjects.Values) {
			if(LedClothObject.SelectionChanged) {
				// Each flag is consumed here, so a selection change raises OnSelectionChange once
				// and is repainted once.
				LedClothObject.SelectionChanged = false;
				
				SelectionHasChanged = true;
				
				if(!m_LedClothesToUpdate.Contains(LedClothObject)) {
					m_LedClothesToUpdate.Add(LedClothObject);
				}
			}
		}
		if(SelectionHasChanged && OnSelectionChange != null) {
			OnSelectionChange(this, null);
		}
		
		// Update color configurations
		StockColorConfiguration.Update();
		WorkspaceColorConfiguration.Update();
		
		// Update cloth
		foreach(LedCloth LedClothObject in m_LedClothesToUpdate) {
			// Only clothes with no stock link, meaning stock instances, receive a colour mapping.
			// Workspace copies are skipped; the colour set is chosen by whether the cloth is only
			// in the stock.
			if(LedClothObject.LinkedStockLedCloth == null) {
				ColorConfiguration ColorConfig = 
					(LedClothObject.IsOnlyInStock ? StockColorConfiguration: WorkspaceColorConfiguration);
					
				if(LedClothObject.Selected) {
					// Modify LED cloth material colors according to selected pattern
					if(m_SelectionPattern == SelectionPatterns.BorderAndHalfPattern) {
						SLCL.Color PrimaryBorderColor = new SLCL.Color(ColorConfig.BorderColorForBorderPattern),
								   PrimaryPlainColor = new SLCL.Color(ColorConfig.PrimaryColorForHalfPattern),
								   SecundaryPlainColor = new SLCL.Color(ColorConfig.SecundaryColorForHalfPattern);
								   
						LedClothObject.Data.SetColorMapping( SLCL.ColorMappingPatterns.HalfPlainWithBorder, 
															 new SLCL.Color[] { PrimaryBorderColor, 
																				PrimaryPlainColor, 
																				SecundaryPlainColor }
						);

					}
					else if(m_SelectionPattern == SelectionPatterns.BorderPattern) {
						SLCL.Color PrimaryBorder = new SLCL.Color(ColorConfig.BorderColorForBorderPattern),
								   SecundaryBackground = new SLCL.Color(ColorConfig.BackgroundColorForBorderPattern);
						LedClothObject.Data.SetColorMapping( SLCL.ColorMappingPatterns.SingleBorder,
															 new SLCL.Color[] { PrimaryBorder, 
																				SecundaryBackground }
						);
					}
					else {
						SLCL.Color PrimaryPlainColor = new SLCL.Color(ColorConfig.PrimaryColorForHalfPattern),
								   SecundaryPlainColor = new SLCL.Color(ColorConfig.SecundaryColorForHalfPattern);
						
						LedClothObject.Data.SetColorMapping( SLCL.ColorMappingPatterns.HalfPlain,
															 new SLCL.Color[] { PrimaryPlainColor,
																				SecundaryPlainColor }
						);
					}
				}
				else {
					SLCL.Color CurrentColor = new SLCL.Color(ColorConfig.UniformColor);
					LedClothObject.Data.SetColorMapping( SLCL.ColorMappingPatterns.Uniform,
														 new SLCL.Color[] { CurrentColor }
					);
				}
			}
		}
		if(m_LedClothesToUpdate.Count > 0) {
			// A single flag tells the communicator to resend mappings, however many clothes
			// changed.
			SLCLU.Communicator.RefreshColorMapping = true;
		}
		m_LedClothesToUpdate.Clear();
	}
	
	
	// Method to handle the event raised when a LED cloth availability occurs
	private void OnClothesAvailability(System.Object sender, SLCLU.OnClothesAvailabilityEventArgs e) {
		// A null argument is treated as an availability notice; a count of zero is ignored.
		if(e == null || e.ClothesCount > 0) {
			Single CurrentXPosition = 0f;

			foreach(SLCL.LedCloth LedCloth in SLCLU.Communicator.AllClothes) {
				// Check if new clothes are available compared to our database
				if(m_LedClothObjects.ContainsKey(LedCloth.ClothKey.Id)) {
					Destroy( m_LedClothObjects[LedCloth.ClothKey.Id].gameObject );
					m_LedClothObjects.Remove(LedCloth.ClothKey.Id);
				}
				// Its workspace copy is linked to the destroyed one, so it goes too
				if(m_LedClothObjects.ContainsKey(-LedCloth.ClothKey.Id)) {
					Destroy( m_LedClothObjects[-LedCloth.ClothKey.Id].gameObject );
					m_LedClothObjects.Remove(-LedCloth.ClothKey.Id);
				}
				
				// Create the new LED cloth instance
				LedCloth LedClothInstance = 
					(Instantiate(LedClothPrefab.gameObject, Vector3.zero, Quaternion.identity) as GameObject
					).GetComponent<LedCloth>();
				LedClothInstance.transform.parent = this.transform;
				
				// Convert the size from centimeters to meters
				Single WidthInMeters = LedCloth.Width * .01f,
					   HeightInMeters = LedCloth.Height * .01f;
						
				// Compute offset to next cloth, with a margin of 40 centimeters
				Single Diagonal = Mathf.Sqrt(WidthInMeters * WidthInMeters + HeightInMeters * HeightInMeters),
					   InterclothSize = Diagonal + .4f,
					   Offset = .5f * InterclothSize;

				// Find the next slot
				CurrentXPosition += Offset;
				LedClothInstance.transform.position = new Vector3( CurrentXPosition, 0f, 0f );
				CurrentXPosition += Offset;

				// Configure the object
				LedClothInstance.Data = LedCloth;
				LedClothInstance.ChangeLayer("Stock");

				// Add to set
				m_LedClothObjects.Add(LedCloth.ClothKey.Id, LedClothInstance);
			}
			
			// A full rediscovery repaints every cloth.
			m_LedClothesToUpdate.Clear();
			m_LedClothesToUpdate.AddRange(m_LedClothObjects.Values);

			// Set the position of inner cameras
			InitializeBounds();
			CenterAndZoomStockCamera();
		}
	}
	
	// Method to initialize cloth bounds of the stock and the workspace
	private void InitializeBounds() {
		m_StockBounds = new Bounds(Vector3.zero, Vector3.zero);
		InitializeWorkspaceBounds();
	}
	
	public void InitializeWorkspaceBounds() {
		// The bounds are reset to an empty box at the origin, so a recompute does not keep the
		// extent of clothes that were moved or removed.
		m_WorkspaceBounds = new Bounds(Vector3.zero, Vector3.zero);
	}
	
	// Method to compute cloth bounds of the stock
	public Boolean ComputeStockBounds() {
		// Stock instances have no stock link; workspace copies have one.
		return ComputeBounds(ref m_StockBounds, m_LedClothObjects.Values.Where(Cloth => Cloth.LinkedStockLedCloth == null));
	}
	
	// Method to compute cloth bounds of the workspace
	public Boolean ComputeWorkspaceBounds() {
		return ComputeBounds(ref m_WorkspaceBounds, m_LedClothObjects.Values.Where(Cloth => Cloth.LinkedStockLedCloth != null));
	}
	
	// Method to center and zoom the camera of the stock
	public void CenterAndZoomStockCamera() {
		// Framing is deferred to LateUpdate so several changes in one frame frame the camera once,
		// after bounds are known.
		m_MustCenterAndZoomStockCamera = true;
	}
	
	// Method to center and zoom the camera of the workspace
	public void CenterAndZoomWorkspaceCamera() {
		m_MustCenterAndZoomWorkspaceCamera = true;
	}
	
	// Method to center the given camera on the LED cloth collection
	private void CenterCamera(Camera Camera, Bounds Bounds) {
		if(Camera != null) {
			Camera.transform.position = new Vector3(Bounds.center.x, Bounds.center.y, Camera.transform.position.z);
		}
	}
	
	// Method to zoom the given camera on the LED cloth collection
	private void ZoomCamera(Camera Camera, Bounds Bounds) {
		if(Camera != null) {
			Single Angle = Camera.fieldOfView * 0.5f * Mathf.Deg2Rad;
			// This is the distance at which half the bounds fits in half the field of view, taken
			// vertically and horizontally. The larger one is used so both axes fit. Example: fov
			// 60°, aspect 16/9, bounds 4 m by 2 m give height distance ≈ 1.732, width distance ≈
			// 1.949, so z = -1.949.
			Single DistanceHeight = Bounds.size.y * 0.5f / Mathf.Tan(Angle);
			Single HorizontalAngle = Mathf.Atan( Mathf.Tan(Angle) * Camera.aspect );
			Single DistanceWidth = Bounds.size.x * 0.5f / Mathf.Tan(HorizontalAngle);
			Camera.transform.position = new Vector3( Camera.transform.position.x, Camera.transform.position.y, -Mathf.Max(DistanceWidth, DistanceHeight) );
		}
	}
	
	// Method to center and zoom the given camera on the LED cloth collection
	private void CenterAndZoomCamera(Camera Camera, Bounds Bounds) {
		if(Camera != null) {
			Single Angle = Camera.fieldOfView * 0.5f * Mathf.Deg2Rad;
			Single DistanceHeight = Bounds.size.y * 0.5f / Mathf.Tan(Angle);
			Single HorizontalAngle = Mathf.Atan( Mathf.Tan(Angle) * Camera.aspect );
			Single DistanceWidth = Bounds.size.x * 0.5f / Mathf.Tan(HorizontalAngle);
			// Same fit as ZoomCamera, but it also moves the camera over the bounds centre in one
			// assignment.
			Camera.transform.position = new Vector3( Bounds.center.x, Bounds.center.y, -Mathf.Max(DistanceWidth, DistanceHeight) );
		}
	}
	
	// Method to save patchwork as a SLC file
	public Boolean SavePatchworkAsSLC( String Filename ) {
		Debug.Log(String.Format("Saving patchwork as SLC file : {0}", Filename));
		
		// Iterate the patchwork
		List<LedCloth> PatchworkLedClothes = m_LedClothObjects.Where(Item => Item.Key < 0).Select(Item => Item.Value).ToList();
		

		// If patchwork is empty then exit
		if(PatchworkLedClothes.Count == 0)
		{
			return false;
		}
		
		// Recompute the bounds of the LED clothes and the workspace
		foreach(LedCloth LedClothObject in PatchworkLedClothes) {
			LedClothObject.ComputeBounds();
		}
		// Bounds are reset and rebuilt from freshly computed cloth bounds, so the file reflects
		// current positions.
		InitializeWorkspaceBounds();
		ComputeWorkspaceBounds();
		
		// Create the view
		Int32 Width = Mathf.RoundToInt(m_WorkspaceBounds.size.x * 100f), Height = Mathf.RoundToInt(m_WorkspaceBounds.size.y * 100f);
		SortedDictionary<Int32, SortedDictionary<Int32, SLCL.LocatedLed>> PositionMatrix = new SortedDictionary<int, SortedDictionary<int, SLCL.LocatedLed>>();
		
		// Iterate the LED clothes
		foreach(LedCloth LedClothObject in PatchworkLedClothes) {
			// Compute LED Offset
			Double XOffsetForLeftClothes = LedClothObject.Bounds.min.x - m_WorkspaceBounds.min.x,
				   YOffsetForTopClothes = LedClothObject.Bounds.min.y - m_WorkspaceBounds.min.y;
			
			// Iterate the LEDs placed in the data
			foreach(SLCL.LocatedLed LocatedLed in LedClothObject.Data.LocatedLeds()) {
				// Compute new location
				Double NewXLocation = XOffsetForLeftClothes + LocatedLed.Position.X, NewYLocation = YOffsetForTopClothes + LocatedLed.Position.Y;
				// Y is flipped so row 0 is the top of the workspace.
				NewYLocation = m_WorkspaceBounds.size.y - NewYLocation;
				SLCL.LocatedLed NewLocatedLed = new SLCL.LocatedLed(new SLCL.Vector(NewXLocation, NewYLocation, 0), LocatedLed.Led, LocatedLed.Segment, LocatedLed.Cloth);
				
				// Discretize the location to to 1 centimeter
				Int32 DiscretizedX = Mathf.Clamp((Int32)Math.Round(NewXLocation * 100), 0, Width - 1),
					  DiscretizedY = Mathf.Clamp((Int32)Math.Round(NewYLocation * 100), 0, Height - 1);
				
				// See if row does not exist
				SortedDictionary<Int32, SLCL.LocatedLed> RowDictionary = null;
				if(!PositionMatrix.TryGetValue(DiscretizedY, out RowDictionary)) {
					RowDictionary = new SortedDictionary<Int32, SLCL.LocatedLed>();
					PositionMatrix.Add(DiscretizedY, RowDictionary);
				}

				
				// Insert the LED at the position if possible
				if(!RowDictionary.ContainsKey(DiscretizedX)) {
					RowDictionary.Add(DiscretizedX, NewLocatedLed);
				}
				else {
					Debug.LogWarning(String.Format("Led {0} has same position that led {1} : ({2} , {3})", 
						String.Format("{{ {0}, {1} }}", NewLocatedLed.Cloth.ClothKey.SerialNumber, NewLocatedLed.Led.LogicalAddress),
						String.Format("{{ {0}, {1} }}", RowDictionary[DiscretizedX].Cloth.ClothKey.SerialNumber, RowDictionary[DiscretizedX].Led.LogicalAddress),
						DiscretizedX, DiscretizedY)
					);
				}
			}
		}

		
		try {
			// Create the file
			using(StreamWriter Writer = new StreamWriter( Filename, false, Encoding.Default )) {			
				// Add 2 header lines
				Writer.WriteLine(Height);
				Writer.WriteLine(Width);

				// Store LEDs in the file
				foreach(KeyValuePair<Int32, SortedDictionary<Int32, SLCL.LocatedLed>> KVP in PositionMatrix) {
					foreach(KeyValuePair<Int32, SLCL.LocatedLed> KVP2 in KVP.Value) {
						// Each line holds: hex IP, segment number, logical LED address, X cell, Y
						// cell, and segment LED count. The fields are hex and separated by
						// semicolons, with a trailing semicolon.
						Writer.WriteLine("{0};{1:X2};{2:X2};{3:X4};{4:X4};{5:X2};", 
							IPv4HexFormat(KVP2.Value.Segment.SegmentKey.IpAddress), 
							KVP2.Value.Segment.SegmentKey.SegmentNumber,
							KVP2.Value.Led.LogicalAddress,
							KVP2.Key,
							KVP.Key, 
							KVP2.Value.Segment.Count);
					}
				}
			}
			
			return true;
		}
		catch {
			return false;
		}
	}
	
	// Method to format an IP address as dot-separated hexadecimal bytes
	private static string IPv4HexFormat(IPAddress Address)
	{
		return String.Join(".", Address.GetAddressBytes().Select(Value => Value.ToString("X2")).ToArray());
	}
	
}
