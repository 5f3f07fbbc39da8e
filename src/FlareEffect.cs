/*
 * Plays a looping lens-flare sweep while StockAndWorkspaceManager holds no led clothes. LateUpdate
 * starts the Animate coroutine when the count drops to zero, and clears m_Activated when it rises,
 * which lets the loop end after its current pass. Each pass fades the flare in, slides it to the
 * x-mirrored position while fading out, resets it, then waits 2–4 seconds.
 */
using System.Collections;
using UnityEngine;

public class FlareEffect : MonoBehaviour
{
	#region Instance variables
	
	private Vector3 m_InitialPos;
	
	private bool m_Activated;
	
	private LensFlare m_LensFlare;
	
	#endregion
	
	#region Unity runtime methods
	
	private void Awake()
	{
		// Needs a LensFlare on the same object. Brightness starts at 0, so nothing shows until a
		// pass runs.
		m_LensFlare = GetComponent<LensFlare>();
		
		m_LensFlare.brightness = 0.0f;
		m_Activated = false;
		m_InitialPos = transform.localPosition;
	}
	
	private void LateUpdate()
	{
		bool Request = StockAndWorkspaceManager.Instance.LedClothesCount == 0;
		if(m_Activated != Request)
		{
			if(Request)
			{
				// A pass still running after a short stop gives way to the new one.
				StopAllCoroutines();
				StartCoroutine(Animate());
			}
			else
				m_Activated = false;
		}
	}
	
	private IEnumerator Animate()
	{
		m_Activated = true;
		while(m_Activated)
		{
			m_LensFlare.brightness = 0.0f;
			transform.localPosition = m_InitialPos;
			
			float StartTime = Time.time;
			float EndTime = StartTime + 1.25f;
			Vector3 FinalPos = new Vector3(-m_InitialPos.x, m_InitialPos.y, m_InitialPos.z);
			while (true)
			{
				float t = Mathf.InverseLerp(StartTime, EndTime, Time.time);
				m_LensFlare.brightness = Mathf.Lerp(0.0f, 1.0f, t);
				yield return null;
				// Tested after the yield, so the frame at t = 1 is shown before the loop exits.
				if(t >= 1.0f) break;
			}

			StartTime = Time.time;
			EndTime = StartTime + 1.25f;
			while (true)
			{
				float t = Mathf.InverseLerp(StartTime, EndTime, Time.time);
				transform.localPosition = Vector3.Lerp(m_InitialPos, FinalPos, t);
				// Falls off as 1 - t²: halfway through, brightness is 0.75, so most of the fade
				// happens near the end of the slide.
				m_LensFlare.brightness = Mathf.Lerp(0.0f, 1.0f, 1.0f - t * t);
				yield return null;
				if(t >= 1.0f) break;
			}
			
			m_LensFlare.brightness = 0.0f;
			transform.localPosition = m_InitialPos;
			yield return new WaitForSeconds(Random.Range(2.0f, 4.0f));
		}
		
		yield return null;
	}
	
	#endregion
}
