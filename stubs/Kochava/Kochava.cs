// Stand-in for KochavaUnity (Kochava analytics): events are recorded, nothing is sent (not Kochava's code).
using System.Collections.Generic;

namespace KochavaUnity
{
    public enum KochavaEventType
    {
        Purchase,
        LEVEL_COMPLETE
    }

    public class KochavaEvent
    {
        public KochavaEvent(KochavaEventType eventType)
        {
            this.eventType = eventType;
        }

        public KochavaEventType eventType;
        public string name;
        public string currency;
        public double price;
        public string contentId;
        public string contentType;
        public string level;
    }

    public static class Tracker
    {
        // host: the events the game sent, in order.
        public static readonly List<KochavaEvent> SentEvents = new List<KochavaEvent>();

        public static void SendEvent(KochavaEvent kochavaEvent)
        {
            SentEvents.Add(kochavaEvent);
        }
    }
}
