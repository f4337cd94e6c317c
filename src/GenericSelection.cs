using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Sends OnClicked to whatever a left click's ray hits, unless a UI or override holder is blocking
/// input.
/// </summary>
public class GenericSelection : MonoBehaviour
{
    public enum ESelectionMode
    {
        NORMAL,
        ATTACK,
		REPLAY,
		SELECTION
    }

    public struct SelectionInfo
    {
        public ESelectionMode SelectionMode;
        public RaycastHit HitInfo;

        public SelectionInfo(ESelectionMode mode, RaycastHit hit)
        {
            SelectionMode = mode;
            HitInfo = hit;
        }
    }

    [HideInInspector]
    public bool UIMode;

    public ESelectionMode SelectionMode;
    public LayerMask LayersToCheck = -1;

    /// <summary>
    /// Objects such as open dialogs that each block world clicks; clicks are checked only while
    /// none are registered.
    /// </summary>
    private List<UnityEngine.Object> Overrides;

    private GameObject CurrentSelection;

    // Use this for initialization
    void Start()
    {
        Overrides = new List<UnityEngine.Object>();
    }

    void Update()
    {
        // Don't check for selection if UI is consuming it, or we don't have a main camera
        if(UIMode || Camera.main == null)
        {
            return;
        }

        // Do raycasting if we don't have something blocking our operation currently (like a dialog window)
        if(Overrides.Count == 0 && Input.GetMouseButtonDown(0))
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;

            // Rays reach 500 units and hit only LayersToCheck.
            if(Physics.Raycast(ray, out hit, 500.0f, LayersToCheck) && hit.collider != null)
            {
                SelectionInfo info = new SelectionInfo(SelectionMode, hit);
                // Clear the current selection so the object can disable itself from selection highlight
                if(CurrentSelection != null && hit.collider.gameObject != CurrentSelection)
                {
                    CurrentSelection.BroadcastMessage("OnOtherClicked", info, SendMessageOptions.DontRequireReceiver);
                }

                CurrentSelection = hit.collider.gameObject;
                CurrentSelection.BroadcastMessage("OnClicked", info, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    void LateUpdate()
    {
        // UIMode blocks clicks for one frame only; UI code must set it again every frame it wants
        // to take the input.
        UIMode = false;
    }

    public void SetOverride(UnityEngine.Object obj)
    {
        if(!Overrides.Contains(obj))
        {
            Overrides.Add(obj);
        }
    }

    public void ClearOverride(UnityEngine.Object obj)
    {
        Overrides.Remove(obj);
    }

    public void ClearAllOverrides()
    {
        Overrides.Clear();
    }

    void EnablePlayer(bool bEnable)
    {
        this.enabled = bEnable;
    }
}
