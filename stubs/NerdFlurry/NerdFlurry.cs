// Stand-in for NerdFlurry (Flurry analytics): sessions and events go nowhere (not Flurry's code).
using System.Collections.Generic;

public class NerdFlurry
{
    private static readonly NerdFlurry instance = new NerdFlurry();

    public static NerdFlurry Instance
    {
        get { return instance; }
    }

    public void StartSession(string apiKey)
    {
    }

    public void EndSession()
    {
    }

    public void LogEvent(string eventName, bool timed = false)
    {
    }

    public void LogEvent(string eventName, Dictionary<string, string> parameters, bool timed = false)
    {
    }

    public void EndTimedEvent(string eventName)
    {
    }
}
