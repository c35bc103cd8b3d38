/*
 * Drives the player magic screen, which has a cast tab for equipping up to four magics with a rush
 * timer and an upgrade tab for levelling magics. Awake builds one category button per
 * eMagicCategory value and reads the Ruins building level once. Init asks the server for magic
 * levels and opens the cast tab only after they arrive, because both list builders index
 * mMagicLevels. Each equip, unequip, upgrade or instant request updates Avatar state from its
 * response and redraws the affected slots. mMagicSlot holds the last clicked slot, and the upgrade
 * button acts on it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TalvoVia.C2S;

namespace TalvoVia
{
	public class MagicUI : UI
	{
		public UIGrid categoryGrid;

		//category
		public GameObject categoryObj;

		//upgrade
		public GameObject upgradeObj;

		//castObj
		public GameObject castObj;

		public UIMagicSlot upgradeMagicSlot;
		public UIGrid upgradeMagicGrid;
		public UITable currentMagicTable;
		public UITable nextMagicTable;
		public UILabel currentMagicLabel;
		public UILabel currentDescLabel;
		public UILabel nextMagicLabel;
		public UILabel nextDescLabel;

		//castObj
		public UILabel castCountLabel;

		public UIMagicSlot castMagicSlot;
		public UIGrid castMagicGrid;
		public UIMagicSlot magicListSlot;
		public UIGrid magicListGrid;

		public GameObject selectObj;
		public GameObject instantObj;
		public UILabel instantPriceLabel;
		public UILabel castTimeLabel;


		/// <summary>
		/// Magic levels from the server, in the same order as DataManager.magicData, so index i of
		/// one matches index i of the other in both list builders.
		/// </summary>
		private int[] mMagicLevels;

		private UIMagicSlot mMagicSlot;
		/// <summary>
		/// Level of the Ruins building, or 0 when none exists, read once in Awake. It decides which
		/// magics are listed, which cast slots get the lock flag, how many magics can be equipped
		/// and whether an upgrade is allowed.
		/// </summary>
		private int ruinsLevel;


		void Awake()
		{
			Building building = Ground.Instance.GetBuildingByDataId("Ruins", 0);
			ruinsLevel = (building != null) ? building.level : 0;

			//category
			int categoryCount = Enum.GetNames(typeof(eMagicCategory)).Length;
			// The first button reuses the template itself and the rest are clones, which gives one
			// button per enum value.
			for (int i = 0; i < categoryCount; i++)
			{
				GameObject obj = null;
				if (i == 0)
				{
					obj = categoryObj;
				}
				else
				{
					obj = NGUITools.AddChild(categoryGrid.gameObject, categoryObj);
				}

				// Copied into a per-iteration local so each click lambda keeps its own category
				// instead of the loop variable's final value.
				eMagicCategory category = (eMagicCategory)i;
				UIEventTrigger click = NGUITools.AddMissingComponent<UIEventTrigger>(obj);
				EventDelegate.Set(click.onClick, () => { SetCategory(category); });

				UILabel label = obj.GetComponentInChildren<UILabel>();
				// The label key is UI_ plus the enum name upper-cased, so Magic_Cast reads
				// UI_MAGIC_CAST.
				label.text = Localization.GetText(string.Format("UI_{0}", category).ToUpper());
			}
			categoryGrid.repositionNow = true;
		}

		public override void Init(params object[] parms)
		{
			TopFrameUI.current.SetTitleText(Localization.GetText("UI_PLAYER_MAGIC"));
			TopFrameUI.current.SetActiveResources(false, false, true, false, true);

			PlayerMagicInfoRequest();
		}

		private void PlayerMagicInfoRequest()
		{
			var requestPacket = new PlayerMagicInfoRequest();
			Singleton<Network>.Instance.SendPacketAsync<PlayerMagicInfoRequest, PlayerMagicInfoResponse>(requestPacket, (PlayerMagicInfoRequest request, PlayerMagicInfoResponse response) =>
			{
				mMagicLevels = response.magicList;

				// Opening the cast tab here rather than in Init keeps the list builders from
				// reading mMagicLevels before it is filled.
				SetCategory(eMagicCategory.Magic_Cast);

			}, PacketSendType.Default);
		}

		private void SelectToggle(UIGrid grid, int childIndex)
		{
			Transform childTr = grid.transform.GetChild(childIndex);
			if (childTr)
			{
				UIToggle toggle = childTr.GetComponent<UIToggle>();
				if (toggle)
				{
					// instantTween is set around Set so the toggle jumps to its on state without
					// animating, then cleared for later user clicks.
					toggle.instantTween = true;
					toggle.Set(true, true);
					toggle.instantTween = false;
				}
			}
		}


		//category
		public void SetCategory(eMagicCategory category)
		{
			upgradeObj.SetActive(category == eMagicCategory.Magic_Upgrade);
			castObj.SetActive(category == eMagicCategory.Magic_Cast);

			switch (category)
			{
				case eMagicCategory.Magic_Cast:
					{
						SetMagicList();
						SetEquipMagics();
					}
					break;

				case eMagicCategory.Magic_Upgrade:
					{
						SetUpgrade();
					}
					break;
			}

			// Highlights the child whose index equals the enum value, which matches the order
			// Awake created the buttons in.
			SelectToggle(categoryGrid, (int)category);
		}

		//upgrade
		private void SetUpgrade()
		{
			// Existing grid children are reused by position and only missing ones are cloned from
			// the template, so repeated visits do not grow the grid.
			List<Transform> cachedList = upgradeMagicGrid.GetChildList();

			for (int i = 0; i < DataManager.magicData.Length; i++)
			{
				GameObject obj;

				if (i >= cachedList.Count)
				{
					obj = NGUITools.AddChild(upgradeMagicGrid.gameObject, upgradeMagicSlot.gameObject);
				}
				else
				{
					obj = cachedList[i].gameObject;
				}

				UIMagicSlot slot = obj.GetComponent<UIMagicSlot>();

				MagicData data = DataManager.GetMagicData(DataManager.magicData[i].id);
				// A magic is shown only when its first level's Ruins requirement is met; otherwise
				// the slot gets a null id and no click handler.
				if (ruinsLevel >= data.magicDefs[0].luinsLevel)
				{
					slot.Init(DataManager.magicData[i].id, mMagicLevels[i]);
					slot.onClickSlot = SelectUpgradeSlot;
				}
				else
				{
					slot.Init(null, mMagicLevels[i]);
				}
			}

			// Selection starts on the template slot and shows its upgrade view until the player
			// clicks a listed slot.
			mMagicSlot = upgradeMagicSlot;
			upgradeMagicSlot.UpgradeSelect();

			upgradeMagicGrid.repositionNow = true;
		}

		private void SetEquipMagics()
		{
			// Shows the equipped count against the fixed capacity of four.
			castCountLabel.text = Localization.GetTextFormat("UI_MAGIC_CAST_COUNT", Avatar.Instance.magics.Count, 4);

			List<Transform> cachedList = castMagicGrid.GetChildList();

			for (int i = 0; i < 4; i++)
			{
				GameObject obj;

				if (i >= cachedList.Count)
				{
					obj = NGUITools.AddChild(castMagicGrid.gameObject, castMagicSlot.gameObject);
				}
				else
				{
					obj = cachedList[i].gameObject;
				}

				UIMagicSlot slot = obj.GetComponent<UIMagicSlot>();
				// Slots past the equipped count get no magic; the flag is true for indices at or
				// above ruinsLevel, so with ruinsLevel 2 slots 2 and 3 get true.
				slot.Init(i >= Avatar.Instance.magics.Count ? null : Avatar.Instance.magics[i], i >= ruinsLevel);
				slot.onClickSlot = UnequipMagicSlot;
			}

			// Stopping every coroutine first keeps a single InstantMagic timer running each time
			// the slots are redrawn.
			StopAllCoroutines();
			StartCoroutine(InstantMagic());

			castMagicGrid.repositionNow = true;
		}

		private void SetMagicList()
		{
			List<Transform> cachedList = magicListGrid.GetChildList();

			for (int i = 0; i < DataManager.magicData.Length; i++)
			{
				GameObject obj;

				if (i >= cachedList.Count)
				{
					obj = NGUITools.AddChild(magicListGrid.gameObject, magicListSlot.gameObject);
				}
				else
				{
					obj = cachedList[i].gameObject;
				}

				UIMagicSlot slot = obj.GetComponent<UIMagicSlot>();
				MagicData data = DataManager.GetMagicData(DataManager.magicData[i].id);
				if (ruinsLevel >= data.magicDefs[0].luinsLevel)
				{
					// Unlike the upgrade list, this passes true as a third argument and wires
					// clicks to equipping.
					slot.Init(DataManager.magicData[i].id, mMagicLevels[i], true);
					slot.onClickSlot = EquipMagicSlot;
				}
				else
				{
					slot.Init(null, mMagicLevels[i]);
				}
			}

			magicListGrid.repositionNow = true;
		}

		private void SelectUpgradeSlot(UIMagicSlot slot)
		{
			mMagicSlot = slot;
			slot.UpgradeSelect();
		}

		private void EquipMagicSlot(UIMagicSlot slot)
		{
			mMagicSlot = slot;
			// Equipping needs one of the four slots free and fewer equipped magics than
			// ruinsLevel; failing either limit shows the same max-slot message.
			if(Avatar.Instance.magics.Count < 4)
			{
				if(slot.mMagic != null && Avatar.Instance.magics.Count < ruinsLevel)
				{
					MagicData data = DataManager.GetMagicData(slot.mMagic.id);
					int magicIndex = DataManager.GetMagicIndex(mMagicSlot.mMagic.id);
					// Picks the definition for the current level, capped at the last one: level 3
					// with five defs uses index 2, and level 7 uses index 4.
					int equipLevel = Mathf.Min(mMagicSlot.mMagic.level, data.magicDefs.Length) - 1;
					// The request is sent only for a magic found in DataManager and only when
					// relic covers that level's equip price.
					if(magicIndex >= 0 && Avatar.Instance.IsEnoughResource(TalvoVia.eResourceType.Relic, data.magicDefs[equipLevel].equipPrice, true))
					{
						PlayerMagicEquipRequest(magicIndex);
					}
				}
				else
				{
					SystemMessageUI.Show(Localization.GetText("UI_MAGIC_SLOT_MAX"));
				}
			}
			else
			{
				SystemMessageUI.Show(Localization.GetText("UI_MAGIC_SLOT_MAX"));
			}
		}
		private void PlayerMagicEquipRequest(int index)
		{
			var requestPacket = new PlayerMagicEquipRequest();
			requestPacket.magicListIndex = index;
			Singleton<Network>.Instance.SendPacketAsync<PlayerMagicEquipRequest, PlayerMagicEquipResponse>(requestPacket, (PlayerMagicEquipRequest request, PlayerMagicEquipResponse response) =>
			{
				if(response.result)
				{
					// On success the server's list and relic total replace local state, and the
					// cast slots and timer are rebuilt.
					Avatar.Instance.magics = response.magics;
					Avatar.Instance.relic.value = response.relic;

					SetEquipMagics();
				}

			}, PacketSendType.Default);
		}

		private void UnequipMagicSlot(UIMagicSlot slot)
		{
			mMagicSlot = slot;
			if(slot.mMagic != null)
			{
				float remainTime = GameTime.GetRemainTime(slot.mMagic.castEndTime);

				// The message differs for a magic that is still casting and one whose cast has
				// ended.
				string messageText = remainTime > 0 ? Localization.GetText("UI_MAGIC_UNEQUIP") : Localization.GetText("UI_DONE_MAGIC_UNEQUIP");
				PopupMessageBox.Show(string.Empty, messageText, eMessageBoxType.OK_CANCEL, () =>
				{
					// The index is looked up at confirmation time in the avatar's current equipped
					// list, not in the DataManager order used for equipping.
					int magicIndex = Avatar.Instance.magics.FindIndex(m => m == slot.mMagic);
					PlayerMagicUnequipRequest(magicIndex);
				});
			}
		}
		private void PlayerMagicUnequipRequest(int index)
		{
			var requestPacket = new PlayerMagicUnequipRequest();
			requestPacket.magicIndex = index;
			Singleton<Network>.Instance.SendPacketAsync<PlayerMagicUnequipRequest, PlayerMagicUnequipResponse>(requestPacket, (PlayerMagicUnequipRequest request, PlayerMagicUnequipResponse response) =>
			{
				if(response.result)
				{
					Avatar.Instance.magics = response.magics;
					Avatar.Instance.relic.value = response.relic;

					SetEquipMagics();
				}

			}, PacketSendType.Default);
		}

		/// <summary>
		/// Once per real-time second, shows the rush price and remaining time of the last equipped
		/// magic while its cast runs, with the select panel hidden. It ends when no magic is
		/// equipped or the remaining time goes negative, then shows the select panel again.
		/// </summary>
		private IEnumerator InstantMagic()
		{
			// One realtime wait object is reused on each tick, and it is unaffected by
			// Time.timeScale.
			WaitForSecondsRealtime wait = new WaitForSecondsRealtime(1f);
			while (Avatar.Instance.magics.Count > 0)
			{
				int lastIndex = Avatar.Instance.magics.Count - 1;
				float remainTime = GameTime.GetRemainTime(Avatar.Instance.magics[lastIndex].castEndTime);

				if (remainTime >= 0f)
				{
					instantObj.SetActive(true);
					selectObj.SetActive(false);

					// Remaining seconds are rounded up before conversion, so 0.2 seconds is priced
					// as 1.
					int price = SharedUtil.TimeToGem((int)System.Math.Ceiling(remainTime));

					if (instantPriceLabel)
						instantPriceLabel.text = price.ToString("#,##0");
					if (castTimeLabel)
						castTimeLabel.text = string.Format("{0:D2}:{1:D2}:{2:D2}", (int)(remainTime / 3600), (int)(remainTime % 3600) / 60, (int)(remainTime % 3600) % 60);
				}
				else
					break;

				yield return wait;
			}
			instantObj.SetActive(false);
			selectObj.SetActive(true);
		}

		//////////////////////////////////////////////////////////////
		//upgrade
		private void PlayerMagicUpgradeRequest(int index)
		{
			var requestPacket = new PlayerMagicUpgradeRequest();
			requestPacket.magicListIndex = index;
			Singleton<Network>.Instance.SendPacketAsync<PlayerMagicUpgradeRequest, PlayerMagicUpgradeResponse>(requestPacket, (PlayerMagicUpgradeRequest request, PlayerMagicUpgradeResponse response) =>
			{
				if(response.result)
				{
					mMagicLevels = response.magicList;
					Avatar.Instance.relic.value = response.relic;

					// Copies the new level from the returned list into the selected slot's magic,
					// then redraws the slot and plays its effect; this relies on mMagicSlot still
					// being the slot that was upgraded.
					mMagicSlot.mMagic.level = mMagicLevels[index];
					mMagicSlot.UpgradeSelect();
					mMagicSlot.ShowEffect();
				}

			}, PacketSendType.Default);
		}

		public void OnClick_MagicUpgrade()
		{
			if (mMagicSlot == null)
				return;

			MagicData data = DataManager.GetMagicData(mMagicSlot.mMagic.id);
			if (data != null)
			{
				// Index of the next level's definition, capped at the last one: level 2 with five
				// defs checks defs[2], and level 5 checks defs[4].
				int repetitionLevel = Mathf.Min(mMagicSlot.mMagic.level, data.magicDefs.Length - 1);
				// The Ruins requirement is checked before the level cap, so a maxed magic can
				// still show the Ruins message.
				if (ruinsLevel < data.magicDefs[repetitionLevel].luinsLevel)
				{
					SystemMessageUI.Show(Localization.GetText("UI_NEED_RUINS_UPGRADE"));

				}
				else if (mMagicSlot.mMagic.level < data.magicDefs.Length)
				{
					// The request goes out only if the magic is found in DataManager and relic
					// covers that level's level-up price.
					int magicIndex = DataManager.GetMagicIndex(mMagicSlot.mMagic.id);
					if (magicIndex >= 0 && Avatar.Instance.IsEnoughResource(TalvoVia.eResourceType.Relic, data.magicDefs[repetitionLevel].levelUpPrice, true))
					{
						PlayerMagicUpgradeRequest(magicIndex);
					}
				}
				else
				{
					SystemMessageUI.Show(Localization.GetText("UI_MAGIC_LEVEL_MAX"));
				}
			}
		}

		//////////////////////////////////////////////////////////////
		//castObj
		private void PlayerMagicInstantRequest()
		{
			var requestPacket = new PlayerMagicInstantRequest();
			Singleton<Network>.Instance.SendPacketAsync<PlayerMagicInstantRequest, PlayerMagicInstantResponse>(requestPacket, (PlayerMagicInstantRequest request, PlayerMagicInstantResponse response) =>
			{
				if(response.result)
				{
					// Instant finishing spends gems, so the gem total is taken from the response
					// before the slots redraw.
					Avatar.Instance.magics = response.magics;
					Avatar.Instance.gem.value = response.gem;
					SetEquipMagics();
				}

			}, PacketSendType.Default);
		}
		public void OnClick_Instant()
		{
			if(Avatar.Instance.magics.Count > 0)
			{
				int lastIndex = Avatar.Instance.magics.Count - 1;
				// Uses the same last-magic timer as InstantMagic, recomputed at click time.
				float remainTime = GameTime.GetRemainTime(Avatar.Instance.magics[lastIndex].castEndTime);

				if (remainTime >= 0f)
				{
					int price = SharedUtil.TimeToGem((int)System.Math.Ceiling(remainTime));

					string messageText = Localization.GetTextFormat("UI_MAGIC_INSTANT", price.ToString("#,##0"));
					PopupMessageBox.Show(string.Empty, messageText, eMessageBoxType.OK_CANCEL, () =>
					{
						// Gems are checked after the player confirms, against the price shown in
						// the box.
						if(Avatar.Instance.IsEnoughResource(TalvoVia.eResourceType.Gem, price, true))
						{
							PlayerMagicInstantRequest();
						}
					});
				}
			}
		}
	}
}
