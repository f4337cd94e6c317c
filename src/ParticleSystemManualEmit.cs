/*
 * Emits exactly one particle each time Emit is called on it.
 */
using UnityEngine;

public class ParticleSystemManualEmit : MonoBehaviour
{
    void Emit()
    {
        particleSystem.Emit(1);
    }
}
