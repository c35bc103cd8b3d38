using System.Collections.Generic;
using Billing;
using UnityEngine;

namespace TalvoVia
{
	/// <summary>
	/// Buys real-money shop items through the store's billing service. A paid purchase is then
	/// claimed from the game server, which adds the gems.
	/// </summary>
	public class PurchasingController : MonoBehaviour
	{
		public void InitializePurchasing(List<string> productIds)
		{
			BillingStore.AddProducts(productIds);
		}

		public void BuyProductID(string productId)
		{
			BillingStore.Purchase(productId, OnPurchaseResult);
		}

		void OnPurchaseResult(string productId, bool paid, string reason)
		{
			if (paid)
			{
				Singleton<Network>.Instance.ShopGemPurchaseRequest(productId);
				return;
			}

			Debug.Log(string.Format("OnPurchaseFailed: Product: '{0}', PurchaseFailureReason: {1}", productId, reason));

			// The purchase popup turned its buttons off; a failed payment turns them back on.
			PopupShopItemPurchase popup = Singleton<UIManager>.Instance.GetUI<PopupShopItemPurchase>();
			if (popup)
			{
				popup.OnGemPurchaseRequest();
			}
		}
	}
}
