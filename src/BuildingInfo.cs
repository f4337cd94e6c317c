/*
 * Holds a building's display data, its built and destroyed state, and its save and load logic.
 * Serialize reads or writes the two state flags, then applies any pending SavePosition or
 * SaveRotation to the transform before the position is serialized. HealthDepleted marks the
 * building dead, may disable its collider, shows the damaged mesh, counts destroyed towers and
 * grants the attacker experience based on upgrade level. RepairFinished and PostLoadBuilding keep
 * the damaged mesh in step with bHealthDepleted. Placement mode, set by SetPlacementMode, stops
 * CallForButtons from offering the info button.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

[ExecuteInEditMode]
public class BuildingInfo : MonoBehaviour, ISerializable
{	
	/// <summary>
	/// BuildingPrereqStrings is indexed by this enum's values, so adding or reordering entries
	/// means changing both in the same order.
	/// </summary>
	public enum EBuildingPrereqType
	{
		NONE,
		COMMAND_CENTER,
		FACTORY,
		GARRISON
	}

	//the following properties will be initialized in the prefab we appy this script to
	public bool bIsBuilt = false;
	public bool bHealthDepleted = false;
	public string DisplayName;
	public string Description;
	public string DisplayIconName;
	public GameObject ButtonPrefab;
	[HideInInspector]
	public GameObject Prefab;
	[HideInInspector]
	public Vector3 SavePosition;
	[HideInInspector]
	public Quaternion SaveRotation;
	private BuildingPopupUI.BuildingUIInfo PopupUIInfo;
	public GameObject CreatedByCardInfo;
	public bool bDisallowInfoButton = false;
	public EBuildingPrereqType PrereqType = EBuildingPrereqType.NONE;
	/// <summary>
	/// Looked up by enum value, e.g. FACTORY (2) gives "Factory".
	/// </summary>
	public static string[] BuildingPrereqStrings = {"None", "Command Center", "Factory", "Garrison"}; 
	private GameObject InfoUI;

	public bool bIsTower = false;
	public GameObject DamagedMesh = null;

	public WeaponBase PrimaryWeapon;

	[AudioCueRefAttr]
	public AudioCue OnSelectCue;

	public string LocalizedName
	{
		get { return Localization.instance.Get(DisplayName); }
	}

	public string LocalizedDescription
	{
		get { return Localization.instance.Get(Description); }
	}

	public static Quaternion UndefinedRotation
	{
		// An all-zero quaternion is not a valid rotation, so it can act as an "unset" value;
		// Serialize skips SaveRotation when all four components are zero.
		get { return new Quaternion(0,0,0,0); }
	}

	public string SerializedName { get { return "BuildingInfo"; } }

	void SetBuildingOnline( bool bIsOnline)
	{
		//Active status is now per user. So bIsBuilt can be set to true in any gamemode, but not false
		//In multiplayer we let the Attacking player control when someone can loot the building

		if ( bIsOnline )
			bIsBuilt = true;
	}

	//buildings need to be saved and loaded to be spawned as buildings, and have the pie menu accessible
	public bool SerializedDataMissingIsError { get { return true; } }
	public bool CanSerializeOut { get { return true; } }
	public bool Serialize( ISerializeContext ctx )
	{
		// Each later call sits to the left of "&& ok", so every field is still processed after an
		// earlier one fails, and the result is false if any call failed.
		bool ok = ctx.SerializeValue( "bIsBuilt", ref bIsBuilt, true );
		ok = ctx.SerializeValue( "bHealthDepleted", ref bHealthDepleted, true ) && ok;
		// A zero SavePosition counts as unset, so a building placed exactly at the origin keeps
		// its current transform position here.
		if ( SavePosition != Vector3.zero ) transform.position = SavePosition;
		if ( SaveRotation.x != 0 || SaveRotation.y != 0 || SaveRotation.z != 0 || SaveRotation.w != 0 ) transform.rotation = SaveRotation;
		// The position is serialized after the saved transform values have been applied, so this
		// entry reflects them.
		ok = ctx.SerializeObject( "position", new GameObjectPositionDataSerializer( gameObject ), true ) && ok;
		return ok;
	}
	void HealthDepleted()
	{	
		bHealthDepleted = true;

		// For AttackingPlayer, always disable collider
		GameObject attackPlayer = GameObject.Find("AttackingPlayer");
		// The collider is turned off only while the AttackingArmyManager component is enabled.
		if(attackPlayer.GetComponent<AttackingArmyManager>().enabled)
			collider.enabled = false;

		if(DamagedMesh != null)
		{
			SetDamagedMesh(true);
		}

		if (bIsTower){
			// A destroyed tower adds to the stat only when the attack is not an NPC attack.
			if(!GameObject.Find("AttackingPlayer").GetComponent<AttackingArmyManager>().IsNPCAttack()){
				StatManager.StatEventStatic(GameStat.EStats.MPTowersDestroyed,1,PlayerManager.EGameMode.ATTACKING);
			}
		}

		//grant exp to attacker
		if ( !Task.taskMan.IsInThePast )
		{
			// Without a BuildingUpgrade the reward uses DestroyedXp[0]; with one, CurrentLevel
			// picks the slot, e.g. level 2 uses DestroyedXp[2], so the array needs an entry for
			// every reachable level.
			int dataLevel = 0;
			if ( GetComponent<BuildingUpgrade>() != null )
				dataLevel = GetComponent<BuildingUpgrade>().CurrentLevel;
			ExperienceManager.ExpEvent( DestroyedXp[dataLevel], transform.position, true, PlayerManager.EGameMode.ATTACKING );
		}
	}

	void RepairFinished(GameObject building)
	{
		// Restores the building to the not-dead state; the building argument is not used.
		bHealthDepleted = false;
		SetDamagedMesh(false);
	}

	public bool IsDead()
	{
		return bHealthDepleted;
	}

	void CallForButtons(BuildingPieMenu bpm)
	{
		// While the tutorial is on rails, no buttons are offered at all.
		if(TutorialManager.instance.IsOnRails()){
			return;
		}

		//do not render buttons when in placement mode
		if ( bPlacementMode == false && !bDisallowInfoButton)
			bpm.RecievePieMenuButtons(ButtonPrefab);

	}
	void Start()
	{
		// TryDisplayInfo uses this cached panel, so it depends on Start having run first.
		InfoUI = GameObject.Find("Player").GetComponent<UIPanelReferences>().InfoUI;
	}

	void TryDisplayInfo()
	{
		InfoUI.SetActive(true);
		InfoUI.GetComponent<UIInfo>().SetInfo(gameObject);
	}

	public double MatchmakeMultiplier
	{
		get
		{
			if ( bIsTower )
			{
				return 5;
			}
			else
			{
				return 1;
			}
		}
	}

	public double BuildingMatchmakeValue
	{
		get
		{
			BuildingUpgrade upg = GetComponent<BuildingUpgrade>();
			if ( upg == null )
			{
				return 0;
			}
			else
			{
				// Value is (level + 1) times the multiplier, e.g. a tower at level 2 gives 3 * 5 =
				// 15, a non-tower at level 0 gives 1, and a building without BuildingUpgrade gives
				// 0.
				return (GetComponent<BuildingUpgrade>().CurrentLevel + 1) * MatchmakeMultiplier;
			}
		}
	}

	void OnPress( bool bPressed )
	{
		// A press plays "bounce" and a release plays "bounce2".
		if ( GetComponent<Animation>() != null )
			GetComponent<Animation>().Play( bPressed ? "bounce" : "bounce2" );
		
		//enable selection tint
		BroadcastMessage("SetRendererEnabled", bPressed, SendMessageOptions.DontRequireReceiver);
	}
	public void OnSelect(bool isSelected)
	{
		if (isSelected && OnSelectCue != null)
		{
			OnSelectCue.Play();
		}
	}

	void PostLoadBuilding(GameObject b)
	{
		// Brings the damaged mesh in line with the loaded bHealthDepleted value.
		if(bHealthDepleted){
			SetDamagedMesh(true);
		}else{
			SetDamagedMesh(false);
		}
	}

	/// <summary>
	/// Does nothing without a DamagedMesh; showing the mesh also starts its animator coroutine by
	/// name.
	/// </summary>
	private void SetDamagedMesh(bool damaged){
		if(DamagedMesh == null){
			return;
		}

		DamagedMesh.SetActive(damaged);

		if(damaged){
			StartCoroutine("TurnOffDamagedMeshAnimator");
		}

	}

	private IEnumerator TurnOffDamagedMeshAnimator(){
		// If an Animator is found it runs for two seconds and is then disabled; with no Animator
		// the coroutine ends at once.
		Animator anim = DamagedMesh.GetComponentInChildren<Animator>();
		if(anim != null){
			anim.enabled = true;
			yield return new WaitForSeconds(2.0f);
			anim.enabled = false;
		}
	}

	[EnumArrayAttr(typeof(BuildingData.eBuildData))]
	public int[] DestroyedXp;

	/// <summary>
	/// Returns -1 when there is no weapon; level must be a valid index into DamageLevels.
	/// </summary>
	public float GetWeaponDamage(int level)
	{
		if (PrimaryWeapon != null)
			return PrimaryWeapon.DamageLevels[level];
		else
			return -1;
	}

	private bool bPlacementMode = false;
	/// <summary>
	/// Read by CallForButtons to hide the info button while the building is being placed.
	/// </summary>
	void SetPlacementMode( bool bPMode )
	{
		bPlacementMode = bPMode;
	}

	public bool GetPlacementMode()
	{
		return bPlacementMode;
	}

}
