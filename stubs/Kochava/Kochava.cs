// Stand-in for KochavaUnity (Kochava analytics): events are dropped, nothing is sent (not Kochava's code).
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
        }

        public string name;
        public string currency;
        public double price;
        public string contentId;
        public string contentType;
        public string level;
    }

    public static class Tracker
    {
        public static void SendEvent(KochavaEvent kochavaEvent)
        {
        }
    }
}
