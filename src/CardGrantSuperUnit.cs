/*
 * A building card that also registers a super unit with the Player's ArmyManager. It is usable
 * only while that super unit is not already held.
 */
using UnityEngine;

public class CardGrantSuperUnit : CardSpawnBuilding
{
    public CardInfo SuperUnitCardPrefabSpawn;

    public override bool CanUseOn(GameObject obj, RaycastHit hit)
    {
        ArmyManager attArmyManager = GameObject.Find( "Player" ).GetComponent<ArmyManager>();
        if( attArmyManager.HasSuperUnit( SuperUnitCardPrefabSpawn ) )
        {
            return false;
        }
        return true;
    }

    public override void CompleteCardUsage( GameObject obj )
	{
        var superUnit = new SuperUnit(PrefabInfo);
        
        ArmyManager armyManager = GameObject.Find( "Player" ).GetComponent<ArmyManager>();
        
        armyManager.AddSuperUnit( superUnit );

        // The new unit's id reaches the spawned object before the shortcut buttons are rebuilt and
        // the base completion runs.
        obj.SendMessage("SetSuperUnitId", superUnit.UnitId);

        armyManager.GetComponent<UIPanelReferences>().PanelSuperUnitIconsUI.SendMessage( "CreateShortcutButtons" );

        base.CompleteCardUsage( obj );
    }
}
