/*
 * Holds inspector-assigned references to the clan UI's section groups, admin objects, ban toggle
 * and invite group, with no logic of its own.
 */
using PriteRen;
using UnityEngine;

public class ClanUIData : MonoBehaviour
{
	public GameObject GroupCreateClan;
	public GameObject GroupFindClan;
	public GameObject GroupClanInfo;
	public GameObject GroupClanMembers;
	public GameObject GroupClanNav;
	public GameObject GroupAdmin;
	public GameObject AdminMOTD;

	public GameObject GroupBans;
	public GameObject ToggleBanButton;

	public GameObject GroupInvites;
}
