// Stand-in for the ad service: there is no ad network here. No interstitial is shown; a rewarded ad is
// always ready, plays to its end at once and grants the reward, the revive.
using UnityEngine;

public class AdManager : MonoBehaviour
{
    public static AdManager current;

    void Awake()
    {
        current = this;
    }

    public void showAd()
    {
    }

    public bool isIncentivizedAvailable()
    {
        return true;
    }

    public void ShowIncentivizedAdForContinue()
    {
        GameManager.instance.revive();
    }
}
