/*
 * Effect component that, on a RainFire message, spawns eight fireballs an eighth of a second apart
 * under FXContainer, stopping early if its unit's health runs out.
 */
using UnityEngine;
using System.Collections;

public class SuperUnitAbilityRainFireEffectsSpawner : MonoBehaviour
{
	public GameObject FireBallPrefab;
	public float Duration = .5f;
	
	private int numFireBalls;
	private float perFireBallDelay;
	
	protected GameObject FXContainer;
	
	void Awake()
	{
		FXContainer = GameObject.Find("FXContainer");
	}
	
	void HealthDepleted()
	{		
		// Zeroing the counter ends the coroutine loop at its next check.
		numFireBalls = 0;
		enabled = false;
	}
	
	void RainFire()
	{
		// 8 fireballs at 0.125 s each cover about one second.
		numFireBalls = 8;
		perFireBallDelay = .125f;
		StartCoroutine(DoFireBalls());
	}
	
	private IEnumerator DoFireBalls()
	{
		while (numFireBalls > 0)
		{
			GameObject fireBall = Instantiate(FireBallPrefab, transform.position, transform.rotation) as GameObject;
			// Without FXContainer, fireballs stay at the scene root.
			if (FXContainer)
				fireBall.transform.parent = FXContainer.transform;
			yield return new WaitForSeconds(perFireBallDelay);
			numFireBalls--;
		}
	}
}
