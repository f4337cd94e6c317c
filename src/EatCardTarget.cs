/*
 * A drop target for dragged cards: it refuses cards whose info forbids eating, reports hovers to
 * the super unit panel and sends the card to that panel's EatCard handler.
 */
using UnityEngine;

public class EatCardTarget : MonoBehaviour, ICardUITarget
{
	public PanelSuperUnitInfo infoPanel;

	bool bHover = false, bLastHover = false;

	BoxCollider coll { get { return collider as BoxCollider; } }

	void Start()
	{
		infoPanel = GameObject.Find("Player").GetComponent<UIPanelReferences>().SuperUnitManagerUI;
	}

	public bool CanAcceptCard(CardBaseUsage usage)
	{
		return !usage.Info.bCannotEat;
	}

	public void ReportHoverOnUI(CardBaseUsage usage)
	{
		infoPanel.EatCardHover(usage);
	}

	public void UseCardOn(CardBaseUsage usage)
	{
		infoPanel.SendMessage("EatCard", usage);
	}
}
