/*
 * Shows one mail entry and claims its attachments. The mail's item array is split into pages of
 * five, and mailIdx picks the page. Init and OnClick_Receive compute the same start and end
 * indices, and per-page received flags come from isReceives. Claiming checks expiry, stops if hero
 * slots are short, and asks for confirmation before gold or key overflow. It then sends one
 * request whose response updates the avatar's resources, the inventory, the town mail badge and
 * the slot's visuals, and the isReceive field blocks a second request while one is pending.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TalvoVia
{
    public class UIMailSlot : MonoBehaviour
    {
        public UILabel sendNameLabel;
        public UILabel sendTimeLabel;
        public UILabel remainTimeLabel;
        public UILabel messageLabel;
        public UITable itemTable;
        public UISprite itemSprite;
        public UISprite receiveSprite;
        public UISprite resultSprite;

        private MailCache mMailCache;
        private int mMailIdx;
        /// <summary>
        /// Request guard for MailReceiveRequest: set when a request is sent, cleared in the
        /// response handler, and reset by Init.
        /// </summary>
        private bool isReceive = false;

        public void Init(MailCache mail, int mailIdx = 0)
        {
            isReceive = false;

            mMailCache = mail;
            mMailIdx = mailIdx;
            sendNameLabel.text = Localization.GetText(mMailCache.sendName);
            messageLabel.text = Localization.GetText(mMailCache.message);
            float elapsedTime = GameTime.GetElapsedTime(mMailCache.sendTime);
            SetSendTime((int)elapsedTime);
            SetRemainTime((int)(mMailCache.durationTime - elapsedTime));

            if (mMailCache.items == null)
            {
                itemTable.gameObject.SetActive(false);
                receiveSprite.gameObject.SetActive(false);
                resultSprite.gameObject.SetActive(false);
                remainTimeLabel.gameObject.SetActive(true);
            }
            else
            {
                // Page bounds: with 12 items, page 0 covers indices 0 to 5, page 1 covers 5 to 10,
                // and page 2 covers 10 to 10 + 12 % 5 = 12.
                int idx_s = 5 * mailIdx;
                int idx_e = mMailCache.items.Length - idx_s >= 5 ? idx_s + 5 : idx_s + mMailCache.items.Length % 5;
                // This local hides the isReceive field, so the request guard is untouched. Without
                // an isReceives array the page counts as unclaimed.
                bool isReceive = mMailCache.isReceives != null ? mMailCache.isReceives[mailIdx] : false;

                itemTable.gameObject.SetActive(true);
                receiveSprite.gameObject.SetActive(!isReceive);
                resultSprite.gameObject.SetActive(isReceive);
                remainTimeLabel.gameObject.SetActive(!isReceive);
                List<Transform> childList = itemTable.GetChildList();
                for (int i = idx_s; i < idx_e; ++i)
                {
                    ItemData itemData = DataManager.GetItemData(mMailCache.items[i].dataId);
                    GameObject child;
                    // Table children are reused by their position within the page (i % 5), and
                    // itemSprite is cloned only when the table has too few children.
                    if (i % 5 >= childList.Count)
                    {
                        child = NGUITools.AddChild(itemTable.gameObject, itemSprite.gameObject);
                    }
                    else
                    {
                        child = childList[i % 5].gameObject;
                    }
                    UIItemView itemView = child.GetComponent<UIItemView>();
                    itemView.Init(itemData, mMailCache.items[i].quantity);
                    if (isReceive)
                    {
                        UISprite sprite = child.GetComponent<UISprite>();
						sprite.spriteName = "box_item2";
                    }
                }
                // On a partial page, children after the last used position are hidden; for
                // example, 2 items on the page hide children from index 2 on. A full page ends on
                // a multiple of five and hides none.
                if (idx_e % 5 != 0)
                {
                    for (int i = idx_e % 5; i < childList.Count; ++i)
                    {
                        childList[i].gameObject.SetActive(false);
                    }
                }
                itemTable.repositionNow = true;
            }
        }

        /// <summary>
        /// Each threshold is strictly greater than a day, hour or minute in seconds. For example,
        /// 7200 seconds gives 2 hours, 90000 gives 1 day, and 60 or less shows the seconds text
        /// with no number.
        /// </summary>
        private void SetSendTime(int elapsedTime)
        {
            if (elapsedTime > 86400)
            {
                sendTimeLabel.text = Localization.GetTextFormat("UI_ELAPSED_DAY", elapsedTime / 86400);
            }
            else if (elapsedTime > 3600)
            {
                sendTimeLabel.text = Localization.GetTextFormat("UI_ELAPSED_HOUR", elapsedTime / 3600);
            }
            else if (elapsedTime > 60)
            {
                sendTimeLabel.text = Localization.GetTextFormat("UI_ELAPSED_MINUTE", elapsedTime / 60);
            } 
            else
            {
                sendTimeLabel.text = Localization.GetText("UI_ELAPSED_SECOND");
            }
        }

        /// <summary>
        /// Uses the same day and hour thresholds as the send time, but anything up to an hour shows
        /// the minute text with no number, including zero or negative remainders.
        /// </summary>
        private void SetRemainTime(int remainTime)
        {
            if (remainTime > 86400)
            {
                remainTimeLabel.text = Localization.GetTextFormat("UI_REMAIN_DAY", remainTime / 86400);
            }
            else if (remainTime > 3600)
            {
                remainTimeLabel.text = Localization.GetTextFormat("UI_REMAIN_HOUR", remainTime / 3600);
            }
            else
            {
                remainTimeLabel.text = Localization.GetText("UI_REMAIN_MINUTE");
            }
        }

        public void OnClick_Receive()
        {
            // Expiry is checked again at click time, so a mail that ran out while the slot was
            // open is refused with the deleted-mail message.
            float elapsedTime = GameTime.GetElapsedTime(mMailCache.sendTime);
            float remainTime = mMailCache.durationTime - elapsedTime;

            if (remainTime <= 0)
            {
                SystemMessageUI.Show(Localization.GetText("UI_DELETED_MAIL"));
                return;
            }

            if (mMailCache.items != null)
            {
                int idx_s = 5 * mMailIdx;
                int idx_e = mMailCache.items.Length - idx_s >= 5 ? idx_s + 5 : idx_s + mMailCache.items.Length % 5;
                int getGold = 0;
                int getKey = 0;
                int getHero = 0;
                // Only heroes, gold and key resources on this page are totalled for the checks
                // below, and items without data are skipped.
                for (int i = idx_s; i < idx_e; ++i)
                {
                    ItemData itemData = DataManager.GetItemData(mMailCache.items[i].dataId);

                    if (itemData == null)
                    {
                        continue;
                    }

                    if (itemData.type == ItemType.Hero)
                    {
                        getHero += mMailCache.items[i].quantity;
                    }
                    else if (itemData.type == ItemType.Resource && itemData.stringValue == eResourceType.Gold.ToString())
                    {
                        getGold += mMailCache.items[i].quantity;
                    }
                    else if (itemData.type == ItemType.Resource && itemData.stringValue == eResourceType.Key.ToString())
                    {
                        getKey += mMailCache.items[i].quantity;
                    }
                }

                // A shortage of hero slots only shows a message, and no request is sent.
                if (!Inventory.IsEnoughHeroSlotNum(getHero))
                {
                    SystemMessageUI.Show(Localization.GetText("UI_NOT_ENOUGH_HERO_SLOT"));
                }
                else if (Avatar.Instance.gold + getGold > Avatar.Instance.gold.maxValue)
                {
                    // The loss shown is current gold plus incoming gold minus the cap; for
                    // example, 900 gold with a cap of 1000 and 300 incoming gives 200. The key
                    // check and the request go ahead only if the player confirms.
                    PopupMessageBox.Show(string.Empty, Localization.GetTextFormat("UI_LOSS_GOLD", (int)(Avatar.Instance.gold + (getGold - Avatar.Instance.gold.maxValue))), eMessageBoxType.OK_CANCEL, () =>
                    {
                        CheckKey(getKey);
                    });
                }
                else
                {
                    CheckKey(getKey);
                }
                remainTimeLabel.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Keys are checked against 999. For example, 995 held and 10 incoming reports a loss of 6,
        /// and the request is sent only on confirmation.
        /// </summary>
        private void CheckKey(int getKey)
        {
            int curKey = Avatar.Instance.GetCurrentKey();

            if (curKey + getKey > 999)
            {
                PopupMessageBox.Show(string.Empty, Localization.GetTextFormat("UI_LOSS_KEY", (curKey + getKey - 999)), eMessageBoxType.OK_CANCEL, () =>
                {
                    MailReceiveRequest();
                });
            }
            else
            {
                MailReceiveRequest();
            }
        }

        private void MailReceiveRequest()
        {
            if (isReceive)
            {
                return;
            }
            else
            {
                isReceive = true;
            }
            // The request carries the mail uid and the page index, so the server claims one page
            // of five at a time.
            C2S.MailReceiveRequest mailRequest = new C2S.MailReceiveRequest();

            mailRequest.uid = mMailCache.uid;
            mailRequest.index = mMailIdx;
            Singleton<Network>.Instance.SendPacketAsync<C2S.MailReceiveRequest, C2S.MailReceiveResponse>(mailRequest, (C2S.MailReceiveRequest request, C2S.MailReceiveResponse response) =>
            {
                // Resources are set to the totals the server returns rather than adding amounts on
                // the client.
                Avatar.Instance.gold.value = response.gold;
                Avatar.Instance.gem.value = response.gem;
                Avatar.Instance.scroll.value = response.scroll;
                Avatar.Instance.candy.value = response.candy;
				Avatar.Instance.key = response.key;
				Avatar.Instance.relic.value = response.relic;
                if (response.getItems != null)
				{
					foreach (var item in response.getItems)
					{
						Inventory.AddItem(item);
					}
				}
				if (response.getHeroes != null)
				{
					for (int i = 0; i < response.getHeroes.Count; i++)
					{
						Inventory.AddHero(HeroCache.FromPacket(response.getHeroes[i]));
					}
				}

                SystemMessageUI.Show(Localization.GetText("UI_RECEIVED"));
                // Each claimed page removes one from the present-mail count. The town badge is
                // refreshed only when a TownUI is found.
                Inventory.mailPresentNum--;
                TownUI ui = Singleton<UIManager>.Instance.GetUI<TownUI>();
                if(ui)
                {
                    ui.SetMailPresent();
                }
                receiveSprite.gameObject.SetActive(false);
                resultSprite.gameObject.SetActive(true);
                // Every table child gets the received frame, including children hidden for a short
                // page.
                List<Transform> childList = itemTable.GetChildList();
                for (int i = 0; i < childList.Count; ++i)
                {
                    UISprite sprite = childList[i].GetComponent<UISprite>();
					sprite.spriteName = "box_item2";
                }
                // Per-page flags are taken from the response before the guard is released.
                mMailCache.isReceives = response.isReceives;
                isReceive = false;
            }, PacketSendType.Default);
        }
    }
}
