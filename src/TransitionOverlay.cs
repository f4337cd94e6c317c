/*
 * An image effect that draws the camera image through an overlay material, picking the shader pass
 * by Mode. Intensity, the overlay texture and the mask are passed in as shader properties. When
 * CheckResources reports no support, the image is copied through unchanged.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
[AddComponentMenu("Image Effects/Transition Overlay")]
public class TransitionOverlay : PostEffectsBase
{
    public enum TransitionMode : int
    {
        /// <summary>
        /// These values serve as shader pass indices, since Mode is cast to the pass number in
        /// Blit.
        /// </summary>
        GrowWipe = 0,
        AlphaBlend = 1,
    }

    public TransitionMode Mode = TransitionMode.AlphaBlend;
    public float intensity = 1.0f;

    public Texture2D texture = null;
    public Texture2D mask = null;

    public Shader overlayShader = null;

    Material overlayMaterial = null;

    public override bool CheckResources()
    {
        CheckSupport(false);

        overlayMaterial = CheckShaderAndCreateMaterial(overlayShader, overlayMaterial);

        if (!isSupported)
        {
            ReportAutoDisable();
        }
        return isSupported;
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        // Resources are checked every frame, and a plain copy keeps the camera image visible when
        // the effect can't run.
        if (CheckResources() == false)
        {
            Graphics.Blit(source, destination);
            return;
        }

        overlayMaterial.SetFloat("_Intensity", intensity);
        overlayMaterial.SetTexture("_Overlay", texture);
        overlayMaterial.SetTexture("_Mask", mask);

        Graphics.Blit(source, destination, overlayMaterial, (int)Mode);
    }
}
