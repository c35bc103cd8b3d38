/*
 * Reveals the contents of an opened chest. Init lays out one placeholder slot per content entry
 * using the chest's icon. ShowRewards then fills those slots in the same order with heroes or
 * items and plays an effect for each. It adds the contents to the inventory and finally sets the
 * avatar's resource totals to the values passed in. If there are no entries, the reveal runs at
 * once; otherwise the player starts it with the show-reward button.
 */
namespace TalvoVia
{
	using C2S = TalvoVia.C2S;
	using DG.Tweening;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
	using UnityEngine;
	
	public class PopupChestItemBox : PopupUI
	{
		public UILabel			messageLabel;
		public UIGrid			itemGrid;
		public GameObject		rewardObj;
		public UITable			buttonTable;
		public UIButton			shoRewardButton;
		public UIButton			okButton;
		public GameObject[]		rewardEffects;

		/// <summary>
		/// One entry per slot, in the same order as the grid children that Init creates. Null from
		/// the caller becomes an empty array.
		/// </summary>
		private PM_ChestContents[]	mChestContents;
		/// <summary>
		/// These resource fields are totals, not increments; ShowRewards assigns them directly to
		/// the avatar.
		/// </summary>
		private int					gold;
		private int					scroll;
		private int					candy;
		private int					gem;

		/// <summary>
		/// Expects parms: message, chest item id, contents array, then gold, scroll, candy and gem
		/// as ints.
		/// </summary>
		public override void Init(params object[] parms)
		{
			this.messageLabel.text = (string)parms[0];

			string chestId = (string)parms[1];
			mChestContents = (PM_ChestContents[])parms[2];
			gold = (int)parms[3];
			scroll = (int)parms[4];
			candy = (int)parms[5];
			gem = (int)parms[6];

			if(mChestContents == null)
			{
				mChestContents = new PM_ChestContents[0];
			}

			ItemData chesetItemData = DataManager.GetItemData(chestId);

			for (int i = 0; i < mChestContents.Length; ++i)
			{
				// Slots are cloned from rewardObj while it is still active, and only then is the
				// template hidden. This keeps the clones visible.
				GameObject obj = NGUITools.AddChild(this.itemGrid.gameObject, this.rewardObj);
				UIItemView itemView = obj.GetComponent<UIItemView>();

				if (itemView != null)
				{
					if (chesetItemData != null)
					{
						itemView.iconSprite.spriteName = chesetItemData.iconSpriteName;
					}
					itemView.nameLabel.text = Localization.GetText("UI_SHOW_REWARD");
				}
			}

			this.rewardObj.SetActive(false);
			this.itemGrid.repositionNow = true;

			if (this.mChestContents.Length > 0)
			{
				this.shoRewardButton.gameObject.SetActive(true);
				this.okButton.gameObject.SetActive(false);
				this.buttonTable.repositionNow = true;
			}
			else
			{
				StartCoroutine(ShowRewards());
			}
		}

		/// <summary>
		/// Indexes grid children by content index, so it relies on the children created in Init
		/// staying in that order. Each shown reward waits 0.3 s to stagger the reveal, and failed
		/// entries are collected into a single system message.
		/// </summary>
		private IEnumerator ShowRewards()
		{
			List<Transform> childs = this.itemGrid.GetChildList();

			StringBuilder errorMessage = null;

			for (int i = 0; i < mChestContents.Length; ++i)
			{
				PM_ChestContents chest = mChestContents[i];

				UIHeroView heroView = childs[i].GetComponent<UIHeroView>();
				UIItemView itemView = childs[i].GetComponent<UIItemView>();

				if(chest != null)
				{
					itemView.nameLabel.text = string.Empty;

					if(chest.result == eUseItemResult.OK)
					{
						if (chest.heroes.Length > 0)
						{
							if (heroView != null)
							{
								HeroData heroData = DataManager.GetHeroData(chest.heroes[0].dataId);
								if (heroData != null)
								{
									if(itemView != null)
									{
										itemView.iconSprite.cachedGameObject.SetActive(false);
									}

									heroView.Init(heroData, 1);

									// Show Effect
									int effectIndex = Mathf.Clamp(((int)heroData.grade - 1), 0, 3);
									GameObject effect = GameObject.Instantiate(rewardEffects[effectIndex], heroView.transform, false);
									effect.SetActive(true);
									
									yield return new WaitForSeconds(0.3f);
								}
							}
						}
						else
						{
							if(heroView != null)
							{
								heroView.thumbnailTexture.cachedGameObject.SetActive(false);
							}

							if(itemView != null)
							{
								if (chest.items.Length > 0)
								{
									ItemData itemData = DataManager.GetItemData(chest.items[0].dataId);
									if(itemData != null)
									{
										itemView.Init(itemData, chest.items[0].quantity);
									}
								}
								else if (chest.resources.Count > 0)
								{
									// With no items, the first resource pair in the dictionary is
									// shown.
									itemView.Init(chest.resources.Keys.First(), chest.resources.Values.First());
								}
								
								GameObject effect = GameObject.Instantiate(rewardEffects[0], itemView.transform, false);
								effect.SetActive(true);
								
								yield return new WaitForSeconds(0.3f);
							}
						}
					}
					else
					{
						if (chest.errorHeroIds.Length > 0)
						{
							if (heroView != null)
							{
								HeroData heroData = DataManager.GetHeroData(chest.errorHeroIds[0]);
								if (heroData != null)
								{
									if(itemView != null)
									{
										itemView.iconSprite.cachedGameObject.SetActive(false);
									}
									heroView.Init(heroData, 1);

									heroView.thumbnailTexture.color = Color.gray;
								}
							}
						}

						if(errorMessage == null)	errorMessage = new StringBuilder();
						else						errorMessage.AppendLine();

						// The message key is "UI_" followed by the result name.
						errorMessage.Append(Localization.GetText("UI_" + chest.result));
						
						yield return new WaitForSeconds(0.3f);
					}
				}

				// Items and heroes are added even for failed results; null entries add nothing.
				if(chest != null)
				{
					foreach(var item in chest.items)
					{
						Inventory.AddItem(item, true);
					}
					
					foreach(var hero in chest.heroes)
					{
						Inventory.AddHero(HeroCache.FromPacket(hero));
					}
				}
			}

			if(errorMessage != null)
			{
				SystemMessageUI.Show(errorMessage.ToString());
			}

			Avatar.Instance.gold.value		= this.gold;
			Avatar.Instance.candy.value		= this.candy;
			Avatar.Instance.scroll.value	= this.scroll;
			Avatar.Instance.gem.value		= this.gem;

			this.shoRewardButton.gameObject.SetActive(false);
			this.okButton.gameObject.SetActive(true);
			this.buttonTable.repositionNow = true;
		}

		/// <summary>
		/// Disabled first so that a second press cannot start the reveal twice.
		/// </summary>
		public void OnClick_ShowReward()
		{			
			this.shoRewardButton.isEnabled = false;
			StartCoroutine(ShowRewards());
		}
	}
}
