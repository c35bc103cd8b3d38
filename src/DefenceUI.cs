/*
 * Shows defence stages three per page, with the star counts and cleared progress that come from
 * the server. Init sets up the top frame and description, then sends a request. Its response
 * callback stores the stars, works out the last cleared stage and the opening page, and calls
 * SetStage. SetStage fills existing grid children or creates new ones from stageObj for the
 * current page. The next and previous handlers move the page within range and redraw through
 * SetStage. defenceStars must be filled by the response before SetStage can run.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace TalvoVia
{
    public class DefenceUI : UI
    {
        public UILabel stageDescLabel;

        public UIGrid stageGrid;
        public GameObject stageObj;

        public UIButton nextButton;
        public UIButton prevButton;

        /// <summary>
        /// Star count per stage, indexed like DataManager.defenceData; set only from the server
        /// response.
        /// </summary>
        int[] defenceStars;
        /// <summary>
        /// Last stage before the first stage with zero stars; -1 when the first stage has none.
        /// </summary>
        int mClearStageIndex;
        int mCurPage;

        /// <summary>
        /// Slots per page, also used as the modulo that maps a stage index to a grid child.
        /// </summary>
        int stageViewCount = 3;

        public override void Init(params object[] parms)
        {
            TopFrameUI.current.SetTitleText(Localization.GetText("UI_DEFENCE"));
            TopFrameUI.current.SetActiveResources(true, true, false, true, true);
            stageDescLabel.text = Localization.GetText("UI_DEFENCE_DESC");
            DefenceDataRequest();
        }

        void DefenceDataRequest()
        {
            C2S.DefenceDataRequest request= new C2S.DefenceDataRequest();
			Singleton<Network>.Instance.SendPacketAsync<C2S.DefenceDataRequest, C2S.DefenceDataResponse>(
				request,
				(req, response) =>
				{
                    defenceStars = response.defenceStars;

                    // Starts at the last stage, so it stays there when every entry has a star.
                    // Example: stars {3,2,0,1} stop the loop at i=2, giving 1.
                    mClearStageIndex = (DataManager.defenceData.Length-1);
                    for (int i = 0; i < response.defenceStars.Length;i++ )
                    {
                        if (response.defenceStars[i] < 1)
                        { 
                            mClearStageIndex = (i - 1);
                            break;
                        }
                    }

                    // Opens the first uncleared stage, clamped to the last one; with 1 cleared,
                    // curIndex 2 lands on page 2/3 = 0.
                    int curIndex = Mathf.Min(mClearStageIndex + 1, DataManager.defenceData.Length - 1);
 
                    mCurPage = curIndex / stageViewCount;

                    SetStage();
				},
				PacketSendType.Default
			);
        }

        void SetStage()
        {
            // Reactivates every child so those hidden by a shorter previous page can be reused.
            for (int i = 0; i < stageGrid.transform.childCount; i++)
            {
                stageGrid.transform.GetChild(i).gameObject.SetActive(true);
            }

            List<Transform> childs = stageGrid.GetChildList();

           
            int startIndex = stageViewCount * mCurPage;
            int endIndex = Mathf.Min(stageViewCount + startIndex, DataManager.defenceData.Length);

            int index = 0;
            for (int i = startIndex; i < endIndex; i++)
            {
                // Position within the page; a new slot is created from stageObj only when the grid
                // has fewer children than that.
                index = i % stageViewCount;
                GameObject go;
                if (index >= childs.Count)
                {
                    go = NGUITools.AddChild(stageGrid.gameObject, stageObj);
                }
                else
                {
                    go = childs[index].gameObject;
                }

                UIStageSlot slot = go.GetComponent<UIStageSlot>();
                // Needs a star entry for every stage index on the page.
                slot.Init(i, mClearStageIndex, defenceStars[i]);
            }

            // Hides children after the last filled slot; 7 stages on page 2 fill only slot 0, so
            // slots 1 and 2 are hidden.
            for (int i = index + 1; i < childs.Count; i++)
            {
                childs[i].gameObject.SetActive(false);
            }

            // Rounds up, so 7 stages give 3 pages (0 to 2).
            int maxPage = Mathf.CeilToInt((float)DataManager.defenceData.Length / stageViewCount);

            nextButton.isEnabled = mCurPage + 1 < maxPage;
            nextButton.GetComponent<UISprite>().spriteName = nextButton.isEnabled ? "btn_next" : "btn_next2";

            prevButton.isEnabled = mCurPage - 1 >= 0;
            prevButton.GetComponent<UISprite>().spriteName = prevButton.isEnabled ? "btn_next" : "btn_next2";

            // Asks the grid to lay out again after the visibility changes.
            stageGrid.repositionNow = true;
        }

        public void OnClick_NextStage()
        {
            int maxPage = Mathf.CeilToInt((float)DataManager.defenceData.Length / stageViewCount);

            if (mCurPage + 1 < maxPage)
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

    }
}
