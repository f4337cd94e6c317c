using UnityEngine;

public class UI3DAnimator : MonoBehaviour
{
	public string[] StartBoolTrue;

	private Animator anim;

	private void Start()
	{
		this.anim = base.GetComponent<Animator>();
		string[] startBoolTrue = this.StartBoolTrue;
		for (int i = 0; i < startBoolTrue.Length; i++)
		{
			string name = startBoolTrue[i];
			this.anim.SetBool(name, true);
		}
	}

	private void UIActive(bool active)
	{
		// The Animator is fetched again because this message can arrive before Start has run.
		this.anim = base.GetComponent<Animator>();
		string[] startBoolTrue = this.StartBoolTrue;
		for (int i = 0; i < startBoolTrue.Length; i++)
		{
			string name = startBoolTrue[i];
			this.anim.SetBool(name, active);
		}
	}
}
