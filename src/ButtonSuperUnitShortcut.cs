/*
 * Drives a shortcut button for one SuperUnit. It switches between an attack layout that shows the
 * deployed unit's health and a normal layout that shows fatigue progress. SetSuperUnit assigns the
 * unit and picks the layout from PlayerManager's game mode. UpdateDisplay redraws the level, icon
 * and mode-specific bar, and Update refreshes the bars every frame. A matching card sent to
 * AbsorbSuperUnitCard shrinks while it moves toward the button, then is destroyed.
 */
using UnityEngine;
using System.Collections;

public class ButtonSuperUnitShortcut : MonoBehaviour
{
    public SuperUnit MyUnit;
    public GameObject FatigueObject;
    public UILabel FatigueTimeLabel;
    public UISlider FatigueSlider;

    public UISlider HealthSlider;

    public UILabel LevelLabel;

    public UIGrid AbilityGrid;
    public GameObject AbilityButtonPrefab;

    public UISprite SuperToyIcon;

    /// <summary>
    /// MyUnit must be set before the first frame, since every branch reads it.
    /// </summary>
    void Update()
    {
        if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING)
        {
            if (MyUnit.DeployedObject != null)
            {
                HealthSlider.sliderValue = MyUnit.DeployedObject.GetComponent<Attackable>().CurrentHealthPercent;
            }
            else
            {
                // When the deployed unit is gone during an attack, the button hides itself and
                // passes the unit upward in SuperUnitChanged.
                gameObject.SetActive(false);
                SendMessageUpwards("SuperUnitChanged", MyUnit);
            }
        }
        else if (MyUnit.IsFatigued && MyUnit.GetFatigueTask() != null)
        {
            FatigueSlider.sliderValue = MyUnit.GetFatigueTask().PercentComplete;
            FatigueTimeLabel.text = UITools.GetTimeLeftString((int)MyUnit.GetFatigueTask().TimeLeft); 
        }
        else
        {
            FatigueObject.SetActive(false);
        }
    }


    public void SetSuperUnit(SuperUnit inUnit)
    {
        MyUnit = inUnit;

        if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING)
        {
            SetAttackMode();
        }
        else
        {
            SetNormalMode();
        }
    }
    private void ClearAbilityButtons()
    {
    }
    private void SetAttackMode()
    {
        ClearAbilityButtons();
        FatigueObject.SetActive(false);
        UpdateDisplay();
    }
    private void SetNormalMode()
    {
        gameObject.SetActive(true);
        ClearAbilityButtons();

        FatigueObject.SetActive(MyUnit.IsFatigued);
        HealthSlider.gameObject.SetActive(false);
        UpdateDisplay();
    }

    public void UpdateDisplay()
    {
        // CurrentLevel is displayed plus one, so level 0 shows as 1.
        LevelLabel.text = (1 + MyUnit.CurrentLevel).ToString();
        SuperToyIcon.spriteName = MyUnit.CardPrefabSpawn.CardImageName;

        if (PlayerManager.CurrentGameMode != PlayerManager.EGameMode.ATTACKING)
        {
            if (MyUnit.IsFatigued)
            {
                Task t = MyUnit.GetFatigueTask();
                if (t != null)
                {
                    FatigueSlider.sliderValue = MyUnit.GetFatigueTask().PercentComplete;
                    FatigueTimeLabel.text = UITools.GetTimeLeftString((int)MyUnit.GetFatigueTask().TimeLeft);
                }
            }
        }
        else if (MyUnit.DeployedObject != null)
        {
            // Reactivating here lets a button hidden by Update come back when the unit is deployed
            // again.
            gameObject.SetActive(true);
            HealthSlider.gameObject.SetActive(true);
            HealthSlider.sliderValue = MyUnit.DeployedObject.GetComponent<Attackable>().CurrentHealthPercent;
        }
        else
        {
            HealthSlider.gameObject.SetActive(false);
        }
    }

    private void CreateAbilityButtons()
    {
    }
	public void SuperUnitChanged(SuperUnit unit)
	{
		if(MyUnit == unit)
        {
            UpdateDisplay();
        }
	}
	void OnClick()
	{
	}
    private void AbsorbSuperUnitCard(PreSpawnUnitInfo psui)
    {
        // Only a card whose usage prefab name equals this unit's spawn card name is absorbed.
        if (psui.UsagePrefab.name == MyUnit.CardPrefabSpawn.name)
        {
            TweenScale ts;
            // The shrink and the move both use 0.3 s, so the card reaches the button about when it
            // finishes shrinking.
            ts = TweenScale.Begin(psui.gameObject, 0.3f, new Vector3(0.001f, 0.001f, 0.001f));
            ts.onFinished = this.OnFinishedTween;
            StartCoroutine(LerpCardPos(psui.gameObject, 0.3f));
        }
    }

    private IEnumerator LerpCardPos(GameObject obj, float time)
    {
        // The button's screen position is taken once. Each frame it is cast through the main
        // camera onto the world plane y = 1 to find the card's destination.
        Vector3 screenPos = UICamera.mainCamera.WorldToScreenPoint(transform.position);
        Vector3 startPos = obj.transform.position;

        float amount = 0.0f;

        float startTime = Time.timeSinceLevelLoad;
        // The loop ends once OnFinishedTween deactivates the card or the card is destroyed.
        while (obj != null && obj.activeSelf)
        {
            Ray ray = Camera.main.ScreenPointToRay(screenPos);
            // Solves origin.y + dist * direction.y = 1 for dist, the distance along the ray to the
            // plane y = 1.
            float dist = (1 - ray.origin.y) / ray.direction.y;
            Vector3 dest = ray.GetPoint(dist);

            // amount rises linearly with elapsed time, e.g. 0.15 s into a 0.3 s move gives 0.5,
            // halfway from start to destination.
            amount = (Time.timeSinceLevelLoad - startTime) / time;
            obj.transform.position = startPos + ((dest - startPos) * amount);
            yield return 0;
        }
    }

    void OnFinishedTween(UITweener tween)
    {
        // Deactivating before Destroy makes activeSelf false at once, which stops LerpCardPos even
        // though Unity finishes the destroy later in the frame.
        tween.gameObject.SetActive(false);
        Destroy(tween.gameObject);
    }
}
