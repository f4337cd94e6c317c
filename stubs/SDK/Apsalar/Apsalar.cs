// Stand-in for the Apsalar analytics SDK (Apsalar): events are not sent anywhere.
using System.Collections.Generic;

public static class Apsalar
{
    public static void SendEvent(Dictionary<string, object> args, string eventName)
    {
    }
}
