/*
 * Shows a randomly chosen currency reward as a popup. The popup bounces in, then shrinks out and
 * destroys itself when its lifetime ends, unless it receives GiveReward first. Start picks the
 * reward and fills the label, and SetLifeTime restarts the expiry coroutine. GiveReward sends the
 * chosen reward to the Player object and up the parent chain, then destroys the popup.
 */
using UnityEngine;
using System.Collections;

public class ButtonBullseyeReward : MonoBehaviour
{
    public UILabel RewardAmount;
    private ModifyCurrencyParam Reward;
    public ModifyCurrencyParam[] Rewards;
    public GameObject RewardEffectPrefab;
    public GameObject TapHint;
    public float LifeTime = 2.0f;

    private void Start()
    {
        // SetReward must run before the label is filled so that Reward is assigned, and Rewards
        // needs at least one entry for its index lookup.
        SetReward();
        RewardAmount.text = "+" + Reward.DeltaAmount.ToString();

        TweenScale ts = gameObject.GetComponent<TweenScale>();
        ts.method = UITweener.Method.BounceIn;
        ts.duration = 0.25f;
        ts.Play(true);
    }
    private void TestPress()
    {BroadcastMessage("GiveReward");
    }
    public void SetLifeTime(float lt)
    {
        LifeTime = lt;
        // Stopping by name first means a repeated SetLifeTime call restarts the countdown instead
        // of running a second timer.
        StopCoroutine("LifeTimeImpl");
        StartCoroutine("LifeTimeImpl");
    }
    private IEnumerator LifeTimeImpl()
    {
        // The wait is shortened by the tween length so the shrink ends at LifeTime, e.g. LifeTime
        // 2.0 waits 1.75 s and then tweens for 0.25 s.
        yield return new WaitForSeconds(LifeTime - 0.25f);

        TweenScale ts = gameObject.GetComponent<TweenScale>();
        ts.method = UITweener.Method.EaseOut;
        ts.duration = 0.25f;
        ts.Play(false);

        yield return new WaitForSeconds(0.25f);

        NGUITools.Destroy(gameObject);
    }
    private void SetReward()
    {
        // Random.Range with int arguments excludes the upper bound, so any index from 0 to Length
        // - 1 can be picked.
        Reward = Rewards[Random.Range(0, Rewards.Length)];
    }
    private void GiveReward()
    {
        if (TapHint != null) //could have expired already or changed update rates!
        {
            TapHint.SetActive(false);
        }

        if (RewardEffectPrefab != null)
        {
            Vector3 instantiationPos = gameObject.transform.position;
            instantiationPos.z = 181.0f;
            Instantiate(RewardEffectPrefab, instantiationPos, RewardEffectPrefab.transform.rotation);
        }

        // The same Reward object goes to the Player's components and then to this popup's parents.
        GameObject.Find("Player").BroadcastMessage("ModifyCurrency", Reward);
        SendMessageUpwards("AddReward", Reward);

        NGUITools.Destroy(gameObject);
    }
    private void ShowTapHint()
    {
        if (TapHint != null)
        {
            TapHint.SetActive(true);
        }
    }
}
