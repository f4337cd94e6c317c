// Scene "Base", friends, gifts and trades: the panels' lists, labels and buttons their scripts read, and the rows they add (blank art).
using UnityEngine;

public static partial class BaseScene
{
    static partial void Friends()
    {
        UIPanelReferences refs = PlayerObject.GetComponent<UIPanelReferences>();
        FriendsArea.Button(refs.FriendsButton, refs.FriendsButton, "ShowFriends");
        refs.FriendsButton.AddComponent<FriendsButton>();
        FriendsArea.FriendsPanel(refs.FriendsPanel);
        FriendsArea.BrowseTradePanel(refs.TradeBrowsePanel);
        FriendsArea.ReceiveGiftPanel(refs.ReceiveGiftPanel);
        FriendsArea.GiveGiftPanel(refs.GiveGiftPanel);

        // The badge the gift and trade managers report to (PanelGiftStatus finds them by name in its Start).
        GameObject status = Child(PanelRoot, "PanelGiftStatus");
        status.AddComponent<BoxCollider>();
        status.AddComponent<PanelGiftStatus>();

        // Gift boxes stand on the main grid; GiftManager's incoming half drops them there.
        GiftBoxManager boxes = Root("GiftBoxManager").AddComponent<GiftBoxManager>();
        boxes.MaxGiftBoxes = 4;
        boxes.GiftBoxPrefab = FriendsArea.GiftBox();
        boxes.ValidBuildGrids = new System.Collections.Generic.List<GameObject> { roots.Find(r => r.name == "BuildGrids").transform.Find("BuildGridMain").gameObject };
        IncomingGiftManager incoming = roots.Find(r => r.name == "GiftManager").GetComponent<IncomingGiftManager>();
        incoming.giftBoxManager = boxes;
        incoming.giftGenerator = boxes.gameObject;

        // What a card costs its giver (OutgoingGiftManager.SendGifts pays it; the catalog offers Gift when above 0).
        foreach (CardInfo card in Prefabs.Cards)
            if (card.GiftPurchaseCost == null)
                card.GiftPurchaseCost = new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.CREDITS, 10, "Gift");
    }

    // The area's pieces (named apart from the other areas' helpers in this partial class).
    static class FriendsArea
    {
        // A button, as BaseScene.Button makes it.
        public static GameObject Button(GameObject go, GameObject target, string function)
        {
            return BaseScene.Button(go, target, function);
        }

        static GameObject Button(GameObject parent, string name, GameObject target, string function, bool active = true)
        {
            GameObject go = Button(Child(parent, name), target, function);
            go.SetActive(active);
            return go;
        }

        public static void FriendsPanel(PanelFriends panel)
        {
            GameObject go = panel.gameObject;
            panel.FriendGrid = Child(go, "Grid").AddComponent<UIGrid>();
            panel.NextPageBtn = Button(go, "ButtonNext", go, "OnNextPage").GetComponent<UIButton>();
            panel.PrevPageBtn = Button(go, "ButtonPrev", go, "OnPrevPage").GetComponent<UIButton>();
            panel.DoneButton = Button(go, "ButtonDone", go, "OnDone").GetComponent<UIButton>();
            panel.AcceptButton = Button(go, "ButtonAccept", go, "OnAccept").GetComponent<UIButton>();
            panel.CancelButton = Button(go, "ButtonCancel", go, "OnCancel").GetComponent<UIButton>();
            GameObject playersOnly = Child(go, "CheckboxPlayersOnly");
            playersOnly.AddComponent<BoxCollider>();
            panel.PlayersOnlyCheckbox = playersOnly.AddComponent<UICheckbox>();
            panel.PlayersOnlyCheckbox.startsChecked = false;
            panel.PlayersOnlyCheckbox.eventReceiver = go;
            panel.PlayersOnlyCheckbox.functionName = "OnPlayersOnlyChange";
            panel.LoadingIndicator = Child(go, "Loading");
            panel.InviteFacebookFriendsButton = Button(go, "ButtonInviteFacebook", go, "OnInviteFacebookFriendsMode");
            panel.SelectAllButton = Button(go, "ButtonSelectAll", go, "OnSelectAll");
            panel.SearchInput = Child(go, "Search").AddComponent<UIInput>();
            if (friendRow == null)
            {
                friendRow = FriendElement("FriendElement", false);
                selectableFriendRow = FriendElement("FriendElementSelectable", true);
            }
            panel.NormalFriendElementPrefab = friendRow;
            panel.SelectableFriendElementPrefab = selectableFriendRow;
        }

        public static void BrowseTradePanel(PanelBrowseTrade panel)
        {
            GameObject go = panel.gameObject;
            panel.OfferList = CardList(go, "Offered");
            panel.RequestList = CardList(go, "Requested");
            panel.AcceptButton = Button(go, "ButtonAccept", go, "OnAcceptClick").GetComponent<UIButton>();
            panel.NextButton = Button(go, "ButtonNext", go, "OnNext").GetComponent<UIButton>();
            panel.PrevButton = Button(go, "ButtonPrev", go, "OnPrev").GetComponent<UIButton>();
            Button(go, "ButtonClose", go, "OnClose");
            panel.FromLabel = Label(go, "From");
            panel.StatusLabel = Label(go, "Status");
        }

        // The recipients (clan members) in a draggable list; each row's gift button sends OnGift to the row.
        public static void GiveGiftPanel(PanelGiveGift panel)
        {
            GameObject go = panel.gameObject;
            GameObject list = Child(go, "List");
            list.AddComponent<UIDraggablePanel>();
            panel.Recipients = Child(list, "Grid").AddComponent<UIGrid>();
            Button(go, "ButtonCancel", go, "OnCancel");
            if (recipient == null)
            {
                recipient = Engine.NewPrefab("GiftRecipient");
                GiftRecipient row = recipient.AddComponent<GiftRecipient>();
                row.MemberName = Label(recipient, "Name");
                row.MemberTitle = Label(recipient, "Title");
                row.GiftButton = Button(recipient, "ButtonGift", recipient, "OnGift");
                Inspector.Defaults(recipient);
            }
            panel.PrefabListedClanMember = recipient;
        }

        // Prefabs are assets: made once per process.
        static GameObject recipient, giftBox, friendRow, selectableFriendRow;

        public static void ReceiveGiftPanel(PanelReceiveGift panel)
        {
            GameObject go = panel.gameObject;
            go.AddComponent<TweenScale>();
            panel.MainText = Child(go, "MainText");
            panel.MainTextContent = panel.MainText.AddComponent<UILabel>();
            panel.CardUI = CardFace(Child(go, "Card"));
            Button(go, "ButtonClose", go, "OnClose");
        }

        // A tappable box (OnPress opens it): it plays its animation and sound, then shows the receive-gift panel.
        public static GameObject GiftBox()
        {
            if (giftBox != null)
                return giftBox;
            GameObject go = giftBox = Engine.NewPrefab("GiftBox");
            go.AddComponent<BoxCollider>();
            go.AddComponent<Animation>();
            go.AddComponent<AudioSource>();
            GiftBox box = go.AddComponent<GiftBox>();
            box.GiftTransform = go.transform;
            Inspector.Defaults(go);
            return go;
        }

        // A card face: name and count labels.
        static CardPackCard CardFace(GameObject go)
        {
            go.AddComponent<BoxCollider>();
            CardPackCard card = go.AddComponent<CardPackCard>();
            card.CardName = Label(go, "CardName");
            card.CardsOwned = Label(go, "CardsOwned");
            return card;
        }

        // A list of stacked cards (CardScrollList) in a draggable panel.
        static CardScrollList CardList(GameObject parent, string name)
        {
            GameObject go = Child(parent, name);
            CardScrollList list = go.AddComponent<CardScrollList>();
            list.DragPanel = go.AddComponent<UIDraggablePanel>();
            list.Grid = Child(go, "Grid").AddComponent<UIGrid>();
            list.Grid.gameObject.AddComponent<UICenterOnChild>();
            if (cardPrefab == null)
            {
                cardPrefab = Engine.NewPrefab("ListedCard");
                CardFace(cardPrefab);
                Inspector.Defaults(cardPrefab);
            }
            list.CardPrefab = cardPrefab;
            return list;
        }

        static GameObject cardPrefab;

        // One friend row; its buttons send to the row (the pie menu's buttons in the game).
        static GameObject FriendElement(string name, bool selectable)
        {
            GameObject go = Engine.NewPrefab(name);
            go.AddComponent<BoxCollider>();
            FriendElement element = go.AddComponent<FriendElement>();
            element.nameLabel = Label(go, "Name");
            element.texture = Child(go, "Picture").AddComponent<UITexture>();
            element.defaultTexture = new Texture2D(1, 1);
            element.ObserveButton = Button(go, "ButtonObserve", go, "OnObserve", false);
            element.AttackButton = Button(go, "ButtonAttack", go, "OnAttack", false);
            element.ClanInviteButton = Button(go, "ButtonClanInvite", go, "ClanInvite", false);
            element.FacebookInviteButton = Button(go, "ButtonFacebookInvite", go, "FacebookInvite", false);
            element.GiftButton = Button(go, "ButtonGift", go, "OnGift");
            element.TradeButton = Button(go, "ButtonTrade", go, "OpenTradePublishUI");
            element.FacebookIndicator = Child(go, "Facebook");
            element.UberNetIndicator = Child(go, "Player");
            if (selectable)
            {
                UICheckbox check = go.AddComponent<UICheckbox>();
                check.startsChecked = false;
                check.functionName = "OnSelectionChange";
            }
            Inspector.Defaults(go);
            return go;
        }
    }
}
