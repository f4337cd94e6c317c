using UnityEngine;

// The attack info sent between two attackable entities
public class AttackInfo
{
    public WeaponBase Source;
    /// <summary>
    /// A negative amount heals when it reaches Attackable.ReceiveAttack.
    /// </summary>
    public float DamageAmount;

    public AttackInfo(WeaponBase InSource, float InDamage)
    {
        Source = InSource;
        DamageAmount = InDamage;
    }
}
