/*
 * Shows or hides the weapon buff effect and starts or stops its particles to match, with no
 * counting of overlapping calls.
 */
using UnityEngine;

public class TowerWeaponModEffectToggle : MonoBehaviour {

    public GameObject EffectObj;

    void TowerWeaponBuff(bool on)
    {
        EffectObj.SetActive(on);

        if (EffectObj.particleSystem != null)
        {
            if (on)
            {
                EffectObj.particleSystem.Play();
            }
            else
            {
                EffectObj.particleSystem.Stop();
            }
        }
    }
}
