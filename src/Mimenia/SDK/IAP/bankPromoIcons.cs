namespace Mimenia.SDK.IAP
{
    /// <summary>
    /// Sticker shown on a bank pack; the values index UIBank's badges, so they run from 0 without
    /// gaps.
    /// </summary>
    public enum bankPromoIcons
    {
        NONE,
        BEST,
        HIT,
        HOT,
        NEW,
    }
}
