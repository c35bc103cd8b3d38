// Stand-in for the store's billing service (Unity IAP is not rebuilt): every payment answers unpaid, unless a test sets approve.
using System;
using System.Collections.Generic;

namespace Billing
{
	public static class BillingStore
	{
		/// <summary>Set by a test to let the payment of a product succeed; null means every payment fails.</summary>
		public static Predicate<string> approve;

		static readonly HashSet<string> sProducts = new HashSet<string>();

		public static void AddProducts(IEnumerable<string> productIds)
		{
			foreach (string id in productIds)
			{
				sProducts.Add(id);
			}
		}

		public static bool HasProduct(string productId)
		{
			return productId != null && sProducts.Contains(productId);
		}

		/// <summary>Calls onResult(productId, paid, reason), with reason null when paid.</summary>
		public static void Purchase(string productId, Action<string, bool, string> onResult)
		{
			if (!HasProduct(productId))
			{
				onResult(productId, false, "ProductUnavailable");
			}
			else if (approve != null && approve(productId))
			{
				onResult(productId, true, null);
			}
			else
			{
				onResult(productId, false, "PaymentDeclined");
			}
		}
	}
}
