/*
 * Plays the hero hiring result sequence. Init resets the skip and next flags, discards earlier
 * models and starts Process. On first use, Process loads the Gacha scene, makes it active, finds
 * its HeroGachaEffectControl and dims the back UI. It then reveals the heroes in random order,
 * waiting for Next unless Skip was pressed. Each model comes from SpawnHero's uid cache, and when
 * more than one hero was hired, a slot card flies to its target. Close destroys the models,
 * restores the previous active scene, unloads the gacha scene and re-shows the follow UI hidden in
 * Start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static TalvoVia.Data;
using TalvoVia.C2S;
using DarkTonic.MasterAudio;

namespace TalvoVia
{
	public class PopupHeroHireResult : PopupUI
	{
		public UILabel heroNameLabel;
		public UILabel statusLabel;
		public UIButton closeButton;
		public UIButton nextButton;
		public UIButton[] purchaseButtons;
		public UIShopItemView[] shopItemViews;
		public GameObject heroCountObj;
		public UILabel heroCountLabel;
		public UIButton skipButton;
		public UIPanel flickerPanel;
		public GameObject heroSlotObj;
		public Transform[] heroSlotTargets;
		public UIButton purchaseButton;

		protected UIShopItemView shopItemView;
		protected UnityEngine.SceneManagement.Scene mGachaScene;
		protected UnityEngine.SceneManagement.Scene mActiveBackupScene;
		protected HeroGachaEffectControl mGachaEffectControl;
		protected GameObject mHeroObj;

		/// <summary>
		/// Slot cards are reused across Process runs by index; extra cards are added as needed, and
		/// DestroyHeroes only hides them.
		/// </summary>
		protected List<GameObject> mHeroSlotObjs = new List<GameObject>();
		/// <summary>
		/// Spawned models are keyed by hero uid, so revisiting a hero reuses its model;
		/// DestroyHeroes destroys the models and clears the map.
		/// </summary>
		protected Dictionary<string, GameObject> mHeroObjs = new Dictionary<string, GameObject>();

		protected bool mSkip = false;
		protected bool mNext = false;

		/// <summary>
		/// True when the popup opened over the PortalMap scene. In that case PortalMapUI is hidden
		/// during the sequence and re-shown on close, and the purchase view is not offered.
		/// </summary>
		bool mIsPotalScene = false;

		public eShopCategory shopCategory
		{
			get;
			set;
		}

		protected override void Awake()
		{
			playShowTween = false;
			closeButton.gameObject.SetActive(false);
			nextButton.gameObject.SetActive(false);

			foreach (var obj in shopItemViews)
				obj.gameObject.SetActive(false);

			heroCountObj.SetActive(false);
			skipButton.gameObject.SetActive(false);

			heroSlotObj.SetActive(false);

			base.Awake();
		}

		void Start()
		{
			UITargetFollow.HideAll();
		}

		public override void Init(params object[] parms)
		{
			var heroes = (List<PM_Hero>)parms[0];
			shopCategory = (eShopCategory)parms[1];
			var shopItem = (PM_ShopItem)parms[2];

			mSkip = false;
			mNext = false;
			// This is null on the first Init, because the effect control is found only after
			// Process loads the scene.
			if (mGachaEffectControl != null)
				mGachaEffectControl.SetSkip(mSkip);

			this.DestroyHeroes();
			StartCoroutine(Process(heroes, shopItem));
		}

		public override void OnClick_CloseButton()
		{
			// 포탈맵 에서온 창인지 체크.
			if (mIsPotalScene)
			{
				PortalMapUI potalUI = UIManager.Instance.GetUI<PortalMapUI>();
				if (potalUI)
				{
					potalUI.gameObject.SetActive(true);
				}
			}
			// 광고 띄우기.
			AdMobManager.Instance.ShowInterstitial();

			this.Close(true);
		}

		IEnumerator Process(List<PM_Hero> heroes, PM_ShopItem shopItem)
		{
			int i;

			flickerPanel.alpha = 0;
			mIsPotalScene = false;
			// The scene is loaded once per popup instance; later Init calls reuse it and its
			// effect control.
			if (mGachaScene == default(UnityEngine.SceneManagement.Scene))
			{
				yield return new WaitForSeconds(0.1f);

				mActiveBackupScene = SceneManager.GetActiveScene();
				if( mActiveBackupScene.name.CompareTo("PortalMap") == 0 )
				{
					PortalMapUI potalUI = UIManager.Instance.GetUI<PortalMapUI>();
					if (potalUI)
					{
						potalUI.gameObject.SetActive(false);
					}
					mIsPotalScene = true;
				}

				AssetBundleLoadOperation request = AssetBundleManager.LoadLevelAsync("gacha", "Gacha", true);
				if(request != null)
				{
					yield return StartCoroutine(request);
				}

				mGachaScene = SceneManager.GetSceneByName("Gacha");
				SceneManager.SetActiveScene(mGachaScene);

				GameObject[] gachaSceneObjs = mGachaScene.GetRootGameObjects();
				for(i=0; i < gachaSceneObjs.Length; i++)
				{
					// Takes the first root object that carries HeroGachaEffectControl. The effect
					// and spawn steps below need it, so the scene must contain one.
					mGachaEffectControl = gachaSceneObjs[i].GetComponent<HeroGachaEffectControl>();
					if (mGachaEffectControl != null)
					{
						break;
					}
				}

				ShowBackUI(false);
			}

			// An item with free purchases uses the first button and shop view; any other item uses
			// the second.
			int purchaseType = shopItem.freeMax > 0 ? 0 : 1;
			purchaseButton = purchaseButtons[purchaseType];

			shopItemView = shopItemViews[purchaseType];

			closeButton.gameObject.SetActive(false);
			shopItemView.gameObject.SetActive(false);
			heroCountObj.SetActive(false);
			statusLabel.text = string.Empty;

			// Preset to true so the first hero starts without waiting for a Next click.
			mNext = true;

			var panel = GetComponent<UIPanel>();

			i = -1;

			foreach (var ph in heroes.AsRandom())
			{
				++i;

				// Checks every frame until OnClick_Next or OnClick_Skip sets its flag.
				while (!mSkip && !mNext)
				{
					yield return Const.WAIT_FOR_END_OF_FRAME;
				}
				mNext = false;

				if (mHeroObj != null)
				{
					mHeroObj.gameObject.SetActive(false);
					mHeroObj = null;
				}

				skipButton.gameObject.SetActive(true);
				nextButton.gameObject.SetActive(false);
				heroNameLabel.text = string.Empty;

				if (!mSkip)
				{
					// 다음 영웅 오픈 시 연출.
					if(shopItem.subCategory == 0)
					{
						yield return StartCoroutine(mGachaEffectControl.PlayEffect(i));
					}

					// Fades the flicker panel fully in and waits for alpha 1, so the model swap
					// happens under cover; the 0.3s fade below reveals it.
					TweenAlpha.Begin(flickerPanel.cachedGameObject, 0.15f, 1, 0);
					while (flickerPanel.alpha < 1)
					{
						yield return Const.WAIT_FOR_END_OF_FRAME;
					}
				}

				// 마지막 결과물 State 불러오기.
				if (!mSkip || i == heroes.Count - 1)
				{
					// Under skip, only the last hero is spawned, because mHeroObj was cleared
					// above and stays null for the others. Example: with three heroes and skip
					// pressed during the first, the second gets only a card and the third also
					// appears as a model.
					yield return StartCoroutine(this.SpawnHero(ph.uid));
					if (mHeroObj == null)
						continue;
				}

				GameObject slotObj = null;
				HeroData heroData = DataManager.GetHeroData(ph.dataId);
				if (heroData == null)
					continue;

				// Slot cards are used only when more than one hero was hired; a single hero shows
				// just its model.
				if (heroes.Count > 1)
				{
					// Reuses the pooled card at index i, or else creates one from the heroSlotObj
					// template.
					if (i < mHeroSlotObjs.Count)
					{
						slotObj = mHeroSlotObjs[i];
					}
					else
					{
						slotObj = NGUITools.AddChild(this.gameObject, heroSlotObj);
						mHeroSlotObjs.Add(slotObj);
					}

					slotObj.SetActive(true);

					var epicEffect = slotObj.transform.FindChild("Texture_EpicEffect");
					if (epicEffect)
						epicEffect.gameObject.SetActive(heroData != null && heroData.grade >= eHeroGrade.EPIC);

					slotObj.transform.localPosition = Vector3.zero;
					slotObj.SetActive(false);
				}


				if (!mSkip || i == heroes.Count - 1)
				{
					TweenAlpha.Begin(flickerPanel.cachedGameObject, 0.3f, 0, 0);
				}

				if (mHeroObj != null)
				{
					statusLabel.text = Localization.GetTextFormat("UI_HERO_SUMMON_PROGRESS", i + 1, heroes.Count);
					heroNameLabel.text = heroData.fullName;
					UIManager.SetHeroNameLabelColor(heroNameLabel, heroData);
					mHeroObj.SetActive(true);

					var anim = mHeroObj.GetComponentInChildren<Animator>(true);
					if (anim)
					{
						List<int> randomStates = new List<int>()
						{
							Const.ANIMATOR_STATE_BATTLE_ATTACK,
						};

						var overrideController = anim.runtimeAnimatorController as AnimatorOverrideController;
						// LevelUp becomes a candidate only when the override controller maps the
						// LevelUp clip to a clip with another name; otherwise the attack state is
						// always played.
						if (overrideController
							&& overrideController["LevelUp"] != null
							&& overrideController["LevelUp"].name != "LevelUp")
						{
							randomStates.Add(Const.ANIMATOR_STATE_TOWN_LEVEL_UP);
						}
						int selectedIdx = UnityEngine.Random.Range(0, randomStates.Count);
						anim.Play(randomStates[selectedIdx]);
					}

					// 등급별 꾸미기 추가.
					mGachaEffectControl.PlayGradeEffect(heroData.grade);
				}

				if(slotObj)
				{
					if (!mSkip)
					{
						yield return new WaitForSeconds(1.0f);
					}

					slotObj.SetActive(true);
					slotObj.GetComponent<UIPanel>().depth = panel.depth;
					var heroView = slotObj.GetComponent<UIHeroView>();
					if (heroView)
					{
						heroView.Init(ph);
					}

					var eventTrigger = NGUITools.AddMissingComponent<UIEventTrigger>(slotObj);
					EventDelegate.Set(eventTrigger.onClick, delegate ()
					{
						this.OnClick_HeroSlot(heroView);
					});

					if (mSkip)
					{
						// With skip, the card jumps straight to heroSlotTargets[i], so there must
						// be at least as many targets as heroes.
						TweenPosition.Begin(slotObj, 0, slotObj.transform.InverseTransformPoint(heroSlotTargets[i].position));
					}
					else
					{
						// Otherwise the card pops in from double size with a bounce, and moves to
						// its target only after the scale tween ends.
						slotObj.transform.localScale = Vector3.one * 2;
						TweenAlpha.Begin(slotObj, 0, 0);
						TweenAlpha.Begin(slotObj, 0.2f, 1);
						var scaleTween = TweenScale.Begin(slotObj, 0.5f, Vector3.one);
						scaleTween.method = UITweener.Method.BounceIn;
						while (scaleTween.enabled)
						{
							yield return Const.WAIT_FOR_END_OF_FRAME;
						}
						TweenPosition.Begin(slotObj, 0.3f, slotObj.transform.InverseTransformPoint(heroSlotTargets[i].position));
					}
				}

				// Both buttons are offered after each hero; the wait at the top of the loop
				// resumes on Next or Skip.
				skipButton.gameObject.SetActive(true);
				nextButton.gameObject.SetActive(true);
			}
			skipButton.gameObject.SetActive(false);
			nextButton.gameObject.SetActive(false);
			closeButton.gameObject.SetActive(true);
			// After the last hero, Close is always available, but the repurchase view appears only
			// outside the PortalMap case.
			if(mIsPotalScene == false)
			{
				shopItemView.gameObject.SetActive(true);
				shopItemView.Init(shopCategory, shopItem, 0);
			}

			statusLabel.text = Localization.GetText("UI_HERO_HIRE_COMPLETE");
			heroCountObj.SetActive(true);
			this.RefreshHeroInventory();
		}

		IEnumerator SpawnHero(string uid)
		{
			// A cache hit sets mHeroObj directly and a miss sets it to null; callers check
			// mHeroObj after this coroutine.
			if (mHeroObjs.TryGetValue(uid, out mHeroObj))
			{
				yield break;
			}

			mHeroObj = null;
			var heroCache = Inventory.GetHero(uid);
			if (heroCache == null)
				yield break;

			var heroData = DataManager.GetHeroData(heroCache.dataId);
			if (heroData == null)
				yield break;

			bool isLoaded = false;

			// Loading is callback-based, so isLoaded is polled each frame. A missing prefab leaves
			// mHeroObj null, and nothing is cached.
			StartCoroutine(AssetBundleManager.GetAssetAsync<GameObject>("character/hero/" + heroData.bundleName, "Model", (GameObject prefab) =>
			{
				if (prefab != null)
				{
					mHeroObj = (GameObject)Instantiate(prefab);
				}
				else
				{
					mHeroObj = null;
				}
				isLoaded = true;
			}));

			while (!isLoaded)
			{
				yield return null;
			}

			if(mHeroObj != null)
			{
				mHeroObjs.Add(uid, mHeroObj);
			}
			else
			{
				yield break;
			}


			Animator anim = mHeroObj.GetComponentInChildren<Animator>(true);
			if (anim)
			{
				anim.enabled = true;
			}
			// The model is parented to the effect control's spawn point and lowered by its
			// collider's centre height, so it stands on that point.
			mHeroObj.transform.parent = mGachaEffectControl.spawnObj.transform;

			var col = mHeroObj.GetComponent<BoxCollider>();
			if (col)
			{
				mHeroObj.transform.localPosition = new Vector3(0, -col.center.y, 0);
			}

			mHeroObj.transform.localRotation = Quaternion.identity;
			NGUITools.SetLayer(mHeroObj, 18);
		}

		private void DestroyHeroes()
		{
			foreach (var obj in mHeroObjs)
			{
				// Models are destroyed, while slot cards are only hidden for reuse.
				DestroyImmediate(obj.Value);
			}
			mHeroObjs.Clear();

			for (int i = 0; i < mHeroSlotObjs.Count; i++)
			{
				mHeroSlotObjs[i].SetActive(false);
			}
		}

		public void RefreshHeroInventory()
		{
			if (heroCountLabel)
			{
				heroCountLabel.text = string.Format("{0} / {1}",
					Inventory.heroCaches.Count, Inventory.heroSlotNum);
			}
		}

		public override void Close(bool destroy = true)
		{
			this.DestroyHeroes();

			if (mActiveBackupScene != default(UnityEngine.SceneManagement.Scene))
				SceneManager.SetActiveScene(mActiveBackupScene);

			if (mGachaScene != default(UnityEngine.SceneManagement.Scene))
				SceneManager.UnloadSceneAsync(mGachaScene);

			ShowBackUI(true);

			// Upgrade markers and HeroHall revival markers are shown again, since Start hid all
			// follow UI.
			foreach (var building in Ground.Instance.Buildings)
			{
				if (building.inUpgrade)
				{
					UITargetFollow.Show<UIUpgrade>(building.cachedTransform, building);
				}

				if (building.dataId == "HeroHall" && building.linkedHero != null && !building.linkedHero.info.isRevive)
				{
					UITargetFollow.Show<UIRevival>(building.linkedHero.cachedTransform, building.linkedHero);
				}
			}

			base.Close(destroy);
		}

		void ShowBackUI(bool show)
		{
			// Hiding sets alpha to 0.01 rather than 0; passing true restores full alpha.
			float alpha = show ? 1.0f : 0.01f;

			UIManager.Instance.popupBackpanel.alpha = alpha;
			if (TopFrameUI.current)
			{
				TopFrameUI.current.SetAlpha(alpha);
			}
		}

		IEnumerator PlayCardSound(float delay)
		{
			yield return new WaitForSeconds(delay);
			MasterAudio.PlaySound("Card", 1.0f, null, 0.0f, null, false, false);
		}

		public void OnClick_Next()
		{
			mNext = true;
		}

		public void OnClick_Skip()
		{
			mSkip = true;
			if (mGachaEffectControl != null)
				mGachaEffectControl.SetSkip(mSkip);
		}

		public void OnClick_Purchase()
		{
			// Purchasing is refused while the hero slots are full.
			if (Inventory.heroCaches.Count == Inventory.heroSlotNum)
			{
				SystemMessageUI.Show(Localization.GetText("UI_NOT_ENOUGH_HERO_SLOT"));
				return;
			}

			// The button stays disabled until the purchase request's callback runs.
			purchaseButton.isEnabled = false;

			Network.Instance.ShopItemPurchaseRequest(
				shopItemView.shopItem.id, shopItemView.shopItem.priceType,
				shopItemView.finalPrice, shopItemView.remainFreePurchaseCount,
				delegate()
				{
					purchaseButton.isEnabled = true;
				});
		}

		public void OnClick_HeroSlot(UIHeroView heroView)
		{
			// Slot cards respond only once the current hero is finished (Next or Close visible)
			// and a model is on screen; the tapped hero's model then replaces it.
			if (nextButton.gameObject.activeInHierarchy || closeButton.gameObject.activeInHierarchy)
			{
				if (mHeroObj != null)
				{
					mHeroObj.SetActive(false);
					StartCoroutine(SpawnHeroSlot(heroView));
				}
			}
		}

		protected IEnumerator SpawnHeroSlot(UIHeroView heroView)
		{
			yield return StartCoroutine(SpawnHero(heroView.uid));

			if (mHeroObj != null)
			{
				mHeroObj.SetActive(true);
				var heroCache = Inventory.GetHero(heroView.uid);
				if (heroCache != null)
				{
					HeroData heroData = DataManager.GetHeroData(heroCache.dataId);
					if (heroData != null)
					{
						heroNameLabel.text = heroData.fullName;
						UIManager.SetHeroNameLabelColor(heroNameLabel, heroData);
						yield break;
					}
				}
			}

			// Reached when the model, hero cache or hero data is missing, so the name is cleared.
			heroNameLabel.text = string.Empty;
		}

		public void OnClick_ExtendHeroInventory()
		{
			PopupUI.CreateAsync<PopupExtendHeroInventory>();
		}
	}
}
