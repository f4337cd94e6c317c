using UnityEngine;

/// <summary>
/// Card that is used to upgrade an existing building to the next level upgrade
/// </summary>
public class CardUpgradeBuilding : CardBaseUsage 
{
	/// <summary>
	/// Instant upgrades apply NumberOfInstantUpgrades levels in one use and always consume the
	/// card.
	/// </summary>
	public bool UpgradeInstant = false; // some cards can instantly upgrade the targeted building (ctrl-c, ctrl-v)
    public int NumberOfInstantUpgrades = 1;
	
	
	private bool bShowingOnPress = false;
	private BuildingUpgrade upgradeOver;
	
	public override void OnPress( bool isPressed )
	{
		base.OnPress( isPressed );
		
		bShowingOnPress = isPressed;
		// Every building shows upgrade icons while pressed; OnDestroy clears them if the card goes
		// away mid-press.
		GameObject.Find( "BuildingContainer" ).BroadcastMessage( "ShowUpgradeIcons", isPressed );
		
		if( !isPressed && upgradeOver != null )
		{
			upgradeOver.HideUpgradeInfoPopup();
		}
	}
	
	protected void OnDestroy()
	{
		base.OnDestroy();
		if( bShowingOnPress )
		{
			bShowingOnPress = false;
			GameObject.Find( "BuildingContainer" ).BroadcastMessage( "ShowUpgradeIcons", false );
		}
		if( upgradeOver != null )
		{
			upgradeOver.HideUpgradeInfoPopup();
		}
	}

	protected override void Update()
	{
		base.Update();
	}
	
	public override bool CanUseOn( GameObject obj, RaycastHit hit )
	{
		BuildingUpgrade upgradeInfo = obj.GetComponent<BuildingUpgrade>();
		
		if( upgradeInfo != null )
		{
			// if we're over a different upgrade then the one we are currently displaying, hide it
			if( upgradeOver != upgradeInfo && upgradeOver != null )
			{
				upgradeOver.HideUpgradeInfoPopup();
			}
			upgradeOver = upgradeInfo;
			upgradeInfo.ShowUpgradeInfoPopup();
			
			return upgradeInfo.CanAttemptUpgrade();
		}
		return false;
	}
	
	protected override void UseCard( GameObject obj )
	{
		CardInUse = true;
		
		BuildingUpgrade upgradeInfo = obj.GetComponent<BuildingUpgrade>();
		if( UpgradeInstant )
		{
			// For instants, do the upgrade.
            for (int i=0; i<NumberOfInstantUpgrades; ++i)
            {
			    upgradeInfo.DoInstantUpgrade();
            }

			// Instant upgrades should be used up (destroyed).
			CompleteCardUsage( obj );
		}
		else
		{
			// A non-instant upgrade consumes the card only if CardUpgrade succeeds; otherwise the
			// card fails back.
			if( upgradeInfo.CardUpgrade() )
			{
				CompleteCardUsage( obj );
			}
			else
			{
				FailCardUsage(obj);
			}
		}
	}
}
