/*
 * Watches for idleness. Each LateUpdate pushes an expiry time forward on touches or the static
 * Interaction flag. When that time passes with a session open, or bForceIdle is set, it stops
 * session extension and runs one recovery coroutine that rearms the timer. bForceIdle is set by a
 * stream conflict error or by a failed session check after the app resumes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PriteRen;
using UnityEngine;

public class IdleMonitor : MonoBehaviour
{
    public static bool bForceIdle = false;
    public int MaxIdleSeconds;
    DateTime ExpireTime;
    /// <summary>
    /// Stays true while recovery runs, so only one idle coroutine is started at a time.
    /// </summary>
    bool expired = false;
    public static bool Interaction = false;
    public static bool IsIdling = false;

    bool bWasPaused = false;

    void Start()
    {
        ExpireTime = UberNet.UtcNow.AddSeconds(MaxIdleSeconds);
        if(UberNet.OfflineMode)
        {
            this.enabled = false;
        }

        UberNet.newxmpp.OnStreamError += HandleOnStreamError;
    }

    void HandleOnStreamError(PriteRen.XMLElement response)
    {
        if (response.FindFirstChild("conflict") != null)
        {
            bForceIdle = true;
        }
    }

	// If moving this to Update(), must update uses of UberNet.UtcNow for server clock offset

    void LateUpdate()
    {
        if (MaxIdleSeconds > 0)
        {
            if (!expired)
            {
                if (Interaction || UICamera.touchCount > 0)
                {
                    OnUserInteraction();
                }

                if (bForceIdle || UberNet.HasSession)
                {
                    if (UberNet.UtcNow > ExpireTime || bForceIdle)
                    {
                        // Start Idle Coroutine
                        if (!expired)
                        {
                            // Prevent session re-ups

                            UberNet.CancelExtendSession = true;
                            expired = true;
                            StartCoroutine(IdleCoroutine());
                        }
                    }
                }
            }
        }
    }

    System.Collections.IEnumerator IdleCoroutine()
    {
        IsIdling = true;

        // bWasPaused is true only during the LateUpdate call made from OnApplicationPause. The
        // coroutine runs synchronously up to its first yield, so a timeout found on resume skips
        // the dialog.
        if(bWasPaused == false)
        {
            // Start Modal Dialog
            yield return StartCoroutine(PanelConfirmDialog.OpenLocalized("DialogIdleTimeout"));
            UberNet.PutEventExternal("Idle.Resume");
        }
        else
        {
            UberNet.PutEventExternal("Idle.AutoResume");
        }

        // If no session
        // Start Recovering from idle

        PanelSessionWait.Open();

        // The flag is copied and cleared before recovery, so a force request made during the wait
        // is kept for the next cycle.
        bool bForceRecover = bForceIdle;
        bForceIdle = false;

        yield return StartCoroutine(UberNet.RecoverFromIdle(bForceRecover));

        if (UberNet.HasSession) // An exception was not produced while trying to recover
        {
            PanelSessionWait.Close();
        }

        ExpireTime = UberNet.UtcNow.AddSeconds(MaxIdleSeconds);
        expired = false;
    } // End of method IdleCoroutine

    void OnApplicationPause(bool paused)
    {
        if(!paused && UberNet.HasSession)
        {
            bWasPaused = true;
            // Runs the idle check at once on resume, while bWasPaused marks the cause.
            LateUpdate();
            if (!expired)
            {
                StartCoroutine(VerifySession());
            }
            bWasPaused = false;
        }
    }

    IEnumerator VerifySession()
    {
        UberNet.BoolWrapper hasSession = new UberNet.BoolWrapper();
        yield return StartCoroutine(UberNet.ExtendSession(hasSession));

        // A failed extension forces idle on the next LateUpdate, unless recovery is already under
        // way.
        if (!hasSession.val)
        {
            if (!expired)
            {
                bForceIdle = true;
            }
        }
    }

    void OnUserInteraction()
    {
        Interaction = false;
        ExpireTime = UberNet.UtcNow.AddSeconds(MaxIdleSeconds);
    }
}
