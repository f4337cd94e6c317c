/*
 * Plays a scripted NPC defense mission as a coroutine. After a fixed wait it runs the mission's
 * actions in order, repeating each with the delay DoAction returns. It then waits until the
 * attacking army has no active deployed units and finishes the attack. CancelDefenseMission stops
 * the run at the next check, and a cancelled run neither sets bFinished nor finishes the attack.
 */
using UnityEngine;
using System.Collections;

public class NPCDefensePlayer : MonoBehaviour
{
    public static bool AllowTicketSpawn = false;

    private bool bCancelled = false;
    private Vector3 spawnerLoc;

    public int EarnedDefenseTickets { get; protected set; }

    public bool bFinished { get; protected set; }

    public void InitMission(NPCDefenseData.NPCDefenseMission mission)
    {
        // Static, so this flag is shared by every instance; only missions not yet completed allow
        // ticket spawns.
        AllowTicketSpawn = !mission.bCompleted;
        EarnedDefenseTickets = 0;
        bCancelled = false;
        bFinished = false;
        StartCoroutine(PlayMission(mission));
    }

    IEnumerator PlayMission(NPCDefenseData.NPCDefenseMission mission)
    {
        yield return new WaitForSeconds(2.5f); // wait for atk gui to load

        int curAction = 0;
        while (!bCancelled && curAction < mission.Actions.Length)
        {
            int repeats = mission.Actions[curAction].repeatCount;
            // The do-while runs each action at least once, even for a repeatCount of 0. E.g. with
            // repeatCount 3, repeats counts down 2, 1, 0 and the action runs three times.
            do
            {
                float delay = DoAction(mission.Actions[curAction]);
                yield return new WaitForSeconds(delay);
            } while (--repeats > 0 && !bCancelled);
            curAction++;
        }

        AttackingArmyManager AtkMan = GameObject.Find("AttackingPlayer").GetComponent<AttackingArmyManager>();
        // Null or inactive units count as gone, and the check repeats once a second.
        while (!bCancelled && AtkMan.ActiveDeployedUnits.Exists(u => u != null && u.activeSelf))
        {
            yield return new WaitForSeconds(1.0f);
        }

        if (!bCancelled)
        {
            bFinished = true;
            AtkMan.FinishAttack(false, false);
        }
    }

    public void CancelDefenseMission()
    {
        bCancelled = true;
    }

    private float DoAction(NPCDefenseData.NPCDefenseAction action)
    {
        if (action.actionType == NPCDefenseData.NPCDefenseAction.DefenseActionType.PAUSE)
        {
            return action.extraData;
        }

        CardInfo card = action.card;
        GameObject.Find("AudioManager").GetComponent<AudioMusicManager>().SwitchMusic(AudioMusicManager.MusicModes.ATTACK);

        CardBaseUsage cardBU = card.GetComponent<CardBaseUsage>();
        CardDeployObject cardDepl = cardBU as CardDeployObject;

        // Unit cards are replayed at a valid placement, deploy cards use their defense variant
        // with no target type, and path-disabling cards cast extraData to a target type. Any other
        // card does nothing but still returns repeatDelay.
        if (cardBU as CardSpawnUnit != null)
        {
            cardBU.ReplayUse(cardBU.GetValidPlacementLoc(true));
        }
        else if (cardDepl != null)
        {
            cardDepl.DefenseUse(CardDeployObject.DefenseUsageTargetType.NONE);
        }
        else if (cardBU as CardDisablePath != null)
        {
            (cardBU as CardDisablePath).DefenseUse((CardDisablePath.PreferredTargetType)action.extraData);
        }

        return action.repeatDelay;
    }

    public void EarnDefenseTickets(int amount)
    {
        this.EarnedDefenseTickets += amount;
    }
}
