/*
 * A scrolling list that keeps only the items near the visible width instantiated, creating them
 * through a caller's factory and releasing them through a free callback. Init supplies the count,
 * factory and free callbacks, and the list is built by whichever of Init and Start runs second.
 * Drag, scroll, momentum, the spring and the Autoscroll coroutine all change one scalar position
 * and then call UpdateItems, which trims and adds items at both ends and lays them out. The item
 * under a drag is kept alive while it scrolls out of range until the press ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A scroll view'esque list that only keeps the items in view instantiated.
/// Items are created and freed on demand while the list is moved via dragging
/// or scrolling.
/// </summary>

public class FastDragList : IgnoreTimeScale
{
	public enum Arrangement { Horizontal, Vertical }

	public Arrangement arrangement=Arrangement.Horizontal;
	/// <summary>
	/// UpdateItems and TotalItems divide by CellSize, so it must be above zero before the list is
	/// built.
	/// </summary>
	public float CellSize = 0;
	public float TotalWidth = 0;

	public delegate GameObject CreateListItemDelegate(int index);
	public delegate int GetMaxItemsDelegate();
	public delegate void FreeItemDelegate(GameObject obj);
	CreateListItemDelegate CreateListItem;
	GetMaxItemsDelegate GetMaxItems;
	FreeItemDelegate FreeItem;


	public float scrollWheelFactor = 0;

	public delegate void OnDragFinished();
	public OnDragFinished onDragFinished;

	GameObject mDragObject = null;
	/// <summary>
	/// -1 means no list item is being dragged.
	/// </summary>
	int mDragObjectIndex = -1;
	Vector3 mMomentum = Vector3.zero;
	public float ConstrainPadding = 0.0f;
	public GameObject BackingCollider;

	public List<GameObject> GetItems() { return items; }

	const string nullString = "Null object in InsertItem";


	void Awake () { mTrans = transform; }

	/// <summary>
	/// If Start has already run, the list is rebuilt here; otherwise Start builds it. A null free
	/// callback falls back to InternalFreeItem, which destroys the object.
	/// </summary>
	public void Init(GetMaxItemsDelegate maxItemsFunc, CreateListItemDelegate createItemFunc, FreeItemDelegate freeItemFunc = null)
	{
		InitCalled = true;
		GetMaxItems = maxItemsFunc;
		CreateListItem = createItemFunc;
		FreeItem = freeItemFunc ?? InternalFreeItem;

		if (mStarted)
		{
			FinishInit();
		}
	}

	// Use this for initialization
	void Start () 
	{ 
		mStarted = true;
		if(GetMaxItems != null && CreateListItem != null)
			FinishInit();
	}

	void FinishInit()
	{
		foreach(GameObject go in items)
		{
			FreeItem(go);
		}
		items.Clear();
		UpdateItems();
	}

	/// <summary>
	/// Frees every loaded item and rebuilds from the data. With a reset on a left-justified list, a
	/// width of 400 and cells of 100 put the position at 150, so the first cell sits centred.
	/// </summary>
	public void InvalidateItems(bool bResetPosition = false)
	{
		if(mDragObject != null)
		{
			// Only a dragged object outside items is freed here; the loop below frees the rest.
			if(!items.Contains(mDragObject))
				FreeItem(mDragObject);

			mDragObject = null;
			mDragObjectIndex = -1;
		}

		foreach(GameObject go in items)
		{
			FreeItem(go);
		}
		items.Clear();

		if(bResetPosition)
		{
			if(!LeftJustify)
			{
				currentPosition = 0;
				currentBaseIndex = 0;
			}
			else
			{
				currentPosition = TotalWidth / 2 - CellSize / 2;
				currentBaseIndex =  -NumItems / 2 ;
			}


			DisableSpring();
			// Lets companions such as DragListCenterOnChild reset their state.
			SendMessage("PositionReset", SendMessageOptions.DontRequireReceiver);
		}

		UpdateItems();
	}
	void InternalFreeItem(GameObject obj)
	{
		if(obj != null)
		{
			obj.SetActive(false);
			Destroy(obj);
		}
	}
	/// <summary>
	/// Takes a position in items, not a data index. The dragged object is not freed, so InsertItem
	/// can reuse it if it scrolls back.
	/// </summary>
	void RemoveItem(int index)
	{
		if(index < items.Count)
		{
			if(mDragObject != items[index])
				FreeItem(items[index]);
			items.RemoveAt(index);
		}
	}

	public void ItemRemoved(int index)
	{
		RemoveItem(index);
		UpdateItems();
	}

	void InsertItem(int dataIndex, int listIndex)
	{
		GameObject go;
		// Reusing the dragged object keeps the touch attached to the same GameObject.
		if(dataIndex == mDragObjectIndex && mDragObject != null)
		{
			go = mDragObject;
		}
		else
			go = CreateListItem(dataIndex);

		if(go == null)
		{
			Debug.LogError(nullString);
			return;
		}
		items.Insert(listIndex, go);
 		go.transform.parent=transform;
		go.transform.localScale=Vector3.one;
		go.layer = gameObject.layer;
		// DragListCenterOnChild listens for this to re-announce its centred child.
		SendMessage("ListItemInserted", new KeyValuePair<int, GameObject>(dataIndex, go), SendMessageOptions.DontRequireReceiver);
	}

 
	/// <summary>
	/// Works out the data range in view. For example, with a horizontal list, width 400, cells 100
	/// and position -450: startNum = floor((450-200)/100) = 2 and endNum = 2+5 = 7. Items outside
	/// [2,7) are removed and missing ones are added at either end.
	/// </summary>
	void UpdateItems()
	{
		if (GetMaxItems == null)
			return;

		
		// startNum can be negative near the start; at position 0 it is -2. Negative indices are
		// skipped by both fill loops.
		int startNum = Mathf.Min( Mathf.FloorToInt( (-currentPositionOriented - (TotalWidth / 2))/ CellSize), GetMaxItems());
		int endNum = Mathf.Min(startNum + TotalItems, GetMaxItems());
				
		// currentFirstCardIndex is the data index of items[0].
		currentFirstCardIndex = Mathf.Max(currentBaseIndex, 0);
		int currentLastCardIndex = currentFirstCardIndex + items.Count;
		
		while(startNum> currentFirstCardIndex && items.Count > 0)
		{
			RemoveItem(0);
			currentFirstCardIndex ++;
		}

		// When every item has been dropped, loading jumps straight to the new start.
		if(items.Count == 0 && startNum > currentFirstCardIndex)
			currentFirstCardIndex = startNum;

		while( endNum < currentLastCardIndex && items.Count > 0)
		{
			RemoveItem( items.Count - 1);
			currentLastCardIndex --;
		}
		if(items.Count ==0 && currentLastCardIndex > endNum)
			currentLastCardIndex = endNum;

		// Counts downward and inserts at 0, so items stay in ascending data order.
		for(int i = Mathf.Min(currentFirstCardIndex-1, currentLastCardIndex - 1 ); i >= startNum ; i--)
		{
			if (i < 0) break;
			InsertItem(i, 0);
		}

		for(int i = Mathf.Max(currentLastCardIndex, startNum ); i < endNum ; i++)
		{
			if (i < 0) continue;
			InsertItem(i, items.Count);
		}
		
		
		currentBaseIndex = startNum;
		currentFirstCardIndex = Mathf.Max(currentBaseIndex, 0);
		
		RepositionItems();
	}

	/// <summary>
	/// Horizontal x is index*CellSize+currentPosition, and vertical y is
	/// currentPosition-index*CellSize. At position -450, index 3 sits at x -150. The other
	/// coordinates are left as they are.
	/// </summary>
	public void RepositionItems()
	{
		Vector3 pos=Vector3.zero;
		
		for(int i = 0; i < items.Count; i++)
		{
			if (arrangement == Arrangement.Horizontal)
			{
				pos.x=((currentFirstCardIndex+i)* CellSize)+currentPosition;
				pos.y=items[i].transform.localPosition.y;
			}
			else
			{
				pos.x=items[i].transform.localPosition.x;
				pos.y=currentPosition-((currentFirstCardIndex + i) * CellSize);
			}
			pos.z=items[i].transform.localPosition.z;
			items[i].transform.localPosition=pos;
		}


		// Stretches the backing collider over the loaded items: 5 items of 100 give a width of
		// 500, centred 200 past the first item. It is hidden when nothing is loaded.
		if(BackingCollider != null && items.Count > 0)
		{
			BackingCollider.SetActive(true);
			Vector3 pos2 = BackingCollider.transform.position;
			Vector3 scale2 = BackingCollider.transform.localScale;
			Vector3 pos2local = items[0].transform.localPosition;
			if (arrangement == Arrangement.Horizontal){
				scale2.x = items.Count * CellSize;		
				pos2local.x = items[0].transform.localPosition.x + (items.Count - 1) * CellSize / 2;
				pos2 = transform.TransformPoint(pos2local);
				pos2.y = BackingCollider.transform.position.y;
				pos2.z = BackingCollider.transform.position.z;
			}
			else{
				scale2.y = items.Count * CellSize;
				pos2local.y = items[0].transform.localPosition.y - (items.Count - 1) * CellSize / 2;
				pos2 = transform.TransformPoint(pos2local);
				pos2.x = BackingCollider.transform.position.x;
				pos2.z = BackingCollider.transform.position.z;
			}
			BackingCollider.transform.localScale = scale2;
			BackingCollider.transform.position = pos2;
					
		}
		else if (BackingCollider != null)
			BackingCollider.SetActive(false);
	}

	/// <summary>
	/// Press event, sent by the UICamera.
	/// </summary>

	public void Press (bool pressed)
	{
		// The first drag frame records totalDelta as an offset, so the list does not jump by the
		// distance already moved.
		if (smoothDragStart && pressed)
		{
			mDragStarted = false;
			mDragStartOffset = Vector2.zero;
		}

		if (enabled && NGUITools.GetActive(gameObject))
		{
			if (!pressed && mDragID == UICamera.currentTouchID) mDragID = -10;

			mShouldMove = shouldMove;
			if (!mShouldMove) return;
			mPressed = pressed;

			// A press stops momentum and springing and builds a plane through the hit point; Drag
			// intersects its rays with this plane.
			if (pressed)
			{
				// Remove all momentum on press
				mMomentum = Vector3.zero;
				mScroll = 0f;

				// Disable the spring movement
				DisableSpring();

				// Remember the hit position
				mLastPos = UICamera.lastHit.point;
								
				// Create the plane to drag along
				mPlane = new Plane(mTrans.rotation * Vector3.back, mLastPos);
			}
			else
			{
				// If we have restrictions, let's spring back
				if (restrictWithinPanel && dragEffect == DragEffect.MomentumAndSpring)
				RestrictWithinBounds(false);

				if (onDragFinished != null)
					onDragFinished();
				if(mDragObject != null)
				{
					if(!items.Contains(mDragObject))
						FreeItem(mDragObject);
					mDragObject = null;
					mDragObjectIndex = -1;
				}
			}
		}
	} 

	/// <summary>
	/// Performs the release steps without checking touch or active state.
	/// </summary>
	public void ClearDrag()
	{
		// If we have restrictions, let's spring back
		if (restrictWithinPanel && dragEffect == DragEffect.MomentumAndSpring)
			RestrictWithinBounds(false);
		if (onDragFinished != null)
			onDragFinished();
		if(mDragObject != null)
		{
			if(!items.Contains(mDragObject))
				FreeItem(mDragObject);
			mDragObject = null;
			mDragObjectIndex = -1;
		}
	}

	/// <summary>
	/// Returns how far the oriented position lies outside its allowed range, or 0 inside it. With
	/// width 400, cells 100, padding 50 and 10 items: amt 900 ≥ 400, so the range is [-1050, 150],
	/// and position 200 returns -50.
	/// </summary>
	float CalculateConstrainOffset()
	{
		float leftDiff = TotalWidth/2 - ConstrainPadding;
		float rightDiff = -TotalWidth/2 + ConstrainPadding;	
		
		float amt = (GetMaxItems()-1) * CellSize;
		if(amt >= Mathf.FloorToInt(TotalWidth / CellSize) * CellSize)
		{
			leftDiff = TotalWidth / 2 - ConstrainPadding;
			rightDiff = -amt-TotalWidth/2 + ConstrainPadding;	
		}
		else
		{
			// When the items fill less than the view, only the upper bound moves down, by amt.
			leftDiff -= (amt);
		}
		
		if(currentPositionOriented < rightDiff)
		{
			return rightDiff - currentPositionOriented;
		}
		else if (currentPositionOriented > leftDiff)
		{
			return leftDiff - currentPositionOriented;
		}
		return 0;
	}

	/// <summary>
	/// Returns true when a correction was needed. The correction is a spring unless instant is set
	/// or the effect isn't MomentumAndSpring, in which case the list jumps and momentum is cleared.
	/// </summary>
	public bool RestrictWithinBounds (bool instant)
	{	
		float amount = CalculateConstrainOffset();

		if (Mathf.Abs(amount) > 0.001f)
		{
			if (!instant && dragEffect == DragEffect.MomentumAndSpring)
			{
				Spring(currentPositionOriented + amount, 13f);
			}
			else
			{
				// MoveRelative works in raw position units, so vertical lists negate the oriented
				// amount.
				MoveRelative(arrangement == Arrangement.Horizontal ? amount : -amount);
				mMomentum = Vector3.zero;
				mScroll = 0f;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Drag event, sent by the UICamera.
	/// </summary>

	public void Drag ()
	{
		// Drag input is ignored while autoscrolling.
		if(AutoscrollDirection != 0)
			return;

		if (enabled && NGUITools.GetActive(gameObject) && mShouldMove)
		{
			if (mDragID == -10) mDragID = UICamera.currentTouchID;

			// Remembers the touched list item so that UpdateItems keeps it alive while it is off
			// screen.
			if(mDragObject != UICamera.currentTouch.dragged)
			{
				mDragObject = UICamera.currentTouch.dragged;
				mDragObjectIndex = GetIndexFromObject(mDragObject);
				if(mDragObjectIndex == -1)
				{
					mDragObject = null;
				}
			}

			UICamera.currentTouch.clickNotification = UICamera.ClickNotification.BasedOnDelta;
			
			if (smoothDragStart && !mDragStarted)
			{
				mDragStarted = true;
				mDragStartOffset = UICamera.currentTouch.totalDelta;
			}
			
			Ray ray = smoothDragStart ?
				UICamera.currentCamera.ScreenPointToRay(UICamera.currentTouch.pos - mDragStartOffset) :
			UICamera.currentCamera.ScreenPointToRay(UICamera.currentTouch.pos);
			
			float dist = 0f;

			if (mPlane.Raycast(ray, out dist))
			{
				Vector3 currentPos = ray.GetPoint(dist);
				Vector3 offset = currentPos - mLastPos;
				mLastPos = currentPos;
				
				if (offset.x != 0f || offset.y != 0f  )
				{
					// Keeps only the component along the list axis: converts to local space, masks
					// it with scale and converts back.
					offset = mTrans.InverseTransformDirection(offset);
					offset.Scale(scale);
					offset = mTrans.TransformDirection(offset);
				}
				
				// Adjust the momentum
				mMomentum = Vector3.Lerp(mMomentum, mMomentum + offset * (0.01f * momentumAmount), 0.67f);

				// Move the panel
				if (!iOSDragEmulation)
				{
					MoveAbsolute(offset);
				}
				else
				{
					// Out of bounds, movement and momentum are halved to give a rubber-band feel.
					float constrainOffset = CalculateConstrainOffset();
					
					if (Mathf.Abs(constrainOffset) > 0.001f)
					{	
						MoveAbsolute(offset * 0.5f);
						mMomentum *= 0.5f;
					}
					else MoveAbsolute(offset);
				}
				
				// We want to constrain the UI to be within bounds
				if (restrictWithinPanel && dragEffect != DragEffect.MomentumAndSpring)
					RestrictWithinBounds(true);
			}
		}
	}

	/// <summary>
	/// Scroll event, sent by the UICamera.
	/// </summary>

	public void Scroll (float delta)
	{
		// Accumulates wheel input in mScroll and restarts when the direction flips; LateUpdate
		// turns it into momentum.
		if(AutoscrollDirection != 0)
			return;


		if (enabled && NGUITools.GetActive(gameObject) && scrollWheelFactor != 0f)
		{
			DisableSpring();
			mShouldMove = shouldMove;
			if (Mathf.Sign(mScroll) != Mathf.Sign(delta)) mScroll = 0f;
			mScroll += delta * scrollWheelFactor;
		}
	}

	void LateUpdate ()
	{
		if(!Application.isPlaying)
			return;

		float delta = UpdateRealTimeDelta();

		if(AutoscrollDirection != 0)
			return;
 
		// Apply momentum
		if (mShouldMove && !mPressed)
		{
			// mScroll pushes the momentum along the list axis; mScroll 2 subtracts 0.1 from it.
			mMomentum -= scale * (mScroll * 0.05f);

			if (mMomentum.magnitude > 0.0001f)
			{
				mScroll = NGUIMath.SpringLerp(mScroll, 0f, 20f, delta);

				Vector3 offset = NGUIMath.SpringDampen(ref mMomentum, 9f, delta);
				MoveAbsolute(offset);

				if (restrictWithinPanel)
					RestrictWithinBounds(false);

				// Fires once the momentum has died out, which lets DragListCenterOnChild recentre.
				if (mMomentum.magnitude < 0.0001f && onDragFinished != null)
					onDragFinished();
				return;
			}
			else
			{
				mScroll = 0f;
				mMomentum = Vector3.zero;
			}
		}
		else
		{
			mScroll = 0f;
		}
		// Dampen the momentum
		NGUIMath.SpringDampen(ref mMomentum, 9f, delta);
	}

	/// <summary>
	/// Move the list by the specified offset.
	/// </summary>

	public void MoveAbsolute (Vector3 absolute)
	{
		Vector3 a = mTrans.InverseTransformPoint(absolute);
		Vector3 b = mTrans.InverseTransformPoint(Vector3.zero);
		MoveRelative(a - b);
	}

	/// <summary>
	/// Sets the raw position, not the oriented one, so vertical callers pass the negated value.
	/// </summary>
	public void MoveAbsolute(float absolute)
	{
		currentPosition = absolute ;
		UpdateItems();
	}

	public void MoveRelative(float delta)
	{
		currentPosition += delta;
		UpdateItems();
	}

	public void MoveRelative(Vector3 delta)
	{
		MoveRelative(GetArragementComponent(delta));
	}

	float GetArragementComponent(Vector3 vec)
	{
		return arrangement == Arrangement.Horizontal ? vec.x : vec.y;;
	}

	/// <summary>
	/// Spring the panel to the specified absolute position by an adequate amount based on strength.
	/// </summary>

	public void Spring(Vector3 pos, float strength)
	{
		Spring(GetArragementComponent(pos), strength);
	}
	/// <summary>
	/// The target is in oriented units; Update moves the list toward it each frame.
	/// </summary>
	public void Spring(float pos, float strength)
	{
		
		springTarget = pos;
		SpringStrength = strength;

		// Enable spring movement
		bSpringing = true;
		mThreshold = 0f;
	}

	public void DisableSpring()
	{
		bSpringing = false;
	}

	float mThreshold = 0f;

	void Update ()
	{

		if (AutoscrollDirection != 0)
			return;

		// Spring the panel to the set absolute position
		if (bSpringing)
		{
			float delta = UpdateRealTimeDelta();
			// The stop threshold is 0.5% of the starting distance, so a distance of 200 snaps once
			// within 1.
			if(mThreshold == 0f)
				mThreshold = Mathf.Abs(springTarget - currentPositionOriented) * 0.005f;
			float toPos = NGUIMath.SpringLerp(currentPositionOriented, springTarget, SpringStrength, delta);

			if(mThreshold >= Mathf.Abs(toPos - springTarget))
			{
				toPos = springTarget;
				bSpringing = false;
			}
			// Converts the oriented value back to raw position.
			MoveAbsolute(arrangement == Arrangement.Horizontal ? toPos : -toPos);
		}
	}

	/// <summary>
	/// Returns null for data indices that are not loaded.
	/// </summary>
	public GameObject GetObjectFromIndex(int index)
	{
		if (index < currentFirstCardIndex) return null; // not loaded
		if (index >= currentFirstCardIndex + items.Count) return null; // not loaded
		return items[index - currentFirstCardIndex];
	}

	public int GetIndexFromObject(GameObject obj)
	{
		int retval = items.FindIndex((GameObject o) => { return o == obj; });
		if(retval < 0)
			return -1;
		return retval + currentFirstCardIndex;
	}

	/// <summary>
	/// Only starts when no autoscroll is running; drag, scroll and spring are ignored until
	/// StopAutoscroll.
	/// </summary>
	public void AutoScrollBack()
	{
		if (AutoscrollDirection == 0)
		{
			StopCoroutine("Autoscroll");
			AutoscrollDirection = -1;
			StartCoroutine("Autoscroll");
		}
	}

	public void AutoScrollForward()
	{
		if (AutoscrollDirection == 0)
		{
			StopCoroutine("Autoscroll");
			AutoscrollDirection = 1;
			StartCoroutine("Autoscroll");
		}
	}

	public void StopAutoscroll()
	{
		AutoscrollDirection = 0;
	}

	protected IEnumerator Autoscroll()
	{
		
		float dataLength = (GetMaxItems() - 1) * CellSize;
		float autoscrollSpeed = 0.1f;
		float startTime = realTime;
		while (AutoscrollDirection != 0)
		{
			DisableSpring();

			// Clamps the position each frame. Unless the list is left-justified, the upper limit
			// is 0; the lower limit keeps the last cell in view.
			float maxPosition = -CellSize + ConstrainPadding;
			if(!LeftJustify)
				maxPosition = 0;
			float minPosition = -dataLength + ((TotalWidth-CellSize)/2 + ConstrainPadding);

			// Speed stays at 200 units per second for the first second and then ramps to 1000
			// after five seconds.
			autoscrollSpeed = Mathf.Clamp((realTime - startTime)*200,200,1000);

			MoveRelative(AutoscrollDirection * autoscrollSpeed * realTimeDelta);

			if (currentPositionOriented < minPosition)
				MoveAbsolute((arrangement == Arrangement.Horizontal ? 1 : -1) * minPosition);

			if (currentPositionOriented > maxPosition)
				MoveAbsolute((arrangement == Arrangement.Horizontal ? 1 : -1) * maxPosition);

			yield return 0;
		}
	}

	public enum DragEffect
	{
		None,
		Momentum,
		MomentumAndSpring,
	}

	
	/// <summary>
	/// currentBaseIndex may be negative, while currentFirstCardIndex is clamped to at least 0.
	/// </summary>
	int currentBaseIndex;
	int currentFirstCardIndex;

	public bool smoothDragStart = true;
	public float momentumAmount = 35f;
	public DragEffect dragEffect = DragEffect.MomentumAndSpring;

	/// <summary>
	/// A width of 400 with cells of 100 gives 5, and a width of 450 gives 6, so partly visible
	/// cells are covered.
	/// </summary>
	public int TotalItems { get { return Mathf.CeilToInt(1 + TotalWidth / CellSize);}}
	/// <summary>
	/// Returns 0 until Init supplies the count callback.
	/// </summary>
	public int NumItems { get { return GetMaxItems==null ? 0 : GetMaxItems();}}

	/// <summary>
	/// Masks a vector down to the list axis.
	/// </summary>
	public Vector3 scale 
	{ 
		get 
		{
			return arrangement == Arrangement.Horizontal ? new Vector3(1.0f, 0f, 0f) : new Vector3(0f, 1.0f, 0f);
		}
	}

	bool shouldMove { get { return  true; } }



	
	bool bSpringing = false;

	public float SpringStrength = 10;
	float springTarget = 0;

	public float currentMomentum { 
		get { return GetArragementComponent(mMomentum); } 
		// Setting momentum also enables movement, so LateUpdate applies it.
		set { mMomentum = value * scale; mShouldMove = true; }
	}

  	public float currentPosition
	{
		get
		{
			return mCurrentPosition;
		}
		protected set
		{
			mCurrentPosition = value;
		}
	}

	/// <summary>
	/// Vertical lists negate the raw position, so bounds and spring targets use one sign
	/// convention.
	/// </summary>
	public float currentPositionOriented
	{
		get
		{
			return arrangement == Arrangement.Horizontal ? mCurrentPosition : -mCurrentPosition;
		}
		protected set
		{
			mCurrentPosition = arrangement == Arrangement.Horizontal ? value : -value;
		}
	}

	[HideInInspector][SerializeField] private float mCurrentPosition = 0;

	Plane mPlane;
	Vector3 mLastPos;
	bool mPressed = false;
	float mScroll = 0f;
	Bounds mBounds;
	bool mShouldMove = false;
	/// <summary>
	/// -10 means no touch is tracked.
	/// </summary>
	int mDragID = -10;
	Vector2 mDragStartOffset = Vector2.zero;
	bool mDragStarted = false;
	bool mStarted = false;
	public bool LeftJustify = false;
	public bool InitCalled { get; protected set; }
	int AutoscrollDirection = 0;
	public bool restrictWithinPanel = true;
	public bool iOSDragEmulation = true;

	Transform mTrans;

	List<GameObject> items = new List<GameObject>();
}
