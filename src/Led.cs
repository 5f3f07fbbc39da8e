/*
 * Holds the LED data record that a spawned LED object was built from.
 */
using UnityEngine;

public class Led : MonoBehaviour
{




    public SLCL.Led Data { get { return m_Data; } }
    public void Initialize(SLCL.Led LedData)
    {
        m_Data = LedData;
    }







    private SLCL.Led m_Data = null;

}
