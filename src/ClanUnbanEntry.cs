/*
 * One banned-member row. Populate and SetUnbanHandler come from ClanBans by SendMessage, and
 * clicking unban passes the member and this row to that handler.
 */
using UnityEngine;

public class ClanUnbanEntry : MonoBehaviour 
{
	public UILabel NameLabel;
		
	private UberNet.BanList.BannedMember BannedMember;
	private ClanBans.OnUnbanHandler UnbanHandler;
		
	private void Populate(UberNet.BanList.BannedMember member)
	{
		BannedMember = member;
		NameLabel.text = ProfanityFilter.FilterText(member.Name);
	}
	
	private void OnUnbanClick()
	{
		UnbanHandler(BannedMember, gameObject);
	}
	
	private void SetUnbanHandler(ClanBans.OnUnbanHandler handler)
	{
		UnbanHandler = handler;
	}
}
