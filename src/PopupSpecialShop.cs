/*
 * Special shop popup. It shows the items of a PM_SpecialShopInfo, counts down once a second to the
 * next renewal, and handles purchases and paid renewals through network requests. Init and every
 * successful list response rebuild the slots and restart the countdown, stopping coroutines first
 * so only one countdown runs. A confirmed purchase goes through a free hero slot check and then a
 * request whose success updates currencies, inventory and the slot's purchased flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TalvoVia
{
    public class PopupSpecialShop : PopupUI
    {
        public UILabel titleLabel;
        public UITable itemTable;
        public GameObject itemObj;
        public UILabel commentLabel;
        public UILabel remainCountLabel;
        public UILabel remainTimeLabel;
        public UILabel renewalPriceLabel;
        public UIButton renewalButton;

        PM_SpecialShopInfo mShopInfo;

        /// <summary>
        /// parms must hold the title string and then the shop info.
        /// </summary>
        public override void Init(params object[] parms)
        {
            string title = (string)parms[0];
            mShopInfo = (PM_SpecialShopInfo)parms[1];

            titleLabel.text = title;

            SetItemList();
            StopAllCoroutines();
            StartCoroutine(SetRenewal());
        }

        /// <summary>
        /// Stops the countdown while the popup is disabled; Init or a successful list response
        /// starts it again.
        /// </summary>
        void OnDisable()
        {
            StopAllCoroutines();
        }

        /// <summary>
        /// Reuses existing table children by position and adds new ones from itemObj when there are
        /// more items than slots. A null item leaves its slot untouched.
        /// </summary>
        void SetItemList()
        {
            List<Transform> slots = itemTable.GetChildList();

            for (int i = 0; i < mShopInfo.items.Count; i++)
            {
                GameObject go;
                if (i >= slots.Count)
                {
                    go = NGUITools.AddChild(itemTable.gameObject, itemObj);
                }
                else
                {
                    go = slots[i].gameObject;
                }

                PM_SpecialShopItem item = mShopInfo.items[i];
                if (item != null)
                {
                    UISpecialShopItemView view = go.GetComponent<UISpecialShopItemView>();
                    view.Init(i, item);
                    view.onClickSlot = OnClickPurchase;
                }
            }
        }

        /// <summary>
        /// Renewal price (a dash when 0), remaining count and button state are set once; then the
        /// loop refreshes the time label every second.
        /// </summary>
        IEnumerator SetRenewal()
        {
            WaitForSeconds wait = new WaitForSeconds(1.0f);

            renewalPriceLabel.text = mShopInfo.renewalPrice > 0 ? Localization.GetNumberText(mShopInfo.renewalPrice) : "-";
            remainCountLabel.text = Localization.GetTextFormat("UI_RENEWAL_REMAIN_COUNT", mShopInfo.renewalRemainCount);
            // Disabling the UIButton component and switching its sprite marks renewal as
            // unavailable once no renewals remain.
            renewalButton.enabled = mShopInfo.renewalRemainCount > 0;
            UISprite sprite = renewalButton.GetComponent<UISprite>();
            sprite.spriteName = renewalButton.enabled ? "btn_2s" : "btn_3s";

            while (true)
            {
                float elapsedTime = GameTime.GetElapsedTime(mShopInfo.shopRenewalTime);
                // The shop renews 7200 seconds after shopRenewalTime. From one hour up the text is
                // H:M:S, e.g. 3725 seconds gives 01:02:05; below that it is M:S, e.g. 125 gives
                // 02:05.
                float remainTime = 7200f - elapsedTime;

                string time;

                if (remainTime >= 3600f)
                {
                    time = string.Format("{0:D2}:{1:D2}:{2:D2}",
                        (int)(remainTime / 3600f),
                        (int)(remainTime % 3600f) / 60,
                        (int)(remainTime % 3600f) % 60);
                }
                else
                {
                    time = string.Format("{0:D2}:{1:D2}",
                        (int)(remainTime / 60f),
                        (int)(remainTime % 60f));
                }

                remainTimeLabel.text = Localization.GetTextFormat("UI_RENEWAL_REMAIN_TIME", time);

                // At zero a refresh without payment is requested and this loop ends; the countdown
                // restarts only if that response succeeds.
                if (remainTime <= 0)
                {
                    TombShopItemListRequest(false);
                    yield break;
                }

                yield return wait;
            }
        }

        /// <summary>
        /// isRenewal true is the paid renewal, so only then is the gem balance taken from the
        /// response. On success the shop info is replaced, the slots are rebuilt and the countdown
        /// restarts; a failed result changes nothing.
        /// </summary>
        void TombShopItemListRequest(bool isRenewal)
        {
            C2S.TombShopInfoRequest request = new C2S.TombShopInfoRequest();
            request.isRenewal = isRenewal;

            Network.Instance.SendPacketAsync<C2S.TombShopInfoRequest, C2S.TombShopInfoResponse>(
                request, (request_, response) =>
                {
                    if (response.result)
                    {
                        mShopInfo = response.shopInfo;

                        if (request_.isRenewal)
                            Avatar.Instance.gem.value = response.gem;

                        SetItemList();
                        StopAllCoroutines();
                        StartCoroutine(SetRenewal());
                    }
                }, PacketSendType.Default);
        }

        /// <summary>
        /// On success, gem and relic are set from the response, any returned items and heroes are
        /// added to the inventory, and the slot is marked purchased locally. Two failure results
        /// show a message; any other result is ignored.
        /// </summary>
        void TombShopItemPurchaseRequest(UISpecialShopItemView shopItemView)
        {
            C2S.TombShopItemPurchaseRequest request = new C2S.TombShopItemPurchaseRequest();
            request.itemIndex = shopItemView.itemIndex;

            Network.Instance.SendPacketAsync<C2S.TombShopItemPurchaseRequest, C2S.TombShopItemPurchaseResponse>(
                request, (request_, response) =>
                {
                    if (response.result == C2S.peShopItemPurchaseResult.SUCCESS)
                    {
                        Avatar.Instance.gem.value = response.gem;
                        Avatar.Instance.relic.value = response.relic;

                        if (response.getItems != null)
                        {
                            for (int i = 0; i < response.getItems.Count; i++)
                            {
                                Inventory.AddItem(response.getItems[i], true);
                            }
                        }

                        if (response.getHeroes != null)
                        {
                            for (int i = 0; i < response.getHeroes.Count; i++)
                            {
                                Inventory.AddHero(HeroCache.FromPacket(response.getHeroes[i]));
                            }
                        }

                        // itemIndex is also the index into mShopInfo.items, matching the index
                        // SetItemList gave the view.
                        mShopInfo.items[shopItemView.itemIndex].shopIsPurchase = true;
                        shopItemView.SetShopIsPurchase(true);
                        SystemMessageUI.Show(Localization.GetText("UI_PURCHASE_COMPLETE"));

                    }
                    else if (response.result == C2S.peShopItemPurchaseResult.NOT_ENOUGH_COST)
                    {
                        SystemMessageUI.Show(Localization.GetText("UI_NOT_ENOUGH_RESOURCE"));
                    }
                    else if (response.result == C2S.peShopItemPurchaseResult.NOT_ENOUGH_HERO_SLOT)
                    {
                        SystemMessageUI.Show(Localization.GetText("UI_NOT_ENOUGH_HERO_SLOT"));
                    }
                }, PacketSendType.Default);
        }

        /// <summary>
        /// Requires one free hero slot before every purchase, whatever the item is.
        /// </summary>
        void HeroSlotCheck(UISpecialShopItemView shopItemView)
        {
            if (!Inventory.IsEnoughHeroSlotNum(1))
            {
                SystemMessageUI.Show(Localization.GetText("UI_NOT_ENOUGH_HERO_SLOT"));
                return;
            }

            TombShopItemPurchaseRequest(shopItemView);
        }

        /// <summary>
        /// Already purchased items only show a message; if IsEnoughResource fails, the method
        /// returns without sending anything.
        /// </summary>
        void OnClickPurchase(UISpecialShopItemView shopItemView)
        {
            if (mShopInfo.items[shopItemView.itemIndex].shopIsPurchase)
            {
                SystemMessageUI.Show(Localization.GetText("UI_DONE_TOMB_SHOP_ITEM_PURCHASE"));
                return;
            }

            eResourceType costResourceType = mShopInfo.items[shopItemView.itemIndex].priceType;
            int cost = mShopInfo.items[shopItemView.itemIndex].price;
            if (!Avatar.Instance.IsEnoughResource(costResourceType, cost))
                return;

            PM_SpecialShopItem item = mShopInfo.items[shopItemView.itemIndex];
            ItemData data = DataManager.GetItemData(item.itemId);

            string resourceText;
            // Resource items use UI_ plus their stringValue, upper-cased, as the localization key;
            // other items use stringValue itself as the key.
            if (data.type == ItemType.Resource)
                resourceText = string.Format("UI_{0}", data.stringValue).ToUpper();
            else
                resourceText = data.stringValue;

            resourceText = Localization.GetText(resourceText);

            string message = Localization.GetTextFormat("UI_TOMB_SHOP_ITEM_PURCHASE_CONFIRM", (resourceText));


            PopupMessageBox.Show(string.Empty, message, eMessageBoxType.OK_CANCEL,
                () =>
                {
                    HeroSlotCheck(shopItemView);
                });
        }

        /// <summary>
        /// Checks gems against the renewal price and, after confirmation, requests the paid
        /// renewal.
        /// </summary>
        public void OnClick_Renewal()
        {
            if (!Avatar.Instance.IsEnoughResource(eResourceType.Gem, mShopInfo.renewalPrice))
                return;

            string message = Localization.GetTextFormat("UI_TOMB_SHOP_RENEWAL", mShopInfo.renewalPrice);
            PopupMessageBox.Show(string.Empty, message, eMessageBoxType.OK_CANCEL,
                () =>
                {
                    TombShopItemListRequest(true);
                });
        }
    }
}
