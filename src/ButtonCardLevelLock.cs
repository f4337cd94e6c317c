/*
 * Shows a lock overlay on a purchase card while the player's level is below RequiredLevelToBuy. It
 * refreshes when the buy panel opens and on every ExperienceManager level change, and unsubscribes
 * in OnDestroy.
 */
using UnityEngine;

public class ButtonCardLevelLock : MonoBehaviour
{
    public GameObject LevelObject;

    public int RequiredLevelToBuy;
    public UILabel LabelRequiredLevel;

    void Start()
    {
        ExperienceManager.OnLevelChange += LevelChanged;
    }
    void OnDestroy()
    {
        ExperienceManager.OnLevelChange -= LevelChanged;
    }
    void OpenBuyBoosters()
    {
        UpdateLocks();
    }
    void UpdateLocks()
    {
        // The label shows the raw value plus one, e.g. 4 displays 5, while the comparison below
        // uses the raw value.
        LabelRequiredLevel.text = (RequiredLevelToBuy + 1).ToString();

        if (ExperienceManager.Level >= RequiredLevelToBuy)
        {
            LevelObject.SetActive(false);
        }
        else
        {
            LevelObject.SetActive(true);
        }
    }
    void LevelChanged(int newLevel)
    {
        UpdateLocks();
    }
}
