/*
 * Inspector-assigned references to the card browsing UI: category grid and prefab, the card drag
 * list and grid, page buttons, the idle instance container, the card detail view, the release
 * audio cue and the category popup. It has no behaviour of its own.
 */
using UnityEngine;

/// <summary>
/// Contains references to the different objects used in the card UI
/// </summary>
public class CardUIReference : MonoBehaviour 
{
    public GameObject CategoryGrid = null;
    public GameObject CategoryPrefab = null;
	
	public FastDragList CardDragList = null;
    public GameObject CardGrid = null;
	
	public GameObject OldCardContainer = null;
    public GameObject CardPanel = null;
	
    public UIButtonMessage NextPageButton = null;
    public UIButtonMessage PrevPageButton = null;
    public GameObject PageButtonPrefab = null;
    public GameObject PageButtonContainer = null;
	
	public GameObject IdleInstanceContainer = null;
	
	public CardDetailUI CardDetail = null;
	public AudioCue ReleaseCue;
	
	public GameObject CategoryPopup;
	public UILabel CategoryLabel;
}
