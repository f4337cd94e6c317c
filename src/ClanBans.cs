/*
 * Lists the clan's banned members and lets each be unbanned. OnActivateBans destroys old rows,
 * shows the waiting label and starts fetching into a new BanList. Update polls that list and
 * builds one row per member, handing each row OnUnbanClick. Unbanning removes the row at once and
 * starts the server request.
 */
using System.Collections.Generic;
using UnityEngine;

public class ClanBans : MonoBehaviour
{
	public UILabel WaitingLabel;
	
	public GameObject PrefabBannedMember;
	
	public UIGrid Grid;
	
	private UberNet.BanList banList = null;
	private List<GameObject> bannedMemberInstances;
	
	public delegate void OnUnbanHandler(UberNet.BanList.BannedMember member, GameObject src);

	private void OnActivateBans()
	{
		if (bannedMemberInstances == null)
		{
			bannedMemberInstances = new List<GameObject>();
		}

		foreach (var entry in bannedMemberInstances)
		{
			NGUITools.Destroy(entry);
		}
		bannedMemberInstances.Clear();

		WaitingLabel.gameObject.SetActive(true);
		banList = new UberNet.BanList();

		StartCoroutine(UberNet.GetBanlist(banList));
	}
	
	private void Update()
	{
		// The active waiting label marks that rows are not built yet. Hiding it makes sure the
		// rows are built only once per activation.
		if (WaitingLabel.gameObject.activeSelf && banList.IsDone)
		{
			WaitingLabel.gameObject.SetActive(false);
			var members = banList.Banlist;
			
			foreach (var m in members)
			{
				GameObject newBannedMember = NGUITools.AddChild(Grid.gameObject, PrefabBannedMember);

				bannedMemberInstances.Add(newBannedMember);

				newBannedMember.SendMessage("Populate", m);
				// Rows get the handler as a delegate through SendMessage, so they can call back
				// without a direct reference.
				newBannedMember.SendMessage("SetUnbanHandler", new OnUnbanHandler(OnUnbanClick));
			}
			
			Grid.Reposition();
		}
	}
	
	private void OnUnbanClick(UberNet.BanList.BannedMember member, GameObject src)
	{
		bannedMemberInstances.Remove(src);

		NGUITools.Destroy(src);
		
		StartCoroutine(UberNet.ClanUnban(member, banList));
		Grid.Reposition();
	}
}
