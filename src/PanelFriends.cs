/*
 * Shows the player's friends four per page in three views: game players, players plus Facebook
 * friends who do not play, and those Facebook non-players alone for sending invites. Friend data
 * is fetched once per logged-in UberId and reused until the account changes. MonitorSearch filters
 * the current view by name, and CheckPageBounds followed by CreateFriendGrid redraws the page
 * after each change. InitSelectionMode lets another coroutine yield until the player accepts a
 * selection of players or closes the panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PanelFriends : MonoBehaviour
{
	private enum FriendMode
	{
		All,
		Players,
		FacebookNonPlayers
	}

	/// <summary>
	/// Page p shows entries p*4 through p*4+3 of the filtered list.
	/// </summary>
	private const int FRIENDS_PER_PAGE = 4;

	/// <summary>
	/// Game players, sorted by display name; null after GetFriendData means loading failed.
	/// </summary>
	private List<UberNet.FriendData> Friends;

	/// <summary>
	/// Players plus Facebook friends whose FacebookId matches no player.
	/// </summary>
	private List<UberNet.FriendData> AllFriends;

	private List<UberNet.FriendData> FacebookNonPlayers;

	private int currentPage;

	private GameObject FriendElementPrefab;

	public GameObject NormalFriendElementPrefab;

	public GameObject SelectableFriendElementPrefab;

	/// <summary>
	/// Entries picked while selecting; null outside selection. When non-null, each redraw tells the
	/// elements what is selected.
	/// </summary>
	private List<UberNet.FriendData> SelectionModeIds;

	/// <summary>
	/// Polled by InitSelectionMode; setting it to true ends the selection wait.
	/// </summary>
	private bool selectionModeComplete;

	public UIGrid FriendGrid;

	public UIButton NextPageBtn;

	public UIButton PrevPageBtn;

	public UIButton DoneButton;

	public UIButton AcceptButton;

	public UIButton CancelButton;

	public UICheckbox PlayersOnlyCheckbox;

	public GameObject LoadingIndicator;

	public GameObject InviteFacebookFriendsButton;

	public GameObject SelectAllButton;

	public UIInput SearchInput;

	private string NameFilter = string.Empty;

	private List<UberNet.FriendData> CurrentFilteredList;

	private FriendMode internalMode;

	/// <summary>
	/// UberId the cached lists belong to; a different id forces a refetch.
	/// </summary>
	private string uberIdOfLastFriendList;

	private FriendMode Mode
	{
		get
		{
			return internalMode;
		}
		set
		{
			internalMode = value;
			// Clearing the filter makes the view unfiltered; if the search box still holds text,
			// MonitorSearch sees the difference and reapplies it to the new list about a second
			// later.
			NameFilter = string.Empty;
		}
	}

	private List<UberNet.FriendData> CurrentFriendList
	{
		get
		{
			return Mode switch
			{
				FriendMode.All => AllFriends, 
				FriendMode.Players => Friends, 
				FriendMode.FacebookNonPlayers => FacebookNonPlayers, 
				_ => null, 
			};
		}
	}

	private List<UberNet.FriendData> FilteredFriendList
	{
		get
		{
			if (string.IsNullOrEmpty(NameFilter))
			{
				return CurrentFriendList;
			}
			return CurrentFilteredList;
		}
	}

	/// <summary>
	/// Unity stops this object's coroutines when it is deactivated, so the search monitor restarts
	/// on every enable.
	/// </summary>
	private void OnEnable()
	{
		StartCoroutine(MonitorSearch());
	}

	private void OnOpenSessionWait()
	{
		Close();
	}

	private void BaseInit()
	{
		NameFilter = string.Empty;
		base.gameObject.SetActive(value: true);
		SelectAllButton.SetActive(value: false);
		// Refetches when nothing is cached or another account is logged in; otherwise redraws from
		// the cache.
		if (Friends == null || UberNet.GetUberId() != uberIdOfLastFriendList)
		{
			NextPageBtn.defaultColor = Color.white;
			PrevPageBtn.defaultColor = Color.white;
			Friends = new List<UberNet.FriendData>();
			FacebookNonPlayers = new List<UberNet.FriendData>();
			StartCoroutine(GetFriendData());
		}
		else
		{
			CheckPageBounds();
			CreateFriendGrid();
		}
	}

	public void InitNormalMode(string source = "unknown")
	{
		UberNet.PutEventExternal("UI.Friends.Open." + source);
		// Marking the selection complete keeps Close from clearing anything in normal mode.
		selectionModeComplete = true;
		FriendElementPrefab = NormalFriendElementPrefab;
		BaseInit();
		AcceptButton.gameObject.SetActive(value: false);
		CancelButton.gameObject.SetActive(value: false);
		DoneButton.gameObject.SetActive(value: true);
		PlayersOnlyCheckbox.gameObject.SetActive(value: true);
		if (UberNet.fb != null)
		{
			InviteFacebookFriendsButton.SetActive(value: true);
		}
		else
		{
			InviteFacebookFriendsButton.SetActive(value: false);
		}
	}

	/// <summary>
	/// The caller yields on this. Accepted picks are appended to selectedUberIds as UberIds, while
	/// closing or cancelling clears the picks first, so nothing is added.
	/// </summary>
	public IEnumerator InitSelectionMode(List<string> selectedUberIds)
	{
		selectionModeComplete = false;
		SelectionModeIds = new List<UberNet.FriendData>();
		FriendElementPrefab = SelectableFriendElementPrefab;
		// Mode is set before BaseInit so the first grid shows players only.
		Mode = FriendMode.Players;
		PlayersOnlyCheckbox.isChecked = true;
		BaseInit();
		AcceptButton.gameObject.SetActive(value: true);
		CancelButton.gameObject.SetActive(value: true);
		DoneButton.gameObject.SetActive(value: false);
		InviteFacebookFriendsButton.SetActive(value: false);
		PlayersOnlyCheckbox.gameObject.SetActive(value: true);
		while (!selectionModeComplete)
		{
			yield return 0;
		}
		if (SelectionModeIds != null)
		{
			selectedUberIds.AddRange(SelectionModeIds.ConvertAll((UberNet.FriendData f) => f.UberId));
		}
		base.gameObject.SetActive(value: false);
		SelectionModeIds = null;
	}

	private void OnClosePress()
	{
		Close();
	}

	private IEnumerator GetFriendData()
	{
		print("GetFriendData");
		Friends = UberNet.GetFriendList();
		// Fetches only when logged in and the cached list is missing or belongs to another
		// account; otherwise Friends keeps what UberNet already holds.
		if ((Friends == null || UberNet.GetUberId() != uberIdOfLastFriendList) && UberNet.IsLoggedIn)
		{
			Friends = null;
			uberIdOfLastFriendList = UberNet.GetUberId();
			Coroutine facebookRequestCoroutine = null;
			// The Facebook request runs alongside the game friend request, and both are awaited
			// before merging.
			if (UberNet.fb != null && UberNet.fb.IsLoggedIn && UberNet.fb.GetFriendList() == null)
			{
				facebookRequestCoroutine = StartCoroutine(UberNet.fb.RequestFriendList(this));
			}
			if (UberNet.GetFriendList() == null)
			{
				yield return StartCoroutine(UberNet.RequestFriendList(this));
			}
			if (facebookRequestCoroutine != null)
			{
				yield return facebookRequestCoroutine;
			}
			AllFriends = new List<UberNet.FriendData>();
			FacebookNonPlayers.Clear();
			Friends = UberNet.GetFriendList();
			if (Friends != null)
			{
				Friends.Sort((UberNet.FriendData f1, UberNet.FriendData f2) => f1.DisplayName.CompareTo(f2.DisplayName));
				// Facebook non-players are merged only when this call requested the Facebook list,
				// and they are matched by FacebookId.
				if (facebookRequestCoroutine != null)
				{
					AllFriends.AddRange(Friends);
					List<UberNet.FriendData> facebookList = UberNet.fb.GetFriendList();
					foreach (UberNet.FriendData facebookFriend in facebookList)
					{
						if (!Friends.Exists((UberNet.FriendData d) => d.FacebookId == facebookFriend.FacebookId))
						{
							AllFriends.Add(facebookFriend);
							FacebookNonPlayers.Add(facebookFriend);
						}
					}
					AddRawGamecenter(AllFriends);
					AllFriends.Sort((UberNet.FriendData f1, UberNet.FriendData f2) => f1.DisplayName.CompareTo(f2.DisplayName));
				}
				else
				{
					AllFriends.AddRange(Friends);
				}
			}
		}
		else
		{
			yield return 0;
		}
		currentPage = 0;
		LoadingIndicator.SetActive(value: false);
		if (Friends != null)
		{
			CheckPageBounds();
			CreateFriendGrid();
		}
		else
		{
			// With no friend list, a failure dialog is shown and awaited, and then the panel
			// closes.
			yield return StartCoroutine(PanelConfirmDialog.Open(Localization.instance.Get("FriendsFailedToFindTitle"), Localization.instance.Get("FriendsFailedToFind"), Localization.instance.Get("OK"), null, null));
			Close();
		}
	}

	private void AddRawGamecenter(List<UberNet.FriendData> allFriends)
	{
	}

	private void CreateFriendGrid()
	{
		if (FilteredFriendList == null)
		{
			return;
		}
		// Old entries are hidden before they are destroyed, iterating from the last child so the
		// indices stay valid.
		for (int num = FriendGrid.transform.childCount - 1; num >= 0; num--)
		{
			GameObject gameObject = FriendGrid.transform.GetChild(num).gameObject;
			gameObject.SetActive(value: false);
			NGUITools.Destroy(gameObject);
		}
		print("CreateFriendGrid (foreach)");
		// With 10 entries, page 1 builds entries 4 to 7 and page 2 builds entries 8 and 9.
		for (int i = currentPage * FRIENDS_PER_PAGE; i < (1 + currentPage) * FRIENDS_PER_PAGE && i < FilteredFriendList.Count; i++)
		{
			UberNet.FriendData obj = FilteredFriendList[i];
			GameObject gameObject2 = NGUITools.AddChild(FriendGrid.gameObject, FriendElementPrefab);
			// Each element receives its FriendData through an Init message.
			gameObject2.BroadcastMessage("Init", obj);
		}
		if (SelectionModeIds != null)
		{
			FriendGrid.BroadcastMessage("NotifySelectedFriends", SelectionModeIds, SendMessageOptions.DontRequireReceiver);
		}
		FriendGrid.Reposition();
	}

	private void OnNextPage(GameObject btn)
	{
		currentPage++;
		CheckPageBounds();
		CreateFriendGrid();
	}

	private void OnPrevPage(GameObject btn)
	{
		currentPage--;
		CheckPageBounds();
		CreateFriendGrid();
	}

	private void CheckPageBounds()
	{
		if (FilteredFriendList == null)
		{
			return;
		}
		// Past the last page, the page clamps to it: 10 entries on page 5 give (10-1)/4 = 2, and
		// an empty list gives page 0.
		if ((1 + currentPage) * FRIENDS_PER_PAGE >= FilteredFriendList.Count)
		{
			NextPageBtn.isEnabled = false;
			currentPage = (FilteredFriendList.Count - 1) / FRIENDS_PER_PAGE;
			if (currentPage < 0)
			{
				currentPage = 0;
			}
		}
		else
		{
			NextPageBtn.isEnabled = true;
		}
		if (currentPage == 0)
		{
			PrevPageBtn.isEnabled = false;
		}
		else
		{
			PrevPageBtn.isEnabled = true;
		}
	}

	private void OnDone(GameObject btn)
	{
		Close();
	}

	private void Close()
	{
		// An unfinished selection is treated as cancelled: the picks are cleared and the flag the
		// selection wait polls is set.
		if (!selectionModeComplete)
		{
			if (SelectionModeIds != null)
			{
				SelectionModeIds.Clear();
			}
			selectionModeComplete = true;
		}
		base.gameObject.SetActive(value: false);
		SelectionModeIds = null;
	}

	private void OnCancel(GameObject btn)
	{
		// Cancelling invites returns to the normal friend view instead of closing the panel.
		if (Mode == FriendMode.FacebookNonPlayers)
		{
			InitNormalMode();
		}
		else
		{
			Close();
		}
	}

	private void OnAccept(GameObject btn)
	{
		if (Mode == FriendMode.FacebookNonPlayers)
		{
			FinishFacebookInvites();
			InitNormalMode();
		}
		else
		{
			// Ends the InitSelectionMode wait with the current picks.
			selectionModeComplete = true;
		}
	}

	private void SelectedFriendAdd(UberNet.FriendData data)
	{
		// Facebook invites are capped at 50 picks; at the cap the pick is refused and the current
		// selection is sent to the elements again.
		if (Mode == FriendMode.FacebookNonPlayers && SelectionModeIds.Count >= 50)
		{
			FriendGrid.BroadcastMessage("NotifySelectedFriends", SelectionModeIds, SendMessageOptions.DontRequireReceiver);
		}
		else if (!SelectionModeIds.Contains(data))
		{
			SelectionModeIds.Add(data);
		}
	}

	private void SelectedFriendRemove(UberNet.FriendData data)
	{
		SelectionModeIds.Remove(data);
	}

	private void OnPlayersOnlyChange(bool newPlayersOnlyValue)
	{
		// The checkbox switches between players only and all friends, and Mode's setter clears the
		// name filter.
		FriendMode friendMode = (newPlayersOnlyValue ? FriendMode.Players : FriendMode.All);
		if (friendMode != Mode)
		{
			Mode = friendMode;
			CheckPageBounds();
			CreateFriendGrid();
		}
	}

	private void OnSelectAll(GameObject btn)
	{
		if (Mode == FriendMode.FacebookNonPlayers)
		{
			FriendGrid.BroadcastMessage("SelectAllBtn");
		}
	}

	private void OnInviteFacebookFriendsMode(GameObject btn)
	{
		if (UberNet.fb != null)
		{
			if (UberNet.fb.IsLoggedIn)
			{
				selectionModeComplete = false;
				SelectionModeIds = new List<UberNet.FriendData>();
				FriendElementPrefab = SelectableFriendElementPrefab;
				Mode = FriendMode.FacebookNonPlayers;
				PlayersOnlyCheckbox.isChecked = false;
				BaseInit();
				AcceptButton.gameObject.SetActive(value: true);
				CancelButton.gameObject.SetActive(value: true);
				DoneButton.gameObject.SetActive(value: false);
				InviteFacebookFriendsButton.SetActive(value: false);
				PlayersOnlyCheckbox.gameObject.SetActive(value: false);
				SelectAllButton.SetActive(value: true);
			}
			else
			{
				// Without a Facebook login, the login panel opens with a callback that returns to
				// normal mode, and this panel closes; with no Facebook object nothing happens.
				GameObject login = GameObject.Find("Player").GetComponent<UIPanelReferences>().LoginPanel;
				login.GetComponent<LoginUI>().OpenLogin(() => InitNormalMode());
				Close();
			}
		}
	}

	private void FinishFacebookInvites()
	{
		if (UberNet.fb != null && UberNet.fb.IsLoggedIn)
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			// Recipients are the picked FacebookIds joined by commas, and the logged event name
			// carries the count, such as Social.Facebook.Invite.3.
			List<string> value = SelectionModeIds.ConvertAll((UberNet.FriendData f) => f.FacebookId);
			dictionary["message"] = Localization.instance.Get("FacebookFriendInvite");
			dictionary["to"] = string.Join(",", value.ToArray());
			dictionary["data"] = "GAMEINVITE";
			dictionary["title"] = Localization.instance.Get("FacebookFriendInviteTitle");
			UberNet.fb.OpenFacebookUI("apprequests", dictionary);
			UberNet.PutEventExternal("Social.Facebook.Invite." + value.Count, string.Empty);
		}
	}

	private IEnumerator MonitorSearch()
	{
		while (true)
		{
			// Debounce: waits until the lowercased search text differs from the filter, then waits
			// a further second, and filters with the text as it stands at that point.
			while (NameFilter == SearchInput.text.ToLower())
			{
				yield return 0;
			}
			yield return new WaitForSeconds(1f);
			while (CurrentFriendList == null)
			{
				yield return 0;
			}
			NameFilter = SearchInput.text.ToLower();
			CurrentFilteredList = CurrentFriendList.FindAll((UberNet.FriendData f) => f.DisplayName.ToLower().Contains(NameFilter));
			CheckPageBounds();
			CreateFriendGrid();
		}
	}
}
