// Stand-in for Unity Standard Assets' PostEffectsBase (image-effect base class): a headless player has no image effects.
using UnityEngine;

/// <summary>
/// Without a graphics device image effects are unsupported, as on hardware that lacks them: the
/// support check turns the effect off and no material is created.
/// </summary>
public class PostEffectsBase : MonoBehaviour
{
    protected bool isSupported = true;

    public virtual bool CheckResources()
    {
        Debug.LogWarning("CheckResources () for " + ToString() + " should be overwritten.");
        return isSupported;
    }

    protected bool CheckSupport(bool needDepth)
    {
        isSupported = true;
        NotSupported();
        return false;
    }

    protected Material CheckShaderAndCreateMaterial(Shader s, Material m2Create)
    {
        if (s == null)
        {
            Debug.Log("Missing shader in " + ToString());
            enabled = false;
            return null;
        }
        NotSupported();
        Debug.Log("The shader " + s.ToString() + " on effect " + ToString() + " is not supported on this platform!");
        return null;
    }

    protected void ReportAutoDisable()
    {
        Debug.LogWarning("The image effect " + ToString() + " has been disabled as it's not supported on the current platform.");
    }

    void NotSupported()
    {
        enabled = false;
        isSupported = false;
    }
}
