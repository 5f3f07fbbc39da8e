/*
 * Shuts the application down. Start calls SLCLU.DestroyGameObject, and LateUpdate then waits
 * either for SLCLU.Communicator to become null plus DelayBeforeQuit seconds, or for a hard
 * deadline of DelayBeforeQuit + 15 seconds. A first pass sets grey ambient light, calls
 * Application.Quit and kills the process; five seconds later a second pass sets white and quits
 * again. In the editor the first pass only logs.
 */
using System.Diagnostics;
using UnityEngine;

public class End : MonoBehaviour
{
	#region Instance variables

	public float DelayBeforeQuit = 2.0f;

	private float m_Timeout;

	private float m_MaximumTimeout;

	private bool m_ForceQuit;

	#endregion

	#region Unity runtime methods

	private void Start()
	{
		m_ForceQuit = false;
		m_Timeout = float.MaxValue;
		// For example, started at t = 10 with the default 2 s, the deadline is 27. If the
		// communicator is gone at t = 12, quitting starts at 14 and this deadline is dropped.
		m_MaximumTimeout = Time.time + DelayBeforeQuit + 15.0f;
		
		SLCLU.DestroyGameObject();
	}

	private void LateUpdate()
	{
		if(SLCLU.Communicator == null && m_Timeout == float.MaxValue)
		{
			m_Timeout = Time.time + DelayBeforeQuit;
			m_MaximumTimeout = float.MaxValue;
		}
		
		if(Time.time > m_Timeout || Time.time > m_MaximumTimeout)
		{
			
			if(!m_ForceQuit)
			{
				m_ForceQuit = true;
				m_Timeout = Time.time + 5.0f;
				
				try {
					RenderSettings.ambientLight = Color.grey;
					if(Application.isEditor)
						UnityEngine.Debug.Log("QUIT NOW");
					else
					{
						Application.Quit();
						try
						{
							Process.GetCurrentProcess().Kill();
						}
						catch
						{}
					}
				}
				catch {
					Application.Quit();
					try
					{
						Process.GetCurrentProcess().Kill();
					}
					catch
					{}
				}
			}
			else
			{
				m_Timeout = float.MaxValue;
				if(!Application.isEditor)
				{
					try {
						RenderSettings.ambientLight = Color.white;
						Application.Quit();
					}
					catch {
						try
						{
							Process.GetCurrentProcess().Kill();
						}
						catch
						{}
					}
				}
			}
		}
	}

	#endregion
}
