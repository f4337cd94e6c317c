/*
 * Shows this object only while the player's CardInventory reports new cards, and rechecks whenever
 * the reveal state changes.
 */
using UnityEngine;

public class PanelNewCards : MonoBehaviour {

	// Use this for initialization
	void Start () {
		UnityEngine.GameObject.Find("Player").GetComponent<CardInventory>().OnRevealChange += OnRevealChange;
		this.gameObject.SetActive(UnityEngine.GameObject.Find("Player").GetComponent<CardInventory>().HasNewCards());
	}
	
	void OnRevealChange() {
		this.gameObject.SetActive(UnityEngine.GameObject.Find("Player").GetComponent<CardInventory>().HasNewCards());
	}
}
