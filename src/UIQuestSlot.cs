/*
 * Shows one quest row: category title, description, progress, reward items and claim state. Init
 * lays out up to five rewards from the quest's first step, reusing the table's child slots and
 * hiding the spare ones. Clicking claim totals the gold rewards, warns if gold would pass its cap,
 * then calls QuestReceiveRequest. That method sends the reward request, adds the returned
 * resources to Avatar and switches the row to its received look. isReceive is held true while a
 * request is pending, which stops double sends.
 */
using UnityEngine;
using SmartLocalization;


namespace TalvoVia
{
    public class UIQuestSlot : MonoBehaviour
    {
        public UILabel sendNameLabel;
        public UILabel remainTimeLabel;
        public UILabel messageLabel;
        public UITable itemTable;
        public UISprite itemSprite;
        public UISprite receiveSprite;
        public UISprite resultSprite;
        public GameObject kProgressBar;
        public UIProgressBar kProgressBarGuage;

        QuestGroupData mQuestData;
        bool isReceive;
        /// <summary>
        /// mailIdx selects a page of five rewards. Example: with 7 rewards, page 0 shows indices
        /// 0..4, and page 1 starts at 5, where 7-5=2 is below 5, so it ends at 5+7%5=7.
        /// </summary>
        public void Init( QuestGroupData kQuestData, int mailIdx = 0)
        {
            isReceive = false;
            mQuestData = kQuestData;
            if (mQuestData.eQuestType == eQuestTypeCategory.Daily)
            {
                sendNameLabel.text = Localization.GetText("UI_QUEST_DAILY");
            }
            else
            {
                sendNameLabel.text = Localization.GetText("UI_QUEST_ACHIEVEMENT");
            }
            messageLabel.text = Localization.GetTextFormat(mQuestData.strQuestDescID, mQuestData.kQuestArr[0].iRequire);

            if(mQuestData.kQuestArr[0] == null)
            {
                itemTable.gameObject.SetActive(false);
                receiveSprite.gameObject.SetActive(false);
                kProgressBar.gameObject.SetActive(false);
                resultSprite.gameObject.SetActive(false);
            }
            else
            {
                int startIdx = 5 * mailIdx;
                int endIdx = mQuestData.kQuestArr[0].kRewardArr.Length - startIdx >= 5 ? startIdx + 5 : startIdx + mQuestData.kQuestArr[0].kRewardArr.Length % 5;
                // The quest counts as complete once the acquired amount reaches the required
                // amount. The claim marker shows only when it is complete and not yet received,
                // and the progress bar shows only while it is incomplete.
                bool isCompleteMission = (mQuestData.kQuestArr[0].iAcquire >= mQuestData.kQuestArr[0].iRequire);
                bool isActiveReceiveSprite = isCompleteMission && !mQuestData.kQuestArr[0].bReceives;

                itemTable.gameObject.SetActive(true);
                receiveSprite.gameObject.SetActive(isActiveReceiveSprite);
                kProgressBar.gameObject.SetActive(!isCompleteMission);
                resultSprite.gameObject.SetActive(mQuestData.kQuestArr[0].bReceives);
                
                if (!isCompleteMission && !mQuestData.kQuestArr[0].bReceives)
                {
                    // Progress shows as acquired/required, and the bar gets the float ratio; for
                    // example 3/10 gives 0.3.
                    remainTimeLabel.text = mQuestData.kQuestArr[0].iAcquire + "/" + mQuestData.kQuestArr[0].iRequire;
                    kProgressBarGuage.value = (float)mQuestData.kQuestArr[0].iAcquire / mQuestData.kQuestArr[0].iRequire;
                }
                else
                {
                    remainTimeLabel.text = string.Empty;
                }
                var list = itemTable.GetChildList();
                for (int i = startIdx; i < endIdx; i++)
                {
                    ItemData itemData = DataManager.GetItemData(mQuestData.kQuestArr[0].kRewardArr[i].strItemID);
                    GameObject _gameObject;
                    // Slot i%5 is reused when the table already has that many children; otherwise
                    // the item sprite template is cloned as a new child.
                    if (i % 5 >= list.Count)
                    {
                        _gameObject = NGUITools.AddChild(itemTable.gameObject, itemSprite.gameObject);
                    }
                    else
                    {
                        _gameObject = list[i % 5].gameObject;
                    }
                    UIItemView slotUI = _gameObject.GetComponent<UIItemView>();
                    slotUI.Init(itemData, mQuestData.kQuestArr[0].kRewardArr[i].iRewardAmount);
                    if (isReceive)
                    {
                        UISprite sprite = _gameObject.GetComponent<UISprite>();
                        sprite.spriteName = "box_item2";
                    }
                }
                // Slots past the last reward on a partial page are hidden. For example, endIdx 7
                // hides children from index 2 onward, while a full page (endIdx%5 == 0) hides
                // none.
                if(endIdx % 5 != 0)
                {
                    for(int i = endIdx % 5; i < list.Count; i++)
                    {
                        list[i].gameObject.SetActive(false);
                    }
                }
                // The table is flagged to re-lay out its children after slots were added or
                // hidden.
                itemTable.repositionNow = true;
            }
        }

        public void OnClick_QuestReceiveRequest()
        {
            // Sums only the rewards that are gold resources, across the whole reward list and not
            // just the shown page.
            int iloss = 0;
            for (int i = 0; i < mQuestData.kQuestArr[0].kRewardArr.Length; i++)
            {
                ItemData itemData = DataManager.GetItemData(mQuestData.kQuestArr[0].kRewardArr[i].strItemID);
                if(itemData != null)
                {
                    if (itemData.type == ItemType.Resource)
                    {
                        if (itemData.stringValue.CompareTo(eResourceType.Gold.ToString()) == 0)
                        {
                            iloss += mQuestData.kQuestArr[0].kRewardArr[i].iRewardAmount;
                        }
                    }
                }
            }
            // When the gold would pass its cap, a confirm box shows the overflow that would be
            // lost. Example: gold 900, cap 1000 and reward 200 give 1100 > 1000, and the box shows
            // 900+(200-1000)=100.
            if ((int)Avatar.Instance.gold + iloss > Avatar.Instance.gold.maxValue && iloss > 0)
            {
                PopupMessageBox.Show(string.Empty, Localization.GetTextFormat("UI_LOSS_GOLD", (int)((float)Avatar.Instance.gold + (iloss - Avatar.Instance.gold.maxValue))), eMessageBoxType.OK_CANCEL,
                    () =>
                    {
                        QuestReceiveRequest();
                    });
            }
            else
            {
                QuestReceiveRequest();
            }
        }

        public void QuestReceiveRequest()
        {

            // Ignored while a claim is pending, so a second click sends nothing.
            if (isReceive)
                return;
            isReceive = true;
            var request = new C2S.QuestRewardRequest();
            request.questGroupID = mQuestData.strQuestGroupID;
            // The request names the quest group and the step of its first quest entry.
            request.step = mQuestData.kQuestArr[0].iStep;
            Singleton<Network>.Instance.SendPacketAsync<C2S.QuestRewardRequest, C2S.QuestRewardResponse>(request, (QuestRewardRequest, QuestRewardResponse) =>
            {
                if (QuestRewardResponse.result)
                {
                    int count = 0;

                    // Each resource type in the reply is added to the matching Avatar counter;
                    // types not present are left alone.
                    if (QuestRewardResponse.getResources.TryGetValue(eResourceType.Gold, out count))
                    {
                        Avatar.Instance.gold.value += count;
                    }
                    if (QuestRewardResponse.getResources.TryGetValue(eResourceType.Candy, out count))
                    {
                        Avatar.Instance.candy.value += count;
                    }
                    if (QuestRewardResponse.getResources.TryGetValue(eResourceType.Scroll, out count))
                    {
                        Avatar.Instance.scroll.value += count;
                    }
                    if (QuestRewardResponse.getResources.TryGetValue(eResourceType.Gem, out count))
                    {
                        Avatar.Instance.gem.value += count;
                    }
                    if (QuestRewardResponse.getResources.TryGetValue(eResourceType.Relic, out count))
                    {
                        Avatar.Instance.relic.value += count;
                    }
                    SystemMessageUI.Show(Localization.GetText("UI_RECEIVED"));
                    kProgressBar.gameObject.SetActive(false);
                    receiveSprite.gameObject.SetActive(false);
                    resultSprite.gameObject.SetActive(true);
                    remainTimeLabel.text = string.Empty;
                    remainTimeLabel.gameObject.SetActive(false);

                    // Every reward slot in the table switches to the received box sprite.
                    var list = itemTable.GetChildList();
                    for (int j = 0; j < list.Count; j++)
                    {
                        UISprite sprite = list[j].GetComponent<UISprite>();
                        sprite.spriteName = "box_item2";
                    }
                    // Lowers the quest alarm count by one for the claimed reward, then frees the
                    // slot for another claim.
                    Inventory.IsQuestAlarm--;
                    isReceive = false;
                }
                else
                {
                    // On a failed result isReceive stays true, so this slot sends no further
                    // claims until Init runs again.
                    Debug.LogError("!QuestRewardResponse");
                }
            }, PacketSendType.Default);
        }

    }
}
