/*
 * Specializes Attackable for units. On start it refills health, strengthens the damage tint, and
 * gives super units a health bar right away. After health is depleted, the unit is destroyed
 * DeathTime seconds later, and its explosion effect is played once. Kill rewards are granted by
 * game mode: XP to the attacking army, or XP plus an optional ticket pickup when defending.
 */
using UnityEngine;

// Receive damage from Attack
public class UnitAttackable : Attackable
{
    public ParticleSystem ExplosionPS;
    public bool AlignExplosionToMeshBounds = true;
    public AudioCue ExplosionCue;
    public float DeathTime = 4;

    public GameObject TicketRewardPrefab;

    [EnumArrayAttr(typeof(BuildingData.eBuildData))]
    public int[] KillXp;
    /// <summary>
    /// Returns 1 when the level is out of range: with 2 entries and level 5, the result is 1.
    /// </summary>
    int KillXpAtLevel { get { return CurrentLevel >= 0 && CurrentLevel < KillXp.Length ? KillXp[CurrentLevel] : 1; } }

    [EnumArrayAttr(typeof(BuildingData.eBuildData))]
    public int[] KillTickets;
    int KillTicketsAtLevel { get { return CurrentLevel >= 0 && CurrentLevel < KillTickets.Length ? KillTickets[CurrentLevel] : 1; } }

    protected void Start()
    {
        base.Start();

        CurrentHealth = MaxHealth;
        // Raises the damage tint's alpha from the base value of 0.25 to 0.75.
        ColorFlashDamageColor = new Color(1f, 0.0f, 0.0f, 0.75f);

        // Super units show their bar from the start instead of after the first hit.
        if (GetComponent<SuperUnitComponent>() != null)
            CreateHealthBar();
    }

    /// <summary>
    /// Runs the base death handling, then schedules the object for destruction.
    /// </summary>
    void HealthDepleted()
    {
        base.HealthDepleted();

        // Destroy after short time
        Destroy(gameObject, DeathTime);
    }

    void HideUnitMesh()
    {
        foreach(Renderer r in FlashingRendererComponents)
        {
            r.enabled = false;
        }
    }

    bool bPlayedDestroyEffects = false;
    /// <summary>
    /// Runs only once. The mesh is hidden after 0.1 s, and the explosion is placed at the center of
    /// the first renderer's bounds, with a height no lower than that mesh's lowest point.
    /// </summary>
    void PlayDestroyEffects()
    {
        if (bPlayedDestroyEffects)
            return;
        bPlayedDestroyEffects = true;

        if(ExplosionPS != null)
        {
            if(FlashingRendererComponents.Length > 0 && FlashingRendererComponents[0] != null)
            {
                Invoke("HideUnitMesh", 0.1f);
                
                // Align explosion to the ground of the active mesh
                if (AlignExplosionToMeshBounds)
                {
                    Vector3 explodePos = FlashingRendererComponents[0].bounds.center;
                    float meshBottom = FlashingRendererComponents[0].bounds.min.y;
                    // Takes the larger of the effect's local height and the world-space bottom of
                    // the mesh.
                    explodePos.y = Mathf.Max(ExplosionPS.transform.localPosition.y, meshBottom);
                    ExplosionPS.transform.position = explodePos;
                }
            }

            if(ExplosionCue != null)
            {
                ExplosionCue.Play();
            }

            // Turn off shadows
            ShadowManager[] shadows = GetComponentsInChildren<ShadowManager>();
            foreach (ShadowManager shadow in shadows)
            {
                shadow.gameObject.SetActive(false);
            }

            // Turn on explosion
            if (!ExplosionPS.gameObject.activeSelf)
            {
                ExplosionPS.gameObject.SetActive(true);
            }

            ExplosionPS.Play();
        }
    }

    void SetUnitLevel(int newLevel)
    {
        CurrentLevel = newLevel;
        // Refills health to the new level's maximum; this only follows newLevel when no
        // BuildingUpgrade supplies the level.
        CurrentHealth = MaxHealth;
    }

    protected void SetBattleEndMode(bool bAttackerWins)
    {
        // Inflict lethal damage on units left in the defender's base
        if (!bAttackerWins)
            BroadcastMessage("ReceiveAttack", new AttackInfo(null, CurrentHealth * 10.0f));
        
        base.SetBattleEndMode(bAttackerWins);
    }

    /// <summary>
    /// In ATTACKING mode, the per-level XP goes to the army manager on "AttackingPlayer". In
    /// DEFENDING mode, an XP event fires at the unit's position, and a ticket pickup carrying the
    /// per-level count is spawned there if one is allowed.
    /// </summary>
    public void AwardKillRewards()
    {
        if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING)
        {
            GameObject attackingPlayer = GameObject.Find("AttackingPlayer");

            AttackingArmyManager attackManager = attackingPlayer.GetComponent<AttackingArmyManager>();

            attackManager.AwardKillXP(KillXpAtLevel);
        }
        else if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.DEFENDING)
        {
            ExperienceManager.ExpEvent(KillXpAtLevel, gameObject.transform.position, true, PlayerManager.EGameMode.DEFENDING);
            
            // Award Tickets
            if (TicketRewardPrefab != null && NPCDefensePlayer.AllowTicketSpawn)
            {
                GameObject ticket = Instantiate(TicketRewardPrefab) as GameObject;
                ticket.GetComponent<TicketDropRewards>().Init(KillTicketsAtLevel);
                ticket.transform.position = gameObject.transform.position;
            }
        }
    }
}
