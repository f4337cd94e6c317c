/*
 * Contract for a client with a login event, a login status check and a request method.
 */
namespace Twitter
{
    public interface ITwitterWrapper
    {
        event TwitterWrapperDelegates.LoginDelegate OnLogin;

        /// <summary>
        /// Returns an IEnumerator, so a MonoBehaviour can run it as a coroutine.
        /// </summary>
        System.Collections.IEnumerator TwitterLogin();

        bool IsLoggedIn{ get; }

        void PerformRequest(UnityEngine.MonoBehaviour requester, string methodType, string path, System.Collections.Generic.IList<string> paramNames, System.Collections.Generic.IList<string> paramValues);
    }
}
