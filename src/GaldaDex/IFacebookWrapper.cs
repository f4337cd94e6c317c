/*
 * Declares the Facebook operations the game relies on: coroutine-based login and logout, session
 * state and access token, Open Graph posts, profile image fetches, the friend list, native dialogs
 * and fields of the user's own profile.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static UberNet;

namespace GaldaDex {
    public interface IFacebookWrapper {
        event FacebookWrapperDelegates.LoginDelegate OnLogin;
        IEnumerator FacebookLogin();
        IEnumerator FacebookLogout();
        bool IsLoggedIn { get; }
        string AccessToken { get; }

        bool MeRequestComplete { get; }

        void PostOpenGraph(MonoBehaviour requester, string action, string type, IList<string> paramNames, IList<string> paramValues, bool me = true);
        void GetProfileImage(string userId, FacebookWrapperDelegates.ImageDelegate callback);

        /// <summary>
        /// Runs as a coroutine on the supplied host, since an interface cannot start coroutines
        /// itself.
        /// </summary>
        IEnumerator RequestFriendList(MonoBehaviour coroutineHost);

        List<FriendData> GetFriendList();

        void OpenFacebookUI(string type, Dictionary<string, string> parms);

        object GetMeInfo(string field);
    }
}
