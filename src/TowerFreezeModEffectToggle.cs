/*
 * Reference-counts freeze buffs: each on call increments FreezeCount and each off call decrements
 * it, and health depletion counts as one off. The freeze effect, its particles and a glow colour
 * on the skinned meshes under MeshContainer stay while the count is nonzero. When the count
 * returns to zero they switch off and the unfreeze effect plays, so on, on, off leaves the tower
 * frozen.
 */
using UnityEngine;

public class TowerFreezeModEffectToggle : MonoBehaviour {

    public GameObject EffectObj;
    public ParticleSystemAutoDeactivate EffectUnfreezeObj;

    public GameObject MeshContainer;    

    Color FrozenColor = new Color(0.65f, 0.79f, 0.86f, 0.5f);
    int FreezeCount = 0;

    MaterialPropertyBlock MatProps = null;
    int MatPropColorID = 0;


    void HealthDepleted()
    {
        TowerFreezeBuff(false);
    }

    void TowerFreezeBuff(bool on)
    {
        if (on)
        {
            FreezeCount++;
        }
        else
        {
            FreezeCount--;
        }

        if(on)
        {
            EffectObj.SetActive(true);
            EffectObj.BroadcastMessage("Play", SendMessageOptions.DontRequireReceiver);
        }
        else if (FreezeCount == 0)
        {
            EffectObj.SetActive(false);
        }

        if (MeshContainer != null)
        {
            // Created on first use and cleared on later calls, so only the current colour is set.
            if (MatProps == null)
            {
                MatProps = new MaterialPropertyBlock();
                MatPropColorID = Shader.PropertyToID("_GlowColor");
            }
            else
            {
                MatProps.Clear();
            }

            if (FreezeCount != 0)
            {
                MatProps.AddColor(MatPropColorID, FrozenColor);
            }
            else
            {
                // A transparent black glow removes the frozen tint.
                MatProps.AddColor(MatPropColorID, new Color(0, 0, 0, 0));
            }

            foreach (SkinnedMeshRenderer healthRenderer in MeshContainer.GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                healthRenderer.SetPropertyBlock(MatProps);
            }
        }

        if (EffectObj.particleSystem != null)
        {
            if (on)
            {
                EffectObj.particleSystem.Play();
            }
            else if (FreezeCount == 0)
            {
                EffectObj.particleSystem.Stop();
            }
        }
        if (EffectUnfreezeObj != null)
        {
            if (FreezeCount == 0)
            {
                EffectUnfreezeObj.Play();
            }

        }
    }
}
