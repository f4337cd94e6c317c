/*
 * Counts down from Start for AbilityDuration seconds of level time and shows the remaining
 * fraction on an optional slider. When time runs out, it broadcasts MessageToBroadCast down the
 * hierarchy and removes the slider. If DestroyWhenTimesUp is set, it then destroys its own object
 * after DestroyDelay.
 */
using UnityEngine;

public class AbilityTimed : MonoBehaviour {
	
	public float AbilityDuration;
	public UISlider UIProgress;
	public string MessageToBroadCast;
	public bool DestroyWhenTimesUp = true;
	public Transform UIFollowTransform;

	public float DestroyDelay;
	
	private float InitialTime;
	private float FinishTime;
	private bool bFinished;
	
	// Use this for initialization
	void Start () {
		
		InitialTime = Time.timeSinceLevelLoad;
		FinishTime = InitialTime + AbilityDuration;

		if (UIProgress != null) {
			UIProgress.gameObject.SetActive(true);
		}

		if ( UIFollowTransform != null ) {
			UIFollowTarget UIFollower = UIProgress.gameObject.AddComponent<UIFollowTarget>();
			UIFollower.target = UIFollowTransform;
			Vector3 PreviousScale = UIProgress.transform.localScale;
			UIProgress.transform.parent = GameObject.Find("PANEL_DYNAMIC").transform;
			// Reparenting keeps the slider's world scale by changing its local scale, so the
			// earlier local scale is put back.
			UIProgress.transform.localScale = PreviousScale;
		}
	}
	
	void Update () {
		float CurTime = Time.timeSinceLevelLoad;
		
		if ( UIProgress != null ) {
			// The slider goes from full to empty, so with a 4 second duration, 1 second in gives 1
			// - 1/4 = 0.75.
			UIProgress.sliderValue = 1 - (CurTime - InitialTime) / (FinishTime - InitialTime);
		}
			
		
		if ( CurTime >= FinishTime && !bFinished ) {
			// Update keeps running until the delayed destroy, so this flag makes the finish steps
			// run only once.
			bFinished = true;
			BroadcastMessage(MessageToBroadCast);
			if ( UIProgress != null ) {
				NGUITools.Destroy(UIProgress.gameObject);
			}
			if ( DestroyWhenTimesUp ) {
				Destroy(gameObject, DestroyDelay);
			}
		}
	}
}
