// Stand-in for AppLovin (ads SDK): initializing does nothing (not AppLovin's code).
public static class AppLovin
{
    public static void InitializeSdk()
    {
    }
}
