// Stand-in for the ad SDK: it records that it was started, with which publisher id, and each
// interstitial asked for. Nothing is shown or sent.
using System.Collections.Generic;

public static class HeyzapAds
{
    public const int FLAG_NO_OPTIONS = 0;

    public static string publisher_id;

    public static void start(string publisherId, int options) => publisher_id = publisherId;
}

public static class HZInterstitialAd
{
    public static List<string> shown = new List<string>();

    public static void show(string tag) => shown.Add(tag);
}
