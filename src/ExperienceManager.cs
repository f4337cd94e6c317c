/*
 * Keeps the player's total experience as a long and turns it into a level through a table of
 * cumulative thresholds. The table is extended linearly past its end, and static events fire when
 * experience or level changes. Every static member reads the one instance assigned in Awake, so
 * none can be used before that runs. Timed boosts are Task objects whose ExtraData holds a
 * multiplier as text, ordered from highest to lowest. Each grant is scaled by the first unexpired
 * boost and shown by a pooled floating widget, and only the experience total is saved.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ExperienceManager : MonoBehaviour, ISerializable, ITaskable
{
    private static ExperienceManager instance = null; // static singleton for retrieving info about experience.

    private long internalExperience = 0;
    public delegate void ExpChangeEvent(long newExp);
    public delegate void LevelChangeEvent(int newLevel);
    public static event ExpChangeEvent OnExpChange = null;
    public static event LevelChangeEvent OnLevelChange = null;
    public static event LevelChangeEvent OnLevelLoad = null;

    public static long TotalExperience { get { return instance.internalExperience; } }
    public GameObject ExpEventPrefab = null;
    public GameObject ExpEventParent = null;

    public GameObject ExpUI = null;
    public bool DebugResetXP = false;
    public bool DebugLevelUp = false;
    public bool DebugClearBoosts = false;

    public Color DefaultColor;
    public Color BoostedColor;

    private List<GameObject> UIExpWidgets = new List<GameObject>();

    /// <summary>
    /// Boost tasks kept from highest to lowest multiplier, by the insertion point in AddExpModifier
    /// and by SortTasks after loading; CurrentMultiplier depends on that order.
    /// </summary>
    private List<Task> BoostTasks;

    /// <summary>
    /// Cumulative thresholds: entry i is the most experience that still counts as level i. Past the
    /// table, levels grow by the difference of the last two entries, so at least two entries are
    /// needed.
    /// </summary>
    public int[] ExpNextLevelRequirements;

    /// <summary>
    /// Experience granted for each ExpEventType; an event with no entry grants nothing.
    /// </summary>
    [EnumArrayAttr(typeof(ExpEventType))]
    public int[] EventExperience;

    public static float CurrentMultiplier
    {
        get
        {
            if (instance.BoostTasks.Count == 0)
            {
                return 1.0f;
            }

            // Because the list runs from the highest multiplier down, this returns the strongest
            // boost still running, and boosts never stack. For example, an expired 2.0 ahead of a
            // 1.5 with 30 s left yields 1.5.
            foreach (Task task in instance.BoostTasks)
            {
                if (task.TimeLeft > 0.0)
                {
                    return float.Parse(task.ExtraData);
                }
            }
            return 1.0f;
        }
    }

    public static string ExpMultiplierString
    {
        get
        {
            float amount = CurrentMultiplier;
            // A multiplier of 1.5 gives "+50%"; one of 1.0 or less gives an empty string.
            if (amount <= 1.0f)
            {
                return string.Empty;
            }

            return "+" + Mathf.RoundToInt((amount - 1.0f) * 100.0f) + "%";
        }
    }

    public static int TotalSecondsLeft
    {
        get
        {
            double left = 0.0;
            // AddExpModifier makes each weaker boost outlast the stronger ones, so the longest
            // TimeLeft is when every boost has ended, floored to whole seconds.
            foreach (Task task in instance.BoostTasks)
            {
                if (task.TimeLeft > left)
                {
                    left = task.TimeLeft;
                }
            }
            return Mathf.FloorToInt((float)left);
        }
    }

    public static Color ExpUIColor
    {
        get
        {
            if (ExperienceManager.CurrentMultiplier <= 1.0f)
            {
                return instance.DefaultColor;
            }
            else
            {
                return instance.BoostedColor;
            }
        }
    }
    private void Awake()
    {
        instance = this;
        BoostTasks = new List<Task>();
    }

    private void Start()
    {
        Task.taskMan.RegisterGlobalTaskObject("ExperienceBoost", this);
    }

    public static long GetTotalExpForLevel(int level)
    {
        int index = level - 1;   
        if (index < 0) 
        {
            return 0;
        }
        
        if (instance.ExpNextLevelRequirements.Length > index)
        {
            return instance.ExpNextLevelRequirements[index];
        }

        // Level is above max of lookup table

        long delta = ExtendedLevelDelta;
        // Extrapolated from the last entry. With a table of 100, 300, 600 the delta is 300, so
        // level 5 gives 2 new levels and 600 + 2 * 300 = 1200.
        int numNewLevels = (level - 1) - instance.ExpNextLevelRequirements.Length + 1; // Should be zero or greater
        long amount = numNewLevels * delta + instance.ExpNextLevelRequirements[instance.ExpNextLevelRequirements.Length-1];

        return amount;
    }

    private static long ExtendedLevelDelta
    {
        get
        {
            return instance.ExpNextLevelRequirements[instance.ExpNextLevelRequirements.Length-1] - instance.ExpNextLevelRequirements[instance.ExpNextLevelRequirements.Length - 2];
        }
    }

    public static int Level
    {
        get
        {
            return GetLevelForExp(TotalExperience);
        }
    }

    // What to show player as their level (which is our level plus 1)
    public static int UILevel
    {
        get
        {
            return Level + 1;
        }
    }

    public static int GetLevelForExp(long exp)
    {
        // Get the level for the amount of experience passed.
        int index = System.Array.FindIndex(instance.ExpNextLevelRequirements, x => x >= exp);

        // With the table 100, 300, 600: exp 0 or 100 gives level 0 and 101 gives 1. 700 is past
        // the table, so a remainder of 100 over the delta of 300 adds 0 to the 3 table levels,
        // giving 3.
        if (index == -1)
        {
            // Level is beyond our lookup table, so we assume our last level delta as our delta, and extend levels.

            long delta = ExtendedLevelDelta;
            long numLvls = instance.ExpNextLevelRequirements.Length; // Start past all the table levels
            long expRemainder = exp - instance.ExpNextLevelRequirements[instance.ExpNextLevelRequirements.Length - 1];
            long lvl = (numLvls + (expRemainder / delta)); // Delta should always be greater than 1

            if (lvl >= int.MaxValue)
            {
                return int.MaxValue;
            }
            return (int)lvl;
        }
        return index;
    }

    public static void ExpEvent(int amount, Vector3 position, bool bIsWorldPos, PlayerManager.EGameMode AllowedGameModes = PlayerManager.EGameMode.NORMAL)
    {
        if (amount == 0) return;

        // AllowedGameModes is a flag mask; by default only NORMAL mode grants experience.
        if ((AllowedGameModes & PlayerManager.CurrentGameMode) != 0)
        {
            // Level is read before the grant, so OnLevelChange fires only when this grant crosses
            // a threshold.
            int currentLevel = Level;

            // The boost scales the grant before rounding, so 10 at 1.5 becomes 15, and the widget
            // shows that boosted amount.
            amount = Mathf.RoundToInt((float)amount * CurrentMultiplier);
            instance.ShowExpEvent(amount, position, bIsWorldPos);
            instance.internalExperience += amount;

            if (ExperienceManager.OnExpChange != null)
            {
                ExperienceManager.OnExpChange(instance.internalExperience);
            }

            if (currentLevel != ExperienceManager.Level && ExperienceManager.OnLevelChange != null)
            {
                ExperienceManager.OnLevelChange(ExperienceManager.Level);
            }
        }
    }

    /// <summary>
    /// Grants the experience set for a fixed event at a world position, in normal mode only.
    /// </summary>
    public static void ExpEvent(ExpEventType type, Vector3 position)
    {
        int index = (int)type;
        if (instance.EventExperience != null && index < instance.EventExperience.Length)
        {
            // Passes true so the position is treated as a world position, and keeps the default
            // NORMAL-only mode.
            ExpEvent(instance.EventExperience[index], position, true);
        }
    }

    public static void ReturnExpEvent(GameObject evt)
    {
        // Widgets handed back here are reused by ShowExpEvent instead of new ones being created.
        instance.UIExpWidgets.Add(evt);
    }
    private void ShowExpEvent(int amount, Vector3 position, bool bIsWorldPos)
    {
        // During a tutorial on rails no widget appears, but ExpEvent still adds the experience.
        if (TutorialManager.instance.IsOnRails()) return;

        GameObject expObj = null;
        if (UIExpWidgets.Count == 0)
        {
            expObj = NGUITools.AddChild(ExpEventParent, ExpEventPrefab, false);
        }
        else
        {
            expObj = UIExpWidgets[(UIExpWidgets.Count - 1)];
            UIExpWidgets.RemoveAt(UIExpWidgets.Count - 1);
        }
        expObj.GetComponent<ExpEvent>().Init(amount, position, bIsWorldPos);
    }

    public static void AddExpModifier(float seconds, float totalPercent)
    {
        // totalPercent is a multiplier, not a percent: 1.5 means +50%, and values of 1.0 or less
        // are rejected.
        if (totalPercent <= 1.0f)
        {
            Debug.LogError("Why you try give exp penalty (not currently allowed)??? " + (1 - totalPercent) + "%");
            return;
        }

        var newData = totalPercent.ToString();
        // Finds the first boost not stronger than the new one. It and every weaker boost after it
        // get the new seconds added, so they resume after the new one ends.
        int startIndex = instance.BoostTasks.FindIndex(t => float.Parse(t.ExtraData) <= totalPercent);
        if (startIndex >= 0)
        {
            for (int i = startIndex; i < instance.BoostTasks.Count; i++)
            {
                instance.BoostTasks[i].AdjustTime(seconds);
            }
        }

        // A new task is needed unless an existing boost has the same multiplier text, which was
        // already extended above.
        if ((startIndex < 0) || (instance.BoostTasks[startIndex].ExtraData != newData))
        {
            if (startIndex < 0)
            {
                startIndex = instance.BoostTasks.Count;
            }

            double totalTimeLeft = 0.0;
            for (int i = 0; i < startIndex; i++)
            {
                // The new boost only applies once the stronger ones expire, so it lasts its
                // seconds beyond the longest of them. A 2.0 boost with 60 s left plus a new 1.5
                // for 100 s gives a 160 s task placed after it.
                totalTimeLeft = Math.Max(totalTimeLeft, instance.BoostTasks[i].TimeLeft);
            }
            Task t = new Task(seconds + (int)totalTimeLeft, instance, "ExperienceBoost", newData);
            instance.BoostTasks.Insert(startIndex, t);
        }

        // Boost changes are saved straight away through the player's AutoSave.
        GameObject.Find("Player").GetComponent<PlayerManager>().AutoSave();
    }

    public void TaskComplete(Task task)
    {
        BoostTasks.Remove(task);
    }

    public void TaskLoaded(Task task)
    {
        // Loaded boosts are kept only in NORMAL mode, and they stay in arrival order until
        // LoadComplete runs SortTasks.
        if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL)
        {
            BoostTasks.Add(task);
        }
    }

    // Serialized Reference Id. Should mirror how objects are created!
    public int SerializedReferenceId { get; set; }

    public void ReportPendingTasks(List<Task> tasks)
    {
        tasks.AddRange(BoostTasks);
    }

    private void SortTasks()
    {
        BoostTasks.Sort((Task x, Task y)=>
        {
            // Comparing y against x sorts in descending multiplier order.
            return float.Parse(y.ExtraData).CompareTo(float.Parse(x.ExtraData));
        });
    }

    private void LoadComplete()
    {
        SortTasks();
    }

    public static void TaskRefresh()
    {
        if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL)
        {
            instance.BoostTasks.Clear();
        }
    } 

    public bool Serialize(ISerializeContext ctx)
    {
        bool retVal = true;
        retVal = ctx.SerializeValue<long>("x", ref internalExperience, true) && retVal;
        // On load the boost list is emptied, and OnLevelLoad, not OnLevelChange, gets the level of
        // the loaded total.
        if (ctx.SerializeMode == ESerializeMode.IN)
        {
            BoostTasks.Clear();
            if (ExperienceManager.OnLevelLoad != null)
            {
                ExperienceManager.OnLevelLoad(ExperienceManager.Level);
            }
        }
        return retVal;
    }

    public string SerializedName { get { return "ExperienceManager"; } }
    public bool SerializedDataMissingIsError { get { return true; } }
    public bool CanSerializeOut { get { return true; } }

    private void OnPathEditMode(bool bBuildMode)
    {
        // Relays these messages to ExpUI; only this one tolerates a missing receiver.
        ExpUI.SendMessage("OnPathEditMode", bBuildMode, SendMessageOptions.DontRequireReceiver);
    }
    private void StartAttack()
    {
        ExpUI.SendMessage("StartAttack");
    }

    private void EndAttack()
    {       
        ExpUI.SendMessage("EndAttack");
    }
}
