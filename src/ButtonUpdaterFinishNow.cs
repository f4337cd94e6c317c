/*
 * Keeps a finish-now button tied to an owner's FinishNow component. SetButtonOwner must be called
 * first: it stores that component and finds the child label named Price. After that, every
 * LateUpdate either destroys the button once finishing is no longer possible or refreshes the
 * price label.
 */
using UnityEngine;


[AddComponentMenu("Lanritro UI/Button Updater - Finish")]
public class ButtonUpdaterFinishNow : MonoBehaviour
{
    // PROPERTIES ///////////////////////////////////////////////////////////////
    
    private GameObject mOwner  = null;
    
    private UILabel    mLblPrice     = null;
    private FinishNow  mFinishNow    = null;

    // METHODS ///////////////////////////////////////////////////////////////
    
    void LateUpdate()
    {
        // mFinishNow is only assigned in SetButtonOwner, so this check needs that call to have
        // happened.
        if (!mFinishNow.CanFinish())
        {
            Destroy(gameObject);
        }
        else
        {
            UpdatePrice();
        }
    }
    
    void SetButtonOwner(GameObject owner)
    {
        mOwner       = owner;
        
        mFinishNow   = mOwner.GetComponent<FinishNow>();
        
        UILabel[] lbls = GetComponentsInChildren<UILabel>();
        
        foreach(UILabel lbl in lbls)
        {
            if (lbl.name == "Price")
            {
                mLblPrice      = lbl;
                // Only the first child label named Price is kept.
                break;
            }            
        }
    }
    
    void UpdatePrice()
    {
        mLblPrice.text = string.Empty;
    }
    
}
