/*
 * Lets the player drag, rotate and drop a building onto build grids, tinting a placement mesh
 * green or red by validity, then either starts paid construction (first placement) or re-registers
 * it on a grid (a move). Placement mode is switched by broadcasting SetPlacementMode, which sets
 * bMoveMode, enables the component, shows the pie menu and records the static MovingBuilding.
 * Position is kept as grid cell GridX/GridZ plus a quarter-turn count; SavePosition snapshots
 * these before a move so cancel and save can restore the last placed spot. UpdateValidLoc must run
 * after every move or rotation so bInValidLocation and CurrentGrid are current before TryPlace or
 * TryStartBuild. The cell, rotation and grid name are serialized and rebound in PostLoadBuilding,
 * and an optional lifetime Task destroys the building.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


[RequireComponent(typeof(BuildingData))]
public class BuildingPlacement : MonoBehaviour, ISerializable, ITaskExceptionHandler, ITaskable
{
	public const float RotationDegrees = 90f;
	
	/// <summary>
	/// Pie radius applied when an already built building enters placement mode; initial placement
	/// keeps the pie menu's own radius.
	/// </summary>
	public float MovementPieRadius = 64f;

	public GameObject ButtonPrefabRotate;
	public GameObject ButtonPrefabRotatePie;
	public GameObject ButtonPrefabAccept;
	public GameObject ButtonPrefabCancel;

	/// <summary>
	/// Rotate button created in OnSelect during a move; destroyed once selection leaves both it and
	/// this building, or in OnDestroy.
	/// </summary>
	private GameObject ButtonRotateInstance;
	
	public GameObject PlacementMeshObject;
	public Material PlacementMeshErrorMaterial;
	/// <summary>
	/// Captured in Awake from the placement mesh so UpdatePlacementMesh can switch back after
	/// showing the error material.
	/// </summary>
	private Material PlacementMeshSuccessMaterial;

	public int Width;
	public int Height;
	public bool CanRotate;
	public bool restrictToValidGrids;
	/// <summary>
	/// With restrictToValidGrids, the grid of this name is moved to the front of PlaceableGrids and
	/// UpdateValidLoc prefers it over other valid grids.
	/// </summary>
	public string preferredGrid; 
	
	private bool bMovingCamera;

	/// <summary>
	/// Written into the reason by UpdateValidLoc when no placeable grid reports the footprint in
	/// bounds.
	/// </summary>
	public string OutOfBoundsKey = "LocStringSpecifyingWhereThisThingCanBeLegallyPlaced";

	private BuildingPieMenu bpmPieMenu;

	/// <summary>
	/// Committed quarter-turn count (0 to 3) that is serialized; it is updated only when a grid
	/// accepts the building.
	/// </summary>
	private int rotations;
	/// <summary>
	/// Tracks the transform during a move; copied into rotations on a successful PlaceOnGrid and
	/// reset to rotations on revert or save.
	/// </summary>
	private int pendingRotations;

	private IList<BuildGrid> PlaceableGridsInternal;
	private IList<BuildGrid> PlaceableGrids {
		get {
			if (PlaceableGridsInternal == null) {
				// Filled lazily from the Player's BuildingConstructionUI for this building's
				// prefab; SetPlaceableGrid can supply the list first so this lookup never runs.
				PlaceableGridsInternal = GameObject.Find ("Player").GetComponent <BuildingConstructionUI> ().GetBuildGridsForPrefab (GetComponent<BuildingInfo> ().Prefab); 
				// Reorders the returned list in place so every loop over PlaceableGrids checks the
				// preferred grid first.
				if (restrictToValidGrids) {
					for (int i = 0; i < PlaceableGridsInternal.Count; i++) {
						if (PlaceableGridsInternal[i].name == preferredGrid) {
							BuildGrid bg = PlaceableGridsInternal[i];
							PlaceableGridsInternal.RemoveAt (i);
							PlaceableGridsInternal.Insert (0, bg);
						}
					}
				}
			}
			return PlaceableGridsInternal;
		}
		set {
			PlaceableGridsInternal = value;
		}
	}

	private IList<BuildGrid> AllBuildGridsInternal;
	private IList<BuildGrid> AllBuildGrids {
		get {
			if (AllBuildGridsInternal == null) {
				// Every grid, placeable or not; used for raycasting in MoveBuilding, the overlap
				// check in UpdateValidLoc and the fallback search in PostLoadBuilding.
				AllBuildGridsInternal = GameObject.Find ("Player").GetComponent <BuildingConstructionUI> ().AllGrids; 
			}
			return AllBuildGridsInternal;
		}
		set {
			AllBuildGridsInternal = value;
		}
	}

	private BuildGrid CurrentGrid;
	private string GridName;
	private int GridX;
	private int GridZ;
	/// <summary>
	/// Snapshot taken by SavePosition and restored by RevertToGoodPosition and by Serialize while
	/// mid-move.
	/// </summary>
	private int SavedGridX;
	private int SavedGridZ;
	private BuildGrid SavedGrid;
	/// <summary>
	/// Set when TryStartBuild raises a task exception; drag, press and build are ignored until
	/// ResolveTaskException clears it.
	/// </summary>
	private bool bExceptionPending = false;
	private bool bMoveMode = false;
	public string SerializedName {
		get {
			return "BuildingPlacement";
		}
	}

	/// <summary>
	/// Footprint swaps on odd turn counts. Example: Width 2, Height 3, pendingRotations 1 gives 3
	/// by 2; pendingRotations 2 gives 2 by 3 again.
	/// </summary>
	private int RotatedWidth
	{
	 	get { 
			return (pendingRotations % 2 == 0) ? Width : Height;	
		}
	}
	
	private int RotatedHeight
	{
	 	get { 
			return (pendingRotations % 2 == 0) ? Height : Width;	
		}
	}
	
	public BuildingData DataComponent;
	private GameObject PlayerObject;
	
	private Vector3 targetPosition;
	/// <summary>
	/// True from StartInitialPlacement until StartBuild: the building is new, not yet paid for, and
	/// is destroyed if placement is cancelled.
	/// </summary>
	private bool bInitialPlacement;

	private bool bInValidLocation;

	/// <summary>
	/// Last building to enter placement mode; ShowingPieMenu cancels it when another building opens
	/// its pie menu, so only one moves at a time.
	/// </summary>
	static BuildingPlacement MovingBuilding = null;

	private CardSpawnBuilding SourceCard;

	private Task BuildingExpirationTask;
	public Task LifetimeTask { get { return BuildingExpirationTask; } private set { BuildingExpirationTask = value; } }

	void Awake ()
	{
		bExceptionPending = false;

		PlayerObject = GameObject.Find ("Player");
		DataComponent = GetComponent<BuildingData> ();
		rotations = 0;
		pendingRotations = rotations;
		bMovingCamera = false;

		bpmPieMenu = GetComponent<BuildingPieMenu>();
		// PlacementMeshObject must be assigned in the inspector; its renderer's material here
		// becomes the success material.
		PlacementMeshSuccessMaterial = PlacementMeshObject.renderer.sharedMaterial;
	}
	
	void SetPlayerObject()
	{
		if (PlayerObject == null) {
			PlayerObject = GameObject.Find ("Player");
		}
	}

	/// <summary>
	/// Drag moves the building only while in move mode. SavePosition does nothing here because
	/// IsMoving is already true; the snapshot comes from InitPlacementMode.
	/// </summary>
	void OnDrag (Vector2 delta)
	{
		if (UIManager.ModalExists() || bExceptionPending || PlayerManager.CurrentGameMode != PlayerManager.EGameMode.NORMAL) {
			return;
		}
		if (IsMoving ()) {
			SavePosition ();
			MoveBuilding ();
			UpdateValidLoc ();
		}
	}

	/// <summary>
	/// Saves before removing from the grid so the snapshot holds the still-placed cell; removing
	/// first stops the building's own cells from blocking the validity check.
	/// </summary>
	void InitPlacementMode()
	{
		if (UIManager.ModalExists() || bExceptionPending || PlayerManager.CurrentGameMode != PlayerManager.EGameMode.NORMAL) {
			throw new System.Exception("Cannot go into placement mode at this time!");
		}
		if (!IsMoving ()) {
			SavePosition ();
			RemoveFromGrid ();
			BroadcastMessage ("SetPlacementMode", true);
			UpdateValidLoc ();
		}
	}
	
	/// <summary>
	/// Like InitPlacementMode but keeps the earlier snapshot, so cancelling returns to the original
	/// spot.
	/// </summary>
	void ResumePlacementMode()
	{
		if (!IsMoving ()) {
			RemoveFromGrid ();
			BroadcastMessage ("SetPlacementMode", true);
			UpdateValidLoc ();
		}
	}
	
	/// <summary>
	/// Releasing a press drops a moved building if its spot is valid; initial placement ignores
	/// release and waits for the Accept button.
	/// </summary>
	void OnPress (bool isDown)
	{
		if (UIManager.ModalExists() || bExceptionPending || PlayerManager.CurrentGameMode != PlayerManager.EGameMode.NORMAL || ApproachTileManager.CanEditTiles) {
			return;
		}
		if (!isDown && !bInitialPlacement) {
			if (IsInValidLocation () && IsMoving ()) {
				TryPlace ();
				BroadcastMessage ("SetPlacementMode", false);
			}
		}
	}
	
	public bool IsMoving ()
	{
		return bMoveMode;
	}


	/// <summary>
	/// Hooked to the rotate button's onSelect; the button survives if the current touch is on the
	/// button itself or on the building.
	/// </summary>
	public void OnRotateSelect(GameObject go, bool isSelected)
	{
		if (isSelected == false && ButtonRotateInstance != null && UICamera.currentTouch.pressed != ButtonRotateInstance && 
				UICamera.currentTouch.pressed != gameObject)
		{
			ButtonRotateInstance.SetActive (false);
			Destroy(ButtonRotateInstance);
			ButtonRotateInstance = null;
		}
	}
	
	public void OnSelect(bool isSelected)
	{
		if (isSelected == false && ButtonRotateInstance != null)
		{
			if (UICamera.currentTouch == null || (UICamera.currentTouch.pressed != ButtonRotateInstance && UICamera.currentTouch.pressed != gameObject))
			{
				ButtonRotateInstance.SetActive (false);
				Destroy(ButtonRotateInstance);
				ButtonRotateInstance = null;
			}
		}
		
		// The standalone rotate button appears only while moving an existing building; initial
		// placement gets its rotate button from CallForButtons instead.
		if (isSelected && CanRotate && IsMoving () && ButtonRotateInstance == null && bInitialPlacement == false)
		{
			GameObject PANEL_DYNAMIC = GameObject.Find ("PANEL_DYNAMIC");
			if (PANEL_DYNAMIC != null)
			{
				ButtonRotateInstance = NGUITools.AddChild(PANEL_DYNAMIC , ButtonPrefabRotate);
				UIEventListener.Get(ButtonRotateInstance).onSelect += OnRotateSelect;
				ButtonRotateInstance.GetComponent<UIFollowTarget>().target = gameObject.transform;
				ButtonRotateInstance.GetComponent<UIFollowTarget>().enabled = true;
				ButtonRotateInstance.GetComponent<UIButtonMessage>().target = gameObject;
			}
		}

		// While moving, selection changes are not passed to the pie menu, which stays open through
		// IgnoreUnselect.
		if (IsMoving ())
		{
			return;
		}
		
		bpmPieMenu.OnSelect(isSelected);
	}

	/// <summary>
	/// Received through BroadcastMessage; toggling enabled also turns this component on only while
	/// placing.
	/// </summary>
	private void SetPlacementMode(bool bPlacementMode)
	{

		if (bPlacementMode)
		{
			BuildingPlacement.MovingBuilding = this;
		}
		else if (BuildingPlacement.MovingBuilding == this)
		{
			BuildingPlacement.MovingBuilding = null;
		}

		PlacementMeshObject.SetActive (bPlacementMode);
		enabled = bPlacementMode;
		bMoveMode = bPlacementMode;
		if (bPlacementMode)
		{
			if (!bInitialPlacement)
			{
				bpmPieMenu.SetPieRadius(MovementPieRadius);
			}
			bpmPieMenu.ShowPieMenu();
			bpmPieMenu.IgnoreUnselect(true);
		}
		else
		{
			if (!bInitialPlacement)
			{
				bpmPieMenu.RevertPieRadius();
			}
			bpmPieMenu.IgnoreUnselect(false);
			bpmPieMenu.OnSelect(false);
		}
	}
	
	/// <summary>
	/// The flag is set before broadcasting so SetPlacementMode keeps the default pie radius;
	/// FindInitialPosition sets CurrentGrid and position, then UpdateValidLoc judges that spot.
	/// </summary>
	public void StartInitialPlacement()
	{
		bInitialPlacement = true;
		BroadcastMessage ("SetPlacementMode", true);
		FindInitialPosition ();
		UpdateValidLoc ();
	}

	void OnAccept()
	{
		TryStartBuild ();
	}

	void TryStartBuild (GameObject go)
	{
		TryStartBuild();
	}
	
	/// <summary>
	/// On a failed CanBuild the exception goes to TaskExceptionUI and the build waits;
	/// ResolveTaskException later retries or builds for free.
	/// </summary>
	void TryStartBuild ()
	{
		if (!IsInValidLocation () || bExceptionPending || ApproachTileManager.CanEditTiles) {
			return;
		}

		TaskExceptionInfo taskException;
		if (!CanBuild(CurrentGrid, out taskException)) {
			bExceptionPending = true;
			TaskExceptionUI.AddException (taskException);
		} else {
			StartBuild ();
		}
	}

	/// <summary>
	/// bFree is true when a currency exception was resolved successfully, so no currency is spent.
	/// The flag is cleared first so later handlers see a placed building.
	/// </summary>
	void StartBuild(bool bFree=false)
	{
		bInitialPlacement = false;
			
		if (!bFree)
		{	
			for (int i = 0; i < DataComponent.InitialBuildCost.Length; ++i)
			{
				PlayerObject.BroadcastMessage ("SpendCurrency", DataComponent.InitialBuildCost[i]);
			}
		}
		
		BroadcastMessage ("SetConstructionMode", true);
		// Assigns a construction task to the player's builders, referencing this building's
		// Construction task.
		PlayerObject.BroadcastMessage ("AssignTask", new BuilderTask(BuilderTask.ETaskType.CONSTRUCT_BUILDING, gameObject, GetComponent<Construction>().GetTask()));
		PlayerObject.BroadcastMessage ("AddBuilding", gameObject);
		PlayerObject.BroadcastMessage ("StopBuilding", true);
		if (DataComponent.StartBuildCue != null)
		{
			DataComponent.StartBuildCue.Play();
		}
		
		BroadcastMessage ("SetPlacementMode", false);
		
		PlaceOnGrid ();
	}
	
	void RotateCW(GameObject go)
	{		
		if (IsMoving() && CanRotate) {
			// Wraps around: 3 becomes 0.
			pendingRotations = (pendingRotations + 1) % 4;		//Increment the index	
			Vector3 rotationVector = Vector3.up * RotationDegrees;
			gameObject.transform.Rotate(rotationVector); 
			UpdateValidLoc();
		}
	}
	
	void RotateCCW(GameObject go)
	{	
		if (IsMoving() && CanRotate) {
			// Adding 3 modulo 4 steps back one turn without going negative: 0 becomes 3.
			pendingRotations = (pendingRotations + 3 ) % 4;
			Vector3 rotationVector = Vector3.up * -90;
			gameObject.transform.Rotate(rotationVector); 
			UpdateValidLoc();
		}
	}
	
	/// <summary>
	/// Commits GridName and rotations only if the grid accepts the building; autosaves either way
	/// unless tile editing is active.
	/// </summary>
	void PlaceOnGrid ()
	{
		if (!ApproachTileManager.CanEditTiles) {
			if (CurrentGrid.PlaceOnGrid (gameObject, GridX, GridZ, RotatedWidth, RotatedHeight)) {
				GridName = CurrentGrid.name;
				rotations = pendingRotations;
			}

			PlayerObject.GetComponent<PlayerManager> ().AutoSave ();
		}
	}

	/// <summary>
	/// Used by TryPlace; bAllowEditTiles lets a batch placement happen during tile editing, but
	/// autosave is still skipped then.
	/// </summary>
	void PlaceOnGrid (bool bAllowEditTiles)
	{
		if (!ApproachTileManager.CanEditTiles || bAllowEditTiles) {

			if (CurrentGrid.PlaceOnGrid (gameObject, GridX, GridZ, RotatedWidth, RotatedHeight)) {
				GridName = CurrentGrid.name;
				rotations = pendingRotations;
			}

			if (!ApproachTileManager.CanEditTiles) {
				PlayerObject.GetComponent<PlayerManager> ().AutoSave ();
			}
		}
	}

	void RemoveFromGrid ()
	{
		if (CurrentGrid != null) {
			CurrentGrid.RemoveBlocker (gameObject);
		}
	}

	/// <summary>
	/// Two modes. With InvalidPlacements null it is an interactive drop: blocked during tile
	/// editing, clears the save snapshot and plays the move cue. With a list it rechecks validity
	/// and adds this building to the list instead of placing when invalid.
	/// </summary>
	void TryPlace(List<GameObject> InvalidPlacements=null)
	{
		if (!IsInValidLocation () || (ApproachTileManager.CanEditTiles && InvalidPlacements == null)) {
			return;
		}

		if (InvalidPlacements != null) {
			UpdateValidLoc ();
			if (!bInValidLocation)
			{
				InvalidPlacements.Add (gameObject);
				return;
			}
		} else {
			ClearSavePosition();
		}

		// Turns off build mode on every grid this prefab can use.
		IList<BuildGrid> grids = PlayerObject.GetComponent <BuildingConstructionUI> ().GetBuildGridsForPrefab(GetComponent<BuildingInfo> ().Prefab); 

		foreach (BuildGrid grid in grids) {
			grid.SetBuildMode (false);
		}

		if (DataComponent.MoveCue != null && InvalidPlacements == null) {
			DataComponent.MoveCue.Play ();
		}
		BroadcastMessage ("SetPlacementMode", false);
		
		PlaceOnGrid (InvalidPlacements != null);
	}

	/// <summary>
	/// Resets the snapshot so a later revert does not reuse a stale position or rotation.
	/// </summary>
	void ClearSavePosition()
	{
		GetComponent<BuildingInfo>().SavePosition = Vector3.zero;
		GetComponent<BuildingInfo>().SaveRotation = BuildingInfo.UndefinedRotation;
	}

	/// <summary>
	/// Only existing buildings are restored; the rotation is reset only if it changed during the
	/// move, and CurrentGrid falls back to its current value when no grid was saved.
	/// </summary>
	void RevertToGoodPosition()
	{
		if (!bInitialPlacement) {
			print ("Reverting Position");
			GridX = SavedGridX;
			GridZ = SavedGridZ;
			BuildingInfo bInfo = GetComponent<BuildingInfo>();
			if (pendingRotations != rotations) {
				pendingRotations = rotations;
				gameObject.transform.rotation = bInfo.SaveRotation;
				bInfo.SaveRotation = BuildingInfo.UndefinedRotation;
			}
			gameObject.transform.position = bInfo.SavePosition;
			if (SavedGrid != null) {
				CurrentGrid = SavedGrid;
			}
			
			CurrentGrid.PlaceOnGrid (gameObject, GridX, GridZ, RotatedWidth, RotatedHeight);
		}
	}
	
	/// <summary>
	/// Snapshots only a placed building before a move begins, so repeated calls during a drag keep
	/// the original spot.
	/// </summary>
	void SavePosition ()
	{
		if (!bInitialPlacement && !IsMoving())
		{
			BuildingInfo bInfo = GetComponent<BuildingInfo>();
			bInfo.SavePosition = transform.position;
			bInfo.SaveRotation = transform.rotation;
			SavedGridX = GridX;
			SavedGridZ = GridZ;
			SavedGrid = CurrentGrid;
		}
	}

	void OnCancel()
	{
		CancelPlacement ();
	}

	void CancelPlacement(GameObject go)
	{
		CancelPlacement();
	}

	/// <summary>
	/// Reverts, leaves placement mode, tells the player building has stopped, and destroys a
	/// never-built building.
	/// </summary>
	void CancelPlacement()
	{
		RevertToGoodPosition ();
		BroadcastMessage ("SetPlacementMode", false);
		PlayerObject.BroadcastMessage ("StopBuilding", false);
		if (bInitialPlacement) {
			Destroy(gameObject);
		}
	}
	
	/// <summary>
	/// Casts a ray from the mouse position against each grid collider up to 500 units. With
	/// restrictToValidGrids, hitting a non-placeable grid marks the spot invalid and stops. The
	/// cell from CanPlaceOnGrid is taken whatever its result; validity comes from UpdateValidLoc.
	/// </summary>
	void MoveBuilding ()
	{
		Ray touchRay = Camera.main.ScreenPointToRay (Input.mousePosition);	

		RaycastHit hit;
		
		foreach (BuildGrid grid in AllBuildGrids) {
			if (grid.collider.Raycast (touchRay, out hit, 500.0f)) {
				if (hit.collider != null) {
					if (restrictToValidGrids) {
						// PlaceableGrids is read here, so the list is filled on first use even
						// if UpdateValidLoc and FindInitialPosition have not run yet.
						if (!PlaceableGrids.Contains(grid)) {
							bInValidLocation = false;
							UpdatePlacementMesh();
							return;
						}
					}

					int x, z;
					Vector3 finalPosition;
					bool valid = grid.CanPlaceOnGrid (hit.point, RotatedWidth, RotatedHeight, out finalPosition, out x, out z);

					GridX = x;
					GridZ = z;

					transform.position = finalPosition;
					UpdateValidLoc();

					//ugly, but quick
					if (!restrictToValidGrids && PlaceableGrids.Contains(grid)) {
						return;
					}
					
				}
			}
		}
	}

	/// <summary>
	/// Truncates x and z toward zero and keeps curPos.y. Example: position (3.7, 5, -1.2) gives x
	/// 3, z -1.
	/// </summary>
	Vector3 GetSnapPosition(Vector3 position, Vector3 curPos)
	{	
		Vector3 snapPosition = curPos;
		snapPosition.x = (int)position.x;
		snapPosition.z = (int)position.z;

		return snapPosition;
	}

	void UpdateValidLocBroadcast() {
		UpdateValidLoc();
	}

	/// <summary>
	/// Walks PlaceableGrids in order. GridX/GridZ take each grid's cell unless restricted, a
	/// candidate exists and this grid fails. Unrestricted, the first valid grid wins. Restricted,
	/// the preferred grid wins if valid, ends the search with no candidate if in bounds but
	/// invalid, and otherwise the last valid grid becomes the candidate.
	/// </summary>
	void UpdateValidLoc(UberNet.StringWrapper reason = null)
	{
		bool result = false;

		BuildGrid candidateGrid = null;

		bool bAnyInBounds = false;

		foreach (BuildGrid grid in PlaceableGrids) {
			Vector3 outVal;
			int gridX, gridZ;
			bool inBounds;

			result = grid.CanPlaceOnGrid (transform.position, RotatedWidth, RotatedHeight, out inBounds, out outVal, out gridX, out gridZ, true, false, reason);

			if (inBounds) {
				bAnyInBounds = true;
			}

			if (!restrictToValidGrids || candidateGrid == null|| result) {
				GridX = gridX;
				GridZ = gridZ;
			}

			if (preferredGrid == grid.name && inBounds && !result) {
				break;
			}

			if (result) {
				candidateGrid = grid;
				if (!restrictToValidGrids || preferredGrid == grid.name) {
					break;
				}
			}
		}

		// No candidate leaves CurrentGrid unchanged, so it still refers to the previous grid.
		if (candidateGrid == null) {
			bInValidLocation = false;
		}
		else if (!restrictToValidGrids || candidateGrid.name == preferredGrid)
		{
			bInValidLocation = true;
			CurrentGrid = candidateGrid;
		}
		else
		{
			// A restricted candidate that is not the preferred grid is valid only if no
			// non-placeable grid also accepts the footprint, which is reported as
			// IllegalGridOverlap.
			bInValidLocation = true;
			CurrentGrid = candidateGrid;
			foreach (BuildGrid grid in AllBuildGrids)
			{
				if (!PlaceableGrids.Contains(grid))
				{
					Vector3 outVal;
					int gridX, gridZ;

					if (grid.CanPlaceOnGrid (transform.position, RotatedWidth, RotatedHeight, out outVal, out gridX, out gridZ, true, true, reason))
					{
						if (reason != null) {
							reason.str = "IllegalGridOverlap";
						}
						bInValidLocation = false;
						break;
					}
				}
			}
		}

		UpdatePlacementMesh ();

		// The out-of-bounds key replaces any other reason when no placeable grid had the footprint
		// in bounds.
		if (reason != null && !bAnyInBounds) {
			reason.str = OutOfBoundsKey;
		}
	}

	private void UpdatePlacementMesh()
	{
		if (bInValidLocation) {
			PlacementMeshObject.renderer.sharedMaterial = PlacementMeshSuccessMaterial;
		} else {
			PlacementMeshObject.renderer.sharedMaterial = PlacementMeshErrorMaterial;
		}
	}

	/// <summary>
	/// Groups this building under its failure reason in errorData; an empty reason becomes
	/// UnknownBuildingPlacementError.
	/// </summary>
	void FindInvalidPlacements (Dictionary<string, List<GameObject>> errorData)
	{
		UberNet.StringWrapper placementError = new UberNet.StringWrapper ();
		UpdateValidLoc(placementError);
		if (!bInValidLocation) {
			string reason;
			if (string.IsNullOrEmpty (placementError.str)) {
				reason = "UnknownBuildingPlacementError";
			} else {
				reason = placementError.str;
			}
			if (!errorData.ContainsKey(reason)) {
				errorData[reason] = new List<GameObject> ();
			}
			errorData[reason].Add (gameObject);
		}
	}
	
	/// <summary>
	/// For each placeable grid, picks a target point and asks the grid for the nearest valid
	/// placement, ranking results by squared distance to lastPoint. Any valid placement beats every
	/// invalid one; invalid ones are compared only until a valid one is found.
	/// </summary>
	void FindInitialPosition()
	{
		Vector3 foundLocation = Vector3.zero;
		BuildGrid foundGrid = null;
		float distanceToTarget = float.MaxValue;
		bool bFound = false;
		
		foreach (BuildGrid grid in PlaceableGrids) {
			Vector3 targetPoint;
			Vector3 lastPoint;
			if (SourceCard == null) {
				Vector3 rayOrigin = Camera.main.transform.position;
				Vector3 rayNormal = Camera.main.transform.forward;

				Vector3 sNormal = grid.transform.up;
				Vector3 plainPoint = grid.transform.position;

				// Dot product of grid normal and camera forward; near zero means the view ray runs
				// parallel to the grid plane.
				float adj = sNormal.x * rayNormal.x + sNormal.y * rayNormal.y + sNormal.z * rayNormal.z;


				Vector3 localPoint;
				if (Mathf.Abs (adj) < 0.001f) {
					localPoint = grid.collider.ClosestPointOnBounds (rayOrigin);
					targetPoint = grid.transform.InverseTransformPoint (localPoint);
					lastPoint = rayOrigin;
				} else {
					// Ray-plane intersection t = (n·p − n·o) / (n·d). Example: camera at (0,10,0)
					// looking down (0,-1,0), grid at y 0 with up (0,1,0): t = (0 − 10) / −1 = 10,
					// lastPoint (0,0,0).
					float t = (sNormal.x * plainPoint.x + sNormal.y * plainPoint.y  + sNormal.z * plainPoint.z - 
						(sNormal.x * rayOrigin.x) - (sNormal.y * rayOrigin.y) - (sNormal.z * rayOrigin.z)) / adj;
					lastPoint = rayOrigin + rayNormal * t;
					localPoint = grid.collider.ClosestPointOnBounds (lastPoint);
					targetPoint = grid.transform.InverseTransformPoint(localPoint);
				}
				
			} else {
				// When spawned from a card, aims at the card's last raycast hit instead of the
				// view centre.
				lastPoint = SourceCard.LastHit.point;
				targetPoint = grid.transform.InverseTransformPoint(lastPoint);
			}

						
			Vector3 location;			
			if (grid.FindNearestValidPlacement(targetPoint, RotatedWidth, RotatedHeight, out location, false)) {
				float newDist = (location - lastPoint).sqrMagnitude;
				if (!bFound || newDist < distanceToTarget) {
					bFound = true;
					distanceToTarget = newDist;
					foundGrid = grid;
					foundLocation = location;
				}
				
			}
			else if (!bFound) {
				float newDist = (location - lastPoint).sqrMagnitude;
				if (newDist < distanceToTarget) {
					distanceToTarget = newDist;
					foundGrid = grid;
					foundLocation = location;
				}
			}
		}
		
		CurrentGrid = foundGrid;
		transform.position = foundLocation;
		MoveCameraToBuilding ();
	}
	
	/// <summary>
	/// Recentres only if the building lies outside the central 0.2 to 0.8 band of the viewport.
	/// </summary>
	void MoveCameraToBuilding ()
	{
		Vector3 viewportLoc = Camera.main.WorldToViewportPoint (transform.position);
		if (viewportLoc.x < 0.2 || viewportLoc.x > 0.8 || viewportLoc.y < 0.2 || viewportLoc.y > 0.8)
		{
			bMovingCamera = true;		
			StartCoroutine (CenterCamera(transform.position, viewportLoc));
		}
	}
	
	/// <summary>
	/// Each frame moves the camera in proportion to the viewport offset from the target point (0.5,
	/// 0.5 by default), scaled by speed and frame time. Example: viewport x 0.9 gives deltaRight
	/// 0.4, moving right. Stops within 0.02 on both axes; camera dragging is disabled meanwhile and
	/// OnDestroy re-enables it if interrupted.
	/// </summary>
	public IEnumerator CenterCamera(Vector3 position, Vector3 viewportLoc, float xOffset = -0.5f, float yOffset = -0.5f)
	{	
		float speed = 200.0f;

		Camera.main.GetComponent<UIDraggableCamera>().enabled = false;
		do {
			float deltaRight = viewportLoc.x + xOffset;
			float deltaUp = viewportLoc.y + yOffset;
			
			// Right crossed with world up gives a horizontal forward direction, so the camera
			// slides parallel to the ground.
			Vector3 side = Vector3.Cross(Camera.main.transform.right, Vector3.up);
			Vector3 displacement = Camera.main.transform.right * deltaRight + side * deltaUp;
			
			displacement = displacement * speed * Time.deltaTime;
			
			//Translate		
			Vector3 newPos = Camera.main.transform.position + displacement;
			Camera.main.transform.position = newPos;
			
			yield return 0;
			viewportLoc = Camera.main.WorldToViewportPoint(transform.position);
		} while ((viewportLoc.x < -xOffset - 0.02f || viewportLoc.y < - yOffset - 0.02f) 
			|| (viewportLoc.x > -xOffset + 0.02f || viewportLoc.y > - yOffset + 0.02f));
			
		Camera.main.GetComponent<UIDraggableCamera>().enabled = true;
		bMovingCamera = false;
	}
	
	void OnDestroy()
	{
		if (bMovingCamera)
		{
			Camera.main.GetComponent<UIDraggableCamera>().enabled = true;
		}
		
		if (ButtonRotateInstance != null)
		{
			ButtonRotateInstance.SetActive (false);
			Destroy (ButtonRotateInstance);
			ButtonRotateInstance = null;
		}
	}
	
	private bool IsInValidLocation()
	{
		return bInValidLocation;
	}

	public void SetPlaceableGrid(IList<BuildGrid> grids) {
		PlaceableGrids = grids;
	}	

	void SetAllBuildGrids(IList<BuildGrid> grids) {
		AllBuildGrids = grids;
	}

	/// <summary>
	/// The first tier whose MaxBuildings is -1 or above the current count supplies the prereqs;
	/// with no tiers it returns true and null. Example: tiers with maximums 1 and 3, count 2 uses
	/// the second; count 3 returns false.
	/// </summary>
	bool GetPrereqForCount(int NumBuildings, out GamePrereq[] outVal) 
	{
		outVal = null;
		if (DataComponent.PlacementPrereqs.Length == 0) {
			return true;
		}
		foreach (BuildingData.BuildingQuantityPrereq bqp in DataComponent.PlacementPrereqs) {
			if (bqp.MaxBuildings == -1 || NumBuildings < bqp.MaxBuildings){
				outVal = bqp.Prereqs;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Only initial placements are checked, and only for affordability; moves always pass.
	/// </summary>
	public bool CanBuild (BuildGrid PlaceableGrid, out TaskExceptionInfo reason) {

		reason = null;
		if (!bInitialPlacement) {
			return true;
		}
		if (!CanAfford()) {
			reason = new CurrencyRequiredInfo(this, DataComponent.InitialBuildCost);			
			return false;
		}
		reason = null;
		return true;
	}

	//For tap-to-build
	public bool CanAttemptBuild() {
		if (!MeetsPrereqs()) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// Fails when the count limit is exceeded or any prereq of the matching tier is unmet.
	/// </summary>
	private bool MeetsPrereqs()
	{
		SetPlayerObject();
		PlayerManager pm = PlayerObject.GetComponent<PlayerManager>();
		GamePrereq[] prereqs;

		//Exceeded the maximum number of buildings of this type
		if (!GetPrereqForCount(pm.GetCountForPrefab(this.gameObject), out prereqs)) {
			return false;
		}

		if (prereqs != null) {
			foreach (GamePrereq prereq in prereqs) {
				if (!pm.MeetsPrereq(prereq, this.gameObject)) {
					return false;
				} 
			}
		} 
		return true;
	}

	public bool CanAfford ()
	{
		SetPlayerObject();
		for (int i = 0; i < DataComponent.InitialBuildCost.Length; ++i)
		{
			
			// The currency type's enum value indexes the player's CurrencyComponents.
			int index = (int)DataComponent.InitialBuildCost[i].CurrencyType;
			GameCurrencyComponent cc = PlayerObject.GetComponent<PlayerManager>().CurrencyComponents[index];
			if (!cc.CanSpend(DataComponent.InitialBuildCost[i])){
				
				return false;
			}
		}
		return true;
	}
	
	public bool SerializedDataMissingIsError { get { return true; } }
    public bool CanSerializeOut { get { return true; } }
	/// <summary>
	/// Saving refuses a building still in initial placement. Mid-move, it writes the last placed
	/// cell and committed rotation, overwriting the live GridX/GridZ and pendingRotations. The
	/// rotations result is not folded into bOk.
	/// </summary>
	public bool Serialize(ISerializeContext ctx)
	{
        bool bOk = true;
        if (ctx.SerializeMode == ESerializeMode.OUT)
        {
            if (bInitialPlacement)
                return false;

            // Revert to the last placed spot, if we are currently mid-move
            if (IsMoving())
            {
                GridX = SavedGridX;
                GridZ = SavedGridZ;
                pendingRotations = rotations;
            }
        }
		bOk &= ctx.SerializeValue<int>("GridX", ref GridX);
		bOk &= ctx.SerializeValue<int>("GridZ", ref GridZ);

        ctx.SerializeValue("rotations", ref rotations, false);

		bOk &= ctx.SerializeValue<string>("GridName", ref GridName);

        bOk &= Task.taskMan.SerializeTaskRef(this, ctx);

        return bOk;
	}

	/// <summary>
	/// Rebuilds the rotation from identity by applying the saved quarter turns, then rebinds to the
	/// grid by name. If that object is not found, the first grid that both accepts and places the
	/// building at its current position is used, snapping position and cell to it.
	/// </summary>
	void PostLoadBuilding() 
	{
		pendingRotations = rotations;
		transform.localRotation = Quaternion.identity;
		for (int i = 0; i < rotations; i++) {
			Vector3 rotationVector = Vector3.up * RotationDegrees;
			gameObject.transform.Rotate(rotationVector); 
		}
		
		GameObject gridObject = GameObject.Find (GridName);
		if (gridObject == null) {
			foreach (BuildGrid potentialGrid in AllBuildGrids) {
				
				int tempGridX, tempGridZ;			
				Vector3 tempPosition;
				
				
				if (potentialGrid.CanPlaceOnGrid(transform.position, RotatedWidth, RotatedHeight, out tempPosition, out tempGridX, out tempGridZ) && 
						potentialGrid.PlaceOnGrid (gameObject, tempGridX, tempGridZ, RotatedWidth, RotatedHeight)) {
					CurrentGrid = potentialGrid;
					GridName = CurrentGrid.name;
					GridX = tempGridX;
					GridZ = tempGridZ;
					transform.position = tempPosition;
					return;
				}
			}
		} else {
			CurrentGrid = gridObject.GetComponent <BuildGrid> ();
			CurrentGrid.PlaceOnGrid (gameObject, GridX, GridZ, RotatedWidth, RotatedHeight, true);
		}
	}

	/// <summary>
	/// Failure cancels placement; a resolved builder requirement retries the build; a resolved
	/// currency requirement builds without spending.
	/// </summary>
	public void ResolveTaskException(bool bSuccessful, TaskExceptionInfo taskException) {
		bExceptionPending = false;
		if (!bSuccessful) {
			CancelPlacement();
		} else {
			if (taskException is BuilderRequiredInfo) {
				TryStartBuild();
			} else if (taskException is CurrencyRequiredInfo) {
				StartBuild(true);
			}
		}
	}

	/// <summary>
	/// Concatenates the cost amounts with no separator: costs 50 and 5 give "505".
	/// </summary>
	public string GetCostString() {
		string output = string.Empty;
		DataComponent = GetComponent<BuildingData> ();
		if (DataComponent == null) {
			Debug.LogError("NO DATA COMPONENT: " + gameObject);
			return "ERROR";
		}
		for (int i = 0; i < DataComponent.InitialBuildCost.Length; ++i)
		{
			output += DataComponent.InitialBuildCost[i].DeltaAmount.ToString();
		}
		return output;
	}

	/// <summary>
	/// Rotates a placed building one quarter turn. If the new footprint fits at its current spot it
	/// is committed in place; otherwise the building is rotated and put into move mode at the
	/// position MoveBuilding finds.
	/// </summary>
	private void TryRotate()
	{
		if (CurrentGrid != null) {
			RemoveFromGrid();
			
			// Derived from rotations so it is one turn past the committed state whatever a move
			// left behind.
			pendingRotations = (rotations + 1) % 4; //guarantees that pendingRotations is correct
			
			
			int tempGridX, tempGridZ;			
			Vector3 tempPosition;
			
			if (CurrentGrid.CanPlaceOnGrid(transform.position, RotatedWidth, RotatedHeight, out tempPosition, out tempGridX, out tempGridZ, false)) {
				Vector3 rotationVector = Vector3.up * RotationDegrees;
				gameObject.transform.Rotate(rotationVector); 
				GridX = tempGridX;
				GridZ = tempGridZ;
				transform.position = tempPosition;
				rotations = pendingRotations;
				PlaceOnGrid();
			} else {
				if (!IsMoving()) {
					SavePosition ();
				}
				Vector3 rotationVector = Vector3.up * RotationDegrees;
				gameObject.transform.Rotate(rotationVector);
				MoveBuilding();
				if (!IsMoving()) {
					RemoveFromGrid ();
					BroadcastMessage ("SetPlacementMode", true);
				}
			}
		} else {
			Debug.LogWarning ("TryRotate: CurrentGrid == null (unexpected)");
		}
	}

	/// <summary>
	/// Supplies pie buttons only during initial placement in normal game mode; rotate appears only
	/// when CanRotate.
	/// </summary>
	private void CallForButtons(BuildingPieMenu bpm)
	{
		if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL) {
			if (bInitialPlacement) {
				if (CanRotate) {
					bpm.RecievePieMenuButtons(ButtonPrefabRotatePie);
				}
				bpm.RecievePieMenuButtons(ButtonPrefabAccept);
				bpm.RecievePieMenuButtons(ButtonPrefabCancel);
			}
		}
	}

	private void ShowingPieMenu(bool isSelected)
	{
		// Only one building may be in placement mode, so a different building's pie menu cancels
		// the current one.
		if (isSelected && BuildingPlacement.MovingBuilding != null && BuildingPlacement.MovingBuilding != this) {
			BuildingPlacement.MovingBuilding.CancelPlacement();
		}
	}

	void SetFromCard(CardSpawnBuilding card)
	{
		SourceCard = card;
	}


	/// <summary>
	/// Frees the grid cells and unregisters from the player before the object is deactivated and
	/// destroyed.
	/// </summary>
	void DestroyBuilding () {
		RemoveFromGrid (); 

		PlayerObject.GetComponent<PlayerManager>().RemoveBuilding(gameObject);
		
		gameObject.SetActive(false);
		NGUITools.Destroy (gameObject);
	}

	/// <summary>
	/// The task label "Expire" is what TaskLoaded matches to rebind the task after loading;
	/// TaskComplete then destroys the building.
	/// </summary>
	public void SetBuildingLifetime(float timeLeft) {
		BuildingExpirationTask = new Task (timeLeft, this, "Expire");
	}

	public void TaskComplete(Task task) {
		if (task == BuildingExpirationTask) {
			DestroyBuilding();
		}
	}

	public void TaskLoaded(Task task) {
		if (task.TaskLabel == "Expire") {
			BuildingExpirationTask = task;
		}
	}

	/// <summary>
	/// Adds the expiration task, if any, to the caller's list of pending tasks.
	/// </summary>
	public void ReportPendingTasks(List<Task> taskList) {
		if (BuildingExpirationTask != null) {
			taskList.Add (BuildingExpirationTask);
		}

	}

    public int SerializedReferenceId { get; set; }
}
