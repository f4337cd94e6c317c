/*
 * One pending clan invitation row. Populate and SetClickHandler arrive by SendMessage, and the
 * accept and reject buttons call the handler with the clan id, a flag and this row. The handler
 * must be set before any click.
 */
using UnityEngine;

public class ClanInviteEntry : MonoBehaviour 
{
	public UILabel NameLabel;
		
	private UberNet.MembershipInfoResponse.MembershipInfo MembershipInfo;
	private ClanInvites.OnAcceptInviteHandler ClickHandler;
		
	private void Populate(UberNet.MembershipInfoResponse.MembershipInfo member)
	{
		MembershipInfo = member;
		NameLabel.text = ProfanityFilter.FilterText(member.ClanName);
	}
	
	private void OnAcceptClick()
	{
		ClickHandler(MembershipInfo.ClanId, true, gameObject);
	}
	
	private void OnRejectClick()
	{
		ClickHandler(MembershipInfo.ClanId, false, gameObject);
	}
	
	private void SetClickHandler(ClanInvites.OnAcceptInviteHandler handler)
	{
		ClickHandler = handler;
	}
}
