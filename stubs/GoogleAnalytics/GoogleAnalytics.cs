// Stand-in for GoogleAnalytics (the analytics component the game logs screens and events to): records and sends nothing.
using UnityEngine;

public class GoogleAnalytics : MonoBehaviour
{
    public string appVersion { get; set; }

    public void LogScreen(string title) { }

    public void LogEvent(string name, string param) { }

    public void LogEventValue(string name, int value) { }
}
