/*
 * Mirrors a building's upgrade cost on a button. SetButtonOwner stores the owner's
 * BuildingUpgrade, the first child label, and the child sprite on an object named EconomyIcon.
 * After that, LateUpdate rewrites the icon and cost text every frame.
 */
using UnityEngine;


[AddComponentMenu("Lanritro UI/Button Updater - Upgrade")]
public class ButtonUpdaterUpgrade : MonoBehaviour
{
    // PROPERTIES ///////////////////////////////////////////////////////////////
    
    private GameObject mOwner  = null;
    
    private UILabel    mLblPrice      = null;
    private UISprite   mSprResource   = null;
    
    private BuildingUpgrade mBldgUpgrade = null;


    // METHODS ///////////////////////////////////////////////////////////////
    
    void LateUpdate()
    {
        UpdatePrice();
    }
    
    void SetButtonOwner(GameObject owner)
    {
        mOwner          = owner;
        mBldgUpgrade    = mOwner.GetComponent<BuildingUpgrade>();
        
        // GetComponentInChildren returns the first label it finds, so the price label has to be
        // the first label in the button's hierarchy.
        mLblPrice       = GetComponentInChildren<UILabel>();
        
        UISprite[] sprites = GetComponentsInChildren<UISprite>();
        
        foreach(UISprite spr in sprites)
        {
            // The sprite is matched by its GameObject name, and the search stops at the first
            // match.
            if (spr.gameObject.name == "EconomyIcon")
            {
                mSprResource = spr;
                break;
            }            
        }
    }
    
    void UpdatePrice()
    {
        mSprResource.spriteName = mBldgUpgrade.GetButtonCostIcon();
        mLblPrice.text = mBldgUpgrade.GetButtonCostString();
        
        // The color is only changed in the unaffordable case.
        if (!mBldgUpgrade.CanUpgrade())
        {
            mLblPrice.color = Color.red;
        }
    }
    
}
