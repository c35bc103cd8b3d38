/*
 * Drives the tomb raid screen, which has two modes: a ready panel for picking a difficulty and up
 * to 15 heroes, and a tomb panel that shows progress with either battle or shop controls. Init
 * hides both panels and asks the server for the current raid state, and the response callback
 * picks the mode from isCalculate and enterCount. Every handler shares mTombRaid, which server
 * responses replace and whose 15-slot heroIds array is edited in place while the team is formed.
 * Entering sends the chosen difficulty and team, calculating closes a run and opens a result
 * popup, and challenging hands the raid and a formation to battle mode.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace TalvoVia
{
	public class TombRaidUI : UI {

		public GameObject readyObj;
		public GameObject difficultyObj;
		public UIGrid difficultyGrid;
		public UIScrollView myHeroesScrollView;
		public UITable myHeroesTable;
		public GameObject myHeroObj;
		public UIScrollView tombHeroesScrollView;
		public UITable tombHeroesTable;
		public GameObject tombHeroObj;
		public UILabel tombHeroLabel;
		public GameObject tombObj;
		public UILabel stepStateLabel;
		public UILabel difficultyLabel;
		public UILabel reviveHeroLabel;
		public GameObject stepObj;
		public UIGrid stepGrid;
		public UIScrollView stepScrollView;
		public UIScrollBar stepScrollBar;
		public UIButton teamButton;
		public UIButton challengeButton;
		public GameObject battleObj;
		public GameObject shopObj;

		/// <summary>
		/// Stays null until the first data response arrives, so any handler that reads it depends
		/// on TombRaidDataRequest having completed.
		/// </summary>
		private PM_TombRaid mTombRaid;
		/// <summary>
		/// Key used by OnClick_Challenge to look up a formation in mTombRaid.formations; Init sets
		/// it to 0 and nothing else in this class changes it.
		/// </summary>
		private int mGroup;

		/// <summary>
		/// Builds one difficulty entry per tombRaidData record, reusing the template as entry 0 and
		/// cloning it under the grid for the rest, so child order matches record order.
		/// </summary>
		private void Awake()
		{
			// 難易度UIのセットアップ
			int count = DataManager.tombRaidData.Length;
			for(int loop = 0; loop < count; ++loop)
			{
				GameObject obj;
				// Copies loop so each click delegate captures its own value instead of the shared
				// loop variable.
				int index = loop;
				
				// 最初だったら既存のオブジェクトを使う
				if(loop == 0)
				{ obj = difficultyObj; }
				// 最初じゃなければクローンして生成する
				else
				{ obj = NGUITools.AddChild(difficultyGrid.gameObject, difficultyObj); }
				
				// クリックイベントを追加
				UIEventTrigger trigger = NGUITools.AddMissingComponent<UIEventTrigger>(obj);
				// Clicking an entry selects the toggle at the same child index, which relies on
				// the grid keeping creation order.
				EventDelegate.Set(trigger.onClick, delegate
				{ SelectToggle(difficultyGrid, index); });
				
				// テキスト設定
				UILabel[] nameDescLabels = obj.GetComponentsInChildren<UILabel>();
				// The localization key is 1-based, so entry 0 reads "TombRaid1"; the second label
				// copies the same text, so the template needs at least two child UILabels.
				nameDescLabels[0].text = Localization.GetText(string.Format("TombRaid{0}", loop + 1));
				nameDescLabels[1].text = nameDescLabels[0].text;
			}
		}

		public override void Init(params object[] parms)
		{
			TopFrameUI.current.SetTitleText(Localization.GetText("UI_TOMBRAID"));
			TopFrameUI.current.SetActiveResources(true, false, true, true, true);

			readyObj.SetActive(false);
			tombObj.SetActive(false);
			mGroup = 0;

			// Both panels stay hidden until the data response chooses a mode.
			TombRaidDataRequest();
		}

		/// <summary>
		/// Only entries below the Ruins building level are enabled: at level 3, entries 0 to 2 are
		/// white and usable, the rest are grey, and entry 2 (the highest unlocked) gets selected.
		/// </summary>
		private void SetReadyMode()
		{
			readyObj.SetActive(true);
			tombObj.SetActive(false);

			Building building = Ground.Instance.GetBuildingByDataId("Ruins", 0);

			// 難易度設定UI設定
			List<Transform> childList = difficultyGrid.GetChildList();
			for (int i = 0; i < childList.Count; i++)
            {
				UIToggle toggle = childList[i].GetComponent<UIToggle>();
				if (toggle) { toggle.enabled = i < building.level; }
				UISprite sprite = childList[i].GetComponent<UISprite>();
				sprite.color = (i < building.level) ? Color.white : Color.gray;
            }
			SelectToggle(difficultyGrid, building.level - 1);

			// Resets the team to 15 empty slots; AddTombHero, RemoveTombHero and OnClick_Enter all
			// assume this fixed length.
			mTombRaid.heroIds = new string[15];

			// Creates one tomb slot view per team slot; clicking a slot calls RemoveTombHero for
			// it.
			for (int loop = 0; loop < 15; ++loop)
			{
				GameObject obj;

				if(loop == 0)
				{ obj = tombHeroObj; }
				else
				{ obj = NGUITools.AddChild(tombHeroesTable.gameObject, tombHeroObj); }

				var heroView = obj.GetComponent<UIHeroView>();
				heroView.Init();
				heroView.onClickSlot = RemoveTombHero;
			}

			var heroes = Inventory.GetHeroes(true).ToList();
			
			heroes.Sort((x, y) =>
			{
				return x.CompareTo(y);
			});
			
			// Each owned hero gets a roster view: clicking adds the hero, and checkUsedFunc lets
			// the view mark heroes already on the team.
			for (int loop = 0; loop < heroes.Count; ++loop)
			{
				GameObject obj;
				
				if(loop == 0)
				{ obj = myHeroObj; }
				else
				{ obj = NGUITools.AddChild(myHeroesTable.gameObject, myHeroObj); }
				
				var heroView = obj.GetComponent<UIHeroView>();
				heroView.Init(heroes[loop]);
				heroView.onClickSlot = AddTombHero;
				heroView.checkUsedFunc = CheckTombHero;
			}

			int maxCount = 4;
			// Pads the roster with blank views: with 10 heroes, 10 % 4 is 2, so 2 blanks are
			// added, giving 12 views.
			int surplusCount = maxCount - heroes.Count % maxCount;

			for (int loop = 0; loop < surplusCount; ++loop)
			{
				GameObject obj = NGUITools.AddChild(myHeroesTable.gameObject, myHeroObj);
				var heroView = obj.GetComponent<UIHeroView>();
				heroView.Init();
			}

			myHeroesTable.Reposition();
			myHeroesScrollView.ResetPosition();
			tombHeroesTable.Reposition();
			tombHeroesScrollView.ResetPosition();
		}

		public void AddTombHero(UIHeroView heroView)
		{
			if(mTombRaid.heroIds.Count(id => !string.IsNullOrEmpty(id)) >= 15)
			{
				SystemMessageUI.Show(Localization.GetText("UI_ALLTEAMDONE"));
				return;
			}

			if(mTombRaid.heroIds.Any(id => (id == heroView.uid)))
			{
				SystemMessageUI.Show(Localization.GetText("UI_DUPLICATE_HERO"));
				return;
			}

			int tombHeroesCount = 0;
			// Leaves tombHeroesCount at the index just written, which then picks the matching tomb
			// view, so the table children must stay in heroIds order.
			for(; tombHeroesCount < mTombRaid.heroIds.Length; ++tombHeroesCount)
			{
				if( string.IsNullOrEmpty( mTombRaid.heroIds[tombHeroesCount] ) )
				{
					mTombRaid.heroIds[tombHeroesCount] = heroView.uid;
					break;
				}
			}

			heroView.usedSprite.gameObject.SetActive(CheckTombHero(heroView.uid));

			List<Transform> childList = tombHeroesTable.GetChildList();
			var view = childList[tombHeroesCount].GetComponent<UIHeroView>();
			view.Init(heroView.heroCache);
		}

		public void RemoveTombHero(UIHeroView heroView)
		{
			if(string.IsNullOrEmpty(heroView.uid))
			{ return; }

			// Rebuilds the team as a fresh 15-slot array with the removed hero dropped and gaps
			// closed: [A, B, C] minus B becomes [A, C, empty...].
			string[] heroIds = new string[15];
			int slotNo = 0;
			for(int i = 0; i < mTombRaid.heroIds.Length; i++)
			{
				if(string.IsNullOrEmpty(mTombRaid.heroIds[i])) { continue; }
				if(mTombRaid.heroIds[i] == heroView.uid) { continue; }
				heroIds[slotNo++] = mTombRaid.heroIds[i];
			}
			mTombRaid.heroIds = heroIds;

			heroView.Init();
			// Moving the cleared view to the end keeps the view order in step with the compacted
			// array, so the next AddTombHero index maps to the right view.
			heroView.transform.SetAsLastSibling();

			tombHeroesTable.Reposition();
			tombHeroesScrollView.ResetPosition();

			// The removed hero's roster view is a different object, so every used marker is
			// recomputed.
			UpdateUesdMyHero();
		}

		public void UpdateUesdMyHero()
		{
			List<Transform> childList = myHeroesTable.GetChildList();
			for (int i = 0; i < childList.Count; i++)
			{
				var view = childList[i].GetComponent<UIHeroView>();
				view.usedSprite.gameObject.SetActive(CheckTombHero(view.uid));
			}
		}

		/// <summary>
		/// True when any team slot equals heroId.
		/// </summary>
		public bool CheckTombHero(string heroId)
		{
			return mTombRaid.heroIds.Any(id=>(id == heroId));
		}

		/// <summary>
		/// Battle and shop modes differ only in which of battleObj and shopObj is shown.
		/// </summary>
		private void SetTombBattleMode()
		{
			readyObj.SetActive(false);
			tombObj.SetActive(true);

			battleObj.SetActive(true);
			shopObj.SetActive(false);
			
			SetTombRaid();
		}

		private void SetTombShopMode()
		{
			readyObj.SetActive(false);
			tombObj.SetActive(true);

			battleObj.SetActive(false);
			shopObj.SetActive(true);

			SetTombRaid();
		}

		private void SetTombRaid()
		{
			// Difficulty is 1-based, so tombRaidData is indexed with difficulty - 1.
			int maxStep = DataManager.tombRaidData[mTombRaid.difficulty - 1].stepDefs.Length;

			difficultyLabel.text = Localization.GetText("UI_DIFFICULTY") + " : " + 
				Localization.GetText(string.Format("TombRaid{0}", mTombRaid.difficulty));
			
			stepStateLabel.text = Localization.GetTextFormat("UI_STEP_STATE", mTombRaid.clearStep, maxStep);

			// The team and challenge buttons hide once clearStep reaches the step count.
			teamButton.gameObject.SetActive(mTombRaid.clearStep < maxStep);
			challengeButton.gameObject.SetActive(mTombRaid.clearStep < maxStep);

			int revive = 0;
			// The revive line always shows 0 out of 15 here.
			reviveHeroLabel.text = Localization.GetTextFormat("UI_REVIVE_HERO", revive, 15);
		}

		/// <summary>
		/// Creates one step slot per step from the template; isStepRewards needs at least as many
		/// entries as there are steps.
		/// </summary>
		private void SetTombStep()
		{
			int maxStep = DataManager.tombRaidData[mTombRaid.difficulty - 1].stepDefs.Length;
			
			for (int i = 0; i < maxStep; ++i)
			{
				GameObject obj;
				
				if(i == 0) { obj = stepObj; }
				else { obj = NGUITools.AddChild(stepGrid.gameObject, stepObj); }
				
				var stepSlot = obj.GetComponent<UITombStepSlot>();
				stepSlot.Init(i, mTombRaid.clearStep, mTombRaid.difficulty, mTombRaid.isStepRewards[i]);
			}
			
			stepGrid.Reposition();
			stepScrollView.ResetPosition();
			// Scrolls to the cleared fraction: 3 of 10 steps cleared gives 0.3.
			stepScrollBar.value = (float)mTombRaid.clearStep / (float)maxStep;
		}

		private void SelectToggle(UIGrid grid, int childIndex)
		{
			Transform trans = grid.GetChild(childIndex);
			
			if(trans)
			{
				UIToggle toggle = trans.GetComponent<UIToggle>();
				if (toggle)
				{
					// Turning instantTween on just around Set switches the toggle without
					// animation, then restores the normal behaviour.
					toggle.instantTween = true;
					toggle.Set(true);
					toggle.instantTween = false;
				}
			}
		}

		#region Packet

		private void TombRaidDataRequest()
		{
			var request = new C2S.TombRaidDataRequest();

			Singleton<Network>.Instance.SendPacketAsync<C2S.TombRaidDataRequest, C2S.TombRaidDataResponse>
				(request,
				 (re, response) =>
			{
				// On success: if the run is not calculated, show battle mode; if it is calculated
				// and enterCount is 0, show shop mode; otherwise show the ready panel. A failed
				// response leaves both panels hidden.
				if (response.result)
				{
					int ruinsLevel = response.ruinsLevel;
					mTombRaid = response.tombRaid;

					// 계산이 되어있지 않음 (진행중)
					if(!mTombRaid.isCalculate)
					{
						SetTombBattleMode();
						SetTombStep();
					}
					// (계산 결과창 or 상점창)
					else
					{
						// 상점창
						if(mTombRaid.enterCount == 0)
						{
							SetTombShopMode();
							SetTombStep();
						}
						// 입장창
						else
						{
							SetReadyMode();
						}
					}
				}
			},
				 PacketSendType.Default);
		}

		private void TombRaidEnterRequest()
		{
			List<Transform> childList = difficultyGrid.GetChildList();
			// Difficulty is the 1-based position of the first checked toggle: if the second toggle
			// is checked, difficulty is 2.
			int difficulty = (childList.FindIndex((Transform child) => (child.GetComponent<UIToggle>().value)) + 1);

			var request = new C2S.TombRaidEnterRequest();
			request.difficulty = difficulty;
			request.heroIds = mTombRaid.heroIds;
			
			Singleton<Network>.Instance.SendPacketAsync<C2S.TombRaidEnterRequest, C2S.TombRaidEnterResponse>
			(request,
			 (re, response) =>
			 {
				if (response.result)
				{
					mTombRaid = response.tombRaid;
					
					if(Avatar.Instance.lockHeroIds == null)
					{ Avatar.Instance.lockHeroIds = new List<string>(); }

					// Locks every returned team id in Avatar.lockHeroIds, skipping ids already
					// present.
					for (int loop = 0; loop < mTombRaid.heroIds.Length; ++loop)
					{
						if(!Avatar.Instance.lockHeroIds.Exists(id=>(id == mTombRaid.heroIds[loop])))
						{
							Avatar.Instance.lockHeroIds.Add(mTombRaid.heroIds[loop]);
						}
					}

					SetTombBattleMode();
					SetTombStep();
				} 
			 },
			 PacketSendType.Default);
		}

		/// <summary>
		/// Sends the current difficulty and clearStep; on success it copies the shop fields into
		/// mTombRaid, counts one "playRuins" quest progress, unlocks the team heroes and opens the
		/// result popup with the returned heroes.
		/// </summary>
		private void TombRaidCalculateRequest()
		{
			var request = new C2S.TombRaidCalculateRequest();
			request.difficulty = mTombRaid.difficulty;
			request.step = mTombRaid.clearStep;

			//Success
			Singleton<Network>.Instance.SendPacketAsync<C2S.TombRaidCalculateRequest, C2S.TombRaidCalculateResponse> (request,
			                                                                                                           (re, response) =>
			                                                                                                           {
				SetTombShopMode();

				if (response.result)
				{
					Inventory.QuestUpdate ("playRuins", 1);
					mTombRaid.isCalculate = response.isCalculate;
					mTombRaid.shopRenewalTime = response.shopRenewalTime;
					mTombRaid.shopRenewalCount = response.shopRenewalCount;
					mTombRaid.shopItems = response.shopItems;
					mTombRaid.shopIsPurchases = response.shopIsPurchases;

					if(Avatar.Instance.lockHeroIds != null && Avatar.Instance.lockHeroIds.Count > 0)
					{
						for (int loop = 0; loop < mTombRaid.heroIds.Length; ++loop)
						{
							if(Avatar.Instance.lockHeroIds.Exists(id=>(id == mTombRaid.heroIds[loop])))
							{
								Avatar.Instance.lockHeroIds.Remove(mTombRaid.heroIds[loop]);
							}
						}
					}

					PopupUI.CreateAsync<PopupTombCalculate>
					(
						mTombRaid.clearStep, mTombRaid.difficulty, response.heroes
					);
				}

			}, PacketSendType.Default);
		}

		/// <summary>
		/// Asks for the shop list without renewal and opens it in a special shop popup titled with
		/// the localized shop name.
		/// </summary>
		private void TombShopItemListRequest()
		{
			var request = new C2S.TombShopInfoRequest();
			request.isRenewal = false;

			//Success
			Singleton<Network>.Instance.SendPacketAsync<C2S.TombShopInfoRequest, C2S.TombShopInfoResponse>(request, 
			                                                                          (re, response) =>
			                                                                          {
				SetTombShopMode();

				if (response.result)
				{
					if(request.isRenewal)
					{
						Avatar.Instance.gem.value = response.gem;
					}

					string title = Localization.GetText("UI_TOMB_SHOP");
					PopupUI.CreateAsync<PopupSpecialShop>(title, response.shopInfo);
				}

			}, PacketSendType.Default);
		}

		#endregion

		#region UI Events

		public void OnClick_Enter()
		{
			// An empty team is refused; with 1 to 14 heroes the player must confirm, and a full
			// team of 15 enters at once.
			if(mTombRaid.heroIds == null || mTombRaid.heroIds.All(id => string.IsNullOrEmpty(id)))
			{
				SystemMessageUI.Show(Localization.GetText("UI_TOMB_TEAM_SETTING"));
				return;
			}

			List<Transform> childList = difficultyGrid.GetChildList();
			int difficulty = (childList.FindIndex((Transform child) => (child.GetComponent<UIToggle>().value)) + 1);

			if(mTombRaid.heroIds.Count(id => !string.IsNullOrEmpty(id)) != 15)
			{
				PopupMessageBox.Show(string.Empty,
				                     Localization.GetText("UI_TOMB_TEAM_EMPTY_SPACE"),
									 eMessageBoxType.OK_CANCEL,
				                     () =>
				{
					TombRaidEnterRequest ();
				});
			}
			else
			{
				TombRaidEnterRequest ();
			}
		}

		public void OnClick_Calculate()
		{
			string desc = Localization.GetText("UI_TOMBRAID_CALCULATE_DESC") + "\n" + Localization.GetText("UI_TOMBRAID_CALCULATE");
			
			PopupMessageBox.Show(string.Empty,
			                     desc,
			                     eMessageBoxType.OK_CANCEL,
			                     () =>
			{
				TombRaidCalculateRequest ();
			});
			
		}

		public void OnClick_Formation()
		{
			// Passes the team, hero HP rates and saved formations to the formation popup.
			PopupUI.CreateAsync<PopupTombFormation>
			(
				mTombRaid.heroIds, mTombRaid.heroHpRates, mTombRaid.formations
			);
		}

		public void OnClick_Challenge()
		{
			// Does nothing while the raid is calculated with no entries left, which is the shop
			// state.
			if(mTombRaid.isCalculate && mTombRaid.enterCount == 0) { return; }

			int maxStep = DataManager.tombRaidData[mTombRaid.difficulty - 1].stepDefs.Length;
			float duration = 0.5f;
			float curRate = stepScrollBar.value;
			float viewRate = (float)mTombRaid.clearStep / (float)maxStep;

			// Animates the step scroll bar from its current value to the cleared fraction over 0.5
			// seconds.
			DG.Tweening.DOTween.To(()=> curRate, x=>
			{
				curRate = x;
				stepScrollBar.value = curRate;
			}, viewRate, duration);

			// After the last step, the player is offered calculation; otherwise they confirm the
			// next step, numbered clearStep + 1.
			if(mTombRaid.clearStep >= maxStep)
			{
				string desc = Localization.GetText("UI_TOMBRAID_STEP_ALL_CLEAR") + "\n" + Localization.GetText("UI_TOMBRAID_CALCULATE");

				PopupMessageBox.Show(string.Empty,
				                     desc,
				                     eMessageBoxType.OK_CANCEL,
				                     () =>
				{
					OnClick_Calculate();
				});
			}
			else
			{
				string difficulty = Localization.GetText(string.Format("TombRaid{0}", mTombRaid.difficulty));
				
				PopupMessageBox.Show(string.Empty,
				                     Localization.GetTextFormat("UI_TOMBRAID_NEXT_STEP_CHALLENGE", difficulty, mTombRaid.clearStep + 1),
				                     eMessageBoxType.OK_CANCEL,
				                     () =>
				{
					string[] formation;
					// With no formation under mGroup, or one with only empty ids, the player is
					// sent to the formation popup instead of battle.
					if(!mTombRaid.formations.TryGetValue(mGroup, out formation) || formation.All(id=> string.IsNullOrEmpty(id)))
					{
						SystemMessageUI.Show(Localization.GetText("UI_FORMAION_EMPTY_HERO"));
						OnClick_Formation();
					}
					else
					{
						TopFrameUI.current.CloseCurrentMenu();

						// Closes the menu and leaves town first; battle starts in the callback
						// with the raid data and the chosen formation.
						TownMain.Instance.Leave(()=>
						{
							Singleton<GameMain>.Instance.SetMode(eGameMode.Battle, eBattleMode.TombRaid, mTombRaid, formation);
						});
					}
				});
			}
		}

		public void OnClick_Shop()
		{
			TombShopItemListRequest();
		}

		#endregion
	}
}
