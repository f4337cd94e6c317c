// Stand-in for Unity's engine (UnityEngine): Social API (Game Center), with a local user that never signs in.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        void Authenticate(Action<bool> callback);
        void LoadFriends(Action<bool> callback);
        IUserProfile[] friends { get; }
        bool authenticated { get; }
    }
}

namespace UnityEngine.Assertions
{
    // Placeholder: scripts import the namespace but use nothing from it.
    public static class Assert
    {
    }
}

namespace UnityEngine
{
    public static class Social
    {
        static readonly ILocalUser user = new LocalUser();

        public static ILocalUser localUser
        {
            get { return user; }
        }

        // Without a signed-in user no achievement can be reported.
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if (callback != null)
                callback(false);
        }

        sealed class LocalUser : ILocalUser
        {
            public string userName
            {
                get { return string.Empty; }
            }

            public string id
            {
                get { return "0"; }
            }

            public bool authenticated
            {
                get { return false; }
            }

            public IUserProfile[] friends
            {
                get { return new IUserProfile[0]; }
            }

            // There is no Game Center to sign in to.
            public void Authenticate(Action<bool> callback)
            {
                if (callback != null)
                    callback(false);
            }

            public void LoadFriends(Action<bool> callback)
            {
                if (callback != null)
                    callback(false);
            }
        }
    }
}
