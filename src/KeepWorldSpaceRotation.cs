/*
 * Resets the world rotation to identity every LateUpdate, cancelling any rotation inherited from
 * parents.
 */
using UnityEngine;

public class KeepWorldSpaceRotation : MonoBehaviour
{
   void LateUpdate()
   {
        transform.rotation = Quaternion.identity;
    }
}
