// Stand-in for the Helpshift support SDK (Helpshiftandroid.Support): no support desk, no conversation window.
using System.Collections.Generic;

namespace Helpshiftandroid
{
    public class Support
    {
        public void install(string apiKey, string domainName, string appId)
        {
        }

        public void setUserIdentifier(string userIdentifier)
        {
        }

        public void showConversation(Dictionary<string, object> configMap)
        {
        }
    }
}
