/*
 * Serializable offer entry: it resolves its own bundle and a base bundle from BankBundles by tag,
 * and derives a rounded discount percentage from the two prices.
 */
using UnityEngine;

namespace Mimenia.SDK.IAP
{
    [System.Serializable]
    public class OfferType
    {
        public string _tag;
        public string _baseTag;
        public int LevelStart;
        public bool CheckPays;
        public int minPays;
        public int maxPays;
        public int offerTime = 3600;
        public long Cooldown=12 * 60 * 60;
        public VirtualGood myGood { get { return BankBundles.getByTag(_tag); } }
        public VirtualGood baseGood { get { return BankBundles.getByTag(_baseTag); } }

        /// <summary>
        /// Both bundles are looked up again on every read of this property, as the two properties
        /// above do on each access.
        /// </summary>
        public int sale { get { return Mathf.RoundToInt(100 - myGood._price / baseGood._price * 100); } }
    }
}
