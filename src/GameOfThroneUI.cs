/*
 * Lists throne entries three per page and shows the remaining challenge count, all taken from
 * server data. Init sets the title, hides every resource display and requests the data. On a
 * successful result the response stores the count, the throne list and the retain time, resets to
 * the first page and calls SetStage. SetStage fills or creates grid slots, adjusts throneObj's
 * position and depth around the grid layout, and updates the page buttons. Each slot's reset
 * callback, like the reset button, refetches through ThronesInfoRequest. isReset stops overlapping
 * requests.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TalvoVia
{
    public class GameOfThroneUI : UI
    {
        public UILabel challengeCountLabel;

        public GameObject throneObj;
        public UIGrid throneGrid;

        public UITexture throneTexture;
        public Transform throneInfoPosition;

        public UIButton nextButton;
        public UIButton prevButton;

        int mCurPage;

        List<PM_ThroneInfo> mThrones;

        int mChallengeCount;


        int mRetainTime;

        /// <summary>
        /// Blocks a new request while one is outstanding; cleared only on a successful result, so
        /// it stays set when the response reports failure.
        /// </summary>
        bool isReset;

        void Awake()
        {
            // Kept hidden until SetStage first runs.
            throneObj.SetActive(false);
        }

        /// <summary>
        /// Slots per page, also the modulo that maps a throne index to a grid child.
        /// </summary>
        int throneViewCount = 3;

        public override void Init(params object[] parms)
        {
            TopFrameUI.current.SetTitleText(Localization.GetText("UI_GAME_OF_THRONE"));
            TopFrameUI.current.SetActiveResources(false, false, false, false, false);

            ThronesInfoRequest();
        }



        void ThronesInfoRequest()
        {
            if (isReset) return;
            isReset = true;

            C2S.GameOfThroneDataRequest request = new C2S.GameOfThroneDataRequest();
            Singleton<Network>.Instance.SendPacketAsync<C2S.GameOfThroneDataRequest, C2S.GameOfThroneDataResponse>(
                request,
                (req, response) =>
                {
                    if (response.result)
                    {
                        mChallengeCount = response.challengeCount;
                        challengeCountLabel.text = Localization.GetTextFormat("UI_REMAIN_CHALLENGE_COUNT", mChallengeCount);
                        mThrones = response.thrones;
                        mRetainTime = response.retainTime;
                        // Every refresh returns to the first page.
                        mCurPage = 0;
                        SetStage();
                        isReset = false;
                    }
                    
                },
                PacketSendType.Default
            );
        }

        void SetStage()
        {
            // throneObj and the info position are put at baseline values before layout, then moved
            // by 20 units and given depth 5 after Reposition.
            throneObj.SetActive(true);
            throneObj.transform.SetAsFirstSibling();
            throneObj.transform.localPosition = Vector3.zero;
            throneInfoPosition.localPosition = Vector3.zero;
            throneTexture.depth = 4;

            // Reactivates every child so those hidden by a shorter previous page can be reused.
            for (int i = 0; i < throneGrid.transform.childCount; i++)
            {
                throneGrid.transform.GetChild(i).gameObject.SetActive(true);
            }

            List<Transform> childs = throneGrid.GetChildList();


            int startIndex = throneViewCount * mCurPage;
            int endIndex = Mathf.Min(throneViewCount + startIndex, DataManager.gameOfThroneData.Length);

            int index = 0;
            for (int i = startIndex; i < endIndex; i++)
            {
                // Position within the page; a slot is cloned from throneObj only when the grid
                // lacks that child.
                index = i % throneViewCount;
                GameObject go;
                if (index >= childs.Count)
                {
                    go = NGUITools.AddChild(throneGrid.gameObject, throneObj);
                }
                else
                {
                    go = childs[index].gameObject;
                }

                UIThroneSlot throneInfo = go.GetComponent<UIThroneSlot>();
                // mThrones is indexed like DataManager.gameOfThroneData, so the list needs an
                // entry for each throne shown on the page.
                throneInfo.Init(i, mRetainTime, mChallengeCount, mThrones[i]);

                // Every slot routes its reset to Reset, which refetches everything from the
                // server.
                throneInfo.onResetSlot = Reset;
            }

            // Hides children after the last filled slot on a partial last page.
            for (int i = index + 1; i < childs.Count; i++)
            {
                childs[i].gameObject.SetActive(false);
            }

            throneObj.transform.SetSiblingIndex(throneObj.transform.GetSiblingIndex() + 1);
            // Lays out immediately, so the offsets set below apply to the arranged grid.
            throneGrid.Reposition();

            throneObj.transform.localPosition = Vector3.up * 20;
            throneInfoPosition.localPosition = Vector3.up * -20;
            throneTexture.depth = 5;

            // Rounds up, so 4 thrones give 2 pages.
            int maxPage = Mathf.CeilToInt((float)DataManager.gameOfThroneData.Length / throneViewCount);

            nextButton.isEnabled = mCurPage+1 < maxPage;
            nextButton.GetComponent<UISprite>().spriteName = nextButton.isEnabled ? "btn_next" : "btn_next2";

            prevButton.isEnabled = mCurPage-1 >= 0;
            prevButton.GetComponent<UISprite>().spriteName = prevButton.isEnabled ? "btn_next" : "btn_next2";
        }

        public void OnClick_NextStage()
        {
            int maxPage = Mathf.CeilToInt((float)DataManager.gameOfThroneData.Length / throneViewCount);

            if (mCurPage+1 < maxPage)
            {
                mCurPage++;

                SetStage();
            }
        }

        public void OnClick_PrevStage()
        {
            if (mCurPage - 1 >= 0)
            {
                mCurPage--;

                SetStage();
            }
        }


        /// <summary>
        /// Ignored while a request is still outstanding, because of the isReset guard.
        /// </summary>
        public void Reset()
        {
            ThronesInfoRequest();
        }

        public void OnClick_Reset()
        {
            this.Reset();
        }
    }
}
