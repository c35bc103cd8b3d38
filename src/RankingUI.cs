/*
 * Shows a ranking board with one tab per ranking category. Awake builds the tabs and a pool of
 * eight scroll rows, Init picks the first category, and SetCategory either reuses a cached server
 * reply or requests one. Each reply gets tied ranks computed in place and is cached per category.
 * SetInfo then starts the season countdown, fills the bottom slot with the player's own profile
 * and resets the scroll so OnInitializeItem can map rows to list entries. Tapping another player's
 * row fetches details into a popup, whose action requests that player's town and fades this screen
 * out.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

namespace TalvoVia
{
public class RankingUI : UI
{
	public UIGrid categoryGrid;
	/// <summary>
	/// Template tab. The first category reuses this object itself and every later category gets a
	/// clone, so a tab's child index equals its category value, which SetCategory relies on when it
	/// calls SelectToggle.
	/// </summary>
	public GameObject categoryObj;

	public UIScrollView scrollView;
	public UIWrapContentExt wrapContent;
	/// <summary>
	/// Serves both as the template for the scroll rows and, once SetInfo activates it, as the
	/// bottom slot showing the local player's own entry.
	/// </summary>
	public GameObject rankingSlotObj;

	public UILabel seasonRemainLabel;
	public GameObject timeRewardObj;
	public GameObject arenaResetNoticeObj;

	protected eRankingCategory mCategory;
	/// <summary>
	/// Replies cached per category for the lifetime of this UI, so each category is requested only
	/// once; cached player lists already carry the ranks computed in the reply callback.
	/// </summary>
	protected Dictionary<eRankingCategory, C2S.RankingListResponse> mRankingItemDic 
		= new Dictionary<eRankingCategory, C2S.RankingListResponse>();
	/// <summary>
	/// Player list currently bound to the scroll rows; OnInitializeItem reads it, so it should hold
	/// the list of the selected category.
	/// </summary>
	protected List<PM_RankingPlayer> mRankingItems;

	void Awake()
	{
		int length = Enum.GetNames(typeof(eRankingCategory)).Length;
		for (int i = 0; i < length; i++)
		{
			GameObject go;
			if (i == 0)
			{
				go = categoryObj;
			}
			else
			{
				go = NGUITools.AddChild(categoryGrid.gameObject, categoryObj);
			}

			var category = (eRankingCategory)i;

			// RaidGuild and BattleRoyal tabs are shown grayed out, with their toggle disabled and
			// no click handler, so tapping them selects nothing.
			if (category == eRankingCategory.RaidGuild ||
				category == eRankingCategory.BattleRoyal)
			{
				var toggle = go.GetComponent<UIToggle>();
				toggle.enabled = false;
				toggle.value = false;
			}
			else
			{
				var evt = NGUITools.AddMissingComponent<UIEventTrigger>(go);
				EventDelegate.Set(evt.onClick, delegate()
				{
					SetCategory(category);
				});
			}

			UILabel label = go.GetComponentInChildren<UILabel>();
			// Tab 0 has its own title key; the others build the key from the enum name, e.g. Arena
			// gives UI_RANKING_ARENA after ToUpper.
			if (i == 0)
			{
				label.text = Localization.GetText("UI_RAID_RANK_TITLE");
			}
			else
			{
				label.text = Localization.GetText(string.Format("UI_RANKING_{0}", category).ToUpper());
			}

			if (category == eRankingCategory.RaidGuild ||
				category == eRankingCategory.BattleRoyal)
			{
				label.color = Color.gray;
			}
		}
		categoryGrid.repositionNow = true;

		wrapContent.onInitializeItem += OnInitializeItem;

		// The template is active only while cloning, so the eight rows start active; it is then
		// hidden until SetInfo shows it as the own profile.
		rankingSlotObj.SetActive(true);
		for (int i = 0; i < 8; i++)
		{
			var go = NGUITools.AddChild(wrapContent.gameObject, rankingSlotObj);
			NGUITools.AddMissingComponent<UIDragScrollView>(go);
		}
		rankingSlotObj.SetActive(false);
	}

	public override void Init(params object[] parms)
	{
		base.Init(parms);

		// Closes any open popup and deselects the town building before the ranking screen takes
		// over.
		if (PopupUI.current != null)
		{
			PopupUI.current.Close(true);
		}

		if (TownMain.Instance)
		{
			TownMain.Instance.DeleteOrDeselectBuilding();
		}

		TopFrameUI.current.SetTitleText(Localization.GetText("UI_RANKING"));
		TopFrameUI.current.SetActiveResources(true, true, false, true, true);

		Singleton<UIManager>.Instance.useThumbnailPool = true;

		var firstCategory = eRankingCategory.RaidPlayer;
		// An optional first parameter chooses the opening category; without it the raid player
		// ranking opens.
		if (parms.Length > 0)
		{
			firstCategory = (eRankingCategory)parms[0];
		}

		SetCategory(firstCategory);
	}

	void SelectToggle(UIGrid grid, int childIndex)
	{
		var child = grid.GetChild(childIndex);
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

	public void SetCategory(eRankingCategory category)
	{
		SelectToggle(categoryGrid, (int)category);

		// The async callback caches the reply under the category it was requested for, and only
		// shows it if that category is still selected.
		this.mCategory = category;

		// The time reward panel is shown only for the two raid categories, and the reset notice
		// only for Arena.
		if (category == eRankingCategory.RaidPlayer ||
			category == eRankingCategory.RaidGuild)
		{
			timeRewardObj.SetActive(true);
		}
		else
		{
			timeRewardObj.SetActive(false);
		}

		if (category == eRankingCategory.Arena)
		{
			arenaResetNoticeObj.SetActive(true);
		}
		else
		{
			arenaResetNoticeObj.SetActive(false);
		}

		C2S.RankingListResponse cachedResponse;
		// Cache miss: the list is requested, and the callback may run after the user has already
		// switched to another category.
		if (!mRankingItemDic.TryGetValue(mCategory, out cachedResponse))
		{
			C2S.RankingListRequest req = new C2S.RankingListRequest();
			req.category = mCategory;

			Network.Instance.SendPacketAsync<C2S.RankingListRequest, C2S.RankingListResponse>(
				req, 
				delegate (C2S.RankingListRequest request, C2S.RankingListResponse response)
				{
					// The previous list is kept so it can be restored if this reply belongs to a
					// category that is no longer selected.
					var previousItems = mRankingItems;
					mRankingItems = response.players;
					mRankingItemDic[request.category] = response;

					// Assigns zero-based competition ranks by comparing each score with the one
					// before it: equal neighbours share a rank, and the next different score skips
					// the tied positions. Example with scores 100, 90, 90, 80: ranks become 0, 1,
					// 1, 3, because at 80 the rank adds the one extra tie and then one more.
					int rank = 0;
					int equalOrder = 0;

					if (mRankingItems.Count > 0)
					{
						mRankingItems[0].rank = rank;
					}

					for (int i = 1; i < mRankingItems.Count; i++)
					{
						if (mRankingItems[i - 1].score != mRankingItems[i].score)
						{
							rank += equalOrder;
							rank++;
							equalOrder = 0;
						}
						else
						{
							equalOrder++;
						}

						mRankingItems[i].rank = rank;
					}

					// The reply stays cached and ranked, but the rows remain bound to the list
					// that is currently shown.
					if (request.category != mCategory)
					{
						mRankingItems = previousItems;
						return;
					}

					this.SetInfo(response);
				},
				PacketSendType.Default
			);
		}
		else
		{
			// Cache hit: the rows are rebound to the cached, already ranked list without a network
			// round trip.
			mRankingItems = cachedResponse.players;
			SetInfo(cachedResponse);
		}
	}

	void SetInfo(C2S.RankingListResponse response)
	{
		// Stops the countdown started for the previous category before starting one for this
		// reply.
		StopAllCoroutines();
		StartCoroutine(UpdateSeasonRemainTime(response.seasonEndDate, response.timeOffset));

		// Outside Arena, the season label is given a fixed message after the countdown has been
		// started.
		if (mCategory != eRankingCategory.Arena)
		{
			seasonRemainLabel.text = "시즌 보상은 추후 업데이트 됩니다.";
		}

		// The reply's own avatar entry gets the local player's identity fields filled in before it
		// is shown in the bottom slot.
		var avatar = response.avatar;
		
		avatar.uid = Avatar.Instance.uid;
		avatar.name = Avatar.Instance.name;
		avatar.race = Avatar.Instance.race;
		avatar.level = Avatar.Instance.level;
		avatar.guildName = Avatar.Instance.guildName;
		avatar.guildJoinState = Avatar.Instance.guildJoinState;
		
		// 하단에 내 프로필 뛰우기
		rankingSlotObj.SetActive(true);
		var profile = rankingSlotObj.GetComponent<UIRankingProfile>();
		profile.Init(mCategory, avatar);
		// Pulses the bottom slot background toward a light gray and back over 0.5 seconds, after a
		// 0.15 second delay, to highlight the player's own entry.
		var tween = TweenColor.Begin
		(
			profile.backgroundSprite.gameObject,
			0.5f,
			new Color(184f / 255f, 184f / 255f, 184f / 255f, 1f)
		);
		tween.delay = 0.15f;
		tween.style = UITweener.Style.PingPong;
		
		// Returns the scroll view to its start position with no momentum or spring, so a new list
		// opens at the top.
		var scrollViewT = scrollView.transform;
		scrollViewT.localPosition = new Vector3(-216f, -25f);
		
		scrollView.panel.clipOffset = Vector2.zero;
		scrollView.currentMomentum = Vector3.zero;
		scrollView.DisableSpring();
		
		// The wrap content counts down from 0, so minIndex is negative; realIndex 0..-(n-1) maps
		// to list index 0..n-1 in OnInitializeItem. A minIndex equal to maxIndex means no limit,
		// so a one-row list keeps -1.
		wrapContent.minIndex = response.players.Count > 1 ? -(response.players.Count - 1) : -1;
		wrapContent.WrapContent(true);
		wrapContent.SortBasedOnScrollMovement();
	}
	
	IEnumerator UpdateSeasonRemainTime(DateTime seasonEndDate, TimeSpan timeOffset)
	{
		// Updates once per real-time second, unaffected by time scale, and stops after the season
		// end passes. The remaining time is end minus (now plus timeOffset), truncated to whole
		// seconds.
		while (true)
		{
			if (GameTime.UtcNow > seasonEndDate)
			{
				break;
			}
			seasonRemainLabel.text = Localization.GetTextFormat(
				"UI_SEASON_END_REMAIN_TIME",
				Localization.GetTimeText((int)(seasonEndDate - (GameTime.UtcNow + timeOffset)).TotalSeconds, false));
			yield return new WaitForSecondsRealtime(1f);
		}
	}

	void OnInitializeItem(GameObject go, int wrapIndex, int realIndex)
	{
		// Rows count downward, so a realIndex of -3 shows list entry 3; rows past the end of the
		// list are left unchanged.
		int index = -realIndex;
		if (mRankingItems != null &&
			index < mRankingItems.Count)
		{
			SetElement(go, mRankingItems[index]);
		}
	}

	void SetElement(GameObject go, PM_RankingPlayer _PM_RankingPlayer)
	{
		var profile = go.GetComponent<UIRankingProfile>();
		profile.Init(mCategory, _PM_RankingPlayer);

		var evt = NGUITools.AddMissingComponent<UIEventTrigger>(go);
		// Set replaces any earlier handler, so a reused row opens only the player it currently
		// shows.
		EventDelegate.Set(evt.onClick, delegate()
		{
			OnClick_Detail(_PM_RankingPlayer);
		});	
	}

	/// <summary>
	/// Fades the whole screen out over 0.2 seconds, then closes all menus through the top frame.
	/// </summary>
	void Destroy()
	{
		TweenAlpha tween = TweenAlpha.Begin(gameObject, 0.2f, 0f);
		EventDelegate.Set(tween.onFinished, delegate() { TopFrameUI.current.CloseAllMenu(); });
	}

    // '자세히' 클릭하면 실제 랭킹 상세보기
	public void OnClick_Detail(PM_RankingPlayer _PM_RankingPlayer)
	{
		// The local player's own row opens no detail popup.
		if (_PM_RankingPlayer.uid == Avatar.Instance.uid)
		{
			return;
		}

		C2S.RankingDetailRequest req = new C2S.RankingDetailRequest();
		req.category = mCategory;
		req.uid = _PM_RankingPlayer.uid;
		Network.Instance.SendPacketAsync<C2S.RankingDetailRequest, C2S.RankingDetailResponse>(req, delegate (C2S.RankingDetailRequest request, C2S.RankingDetailResponse response)
		{
            // Rank and score are copied from the list row into the detail reply so the popup
            // matches the board; a reply with no player shows nothing.
            if (response.player != null)
            {
                response.player.rank = _PM_RankingPlayer.rank;
                response.player.score = _PM_RankingPlayer.score;

                PopupUI.CreateAsync<PopupArenaOpponentDetail>(mCategory, response.player, "UI_VISIT_TOWN",
                                                              new EventDelegate(delegate()
                    {
                        OnClick_NextStep(_PM_RankingPlayer);
                    })
                );
            }
		}, PacketSendType.Default);
	}

    // 상대 마을로 이동하자
    public void OnClick_NextStep(PM_RankingPlayer _PM_RankingPlayer)
    {
        // Requests the chosen player's town together with that player's ranking score, then fades
        // this screen out.
        Network.Instance.OtherTownInfoRequest(_PM_RankingPlayer, _PM_RankingPlayer.score);
        this.Destroy();
    }
}
}
