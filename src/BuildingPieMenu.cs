using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary> Defines the pie menu used when you click on your buildings. </summary>
[ExecuteInEditMode]
[AddComponentMenu("Uber UI/Pie Menu")]
public class BuildingPieMenu : MonoBehaviour
{
  /// <summary> Speed of our ease-in anim. </summary>
  private const float animSpeed = 0.15f;
  /// <summary> Parent panel to attach this to.  Should be "PANEL_DYNAMIC" for most pie menus.</summary>
  public string ParentPanelName = "PANEL_DYNAMIC";
  /// <summary> Should tween anims be played? </summary>
  public bool isAnimated = true;
  /// <summary> Total radius in NGUI Units on the PieMenus. </summary>
  public float PieRadius = 112.0f;
  /// <summary> Time in seconds for the tween anims to take. </summary>
  public float TweenTime = 0.1f;
  /// <summary> GameObject we actually instantiate from. </summary>
  public GameObject MenuCenterPrefab;

  /// <summary> Should I use a UIPanel directly? </summary>
  public bool UITarget;
  /// <summary> z position of this menu in the UIPanel.  </summary>
  public float UITargetZ;

  /// <summary> A list of all buttons that are part of this pie menu. </summary>
  private List< GameObject > buttonList = new List<GameObject>();
  /// <summary> A list of all buttons that try to populate this menu. </summary>
  private List< GameObject > menuPrefabs = new List<GameObject>();
  /// <summary> The container for all pie menu buttons. </summary>
  [HideInInspector]
  [SerializeField]
  private GameObject mChild;

  private BuildingInfo mBuildingInfo;
  /// <summary> FinishNow for a currently building Building.</summary>
  private FinishNow mFinishNow;
  /// <summary>
  /// Not read anywhere in the shown code.
  /// </summary>
  private bool lastFinishNow;
  /// <summary> Building Upgrade for a building.</summary>
  private BuildingUpgrade mBuildingUpgrade;
  /// <summary> Building placement.</summary>
  private BuildingPlacement mBuildingMove;
  /// <summary> Are we moving right now? </summary>
  private bool bMoving;

  /// <summary> Container for the individual buttons. </summary>
  private GameObject goCenterImg;
  /// <summary> True if selection is overridden. </summary>
  private bool bSelectionIsOverridden;

  /// <summary> If we don't want to remove the building Pie Menu because we're going to use another one.  Used to clear the FinishNow PieMenu. </summary>
  private bool bIgnoreUnselect;
  /// <summary> The base pie radius in NGUI units. </summary>
  private float fBasePieRadius;

  public void SetPieRadius( float rad )
  {
      PieRadius = rad;
  }

  public void RevertPieRadius()
  {
      PieRadius = fBasePieRadius;
  }

  /// <summary> Just stores the pie radius. </summary>
  private void Awake()
  {
      // Keeps the inspector radius so RevertPieRadius can restore it after SetPieRadius.
      fBasePieRadius = PieRadius;
  }

  /// <summary> Cool we're just going to poll.  </summary>
  private void LateUpdate()
  {
    if ( mChild == null )
    {
      return;
    }

    if ( bMoving )
    {
      return;
    }

    // Check for randomly destroyed objects
    foreach ( GameObject go in buttonList )
    {
      if ( go == null )
      {
        MakeButtonList();
        OnSelect(false);
        BuildMenu();
        break;
      }
    }
  }

  /// <summary> Generates a lot of events to broadcast to find all active pie menu elements. </summary>
  private void MakeButtonList()
  {
    menuPrefabs.Clear();

    // Children answer by calling RecievePieMenuButtons, which refills menuPrefabs in sort order.
    BroadcastMessage("CallForButtons", this);
  }

  /// <summary> Callback from CallForButtons broadcast, build pie menu buttons. </summary>
  public void RecievePieMenuButtons( GameObject btnPrefab )
  {
    bool atEnd = true;

    // Insertion sort by ButtonSortOrder.SortValue; a new button goes before the first larger
    // value, so ties keep arrival order. Every prefab needs a ButtonSortOrder.
    for ( int i = 0; i < menuPrefabs.Count; i++ )
    {
      int itemOrder = menuPrefabs[i].GetComponent<ButtonSortOrder>().SortValue;
      int newOrder = btnPrefab.GetComponent<ButtonSortOrder>().SortValue;

      if ( itemOrder > newOrder )
      {
        menuPrefabs.Insert( i, btnPrefab );
        atEnd = false;
        break;
      }
    }

    if ( atEnd )
    {
      menuPrefabs.Add(btnPrefab);
    }
  }

  /// <summary> If this is clicked and dragged, drag the camera instead. </summary>
  private void OnDrag(Vector2 delta)
  {
    // The camera only pans while no menu is open and the building is not being moved.
    if ( bMoving || mChild != null )
    {
      return;
    }

    Camera.main.SendMessage("Drag", delta);
  }

  /// <summary> Called when this Building is selected / deselected. </summary>
  public void OnSelect(bool isSelected)
  {
    // With bIgnoreUnselect set, deselecting keeps the menu so another menu can replace it.
    if ( isSelected == false && mChild != null && !bIgnoreUnselect )
    {
      buttonList.Clear();

      // animate the buttons outward, then destroy them
      if ( isAnimated )
      {
        // Fade every widget to alpha 0 over animSpeed, then destroy after the same time.
        UIWidget[] widgets = mChild.GetComponentsInChildren<UIWidget>();
        for ( int i = 0, imax = widgets.Length; i < imax; i++)
        {
          UIWidget w = widgets[i];
          Color col = w.color;
          col.a = 0;
          TweenColor tw = TweenColor.Begin(w.gameObject, animSpeed, col);
          tw.method = UITweener.Method.EaseOut;
        }

        // Colliders are disabled at once so fading buttons cannot take clicks.
        Collider[] colliders = mChild.GetComponentsInChildren<Collider>();
        for (int i = 0, imax = colliders.Length; i < imax; ++i)
        {
          colliders[i].enabled = false;
        }

        UpdateManager.AddDestroy(mChild, animSpeed);
      }

      // This runs even when animated; mChild is cleared right away, so a later open builds a new
      // menu.
      NGUITools.Destroy( mChild );
      mChild = null;
      if ( goCenterImg != null )
      {
        NGUITools.Destroy( goCenterImg );
        goCenterImg = null;
      }
      BroadcastMessage("ShowingPieMenu", false, SendMessageOptions.DontRequireReceiver);
    }
  }

  /// <summary> Sets whether or not this Building is currently moving or not. </summary>
  private void SetPlacementMode(bool bPlacementMode)
  {
    bMoving = bPlacementMode;
  }

  /// <summary> Called when this is clicked on.  Shows the selection menu. </summary>
  private void OnClick()
  {
    if (!bSelectionIsOverridden)
    {
      ShowPieMenu();
    }
  }

  /// <summary> Shows the selection menu. </summary>
  public void ShowPieMenu()
  {
    // if we're moving, don't bother
    if ( bMoving )
    {
      return;
    }

    // if we have the child, destroy it otherwise build it.
    if ( mChild == null )
    {
      MakeButtonList();

      // Sent a broadcast message to all the buttons : CallForButtons

      if ( menuPrefabs.Count > 0 )
      {
        BroadcastMessage("ShowingPieMenu", true, SendMessageOptions.DontRequireReceiver);
        BuildMenu();
      }
    }
    else
    {
      OnSelect(false);
    }
  }

  /// <summary> Builds the pie menu. </summary>
  private void BuildMenu()
  {
    buttonList.Clear();

    Transform m = transform;
    // Parent it either to the destination panel or to nothing
    GameObject parent;
    if ( UITarget )
    {
      // With UITarget the menu is parented to this object instead of a named panel.
      parent = null;
    }
    else
    {
      parent = GameObject.Find( ParentPanelName );
    }
    // Child is an empty to serve as the parent of the pie menu.
    if ( parent != null )
    {
      mChild = NGUITools.AddChild( parent );
      // Ensure it's in the destination layer.
      mChild.layer = parent.layer;
    }
    else
    {
      mChild = NGUITools.AddChild( gameObject );
    }
    mChild.name = "BuildPieMenu - " + gameObject;
    Transform child = mChild.transform;
    // have it track us if we're not a UI object.
    if ( !UITarget )
    {
      mChild.AddComponent< UIFollowTarget >();
      mChild.GetComponent< UIFollowTarget >().target = m;
    }

    // Spawn center image that has the same radius as the pie menu.
    if ( goCenterImg == null && MenuCenterPrefab != null )
    {
      goCenterImg = NGUITools.AddChild(mChild, MenuCenterPrefab, false);
      // The center image starts at PieRadius scale and tweens to twice that, e.g. 112 to 224.
      goCenterImg.transform.localScale = Vector3.one * PieRadius;
      goCenterImg.transform.localPosition = goCenterImg.transform.localPosition
        + new Vector3(0.0f, 0.0f, UITargetZ -1);      // tweenscale
      TweenScale.Begin( goCenterImg, TweenTime, new Vector3(PieRadius * 2.0f, PieRadius * 2.0f, PieRadius * 2.0f));

    }

    if ( parent == null )
    {
      // If we're not in the UI, this is dumb.  Make it not dumb.
      child.parent = m.parent;
    }
    // Set z offset, local scale
    child.localPosition = child.localPosition + new Vector3(0.0f, 0.0f, UITargetZ);
    child.localScale = new Vector3(1, 1, 1);

    // Radial angle between periphery pie buttons.
    float angle = 2.0f * Mathf.PI / (float) menuPrefabs.Count;

    float radius = PieRadius;

    // For all the available options for pie menu items
    for (int i = 0, imax = menuPrefabs.Count; i < imax; i++)
    {
      GameObject mb = menuPrefabs[i];
      // instantiate the prefab underneath the mChild object
      GameObject b = NGUITools.AddChild(mChild, mb, false);

      // Set the button owner to be the menu the pie is attached to

      // Dumb
      b.BroadcastMessage("SetButtonOwner", this.gameObject, SendMessageOptions.DontRequireReceiver );

      // Circular geometry
      float sinTheta = Mathf.Sin( angle * i - 1.57f);
      float cosTheta = Mathf.Cos( angle * i - 1.57f);

      float x =radius * sinTheta;
      float y = radius * cosTheta;

      // Buttons sit 5 units in front of the menu plane.
      Vector3 desiredLocation = new Vector3( x, y, UITargetZ - 5.0f );

      // During tween, avoid possibility of errant clicks.
      if ( b.GetComponent<UIButtonOffset>() != null )
      {
        // UIButtonOffset is off while the button moves and turned back on by EnableButtons after
        // TweenTime.
        b.GetComponent<UIButtonOffset>().enabled = false;
      }
      TweenPosition tween = TweenPosition.Begin(b, TweenTime, desiredLocation);
      tween.method = UITweener.Method.EaseOut;

      // UIButtonMessage Callback
      UIButtonMessage btnMessage = b.GetComponent<UIButtonMessage>();
      if ( btnMessage != null )
      {
        btnMessage.target = gameObject;
      }
      else
      {
        // Menu items that are NPC spawners don't have UIButtonMessage Callbacks.
        UIEventListener listener = UIEventListener.Get( b );
        // These buttons need a ButtonBroadcaster; a press broadcasts its BroadcastString to this
        // building.
        listener.onPress = OnItemPress;
        listener.parameter = mb;
      }
      buttonList.Add(b);
    }

    // If the menu is closed before TweenTime passes, the destroyed buttons are still iterated
    // here.
    StartCoroutine(EnableButtons());
  }

  private IEnumerator EnableButtons()
  {
    yield return new WaitForSeconds(TweenTime);
    foreach ( GameObject go in buttonList )
    {
      // always have these enabled because there are no offsets
      if ( go.GetComponent<UIButtonOffset>() != null )
      {
        go.GetComponent<UIButtonOffset>().enabled = true;
      }
    }
  }

  /// <summary> Callback from clicking on one of the menu items - handles making the spawnpoint. </summary>
  private void OnItemPress(GameObject go, bool isPressed)
  {
    // Fires on both press and release, since isPressed is not checked.
    gameObject.BroadcastMessage( go.GetComponent<ButtonBroadcaster>().BroadcastString, SendMessageOptions.DontRequireReceiver );
  }

  /// <summary> Used to override whether or not clicking will spawn a pie menu. </summary>
  public void SelectionOverride(MonoBehaviour src)
  {
    bSelectionIsOverridden = true;
  }

  /// <summary> Resets what happens when the object is selected. </summary>
  public void ClearSelectionOverride()
  {
    bSelectionIsOverridden = false;
  }

  /// <summary> Sets whether moving on or off will close the pie menu. </summary>
  public void IgnoreUnselect(bool ignore)
  {
    bIgnoreUnselect = ignore;
  }

  /// <summary> When destroyed, Deselect your menu. </summary>
  private void OnDestroy()
  {
    // Removes the menu when the building goes away, since mChild may sit under another panel.
    OnSelect(false);
  }
}
