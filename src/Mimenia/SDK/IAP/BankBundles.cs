/*
 * Catalog of purchasable virtual goods held by a scene singleton, along with a purchase history
 * kept in PlayerPrefs under "byed" as SKUs separated by spaces. The static lookups read the list
 * of the last instance to run Awake. The history gives a purchase count and a sum of rounded
 * prices. The sum is cached until AddBuy records a new purchase.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Mimenia.SDK.IAP
{
	public class BankBundles : MonoBehaviour
	{

		private static BankBundles instance = null;

		public List<VirtualGood> savedList = new List<VirtualGood>();

		/// <summary>
		/// Null until some instance has run Awake.
		/// </summary>
		public static List<VirtualGood> list { get { return (instance == null) ? null : instance.savedList; } }

		private void Awake()
		{
			instance = this;
		}

		public static VirtualGood getBySKU(string pSKU)
		{
			// Matches on tag, whereas getByTag matches on _tag.
			return list.Find(obj => obj.tag.Equals(pSKU));
		}

        public static VirtualGood getByTag(string pTag)
        {
            return list.Find(obj => obj._tag.Equals(pTag));
        }

        public static string[] assets()
		{
            return AssetsList().ToArray();
		}

        public static List<string> AssetsList()
        {
            List<string> __result = new List<string>();
            foreach (VirtualGood _good in list)
            {
                __result.Add(_good.tag);
            }
            return __result;
        }

		public static int BuyCount
		{
			get
			{
				string __buyedstr = Buyed();
                if (string.IsNullOrEmpty(__buyedstr))
                    return 0;
				__buyedstr = __buyedstr.Trim().Replace(" ", ",");
				// Each SKU counts once, repeats included: "a b a" gives 3.
				return __buyedstr.Split(',').Length;
			}
		}

		public static string Buyed()
        {
            return (PlayerPrefs.HasKey("byed")) ? PlayerPrefs.GetString("byed") : string.Empty;
        }
        public static void AddBuy(string sku)
        {
            // Invalidates the cached sum so BuySum recomputes it with the new purchase.
            _buysum = -1;
            string __buyed;
            if (PlayerPrefs.HasKey("byed"))
            {
                __buyed = PlayerPrefs.GetString("byed") + " " + sku;
            }
            else
            {
                __buyed = sku;
            }
            PlayerPrefs.SetString("byed", __buyed);
        }

        /// <summary>
        /// -1 means the sum has not been computed since the last purchase.
        /// </summary>
        private static int _buysum = -1;
        public static int BuySum
        {
            get
            {
                if (_buysum < 0)
                {
                    _buysum = 0;
                    string __buyed = Buyed();
                    if (!string.IsNullOrEmpty(__buyed))
                    {
                        string[] __buyedarr = __buyed.Trim().Split(' ');
                        foreach (string sku in (__buyedarr))
                        {
                            VirtualGood info = getBySKU(sku);
                            if (info != null)
                                _buysum += Mathf.RoundToInt(info._price);
                        }
                    } 
                }
                return _buysum;
            }
        }

	}
}
