/*
 * In debug builds, measures the frames rendered over each `frequency` seconds of real time and
 * writes the rounded rate to a label; other builds deactivate the parent object instead.
 */
using UnityEngine;
using System.Collections;

public class FPSCounter : MonoBehaviour
{

	public int FramesPerSec { get; protected set; }

	public UILabel FPSLabel;
	public float frequency = 0.5f;//How often should the number update

	void Start()
	{
		if(Debug.isDebugBuild)
			StartCoroutine(FPS());
		else
			transform.parent.gameObject.SetActive(false);
	}


	IEnumerator FPS()
	{

		while(true)
		{

			// Capture frame-per-second 
			int lastFrameCount 	= Time.frameCount;
			float lastTime 		= Time.realtimeSinceStartup;
			yield return new WaitForSeconds(frequency);
			float timeSpan = Time.realtimeSinceStartup - lastTime;
			int frameCount = Time.frameCount - lastFrameCount;

			// Real time ignores time scale. Example: 30 frames over 0.5 s gives 60.
			FramesPerSec = Mathf.RoundToInt(frameCount / timeSpan);
			
			// Display it
			FPSLabel.text = FramesPerSec.ToString() + " fps";

		}

	}

}
