/*
 * Drives the club screen: finding and filtering clubs, creating, joining and leaving one, showing
 * the player's own club with its member list, and the admin, ban and invite views. Each view is a
 * set of GameObject groups in GroupsClanUI; every Show method calls HideAll first and then turns
 * on its own groups, and LateUpdate redraws whichever of the nav or find group is active. Two
 * dirty flags gate the costly work: bFindDirty rebuilds the filtered club list once
 * FindClansResponse is done, and bMembersDirty rebuilds the member grid. Server actions run as
 * coroutines, mostly behind a blocking dialog, and member rows get their state through SendMessage
 * and BroadcastMessage.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using static UberNet;

public class PanelClanUI : MonoBehaviour
{
    public string ClanPublicKey = "ClanTypePublic";
    public string ClanPrivateKey = "ClanTypePrivate";
    /// <summary>
    /// Settings handed to each member row by Populate; UpdateClanMemberList reuses one value and
    /// changes MemberData, KickMode and bHasTrade before each send, and because it is a struct
    /// every send carries its own copy.
    /// </summary>
    public struct MemberInitializationData
    {
        /// <summary>
        /// Chosen from the local player's Kick and Ban permissions; NONE is also used for the local
        /// player's own row.
        /// </summary>
        public enum KickModeType
        {
            NONE,
            KICK,
            BAN
        }
        public ClanData.ClanMemberData MemberData;
        public bool bCanSetRank;
        public KickModeType KickMode;
        public ClanManager clanManager;
        public bool bHasTrade;
        /// <summary>
        /// MemberData starts null and bHasTrade false; both are filled in per member before each
        /// row is populated.
        /// </summary>
        public MemberInitializationData(bool setRank, KickModeType mode, ClanManager ClanMan)
        {
            bCanSetRank = setRank;
            KickMode = mode;
            MemberData = null;
            clanManager = ClanMan;
            bHasTrade = false;
        }
    }

    private ClanManager clanManager;

    public GameObject PrefabFoundClanGroup;
    public GameObject PrefabListedClanMember;

    public FastDragList FindClanList;
    public UICheckbox CheckBoxPrivate;
    public UIInput InputClanName;
    public UIInput InputClanSearch;
    public UILabel LblClanTitle;
    public UILabel LblClanInfoMOTD;
    public UILabel LblClanInfoType;
    public UILabel LblClanInfoSize;
    public UILabel LblClanInfoMemberRank;
    public UIGrid GridClanMembers;

    public ClanUIData GroupsClanUI;

    private List<GameObject> listClanMembers = new List<GameObject>();

    public UIInput MOTDInput;

    public GameObject GOClanAdminBtn;

    public GameObject GOClanUI;

    public UILabel OpenCreateClanButtonLabel;

    /// <summary>
    /// Set when new results or a new search filter need the club list rebuilt; UpdateFindClans
    /// clears it once it has done so.
    /// </summary>
    private bool bFindDirty = false;
    /// <summary>
    /// Set by OnMembersChanged, ClearClanMemberGrid and OpenClanUI; cleared only after
    /// UpdateClanMemberList has refilled the grid.
    /// </summary>
    private bool bMembersDirty = false;

    private int numFoundClans = 0;
    private int lastNumFoundClans = 0;

    /// <summary>
    /// Picks kick or ban for the member buttons and OnKickMemberPressed when both are allowed;
    /// UpdateClanMemberList forces it when only one permission is held.
    /// </summary>
    private bool bBanMode = false;

    public FindResponse FindClansResponse = null;
    /// <summary>
    /// What the browse list shows, either the whole search result or its name-filtered subset; it
    /// starts empty so the list count is 0 before any search.
    /// </summary>
    private List<FindResponse.FoundClan> FilteredClans = null;
    /// <summary>
    /// Lower-cased search text set by MonitorClanSearch; null or empty means no filtering.
    /// </summary>
    private string ClanFilter;
    // Use this for initialization
    void Start()
    {
        FilteredClans = new List<FindResponse.FoundClan>();
        // The list pulls its size and rows through these two callbacks, so FilteredClans must
        // exist before Init, which is why it is created on the line above.
        FindClanList.Init(GetBrowseClanListCount, CreateBrowseClanEntry);
        clanManager = GameObject.Find("Player").GetComponent<ClanManager>();
        clanManager.OnLocalPlayerKicked += OnLocalPlayerKicked;
        clanManager.OnMembersChanged += OnMembersChanged;
        clanManager.OnMOTDChanged += OnMOTDChanged;
        // Trade updates are passed on to the member rows by OnTradeDataReceived.
        GameObject.Find("TradeManager").GetComponent<TradeBrowsingManager>().OnTradeDataReceived += OnTradeDataReceived;
        StartCoroutine(MonitorClanSearch());
    }

    void CloseClanUI()
    {
        GOClanUI.SetActive(false);
        GameObject.Find("Player").GetComponent<UIPanelReferences>().ExpUI.BroadcastMessage("SetHidden", false);
    }

    void OpenClanUI(string source = "unknown")
    {
        // source is appended to the event name unchanged, so the default gives
        // "UI.Club.Openunknown".
        UberNet.PutEventExternal("UI.Club.Open"+source);
        GOClanUI.SetActive(true);
        GameObject.Find("Player").GetComponent<UIPanelReferences>().ExpUI.BroadcastMessage("SetHidden", true);
        // Both flags are forced on so the next LateUpdate rebuilds whichever list is showing, even
        // if nothing changed while the screen was closed.
        bFindDirty = true;
        bMembersDirty = true;
        // If we lack a clan, immediately request the find list.
        if (!clanManager.HasMyClan)
        {
            FindClansResponse = clanManager.FindClans();
            ShowFindClans();
        }
        else
        {
            ShowMyClanUI();
            GOClanAdminBtn.SetActive(clanManager.HasAnyPermissions());
        }
        // Blanks the size number so a stale count is not shown before UpdateClanInfo fills it in.
        LblClanInfoSize.text = Localization.instance.Get("ClanSize").Replace("%d", string.Empty);
        UpdateUIGroups();
    }

    void LateUpdate()
    {
        if (GOClanUI.activeSelf)
        {
            UpdateUIGroups();
        }
    }

    void UpdateUIGroups()
    {
        // The nav group wins over the find group; when only the admin, ban or invite groups are
        // up, nothing is redrawn here.
        if (GroupsClanUI.GroupClanNav.activeSelf)
        {
            UpdateClanUI();
        }
        else if (GroupsClanUI.GroupFindClan.activeSelf)
        {
            UpdateFindClans();
        }
    }

    void UpdateClanUI()
    {
        // Club info is refreshed every frame; only the member grid waits for its dirty flag.
        UpdateClanInfo();
        if (bMembersDirty)
        {
            UpdateClanMemberList();
        }
    }

    /// <summary>
    /// Escape steps back one level: find or own club closes the screen, invites return to find,
    /// admin returns to own club, and bans return to admin.
    /// </summary>
    void OnEscape()
    {
        // The find group also stays on during club creation, so Escape there closes the whole
        // screen rather than only the create form.
        if(GroupsClanUI.GroupFindClan.activeInHierarchy)
        {
            CloseClanUI();
        }
        else
        {

            if(GroupsClanUI.GroupInvites.activeInHierarchy)
            {
                ShowFindClans();
            }
            else if(GroupsClanUI.GroupClanNav.activeInHierarchy)
            {
                CloseClanUI();
            }
            else if (GroupsClanUI.GroupAdmin.activeInHierarchy)
            {
                ShowMyClanUI();
            }
            else if (GroupsClanUI.GroupBans.activeInHierarchy)
            {
                ShowAdminClanUI();
            }
        }
    }

    /// <summary>
    /// Every view method starts here, so only the groups it switches on afterwards are visible.
    /// </summary>
    void HideAll()
    {
        GroupsClanUI.GroupClanNav.SetActive(false);
        GroupsClanUI.GroupClanInfo.SetActive(false);
        GroupsClanUI.GroupClanMembers.SetActive(false);
        GroupsClanUI.GroupCreateClan.SetActive(false);
        GroupsClanUI.GroupFindClan.SetActive(false);
        GroupsClanUI.GroupAdmin.SetActive(false);
        GroupsClanUI.GroupBans.SetActive(false);
        GroupsClanUI.GroupInvites.SetActive(false);
    }

    void ShowMyClanUI()
    {
        HideAll();
        GroupsClanUI.GroupClanNav.SetActive(true);
        GroupsClanUI.GroupClanInfo.SetActive(true);
        GroupsClanUI.GroupClanMembers.SetActive(true);
        UpdateClanUI();
    }

    void UpdateOpenCreateClanButtonLabelText()
    {
        OpenCreateClanButtonLabel.text = Localization.instance.Get(clanManager.HasMyClan ? "MY CLUB" : "CreateClan");
    }

    void ShowFindClans()
    {
        HideAll();
        UpdateOpenCreateClanButtonLabelText();
        GroupsClanUI.GroupFindClan.SetActive(true);
    }

    void ShowCreateClans()
    {
        HideAll();
        // The create form is shown over the find list, which stays active.
        GroupsClanUI.GroupFindClan.SetActive(true);
        GroupsClanUI.GroupCreateClan.SetActive(true);
    }

    void CloseCreateClanUI()
    {
        ShowFindClans();
    }

    void ShowAdminClanUI()
    {
        HideAll();
        GroupsClanUI.GroupAdmin.SetActive(true);
        UpdateAdminUI();
    }

    void OnManageBans()
    {
        HideAll();
        GroupsClanUI.GroupBans.SetActive(true);
        GroupsClanUI.GroupBans.SendMessage("OnActivateBans");
    }

    void OnInvite()
    {
        StartCoroutine(OpenInviteDialog());
    }

    /// <summary>
    /// Hides the club screen while the friends panel gathers a selection, then sends one invite per
    /// selected id and shows the screen again.
    /// </summary>
    IEnumerator OpenInviteDialog()
    {
        GOClanUI.SetActive(false);                
        List<string> selectedUberIds = new List<string>();
        // Waits for the friends panel's selection coroutine to finish; selectedUberIds is filled
        // by it.
        yield return StartCoroutine(GameObject.Find("Player").GetComponent<UIPanelReferences>().FriendsPanel.InitSelectionMode(selectedUberIds));
        foreach (var id in selectedUberIds)
        {
            // Invites are started on the PlayerManager component rather than here, so they are not
            // tied to this object's coroutines.
            GameObject.Find("Player").GetComponent<PlayerManager>().StartCoroutine(UberNet.ClanInvite(id));
        }
        GOClanUI.SetActive(true);
    }

    void OnListInvites()
    {
        HideAll();
        GroupsClanUI.GroupInvites.SetActive(true);
        GroupsClanUI.GroupInvites.SendMessage("OnActivateInvites");
    }

    void UpdateClanInfo()
    {
        // Until club data arrives only the title changes; the other labels keep their previous
        // text.
        if (clanManager.MyClan == null)
        {
            LblClanTitle.text = Localization.instance.Get("ClanWaitingForClan");
        }
        else
        {
            LblClanTitle.text = clanManager.MyClan.name;
            LblClanInfoMOTD.text = clanManager.MyClan.MOTD;
            // The localized template has %d replaced by the member count; e.g. a size of 12 puts
            // "12" in its place.
            LblClanInfoSize.text = Localization.instance.Get("ClanSize").Replace("%d", clanManager.MyClan.size.ToString());
            if (clanManager.MyClan.bIsPublic)
                LblClanInfoType.text = Localization.instance.Get(ClanPublicKey);
            else
                LblClanInfoType.text = Localization.instance.Get(ClanPrivateKey);
            LblClanInfoMemberRank.text = clanManager.MyMemberData != null ? clanManager.MyMemberData.RankDisplayName : string.Empty;
            GOClanAdminBtn.SetActive(clanManager.HasAnyPermissions());
        }
    }

    void UpdateClanMemberList()
    {
        // Returns without clearing bMembersDirty, so LateUpdate retries each frame until the club
        // has loaded with its members and the member group is visible.
        if (!clanManager.HasMyClan || !clanManager.MyClan.IsDone || !GroupsClanUI.GroupClanMembers.activeSelf || clanManager.MyClan.members == null)
        {
            return;
        }
        // Reset current member listing.
        ClearClanMemberGrid();
        // Determine the manner in which we can use the button. Toggle, Kickonly, Banonly, none.
        bool bCanKick = false;
        if (clanManager.HasPermission(ClanPermissions.Kick))
            bCanKick = true;

        bool bCanBan = false;
        if (clanManager.HasPermission(ClanPermissions.Ban))
            bCanBan = true;

        bool bCanSetRank = false;
        if (clanManager.HasPermission(ClanPermissions.SetRank))
            bCanSetRank = true;

        // Kick only gives KICK, ban only gives BAN with ban mode forced on, both give the current
        // bBanMode choice with the toggle button shown, and neither gives NONE.
        MemberInitializationData.KickModeType kickMode = MemberInitializationData.KickModeType.NONE;
        if (bCanKick && !bCanBan)
        {
            kickMode = MemberInitializationData.KickModeType.KICK;
            GroupsClanUI.ToggleBanButton.SetActive(false);
            bBanMode = false;
        }
        else if (bCanBan && !bCanKick)
        {
            kickMode = MemberInitializationData.KickModeType.BAN;
            GroupsClanUI.ToggleBanButton.SetActive(false);
            bBanMode = true;
        }
        else if (bCanBan && bCanKick)
        {
            kickMode = bBanMode ? MemberInitializationData.KickModeType.BAN : MemberInitializationData.KickModeType.KICK;
            GroupsClanUI.ToggleBanButton.SetActive(true);
            // The label names the mode the toggle switches to, so in ban mode it shows the kick
            // text.
            GroupsClanUI.ToggleBanButton.GetComponentInChildren<UILabel>().text = bBanMode ? Localization.instance.Get("ClanKickButton"): Localization.instance.Get("ClanBanButton");
        }
        else
        {
            GroupsClanUI.ToggleBanButton.SetActive(false);
        }

        MemberInitializationData data = new MemberInitializationData(bCanSetRank, kickMode, clanManager);
        var tradeMan = GameObject.Find("TradeManager").GetComponent<TradeBrowsingManager>();

        // Trade data for all members is requested in one call; later replies reach the rows
        // through OnTradeDataReceived, while HasTrade below reflects only what is already known.
        var uberIds = new List<string>();
        foreach (var member in clanManager.MyClan.members)
            uberIds.Add(member.uberId);
        tradeMan.RequestTradeData(uberIds);

        foreach (var member in clanManager.MyClan.members)
        {
            GameObject obj = NGUITools.AddChild(GridClanMembers.gameObject, PrefabListedClanMember);
            listClanMembers.Add(obj);
            // The local player's own row never gets a kick or ban action.
            if (member.uberId != clanManager.MyMemberData.uberId)
            {
                data.KickMode = kickMode;
            }
            else
            {
                data.KickMode = MemberInitializationData.KickModeType.NONE;
            }
            data.MemberData = member;
            data.bHasTrade = tradeMan.HasTrade(member.uberId);
            obj.SendMessage("Populate", data);
        }
        GridClanMembers.Reposition();
        GridClanMembers.gameObject.transform.parent.gameObject.GetComponent<UIDraggablePanel>().ResetPosition();
        // Cleared only after a full rebuild, so an early return above leaves the rebuild pending.
        bMembersDirty = false;
        GOClanAdminBtn.SetActive(clanManager.HasAnyPermissions());
    }

    void OnTradeDataReceived(string uberId) {
        BroadcastMessage("TradeDataChange", uberId, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Watches the search box: each change it notices is applied one second later using whatever
    /// the box holds then, so typing during that second is folded into the same update. The
    /// four-second deadline only ends the wait and sets it back to idle.
    /// </summary>
    IEnumerator MonitorClanSearch()
    {
        var lastInputFieldContents = InputClanSearch.text;
        var updateTime = float.MaxValue;
        while (true)
        {
            // Yields a frame at a time until the text differs from the last applied value or the
            // deadline passes.
            while (lastInputFieldContents == InputClanSearch.text && Time.timeSinceLevelLoad < updateTime)
                yield return 0;

            if (lastInputFieldContents != InputClanSearch.text)
            {
                // process last typed input after a few seconds, 
                // and allow us to immediately reset timeout if user changed their 
                // mind while this coroutine was blocked
                updateTime = Time.timeSinceLevelLoad + 4;
                yield return new WaitForSeconds(1);               
                // Lower-casing here and on club names in UpdateFindClans makes the match ignore
                // case.
                ClanFilter = InputClanSearch.text.ToLower();
                lastInputFieldContents = InputClanSearch.text;
                bFindDirty = true;
            }                
            else
                updateTime = float.MaxValue;
        }        
    }

    void UpdateFindClans()
    {
        LblClanTitle.text = Localization.instance.Get("ClanDefaultTitle");
        // If we're onscreen, we're potentially waiting for a list of Clans.
        if (bFindDirty && FindClansResponse != null && FindClansResponse.IsDone && FindClansResponse.Clans != null)
        {
            numFoundClans = FindClansResponse.Clans.Count;
            // if we have no clans, just loop until we do.
            if (numFoundClans <= 0)
                return;
            lastNumFoundClans = numFoundClans;
            // A substring match; e.g. filter "ink" keeps a club named "Pink Ink". With no filter
            // the response's own list is used directly.
            FilteredClans = string.IsNullOrEmpty(ClanFilter) ? FindClansResponse.Clans : FindClansResponse.Clans.FindAll(c => c.ClanName.ToLower().Contains(ClanFilter));
            // Makes the FastDragList ask again through GetBrowseClanListCount and
            // CreateBrowseClanEntry.
            FindClanList.InvalidateItems();
            bFindDirty = false;
        }
    }

    int GetBrowseClanListCount() { return FilteredClans.Count; }
    /// <summary>
    /// Called by FindClanList for each row it needs; an out-of-range index yields null.
    /// </summary>
    GameObject CreateBrowseClanEntry(int index) {
        if (index < 0 || index >= FilteredClans.Count) 
            return null;
        FindResponse.FoundClan clan = FilteredClans[index];
        GameObject obj = NGUITools.AddChild(FindClanList.gameObject, PrefabFoundClanGroup);
        UILabel[] labels = obj.GetComponentsInChildren<UILabel>();
        foreach (UILabel label in labels)
        {
            // Labels are found by their GameObject name in the prefab; any other label keeps its
            // prefab text.
            if (label.gameObject.name == "LabelClanName")
                label.text = ProfanityFilter.FilterText(clan.ClanName);
            else if (label.gameObject.name == "LabelClanSize")
                label.text = clan.Size.ToString();
        }
        GameObject btnGO = obj.GetComponentInChildren<UIButton>().gameObject;
        UIEventListener.Get(btnGO).onClick = OnJoinClanPressed;
        // The button passes itself, so OnJoinClanPressed can read the club id from its
        // ButtonClanID.
        UIEventListener.Get(btnGO).parameter = btnGO;
        btnGO.GetComponent<ButtonClanID>().ClanID = clan.ClanId;
        // Join is disabled only on the row of the club the player already belongs to.
        btnGO.GetComponent<UIButton>().isEnabled = !clanManager.HasMyClan || clanManager.MyClan.clanId != clan.ClanId;
        return obj;
    }

    void ClearClanMemberGrid()
    {
        // Marks the grid dirty so the next visible update rebuilds it.
        bMembersDirty = true;
        foreach (GameObject obj in listClanMembers)
        {
            NGUITools.Destroy(obj);
        }
        listClanMembers.Clear();
    }

    void OnJoinClanPressed(GameObject go)
    {
        string clanid = go.GetComponent<ButtonClanID>().ClanID;
        //Find the sender and get Clan Name.
        string clanname = string.Empty;
        // Clicking your own clan update immediately & bail
        if (clanManager.HasMyClan && clanManager.MyClan.clanId == clanid)
        {
            go.GetComponent<UIButton>().isEnabled = false;
            return;
        }

        if (FindClansResponse != null)
        {
            var clanId = clanid;
            // The name is only used in the confirm dialog text; if the club is not in the results
            // it stays empty.
            var foundClan = FindClansResponse.Clans.Find(c => c.ClanId == clanId);
            if(foundClan != null)
            {
                clanname = foundClan.ClanName;
            }
        }
        StartCoroutine(RequestJoinClan(clanid, clanname));
    }

    /// <summary>
    /// Sent with a two-element array holding the club id first and the club name second.
    /// </summary>
    void OnChildJoinClanRequest(string[] clanidandname) {
        StartCoroutine(RequestJoinClan(clanidandname[0], clanidandname[1]));
    }

    IEnumerator RequestJoinClan(string clanid, string clanname)
    {
        bool bDoJoin = true;
        // Already in a club: the player must confirm leaving it first, and admins get the disband
        // wording; cancelling skips the join.
        if(clanManager.HasMyClan)
        {
            // I am in a clan already, so ask the user if they realy want to proceed, if not, abort (for now until they leave my clan)
            var resp = new PanelConfirmDialog.DialogResponse();
            var baseString = clanManager.MyMemberData.bIsAdmin ? "ClanJoinConflictDisband" : "ClanJoinConflict";
            yield return StartCoroutine(PanelConfirmDialog.Open(Localization.instance.Get(baseString+"Title"),
                Localization.instance.Get(baseString+"Body").Replace("%currentclub", ProfanityFilter.FilterText(clanManager.MyClan.name)).Replace("%newclub", ProfanityFilter.FilterText(clanname)),
                    Localization.instance.Get("OK"),Localization.instance.Get("CANCEL"),resp));
            if(resp.bAcceptClicked)
            {
                // Leave current clan (and delete if we're an admin)
                PanelBlockingDialog.OpenLocalized("LeavingClan");
                yield return StartCoroutine(clanManager.LeaveClan());
                PanelBlockingDialog.Close("LeavingClan");
            }
            else
            {
                bDoJoin = false;
            }

        }
        if(bDoJoin)
        {
            PanelBlockingDialog.OpenLocalized("JoiningClan");
            yield return StartCoroutine(clanManager.RequestJoinClan(clanid));
            PanelBlockingDialog.Close("JoiningClan");
            // The grid is cleared and marked dirty so the new club's members are listed once its
            // data has loaded.
            ClearClanMemberGrid();
            ShowMyClanUI();
        }
    }

    void OnKickMemberPressed(ClanData.ClanMemberData member)
    {
        // Posts a notice to the club before calling the server, and bBanMode decides whether it is
        // a ban or a kick.
        if(bBanMode)
        {
            clanManager.PostMessage("BAN", member.uberId + "," + member.name);
            StartCoroutine(UberNet.ClanBan(member, "Banned via Admin"));        
        }
        else
        {
            clanManager.PostMessage("KICK", member.uberId + "," + member.name);
            StartCoroutine(UberNet.ClanKick(member, "Kicked via Admin"));        
        }
    }

    void OnCreateClanPressed()
    {
        // An empty name fills the field with the default text and waits for another press instead
        // of creating.
        if (InputClanName.text == string.Empty)
        {
            InputClanName.text = Localization.instance.Get("ClanNameInputDefault");
            return;
        }
        StartCoroutine(CreateClan());
    }

    void OnOpenCreateClanPressed()
    {
        if (clanManager.HasMyClan)
            ShowMyClanUI();
        else
            ShowCreateClans();
    }

    void OnClubListPressed()
    {
        FindClansResponse = clanManager.FindClans();
        ShowFindClans();
    }

    /// <summary>
    /// The private checkbox picks invitation-only mode; CreateClan fills error, and an empty error
    /// means success.
    /// </summary>
    IEnumerator CreateClan()
    {
        PanelBlockingDialog.OpenLocalized("CreateClub");
        StringWrapper error = new StringWrapper();
        if(CheckBoxPrivate.isChecked)
        {
            yield return StartCoroutine(clanManager.CreateClan(InputClanName.text, ClanInviteMode.RequireInvitation, error));
        }
        else
        {
            yield return StartCoroutine(clanManager.CreateClan(InputClanName.text, ClanInviteMode.Public, error));
        }

        PanelBlockingDialog.Close();
        if(string.IsNullOrEmpty(error.str))
        {
            ClearClanMemberGrid();
            ShowMyClanUI();
        }
        else
        {
            // On failure the returned error text is shown in the dialog as is.
            StartCoroutine(PanelConfirmDialog.Open(Localization.instance.Get("CreateClubFailTitle"), error.str, Localization.instance.Get("OK"), null, null));
        }
    }

    /// <summary>
    /// After leaving, a new club search starts so the find view has results to show.
    /// </summary>
    IEnumerator OnLeaveClanPressed()
    {
        PanelBlockingDialog.OpenLocalized("LeavingClan");
        yield return StartCoroutine(clanManager.LeaveClan());
        PanelBlockingDialog.Close("LeavingClan");
        FindClansResponse = clanManager.FindClans();
        ShowFindClans();
    }

    void OnAdminClanPressed()
    {
        ShowAdminClanUI();
    }

    void OnLocalPlayerKicked()
    {
        CloseClanUI();
    }

    void OnMembersChanged()
    {
        bMembersDirty = true;
    }

    void OnMOTDChanged()
    {
        if(LblClanInfoMOTD != null)
        {
            LblClanInfoMOTD.text = clanManager.MyClan.MOTD;
        }
    }

    void UpdateAdminUI()
    {
        // The MOTD edit area is shown only with the SetMOTD permission.
        MOTDInput.text = clanManager.MyClan.MOTD;
        GroupsClanUI.AdminMOTD.SetActive(clanManager.HasPermission(ClanPermissions.SetMOTD));
    }

    void OnSetMOTD()
    {
        // An update is sent only when the text differs from the current message.
        if(MOTDInput.text != clanManager.MyClan.MOTD)
            StartCoroutine(clanManager.UpdateMOTD(MOTDInput.text));
    }

    void OnToggleBanPressed()
    {
        bBanMode = !bBanMode;
        GroupsClanUI.ToggleBanButton.GetComponentInChildren<UILabel>().text = bBanMode ? Localization.instance.Get("ClanKickButton") : Localization.instance.Get("ClanBanButton");
        // Existing rows switch mode through SetBanMode without the grid being rebuilt.
        BroadcastMessage("SetBanMode", bBanMode ? MemberInitializationData.KickModeType.BAN : MemberInitializationData.KickModeType.KICK, SendMessageOptions.DontRequireReceiver);
    }

    void OnLeaderboardPressed()
    {
        PanelLeaderboard.StaticOpen(PanelLeaderboard.LeaderboardType.MYCLAN);
        CloseClanUI();
    }
}
