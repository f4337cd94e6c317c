using UnityEngine;

/// <summary>
/// UI element that can accept, use and report hovering cards.
/// </summary>
public interface ICardUITarget {
    bool CanAcceptCard(CardBaseUsage usage);
    void UseCardOn(CardBaseUsage usage);
    void ReportHoverOnUI(CardBaseUsage usage);
}
