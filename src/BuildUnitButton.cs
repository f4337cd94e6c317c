/*
 * Component that stores a unit prefab reference, hidden in the Inspector.
 */
using UnityEngine;

[AddComponentMenu("Uber UI/Build Unit Button Info")]
[ExecuteInEditMode]
public class BuildUnitButton : MonoBehaviour
{
  [HideInInspector] public GameObject UnitPrefab;
}
