/*
 * Runs the arena lobby. Init clears the view and asks the server for an opponent list, which fills
 * a grid of reusable slots sorted by score with the recommended opponent last. LateUpdate keeps
 * the refresh button enabled only while gold covers the last price received. A challenge goes
 * through a detail popup, a formation check and a VR prompt, then a prepare request; on success
 * the player leaves town for an arena battle. A reply that lacks challenges offers a gem purchase
 * that retries the challenge, and stale or ended-season replies reload the list.
 */
using System.Collections.Generic;
using TalvoVia.C2S;
using UnityEngine;

namespace TalvoVia
{
	public class ArenaUI : UI
	{
		public UIGrid listGrid;
		public GameObject listSlot;

		public UIArenaProfile arenaProfile;
        
		public UILabel remainChallengeCountLabel;

		public UILabel listRefreshCostLabel;
		public UIButton refreshButton;

		/// <summary>
		/// Price from the latest list reply; LateUpdate compares it with gold every frame.
		/// </summary>
		private int mRefreshPrice;
		/// <summary>
		/// Last applied refresh state, so LateUpdate only touches the button and label when it
		/// flips.
		/// </summary>
		private bool mRefreshEnable;

        private int mRemainChallengeCount;

		public override void Init(params object[] parms)
		{
			TopFrameUI.current.SetTitleText(Localization.GetText("UI_ARENA"));
            TopFrameUI.current.SetActiveResources(true, true, false, true, true);

			listRefreshCostLabel.text = string.Empty;

			arenaProfile.Clear();

			OpponentListRequest(false);
		}

		/// <summary>
		/// With refresh false the slots fade in one by one; with true they are only reactivated.
		/// Either way the reply updates gold, arena points and challenge count.
		/// </summary>
		private void OpponentListRequest(bool refresh)
		{
			ArenaOpponentListRequest request = new ArenaOpponentListRequest();
			request.refresh = refresh;
			Singleton<Network>.Instance.SendPacketAsync<ArenaOpponentListRequest, ArenaOpponentListResponse>(request, delegate(ArenaOpponentListRequest _request, ArenaOpponentListResponse response)
			{
				if (response.result == peArenaBattleResult.SUCCESS)
				{
					// The count is shown against a fixed maximum of 5 and is coloured as unable
					// when none remain.
					remainChallengeCountLabel.text = Localization.GetTextFormat("UI_MIN_PER_MAX", response.remainChallengeCount, 5);
                    remainChallengeCountLabel.color = response.remainChallengeCount == 0 ? Const.UI_LABEL_COLOR_UNABLE : Color.white;
					mRemainChallengeCount = response.remainChallengeCount;
					listRefreshCostLabel.text = Localization.GetNumberText(response.refreshPrice);
					listRefreshCostLabel.color = Avatar.Instance.gold.value >= mRefreshPrice ? Color.white : Const.UI_LABEL_COLOR_UNABLE;
					mRefreshPrice = response.refreshPrice;

					Avatar.Instance.gold.value = response.gold;
					Avatar.Instance.arenaPoint = response.arenaPoint;
					arenaProfile.Init(response.arenaPoint, false);

					int j;

					// Reactivates slots hidden by a previous fill before they are collected for
					// reuse.
					for (j = 0; j < listGrid.transform.childCount; j++)
						listGrid.transform.GetChild(j).gameObject.SetActive(true);

					List<Transform> children = listGrid.GetChildList();

					// The recommended opponent sorts after everyone else, and the rest sort by
					// ascending score: scores 300 and 100 with a recommended 200 give 100, 300,
					// 200.
					response.opponents.Sort((PM_ArenaPlayer x, PM_ArenaPlayer y) => x.uid == response.recommendId ? 1 : (y.uid == response.recommendId ? -1 : x.score.CompareTo(y.score)));

					// The template is activated so that copies added from it start active.
					listSlot.SetActive(true);
					for (j = 0; j < response.opponents.Count; j++)
					{
						GameObject child;

						// Existing children are reused in order; only opponents beyond the current
						// child count get new slots.
						if (j >= children.Count)
						{
							child = NGUITools.AddChild(listGrid.gameObject, listSlot);
						}
						else
						{
							child = children[j].gameObject;
						}

						if (refresh == false)
						{
							// Each slot starts transparent and fades in over 0.2 seconds, delayed
							// 0.1 seconds per index, so slot 3 begins at 0.3 seconds.
							child.transform.localPosition = Vector3.zero;

							UIRect uiPanel = child.GetComponent<UIRect>();
							uiPanel.alpha = 0.0f;

							TweenAlpha tween = TweenAlpha.Begin(child, 0.2f, 1.0f, 0.0f);
							tween.delay = 0.1f * j;
						}
						else
						{
							child.gameObject.SetActive(true);
						}

						bool isRecommend = response.opponents[j].uid == response.recommendId;

						UIArenaOpponentSlot opponentSlot = child.GetComponent<UIArenaOpponentSlot>();
						// The last argument is true for ordinary slots and recommendEnable for the
						// recommended one.
						opponentSlot.Init(response.opponents[j], j, isRecommend, isRecommend ? response.recommendEnable : true);

						// Copied on each iteration so that each click handler keeps its own
						// opponent rather than the loop variable.
						PM_ArenaPlayer pm_ArenaPlayer = response.opponents[j];
						if (isRecommend == false || response.recommendEnable)
						{
							EventDelegate.Set(opponentSlot.challengeButton.onClick, delegate ()
							{
								OnClick_OpponentSlot(pm_ArenaPlayer);
							});
						}
						else
						{
							// A recommended opponent that is not enabled only shows a message
							// instead of opening the challenge popup.
							EventDelegate dlg = new EventDelegate((EventDelegate.Callback)delegate ()
							{
								SystemMessageUI.Show(Localization.GetText("UI_ARENA_RECOMMEND_BEAT"));
							});
							EventDelegate.Set(opponentSlot.challengeButton.onClick, dlg);
						}
					}

					// Hides leftover slots when the new list is shorter than the grid.
					for (; j < children.Count; j++)
					{
						children[j].gameObject.SetActive(false);
					}

					listGrid.repositionNow = true;

					if (response.opponents.Count == 0)
					{
						SystemMessageUI.Show(Localization.GetText("UI_OPPONENT_NOT_EXISTS"));
					}
				}
				else if (response.result == peArenaBattleResult.NOT_ENOUGH_COST)
				{
					SystemMessageUI.Show(Localization.GetText("UI_INSUFFICIENT_GOLD"));
				}
				else if (response.result == peArenaBattleResult.ARENA_HALL_NOT_FOUND)
				{
					SystemMessageUI.Show(Localization.GetTextFormat("UI_BUILDING_REQUIRED", Localization.GetText("ArenaHall")));
				}
				else
				{
					// Other results map to a text key built from the enum name, e.g. CACHE_EXPIRED
					// becomes UI_CACHE_EXPIRED.
					SystemMessageUI.Show(Localization.GetText("UI_" + response.result.ToString().ToUpper()));
				}
			});
		}

		private void Destroy()
		{
			EventDelegate.Set(TweenAlpha.Begin(base.gameObject, 0.2f, 0.0f, 0.0f).onFinished, delegate
			{
				Singleton<UIManager>.Instance.Destroy(this);
			});
		}

		private void LateUpdate()
		{
			// Polled each frame, so gold spent or earned elsewhere enables or disables refresh
			// without another list request.
			bool isEnough = Avatar.Instance.gold.value >= mRefreshPrice;
			if (mRefreshEnable != isEnough)
			{
				mRefreshEnable = isEnough;
				refreshButton.isEnabled = isEnough;

				listRefreshCostLabel.color = isEnough ? Color.white : Const.UI_LABEL_COLOR_UNABLE;
			}
		}

		public void BuyAndChallenge(PM_ArenaPlayer _PM_ArenaPlayer)
		{
			// The 150-gem check runs locally before the request; the same price appears in the
			// purchase prompt in OnClick_Challenge.
			if (Avatar.Instance.IsEnoughResource(eResourceType.Gem, 150, true) == false)
			{
				return;
			}

			ArenaChallengeBuyRequest request = new ArenaChallengeBuyRequest();
			Singleton<Network>.Instance.SendPacketAsync<ArenaChallengeBuyRequest, ArenaChallengeBuyResponse>(request, delegate(ArenaChallengeBuyRequest _request, ArenaChallengeBuyResponse response)
			{
				if (response.result == peArenaBattleResult.SUCCESS)
				{
					Avatar.Instance.gem.value = response.gem;

					// After a successful purchase the challenge is retried from the formation
					// check onward, including the VR prompt.
					OnClick_Challenge(_PM_ArenaPlayer);
				}
				else if (response.result == peArenaBattleResult.NOT_ENOUGH_COST)
				{
					SystemMessageUI.Show(Localization.GetText("UI_INSUFFICIENT_GEM"));
				}
				else
				{
					SystemMessageUI.Show(Localization.GetText("UI_CANT_BUY"));
				}
			});
		}

		public void OnClick_Refresh()
		{
			// Uses the flag cached by LateUpdate rather than rechecking gold.
			if (mRefreshEnable)
			{
				OpponentListRequest(true);
			}
			else
			{
				SystemMessageUI.Show(Localization.GetText("UI_INSUFFICIENT_GOLD"));
			}
		}

		public void OnClick_TeamSetting()
		{
			TopFrameUI.current.CreateMenu<HeroFormationUI>(eFormationGroup.Arena);
		}

		public void OnClick_OpponentSlot(PM_ArenaPlayer _PM_ArenaPlayer)
		{
			PopupUI.CreateAsync<PopupArenaOpponentDetail>(eRankingCategory.Arena, _PM_ArenaPlayer, "UI_CHALLENGE", new EventDelegate(delegate ()
			{
				OnClick_Challenge(_PM_ArenaPlayer);
			}));
		}

		public void OnClick_Challenge(PM_ArenaPlayer _PM_ArenaPlayer)
		{
			// An empty arena formation stops the challenge and opens the formation screen instead.
			if (Avatar.Instance.GetFormationMainHeroIds(eFormationGroup.Arena).Length == 0)
			{
				SystemMessageUI.Show(Localization.GetText("UI_BATTLE_HERO_FORMATION_ZERO"));
				TopFrameUI.Create<HeroFormationUI>(eFormationGroup.Arena);
				return;
			}

            string string09 = "VR모드로 진행하시겠습니까?";

            // The text stays as initialised only for the Korean language setting; any other
            // language gets the English question.
            if( GameSetting.Instance.language != SystemLanguage.Korean )
            {
                string09 = "Do you want to proceed to VR mode?";
            }

            PopupMessageBox.ShowEx(string.Empty, string09, eMessageBoxType.OK_CANCEL, delegate(eMessageBoxResult result )
            {
                // Either answer sets the camera VR flag and goes on to the prepare request; cancel
                // does not abort the challenge.
                if (result == eMessageBoxResult.OK)
                {
                    TownMain.Instance.rtsCamera.m_bVRModeOnOff = true;
                }
                else
                {
                    TownMain.Instance.rtsCamera.m_bVRModeOnOff = false;
                }

                ArenaBattlePrepareRequest request = new ArenaBattlePrepareRequest();
                request.uid = _PM_ArenaPlayer.uid;
                Singleton<Network>.Instance.SendPacketAsync<ArenaBattlePrepareRequest, ArenaBattlePrepareResponse>(request, delegate (ArenaBattlePrepareRequest _request, ArenaBattlePrepareResponse response)
                {
                    if (response.result == peArenaBattleResult.SUCCESS)
                    {
                        // Quest progress is counted on a successful prepare, before the battle
                        // itself is played.
                        Inventory.QuestUpdate("playArena", 1);

                        TopFrameUI.current.CloseCurrentMenu();
                        TownMain.Instance.Leave(delegate
                        {
                            Singleton<GameMain>.Instance.SetMode(eGameMode.Battle, eBattleMode.Arena, response);
                        });
                    }
                    else
                    {
                        switch (response.result)
                        {
                            case peArenaBattleResult.NOT_ENOUGH_COST:
                                // Offers a gem purchase; confirming calls BuyAndChallenge for the
                                // same opponent.
                                string content = Localization.GetText("UI_CANT_CHALLENGE") + "\n" + Localization.GetTextFormat("UI_REMAIN_BUY", 150) + "\n\n" + Localization.GetTextFormat("UI_REMAIN_BUY_COUNT", response.remainChallengeBuyCount);
                                PopupMessageBoxEx.Show(content, eMessageBoxType.OK_CANCEL, () =>
                                {
                                    BuyAndChallenge(_PM_ArenaPlayer);
                                });
                                break;
                            case peArenaBattleResult.CACHE_EXPIRED:
                                SystemMessageUI.Show(Localization.GetText("UI_ARENA_CACHE_EXPIRED"));
                                // Both cases reload the list as a first load, so the slots fade in
                                // again.
                                OpponentListRequest(false);
                                break;
                            case peArenaBattleResult.ARENA_END_SEASON:
                                SystemMessageUI.Show(Localization.GetText("UI_ARENA_END_SEASON"));
                                OpponentListRequest(false);
                                break;
                            default:
                                SystemMessageUI.Show(Localization.GetText("UI_" + response.result.ToString().ToUpper()));
                                break;
                        }
                    }
                });
            });
		}

		public void OnClick_TierReward()
		{
			PopupUI.CreateAsync<PopupArenaTierReward>();
		}

		public void OnClick_Ranking()
		{
			TopFrameUI.Create<RankingUI>(eRankingCategory.Arena);
		}
	}
}
