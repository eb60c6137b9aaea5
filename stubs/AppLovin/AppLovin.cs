// Stand-in for the AppLovin SDK's AppLovin class: tracked events are accepted and go nowhere (no attribution service here).
using System.Collections.Generic;

public static class AppLovin
{
    public static void TrackEvent(string eventName, IDictionary<string, string> parameters) { }
}
