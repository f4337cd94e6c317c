// Stand-in for Prime31's Google Play Game Services plugin (PlayGameServices, GPGManager): never signed in.
using System;
using Prime31;

/// <summary>
/// No Google Play account is available: every sign-in attempt fails through
/// GPGManager.authenticationFailedEvent a frame later, and achievement calls have no one to report to.
/// </summary>
public static class PlayGameServices
{
    public static void attemptSilentAuthentication()
    {
        AbstractManager.Post(delegate { GPGManager.RaiseAuthenticationFailed("Silent sign-in failed: no Google Play account"); });
    }

    public static void authenticate()
    {
        AbstractManager.Post(delegate { GPGManager.RaiseAuthenticationFailed("Sign-in failed: no Google Play account"); });
    }

    // Not signed in, so there is nothing to sign out of.
    public static void signOut()
    {
    }

    public static bool isSignedIn()
    {
        return false;
    }

    public static void unlockAchievement(string achievementId, bool showsCompletionNotification)
    {
    }

    public static void showAchievements()
    {
    }
}

public class GPGManager : AbstractManager
{
    public static event Action<string> authenticationSucceededEvent;
    public static event Action<string> authenticationFailedEvent;
    public static event Action userSignedOutEvent;

    internal static void RaiseAuthenticationFailed(string error)
    {
        if (authenticationFailedEvent != null)
            authenticationFailedEvent(error);
    }
}
