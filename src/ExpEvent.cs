using UnityEngine;

/// <summary>
/// Class for controlling the UI floaty thing that appears
/// when you gain exp.
/// </summary>
public class ExpEvent : MonoBehaviour {
	private bool bIsWorldPos; // true if spawned from world pos, false if from ui cam pos

	private Vector3 initialPosition;
	
	public UILabel amountLabel;

	public void Init (int amount, Vector3 position, bool isWorldPos) {
		gameObject.SetActive(true);
		transform.localPosition = Vector3.zero;
		
		bIsWorldPos = isWorldPos;
		initialPosition = position;
		UpdatePosition();

		amountLabel.color = ExperienceManager.ExpUIColor;
		amountLabel.text = Localization.instance.Get("ExpEvent").Replace("%d", amount.ToString());
		BroadcastMessage("Play", true);
	}
	
	/// <summary>
	/// World-spawned events are re-projected every frame so they stay on the world point while the
	/// main camera moves.
	/// </summary>
	private void Update() {
		if (bIsWorldPos) {
			UpdatePosition();
		}
	}

	private void UpdatePosition() {
		//convert mainCamera to ui position
		Camera cam = bIsWorldPos ? Camera.main : UICamera.mainCamera;
		if (cam != null) {
			// Projects the stored point to viewport space with the camera that matches its origin,
			// so a world-space gain and a UI-space gain end up in the same 0..1 coordinates.
			Vector3 worldPos = cam.WorldToViewportPoint(initialPosition);
			if (UICamera.mainCamera != null) {
				Ray ray = UICamera.mainCamera.ViewportPointToRay(worldPos);
				float planeZ = gameObject.transform.parent.position.z;
				// A ray nearly parallel to the parent's plane gives no usable intersection; the
				// position is then left unchanged for this frame.
				if (ray.direction.z > 0.001f || ray.direction.z < -0.001f) // prevent / by 0's
				{
					float t = (planeZ - ray.origin.z) / ray.direction.z;
					transform.position = ray.origin + t * ray.direction;
				}
			}
		}
	}

	private void EndEvent()  {
		//tell event manager to put it back
		ExperienceManager.ReturnExpEvent(gameObject);
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Tweens are reset before the object goes back to the pool, so the next Init starts them from
	/// the beginning.
	/// </summary>
	private void FinishTween(UITweener tween) {

		var tweeners = GetComponentsInChildren<UITweener>();
		
		foreach (var t in tweeners) {
			t.Reset();
		}
		
		EndEvent();
	}
}
