/*
 * One row in the clan member list. Populate receives the initialization data and sets the filtered
 * name, the gift button, a kick or ban button, either a rank popup or a fixed title, and the trade
 * button. Releasing the rank popup asks the server to change the rank and posts a SETRANK message
 * through ClanManager. Kick is passed up to a parent, while gift and trade open their panels for
 * this member and close the clan UI. TradeDataChange refreshes the trade button only when it names
 * this member.
 */
using Object = UnityEngine.Object;

using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class ClanMemberEntry : MonoBehaviour
{
	public UILabel MemberName;
	public UILabel MemberTitle;

	public UILabel KickButtonLabel;
	public UIPopupList PopupList;

	public GameObject KickButton;
	public GameObject GiftButton;
	public GameObject TradeButton;

	UberNet.ClanData.ClanMemberData member;
	Dictionary<string, string> locStringToKeyMap;

	void Populate(PanelClanUI.MemberInitializationData initData)
	{
		this.member = initData.MemberData;
		this.MemberName.text = ProfanityFilter.FilterText(member.name);

		if (GiftButton != null)
		{
			// Players cannot gift themselves, so the gift button is hidden on their own row.
			GiftButton.SetActive(initData.MemberData.uberId != UberNet.GetUberId());
		}

		switch (initData.KickMode)
		{
			case PanelClanUI.MemberInitializationData.KickModeType.NONE:
				KickButton.SetActive(false);
				break;

			case PanelClanUI.MemberInitializationData.KickModeType.BAN:
				KickButton.SetActive(true);
				// BAN and KICK both show the button; SetBanMode only picks its localized label.
				SetBanMode(initData.KickMode);
				break;

			case PanelClanUI.MemberInitializationData.KickModeType.KICK:
				KickButton.SetActive(true);
				SetBanMode(initData.KickMode);
				break;
		}

		if (initData.bCanSetRank)
		{
			PopupList.gameObject.SetActive(true);

			var elm = UIEventListener.Get(PopupList.gameObject);
			elm.onSelect = OnSetRankOnMemberPressed;

			PopupList.items.Clear();
			// The popup shows rank display names, so this map turns the chosen display name back
			// into the rank key.
			locStringToKeyMap = new Dictionary<string, string>();

			var idx = 0;
			foreach (var rankData in initData.clanManager.MyClan.ranks.Values)
			{
				locStringToKeyMap[rankData.RankDisplayName] = rankData.name;
				PopupList.items.Add(rankData.RankDisplayName);
				// Preselects the member's current rank. idx follows the position of the item just
				// added.
				if (rankData.name == member.rank)
				{
					PopupList.selection = PopupList.items[idx];
				}
				++idx;
				// The title is cleared because the popup already shows the rank.
				MemberTitle.text = string.Empty;
			}
		}
		else
		{
			PopupList.gameObject.SetActive(false);
			MemberTitle.text = member.RankDisplayName;
		}

		if (TradeButton != null)
		{
			if (initData.bHasTrade)
			{
				TradeButton.SetActive(true);
			}
			else
			{
				TradeButton.SetActive(false);
			}
		}
	}

	void OnSetRankOnMemberPressed(GameObject go, bool bPressed)
	{
		// Acts only on release; the press half of the event is ignored.
		if (bPressed)
		{
			return;
		}

		var result = PopupList.selection;

		// Only selections found in the map go further. Both the server call and the SETRANK
		// message, formatted as uberId,rankKey, use the mapped rank key.
		if (result != member.rank && locStringToKeyMap.ContainsKey(result))
		{
			StartCoroutine(UberNet.ClanSetRank(member, locStringToKeyMap[result]));
			var manager = GameObject.Find("Player").GetComponent<ClanManager>();
			manager.PostMessage("SETRANK", member.uberId + "," + locStringToKeyMap[result]);
		}
	}

	void SetBanMode(PanelClanUI.MemberInitializationData.KickModeType kickType)
	{
		KickButtonLabel.text =
			kickType == PanelClanUI.MemberInitializationData.KickModeType.BAN
			? Localization.instance.Get("ClanBanButton")
			: Localization.instance.Get("ClanKickButton");
	}

	void OnKick()
	{
		SendMessageUpwards("OnKickMemberPressed", member);
	}
	
	void OnGift()
	{
		if (GiftButton != null)
		{
			// The gift panel is opened and given the member's id, then the clan UI is closed.
			GameObject.Find("Player").GetComponent<UIPanelReferences>().GiveGiftPanel.gameObject.SetActive(true);
			GameObject.Find("Player").GetComponent<UIPanelReferences>().GiveGiftPanel.Init(member.uberId);

			SendMessageUpwards("CloseClanUI");
		}
	}

	void OnTrade()
	{
		GameObject.Find("Player").GetComponent<UIPanelReferences>().TradeBrowsePanel.gameObject.SetActive(true);
		GameObject.Find("Player").GetComponent<UIPanelReferences>().TradeBrowsePanel.Init(member.uberId, string.Empty);

		SendMessageUpwards("CloseClanUI");
	}

	void TradeDataChange(string uberId)
	{
		if (TradeButton != null)
		{
			if (uberId == member.uberId)
			{
				// Queries TradeBrowsingManager on the TradeManager object for whether this member
				// has a trade.
				var hasTrade = GameObject.Find("TradeManager").GetComponent<TradeBrowsingManager>().HasTrade(uberId);

				TradeButton.SetActive(hasTrade);
			}
		}
	}
}
