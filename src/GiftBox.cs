/*
 * Lets the player open gift boxes one at a time. A press plays the box's animation and sound, then
 * after openDelay seconds opens the receive-gift panel with the assigned card and tells
 * GiftBoxManager the box is gone. Whether a box may open is decided by scanning every GiftBox in
 * the scene for one already opened.
 */
using UnityEngine;

public class GiftBox : MonoBehaviour
{
    public PanelReceiveGift panelReceiveGift;
    public Transform GiftTransform;
    public GameObject GiftEffectPrefab;
    public CardInfo card = null;
    public float openDelay = 0.0f;
    private bool bOpened = false;

    public void Awake( )
    {
        // Needs an object named "Player" carrying UIPanelReferences in the scene; if Find returns
        // null, the GetComponent call throws here.
        panelReceiveGift = GameObject.Find( "Player" ).GetComponent<UIPanelReferences>( ).ReceiveGiftPanel;
    }

    /// <summary>
    /// Returns false if any box in the scene has bOpened set, including this one. This class never
    /// clears bOpened, so while an opened box still exists no other box can open.
    /// </summary>
    private bool IsSafeToOpen( )
    {
        GiftBox[] gifts = FindObjectsOfType( typeof( GiftBox ) ) as GiftBox[];
        foreach( GiftBox gift in gifts )
        {
            if( gift.bOpened )
            {
                return false;
            }
        }

        return true;
    }

    public void SetCard( CardInfo gifted )
    {
        card = gifted;
    }

    public void OnPress( bool bIsPressed )
    {
        if ( bIsPressed && ( !bOpened ) && IsSafeToOpen() )
        {
            bOpened = true;
            animation.Play( );
            // OpenGiftPanel is called by name through Invoke, so renaming that method breaks the
            // call without a compile error.
            Invoke( "OpenGiftPanel", openDelay );
            audio.Play( );
        }
    }

    private void GiftOpened( )
    {
        if ( GiftEffectPrefab != null )
        {
            Instantiate( GiftEffectPrefab, GiftTransform.position, GiftTransform.rotation );
        }
    }

    private void OpenGiftPanel( )
    {
        panelReceiveGift.Open( card, false );
        // The panel is opened before the removal notice, so the card is handed to the panel while
        // this box object still exists.
        GiftBoxManager.NotifyGiftRemoved( gameObject );
    }
}
