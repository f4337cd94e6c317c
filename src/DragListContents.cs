using UnityEngine;

/// <summary>  
/// The content of the panel needs to have this script attached in order for the scroll view to work.
/// </summary>

[AddComponentMenu("NGUI/Examples/Drag Scroll View")]
public class DragListContents : MonoBehaviour
{
	public FastDragList dragList;

	protected virtual void Start ()
	{
		if (dragList == null)
		{
			dragList = NGUITools.FindInParents<FastDragList>(gameObject);
		}
	}

	/// <summary>
	/// Press event, sent by the UICamera.
	/// </summary>

	protected virtual void OnPress (bool pressed) 
	{
		// Events are dropped while this object or component is off, or when no list was found.
		if (enabled && NGUITools.GetActive(gameObject) && dragList != null)
			dragList.Press(pressed);
	}

	/// <summary>
	/// Drag event, sent by the UICamera.
	/// </summary>

	protected virtual void OnDrag (Vector2 delta)
	{
		if (enabled && NGUITools.GetActive(gameObject) && dragList != null)
			dragList.Drag();
	}

	protected virtual void OnScroll (float delta) 
	{
		if (enabled && NGUITools.GetActive(gameObject) && dragList != null)
			dragList.Scroll(delta);
	}
}
