/*
 * On click, destroys one panel and deactivates another; either reference may be left empty and is
 * then skipped.
 */
using UnityEngine;

public class ButtonClose : MonoBehaviour
{
    public GameObject PanelToClose;
    public GameObject PanelToSetInactive;

    void OnClick()
    {
        if (PanelToClose != null)
        {
            NGUITools.Destroy(PanelToClose);
        }

        if (PanelToSetInactive != null)
        {
            PanelToSetInactive.SetActive(false);
        }
    }
}
