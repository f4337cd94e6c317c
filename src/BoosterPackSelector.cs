/*
 * Runs one booster pack slot in a purchase panel. It holds a BoosterElement given to
 * SetBoosterPackData and uses BoostIndex to choose which boost option, cost, product id and extra
 * label this slot shows, then broadcasts the cost to child currency buttons. The first click sends
 * ClickedBoosterOption up the hierarchy and later clicks send ClickedBoosterOptionAgain, until
 * OnEnable or RestartAnimations clears the flag. Animation runs through the Animator bools
 * "Restart" and "Openpack". Update copies the TweenAlpha value into a material property block
 * every frame, so both pack meshes fade together. UberNet price changes refresh the slot when the
 * product id matches.
 */
using UnityEngine;

/// <summary> A selectable booster pack that plays its open animation and shows its price. </summary>
public class BoosterPackSelector : MonoBehaviour
{
  /// <summary>
  /// Saved in Awake and restored by RestartAnimations.
  /// </summary>
  private Vector3 originalPos;
  public SkinnedMeshRenderer WholePack;
  public SkinnedMeshRenderer TornPack;
  /// <summary>
  /// Only 0, 1 and 2 give a cost or product id, and only 1 and 2 can resolve to a boost option.
  /// </summary>
  public int BoostIndex;
  public GameObject ExtraStringObject;
  public UILabel ExtraStringLabel;
  public ParticleSystemAutoDeactivate BoostFX;
  public ParticleSystemAutoDeactivate UltraBoostFX;
  private PanelBuyBoosters.BoosterElement BoostElement;
  private MaterialPropertyBlock MatProps;
  private int MatPropAlphaID;
  private bool bReadyToOpen;
  /// <summary>
  /// Saved in Awake; CompressModel scales Z down to a tenth of this value or restores it.
  /// </summary>
  private float normalZScale;
  /// <summary>
  /// Set by the first click and cleared by OnEnable and RestartAnimations; StartFade also checks it
  /// so that only the clicked pack fades.
  /// </summary>
  private bool bWasClicked = true;

  /// <summary>
  /// Searched again on every access, not cached.
  /// </summary>
  private Animator anim
  {
    get { return GetComponentInChildren<Animator>(); }
  }

  private TweenAlpha tween
  {
    get { return GetComponent<TweenAlpha>(); }
  }

  private void Awake()
  {
    normalZScale = transform.localScale.z;
    originalPos = transform.localPosition;
    WholePack.enabled = true;
    TornPack.enabled = false;
    // Subscribed in Awake and unsubscribed in OnDestroy.
    UberNet.OnProductPriceChange += HandleUberNetOnProductPriceChange;
  }

  private void OnDestroy()
  {
    UberNet.OnProductPriceChange -= HandleUberNetOnProductPriceChange;
  }

  private void OnEnable()
  {
    bWasClicked = false;
    // Both flags are cleared so a re-enabled pack neither restarts nor opens until it is told to.
    anim.SetBool("Restart", false);
    anim.SetBool("Openpack", false);
  }

  private void SetReadyToOpen()
  {
    bReadyToOpen = true;
  }

  private void OnClick()
  {
    if ( !bWasClicked )
    {
      // The child currency buttons get a zero WOOD cost as soon as the pack is picked.
      BroadcastMessage("SetCurrencyButton", new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.WOOD, 0, string.Empty, false));
      if ( ExtraStringObject != null )
      {
        ExtraStringObject.SetActive(false);
      }
      bWasClicked = true;
      // While this is false, CheckLoop keeps replaying "open" until SetReadyToOpen sets it.
      bReadyToOpen = false;
      SendMessageUpwards("ClickedBoosterOption", gameObject);
    }
    else
    {
      SendMessageUpwards("ClickedBoosterOptionAgain", gameObject);
    }
  }

  private void RestartAnimations()
  {
    if ( !gameObject.activeInHierarchy )
    {
      return;
    }

    transform.localPosition = originalPos;
    bWasClicked = false;
    // Gives the animator a random value in [0, 1] for this restart.
    anim.SetFloat("Random", Random.Range(0.0f, 1.0f));
    anim.SetBool("Restart", true);
    anim.SetBool("Openpack", false);
    // "Restart" stays true only for 0.1 s, and both meshes stay hidden until CancelRestart clears
    // the flag and shows the whole pack again.
    Invoke("CancelRestart", 0.1f);
    WholePack.enabled = false;
    TornPack.enabled = false;
    SetPackAlpha(1.0f);
  }

  private void CancelRestart()
  {
    // The Invoke can fire after the object has been deactivated, so the animator is left alone in
    // that case.
    if ( !gameObject.activeInHierarchy )
    {
      return;
    }

    anim.SetBool("Restart", false);
    WholePack.enabled = true;
    TornPack.enabled = false;
  }

  public void BeginOpenAnimation()
  {
    anim.SetBool("Restart", false);
    anim.SetBool("Openpack", true);
  }

  public void SetAnimSpeed(float speed)
  {
    anim.speed = speed;
  }

  public void StartTear()
  {
    WholePack.enabled = false;
    TornPack.enabled = true;
  }

  /// <summary> Replays the open animation until the pack is ready to be opened. </summary>
  public void CheckLoop()
  {
    if ( !bReadyToOpen )
    {
      // Restarts "open" at normalized time 0 on the default layer, then resets each AnimatorEvents
      // entry so its events fire again during the replay.
      anim.Play("open", -1, 0.0f);
      System.Array.ForEach(GetComponentInChildren<AnimatorEvents>().Events,
        (AnimEvent evt) => evt.Reset());
    }
  }

  public void StartFade()
  {
    // Particle effects keep running while the tutorial is on rails.
    if ( !TutorialManager.instance.IsOnRails() )
    {
      BoostFX.Stop();
      UltraBoostFX.Stop();
    }

    if ( !bWasClicked )
    {
      return;
    }

    TweenAlpha fade = tween;
    if ( fade != null )
    {
      // Fades from 1 to 0 over 1.5 s; Update turns the tween's progress into the pack alpha.
      fade.Reset();
      fade.from = 1.0f;
      fade.to = 0.0f;
      fade.duration = 1.5f;
      fade.Play(true);
      fade.onFinished = null;
    }
  }

  public void SetBoosterMaterial(Material mat)
  {
    WholePack.sharedMaterial = mat;
    TornPack.sharedMaterial = mat;
  }

  /// <summary> Uses the main cost if it can be paid, otherwise the secondary cost if that can be paid. </summary>
  private ModifyCurrencyParam DefaultCost(PanelBuyBoosters.BoosterElement element)
  {
    // Returns null while no element is stored; if neither cost can be paid, it still returns the
    // main cost so a price is shown.
    if ( BoostElement == null )
    {
      return null;
    }

    if ( element.Cost.CanSpend() )
    {
      return element.Cost;
    }

    if ( element.SecondaryCost != null && element.SecondaryCost.CanSpend() )
    {
      return element.SecondaryCost;
    }

    return element.Cost;
  }

  /// <summary> Cost of a boost option: its additional cost if payable or paid in credits, else its secondary cost. </summary>
  private ModifyCurrencyParam GetOptionCost(PanelBuyBoosters.BoosterElement.BoostOption option)
  {
    // A CREDITS cost is kept even when it cannot be paid; any other cost that cannot be paid falls
    // back to SecondaryCost.
    if ( option.AdditionalCost.CanSpend()
      || option.AdditionalCost.CurrencyType == GameCurrencyComponent.CurrencyTypes.CREDITS )
    {
      return option.AdditionalCost;
    }

    return option.SecondaryCost;
  }

  private static bool HasPack(PanelBuyBoosters.BoosterElement.BoostOption option)
  {
    return option != null && option.PackInfo != null;
  }

  private static bool IsKnownIndex(int index)
  {
    return index >= 0 && index <= 2;
  }

  private ModifyCurrencyParam GetCost()
  {
    if ( BoostElement == null || !IsKnownIndex(BoostIndex) )
    {
      return null;
    }

    PanelBuyBoosters.BoosterElement.BoostOption option = GetBoostOption();
    // Index 0, or index 1 or 2 without the packs it needs, uses the element's own cost.
    if ( option == null )
    {
      return DefaultCost(BoostElement);
    }

    return GetOptionCost(option);
  }

  private string GetExtraString()
  {
    PanelBuyBoosters.BoosterElement.BoostOption option = GetBoostOption();
    if ( option == null )
    {
      return null;
    }

    return Localization.instance.Get(option.LocTag);
  }

  /// <summary> Index 1 offers the first boost only when both boosts exist; index 2 offers the best boost available. </summary>
  public PanelBuyBoosters.BoosterElement.BoostOption GetBoostOption()
  {
    if ( BoostElement == null )
    {
      return null;
    }

    switch ( BoostIndex )
    {
      case 1:
        // With packs on both boosts, index 1 gets Boost0 and index 2 gets Boost1; with a pack on
        // Boost1 only, index 1 gets null and index 2 gets Boost1.
        if ( HasPack(BoostElement.Boost0) && HasPack(BoostElement.Boost1) )
        {
          return BoostElement.Boost0;
        }
        return null;

      case 2:
        if ( HasPack(BoostElement.Boost1) )
        {
          return BoostElement.Boost1;
        }
        if ( HasPack(BoostElement.Boost0) )
        {
          return BoostElement.Boost0;
        }
        return null;

      default:
        return null;
    }
  }

  public string GetProductId()
  {
    if ( BoostElement == null || !IsKnownIndex(BoostIndex) )
    {
      return null;
    }

    PanelBuyBoosters.BoosterElement.BoostOption option = GetBoostOption();
    if ( option != null )
    {
      return option.ProductId;
    }

    // An option's product id takes precedence over the element's.
    return BoostElement.ProductId;
  }

  private void SetBoosterPackData(PanelBuyBoosters.BoosterElement element)
  {
    BoostElement = element;
    UpdateBoosterData();
  }

  private void UpdateBoosterData()
  {
    if ( ExtraStringObject != null )
    {
      string extraString = GetExtraString();
      // A null result from GetExtraString, meaning the slot has no option, hides the label object.
      if ( string.IsNullOrEmpty(extraString) )
      {
        ExtraStringObject.SetActive(false);
      }
      else
      {
        ExtraStringObject.SetActive(true);
        ExtraStringLabel.text = extraString;
      }
    }

    if ( !TutorialManager.instance.IsOnRails() )
    {
      BoostFX.Stop();
      UltraBoostFX.Stop();
    }

    // GetCost returns null when no element is stored or the index is outside 0..2.
    BroadcastMessage("SetCurrencyButton", GetCost());
  }

  private void HandleUberNetOnProductPriceChange(string productId)
  {
    // Only the slot whose current product id matches refreshes.
    if ( productId == GetProductId() )
    {
      UpdateBoosterData();
    }
  }

  public void SetPackAlpha(float alpha)
  {
    // The block and the "_Alpha" id are created on the first call; later calls clear the block so
    // it only carries the new alpha.
    if ( MatProps == null )
    {
      MatProps = new MaterialPropertyBlock();
      MatPropAlphaID = Shader.PropertyToID("_Alpha");
    }
    else
    {
      MatProps.Clear();
    }

    // The value is clamped to [0, 1] and then smoothstepped, for example 0.25 becomes 0.15625.
    MatProps.AddFloat(MatPropAlphaID, Mathf.SmoothStep(0.0f, 1.0f, Mathf.Clamp(alpha, 0.0f, 1.0f)));
    WholePack.renderer.SetPropertyBlock(MatProps);
    TornPack.renderer.SetPropertyBlock(MatProps);
  }

  private void Update()
  {
    float to = tween.to;
    float from = tween.from;
    float factor = tween.tweenFactor;
    // For example, from 1 to 0 at factor 0.25 gives 0.75, which SetPackAlpha smooths to 0.84375.
    float alpha = Mathf.Lerp(from, to, factor);
    SetPackAlpha(alpha);
  }

  private void CompressModel(bool bCompress)
  {
    Vector3 scale = transform.localScale;
    // Only Z changes; X and Y keep their current values.
    transform.localScale = new Vector3(scale.x, scale.y, bCompress ? normalZScale * 0.1f : normalZScale);
  }

  private void OnIdleBuffer()
  {
    if ( GetBoostOption() == null )
    {
      return;
    }

    if ( !TutorialManager.instance.IsOnRails() )
    {
      // IsUltra selects UltraBoostFX instead of BoostFX; neither plays while the tutorial is on
      // rails.
      if ( GetBoostOption().IsUltra )
      {
        UltraBoostFX.Play();
      }
      else
      {
        BoostFX.Play();
      }
    }
  }
}
