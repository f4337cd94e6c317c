/*
 * Drives a card that the player drags out of a hand UI and drops either onto world objects or onto
 * UI targets. While the card is held, Update projects it from the UI camera into the main camera
 * and moves a ground placement marker. It then either picks the nearest valid target by raycast or
 * gathers targets through a spawned area targeter, and releasing the card in OnPress uses it on
 * what was picked. Each use takes an in-use claim that CompleteCardUsage, CompleteCardUIUsage or
 * FailCardUsage later releases. Only when the last claim is released is an inventory copy consumed
 * and rewards reported. Hand and placement UI objects are drawn from and returned to a shared idle
 * pool keyed by prefab.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public abstract class CardBaseUsage : MonoBehaviour { 
	public bool bActivatesAnywhere;  //if true, card will be 'used' when not targeting anything if clicked
	public float DestroyTime;
    protected GameObject CurrentTarget;  //if card is targeting something this will be set
    /// <summary>
    /// Set by OnPress while the pointer is held; Update does nothing unless it is true, and
    /// ReturnCardToHand clears it.
    /// </summary>
    private bool bPressed;
    /// <summary>
    /// Count of outstanding use claims on this card, raised by each CardInUse = true and lowered by
    /// each false, so several uses need the same number of completions or failures.
    /// </summary>
    private int internalCardInUse = 0;
    /// <summary>
    /// When true, UpdateSingle passes the sticky flag to the placement UI, and GetValidPlacementLoc
    /// snaps the marker location to the current target while placement is valid.
    /// </summary>
    public bool StickyValidUI = false;
    /// <summary>
    /// Subclasses set this to take over the valid/invalid placement display that UpdateSingle would
    /// otherwise refresh every frame.
    /// </summary>
    protected bool bSuppressNormalValidPlacementUpdate = false;
    /// <summary>
    /// When false, CompleteCardUsage leaves reporting the used card to the subclass, which can call
    /// AddUsedCard itself.
    /// </summary>
    protected bool bAutoAddUsedCards = true;

    public CardInfo Info
    {
        // Looked up with GetComponent on every access rather than cached.
        get { return GetComponent<CardInfo>(); }
    }

    /// <summary>
    /// CardInfo of the prefab this card was made from, set by SetPrefab; inventory counts,
    /// consumption and used-card reporting are keyed by it rather than by Info.
    /// </summary>
    public CardInfo PrefabInfo { get; private set; }

    public RaycastHit LastHit { get; protected set; }
    /// <summary>
    /// Shared by all cards and written from the claim count of whichever card changed it last; true
    /// means no claim is held, and the static constructor starts it true.
    /// </summary>
    public static bool bCardUseMode { get; private set; }

    public bool bReplayCard { get; protected set; }

    /// <summary>
    /// Children are deactivated before Destroy because Unity defers destruction to the end of the
    /// frame, so they vanish at once; walking down from the last index keeps the indices valid.
    /// </summary>
    public virtual void SetCustomUI(GameObject container) {
        for (int i = container.transform.childCount - 1; i >= 0; i--) {
            Transform child = container.transform.GetChild(i);
            child.gameObject.SetActive(false);
            GameObject.Destroy(child.gameObject);
        }
    }

    static CardBaseUsage() {
        bCardUseMode = true;
    }    

    public bool CardInUse { 
        get { return (internalCardInUse != 0); }
        protected set 
        { 
            // In replay mode or on a replay card the setter ignores the assignment, so the claim
            // count and the shared hand state stay as they were.
            if(PlayerManager.CurrentGameMode == PlayerManager.EGameMode.REPLAY || bReplayCard) {
                return;  //never enable hand
            }
            if(value) {
                internalCardInUse++;
            }
            else {
                internalCardInUse--;
            }
            // Example: two uses raise the count to 2; the first completion lowers it to 1 and the
            // hand stays disabled, and the second reaches 0 so EnableHand is sent true.
            bCardUseMode = (internalCardInUse == 0);
            GameObject.Find("Player").SendMessage("EnableHand", bCardUseMode); 
        }
    }

    /// <summary>
    /// Takes an extra use claim without sending UseCardOn or playing a sound; each call needs its
    /// own completion or failure.
    /// </summary>
    public void IncrementCardUsage() {
        CardInUse = true;
    }

    private void SetHandEnabled(bool bEnable) {
        // Private, so callers reach it by message; it toggles this card's collider.
        collider.enabled = bEnable;
    }

    protected virtual bool bCanClickToUse {
        get {
            // Subclasses return true to let a plain click in world mode use the card through
            // OnClick.
            return false;
        }
    }

    protected virtual void Update() {
        if(CardInUse || !bPressed) {
             //if we are not being pressed, or we're already used, return (ie: not selected)
            return;
        }

        // Outside world mode the card is over UI, so it only reports hover to UI targets beneath
        // it.
        if(!CardHandUI.bIsWorldMode) {
            ReportHover();
            return;
        }

        // The marker follows the ground point under the card before targeting runs, so targeting
        // reads its updated position.
        UpdatePlacementPos();

        //area targeter
        if(bIsAreaUsage) {
            UpdateArea();
        }
        else { //single targeter
            UpdateSingle();
        }
    }

    protected void OnDestroy() {
        //if we destroy before CompleteCardUIUse, this card has failed.
        if(CardInUse) {
            // Destroying with a claim still held releases it, so the shared hand state is not left
            // disabled.
            FailCardUsage(gameObject);
        }

        SaveUIInstances();
    }

    private void SaveUIInstances() {
        //free our hand or placement ui objects for reuse
        if(CardHandUI.instance == null) {
            // Without the hand UI manager there is no pool to return to, and the UI objects are
            // left as they are.
            return;
        }

        if(Info.HandUIObj != null) {
            CardHandUI.instance.AddIdleUI(Info.HandUIPrefab, Info.HandUIObj);
            // Clearing the reference makes CreateUIObjects fetch or build a fresh instance next
            // time.
            Info.HandUIObj = null;
        }
        if(Info.PlacementUIObj != null) {
            CardHandUI.instance.AddIdleUI(Info.PlacementUIPrefab, Info.PlacementUIObj);
            Info.PlacementUIObj = null;
        }
    }

    private void CardRequestDestroy(CardInfo ci) {
        // Only a request naming this card's prefab is acted on. A pending use is failed first so
        // its claim is released before the object goes.
        if(PrefabInfo == ci) {
            if(CardInUse) {
                FailCardUsage(gameObject);
            }
            DestroyCard();
        }
    }

    private void CardReplayDestroy() {
        CardRequestDestroy(PrefabInfo);
    }

    protected void UpdateArea() {
        // The card lives in UI space: its position becomes a screen point through the UI camera,
        // and a ray is cast from the main camera through that same point to reach the world spot
        // beneath the card.
        Vector3 pos = UICamera.mainCamera.WorldToScreenPoint(transform.position);
        Ray ray = UnityEngine.Camera.main.ScreenPointToRay(pos);
        RaycastHit hit;
        LayerMask layerMask = 1 << LayerMask.NameToLayer("Ground");
        if (Physics.Raycast(ray, out hit, 1e+13f, layerMask)) {
            LastHit = hit;

            //rather than create a new area every time, we should cache per targeter, 
            //but if they arent lined up with the cards then they will intersect.
            //then make it's invisible when the card is not being dragged anymore
            //alass we can't, since attachment prefabs might need a new script reference
            if(AreaTargeter == null) {
                // Created once per drag and then reused; it learns its source through
                // SetUsageSource and gets the layer named by AreaLayer.
                AreaTargeter = Instantiate(AreaTargeterPrefab, hit.point, Quaternion.identity) as GameObject;
                AreaTargeter.SendMessage("SetUsageSource", this);
                AreaTargeter.layer = LayerMask.NameToLayer(AreaLayer);
            }
            
            // Moved through its rigidbody, so the physics engine performs the move.
            AreaTargeter.rigidbody.MovePosition(hit.point);
        }
        else if (AreaTargeter != null) {
        }
    }

    /// <summary>
    /// Called with objects reported by the area targeter. An object joins TargetDict once, only if
    /// CanUseOn accepts it with the last ground hit, and is then told it is targeted.
    /// </summary>
    public void ObjectAddedToArea(GameObject obj) {
        if(!TargetDict.ContainsKey(obj) 
            && CanUseOn(obj, LastHit)) {
            TargetDict[obj] = true;
            obj.SendMessage("SetCardTarget", this);
        }
    }

    public void ObjectRemovedFromArea(GameObject obj) {
        // Remove returns false for objects never accepted, so only targeted objects are told to
        // clear.
        if(TargetDict.Remove(obj)) {
            obj.SendMessage("ClearCardTarget", this);
        }
    }

    protected void UpdateSingle() {
        Vector3 pos = UICamera.mainCamera.WorldToScreenPoint(transform.position);
        Ray ray = UnityEngine.Camera.main.ScreenPointToRay(pos);
        // RaycastAll returns hits in no set order, so the loop keeps the nearest accepted one;
        // hits beyond 1e8 are never chosen.
        RaycastHit[] hits = Physics.RaycastAll(ray);
        GameObject bestTarget = null;
        float bestDistance = 1e+8f;
        // Starts valid for cards that work anywhere, so having no target still shows as valid
        // placement.
        bool bValid = bActivatesAnywhere;

        foreach(RaycastHit hit in hits) {
            if(CanUseOn(hit.collider.gameObject, hit) && hit.distance < bestDistance) {
                // Only accepted hits update LastHit, so it keeps the last accepted hit when
                // nothing matches.
                LastHit = hit;
                bestDistance = hit.distance;
                bestTarget = hit.collider.gameObject;
                bValid = true;
            }
        }

        //check for valid warning flag
        if (!bSuppressNormalValidPlacementUpdate) {
            // The branches differ only in the third argument, which carries StickyValidUI.
            if (StickyValidUI) {
                // CurrentTarget is updated after this, so the location uses the target chosen on
                // the previous update.
                Info.PlacementUIObj.GetComponent<CardUIPartsReference>().SetValidPlacement(bValid, GetValidPlacementLoc(bValid), true);
            }
            else {
                Info.PlacementUIObj.GetComponent<CardUIPartsReference>().SetValidPlacement(bValid, GetValidPlacementLoc(bValid), false);
            }
        }

        // Target messages go out only when the nearest target changes, not every frame.
        if (CurrentTarget != bestTarget) {
            SetCurrentTarget(bestTarget);
        }
    }

    public virtual Vector3 GetValidPlacementLoc(bool bValid)
    {
        Vector3 loc = Info.PlacementUIObj.transform.position;
        // Example: when placement is valid, sticky and a unit is targeted, the location is the
        // unit's position; if any condition is false, the marker keeps its own position.
        if (bValid && StickyValidUI && CurrentTarget != null)
        {
            loc = CurrentTarget.transform.position;
        }
        return loc;
    }

    public virtual void UpdatePlacementPos() {
        Vector3 pos = UICamera.mainCamera.WorldToScreenPoint(transform.position);
        Ray ray = UnityEngine.Camera.main.ScreenPointToRay(pos);
        RaycastHit hit;
        LayerMask layerMask = 1 << LayerMask.NameToLayer("Ground");
        // A miss on the Ground layer within 1e6 units leaves the marker where it was.
        if(Physics.Raycast(ray, out hit, 1e+6f, layerMask)) {
            SetPlacementUIPosition(hit.point);
        }
    }

    protected void SetCurrentTarget(GameObject newTarget) {
        // The old target is told to clear before the new one is set, so at most one object holds
        // this card as its single target.
        ClearCurrentTarget();
        this.CurrentTarget = newTarget;
        if(newTarget != null) { //tell the target we are here
            newTarget.SendMessage("SetCardTarget", this, SendMessageOptions.DontRequireReceiver);
        }
    }

    protected void ClearCurrentTarget() {
        if(CurrentTarget != null) {
            CurrentTarget.SendMessage("ClearCardTarget", this, SendMessageOptions.DontRequireReceiver);
        }
        CurrentTarget = null;
    }

    public bool UsableInGameMode {
        get {
            // Only NORMAL mode restricts use: the five listed categories cannot be used there, and
            // every other mode and category is allowed.
            if(PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL) {
                switch(Info.CardCategory) {
                    case CardInfo.eCardCategory.C_SUPERWEAPON:
                    case CardInfo.eCardCategory.C_TECH:
                    case CardInfo.eCardCategory.C_PLUSH:
                    case CardInfo.eCardCategory.C_BEAST:
                    case CardInfo.eCardCategory.C_ACTIVEDEFENSE:
                        return false;
                }
            }
            return true;
        }
    }

    public virtual void OnPress(bool isPressed)
    {

        // Disabled cards, such as after RefreshHandUI, ignore presses.
        if (!enabled)
        {
            return;
        }
        
        bPressed = isPressed;

        // Pressing only arms Update; all use decisions are made on release.
        if(isPressed) {
            return;
        }

        bIsDragging = false;

        if(CardHandUI.bIsWorldMode) {
            // Outside replay mode, a card with no copies left reports that through OverSp and is
            // not used.
            if (PlayerManager.CurrentGameMode != PlayerManager.EGameMode.REPLAY && CardInventory.instance.GetCardCount(PrefabInfo) <= 0)
            {
                CardInventory.instance.OverSp(PrefabInfo);
                return;
            }

            // The battle cap rejects a use that would exceed the maximum: with CardMaximum 5 and 5
            // cards played, 6 > 5 so nothing happens and the UI is not reset.
            if(!Info.MeetsLevelRequirement || !UsableInGameMode || CardInventory.instance.cardsPlayedInBattle+1 > CardInventory.instance.CardMaximum) {
                return;
            }

            if (!bIsAreaUsage)
            {
                // A single-target card with a target uses it and returns; resetting the UI is left
                // to the later completion or failure.
                if (CurrentTarget != null)
                {
                    UseCard(CurrentTarget);
                    ClearCurrentTarget();
                    return;
                }
            } else if (TargetDict.Count > 0) {
                foreach (GameObject obj in TargetDict.Keys) {
                    UseCard(obj);
                    obj.SendMessage("ClearCardTarget", this);
                }
                TargetDict.Clear();
                return;
            }

            if (bActivatesAnywhere) { //this card can be placed without a specific target
                UseCard(null);
            }
            else { //this card requires the player to target something, but currently doesn't
                ResetHandUI();
            }

            // Reached only when no target was used, so the area targeter is removed here; on the
            // other paths CompleteCardUsage or FailCardUsage removes it.
            if (AreaTargeter != null)
            {
                AreaTargeter.SetActive(false);
                GameObject.Destroy(AreaTargeter);
                AreaTargeter = null;
            }
        }
        else {
            // The card's own collider is switched off during the UberUI raycast so it cannot be
            // among the hits, then restored.
            collider.enabled = false;
            Vector3 pos = UICamera.mainCamera.WorldToScreenPoint(transform.position);
            Ray ray = UICamera.mainCamera.ScreenPointToRay(pos); 
            RaycastHit[] hits = Physics.RaycastAll(ray, 1e+8f, (1 << LayerMask.NameToLayer("UberUI")) );
            GameObject bestTarget = null;
            float bestDistance = 1e+8f;

            foreach(RaycastHit hit in hits) {
                // The nearest UI target that CanUseOnUI accepts wins.
                if(CanUseOnUI(hit.collider.gameObject, hit) && hit.distance < bestDistance) {
                    bestDistance = hit.distance;
                    bestTarget = hit.collider.gameObject;
                }
            }
            collider.enabled = true;
            
            if(bestTarget != null) {
                // The claim is taken before UseCardOn is sent, so the hand is already disabled
                // while the target handles it.
                CardInUse = true;
                bestTarget.SendMessage("UseCardOn", this);
            }
            else {
                // With no UI target, the card's drift is stopped, its UI reset, and SetCardClip is
                // sent to the player.
                SendMessage("KillMomentum");
                ResetHandUI();
                GameObject.Find("Player").SendMessage("SetCardClip", this);
            }
        }
    }

    /// <summary>
    /// Default for cards with no replay behaviour; subclasses override it to replay a use at a
    /// given position.
    /// </summary>
    public virtual void ReplayUse(Vector3 position) {
        Debug.LogWarning("Unknown ReplayUse type " + name);
        return;
    }    

    private void OnClick() {
        // Runs the same level, mode and battle-cap checks as OnPress, and only for cards that opt
        // in through bCanClickToUse.
        if (CardHandUI.bIsWorldMode && bCanClickToUse &&
            Info.MeetsLevelRequirement && UsableInGameMode && CardInventory.instance.cardsPlayedInBattle+1 <= CardInventory.instance.CardMaximum) {
            // The marker is moved under the card first so the use sees a current position.
            UpdatePlacementPos();
            UseCard(null);
        }
    }

    protected virtual bool CanUseOnUI(GameObject go, RaycastHit hit) {
        // UI objects qualify only through an ICardUITarget component, which decides whether it
        // accepts this card.
        ICardUITarget tar = go.GetComponent(typeof(ICardUITarget)) as ICardUITarget;
        if(tar != null) {
            return tar.CanAcceptCard(this);
        }
        return false;
    }

    //Called whenever we hover on top of a ui object
    protected virtual void ReportHoverOnUI(GameObject go, RaycastHit hit) {
        ICardUITarget tar = go.GetComponent(typeof(ICardUITarget)) as ICardUITarget;
        if(tar != null) {
            tar.ReportHoverOnUI(this);
        }
    }

    protected virtual void UseCard(GameObject obj) {
        // Takes a use claim that CompleteCardUsage, CompleteCardUIUsage or FailCardUsage must
        // later release; a null target means a use without a target.
        CardInUse = true;
        if(obj != null) {
            //send this to the object the card is targeting, if any
            obj.SendMessage("UseCardOn", this, SendMessageOptions.DontRequireReceiver);
        }

        PlayGenericUsageSound();
    }

    public virtual void CompleteCardUIUsage(GameObject obj) {
        // Drops one claim, and the body runs only when this was the last one, so a card used on
        // several targets is consumed once; in replay mode the setter changes nothing, so the body
        // runs only when no claim was held.
        CardInUse = false;
        if (!CardInUse) {
            GameObject playerGO = GameObject.Find("Player");
            
            if(!bReplayCard) {
                // Replay cards skip consumption and saving.
                if(playerGO.GetComponent<CardInventory>().ConsumeCard(PrefabInfo, 1) == 0) {
                    ClearCurrentTarget();
                }
                playerGO.SendMessage("AutoSave");
                if(PlayerManager.CurrentGameMode != PlayerManager.EGameMode.REPLAY) {
                    CardInventory.instance.ExamineCard(PrefabInfo);
                    BroadcastMessage("CardExamined", true);
                }
            }
        }
        
        // Unlike CompleteCardUsage, this path grants no experience, challenge progress or
        // used-card record.
        ResetHandUI();
    }

    private void DestroyCard() {
        // Deactivated first so it stops showing and taking events at once, before destruction
        // takes effect.
        gameObject.SetActive(false);
        NGUITools.Destroy(gameObject);
    }
    public virtual void CompleteCardUsage(GameObject obj) {
        //consume the card usage, possibly switch current target
        CardInUse = false;
        if(!CardInUse) { //once we no longer have a claim...
            GameObject playerGO = GameObject.Find("Player");
            if(!bReplayCard) {
                if (playerGO.GetComponent<CardInventory>().ConsumeCard(PrefabInfo, 1) == 0) {
                    //this card is totally used up, so get rid of our target
                    ClearCurrentTarget();
                }

                playerGO.SendMessage("AutoSave");
            }

            // Experience is placed where the card landed: at the area targeter if there is one,
            // else at the visible placement marker, else at the card itself; the targeter is then
            // removed.
            if (AreaTargeter != null)
            {
                ExperienceManager.ExpEvent(ExpPlayValue, AreaTargeter.transform.position, true, PlayerManager.EGameMode.SCARECROW);
                AreaTargeter.SetActive(false);
                GameObject.Destroy(AreaTargeter);
                AreaTargeter = null;
            }
            else if (Info.PlacementUIObj != null && Info.PlacementUIObj.activeSelf)
            {
                ExperienceManager.ExpEvent(ExpPlayValue, Info.PlacementUIObj.transform.position, true, PlayerManager.EGameMode.SCARECROW);
            }
            else
            {
                ExperienceManager.ExpEvent(ExpPlayValue, transform.position, true, PlayerManager.EGameMode.SCARECROW);
            }

            if (bAutoAddUsedCards) {
                AddUsedCard();
            }
            #region Challenge
            // Challenge counters and the battle's used-card count advance only in attacking mode,
            // by one per completed use.
            if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING)
            {
                 ActiveChallengeManager.ChallengeEventRelative(ChallengeRule.RuleValueTypes.CardRarityUsedCount, Info.CardRarity.ToString(), 1);
                 ActiveChallengeManager.ChallengeEventRelative(ChallengeRule.RuleValueTypes.SpecificCardUsedCount, PrefabInfo.name, 1);
                 ActiveChallengeManager.ChallengeEventRelative(ChallengeRule.RuleValueTypes.TotalCardUsedCount, "", 1);
                 ActiveChallengeManager.ChallengeEventRelative(ChallengeRule.RuleValueTypes.CardCategoryUsedCount, Info.CardCategory.ToString(), 1);
                CardInventory.instance.IncrementCardsUsed();
            }
            #endregion
            if(PlayerManager.CurrentGameMode != PlayerManager.EGameMode.REPLAY) {
                CardInventory.instance.ExamineCard(PrefabInfo);
                BroadcastMessage("CardExamined", true);
            }
        }

        ResetHandUI();
    }

    public void AddUsedCard() {
        // This is called from various card use functions.

        // Don't add the used card in non-attacking modes (such as scarecrow mode)
        if(PlayerManager.CurrentGameMode != PlayerManager.EGameMode.ATTACKING) {
            return;
        }

        GameObject playerGO = GameObject.Find("AttackingPlayer");
        // Falls back to this card's own CardInfo when SetPrefab was never called.
        playerGO.SendMessage("AddUsedCard", PrefabInfo ?? Info);
    }

    public void ReturnCardToHand() {
        // Clearing press and drag stops Update from targeting and lets the next drag switch the UI
        // again.
        bPressed = false;
        bIsDragging = false;
        //if our card was in use, we 'failed'
        //else, just always reset our hand ui
        if(CardInUse) {
            FailCardUsage(gameObject);
        }
        else {
            ResetHandUI();
        }
    }

    public virtual void FailCardUsage(GameObject obj) {
        // Releases one claim without consuming a copy or granting anything.
        CardInUse = false;
        if (AreaTargeter != null) {
            AreaTargeter.SetActive(false);
            GameObject.Destroy(AreaTargeter);
            AreaTargeter = null;
        }
        ResetHandUI();
    }

    public bool CheckForCardInhibitor(Vector3 checkPosition) {
        bool bIsBlocking = false;
        // Every Inhibitor-tagged object whose collider bounding box contains the point is told,
        // not only the first, and each is handed the placement marker's position.
        foreach (GameObject go in GameObject.FindGameObjectsWithTag("Inhibitor")) {
            if (go.collider) {
                if (go.collider.bounds.Contains(checkPosition)) {
                    bIsBlocking = true;

                    //tell the Inhibitor it happened
                    CardInhibitor cardInhibitor = go.GetComponent<CardInhibitor>();
                    if (cardInhibitor != null) {
                        cardInhibitor.Blocked(Info.PlacementUIObj.transform.position);
                    }
                }
            }
        }

        return bIsBlocking;
    }

    protected void ResetHandUI() {
        // Replay mode and replay cards never reset the hand.
        if(PlayerManager.CurrentGameMode != PlayerManager.EGameMode.REPLAY && !bReplayCard) {
            SendMessage("OnCardFail"); //we don't want to use cards if this is true
            if(CardHandUI.bIsWorldMode) {
                SetPlacementUI(false);    
                GetComponent<UIDragObject>().KillMomentum();
            }
            else {
                SetPlacementUI(false);
                GetComponent<UIDragObject>().KillMomentum();
                GameObject.Find("Player").SendMessage("SetCardClip", this);
            }
        }
    }

    public virtual void RefreshHandUI()
    {
        if (PlayerManager.CurrentGameMode != PlayerManager.EGameMode.REPLAY)
        {
            // Disabling this component stops Update and makes OnPress and OnDrag ignore input
            // until it is re-enabled.
            enabled = false;
            GameObject.Find("Player").BroadcastMessage("RefreshCardUI");
        }
    }

    protected virtual void SetPrefab(GameObject prefab) {
        PrefabInfo = prefab.GetComponent<CardInfo>();
    }

    private void OnDrag(Vector2 delta) {
        if(!enabled) {
            return;
        }

        // Only the first drag event after a press acts; releasing in OnPress or calling
        // ReturnCardToHand clears the flag.
        if(!bIsDragging) {
            bIsDragging = true;
            if (CardHandUI.bIsWorldMode) {
                SetPlacementUI(true);
                
            } else {
                GameObject.Find("Player").SendMessage("SetCardNoClip", this);
            }
        }
    }

    private void ReportHover() {
        // Works like the UI raycast in OnPress, but every UberUI hit at any distance is told about
        // the hover, not just the nearest.
        collider.enabled = false;
        Vector3 pos = UICamera.mainCamera.WorldToScreenPoint(transform.position);
        Ray ray = UICamera.mainCamera.ScreenPointToRay(pos);
        int layermask = LayerMask.NameToLayer("UberUI");
        RaycastHit[] hits = Physics.RaycastAll(ray, float.PositiveInfinity, (1 << layermask));
        foreach(RaycastHit hit in hits) {
            ReportHoverOnUI(hit.collider.gameObject, hit);
        }
        collider.enabled = true;
    }

    public void SetPlacementUI(bool on) {
        // The hand and placement UIs are kept opposite: turning placement on hides the hand view
        // and turning it off shows it again, and each is only touched when its state differs.
        if (Info.HandUIObj != null && Info.HandUIObj.activeSelf == on) {
            Info.HandUIObj.SetActive(!on);
        }
        if (Info.PlacementUIObj != null && Info.PlacementUIObj.activeSelf != on) {
            Info.PlacementUIObj.SetActive(on);
        }
    }

    public void HideHandUI() {
        if(Info.HandUIObj.activeSelf) {
            Info.HandUIObj.SetActive(false);
        }
        if(Info.PlacementUIObj != null && Info.PlacementUIObj.activeSelf) {
            Info.PlacementUIObj.SetActive(false);
        }
    }

    protected void SetPlacementUIPosition(Vector3 pos) {
        //we keep our y position as our card drag X/Z, and its fixed on the ground
        pos.y = 1;
        Info.PlacementUIObj.transform.position = pos;
    }

    public void CreateUIObjects() {
        // The collider only takes input while no card holds a use claim.
        collider.enabled = bCardUseMode;

        if(Info.HandUIObj == null) {
            //first check for recycled versions
            List<GameObject> list;
            // The first idle instance for this prefab is reused before a new one is built.
            if(CardHandUI.instance.CardPrefabToIdleInstanceMap.TryGetValue(Info.HandUIPrefab, out list) && list.Count > 0) {
                Info.HandUIObj = list[0];
                list.RemoveAt(0);

                Info.HandUIObj.transform.parent = transform;
                Info.HandUIObj.transform.localPosition = Vector3.zero;
            }
            else {
                Info.HandUIObj = NGUITools.AddChild(gameObject, Info.HandUIPrefab, false);
            }
            Info.HandUIObj.SetActive(true);
        }
        if(Info.PlacementUIObj == null) {
            //first check for recycled versions
            List<GameObject> list;
            if(CardHandUI.instance.CardPrefabToIdleInstanceMap.TryGetValue(Info.PlacementUIPrefab, out list) && list.Count > 0) {
                Info.PlacementUIObj = list[0];
                list.RemoveAt(0);
            }
            else {
                Info.PlacementUIObj = UnityEngine.Object.Instantiate(Info.PlacementUIPrefab) as GameObject;
            }

            Transform t = Info.PlacementUIObj.transform;
            t.parent = gameObject.transform;
            // Setting parent keeps the world scale, so the local scale is set back to the
            // prefab's.
            t.localScale = Info.PlacementUIPrefab.transform.localScale;
            t.localPosition = Vector3.zero;
            // The UIPanel is switched on for both new and pooled instances.
            t.GetComponent<UIPanel>().enabled = true;
        }
    }

    public virtual SuperUnit GetSuperUnitRef() {
        // Default for cards without a super unit.
        return null;
    }

    protected void PlayGenericUsageSound() {
        // A shared usage cue on the card hand panel plays first, then this card's own cue, if any,
        // through that panel's audio source.
        CardUIReference cardUIRef = GameObject.Find("Player").GetComponent<UIPanelReferences>().PanelCardHandUI.GetComponent<CardUIReference>();
        if(cardUIRef != null && cardUIRef.GetComponent<AudioCue>() != null) { //general usage sound
            cardUIRef.GetComponent<AudioCue>().Play();
        }

        AudioCue cue = GetComponent<AudioCue>();
        if(cue != null) {   //specific sound for this card              
            cue.SetSource(cardUIRef.audio);
            cue.Play();
        }
    }

    protected void SetReplayCard(bool bReplay) {
        // While true, the in-use setter and ResetHandUI do nothing, and completions skip
        // consumption and saving.
        bReplayCard = bReplay;
    }

    /// <summary>
    /// Chooses UpdateArea and the area release path over single targeting.
    /// </summary>
    public bool bIsAreaUsage;
    public GameObject AreaTargeterPrefab;
    /// <summary>
    /// Spawned lazily by UpdateArea during a drag and destroyed on completion, on failure, or on a
    /// release that uses nothing.
    /// </summary>
    protected GameObject AreaTargeter;    

    public float Range;
    /// <summary>
    /// Name of the layer given to the spawned area targeter.
    /// </summary>
    public string AreaLayer;

    //Note: All things that inherit from us must
    //      implement CanUseOn (AND SHOULD MAKE SURE TO STORE LASTHIT IF THEY CAN)
    public abstract bool CanUseOn(GameObject obj, RaycastHit hit);

    /// <summary>
    /// Set of objects inside the area targeter that CanUseOn accepted; the bool values are always
    /// true.
    /// </summary>
    protected Dictionary<GameObject, bool> TargetDict = new Dictionary<GameObject,bool>();

    private bool bIsDragging;
    /// <summary>
    /// Experience passed to ExpEvent when a use completes.
    /// </summary>
    public int ExpPlayValue = 1;
}
