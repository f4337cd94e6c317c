// Stand-in for Prime31's Facebook plugin (FacebookAndroid, FacebookManager, Facebook, P31Error, HTTPVerb): never signed in.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
    public class P31Error
    {
        public string message;

        public P31Error(string message)
        {
            this.message = message;
        }
    }

    public enum HTTPVerb
    {
        GET
    }

    public enum FacebookSessionDefaultAudience
    {
        Friends
    }

    /// <summary>
    /// There is no Facebook session on this device: logins, reauthorisations and graph requests fail
    /// through the FacebookManager events, a frame after the call.
    /// </summary>
    public static class FacebookAndroid
    {
        const string NoSession = "No Facebook session: Facebook is not available here";

        public static void init(bool printDebugInfo)
        {
        }

        public static void loginWithReadPermissions(string[] permissions)
        {
            AbstractManager.Post(delegate { FacebookManager.RaiseLoginFailed(new P31Error(NoSession)); });
        }

        public static void logout()
        {
        }

        public static bool isSessionValid()
        {
            return false;
        }

        public static string getAccessToken()
        {
            return string.Empty;
        }

        public static List<object> getSessionPermissions()
        {
            return new List<object>();
        }

        public static void graphRequest(string graphPath, string httpMethod, Dictionary<string, string> parameters)
        {
            AbstractManager.Post(delegate { FacebookManager.RaiseGraphRequestFailed(new P31Error(NoSession)); });
        }

        public static void reauthorizeWithPublishPermissions(string[] permissions, FacebookSessionDefaultAudience defaultAudience)
        {
            AbstractManager.Post(delegate { FacebookManager.RaiseReauthorizationFailed(new P31Error(NoSession)); });
        }

        // The dialog needs a session; with none nothing is shown.
        public static void showDialog(string dialogType, Dictionary<string, string> options)
        {
        }
    }

    public class FacebookManager : AbstractManager
    {
        public static event Action sessionOpenedEvent;
        public static event Action<P31Error> loginFailedEvent;
        public static event Action<object> graphRequestCompletedEvent;
        public static event Action<P31Error> graphRequestFailedEvent;
        public static event Action<P31Error> reauthorizationFailedEvent;
        public static event Action reauthorizationSucceededEvent;

        internal static void RaiseLoginFailed(P31Error error)
        {
            if (loginFailedEvent != null)
                loginFailedEvent(error);
        }

        internal static void RaiseGraphRequestFailed(P31Error error)
        {
            if (graphRequestFailedEvent != null)
                graphRequestFailedEvent(error);
        }

        internal static void RaiseReauthorizationFailed(P31Error error)
        {
            if (reauthorizationFailedEvent != null)
                reauthorizationFailedEvent(error);
        }
    }

    /// <summary>
    /// The graph API client: with no access token every request answers with an error and no result,
    /// and a profile picture comes back as null (the picture server is not reachable from here).
    /// </summary>
    public class Facebook
    {
        private static Facebook _instance;

        public static Facebook instance
        {
            get
            {
                if (_instance == null)
                    _instance = new Facebook();
                return _instance;
            }
        }

        public void graphRequest(string path, HTTPVerb verb, Action<string, object> completionHandler)
        {
            AbstractManager.Post(delegate
            {
                if (completionHandler != null)
                    completionHandler("No Facebook access token for " + verb + " " + path, null);
            });
        }

        public void getFriends(Action<string, object> completionHandler)
        {
            graphRequest("me/friends", HTTPVerb.GET, completionHandler);
        }

        public void fetchProfileImageForUserId(string userId, Action<Texture2D> completionHandler)
        {
            AbstractManager.Post(delegate
            {
                if (completionHandler != null)
                    completionHandler(null);
            });
        }
    }
}
