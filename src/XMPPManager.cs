/*
 * Keeps one XMPP connection owner alive across scene loads: the first instance starts the client
 * and survives loading, while later instances disable themselves. The connection drops when the
 * application pauses or the object is destroyed, and reconnects on resume.
 */
using UnityEngine;
using PriteRen;

public class XMPPManager : MonoBehaviour
{
    public static XMPPManager instance = null;
    public LanritroXMPP xmpp { get; protected set; }

    void Awake () 
    {
        if (instance == null) 
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
         
			UberNet.StartNewXMPP(this);
			xmpp = UberNet.newxmpp;
        } 
        else
        {
            enabled = false;
        }
    }
		
	void OnDestroy()
	{
		if (xmpp != null)
		{
			print("OnDestroy: Shutting down XMPP");
			xmpp.Disconnect();
		}
	}
	
	void OnApplicationPause (bool bPause) 
	{
		if (xmpp != null)
		{
			if (bPause)
			{
				xmpp.Disconnect();
			}
			else
			{
				xmpp.Reconnect();	
			}
		}
	}
}
