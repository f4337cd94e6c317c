/*
 * Passes each UICenteredOnChild message on to Target, without requiring a receiver there, and logs
 * a warning when Target is null.
 */
using UnityEngine;

public class NotifyCentered : MonoBehaviour
{
	public GameObject Target;
	
	private void UICenteredOnChild(GameObject centered)
	{
		if (Target != null)
		{
			Target.SendMessage("UICenteredOnChild", centered, SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			Debug.LogWarning("NotifyCentered: Target is NULL");
		}
	}
}
