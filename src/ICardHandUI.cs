/*
 * Card hand UI that tracks idle instances per card prefab.
 */
using System.Collections.Generic;
using UnityEngine;

public interface ICardHandUI {
    void AddIdleUI(GameObject prefab, GameObject inst);

    Dictionary<GameObject, List<GameObject>> CardPrefabToIdleInstanceMap { get; }
}
