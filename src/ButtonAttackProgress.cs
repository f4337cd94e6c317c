/*
 * Shows one step of a progress row by swapping its UISprite's sprite name and color. Incoming card
 * counts or step numbers are compared against index. The original sprite and color are saved the
 * first time the step completes, so they can be restored if the count drops below index again.
 */
using UnityEngine;

public class ButtonAttackProgress : MonoBehaviour
{
  public int index;
  private bool updated;
  private string initialSprite;
  private Color32 initialColor;
  public string completionSprite;
  public Color32 completionColor;

  private void SetSinglePlayerProgress(int numCards)
  {
    // For example, index 2 shows as complete when numCards is 3 or more.
    if ( numCards > index )
    {
      // Saved only once, so later calls cannot overwrite the original look with the completion
      // look.
      if ( !updated )
      {
        updated = true;
        initialSprite = GetComponent<UISprite>().spriteName;
        initialColor = GetComponent<UISprite>().color;
      }

      GetComponent<UISprite>().spriteName = completionSprite;
      GetComponent<UISprite>().color = completionColor;
    }
    else if ( updated )
    {
      GetComponent<UISprite>().spriteName = initialSprite;
      GetComponent<UISprite>().color = initialColor;
    }
  }

  private void AchieveSinglePlayerProgress(int step)
  {
    if ( step == index )
    {
      GetComponent<UISprite>().spriteName = completionSprite;
      GetComponent<UISprite>().color = completionColor;

      var components = GetComponents<UITweener>();
      // Starts every tweener on the step that was just reached.
      System.Array.ForEach(components,
        (UITweener t) => t.enabled = true);
    }
    else
    {
      var components = GetComponents<UITweener>();
      foreach ( var component in components )
      {
        if ( component.enabled )
        {
          // On other steps, any running tweener is switched to play once so it stops after its
          // current cycle.
          component.style = UITweener.Style.Once;
        }
      }
    }
  }

  private void NPCMode(bool mode)
  {
    // Shows or hides the sprite to match the mode.
    GetComponent<UISprite>().enabled = mode;
  }
}
