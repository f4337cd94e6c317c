/*
 * Keeps a shadow mesh under a set of tracker transforms and shrinks and fades it as they rise.
 * Each LateUpdate it can move the shadow to the trackers' average position at ShadowFloorHeight
 * and turn it to the first tracker's yaw. This works either in world space or relative to its own
 * parent through GetMatrixRelativeTo. The lowest tracker's height then sets the scale and an
 * _Alpha value sent through a material property block. Below the floor only the alpha fades, and
 * the scale goes back to full.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]

public class ShadowManager : MonoBehaviour
{
    public Transform[] LocationTrackers;
    /// <summary>
    /// These act as switches, not indexes: any allowed value turns tracking on, and the first
    /// tracker always supplies the yaw.
    /// </summary>
    public int TrackPosition = -1;
    public int TrackRotation = -1;

    public bool ShadowInWorldSpace = true;
    public float ShadowFloorHeight = 0.15f;

    public float TrackedHeightMin = 0f;
    public float TrackedHeightMax = 5f;

    [Range(0.0f, 1.0f)]
    public float MinAlpha = 0.0f;

    [Range(0.0f, 1.0f)]
    public float MinScale = 0.75f;

    /// <summary>
    /// Starts at 0, so a fraction of 0 on the first frame writes nothing and the initial scale and
    /// material alpha stay.
    /// </summary>
    float lastFrac = 0f;
    Vector3 storedScale;
    MeshRenderer meshRenderer;

    /// <summary>
    /// One block is reused for every change, so _Alpha is set per renderer without touching the
    /// shared material.
    /// </summary>
    MaterialPropertyBlock shadowAlphaBlock;
    int alphaID;

    // returns true if a valid matrix was found
    private bool GetMatrixRelativeTo(Transform parent, Transform input, out Matrix4x4 outMat)
    {
        outMat = Matrix4x4.identity;
        if (parent == null || input == null || input.parent == null)
        {
            return false;
        }

        // Multiplies local TRS matrices up the chain, with the parent side on the left; e.g. input
        // under A under parent gives A times input. The matrix of parent itself is never included.
        Matrix4x4 workingMat = Matrix4x4.TRS(input.localPosition, input.localRotation, input.localScale);
        Transform curTrans = input.parent;
        outMat = workingMat;

        // The walk stops at parent or at a root. Reaching a root other than parent returns false,
        // and the caller then skips that tracker.
        while (curTrans.parent != null && curTrans != parent)
        {
            workingMat.SetTRS(curTrans.localPosition, curTrans.localRotation, curTrans.localScale);
            outMat = workingMat * outMat;
            curTrans = curTrans.parent;
        }

        return (curTrans == parent);
    }

    void Start()
    {
        meshRenderer = GetComponent<MeshRenderer>();
        // Scale at Start is the full-size baseline that all later scaling multiplies.
        storedScale = transform.localScale;
        shadowAlphaBlock = new MaterialPropertyBlock();
        alphaID = Shader.PropertyToID("_Alpha");
    }

    void LateUpdate()
    {
        if (LocationTrackers.Length == 0) { return; }

        // Starts at +infinity so Min picks the lowest tracker. If nothing lowers it, as in local
        // mode with no valid matrices, the fraction clamps to 1, giving MinScale and MinAlpha.
        float trackerFloor = System.Single.PositiveInfinity;

        if (TrackPosition >= 0 && TrackPosition < LocationTrackers.Length)
        {
            if (ShadowInWorldSpace)
            {
                Vector3 trackingPosition = new Vector3(0f, 0f, 0f);

                for (int i = 0; i < LocationTrackers.Length; i++)
                {
                    trackingPosition += LocationTrackers[i].position;
                }
                trackingPosition /= (float)LocationTrackers.Length;

                trackingPosition.y = ShadowFloorHeight;
                transform.position = trackingPosition;
            }
            else
            {
                Vector3 trackingPosition = new Vector3(0f, 0f, 0f);
                int numTrackers = 0;
                for (int i = 0; i < LocationTrackers.Length; i++)
                {
                    Matrix4x4 trackArea = Matrix4x4.identity;
                    bool validMatrix = GetMatrixRelativeTo(transform.parent, LocationTrackers[i], out trackArea);
                    if (validMatrix == true)
                    {
                        if (i == 0 && TrackRotation >= 0)
                        {
                            // Columns 2 and 1 are the tracker's forward and up axes in the
                            // parent's space; only the yaw of their rotation is kept.
                            Vector3 relativeForward = trackArea.GetColumn(2);
                            Vector3 relativeUp = trackArea.GetColumn(1);
                            Quaternion relativeRot = Quaternion.LookRotation(relativeForward, relativeUp);
                            Vector3 eulerLocalAngles = relativeRot.eulerAngles;
                            eulerLocalAngles.x = 0;
                            eulerLocalAngles.z = 0;
                            transform.localEulerAngles = eulerLocalAngles;
                        }

                        // Column 3 holds the translation, which is the tracker's position in the
                        // parent's space.
                        Vector3 relativePos = trackArea.GetColumn(3);
                        trackerFloor = Mathf.Min(trackerFloor, relativePos.y);
                        trackingPosition += relativePos;
                        numTrackers++;
                    }
                }

                // If no matrix was valid, the shadow lands at (0, ShadowFloorHeight, 0) in local
                // space.
                if (numTrackers > 0)
                {
                    trackingPosition /= (float)numTrackers;
                }

                trackingPosition.y = ShadowFloorHeight;
                transform.localPosition = trackingPosition;
            }
        }

        if (ShadowInWorldSpace)
        {
            if (TrackRotation >= 0 && TrackRotation < LocationTrackers.Length)
            {
                Vector3 eulerAngles = LocationTrackers[0].eulerAngles;
                eulerAngles.x = 0;
                eulerAngles.z = 0;
                transform.rotation = Quaternion.Euler(eulerAngles);
            }

            // store the lowest floor of the trackers
            for (int i = 0; i < LocationTrackers.Length; i++)
            {
                trackerFloor = Mathf.Min(trackerFloor, LocationTrackers[i].position.y);
            }

            // World-mode heights are measured from the shadow floor; local mode uses the raw
            // relative y.
            trackerFloor -= ShadowFloorHeight;
        }

        // A tracker below the floor fades alpha by its depth, capped at 1 unit, and the scale goes
        // back to full. E.g. 0.4 below the floor gives alpha Lerp(1, MinAlpha, 0.4).
        if (trackerFloor < 0)
        {
            trackerFloor = -trackerFloor;
            float falloffFrac = Mathf.Clamp01(trackerFloor / (1f));
            // Scale and alpha are rewritten only when the fraction differs from the last frame's.
            if (lastFrac != falloffFrac)
            {
                transform.localScale = storedScale;
                if (shadowAlphaBlock != null)
                {
                    float alpha = Mathf.Lerp(1.0f, MinAlpha, falloffFrac);
                    shadowAlphaBlock.Clear();
                    shadowAlphaBlock.AddFloat(alphaID, alpha);
                    meshRenderer.SetPropertyBlock(shadowAlphaBlock);
                }
            }
            lastFrac = falloffFrac;
            return;
        }

        // E.g. a range of 0 to 5 and a height of 2 give frac 0.4. The scale is then baseline times
        // Lerp(1, 0.75, 0.4) = 0.9, and the alpha is Lerp(1, MinAlpha, 0.4).
        float frac = Mathf.Clamp01((trackerFloor - TrackedHeightMin) / (TrackedHeightMax - TrackedHeightMin));
        if (lastFrac != frac)
        {
            transform.localScale = storedScale * Mathf.Lerp(1.0f, MinScale, frac);
            if (shadowAlphaBlock != null)
            {
                float alpha = Mathf.Lerp(1.0f, MinAlpha, frac);
                shadowAlphaBlock.Clear();
                shadowAlphaBlock.AddFloat(alphaID, alpha);
                meshRenderer.SetPropertyBlock(shadowAlphaBlock);
            }
        }
        lastFrac = frac;
    }
}
