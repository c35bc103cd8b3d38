/*
 * Confirmation popup for buying one shop item. Init fills the item view, shows the amount of
 * resource the purchase yields, and switches between a real-money pay button and an in-game
 * purchase button. Hero hires show either the hero's view or a material role description. A
 * purchase disables both buttons; real-money items go through the purchasing controller, all
 * others through a network request whose callback re-enables the buttons.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using TalvoVia.C2S;

namespace TalvoVia
{
    public class PopupShopItemPurchase : PopupUI
    {
        public UIShopItemView shopItemView;
        public GameObject contentObj;
        
        public UITable resourceTable;
        public UISprite resourceIconSprite;
        public UILabel resourceLabel;
        public UILabel descLabel;
        public UILabel confirmLabel;

        public GameObject purchaseObj;

        public GameObject payObj;
        public UILabel payPriceLabel;
        public UIButton payButton;
        public UIButton purchaseButton;

        public UIHeroView heroView;
        public UILabel heroDescLabel;

        PurchasingController m_PurchasingController;

        public eShopCategory category
        {
            get;
            set;
        }

        /// <summary>
        /// parms must hold the shop category, the PM_ShopItem and the PurchasingController used for
        /// real-money purchases.
        /// </summary>
        public override void Init(params object[] parms)
        {                        
            category = (eShopCategory)parms[0];
            PM_ShopItem shopItem = (PM_ShopItem)parms[1];
            m_PurchasingController = (PurchasingController)parms[2];

            shopItemView.Init(category, shopItem, 100);
            resourceLabel.text = string.Empty;
            descLabel.text = string.Empty;
            ItemData itemData = DataManager.GetItemData(shopItem.itemId);

            if (itemData != null)
            {
                // Resource items show an icon named after their stringValue in lower case; gold
                // charges always show the gold icon.
                if (itemData.type == ItemType.Resource)
                {
                    resourceIconSprite.spriteName = string.Format("icon_{0}", itemData.stringValue.ToLower());
                    resourceIconSprite.cachedGameObject.SetActive(true);
                }
                else if (itemData.type == ItemType.GoldCharge)
                {
                    resourceIconSprite.spriteName = string.Format("icon_{0}", "gold");
                    resourceIconSprite.cachedGameObject.SetActive(true);
                }
                else
                    resourceIconSprite.cachedGameObject.SetActive(false);

                if (category == eShopCategory.Resource)
                {
                    int value = itemData.intValue;

                    // Gold charges are percentages. Below 100, the amount is that percent of total
                    // gold capacity and drops to 0 if it would not fit: capacity 10000 and
                    // intValue 30 give 3000, but with 8000 gold held only 2000 fits, so the result
                    // is 0. At 100 or more it is that percent of free capacity: 100 with 4000 held
                    // gives 6000.
                    if (itemData.type == ItemType.GoldCharge)
                    {
                        if (itemData.intValue < 100)
                        {
                            value = Mathf.CeilToInt(Ground.Instance.GetCapacityTotal(eResourceType.Gold) * (itemData.intValue * 0.01f));
                            value = Ground.Instance.GetCapacityTotal(eResourceType.Gold) - (int)Avatar.Instance.gold < value ? 0 : value;
                        }
                        else
                            value = Mathf.CeilToInt((Ground.Instance.GetCapacityTotal(eResourceType.Gold) - (int)Avatar.Instance.gold) * (itemData.intValue * 0.01f));

                        // Stops the amount from going negative when held gold is above capacity.
                        value = Mathf.Max(0, value);
                    }

                    // The bonus is multiplied in and the added part is truncated, e.g. a bonus of
                    // 0.25 turns 3000 into 3750.
                    if (shopItem.bonus > 0)
                        value += (int)(value * shopItem.bonus);

                    resourceLabel.text = value.ToString();
                }
                else
                {
                    if (itemData.type == ItemType.HeroTicket && shopItemView.descLabels.Length > 0)
                        shopItemView.descLabels[0].text = Localization.GetText(itemData.id + "_DESC");
                }
            }

            // The confirm text is only filled when empty, so any text already on the label is
            // kept.
            if (string.IsNullOrEmpty(confirmLabel.text))
            {
                if (shopItem.priceType == eResourceType.Money)
                    confirmLabel.text = Localization.GetText("UI_SHOP_PAY_CONFIRM");
                else
                    confirmLabel.text = Localization.GetText("UI_SHOP_ITEM_PURCHASE_CONFIRM");
            }

            if (shopItem.priceType == eResourceType.Money)
            {
                purchaseObj.SetActive(false);
                payObj.SetActive(true);
                payPriceLabel.text = Localization.GetTextFormat("UI_SHOP_PAY_MONEY", shopItemView.finalPrice);

                // For languages other than Korean, the raw price is shown in dollars with a point
                // before its last two digits, so 499 becomes $4.99. This replaces the formatted
                // text set just above.
                if (GameSetting.Instance.language != SystemLanguage.Korean)
                {
                    string priceStr = shopItem.price.ToString();
                    payPriceLabel.text = "$" + priceStr.Insert(priceStr.Length - 2, ".");
                }
            }
            else
            {
                purchaseObj.SetActive(true);
                payObj.SetActive(false);
            }

            // Sub-category 1 in the hero category is a hire: the resource table is hidden and the
            // confirm text is replaced with the hire text.
            if (category == eShopCategory.Hero && shopItem.subCategory == 1)
            {
                resourceTable.gameObject.SetActive(false);
                confirmLabel.text = Localization.GetText("UI_HERO_HIRE_CONFIRM");

                HeroData heroData = DataManager.GetHeroData(shopItem.itemId);

                if (heroData != null)
                {
                    // Material-only heroes get a role description filled with their gainValue;
                    // other heroes get the hero view plus lines for air or ground type and attack
                    // range.
                    if (heroData.IsMaterialOnly())
                    {
                        contentObj.transform.localPosition = new Vector3(-115, 0);
                        descLabel.text = Localization.GetTextFormat(string.Format("UI_HERO_ROLE_{0}", heroData.role.ToString().ToUpper()), heroData.gainValue);
                    }
                    else
                    {
                        contentObj.transform.localPosition = new Vector3(-115, 0);
                        heroView.gameObject.SetActive(true);
                        heroView.Init(heroData, 1);
                        heroDescLabel.text = string.Format("{0}\n{1}",
                            heroData.isAirUnit ? Localization.GetText("UI_HERO_AIR_UNIT") : Localization.GetText("UI_HERO_GROUND_UNIT"),
                            Localization.GetText(string.Format("UI_{0}_ATTACK", heroData.attackRange.ToString().ToUpper())));
                    }
                }
            }
            else
            {
                contentObj.transform.localPosition = new Vector3(-115, 0);
                heroView.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Re-enables both buttons and closes the current popup unless that popup is a hero hire
        /// result.
        /// </summary>
        public void OnGemPurchaseRequest()
        {
            payButton.isEnabled = true;
            purchaseButton.isEnabled = true;

            if (PopupUI.current != null && !(PopupUI.current is PopupHeroHireResult))
                PopupUI.current.Close(true);
        }

        public void OnClick_Purchase()
        {
            // Both buttons stay disabled until a completion path re-enables them, which blocks
            // repeated presses while a purchase is pending.
            payButton.isEnabled = false;
            purchaseButton.isEnabled = false;

            if (shopItemView.shopItem.priceType == eResourceType.Money)
            {
                m_PurchasingController.BuyProductID(shopItemView.shopItem.id);
            }
            
            else
            {
                // Sends the item id, price type, final price and remaining free purchase count.
                // The empty catch keeps any exception raised while re-enabling the buttons from
                // leaving the callback.
                Network.Instance.ShopItemPurchaseRequest(shopItemView.shopItem.id,
                                                     shopItemView.shopItem.priceType,
                                                     shopItemView.finalPrice,
                                                     shopItemView.remainFreePurchaseCount, 
                                                     () => 
                                                     {
                                                         try
                                                         {
                                                             payButton.isEnabled = true;
                                                             purchaseButton.isEnabled = true;
                                                         }
                                                         catch
                                                         {

                                                         }
                                                     });
            }
        }
    }
}
