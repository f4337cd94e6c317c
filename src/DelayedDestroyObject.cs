/*
 * Deactivates and then destroys its object once the duration passed to SetDuration has elapsed.
 */
using UnityEngine;

public class DelayedDestroyObject : MonoBehaviour
{
	public void SetDuration(float duration)
	{
		Invoke("DestroyThis", duration);
	}
	
	private void DestroyThis()
	{
		gameObject.SetActive(false);
		Destroy(gameObject);
	}
}
