/*
 * Places up to MaxGiftBoxes gift boxes, each carrying a card, on random free spots of the valid
 * build grids. Boxes are removed when NotifyGiftRemoved is called through the static instance.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GiftBoxManager : MonoBehaviour
{
    public static GiftBoxManager instance = null;

    public int MaxGiftBoxes;
    public GameObject GiftBoxPrefab;

    /// <summary>
    /// Kept equal to GiftBoxObjects.Count: CreateGiftBox increments it and NotifyGiftRemoved
    /// decrements it.
    /// </summary>
    private int NumGiftBoxes = 0;

    public List<GameObject> ValidBuildGrids;
    private List<GameObject> buildGrids;

    private List<GameObject> GiftBoxObjects;

    void Awake() {
        instance = this;

        GiftBoxObjects = new List<GameObject>();
    }

    public void CreateGiftBox(CardInfo card) {
        if (this.NumGiftBoxes >= this.MaxGiftBoxes)
            return;

        KeyValuePair<int, int> pos;

        bool bOpenSpace = false;        
        // Grids are drawn at random without replacement from a copy, so each grid is tried once
        // and ValidBuildGrids is left untouched. The first grid with any empty spot is used.
        List<GameObject> buildGridsShuffler = new List<GameObject>(ValidBuildGrids);
        BuildGrid grid = null;
        int X = 0;
        int Z = 0;
        while (buildGridsShuffler.Count > 0) {
            GameObject tmpObj = buildGridsShuffler[UnityEngine.Random.Range(0, buildGridsShuffler.Count)];
            buildGridsShuffler.Remove(tmpObj);
            grid = tmpObj.GetComponent<BuildGrid>();


            List<KeyValuePair<int, int>> freeSpots = grid.GetEmptySpots();
            if (freeSpots.Count > 0) {
                bOpenSpace = true;
                pos = freeSpots[UnityEngine.Random.Range(0, freeSpots.Count)];
                X = pos.Key; // X
                Z = pos.Value; // Z
                break;
            }
        }

        if (bOpenSpace == false) {
            // No open spots on this map
            return;
        }


        GameObject giftBox = NGUITools.AddChild(gameObject, this.GiftBoxPrefab);
		// The box takes a one-by-one footprint at the chosen cell.
		giftBox.transform.position = grid.GetGridPosition(X, Z, 1, 1);

        GiftBox box = giftBox.GetComponent<GiftBox>();
        box.SetCard(card);

        GiftBoxObjects.Add(giftBox);

        this.NumGiftBoxes++;
    }

    public static void NotifyGiftRemoved(GameObject gift) {
        // The count drops even if the object is not in the list, so only gifts made by
        // CreateGiftBox should be passed here.
        instance.NumGiftBoxes--;

        instance.GiftBoxObjects.Remove(gift);

        NGUITools.Destroy(gift);
    }
}
