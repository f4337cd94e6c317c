// Scene "Base", clans and chat: the club screen's groups and rows, the chat window and its popup, the profanity filter (blank art).
using System.Collections.Generic;
using UnityEngine;

public static partial class BaseScene
{
    /// <summary>
    /// Order matters: Prefabs fills the static row prefabs that ClanScreen and ChatWindow hand to
    /// their scripts, and run later those scripts would receive null. Filter runs before the
    /// screens so its Localization object already leads the root list.
    /// </summary>
    static partial void Clans()
    {
        // The player's UIPanelReferences supplies the club button and the ClanUI object that this
        // area fills.
        UIPanelReferences refs = PlayerObject.GetComponent<UIPanelReferences>();
        ClansArea.Prefabs();
        ClansArea.Filter();
        // The club button sends OpenClanUI to itself and also carries ClubButton.
        ClansArea.Button(refs.ClanButton, refs.ClanButton, "OpenClanUI").AddComponent<ClubButton>();
        ClansArea.CommandCenter();
        ClansArea.ClanScreen(refs);
        ClansArea.ChatWindow();
        // Both labels come from under PanelRoot, and each gets its notifier or name script.
        Label(PanelRoot, "ClanEventBubble").gameObject.AddComponent<ClanEventNotifierLabel>();
        Label(PanelRoot, "ClanName").gameObject.AddComponent<ClanNameSetLabel>();
    }

    // The area's pieces (named apart from the other areas' helpers in this partial class).
    static class ClansArea
    {
        /// <summary>
        /// These prefabs are held for the whole process. Prefabs checks foundClan alone as the mark
        /// for all five rows it makes, and pieClan has its own check.
        /// </summary>
        static GameObject foundClan, clanMember, bannedMember, inviteEntry, chatPopup, pieClan;

        // The command center's pie menu offers the club button (CommandCenterPopUp); its menu sends OpenClanUI to the building.
        public static void CommandCenter()
        {
            // Friends does the same get-or-add on this building. Whichever area runs first adds
            // the single CommandCenterPopUp, the other reuses it, and each sets only its own
            // button prefab.
            GameObject center = global::Prefabs.Buildings[0];
            CommandCenterPopUp popUp = center.GetComponent<CommandCenterPopUp>() ?? center.AddComponent<CommandCenterPopUp>();
            if (pieClan == null)
                pieClan = PieButton("PieClan", "OpenClanUI", 6);
            popUp.ClanButtonPrefab = pieClan;
        }

        // A button, as BaseScene.Button makes it.
        public static GameObject Button(GameObject go, GameObject target, string function)
        {
            // Needed because the overload below declares a Button inside ClansArea, which hides
            // BaseScene.Button from code in this class. This public form forwards to it for
            // BaseScene.Clans.
            return BaseScene.Button(go, target, function);
        }

        static GameObject Button(GameObject parent, string name, GameObject target, string function)
        {
            // Makes the named child of parent a button that sends function to target.
            return Button(Child(parent, name), target, function);
        }

        static UIInput Input(GameObject parent, string name)
        {
            // The UIInput shows its text through a child label named Label.
            UIInput input = Child(parent, name).AddComponent<UIInput>();
            input.label = Label(input.gameObject, "Label");
            return input;
        }

        // The rows the club screen and chat window add (made once per process, as prefabs are).
        public static void Prefabs()
        {
            // Built once: a second call, as on a second load of the scene, returns at once and
            // keeps the first prefabs.
            if (foundClan != null)
                return;
            foundClan = Engine.NewPrefab("FoundClanGroup");
            Label(foundClan, "LabelClanName");
            Label(foundClan, "LabelClanSize");
            GameObject join = Child(foundClan, "ButtonJoin");
            // The collider is what lets NGUI's UICamera hit the join button.
            join.AddComponent<BoxCollider>();
            join.AddComponent<UIButton>();
            join.AddComponent<ButtonClanID>();

            clanMember = Engine.NewPrefab("ClanMemberEntry");
            ClanMemberEntry member = clanMember.AddComponent<ClanMemberEntry>();
            member.MemberName = Label(clanMember, "Name");
            member.MemberTitle = Label(clanMember, "Title");
            // Kick, gift and trade send to the row's root, where ClanMemberEntry sits.
            member.KickButton = Button(clanMember, "ButtonKick", clanMember, "OnKick");
            member.KickButtonLabel = Label(member.KickButton, "Label");
            member.GiftButton = Button(clanMember, "ButtonGift", clanMember, "OnGift");
            member.TradeButton = Button(clanMember, "ButtonTrade", clanMember, "OnTrade");
            // The rank picker is a UIPopupList with a collider, showing its choice in a child
            // label.
            GameObject rank = Child(clanMember, "PopupRank");
            rank.AddComponent<BoxCollider>();
            member.PopupList = rank.AddComponent<UIPopupList>();
            member.PopupList.textLabel = Label(rank, "Label");

            bannedMember = Engine.NewPrefab("ClanBannedMember");
            ClanUnbanEntry banned = bannedMember.AddComponent<ClanUnbanEntry>();
            banned.NameLabel = Label(bannedMember, "Name");
            Button(bannedMember, "ButtonUnban", bannedMember, "OnUnbanClick");

            inviteEntry = Engine.NewPrefab("ClanInviteEntry");
            inviteEntry.AddComponent<ClanInviteEntry>().NameLabel = Label(inviteEntry, "Name");
            Button(inviteEntry, "ButtonAccept", inviteEntry, "OnAcceptClick");
            Button(inviteEntry, "ButtonReject", inviteEntry, "OnRejectClick");

            chatPopup = Engine.NewPrefab("ChatPopup");
            ChatPopupMenu popup = chatPopup.AddComponent<ChatPopupMenu>();
            // The popup's buttons sit under the table so UITable lays them out. Invite and visit
            // are also stored on the menu, while report only sends its message.
            popup.table = Child(chatPopup, "Table").AddComponent<UITable>();
            popup.InviteButton = Button(popup.table.gameObject, "ButtonInvite", chatPopup, "OnClanInvite");
            popup.VisitButton = Button(popup.table.gameObject, "ButtonVisit", chatPopup, "OnVisit");
            Button(popup.table.gameObject, "ButtonReport", chatPopup, "OnReport");
            popup.Background = Child(chatPopup, "Background");
            // Runs after every field is set, so only serialized fields still null get the
            // serializer's empty values.
            Inspector.Defaults(foundClan);
            Inspector.Defaults(clanMember);
            Inspector.Defaults(bannedMember);
            Inspector.Defaults(inviteEntry);
            Inspector.Defaults(chatPopup);
        }

        // The language table ProfanityFilter finds by name, woken first, and a short word list for it.
        public static void Filter()
        {
            GameObject localization = new GameObject("Localization");
            // The object is inactive, so adding Localization defers its Awake until the object is
            // turned on. Index 0 in roots puts it ahead of the ProfanityFilter root that looks it
            // up.
            localization.SetActive(false);
            localization.AddComponent<Localization>();
            roots.Insert(0, localization);
            ProfanityFilter filter = Root("ProfanityFilter").AddComponent<ProfanityFilter>();
            var words = new List<ProfanityFilter.Filter>();
            // Each listed word is replaced by "****", and the list is given for English only.
            foreach (string word in new[] { "darn", "heck" })
                words.Add(new ProfanityFilter.Filter { BaseWord = word, ReplacementWord = "****" });
            filter.FiltersForLanguages = new List<ProfanityFilter.LanguageFilter>
            {
                new ProfanityFilter.LanguageFilter { Language = "English", Filters = words },
            };
        }

        // The club screen: PanelClanUI on the ClanUI object (kept active), its groups under the child "PanelClanUI" it opens.
        public static void ClanScreen(UIPanelReferences refs)
        {
            GameObject root = refs.ClanUI;
            // ClanUI is turned on here; the screen that opens and closes is the child made below.
            root.SetActive(true);
            PanelClanUI ui = root.AddComponent<PanelClanUI>();
            // One chained assignment makes the same child both PanelClanUI's screen and the
            // player's ClanUIPanel reference, so both point at one object.
            GameObject screen = ui.GOClanUI = refs.ClanUIPanel = Panel(root, "PanelClanUI");
            ui.PrefabFoundClanGroup = foundClan;
            ui.PrefabListedClanMember = clanMember;
            ui.LblClanTitle = Label(screen, "Title");
            // Its close button, and the back key that steps back a level (PanelClanUI.OnEscape, invoked after the frame's
            // Updates, so the Player's UIPanelReferences still sees the screen open and offers no exit).
            Button(screen, "ButtonClose", root, "CloseClanUI");
            // BackButtonHandler gets the PanelClanUI component itself as its target.
            root.AddComponent<BackButtonHandler>().target = ui;
            // ClanUIData on the screen records each group below, plus the admin MOTD editor and
            // the toggle-ban button.
            ClanUIData groups = ui.GroupsClanUI = screen.AddComponent<ClanUIData>();

            GameObject find = groups.GroupFindClan = Child(screen, "GroupFindClan");
            ui.FindClanList = Child(find, "List").AddComponent<FastDragList>();
            // Found clans are listed top to bottom, 40 units a row, within a width of 400.
            ui.FindClanList.arrangement = FastDragList.Arrangement.Vertical;
            ui.FindClanList.CellSize = 40;
            ui.FindClanList.TotalWidth = 400;
            ui.InputClanSearch = Input(find, "InputSearch");
            // Only the label of the open-create button is stored on PanelClanUI; the button sends
            // OnOpenCreateClanPressed to the root.
            ui.OpenCreateClanButtonLabel = Label(Button(find, "ButtonOpenCreate", root, "OnOpenCreateClanPressed"), "Label");
            Button(find, "ButtonInvites", root, "OnListInvites");

            GameObject create = groups.GroupCreateClan = Child(screen, "GroupCreateClan");
            ui.InputClanName = Input(create, "InputName");
            GameObject check = Child(create, "CheckPrivate");
            check.AddComponent<BoxCollider>();
            ui.CheckBoxPrivate = check.AddComponent<UICheckbox>();
            // Private starts unchecked.
            ui.CheckBoxPrivate.startsChecked = false;
            Button(create, "ButtonCreate", root, "OnCreateClanPressed");

            GameObject nav = groups.GroupClanNav = Child(screen, "GroupClanNav");
            Button(nav, "ButtonLeave", root, "OnLeaveClanPressed");
            ui.GOClanAdminBtn = Button(nav, "ButtonAdmin", root, "OnAdminClanPressed");
            Button(nav, "ButtonClubList", root, "OnClubListPressed");
            Button(nav, "ButtonInvite", root, "OnInvite");
            Button(nav, "ButtonLeaderboard", root, "OnLeaderboardPressed");

            GameObject info = groups.GroupClanInfo = Child(screen, "GroupClanInfo");
            ui.LblClanInfoMOTD = Label(info, "MOTD");
            ui.LblClanInfoType = Label(info, "Type");
            ui.LblClanInfoSize = Label(info, "Size");
            ui.LblClanInfoMemberRank = Label(info, "Rank");

            GameObject members = groups.GroupClanMembers = Child(screen, "GroupClanMembers");
            GameObject scroll = Child(members, "Scroll");
            scroll.AddComponent<UIDraggablePanel>();
            ui.GridClanMembers = Child(scroll, "Grid").AddComponent<UIGrid>();
            groups.ToggleBanButton = Button(members, "ButtonToggleBan", root, "OnToggleBanPressed");
            // The toggle-ban button gets a child label.
            Label(groups.ToggleBanButton, "Label");

            GameObject admin = groups.GroupAdmin = Child(screen, "GroupAdmin");
            // The MOTD editor is its own child of the admin group and holds the input and the set
            // button.
            groups.AdminMOTD = Child(admin, "MOTD");
            ui.MOTDInput = Input(groups.AdminMOTD, "InputMOTD");
            Button(groups.AdminMOTD, "ButtonSetMOTD", root, "OnSetMOTD");
            Button(admin, "ButtonBans", root, "OnManageBans");

            GameObject bans = groups.GroupBans = Child(screen, "GroupBans");
            // ClanBans on the group gets its waiting label, the banned-row prefab and the grid it
            // fills. ClanInvites below is wired the same way with the invite-row prefab.
            ClanBans banList = bans.AddComponent<ClanBans>();
            banList.WaitingLabel = Label(bans, "Waiting");
            banList.PrefabBannedMember = bannedMember;
            banList.Grid = Child(bans, "Grid").AddComponent<UIGrid>();

            GameObject invites = groups.GroupInvites = Child(screen, "GroupInvites");
            ClanInvites inviteList = invites.AddComponent<ClanInvites>();
            inviteList.WaitingLabel = Label(invites, "Waiting");
            inviteList.PrefabInviteEntry = inviteEntry;
            inviteList.Grid = Child(invites, "Grid").AddComponent<UIGrid>();
            // All eight groups start inactive, so the screen opens with none of them showing until
            // one is turned on.
            foreach (GameObject group in new[] { find, create, nav, info, members, admin, bans, invites })
                group.SetActive(false);
        }

        // The chat window (global room and club tabs): ten reusable entries in a grid, the input, the minimized bar.
        public static void ChatWindow()
        {
            // The window is the child PanelChatWindow under PanelChatContainer. Its script, its
            // panel and the target of its buttons are all this one object.
            GameObject go = Child(Child(PanelRoot, "PanelChatContainer"), "PanelChatWindow");
            PanelChatWindow chat = go.AddComponent<PanelChatWindow>();
            chat.ChatWindowPanel = go.AddComponent<UIPanel>();
            chat.ChatPopupPrefab = chatPopup;
            GameObject window = chat.combinedWindowContainer = Child(go, "Window");
            chat.chatTable = Child(window, "Table").AddComponent<UITable>();
            // The table under Window is created disabled, so it arranges nothing; chat rows go in
            // the grid under Entries.
            chat.chatTable.enabled = false;
            chat.chatTableContainer = Child(window, "Entries");
            chat.chatGrid = Child(chat.chatTableContainer, "Grid").AddComponent<UIGrid>();
            // Exactly ten entry rows, Entry0 to Entry9, are made. Each is a button with no target
            // object that sends OnEntryClicked.
            for (int i = 0; i < 10; i++)
            {
                GameObject entry = Button(chat.chatGrid.gameObject, "Entry" + i, null, "OnEntryClicked");
                ChatEntry e = entry.AddComponent<ChatEntry>();
                // The collider is read back from the entry as the button helper left it.
                e.ColliderObject = entry.GetComponent<BoxCollider>();
                e.FromLabel = Label(entry, "From");
                e.BodyLabel = Label(entry, "Body");
                e.TimestampLabel = Label(entry, "Time");
                // Each entry's share button sends OnShareButton to that entry.
                e.ShareButton = Button(entry, "ButtonShare", entry, "OnShareButton");
            }
            chat.inputField = Input(window, "Input");
            // Text submitted in the chat input goes to the window object.
            chat.inputField.eventReceiver = go;
            GameObject global = Button(window, "TabGlobal", go, "SwitchModeGlobal");
            chat.ModeGlobalLabel = Label(global, "Label");
            // Each mode tab has a label, a background sprite and a check, all stored on the
            // window.
            chat.ModeGlobalSprite = Child(global, "Background").AddComponent<UISprite>();
            chat.GlobalCheckbox = Child(global, "Check").AddComponent<UICheckbox>();
            GameObject club = Button(window, "TabClan", go, "SwitchModeClan");
            chat.ModeClanLabel = Label(club, "Label");
            chat.ModeClanSprite = Child(club, "Background").AddComponent<UISprite>();
            chat.ClubCheckbox = Child(club, "Check").AddComponent<UICheckbox>();
            // The club tab's check starts unchecked; the global one keeps its default.
            chat.ClubCheckbox.startsChecked = false;
            chat.ShareButton = Button(window, "ButtonShare", go, "OnShareButton");
            // The window's share button starts hidden.
            chat.ShareButton.SetActive(false);
            Button(window, "ButtonMinimize", go, "OnMinimize");
            GameObject bar = Child(go, "Minimized");
            // The minimized bar is a child of the window object, and its maximize button sends
            // OnMaximize back to the window.
            chat.MinimizedPanel = bar.AddComponent<PanelChatMinimized>();
            chat.MinimizedPanel.FromLabel = Label(bar, "From");
            chat.MinimizedPanel.MessageLabel = Label(bar, "Message");
            Button(bar, "ButtonMaximize", go, "OnMaximize");
        }
    }
}
