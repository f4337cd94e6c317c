/*
 * One gift recipient row. Populate shows the filtered name and a localized title for a clan or
 * friend recipient; other recipient types leave the title unchanged. Pressing gift sends this
 * member's uberId to the card catalog panel.
 */
using Object = UnityEngine.Object;

using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class GiftRecipient : MonoBehaviour
{
	public UILabel MemberName;
	public UILabel MemberTitle;

	public GameObject GiftButton;

	UberNet.ClanData.ClanMemberData member;
	Dictionary<string, string> locStringToKeyMap;

	void Populate(PanelGiveGift.MemberInitializationData initData)
	{
		this.member = initData.MemberData;
		this.MemberName.text = ProfanityFilter.FilterText(member.name);
		switch (initData.recipientType)
		{
			case PanelGiveGift.MemberInitializationData.RecipientType.CLAN:
				MemberTitle.text = Localization.instance.Get("RecipientTypeClan");
				break;
			case PanelGiveGift.MemberInitializationData.RecipientType.FRIEND:
				MemberTitle.text = Localization.instance.Get("RecipientTypeFriend");
				break;
		}
	}

	void OnGift()
	{
		// The Give message is sent by name to the scene object called PanelCardCatalog.
		GameObject.Find("PanelCardCatalog").SendMessage("Give", member.uberId);
	}
}
