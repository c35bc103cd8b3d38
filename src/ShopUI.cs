/*
 * Shows the shop as sub-category tabs over a grid of purchasable items. Init picks the category
 * from its parameters or from the last one used. SetCategory builds the tabs from an enum found by
 * name, and SetList starts SetListElement, which loads a category's items from the server once,
 * adjusts and caches them, then fills the grid with the chosen sub-category. The last category and
 * each category's last sub-category live in static fields, so reopening the shop returns to them.
 * Each row's purchase action depends on the category and on whether the item is available.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

using SA.Common.Pattern;

namespace TalvoVia
{
    public class ShopUI : UI
    {
        /// <summary>
        /// Static, so the last viewed category survives closing the shop and becomes the default
        /// for the next Init without parameters; it is written only after SetCategory finds a
        /// sub-category enum.
        /// </summary>
        public static eShopCategory latestCategory { get; protected set; }
        /// <summary>
        /// Last selected sub-category index per category, also static; a missing entry reads as 0
        /// through TryGetValue.
        /// </summary>
        public static Dictionary<eShopCategory, int> latestSubCategoryDic
            = new Dictionary<eShopCategory, int>();

        public UIGrid subCategoryGrid;
        public GameObject subCategoryObj;

        public UIScrollView itemScrollView;
        public UIGrid itemGrid;
        public GameObject itemObj;
        public GameObject emptyListObj;

        /// <summary>
        /// Item lists per category, fetched once per shop instance and stored after filtering and
        /// sorting; SetListElement sends a request only while a category has no entry here.
        /// </summary>
        protected Dictionary<eShopCategory, List<PM_ShopItem>> mShopItemDic
            = new Dictionary<eShopCategory, List<PM_ShopItem>>();

        /// <summary>
        /// Free purchase times keyed by id. The dictionary is created on the first reply, and each
        /// later category reply is merged into it, so entries from several categories accumulate.
        /// </summary>
        public Dictionary<string, DateTime> freePurchaseTimes { get; set; }

        [SerializeField]
        private PurchasingController m_PurchasingController;

        void Awake()
        {
            emptyListObj.SetActive(false);

            // Each grid reposition also resets the scroll view to its start.
            itemGrid.onReposition = itemScrollView.ResetPosition;

            var length = Enum.GetNames(typeof(eShopCategory)).Length;
        }

        void OnDestroy()
        {
            // Turns off the thumbnail pooling that Init turns on for this screen.
            if (Singleton<UIManager>.Instance)
            {
                Singleton<UIManager>.Instance.useThumbnailPool = false;
            }
        }

        public override void Init(params object[] parms)
        {
            base.Init(parms);

            if (PopupUI.current != null)
            {
                PopupUI.current.Close(true);
            }

            if (TownMain.Instance)
            {
                TownMain.Instance.DeleteOrDeselectBuilding();
            }

            TopFrameUI.current.SetTitleText(Localization.GetText("UI_SHOP"));
            TopFrameUI.current.SetActiveResources(true, true, false, true, true);

            Singleton<UIManager>.Instance.useThumbnailPool = true;

            // Without parameters, the last category and its remembered sub-category reopen.
            var firstCategory = latestCategory;
            int subCategory;
            
            if (parms.Length > 0)
            {
                firstCategory = (eShopCategory)parms[0];

                // Construct and Hero replace the shop title with their own; Resource and the other
                // categories keep UI_SHOP.
                if (firstCategory != eShopCategory.Resource)
                {
                    string titleKey = string.Empty;
                    if (firstCategory == eShopCategory.Construct)
                    {
                        titleKey = "UI_BUILD";
                    }
                    else if (firstCategory == eShopCategory.Hero)
                    {
                        titleKey = "UI_GACHA";
                    }

                    if (!string.IsNullOrEmpty(titleKey))
                    {
                        TopFrameUI.current.SetTitleText(Localization.GetText(titleKey));
                    }
                }

                // A second parameter picks the sub-category; otherwise the remembered one is used,
                // or 0.
                if (parms.Length > 1)
                {
                    subCategory = (int)parms[1];
                }
                else
                {
                    latestSubCategoryDic.TryGetValue(firstCategory, out subCategory);
                }
            }
            else
            {
                latestSubCategoryDic.TryGetValue(firstCategory, out subCategory);
            }

            // Stored before SetCategory, because SetCategory reads the sub-category back from this
            // dictionary.
            latestSubCategoryDic[firstCategory] = subCategory;

            SetCategory(firstCategory);
        }

        void SelectToggle(UIGrid grid, int childIndex)
        {
            // The index counts every child of the grid, active or not, so it follows the order in
            // which SetCategory arranged the tabs.
            var child = grid.transform.GetChild(childIndex);
            if (child)
            {
                UIToggle toggle = child.GetComponent<UIToggle>();
                if (toggle)
                {
                    toggle.instantTween = true;
                    toggle.Set(true);
                    toggle.instantTween = false;
                }
            }
        }

        public void SetCategory(eShopCategory category)
        {
            // All tabs are activated first because GetComponentsInChildren skips inactive objects
            // by default; this way, tabs hidden for a previous category are found and reused.
            for (var k = 0; k < subCategoryGrid.transform.childCount; k++)
            {
                subCategoryGrid.transform.GetChild(k).gameObject.SetActive(true);
            }
            
            UIToggle[] curSubCategoryToggles = subCategoryGrid.GetComponentsInChildren<UIToggle>();

            // Sub-category tabs come from a nested enum found by name, e.g. Build uses
            // TalvoVia.eShopBuildCategory; with no such enum the method returns before changing the
            // category or the list.
            var subCategoryType = Type.GetType(string.Format("{0}.eShop{1}Category", "TalvoVia", category));
            if (subCategoryType == null)
            {
                return;
            }

            var names = Enum.GetNames(subCategoryType);
            var i = 0;
            for (; i < names.Length; i++)
            {
                GameObject go;
                // Existing tabs are reused in order, and the template is cloned only when the enum
                // has more names than there are tabs.
                if (i < curSubCategoryToggles.Length)
                {
                    go = curSubCategoryToggles[i].gameObject;
                }
                else
                {
                    go = NGUITools.AddChild(subCategoryGrid.gameObject, subCategoryObj);
                }
                go.SetActive(true);

                for (var j = 0; j < go.transform.childCount; j++)
                {
                    go.transform.GetChild(j).gameObject.SetActive(true);
                }

                var subCategory = i;

                var toggle = go.GetComponent<UIToggle>();
                toggle.instantTween = true;
                // Switched off without notifying listeners; SetList then selects the tab that
                // should be on.
                toggle.Set(false, false);
                toggle.instantTween = false;

                var evt = NGUITools.AddMissingComponent<UIEventTrigger>(go);
                EventDelegate.Set(evt.onClick, delegate()
                {
                    SetList(subCategory);
                });

                var labels = go.GetComponentsInChildren<UILabel>();
                // The first label's text key is UI_, the category, an underscore and the enum
                // name, all upper-cased.
                labels[0].text = Localization.GetText(
                    string.Format("UI_{0}_{1}", category, names[i]).ToUpper());

                
                // The third sprite is a count badge: it is hidden here, and only SetListElement
                // turns it back on for a tab with something to count.
                var sprites = go.GetComponentsInChildren<UISprite>();
                if (sprites.Length > 2)
                {
                    sprites[2].enabled = false;
                }
                
            }
            // Tabs left over from a category with more sub-categories are hidden.
            for (; i < curSubCategoryToggles.Length; i++)
            {
                curSubCategoryToggles[i].gameObject.SetActive(false);
            }
            subCategoryGrid.repositionNow = true;

            latestCategory = category;

            int subCategoryIndex;
            latestSubCategoryDic.TryGetValue(latestCategory, out subCategoryIndex);
            // Opens this category's remembered sub-category, or 0 if none is stored.
            SetList(subCategoryIndex);
        }

        public void SetList(int subCategory)
        {
            // Storing the choice per category lets later visits and Refresh reopen it.
            SelectToggle(subCategoryGrid, subCategory);

            latestSubCategoryDic[latestCategory] = subCategory;
            StartCoroutine(SetListElement(subCategory));
        }

        IEnumerator SetListElement(int subCategory, bool refresh = false)
        {
            List<PM_ShopItem> categoryItems;

            var itemObjs = itemGrid.GetChildList();
            // A normal load hides all rows first. A refresh keeps them visible and skips the final
            // reposition, so the grid stays in place.
            if (!refresh)
            {
                itemObjs.ForEach(delegate (Transform o)
                {
                    o.gameObject.SetActive(false);
                });
            }

            if (!mShopItemDic.TryGetValue(latestCategory, out categoryItems))
            {
                C2S.ShopItemListRequest req = new C2S.ShopItemListRequest();
                req.category = latestCategory;

                // Set by the reply callback; the coroutine checks it once per frame and continues
                // only after the reply has arrived.
                bool received = false;

                Network.Instance.SendPacketAsync<C2S.ShopItemListRequest, C2S.ShopItemListResponse>(
                        req,
                        delegate (C2S.ShopItemListRequest request, C2S.ShopItemListResponse response)
                        {
                            received = true;

                            categoryItems = response.items;

                            // Outside the Korean language setting, six gem products get fixed
                            // prices in place of the server values; products missing from the list
                            // are skipped.
                            if( GameSetting.Instance.language != SystemLanguage.Korean )
                            {
                                var res = categoryItems.Find(x => x.id == "SHOP_GEMS_16800");
                                if( res != null )
                                {
                                    res.price = 17499;
                                }

                                res = categoryItems.Find(x => x.id == "SHOP_GEMS_7800");
                                if( res != null )
                                {
                                    res.price = 8499;
                                }

                                res = categoryItems.Find(x => x.id == "SHOP_GEMS_3800");
                                if( res != null )
                                {
                                    res.price = 4199;
                                }

                                res = categoryItems.Find(x => x.id == "SHOP_GEMS_1400");
                                if( res != null )
                                {
                                    res.price = 1699;
                                }

                                res = categoryItems.Find(x => x.id == "SHOP_GEMS_600");
                                if( res != null )
                                {
                                    res.price = 849;
                                }

                                res = categoryItems.Find(x => x.id == "SHOP_GEMS_230");
                                if( res != null )
                                {
                                    res.price = 339;
                                }
                            }

                            // Ids of items priced in real money go to the purchasing controller,
                            // which is initialized again for each category that is fetched.
                            List<PM_ShopItem> cashItem = categoryItems.FindAll(
                                (PM_ShopItem x) => { return (x.priceType == eResourceType.Money); });

                            List<string> cashCodes = new List<string>();
                            for( int i = 0; i < cashItem.Count; ++i )
                            {
                                cashCodes.Add( cashItem[i].id );
                            }

                            m_PurchasingController.InitializePurchasing( cashCodes );
                            // 빌더캠프일 경우 보유한 빌더캠프 갯수와 비교해 최대 확장 갯수를 넘지 않도록 지운다
                            if (categoryItems.Any((PM_ShopItem item) => { return item.itemId == "BuilderCamp"; }))
                            {
                                // Keeps only the builder camp entry whose number equals the number
                                // of camps owned, capped at 5, checking entries 0 to 5. Example:
                                // owning 2 camps keeps SHOP_BUILDERCAMP_2 and removes 0, 1, 3, 4
                                // and 5; owning 7 keeps SHOP_BUILDERCAMP_5.
                                int maxCount = 5;
                                int currentCount = Ground.Instance.GetBuildingCount("BuilderCamp");

                                int current = Mathf.Min(maxCount, currentCount);
                                for (int i = 0; i < 6; ++i)
                                {
                                    if (i == current)
                                    {
                                        continue;
                                    }

                                    var campItem = categoryItems.Find((PM_ShopItem item) => { return item.id == ("SHOP_BUILDERCAMP_" + i); });
                                    if (campItem != null)
                                    {
                                        categoryItems.Remove(campItem);
                                    }
                                }
                            }

                            // 정렬한다
                            categoryItems.Sort(new System.Comparison<PM_ShopItem>( 
                                (PM_ShopItem x, PM_ShopItem y)=> {
                                    // Ascending by order value; List.Sort is not stable, so items
                                    // with equal order can come out in any relative order.
                                    return x.order.CompareTo(y.order);
                                }));

                            // Cached under the requested category even if the user has moved on,
                            // so returning to that category needs no new request.
                            mShopItemDic[req.category] = categoryItems;

                            if( freePurchaseTimes == null )
                            {
                                freePurchaseTimes = new Dictionary<string, DateTime>();
                            }
                            foreach (var pair in response.freePurchaseTimes)
                            {
                                this.freePurchaseTimes[pair.Key] = pair.Value;
                            }
                        },
                        PacketSendType.Default
                    );

                while (!received)
                {
                    yield return Const.WAIT_FOR_END_OF_FRAME;
                }

                // A reply for a category left meanwhile is cached above, not shown.
                if (req.category != latestCategory)
                    yield break;
            }

            bool isEmpty = true;

            // Badge counts: for each visible tab, the buildable counts of the items whose
            // subCategory equals the tab index are summed, skipping BuilderCamp. A count above
            // zero is shown in the tab's second label and turns on its badge sprite, while zero
            // clears the label.
            if (categoryItems != null
                && categoryItems.Count > 0)
            {
                UIToggle[] subCategoryToggles = subCategoryGrid.GetComponentsInChildren<UIToggle>();
                for (int i = 0; i < subCategoryToggles.Length; ++i)
                {
                    var subCategoryItems = categoryItems.FindAll((PM_ShopItem item) => { return item.subCategory == i; });

                    int itemCount = 0;
                    for (int j = 0; j < subCategoryItems.Count; ++j)
                    {
                        // 서브카테고리에 해당하는 오브젝트 갯수를 센다 (빌더캠프 예외)
                        if (subCategoryItems[j].itemId == "BuilderCamp")
                        {
                            continue;
                        }

                        itemCount += Ground.Instance.GetBuildableCount(subCategoryItems[j].itemId);
                    }

                    var labels = subCategoryToggles[i].GetComponentsInChildren<UILabel>();
                    if (labels.Length > 1)
                    {
                        labels[1].text = itemCount > 0 ? itemCount.ToString() : string.Empty;
                    }
                    if (itemCount > 0)
                    {
                        var sprites = subCategoryToggles[i].GetComponentsInChildren<UISprite>();
                        if (sprites.Length > 2)
                        {
                            sprites[2].enabled = true;
                        }
                    }
                }

                // Fills the grid with the selected sub-category's items, reusing rows in order,
                // cloning more when needed and hiding the surplus.
                List<PM_ShopItem> items = categoryItems.Where((PM_ShopItem item) => { return item.subCategory == subCategory; }).ToList();
                if (items.Count > 0)
                {
                    var i = 0;

                    for (; i < items.Count; i++)
                    {
                        GameObject go;
                        if (i < itemObjs.Count)
                        {
                            go = itemObjs[i].gameObject;
                        }
                        else
                        {
                            go = NGUITools.AddChild(itemGrid.gameObject, itemObj);
                        }
                        go.SetActive(true);

                        SetElement(go, i, latestCategory, items[i]);
                    }

                    for (; i < itemObjs.Count; i++)
                    {
                        itemObjs[i].gameObject.SetActive(false);
                    }

                    isEmpty = false;
                }
            }

            if (!refresh)
            {
                itemGrid.repositionNow = true;
            }
            // The empty notice appears when the category has no items or the selected sub-category
            // has none.
            emptyListObj.SetActive(isEmpty);
        }

        public void Refresh()
        {
            // Re-renders the current sub-category in place, without hiding rows or repositioning.
            // It reads the sub-category through the indexer, so an entry for the current category
            // has to exist.
            StartCoroutine(SetListElement(latestSubCategoryDic[latestCategory], true));
        }

        void SetElement(GameObject go, int i, eShopCategory category, PM_ShopItem _PM_ShopItem)
        {
            var shopItemView = go.GetComponent<UIShopItemView>();
            if ((bool)shopItemView)
            {
                shopItemView.Init(category, _PM_ShopItem, i);
                // Construction items open the building management popup in purchase mode, whether
                // or not the item is marked unavailable.
                if (category == eShopCategory.Construct)
                {
                    EventDelegate.Set(shopItemView.purchaseButton.onClick, delegate ()
                    {
                        PopupUI.CreateAsync<PopupBuildingManagement>(PopupBuildingManagement.UseType.Purchase, _PM_ShopItem);
                    });
                }
                else
                {
                    // An available item opens the purchase popup with the purchasing controller;
                    // for a Hero item with a free limit above zero, an interstitial ad is shown
                    // first.
                    if (!shopItemView.notAvailableObj.activeSelf)
                    {
                        EventDelegate.Set(shopItemView.purchaseButton.onClick, delegate ()
                        {
                            if( category == eShopCategory.Hero )
                            {
                                // 별 2개 뽑기 전면광고 노출
                                if( _PM_ShopItem.freeMax > 0 )
                                {
                                    AdMobManager.Instance.ShowInterstitial();
                                }
                            }
                            PopupUI.CreateAsync<PopupShopItemPurchase>(category, _PM_ShopItem, m_PurchasingController);
                        });
                    }
                    else
                    {
                        // An unavailable item only shows its not-available text as a system
                        // message, and only when that text is set.
                        EventDelegate.Set(shopItemView.purchaseButton.onClick, delegate ()
                        {
                            if (!string.IsNullOrEmpty(shopItemView.notAvailableLabel.text))
                            {
                                SystemMessageUI.Show(shopItemView.notAvailableLabel.text);
                            }
                        });
                    }
                }

                var evt = NGUITools.AddMissingComponent<UIEventTrigger>(go);
                // The row trigger is given the button's own handler list, so tapping anywhere on
                // the row does what the button does.
                evt.onClick = shopItemView.purchaseButton.onClick;
            }
        }

        /// <summary>
        /// Looks only in the current category's cached list; returns null when that list is not
        /// loaded or holds no item with the id.
        /// </summary>
        public PM_ShopItem GetShopItem(string shopItemId)
        {
            List<PM_ShopItem> categoryItems;

            if (mShopItemDic.TryGetValue(latestCategory, out categoryItems))
            {
                return categoryItems.Find((PM_ShopItem i) =>
                {
                    return i.id == shopItemId;
                });
            }
            else
            {
                return null;
            }
        }

        public void OnClick_EventButton()
        {
            SystemMessageUI.Show("coming soon.");
        }
    }
}
