/*
 * Plays a blocking effect for a short time after each Blocked call. While the timer runs,
 * LateUpdate turns the turret yaw toward the blocked point and enables the base effect, the
 * current level's eye effect, audio and the renderer. When the timer runs out it switches them all
 * off once and goes idle. Each call resets the timer, so repeated blocks keep it running.
 */
using UnityEngine;

public class CardInhibitor : MonoBehaviour
{

    public GameObject BaseFX = null;

    [EnumArrayAttr(typeof(BuildingData.eBuildData))]
    public GameObject[] EyeFX;

    public GameObject TurretYaw = null;

    private bool UpdateGaze = false;
    private float GazeTimeRemaining = 0f;
    private Vector3 GazeLocation;

    protected BuildingUpgrade UpgradeComponent;

    public float GazeDuration = 0.5f;

    /// <summary>
    /// Level 0 when no upgrade component is set.
    /// </summary>
    public int Level
    {
        get
        {
            if (UpgradeComponent != null)
            {
                return UpgradeComponent.CurrentLevel;
            }
            return 0;
        }
    }

    private void InitUpgradeComponent(BuildingUpgrade NewUpgrade)
    {
        UpgradeComponent = NewUpgrade;
    }

    public void Blocked(Vector3 lookPos)
    {
        GazeTimeRemaining = GazeDuration;
        GazeLocation = lookPos;
        UpdateGaze = true;
    }

    void LateUpdate()
    {
        if (!UpdateGaze)
        {
            return;
        }

        // Cleanup runs on the first frame after expiry, so with GazeDuration 0.5 the effect lasts
        // about half a second plus one frame.
        if (GazeTimeRemaining <= 0f)
        {
            if (BaseFX != null) BaseFX.SetActive(false);
            foreach (GameObject obj in EyeFX)
            {
                if (obj != null) obj.SetActive(false);
            }
            audio.Stop();

            SetRendererEnabled(false);
            UpdateGaze = false;
            return;
        }

        GazeTimeRemaining -= Time.deltaTime;

        if (TurretYaw != null)
        {
            // Using the turret's own height keeps LookAt to a turn around the vertical axis.
            Vector3 yawAt = new Vector3(GazeLocation.x, TurretYaw.transform.position.y, GazeLocation.z);
            TurretYaw.transform.LookAt(yawAt, Vector3.up);
        }

        int level = Level;

        if (BaseFX != null) BaseFX.SetActive(true);
        // Levels without an eye effect entry show only the base effect.
        if (EyeFX.Length > level && EyeFX[level] != null) EyeFX[level].SetActive(true);
        if (!audio.isPlaying)
        {
            audio.Play();
        }
        
        SetRendererEnabled(true);
    }

    void SetRendererEnabled(bool bEnable)
    {
        if (renderer != null)
        {
            renderer.enabled = bEnable;
        }
        else
        {
            Renderer childRenderer = GetComponentInChildren<Renderer>();
            if (childRenderer != null)
            {
                childRenderer.enabled = bEnable;
            }
        }
    }
}
