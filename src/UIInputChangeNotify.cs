using UnityEngine;

public class UIInputChangeNotify : UIInput
{
	public GameObject ChangeReceiver;

	public string ChangeFunctionName = "OnFieldChange";

	/// <summary>
	/// Forwards changes only for this input, to ChangeReceiver, which must implement the named
	/// method.
	/// </summary>
	private void OnInputChanged(UIInput myself)
	{
		if (myself == this && this.ChangeReceiver != null)
		{
			this.ChangeReceiver.SendMessage(this.ChangeFunctionName, this);
		}
	}
}
