namespace AnimationOrTween
{
	/// <summary>
	/// Used for Tween that have forward and reverse functionality.
	/// </summary>

	public enum Direction
	{
		/// <summary>
		/// The values -1, 0 and 1 can be multiplied as direction signs, so they must stay as they
		/// are.
		/// </summary>
		Reverse = -1,
		Toggle = 0,
		Forward = 1,
	}

	/// <summary>
	/// When used with Animation, specifies exactly what to do with the animation.
	/// </summary>

	public enum EnableCondition
	{
		/// <summary>
		/// No change to the object's enabled state.
		/// </summary>
		DoNothing,

		/// <summary>
		/// Animation will be enabled for the duration of the operation, then restored to disabled state.
		/// </summary>

		EnableThenPlay,
	}

	/// <summary>
	/// Used with Animation, controls exactly how to disable the gameObject after the animation operation completes.
	/// </summary>

	public enum DisableCondition
	{
		/// <summary>
		/// Disable the gameObject only when the animation is playing in a reverse direction.
		/// </summary>

		DisableAfterReverse = -1,

		/// <summary>
		/// Do not disable after the animation completes.
		/// </summary>

		DoNotDisable = 0,

		/// <summary>
		/// Disable the gameObject only when the animation is playing in a forward direction.
		/// </summary>

		DisableAfterForward = 1,
	}

	/// <summary>
	/// Used by the animation activation triggers.
	/// </summary>

	public enum Trigger
	{
		/// <summary>
		/// The True and False forms fire only on that state of the event; the plain form fires on
		/// both.
		/// </summary>
		OnClick,
		OnHover,
		OnPress,
		OnHoverTrue,
		OnHoverFalse,
		OnPressTrue,
		OnPressFalse,
		OnActivate,
		OnActivateTrue,
		OnActivateFalse,
		OnDoubleClick,
		OnSelect,
		OnSelectTrue,
		OnSelectFalse,
	}
}
