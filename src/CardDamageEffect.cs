using UnityEngine;

public class CardDamageEffect : MonoBehaviour
{
    public float Amount;

    //called by parent that activates on collision
    void ApplyCardEffect(GameObject obj)
    {
        // A null source is passed, so the attack carries only the damage Amount.
        AttackInfo atkInfo = new AttackInfo(null, Amount);
        obj.SendMessage("ReceiveAttack", atkInfo);
    }
}
