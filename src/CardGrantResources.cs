/*
 * Grants a fixed currency amount when played. It runs as a coroutine so it can wait on a
 * confirmation dialog when the award would overflow storage. Declining returns the card to the
 * hand; accepting grants the currency anyway.
 */
using UnityEngine;
using System.Collections;

public class CardGrantResources : CardBaseUsage
{
    public ModifyCurrencyParam CurrencyAward;
    public GameObject EffectPrefab;
    private GameObject goPlayerObject;
    private PlayerManager pmPlayerMan;

    private void Start()
    {
        goPlayerObject = GameObject.Find( "Player" );
        pmPlayerMan = goPlayerObject.GetComponent< PlayerManager >();
    }

    public override bool CanUseOn(GameObject obj, RaycastHit hit)
    {
        return (true);
    }
    
    protected override void UseCard( GameObject obj )
    {
        StartCoroutine(TryPlaceResourceCard (obj));
      
        // The sound plays at once, even while the coroutine is still waiting on the dialog.
        PlayGenericUsageSound();
    }
    
    IEnumerator TryPlaceResourceCard(GameObject obj)
    {
        bool bCanAdd = true;

        // CurrencyComponents is indexed by the currency type's integer value.
        GameCurrencyComponent comp = pmPlayerMan.CurrencyComponents[(int)CurrencyAward.CurrencyType];

        CardInUse = true;

        // Example: Amount 900 plus DeltaAmount 200 gives 1100, which is above a Maximum of 1000,
        // so the dialog opens; a total of exactly 1000 would not open it.
        if( comp.Amount + CurrencyAward.DeltaAmount > comp.Maximum )
        {
            PanelConfirmDialog.DialogResponse resp = new PanelConfirmDialog.DialogResponse();
            string title, body, accept, decline;
            PanelConfirmDialog.GetLocalizedStrings( "NotEnoughStorageForCard", out title, out body, out accept, out decline );
            // Fills the body's "%d" placeholder with 0.
            yield return StartCoroutine( PanelConfirmDialog.Open( title, body.Replace( "%d", 0.ToString() ), accept, decline, resp ) );
            if( !resp.bAcceptClicked )
            {
                bCanAdd = false;
                CardInUse = false;
                ResetHandUI();
            }
        }

        if (bCanAdd == true)
        {
            if(EffectPrefab)
            {
                var fx = (GameObject)Instantiate(EffectPrefab, Info.PlacementUIObj.transform.position, EffectPrefab.transform.rotation);
                fx.particleSystem.startColor = CardInfo.GetBGColor(Info.CardRarity);
                GameObject fxContainer = GameObject.Find("FXContainer");
                if( fxContainer != null )
                {
                    fx.transform.parent = fxContainer.transform;
                }
            }

            // Reports an external event built from the two-character currency code and the amount,
            // before the currency changes.
            UberNet.PutEventExternal( "Currency." + GameCurrencyComponent.GetTwoCharCode( CurrencyAward.CurrencyType ) + ".Card." + CurrencyAward.DeltaAmount.ToString() );

            comp.ModifyCurrency( CurrencyAward );

            CompleteCardUsage( obj );
        }
    }
}
