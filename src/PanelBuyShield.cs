/*
 * Shows the shield shop only when the player is logged in with a session. It enables the buy
 * buttons, shows the shield-up blocker while a shield is unexpired, hides the XP UI and starts a
 * per-frame loop broadcasting CheckActiveShieldsImpl while the panel is active. A buy click
 * proceeds only if the button's cost can be spent. The purchase then runs through
 * ShieldManager.BuyShield under a blocking dialog, and afterwards the blocker is re-evaluated.
 */
using System.Collections;
using UnityEngine;

public class PanelBuyShield : MonoBehaviour
{
	public GameObject ShieldUpBlocker;

	private ShieldManager shieldMan;

	public void Init()
	{
		UberNet.PutEventExternal("UI.Shield.Open", string.Empty);
		shieldMan = GameObject.Find("Player").GetComponent<ShieldManager>();
		// Without login and a session the panel stays hidden, although the open event has already
		// been sent.
		if (UberNet.IsLoggedIn && UberNet.HasSession)
		{
			gameObject.SetActive(true);
			BroadcastMessage("EnableShieldButtons", true);
			// A missing expiration counts as no active shield.
			ShieldUpBlocker.SetActive(shieldMan.ShieldExpiration.HasValue && shieldMan.ShieldExpiration > UberNet.UtcNow);
			GameObject.Find("Player").GetComponent<UIPanelReferences>().ExpUI.BroadcastMessage("SetHidden", true);
			StartCoroutine(CheckActiveShields());
		}
	}

	private void OnClose()
	{
		gameObject.SetActive(false);
		GameObject.Find("Player").GetComponent<UIPanelReferences>().ExpUI.BroadcastMessage("SetHidden", false);
		if (ShieldUpBlocker.activeSelf)
		{
			ShieldUpBlocker.SetActive(false);
		}
	}

	private void OnOpenSessionWait()
	{
		OnClose();
	}

	private void BuyClicked(GameObject btn)
	{
		ShieldBuyButton shieldButton = btn.GetComponent<ShieldBuyButton>();
		if (shieldButton.cost.CanSpend())
		{
			StartCoroutine(HandleBuyShield(shieldButton));
		}
	}

	private IEnumerator HandleBuyShield(ShieldBuyButton shieldBuy)
	{
		UberNet.BoolWrapper succeeded = new UberNet.BoolWrapper();
		PanelBlockingDialog.OpenLocalized("ShieldBuyInProgress");
		yield return StartCoroutine(shieldMan.BuyShield(shieldBuy.seconds, shieldBuy.cooldown, shieldBuy.cost, succeeded));
		PanelBlockingDialog.Close();
		ShieldUpBlocker.SetActive(shieldMan.ShieldExpiration.HasValue && shieldMan.ShieldExpiration > UberNet.UtcNow);
	}

	private IEnumerator CheckActiveShields()
	{
		// The do-while broadcasts at least once before it checks activeSelf.
		do
		{
			BroadcastMessage("CheckActiveShieldsImpl", shieldMan);
			yield return 0;
		}
		while (gameObject.activeSelf);
	}
}
