/*
 * A projectile that detonates once it falls below height 1. It broadcasts ReceiveAttack, with the
 * damage and source set beforehand, to every Attackable collider within the radius on the chosen
 * layers. It then spawns an explosion under "FXContainer", hides the listed transforms, lets its
 * trails finish, and destroys itself once the longest trail time has passed.
 */
using UnityEngine;

// Causes damage to enemies within area around it on detonation
public class ProjAreaDamage : MonoBehaviour
{
    public GameObject ExplosionPrefab;
    public GameObject FXTrail;
    public Transform[] DisableOnExplode;
    // Amount of damage that is dealt on impact
    float damage;
    WeaponBase source;

    bool bExploded = false;
    public AudioCue ExplosionCue;

    float radius;
    LayerMask affectsLayers;

    public void SetDamage(float dmg)
    {
        damage = dmg;

    }

    public void SetRadius(float rd)
    {
        radius = rd;
    }

    public void SetSource(WeaponBase src)
    {
        source = src;
    }

    void Update()
    {
        // Any world height below 1 counts as impact.
        if (transform.position.y < 1)
        {
            Explode();
        }
    }

    void Explode()
    {
        // Detonation happens only once.
        if (bExploded)
            return;
        
        bExploded = true;
        // Until SetLayerMask is called, the mask is 0, which matches no layer, so nothing is hit.
        Collider[] colliders = Physics.OverlapSphere(transform.position, this.radius, affectsLayers.value);

        foreach (Collider collider in colliders)
        {
            // Each matching collider gets its own AttackInfo, so an object with several colliders
            // in range is hit several times.
            if (((GameObject)collider.gameObject).GetComponent<Attackable>())
            {
                ((GameObject)collider.gameObject).BroadcastMessage("ReceiveAttack", new AttackInfo(source, damage), SendMessageOptions.DontRequireReceiver);
            }
        }

        if (ExplosionPrefab != null)
        {
            GameObject explosionObject = (GameObject)Instantiate(ExplosionPrefab, transform.position, ExplosionPrefab.transform.rotation);
            // The explosion object is removed after 8 s.
            Destroy(explosionObject, 8f);

            GameObject fxContainer = GameObject.Find("FXContainer");
            if (fxContainer)
                explosionObject.transform.parent = fxContainer.transform;
        }

        float maxTrailTime = 0;
        foreach(var go in DisableOnExplode)
        {
            go.gameObject.SetActive(false);
        }

        // Trail renderers are collected only when FXTrail is set, and only from this object
        // itself. Destruction waits for the longest of their times and the particle duration, and
        // otherwise happens immediately.
        if(FXTrail != null)
        {
            if( FXTrail.particleSystem != null)
            {
                maxTrailTime = Mathf.Max(maxTrailTime, FXTrail.particleSystem.duration);
                FXTrail.particleSystem.Stop();
            }
            foreach(TrailRenderer trail in GetComponents<TrailRenderer>())
            {
                if(trail != null)
                {
                    maxTrailTime = Mathf.Max(maxTrailTime, trail.time);
                    trail.autodestruct = true;
                }
            }
        }

        if(ExplosionCue != null)
        {
            ExplosionCue.Play();
        }

        // Stops Update from running again before destruction.
        enabled = false;
        Destroy(gameObject, maxTrailTime);
    }

    public void SetLayerMask(LayerMask layermask)
    {
        affectsLayers = layermask;
    }
}
