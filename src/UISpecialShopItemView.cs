/*
 * Shows one special-shop offer through a nested item view, a price icon and amount, and a sold-out
 * state. A click on the event trigger reports the slot through onClickSlot, and itemIndex tells
 * the listener which offer it was.
 */
using System;
using UnityEngine;

namespace TalvoVia {
	/// <summary>
	/// 상점 아이템 모습.
	/// </summary>
	public class UISpecialShopItemView : MonoBehaviour {
		public UIItemView itemView;
		public UISprite priceSprite;
		public UILabel priceLabel;
		public UISprite itemBgSprite;
		public GameObject soldoutObj;
		public UIButton purchaseButton;
		public UIEventTrigger eventTrigger;

		/// <summary>
		/// Set by Init and read by the click listener.
		/// </summary>
		[HideInInspector]
		public int itemIndex;
		public Action<UISpecialShopItemView> onClickSlot;


		void Awake() {
			if (eventTrigger) {
				// Bound once at Awake; the click is forwarded to the onClickSlot callback.
				EventDelegate.Set(eventTrigger.onClick, OnClickSlot);
			}
		}


		/// <summary>
		/// 초기화.
		/// </summary>
		public void Init(int index, PM_SpecialShopItem item) {
			itemIndex = index;
			ItemData itemData = DataManager.GetItemData(item.itemId);
			if (itemView) {
				itemView.Init(itemData, item.value);
			}
			if (priceSprite) {
				priceSprite.spriteName = string.Format("icon_{0}", item.priceType).ToLower();
			}
			if (priceLabel) {
				priceLabel.text = Localization.GetNumberText(item.price);
			}
			// Button, sold-out mark and background follow the offer's purchase flag.
			SetShopIsPurchase(item.shopIsPurchase);
		}


		public void SetShopIsPurchase(bool isPurchase) {
			if (purchaseButton) {
				// A purchased offer disables the button and switches to btn_3s, the sold-out mark
				// and box_item2; otherwise btn_1s and box_item1.
				purchaseButton.enabled = !isPurchase;
				var spr = purchaseButton.GetComponent<UISprite>();
				spr.spriteName = purchaseButton.enabled ? "btn_1s" : "btn_3s";
			}
			if (soldoutObj) {
				soldoutObj.SetActive(isPurchase);
			}
			if (itemBgSprite) {
				itemBgSprite.spriteName = isPurchase ? "box_item2" : "box_item1";
			}
		}


		/// <summary>
		/// 슬롯 클릭.
		/// </summary>
		public void OnClickSlot() {
			// Without a listener the click does nothing.
			if (onClickSlot != null) {
				onClickSlot(this);
			}
		}
	}
}
