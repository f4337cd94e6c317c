/*
 * Hides this object's renderer on HealthDepleted, either at once or, when delay is positive, after
 * that many seconds.
 */
using UnityEngine;

public class UnitHideMeshOnDeath : MonoBehaviour 
{
	public float delay = 0.0f;
	
	void HealthDepleted()
	{
		if(delay > 0.0f)
		{
			Invoke("HideMesh", delay);
		}
		else
		{
			HideMesh();
		}
	}
	
	private void HideMesh()
	{
		Renderer renderer = gameObject.renderer;
		renderer.enabled = false;
	}
}
