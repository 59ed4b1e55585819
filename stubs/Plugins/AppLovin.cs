// Stand-in of the AppLovin plug-in, written from the game's calls: nothing is ever preloaded, so
// the game falls back to Unity Ads.
public static class AppLovin
{
    public static void InitializeSdk() { }
    public static void SetUnityAdListener(string gameObjectName) { }
    public static void PreloadInterstitial() { }
    public static void LoadRewardedInterstitial() { }
    public static bool HasPreloadedInterstitial() => false;
    public static void ShowInterstitial() { }
    public static bool IsIncentInterstitialReady() => false;
    public static void ShowRewardedInterstitial() { }
}
