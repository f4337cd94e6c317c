using UnityEngine;

//Listens for the Android "Back" press or the
//ESCAPE key on PC and sends a message of "OnEscape" when
//this happens.
public class BackButtonHandler : MonoBehaviour {
	public MonoBehaviour target = null;
	public KeyCode listenKey = KeyCode.Escape;
  public string method = "OnEscape";

	void Update() {
		// The key is ignored while the tutorial is on rails or a blocking dialog is open.
		if (Input.GetKeyDown(listenKey) && !TutorialManager.instance.IsOnRails() && !PanelBlockingDialog.IsOpen()) {
			if (target == null) {
				SendMessage(method);
			}
			else {
				// With a target set, the method is invoked on that component alone and not sent to
				// this object.
				target.Invoke(method, 0);
			}
			
		}
	}
}
