/*
 * Shows the challenge button only at or above LevelRequired, with a badge counting incomplete
 * challenges from ChallengeManager. Level changes and level loads toggle visibility. Count changes
 * update the badge and play the tween when bNew is set.
 */
using UnityEngine;

public class ChallengeButton : MonoBehaviour
{
    public GameObject NotificationObj;
    public UITweener NewTween;
    public UILabel NumIncompleteCounter;
    public int LevelRequired;

    void Start()
    {
        NotificationObj.SetActive(false);
        GameObject.Find("Player").GetComponent<ChallengeManager>().onChallengeCountChange += OnChallengeCountChange;
        ExperienceManager.OnLevelChange += HandleOnLevelChange;
        ExperienceManager.OnLevelLoad += HandleOnLevelChange;

        if(ExperienceManager.Level < LevelRequired)
        {
            // Deactivating does not unsubscribe, so HandleOnLevelChange can reactivate the button
            // once the level reaches LevelRequired.
            gameObject.SetActive(false);
        }
    }

    void OnDestroy()
    {
        ExperienceManager.OnLevelChange -= HandleOnLevelChange;
        ExperienceManager.OnLevelLoad -= HandleOnLevelChange;
    }

    void HandleOnLevelChange(int newLevel)
    {
        gameObject.SetActive(LevelRequired <= newLevel);
    }

    void OnChallengeCountChange(int count, bool bNew)
    {
        // A count of zero hides the badge and resets its tween.
        if (count == 0)
        {
            NotificationObj.SetActive(false);
            NewTween.Reset();
        }
        else
        {
            NumIncompleteCounter.text = count.ToString();
            NotificationObj.SetActive(true);
            if (bNew)
            {
                NewTween.Play(true);
            }
        }
    }

    void OnClick()
    {
        NewTween.Play(true); NewTween.Reset(); NewTween.Play(true);

        NewTween.enabled = false;
    }
}
