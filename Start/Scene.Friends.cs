// Scene "Base", friends, gifts and trades: the panels' lists, labels and buttons their scripts read, and the rows they add (blank art).
using UnityEngine;

public static partial class BaseScene
{
    /// <summary>
    /// Roots are found with List.Find by name, so the BuildGrids root with BuildGridMain under it,
    /// and the GiftManager root with its IncomingGiftManager, must exist before this runs. A
    /// missing one gives null, and the member access that follows fails.
    /// </summary>
    static partial void Friends()
    {
        UIPanelReferences refs = PlayerObject.GetComponent<UIPanelReferences>();
        // The friends button sends ShowFriends to itself, where FriendsButton is then added.
        FriendsArea.Button(refs.FriendsButton, refs.FriendsButton, "ShowFriends");
        refs.FriendsButton.AddComponent<FriendsButton>();
        FriendsArea.FriendsPanel(refs.FriendsPanel);
        FriendsArea.BrowseTradePanel(refs.TradeBrowsePanel);
        FriendsArea.ReceiveGiftPanel(refs.ReceiveGiftPanel);
        FriendsArea.GiveGiftPanel(refs.GiveGiftPanel);
        FriendsArea.TradePublishPanel(refs.TradePublishPanel);
        // The card inventory is the catalogue: the slot's panel, under the name GiftRecipient and ExperienceUI look for.
        refs.PanelCardInventoryUI.name = "PanelCardCatalog";
        // CardCatalog adds PanelCardCatalog to the renamed slot object and builds its parts.
        FriendsArea.CardCatalog(refs.PanelCardInventoryUI);

        // The badge the gift and trade managers report to (PanelGiftStatus finds them by name in its Start).
        GameObject status = Child(PanelRoot, "PanelGiftStatus");
        // The collider lets the badge take taps.
        status.AddComponent<BoxCollider>();
        status.AddComponent<PanelGiftStatus>();

        // Gift boxes stand on the main grid; GiftManager's incoming half drops them there.
        GiftBoxManager boxes = Root("GiftBoxManager").AddComponent<GiftBoxManager>();
        // At most four boxes.
        boxes.MaxGiftBoxes = 4;
        boxes.GiftBoxPrefab = FriendsArea.GiftBox();
        // The only grid the boxes may stand on is BuildGridMain under the BuildGrids root.
        boxes.ValidBuildGrids = new System.Collections.Generic.List<GameObject> { roots.Find(r => r.name == "BuildGrids").transform.Find("BuildGridMain").gameObject };
        IncomingGiftManager incoming = roots.Find(r => r.name == "GiftManager").GetComponent<IncomingGiftManager>();
        // The incoming manager gets the box manager both as its component and as the object it
        // generates gifts from.
        incoming.giftBoxManager = boxes;
        incoming.giftGenerator = boxes.gameObject;

        // What a card costs its giver (OutgoingGiftManager.SendGifts pays it; the catalog offers Gift when above 0).
        foreach (CardInfo card in Prefabs.Cards)
            if (card.GiftPurchaseCost == null)
                card.GiftPurchaseCost = new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.CREDITS, 10, "Gift");
        // The catalog reads both costs of every card it shows; Unity's serializer leaves none null (0: not offered).
        foreach (Object o in Resources.LoadAll("", typeof(GameObject)))
        {
            // LoadAll with typeof(GameObject) returns only GameObjects, so the cast holds; objects
            // without CardInfo are skipped.
            CardInfo card = ((GameObject)o).GetComponent<CardInfo>();
            if (card != null && card.DirectPurchaseCost == null)
                card.DirectPurchaseCost = new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.CREDITS, 0, "BuyNow");
            if (card != null && card.GiftPurchaseCost == null)
                card.GiftPurchaseCost = new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.CREDITS, 0, "Gift");
        }

        // The command center's pie menu offers the trade button (CommandCenterPopUp.OpenTradePublishUI opens the publish panel).
        CommandCenterPopUp popUp = Prefabs.Buildings[0].GetComponent<CommandCenterPopUp>() ?? Prefabs.Buildings[0].AddComponent<CommandCenterPopUp>();
        popUp.TradeButtonPrefab = FriendsArea.PieTrade();
    }

    // The area's pieces (named apart from the other areas' helpers in this partial class).
    static class FriendsArea
    {
        // A button, as BaseScene.Button makes it.
        public static GameObject Button(GameObject go, GameObject target, string function)
        {
            // Forwards to BaseScene.Button, which the overload below hides inside FriendsArea.
            return BaseScene.Button(go, target, function);
        }

        /// <summary>
        /// With active set to false, the button starts hidden.
        /// </summary>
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
            // Each panel button sends to the panel's own object, and its UIButton is read back and
            // stored.
            panel.NextPageBtn = Button(go, "ButtonNext", go, "OnNextPage").GetComponent<UIButton>();
            panel.PrevPageBtn = Button(go, "ButtonPrev", go, "OnPrevPage").GetComponent<UIButton>();
            panel.DoneButton = Button(go, "ButtonDone", go, "OnDone").GetComponent<UIButton>();
            panel.AcceptButton = Button(go, "ButtonAccept", go, "OnAccept").GetComponent<UIButton>();
            panel.CancelButton = Button(go, "ButtonCancel", go, "OnCancel").GetComponent<UIButton>();
            GameObject playersOnly = Child(go, "CheckboxPlayersOnly");
            playersOnly.AddComponent<BoxCollider>();
            panel.PlayersOnlyCheckbox = playersOnly.AddComponent<UICheckbox>();
            panel.PlayersOnlyCheckbox.startsChecked = false;
            // The players-only checkbox reports changes as OnPlayersOnlyChange to the panel and
            // starts unchecked.
            panel.PlayersOnlyCheckbox.eventReceiver = go;
            panel.PlayersOnlyCheckbox.functionName = "OnPlayersOnlyChange";
            panel.LoadingIndicator = Child(go, "Loading");
            panel.InviteFacebookFriendsButton = Button(go, "ButtonInviteFacebook", go, "OnInviteFacebookFriendsMode");
            panel.SelectAllButton = Button(go, "ButtonSelectAll", go, "OnSelectAll");
            panel.SearchInput = Child(go, "Search").AddComponent<UIInput>();
            // friendRow stands for both row prefabs, which are made together once.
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
            // Offered and requested cards each get their own CardScrollList child.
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
            // The recipients' grid sits in a draggable child named List.
            list.AddComponent<UIDraggablePanel>();
            panel.Recipients = Child(list, "Grid").AddComponent<UIGrid>();
            Button(go, "ButtonCancel", go, "OnCancel");
            // The recipient row prefab is made on the first call only, and gets serializer
            // defaults once its labels and button are set.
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
        static GameObject recipient, giftBox, friendRow, selectableFriendRow, pieTrade, catalogCard, catalogColumn, catalogCategory;

        public static GameObject PieTrade()
        {
            // Made on the first call and returned on every call.
            if (pieTrade == null)
                pieTrade = PieButton("PieTrade", "OpenTradePublishUI", 7);
            return pieTrade;
        }

        // The trade being made or viewed: offered and requested cards (hand cards dropped on either list, above the hand),
        // publish/cancel and paging.
        public static void TradePublishPanel(PanelTradePublish panel)
        {
            GameObject go = panel.gameObject;
            panel.OfferList = CardList(go, "Offered");
            // Drops on each list go to this panel, through a use function and a can-accept check
            // named for that list.
            panel.OfferList.UseTarget = go;
            panel.OfferList.UseFunction = "UseCardOnOffered";
            panel.OfferList.CanAcceptFunction = "CanAcceptOffered";
            // The lists sit 300 units left and right of centre, 250 units up.
            panel.OfferList.transform.localPosition = new Vector3(-300f, 250f, 0f);
            panel.RequestList = CardList(go, "Requested");
            panel.RequestList.UseTarget = go;
            panel.RequestList.UseFunction = "UseCardOnRequested";
            panel.RequestList.CanAcceptFunction = "CanAcceptRequested";
            panel.RequestList.transform.localPosition = new Vector3(300f, 250f, 0f);
            foreach (CardScrollList list in new[] { panel.OfferList, panel.RequestList })
            {
                // A drop target for hand cards: UI-layer collider (CardBaseUsage casts for it on release).
                list.gameObject.layer = LayerMask.NameToLayer("UberUI");
                list.gameObject.AddComponent<BoxCollider>().size = new Vector3(500f, 400f, 1f);
            }
            panel.SendButton = Button(go, "ButtonSend", go, "OnAcceptClick").GetComponent<UIButton>();
            // The send button gets a child label; the button sends OnAcceptClick to the panel.
            Label(panel.SendButton.gameObject, "Label");
            panel.NextButton = Button(go, "ButtonNext", go, "OnNext").GetComponent<UIButton>();
            panel.PrevButton = Button(go, "ButtonPrev", go, "OnPrev").GetComponent<UIButton>();
            panel.OfferButton = Button(go, "ButtonOffer", go, "OnOfferClick").GetComponent<UIButton>();
            panel.RequestButton = Button(go, "ButtonRequest", go, "OnRequestClick").GetComponent<UIButton>();
            Button(go, "ButtonClose", go, "OnClose");
        }

        // The card catalogue: the library in columns of three slots (CatalogCardSlot), category buttons, the selected card's
        // face and detail, Buy Now and Gift (its price on each), the count of owned cards.
        public static void CardCatalog(GameObject go)
        {
            // catalogCard marks all three catalog prefabs, which are built together once.
            if (catalogCard == null)
            {
                catalogCard = Engine.NewPrefab("CatalogCard");
                catalogCard.AddComponent<BoxCollider>();
                catalogCard.AddComponent<DragListContents>();
                CatalogCardSlot slot = catalogCard.AddComponent<CatalogCardSlot>();
                slot.CardImage = Child(catalogCard, "Image").AddComponent<UISprite>();
                slot.CountLabel = Label(catalogCard, "Count");
                slot.NewBadge = Child(catalogCard, "New");
                slot.Blocker = Child(catalogCard, "Blocker");
                slot.ShowWhenRevealed = Child(catalogCard, "Revealed");
                slot.RequiredLevel = Child(catalogCard, "RequiredLevel");
                slot.LevelLabel = Label(slot.RequiredLevel, "Label");
                // Defaults runs once the slot's fields are all set.
                Inspector.Defaults(catalogCard);
                catalogColumn = Engine.NewPrefab("CatalogColumn");
                for (int i = 0; i < 3; i++)
                    Child(catalogColumn, i.ToString()).transform.localPosition = new Vector3(0f, -100f * i, 0f);
                catalogCategory = Engine.NewPrefab("CatalogCategory");
                catalogCategory.AddComponent<BoxCollider>();
                catalogCategory.AddComponent<UIButton>();
                // Clicking a category sends OnClickCategory, and its icon is a child sprite kept
                // by CardUICategoryReference.
                catalogCategory.AddComponent<UIButtonMessage>().functionName = "OnClickCategory";
                catalogCategory.AddComponent<CardUICategoryReference>().CatIcon = Child(catalogCategory, "Icon").AddComponent<UISprite>();
                Inspector.Defaults(catalogCategory);
            }
            PanelCardCatalog catalog = go.AddComponent<PanelCardCatalog>();
            // Three per column agrees with the three children of the column prefab.
            catalog.numCardsPerColumn = 3;
            catalog.CardPrefab = catalogCard;
            catalog.containerPrefab = catalogColumn;
            catalog.CategoryPrefab = catalogCategory;
            GameObject list = Child(go, "CardList");
            catalog.dragList = list.AddComponent<FastDragList>();
            // The card list's drag cells are 100 units each in a total width of 600, and
            // DragListCenterOnChild is added beside it.
            catalog.dragList.CellSize = 100;
            catalog.dragList.TotalWidth = 600;
            list.AddComponent<DragListCenterOnChild>();
            catalog.CategoryGrid = Child(go, "Categories").AddComponent<UIGrid>();
            catalog.LabelNumCards = Label(go, "NumCards");
            catalog.FullCardLoc = Child(go, "FullCard");
            catalog.CardDetail = CardDetail(go, "CardDetail");
            catalog.NewIndicator = Child(go, "New");
            // Buy Now and Gift each get a label and an icon sprite, where each shows its price.
            catalog.BuyNowButton = Button(go, "ButtonBuyNow", go, "BuyNow");
            catalog.BuyNowButtonLabel = Label(catalog.BuyNowButton, "Label");
            catalog.BuyNowButtonIcon = Child(catalog.BuyNowButton, "Icon").AddComponent<UISprite>();
            catalog.GiftButton = Button(go, "ButtonGift", go, "GiveAsGift");
            catalog.GiftButtonLabel = Label(catalog.GiftButton, "Label");
            catalog.GiftButtonIcon = Child(catalog.GiftButton, "Icon").AddComponent<UISprite>();
            GameObject mode = Child(go, "CheckboxInventoryMode");
            mode.AddComponent<BoxCollider>();
            // The inventory-mode checkbox takes taps through its collider.
            catalog.InventoryModeCheckbox = mode.AddComponent<UICheckbox>();
            Button(go, "ButtonClose", go, "OnClose");
        }

        public static void ReceiveGiftPanel(PanelReceiveGift panel)
        {
            GameObject go = panel.gameObject;
            // TweenScale is added to the panel object.
            go.AddComponent<TweenScale>();
            panel.MainText = Child(go, "MainText");
            // The main text is a UILabel on the MainText child, kept both as the object and as the
            // label.
            panel.MainTextContent = panel.MainText.AddComponent<UILabel>();
            // The shown card is a card face built on the Card child.
            panel.CardUI = CardFace(Child(go, "Card"));
            Button(go, "ButtonClose", go, "OnClose");
        }

        // A tappable box (OnPress opens it): it plays its animation and sound, then shows the receive-gift panel.
        public static GameObject GiftBox()
        {
            if (giftBox != null)
                return giftBox;
            // Made once per process; later calls return the same prefab.
            GameObject go = giftBox = Engine.NewPrefab("GiftBox");
            go.AddComponent<BoxCollider>();
            go.AddComponent<Animation>();
            go.AddComponent<AudioSource>();
            GiftBox box = go.AddComponent<GiftBox>();
            // The box's GiftTransform is its own root transform.
            box.GiftTransform = go.transform;
            Inspector.Defaults(go);
            return go;
        }

        // A card face: name and count labels.
        static CardPackCard CardFace(GameObject go)
        {
            // Serves both the received-gift card and the ListedCard prefab; the collider makes the
            // face tappable.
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
            // The grid also gets UICenterOnChild.
            list.Grid.gameObject.AddComponent<UICenterOnChild>();
            // All card lists share one ListedCard prefab, made by whichever list is built first.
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
            // Each row prefab gets its own 1x1 texture as the picture's default.
            element.defaultTexture = new Texture2D(1, 1);
            // Observe, attack and the two invite buttons start hidden; gift and trade start shown.
            element.ObserveButton = Button(go, "ButtonObserve", go, "OnObserve", false);
            element.AttackButton = Button(go, "ButtonAttack", go, "OnAttack", false);
            element.ClanInviteButton = Button(go, "ButtonClanInvite", go, "ClanInvite", false);
            element.FacebookInviteButton = Button(go, "ButtonFacebookInvite", go, "FacebookInvite", false);
            element.GiftButton = Button(go, "ButtonGift", go, "OnGift");
            // Trade sends OpenTradePublishUI to the row.
            element.TradeButton = Button(go, "ButtonTrade", go, "OpenTradePublishUI");
            element.FacebookIndicator = Child(go, "Facebook");
            element.UberNetIndicator = Child(go, "Player");
            if (selectable)
            {
                // Only the selectable row gets a checkbox on its root, unchecked and reporting
                // OnSelectionChange; no receiver is set here.
                UICheckbox check = go.AddComponent<UICheckbox>();
                check.startsChecked = false;
                check.functionName = "OnSelectionChange";
            }
            // Defaults runs last, once the row's references are in place.
            Inspector.Defaults(go);
            return go;
        }
    }
}
