/*
 * Sells bundles through Facebook canvas payments. Start registers this object as the active
 * wrapper, and Buy opens the payment dialog for the product id. HandleResult grants the product
 * and then consumes the purchase token with a Graph API POST.
 */
using Facebook.Unity;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;

using UnityEngine;

namespace Mimenia.SDK.IAP
{
    public class IAPFBWrapper : IAPWrapper
    {
        // Use this for initialization
        void Start()
        {
            Instance = this;
        }

        public override void Buy(string pBundle)
        {
            string purchaseID = AccessToken.CurrentAccessToken.UserId + ":" + pBundle + ":" + Time.time;
            FB.Canvas.PayWithProductId(pBundle, "purchaseiap", null, null, HandleResult);
        }

        /// <summary>
        /// A null result or an error only logs. On success, the product_id and purchase_token keys
        /// must be present, or the dictionary lookup throws; the grant happens before the consume
        /// request is sent.
        /// </summary>
        private void HandleResult(IResult result)
        {
            if (result == null)
            {
                Debug.Log("Null Response");
                return;
            }

            if (!string.IsNullOrEmpty(result.Error))
            {
                Debug.LogError("FB result : " + result.Error);
            }
            else
            {
                string sku = result.ResultDictionary["product_id"].ToString();
                string orderId = result.ResultDictionary["purchase_token"].ToString();

                PlayerItems.purchase(sku);

                string graphPath = string.Format("/{0}/consume?access_token={1}", orderId,
                    AccessToken.CurrentAccessToken.TokenString);
                FB.API(graphPath, HttpMethod.POST);
            }
        }
    }
}
