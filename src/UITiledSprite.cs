using UnityEngine;

/// <summary>
/// 2D UI Tiled Sprite script.
/// </summary>
[ExecuteInEditMode]
public class UITiledSprite : UISlicedSprite
{
	/// <summary>
	/// Reuses all sliced-sprite behaviour and only reports Tiled as its type.
	/// </summary>
	public override Type type { get { return Type.Tiled; } }
}
