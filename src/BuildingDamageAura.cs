/*
 * Limits the inherited beam's targets to objects whose UnitInfo category is listed in
 * AffectedUnitCats, with CAT_ALL matching any unit.
 */
using UnityEngine;

public class BuildingDamageAura : WeaponCollisionBeam
{
	public UnitInfo.eUnitCategory[] AffectedUnitCats;

	public override bool CanAddTarget (ref GameObject tgt)
	{
		bool bResult = base.CanAddTarget(ref tgt);
		if (!bResult)
			return false;

		var unitInfo = tgt.GetComponent<UnitInfo>();
		if (unitInfo == null)
			return false; // no go

		// An empty AffectedUnitCats rejects every target.
		foreach (var cat in AffectedUnitCats)
		{
			if (cat == UnitInfo.eUnitCategory.CAT_ALL || unitInfo.UnitCategory == cat)
			{
				return true;
			}
		}

		return false;
	}

}
