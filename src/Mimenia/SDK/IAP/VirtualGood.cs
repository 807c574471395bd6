/*
 * Serializable description of one bank offer: base price, item id, an amount expression evaluated
 * at the player's level, a page and a promo sticker. The store price and currency set by the
 * purchasing wrapper after initialization replace the configured defaults.
 */
using System;
using Mimenia.SDK.Config;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.UI;

namespace Mimenia.SDK.IAP
{
    [Serializable]
    public class VirtualGood
    {
        public float _price;
        private string loadedPrice = string.Empty;
        private string _currency = String.Empty;
        [NonSerialized] public bool canPurchase = true;
        public string _tag;
        [Id(typeof(ItemDatabase))] public int id;
        public Expression amountExpression = new Expression("1");
        public string page;

        public bankPromoIcons showBanner;

        /// <summary>
        /// Until a store price is set, the getter formats _price with currency, so 4.99 with no
        /// currency gives "4.99 $". A set value replaces that text entirely.
        /// </summary>
        public string price
        {
            get
            {
                if (string.IsNullOrEmpty(loadedPrice))
                {
                    return string.Format("{0} {1}", _price, currency);
                }
                else return loadedPrice;
            }

            set
            {
                loadedPrice = value;
            }

        }

        /// <summary>
        /// Falls back to "$" while no currency code has been loaded.
        /// </summary>
        public string currency
        {
            get { return string.IsNullOrEmpty(_currency) ? "$" : _currency; }
            set { _currency = value; }
        }

        /// <summary>
        /// The expression receives the player's level as L and its result is truncated to int, so
        /// the default expression "1" gives 1 at any level.
        /// </summary>
        public int amount
        {
            get
            {
                return (int) amountExpression.Evaluate(new Expression.Arg("L", Player.Current.level));
            }
        }

        /// <summary>
        /// The current bundle identifier is appended after a dot.
        /// </summary>
        public string tag
        {
            get { return _tag + "." + Config.CurrentBundle.identifier; }
        }

        /// <summary>
        /// Returns the sticker sprite name for the promo type and an empty string for any other
        /// value.
        /// </summary>
        public string icon
        {
            get
            {
                switch (this.showBanner)
                {
                    case bankPromoIcons.BEST:
                        return "stiker_best";
                    case bankPromoIcons.HIT:
                        return "stiker_hit";
                    case bankPromoIcons.HOT:
                        return "stiker_hot";
                    case bankPromoIcons.NEW:
                        return "stiker_new";
                    default:
                        return string.Empty;
                        
                }
            }
        }
    }
}
