/*
 * Scrolls a texture offset on one of the renderer's materials by uvAnimationRate per second. Each
 * component wraps with % 1, which keeps the sign, so negative rates stay within (-1, 0].
 */
using UnityEngine;

public class ScrollingUVs : MonoBehaviour
{
    public int materialIndex = 0;
    public string textureName = "_MainTex";
    public Vector2 uvAnimationRate = new Vector2(1.0f, 0.0f);

    Vector2 uvOffset = Vector2.zero;

    void LateUpdate()
    {
        uvOffset += (uvAnimationRate * Time.deltaTime);
        uvOffset.x = uvOffset.x % 1.0f;
        uvOffset.y = uvOffset.y % 1.0f;
        if (renderer.enabled)
        {
            renderer.materials[materialIndex].SetTextureOffset(textureName, uvOffset);
        }
    }
}
