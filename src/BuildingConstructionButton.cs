/*
 * Component that stores a building prefab reference set in the Inspector.
 */
using UnityEngine;

[AddComponentMenu("Uber UI/Building Button Info")]
[ExecuteInEditMode]
public class BuildingConstructionButton : MonoBehaviour
{
  public GameObject BuildingPrefab;
}
