/*
 * Checks that the remove-ads click does nothing until BRAVOLIA_IAP reports payment, then sets
 * Player.Api.adsRemoved, raises PlayerT<Player>.onChange with that player and hides the button for
 * good.
 */
using DORNETRO_Utils;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BuyRemoveAdsTests
{
    [Fact]
    public void Button_staysWhileUnpaid_andOncePaidHidesAndTellsPlayer()
    {
        var go = new GameObject("RemoveAds");
        var button = go.AddComponent<Button>();
        button.onClick.AddListener(go.AddComponent<BuyRemoveAds>().OnClick_RemoveAds);
        Player changed = null;
        PlayerT<Player>.onChange += p => changed = p;

        button.onClick.Invoke();
        // Two frames let any work the unpaid click started finish before checking it changed
        // nothing.
        Scene.Frames(2);
        Assert.True(go.activeSelf);
        Assert.False(Player.Api.adsRemoved);
        Assert.Null(changed);

        BRAVOLIA_IAP.Api.SetPaid(true);
        button.onClick.Invoke();
        Assert.True(Player.Api.adsRemoved);
        Assert.Same(Player.Api, changed);
        Assert.False(go.activeSelf);

        go.SetActive(true);
        Assert.False(go.activeSelf);
    }
}
