/*
 * Store wrapper for Facebook payments that registers itself on Start. Buy only records the
 * requested product, and HandleResult grants the bought item from a payment result.
 */
using UnityEngine;
using Facebook.Unity;
using Mimenia.SDK.Items;

namespace Mimenia.SDK.IAP
{
	public class IAPFBWrapper : IAPWrapper
	{
		static private string url = "https://shop.example/purchase.php?item=";
	
		private string payProduct = string.Empty;
		void Start()
		{
			IAPWrapper.Instance = this;
        }

		public override void Buy(string pBundle)
		{
            payProduct = pBundle;
		}
		
		private void HandleResult(IResult result)
		{
            // A null result is logged and ignored, and an error result grants nothing.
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
                string prodId = result.ResultDictionary["product_id"].ToString();
                string orderId = result.ResultDictionary["purchase_token"].ToString();
                                
                PlayerItems.Purchase(prodId);


                // After granting, the purchase token is posted to the Graph API consume endpoint
                // with the current user's access token.
                string consum_query = string.Format("/{0}/consume?access_token={1}", orderId, AccessToken.CurrentAccessToken.TokenString);
                FB.API(consum_query, HttpMethod.POST);
            }
		}
	}
}
