/*
 * Tracks building selection through GenericSelection click callbacks and provides static IMGUI
 * helpers for a button and a task status label. A SELECTION click marks the building selected,
 * rebuilds one list per sort type and places a window rectangle next to the building on screen; a
 * click elsewhere clears the selection.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
[AddComponentMenu("Uber UI/Building Pop Up")]
public class BuildingPopupUI : MonoBehaviour
{
  public enum BuildingPopupUISortTypes
  {
    HEADER,
    SPEEDUP,
    UPGRADE,
    GENERIC,
    MOVE,
    ROTATE,
    MOREINFO,
    TASKDETAILS,
    MAX,
  };

  private bool selected;
  public delegate bool PopupUICallback();
  public struct BuildingUIInfo
  {
    public PopupUICallback callback;
  }

  private List<BuildingPopupUI.BuildingUIInfo>[] UIInfo;

  Rect windowRect;
  GenericSelection SelectionManager;
  void Awake()
  {
    selected = false;
    // Finds the selection manager once, on the object named "Player".
    SelectionManager = GameObject.Find("Player").GetComponent<GenericSelection>();
  }

  void OnClicked(GenericSelection.SelectionInfo hitInfo)
  {
    if (hitInfo.SelectionMode == GenericSelection.ESelectionMode.SELECTION)
    {
      selected = true;
      Vector3 buildingScreenPosition = Camera.main.WorldToScreenPoint(transform.position);
      // MAX sets the array length, giving one list for each of the 8 sort types before it.
      UIInfo = new List<BuildingPopupUI.BuildingUIInfo>[(int)BuildingPopupUISortTypes.MAX];
      for (int i = 0; i < (int)BuildingPopupUISortTypes.MAX; i++)
      {
        UIInfo[i] = new List<BuildingPopupUI.BuildingUIInfo>();
      }
      if (UIInfo[(int)BuildingPopupUISortTypes.TASKDETAILS].Count > 0)
      {
        // Screen y counts up from the bottom while GUI y counts down from the top, so
        // Screen.height - y converts between them; the offsets place the window 50 px right of and
        // 50 px above the building.
        windowRect = new Rect(buildingScreenPosition.x + 50, Screen.height - buildingScreenPosition.y - 50, 400, 100);
      }
      else
      {
        windowRect = new Rect(buildingScreenPosition.x + 50, Screen.height - buildingScreenPosition.y - 50, 200, 100);
      }
    }
  }

  void OnOtherClicked(GenericSelection.SelectionInfo hitInfo)
  {
    selected = false;
  }
  public static bool DrawGeneric(string label)
  {
    return GUILayout.Button(label);
  }

  public static bool DrawGenericTaskDetails(Task task, string taskName, string finishedStateName, float percentComplete)
  {
    // Rounded up to whole seconds, so 3725.2 s becomes 3726 s and displays as "0d 01h 02m 06s".
    System.TimeSpan timeSpan = System.TimeSpan.FromSeconds(System.Math.Ceiling(task.TimeLeft));

    string timeLeft =
      timeSpan.Days + "d "
      + timeSpan.Hours.ToString("00") + "h "
      + timeSpan.Minutes.ToString("00") + "m "
      + timeSpan.Seconds.ToString("00") + "s";

    string taskLabel = taskName + "\n"
      + timeLeft + "\n"
      + System.Math.Floor(100 * percentComplete) + "% " + finishedStateName;

    if (task.Suspended)
      taskLabel += "\nTASK SUSPENDED\n";

    GUILayout.Label(taskLabel);
    // Always returns false, because a label cannot be clicked.
    return false;
  }

  public static bool DrawGenericTaskDetails(Task task, string taskName, string finishedStateName)
  {
    return DrawGenericTaskDetails(task, taskName, finishedStateName, task.PercentComplete);
  }
}
