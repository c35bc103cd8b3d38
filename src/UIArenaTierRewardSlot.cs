/*
 * Shows one arena tier reward row and lets the player claim it from the server. Init reads the
 * tier's point threshold, reward item and quantity from DataManager.arenaTierData, compares the
 * threshold with the avatar's arena points, fills the labels and item view, then calls
 * ButtonChange. OnClick_RewardButton checks gold and hero capacity, then RewardRequest sends the
 * claim. The response handler writes the results into Avatar and Inventory and flips the row to
 * received.
 */
using DestMath;
using UnityEngine;

namespace TalvoVia
{
	public class UIArenaTierRewardSlot : MonoBehaviour
	{
		public UILabel needPointLabel;

		public UILabel tierLabel;

		public UISprite iconSprite;

		public UILabel nameLabel;

		public UILabel quantityLabel;

		public UISprite onButtonSprite;

		public UISprite offButtonSprite;

		public UISprite rewardSprite;

		/// <summary>
		/// True once this tier's reward is received, either passed to Init or set by a response; it
		/// blocks any further claim.
		/// </summary>
		private bool isReward;

		private bool isNeedPoint;

		private int rewardIdx;

		private int rewardQuantity;

		private ItemData itemData;

		private eResourceType resourceType;

		/// <summary>
		/// Set while a request is in flight so repeated taps send only one packet; cleared at the
		/// end of the response handler.
		/// </summary>
		private bool isReceive;

		public UIArenaTierRewardSlot()
		{
		}

		public void Init(int idx, bool isReward = false)
		{
			this.isReceive = false;
			this.rewardIdx = idx;
			this.isReward = isReward;
            // The tier label key is built from the index, so idx 3 looks up ARENA_TIER_3.
            this.tierLabel.text = Localization.GetText(string.Format("ARENA_TIER_{0}", idx));
			int point = DataManager.arenaTierData[this.rewardIdx].point;
			this.itemData = DataManager.GetItemData(DataManager.arenaTierData[this.rewardIdx].rewardItemId);
			this.rewardQuantity = DataManager.arenaTierData[this.rewardIdx].rewardQuantity;
			this.isNeedPoint = (Avatar.Instance.arenaPoint >= point);
			this.needPointLabel.text = Localization.GetTextFormat("UI_ARENA_NEED_POINT", new object[]
			{
				point
			});
			this.needPointLabel.color = ((!this.isNeedPoint) ? Const.UI_LABEL_COLOR_UNABLE : Color.green);
			this.iconSprite.spriteName = string.Empty;
			if (this.itemData != null)
			{
				// Resource rewards show "+quantity" in nameLabel and map stringValue to the enum
				// sent with the request; other items show "x quantity" in quantityLabel and send
				// None.
				if (this.itemData.type == ItemType.Resource)
				{
					if (this.itemData.stringValue == eResourceType.Gold.ToString())
					{
						this.resourceType = eResourceType.Gold;
					}
					else if (this.itemData.stringValue == eResourceType.Gem.ToString())
					{
						this.resourceType = eResourceType.Gem;
					}
					else if (this.itemData.stringValue == eResourceType.Scroll.ToString())
					{
						this.resourceType = eResourceType.Scroll;
					}
					else if (this.itemData.stringValue == eResourceType.Candy.ToString())
					{
						this.resourceType = eResourceType.Candy;
					}
					else if (this.itemData.stringValue == eResourceType.Trophy.ToString())
					{
						this.resourceType = eResourceType.Trophy;
					}
					this.nameLabel.text = "+" + this.rewardQuantity;
				}
				else
				{
					this.resourceType = eResourceType.None;
					this.quantityLabel.text = "x " + this.rewardQuantity;
				}
				UIItemView componentInChildren = base.GetComponentInChildren<UIItemView>();
				componentInChildren.Init(this.itemData, this.rewardQuantity);
			}
			else
			{
				this.resourceType = eResourceType.None;
				this.rewardQuantity = 0;
			}
			this.ButtonChange();
		}

		/// <summary>
		/// Received tiers show only rewardSprite with both buttons hidden; otherwise exactly one of
		/// the on/off buttons shows, chosen by whether the point threshold is met.
		/// </summary>
		private void ButtonChange()
		{
			this.rewardSprite.gameObject.SetActive(this.isReward);
			if (!this.isReward)
			{
				this.onButtonSprite.gameObject.SetActive(this.isNeedPoint);
				this.offButtonSprite.gameObject.SetActive(!this.isNeedPoint);
			}
			else
			{
				this.onButtonSprite.gameObject.SetActive(!this.isReward);
				this.offButtonSprite.gameObject.SetActive(!this.isReward);
			}
		}

		/// <summary>
		/// Taps on received or locked tiers are ignored. Gold already at capacity is refused, and
		/// gold that would overflow asks first: capacity 1000, gold 900 and reward 200 gives 1100,
		/// so the request goes out only after OK. Hero rewards are refused when free slots can't
		/// hold them: 50 slots, 48 heroes and 3 rewarded gives -1.
		/// </summary>
		public void OnClick_RewardButton()
		{
			if (this.isReward)
			{
				return;
			}
			if (!this.isNeedPoint)
			{
				return;
			}
			if (this.itemData != null)
			{
				switch (this.itemData.type)
				{
				case ItemType.Resource:
					if (this.itemData.stringValue == eResourceType.Gold.ToString())
					{
						int capacityTotal = Ground.Instance.GetCapacityTotal(eResourceType.Gold);
						if ((int)Avatar.Instance.gold >= capacityTotal)
						{
							SystemMessageUI.Show(Localization.GetText("UI_GET_GOLD_FAILURE_CAPACITY_MAX"));
							return;
						}
						if ((int)Avatar.Instance.gold + this.rewardQuantity > capacityTotal)
						{
							PopupMessageBox.Show(string.Empty, Localization.GetText("UI_GET_GOLD_OVER_CAPACITY"), eMessageBoxType.OK_CANCEL, delegate
							{
								this.RewardRequest();
							});
							return;
						}
					}
					break;
				case ItemType.Hero:
					if (Inventory.heroSlotNum - (Inventory.heroCaches.Count + this.rewardQuantity) < 0)
					{
						SystemMessageUI.Show(Localization.GetText("UI_NOT_ENOUGH_HERO_SLOT"));
						return;
					}
					break;
				}
			}
			this.RewardRequest();
		}

		private void RewardRequest()
		{
			if (this.isReceive)
			{
				return;
			}
			this.isReceive = true;
			TalvoVia.C2S.ArenaSeasonRewardRequest arenaSeasonRewardRequest = new TalvoVia.C2S.ArenaSeasonRewardRequest();
			arenaSeasonRewardRequest.rewardIdx = this.rewardIdx;
			arenaSeasonRewardRequest.resourceType = this.resourceType;
			Singleton<Network>.Instance.SendPacketAsync<TalvoVia.C2S.ArenaSeasonRewardRequest, TalvoVia.C2S.ArenaSeasonRewardResponse>(arenaSeasonRewardRequest, delegate(TalvoVia.C2S.ArenaSeasonRewardRequest request, TalvoVia.C2S.ArenaSeasonRewardResponse response)
			{
				if (this.itemData == null)
				{
					SystemMessageUI.Show(Localization.GetText("UI_DATA_EMPTY"));
				}
				else
				{
					// The server's totals replace the local gold, gem, scroll and candy values
					// instead of adding the reward to them.
					Avatar.Instance.gold.value = response.gold;
					Avatar.Instance.gem.value = response.gem;
					Avatar.Instance.scroll.value = response.scroll;
					Avatar.Instance.candy.value = response.candy;
					if (response.getItems != null)
					{
						foreach (PM_Item current in response.getItems)
						{
							Inventory.AddItem(current, true);
						}
					}
					if (response.getHeroes != null)
					{
						foreach (PM_Hero current2 in response.getHeroes)
						{
							Inventory.AddHero(HeroCache.FromPacket(current2));
						}
					}
				}
				// The row switches to received even when item data was missing, and isReceive is
				// released last.
				this.isReward = true;
				this.ButtonChange();
				this.isReceive = false;
			}, PacketSendType.Default);
		}
	}
}
