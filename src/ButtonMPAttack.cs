/*
 * Turns a button click into an attack started through the Player's ArmyManager. Without a display
 * name, the click opens the login panel with AttackUI's DisplayAttackUI passed in, and closes the
 * attack UI. With a display name, TryAttack first asks for confirmation if the player's shield is
 * still active. It calls InitiateAttack only if no confirmation was needed or it was accepted.
 */
using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// Starts an attack on self, on a given LanritroID, or by matchmaking, in that order of precedence.
/// </summary>
public class ButtonMPAttack : MonoBehaviour
{
    public bool AttackYourself;
    public string LanritroID;
    public bool bForceEndAttackCall;

    private void OpenFromLogin()
    {
        GameObject.Find("Player").GetComponent<UIPanelReferences>().AttackUI.BroadcastMessage("DisplayAttackUI");
    }
    private void Start()
    {
        // The click handler is attached in code through UIEventListener rather than through an
        // OnClick message.
        UIEventListener listener = UIEventListener.Get(gameObject);
        listener.onClick = OnAttackButtonPress;
        listener.parameter = gameObject;
    }
    private void OnAttackButtonPress(GameObject go)
    {
        if (UberNet.HasDisplayName)
        {
            StartCoroutine("TryAttack");
        }
        else
        {
            GameObject loginPanel = GameObject.Find("Player").GetComponent<UIPanelReferences>().LoginPanel;
            loginPanel.GetComponent<LoginUI>().OpenLogin(GameObject.Find("Player").GetComponent<UIPanelReferences>().AttackUI.GetComponent<AttackUI>().DisplayAttackUI);

            SendMessageUpwards("CloseAttackUI");
        }
    }

    private IEnumerator TryAttack()
    {
        bool attack = true;

        // A null expiration or one at or before UberNet.UtcNow means no active shield, so the
        // attack goes ahead without a dialog.
        DateTime? expireDate = GameObject.Find("Player").GetComponent<ShieldManager>().ShieldExpiration;
        if (expireDate != null && expireDate.Value > UberNet.UtcNow)
        {
            PanelConfirmDialog.DialogResponse response = new PanelConfirmDialog.DialogResponse();

            string title;
            string body;
            string accept;
            string decline;
            PanelConfirmDialog.GetLocalizedStrings("ShieldUpWarning", out title, out body, out accept, out decline);
            // Yielding on the dialog coroutine suspends TryAttack until that coroutine ends; only
            // then is response read.
            yield return StartCoroutine(PanelConfirmDialog.Open(title, body, accept, decline, response));
            if (!response.bAcceptClicked)
            {
                attack = false;
            }
        }

        if (attack)
        {
            InitiateAttack();
        }
    }

    /// <summary>
    /// The branches are checked in order, so AttackYourself wins over a set LanritroID, and
    /// matchmaking is the fallback.
    /// </summary>
    private void InitiateAttack()
    {
        ArmyManager am = GameObject.Find("Player").GetComponent<ArmyManager>();
        if (AttackYourself)
        {
            am.InitiateAttackSelf();
        }
        else if (LanritroID != string.Empty)
        {
            am.InitiateAttackLanritro(LanritroID);
        }
        else
        {
            am.InitiateAttackMatchmake(false);
        }
    }
}
