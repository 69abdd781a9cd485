// Stand-in for OneSignalPush.MiniJSON: hands JSON writing on to Newtonsoft.Json (not OneSignal's code).
using Newtonsoft.Json;

namespace OneSignalPush.MiniJSON
{
    public static class Json
    {
        public static string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }
    }
}
