/// <summary>
/// The game's player.
/// </summary>
public class Player
{
    static Player _api;

    public static Player Api
    {
        get
        {
            // Made on first read and shared after, so every caller sees the same player and its
            // flags.
            if (_api == null) _api = new Player();
            return _api;
        }
    }

    public bool isBuyingRemoveAds;
    public bool adsRemoved;

    public void OnBuyRemoveAds()
    {
        isBuyingRemoveAds = true;
    }

    public void OnBuyRemoveAdsResult(bool success)
    {
        isBuyingRemoveAds = false;
        // A failed purchase only clears the buying flag; a success also sets adsRemoved and tells
        // the PlayerT<Player>.onChange handler, when one is set.
        if (!success) return;

        adsRemoved = true;
        if (PlayerT<Player>.onChange != null) PlayerT<Player>.onChange(this);
    }
}
