using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Attaching this script to an object will make the parent panel's list (if any) align itself so that the dragged
/// object is always centered. If the panel is using a UICenterOnChild script, then this functionality is
/// already built in.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Center Scroll View on Child")]
public class DragListCenterOnChild : MonoBehaviour
{
	public float springStrength = 8f;
	public SpringPanel.OnFinished onFinished;

	FastDragList dragList;
	/// <summary>
	/// Index in data space, not in the loaded item list.
	/// </summary>
	int mCenteredIndex = 0;
	public int centeredIndex
	{
		get
		{
			return mCenteredIndex;
		}
	}

	void OnEnable()
	{ 
		Recenter(); 
	}

	void OnDragFinished() { if (enabled) Recenter(); }

	void PositionReset()
	{
		mCenteredIndex = 0;
	}
	
	/// <summary>
	/// Recenter the draggable list on the center-most child.
	/// </summary>

	public void Recenter()
	{
		// Automatically locate the scroll view
		if (dragList == null)
		{
			dragList = GetComponent<FastDragList>();
			
			if (dragList == null)
			{
				Debug.LogWarning(GetType() + " requires " + typeof(FastDragList) + " on its object in order to work", this);
				enabled = false;
				return;
			}
			// Hooks drag end so the list re-centres after each flick.
			dragList.onDragFinished = OnDragFinished;
		}


		// Calculate the panel's center along the list
		float center = dragList.currentPositionOriented;
		// With left justification, position 0 is the list's left edge, so half the view width
		// minus half a cell is added to measure from the view's centre.
		if(dragList.LeftJustify)
			center += -(dragList.CellSize / 2) + dragList.TotalWidth / 2;
		
		// Offset this value by the momentum
		float x = center - dragList.currentMomentum * (dragList.momentumAmount * 0.1f);
		
		// Reset the momentum
		if (dragList.currentMomentum != 0f)
			dragList.currentMomentum = 0f;


		// Determine the index of the item that's closest to the panel's center
		int index;

		// Positions past either end clamp to the first or last item; the middle rounds to the
		// nearest cell, e.g. x = -250 with CellSize 100 gives index 3.
		if (x > 0)
			index = 0;
		else if (x<  - dragList.NumItems * dragList.CellSize)
		{
			index =  dragList.NumItems - 1;
		}
		else
			index = Mathf.Min(Mathf.RoundToInt(-x/ dragList.CellSize), Mathf.Max(dragList.NumItems - 1, 0));


		// Keeps a left-justified, restricted list from centring so far right that empty cells show
		// past the end; never below 0.
		if (dragList.LeftJustify && dragList.restrictWithinPanel
			&& index+dragList.TotalItems > dragList.NumItems + 1)
		{
			index = dragList.NumItems + 2 - dragList.TotalItems;
			if (index < 0)
				index = 0;
		}
		
		mCenteredIndex = index;
		
		// Calculate the constrained position
		float cx;
		if (!dragList.LeftJustify)
			cx=mCenteredIndex*dragList.CellSize;
		else
			cx=-dragList.ConstrainPadding+(mCenteredIndex*dragList.CellSize)+(dragList.TotalWidth / 2)-(dragList.CellSize/2);

		// Spring the panel to this calculated position
		dragList.Spring(-cx, springStrength);

		// Notify the recipient of the change
		GameObject centeredObject = dragList.GetObjectFromIndex(mCenteredIndex);

		if (centeredObject != null)
			BroadcastMessage("UICenteredOnChild", centeredObject, SendMessageOptions.DontRequireReceiver);
	}

	public void CenterOnSpecificChild(GameObject obj)
	{
		// Automatically locate the scroll view
		if (dragList == null)
		{
			dragList = GetComponent<FastDragList>();

			if (dragList == null)
			{
				Debug.LogWarning(GetType() + " requires " + typeof(FastDragList) + " on its object in order to work", this);
				enabled = false;
				return;
			}
			dragList.onDragFinished = OnDragFinished;
		}

		CenterOnSpecificChild(dragList.GetIndexFromObject(obj));
	}

	public void CenterOnSpecificChild(int index, bool snap = false)
	{
		// Automatically locate the scroll view
		if (dragList == null)
		{
			dragList = GetComponent<FastDragList>();

			if (dragList == null)
			{
				Debug.LogWarning(GetType() + " requires " + typeof(FastDragList) + " on its object in order to work", this);
				enabled = false;
				return;
			}
			dragList.onDragFinished = OnDragFinished;
		}

		// Out-of-range indices are ignored and leave the current centre unchanged.
		if (index < 0 || index >= dragList.NumItems)
			return;

		mCenteredIndex = index;

		float cx;
		if (!dragList.LeftJustify)
			cx = mCenteredIndex * dragList.CellSize;
		else
			cx = -dragList.ConstrainPadding + (mCenteredIndex * dragList.CellSize) + (dragList.TotalWidth / 2) - (dragList.CellSize / 2);

		// Spring the panel to this calculated position
		if (!snap)
		    dragList.Spring(-cx, springStrength);
		else
		{
			// Vertical lists store position with the sign flipped, so the target is negated for
			// horizontal only.
			dragList.MoveAbsolute((dragList.arrangement == FastDragList.Arrangement.Horizontal ? -1 : 1) * cx);
			dragList.DisableSpring();
		}
	}

	void ListItemInserted(KeyValuePair<int, GameObject> itemData)
	{
		// A centred item built after the spring started still gets the centred message once it
		// appears.
		if(mCenteredIndex == itemData.Key)
		{
			BroadcastMessage("UICenteredOnChild", itemData.Value,  SendMessageOptions.DontRequireReceiver);
		}
	}
}
