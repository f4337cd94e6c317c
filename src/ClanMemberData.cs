/*
 * Attaches one clan member's data record to a GameObject.
 */
using UnityEngine;

public class ClanMemberData : MonoBehaviour 
{
	public UberNet.ClanData.ClanMemberData MemberData;
}
