/*
 * Shows the remove-ads button only while the purchase is not owned. On enable it waits for the
 * purchase API to report ready before checking, and it checks again after each purchase attempt.
 */
using UnityEngine;
using UnityEngine.UI;
using DORNETRO_Utils;

public class BuyRemoveAds : MonoBehaviour 
{
    void OnEnable()
    {
        gc.Async.Wait(() => BRAVOLIA_IAP.Api.isReady, Refresh);
    }

    public void OnClick_RemoveAds()
    {
        Player.Api.OnBuyRemoveAds();

        BRAVOLIA_IAP.Buy((success) =>
        {
            Player.Api.OnBuyRemoveAdsResult(success);
            Refresh();
        });
    }

    void Refresh()
    {
        bool isBought = BRAVOLIA_IAP.Api.IsBought();

        gameObject.SetActive(!isBought);
    }
}
