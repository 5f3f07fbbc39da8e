/*
 * Moves the camera in its XY plane and along Z from mouse input, and each frame casts a ray from
 * the cursor into the physics layer of the chosen space to find the nearest hit, the Led on it and
 * the first LedCloth up its parent chain. Pressing right or middle locks the cursor and enters a
 * drag mode, where holding that button pans and holding left zooms; outside that mode the wheel
 * zooms and shifts toward the cursor. Left clicks select the hovered cloth or clear the selection
 * through StockAndWorkspaceManager, and OnGUI draws the tooltip text that Update fills.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
	#region Instance variables
	
	/// <summary>
	/// Picks the layer used for picking: the enum value's name is looked up as a layer name.
	/// </summary>
	public Spaces SpaceTarget;
	
	public LedCloth HoveringLedCloth;
	
	/// <summary>
	/// Layer index for each Spaces value, indexed by the enum's integer value; built on the first
	/// Update, which relies on the values running 0, 1, … without gaps.
	/// </summary>
	private int[] m_LayerValues;
	
	private bool m_ScrollActivated;
	
	private bool m_RequestPlaceLedCloth;
	
	private GUI_Tooltip m_Tooltip;
	
	private Led m_HoveringLed;
	
	public float LedClothDragStartTimeout = 0.5f;
	
	#endregion
	
	#region Properties
	
	public Led HoveringLed {
		get { return m_HoveringLed; }
	}
	
	#endregion
	
	#region Unity runtime methods
	
	private void Update()
	{
		// Cleared first, so HoveringLed is null on any frame where the ray hits no Led, including
		// frames where picking is skipped.
		m_HoveringLed = null;
		
		// Detect click over led cloth (picking)
		if(m_LayerValues == null)
		{
			int Count = System.Enum.GetValues(typeof(Spaces)).Length;
			m_LayerValues = new int[Count];
			for(int i=0; i<Count; ++i)
				m_LayerValues[i] = LayerMask.NameToLayer(System.Enum.GetName(typeof(Spaces), (Spaces) i));
		}

		if(!GUI_Global.IsAnyModalActive)
		{

			// Needs exactly one of right or middle pressed this frame; pressing both at once does
			// not start drag mode.
			if((Input.GetMouseButtonDown(1) ^ Input.GetMouseButtonDown(2)) && camera.pixelRect.Contains(Input.mousePosition))
			{
				Vector3 p = camera.ScreenToViewportPoint(Input.mousePosition);
				if(p.x >= 0.0f && p.x <= 1.0f && p.y >= 0.0f && p.y <= 1.0f)
				{
					Screen.lockCursor = true;
					m_ScrollActivated = true;
				}
			}
			
			else if(Input.GetMouseButtonUp(1) ^ Input.GetMouseButtonUp(2))
			{
				m_ScrollActivated = false;
				Screen.lockCursor = false;
			}

			else
			{
				// ^ binds tighter than &&, so this reads as drag mode and exactly one of right or
				// middle held.
				bool CanStrafe = m_ScrollActivated && Input.GetMouseButton(1) ^ Input.GetMouseButton(2);
				bool CanZoom = (m_ScrollActivated && Input.GetMouseButton(0)) || (!m_ScrollActivated && Input.GetAxis("Mouse ScrollWheel") != 0.0f && camera.pixelRect.Contains(Input.mousePosition));
				// Orbit is a wheel zoom outside drag mode, and it turns panning off for the frame.
				bool CanOrbit = CanZoom && !m_ScrollActivated;
				CanStrafe &= !CanOrbit;
				
				if(CanZoom)
				{
					// The step scales with distance: at z = -10, a wheel value of 0.1 gives 0.1 ×
					// 50 × deltaTime × 10, about 1 unit at 50 fps, so NewZ is -9; near -0.6 the
					// same input moves far less.
					float f = 1.0f * Mathf.Abs(transform.position.z);
					float z;
					if(Input.GetAxis("Mouse ScrollWheel") != 0.0f) z = Input.GetAxis("Mouse ScrollWheel") * 50.0f;
					else z = Input.GetAxis("Mouse Y");
					z *= Time.deltaTime * f;
					// Z stays between -100 and -0.6, never reaching the z = 0 plane.
					float NewZ = Mathf.Clamp(transform.position.z + z, -100.0f, -0.6f);
					transform.position = new Vector3(transform.position.x, transform.position.y, NewZ);
					
					// Shifts the camera sideways by the same step, toward the cursor's side of the
					// view centre. The shorter screen side is scaled so the angle is taken in
					// square units. For example, a cursor straight right of centre gives a = 0 and
					// moves x by z.
					if(CanOrbit)
					{
						Vector3 p = camera.ScreenToViewportPoint(Input.mousePosition);
						p.x = p.x * 2.0f - 1.0f;
						p.y = p.y * 2.0f - 1.0f;
						if(camera.pixelRect.width >= camera.pixelRect.height)
							p.y *= camera.pixelRect.height / camera.pixelRect.width;
						else
							p.x *= camera.pixelRect.width / camera.pixelRect.height;
						float a = Mathf.Atan2(p.y, p.x);
						float x = Mathf.Cos(a) * z;
						float y = Mathf.Sin(a) * z;
						transform.position += new Vector3(x, y, 0.0f);
					}
				}
				else if(CanStrafe)
				{
					// Pan speed is twice the distance to z = 0, so the same mouse motion covers
					// more ground when zoomed out.
					float f = 2.0f * Mathf.Abs(transform.position.z);
					float x = Input.GetAxis("Mouse X") * Time.deltaTime * f;
					float y = Input.GetAxis("Mouse Y") * Time.deltaTime * f;
					transform.position += new Vector3(x, y, 0.0f);
				}
			}
		}
		
		if(m_Tooltip != null) m_Tooltip.Text = string.Empty;
		// GUI_Global areas use GUI coordinates with y from the top, so the mouse y is flipped.
		// Over any GUI area or modal, no cloth counts as hovered.
		if(GUI_Global.IsAnyModalActive || GUI_Global.IsOverAnyArea(new Vector2(Input.mousePosition.x, Screen.height - 1.0f - Input.mousePosition.y)))
		{
			HoveringLedCloth = null;
		}
		else
		{
			// Detect click through the mouse position
			Vector3 p = camera.ScreenToViewportPoint(Input.mousePosition);
			if(p.x >= 0.0f && p.x <= 1.0f && p.y >= 0.0f && p.y <= 1.0f)
			{
				Ray MouseRay = camera.ScreenPointToRay(Input.mousePosition);
				Transform Selected = null;
				float NearestDistance = float.MaxValue;
				// RaycastAll returns hits in no set order, so the loop keeps the nearest one.
				RaycastHit[] Results = Physics.RaycastAll(MouseRay, float.MaxValue, 1 << m_LayerValues[(int) SpaceTarget]);
				foreach(RaycastHit Result in Results)
				{
					if(Result.distance < NearestDistance)
					{
						NearestDistance = Result.distance;
						Selected = Result.transform;
					}
				}
				
				// A left press counts as a click only when neither right nor middle is held, so a
				// drag-mode zoom does not select.
				bool Clicked = Input.GetMouseButtonDown(0) && !Input.GetMouseButton(1) && !Input.GetMouseButton(2);
				
				// Nothing clicked or over
				if(Selected == null)
				{
					HoveringLedCloth = null;
					if(Clicked)
					{
						// The debug ray colours give the outcome. Red is a click on empty space,
						// magenta is hovering nothing or a non-cloth, green and yellow mean a
						// selection was accepted or refused, and cyan is hovering a cloth. The
						// length -2 × z is positive because z is negative.
						Debug.DrawRay(MouseRay.origin, MouseRay.direction * -2.0f * transform.position.z, Color.red);
						StockAndWorkspaceManager.Instance.UnselectLedClothes();
					}
					else
						Debug.DrawRay(MouseRay.origin, MouseRay.direction * -2.0f * transform.position.z, Color.magenta);
				}
				else
				{
					// Led cloth clicked or over
					m_HoveringLed = Selected.GetComponent<Led>();
					HoveringLedCloth = null;
					// Walks from the hit object up to the root and keeps the first LedCloth, so a
					// hit on a child object still resolves to its cloth.
					for(Transform p2 = Selected; p2 != null; p2 = p2.parent)
					{
						HoveringLedCloth = p2.GetComponent<LedCloth>();
						if(HoveringLedCloth != null) break;
					}
					
					if(HoveringLedCloth != null)
					{
						if(m_Tooltip != null)
						{
							if(m_HoveringLed != null)
								m_Tooltip.Text = string.Format("{0}\n\nLed #{1} on segment #{2}", HoveringLedCloth.Description, m_HoveringLed.Data.LogicalAddress, m_HoveringLed.Data.Segment.SegmentKey.SegmentNumber);
							else
								m_Tooltip.Text = HoveringLedCloth.Description;
						}
						
						if(Clicked)
						{
							if(StockAndWorkspaceManager.Instance.SelectLedCloth(HoveringLedCloth))
								Debug.DrawRay(MouseRay.origin, MouseRay.direction * -2.0f * transform.position.z, Color.green);
							else
								Debug.DrawRay(MouseRay.origin, MouseRay.direction * -2.0f * transform.position.z, Color.yellow);
						}
						else
							Debug.DrawRay(MouseRay.origin, MouseRay.direction * -2.0f * transform.position.z, Color.cyan);
					}
					// Not a led cloth
					else if(Clicked)
						Debug.DrawRay(MouseRay.origin, MouseRay.direction * -2.0f * transform.position.z, Color.yellow);
					else
						Debug.DrawRay(MouseRay.origin, MouseRay.direction * -2.0f * transform.position.z, Color.magenta);
				}
			}
			else
				HoveringLedCloth = null;
		}
	}
	
	/// <summary>
	/// Values must stay 0..n-1 and match layer names, because the layer table is built by casting
	/// indexes to this enum.
	/// </summary>
	public enum Spaces
	{
		Stock = 0,
		Workspace = 1,
	}
	
	private void OnGUI()
	{
		// The tooltip is created only for the Stock camera; in any other space m_Tooltip stays
		// null, so Update sets no tooltip text.
		if(SpaceTarget == Spaces.Stock)
		{
			if(m_Tooltip == null)
				m_Tooltip = new GUI_Tooltip();
			
			m_Tooltip.Execute();
		}
		
		if(m_RequestPlaceLedCloth)
		{
			// Reset before forwarding, so each request leads to one call.
			m_RequestPlaceLedCloth = false;
			MainInterface.Instance.RequestPlaceLedCloth();
		}
	}
	
	#endregion
}
