/*
 * Starts the ad SDK from an object set to INITIALIZE and, on Start, shows an interstitial about a
 * third of the time when the mode is INTERSTITIAL.
 */
using UnityEngine;

public class Ads : MonoBehaviour {

    public enum Mode { INITIALIZE, INTERSTITIAL, BANNER, VIDEO };

    public Mode mode;

    public Ads() { }

    private void Awake() {
        if (mode == Mode.INITIALIZE) {
            HeyzapAds.start(Constants.Ads.PUBLISHER_ID, HeyzapAds.FLAG_NO_OPTIONS);
            // Awake runs before Start, so the initializing object also gets the random
            // interstitial chance.
            this.mode = Mode.INTERSTITIAL;
        }
    }

    private void Start() {
        if (Random.Range(0.0f, 1.0f) < Constants.Ads.PROBABILITY && mode == Mode.INTERSTITIAL) {
            HZInterstitialAd.show("default");
        }
    }

}
