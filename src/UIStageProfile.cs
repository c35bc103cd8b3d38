/*
 * Renders one campaign stage entry: the chapter-stage number, the localized stage name, the earned
 * stars, one state icon and a selection highlight that follows the object's UIToggle. Init expects
 * zero-based chapter and stage indices. Clear blanks the entry for reuse.
 */
using UnityEngine;

namespace TalvoVia {
	public class UIStageProfile : MonoBehaviour {
		public UILabel stageLabel;
		public UILabel stageNameLabel;
		public UITable starTable;

		public UISprite swordSprite;
		public UISprite flagSprite;
		public UISprite lockSprite;
		public UISprite bossSprite;

        public UISprite backgroundSprite;
		public GameObject selectObj;

        public void Init(int curCapter, int curStage, int star, eCampaignStageState state) {


			if (stageLabel) {
				// The indices are zero-based, so chapter 0, stage 4 shows 1-5.
				stageLabel.text = Localization.GetTextFormat("{0}-{1}", curCapter + 1, curStage + 1);
			}
			if (stageNameLabel) {
				int dataIndex = CampaignUI.GetStageDataIndex(curCapter, curStage);
				// An index past the campaign data shows the empty-data text instead of failing.
				if (dataIndex < DataManager.campaignData.Length) {
					stageNameLabel.text = Localization.GetText(DataManager.campaignData[dataIndex].id);
				} else {
					stageNameLabel.text = Localization.GetText("UI_DATA_EMPTY");
				}
			}
			if (starTable) {
				starTable.gameObject.SetActive(true);
				var childList = starTable.GetChildList();
				int i = 0;
				// The first star children are switched on and the rest off; a child that has its
				// own child toggles that inner object instead. star is expected to be no larger
				// than the child count.
				for (; i < star; i++) {
					if (childList[i].childCount > 0) {
						childList[i].GetChild(0).gameObject.SetActive(true);
					} else {
						childList[i].gameObject.SetActive(true); // Inactive는 에러 사유가 됨.
					}
				}
				for (; i < childList.Count; i++) {
					if (childList[i].childCount > 0) {
						childList[i].GetChild(0).gameObject.SetActive(false);
					} else {
						childList[i].gameObject.SetActive(false);
					}
				}
			}

			// All state icons are hidden first, so exactly one at most is visible after the
			// switch.
			StageStateIconClear();
            switch (state) {
                case eCampaignStageState.CHALLENGE_ABLE:
	                if (swordSprite) {
		                swordSprite.gameObject.SetActive(true);
	                }
	                break;
                case eCampaignStageState.CLEAR:
	                if (flagSprite) {
		                flagSprite.gameObject.SetActive(true);
	                }
                    break;
                case eCampaignStageState.LOCK:
	                if (lockSprite) {
		                lockSprite.gameObject.SetActive(true);
	                }
                    break;
                case eCampaignStageState.BOSS:
	                if (bossSprite) {
		                bossSprite.gameObject.SetActive(true);
	                }
					if (stageLabel) {
						// Boss stages replace the chapter-stage number with the text BOSS.
						stageLabel.text = "BOSS";
					}
					break;
            }

			// Syncs the selection highlight with the current toggle state.
			ChangeBackground();
		}


        private void StageStateIconClear() {
            if (swordSprite) {
	            swordSprite.gameObject.SetActive(false);
            }
            if (flagSprite) {
	            flagSprite.gameObject.SetActive(false);
            }
            if (lockSprite) {
	            lockSprite.gameObject.SetActive(false);
            }
            if (bossSprite) {
	            bossSprite.gameObject.SetActive(false);
            }
        }


        /// <summary>
        /// The highlight follows the UIToggle only when a background sprite is assigned and the
        /// object has a toggle.
        /// </summary>
        public void ChangeBackground() {
			if (backgroundSprite) {
				UIToggle tmpUIToggle = gameObject.GetComponent<UIToggle>();
                if (tmpUIToggle) {
	                selectObj.SetActive(tmpUIToggle.value);
                }
            }
        }


        public void SetBackground(bool isEnable) {
			selectObj.SetActive(isEnable);
		}


        /// <summary>
        /// Requires a UIToggle on the same object.
        /// </summary>
        public bool GetToggleValue() {
			return gameObject.GetComponent<UIToggle>().value;
		}


		public void Clear() {
			if (stageLabel) {
				stageLabel.text = string.Empty;
			}
			if (stageNameLabel) {
				stageNameLabel.text = string.Empty;
			}
			if (starTable) {
				starTable.gameObject.SetActive(false);
			}
			StageStateIconClear();

			if (backgroundSprite) {
				// Restores the default background sprite bg_3.
				backgroundSprite.spriteName = "bg_3";
			}
		}
	}
}
