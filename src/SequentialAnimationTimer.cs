/*
 * Plays a list of clips in order through a chain of Invoke calls. Each PlayNext starts one clip
 * and then schedules the next, so each delay counts from when the previous clip started. The chain
 * stops once curIndex passes the last entry.
 */
using UnityEngine;
using System;

[RequireComponent(typeof(Animation))]
public class SequentialAnimationTimer : MonoBehaviour {

	[System.Serializable]
	public class TimedAnimation {
		public string AnimationName;
		public float delay;
		public int layer;
	}
	
	public TimedAnimation[] TimedAnimations;
	int curIndex = 0;
	
	void Play() {
		CancelInvoke();
		
		curIndex = 0;
		DoNext();
	}
	
	/// <summary>
	/// Resumes from curIndex. Only Play cancels pending calls and resets to the first entry.
	/// </summary>
	void OnEnable() {
		DoNext();
	}
	
	void DoNext() {
		if ( curIndex < TimedAnimations.Length )
			Invoke("PlayNext", TimedAnimations[curIndex].delay);
	}
	
	void PlayNext() {
		
		if ( curIndex < TimedAnimations.Length ) {
			// A layer of 0 leaves the clip's current layer unchanged.
			if ( TimedAnimations[curIndex].layer != 0 )
				animation[ TimedAnimations[curIndex].AnimationName ].layer = TimedAnimations[curIndex].layer;
			animation.Rewind( TimedAnimations[curIndex].AnimationName );
			animation.Play( TimedAnimations[curIndex].AnimationName );
			curIndex ++;
			DoNext();
		}
	}
}
