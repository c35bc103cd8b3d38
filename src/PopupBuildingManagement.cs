/*
 * Shows a building popup in one of three modes: information, upgrade or purchase. Init reads the
 * mode and either a shop item or an existing building, then looks up the level definitions in
 * DataManager. It uses them to fill the stat text, the price, the confirm text and a 3D preview.
 * The click handlers act on the state Init stored. They toggle between information and upgrade by
 * re-running Init, send upgrade or purchase requests, and close the popup. The preview object
 * lives from OnEnable to OnDisable and is passed to UIManager on each Init.
 */
namespace TalvoVia
{
	using C2S = TalvoVia.C2S;

	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
	using UnityEngine;
	
	public class PopupBuildingManagement : PopupUI
	{
		public UILabel			titleLabel;
		public UILabel			nameLabel;
		public UITexture		previewTexture;
		public UITable			descTable;
		public UILabel[]		descLabels;
		public UIButton			featureButton;
		public UILabel			featureLabel;
		public UILabel			bottomTitleLabel;
		public UILabel			descLabel;
		public UIButton			priceButton;
		public UISprite			priceIconSprite;
		public UILabel			priceLabel;
		public GameObject		setLevelButton;
		/// <summary>
		/// Render target parent for the building preview; created in OnEnable and destroyed in
		/// OnDisable, so each showing of the popup gets a fresh one.
		/// </summary>
		protected GameObject	mPreviewObj;
		
		/// <summary>
		/// Target level for the set-level button; it is only shown for a MainHall upgrade below
		/// this level, and OnClick_SetBuildingLevel only sends it if it lies within the building's
		/// level range.
		/// </summary>
		private int				setLevel = 16;

		public enum UseType
		{
			Information,
			Upgrade,
			Purchase
		}
		
		public UseType useType { get; protected set; }
		public Building building { get; protected set; }
		public string dataId { get; protected set; }
		public int level { get; protected set; }
		public eResourceType priceType { get; protected set; }
		public int price { get; protected set; }

		private void OnEnable()
		{
			if (mPreviewObj == null)
			{
				mPreviewObj = new GameObject("Preview");
			}
		}

		private void OnDisable()
		{
			if (mPreviewObj)
			{
				GameObject.DestroyImmediate(mPreviewObj);
			}
		}
		
		/// <summary>
		/// Expects parms[0] as a UseType and parms[1] as a PM_ShopItem for Purchase or a Building
		/// otherwise. The price is reset here so that Information mode ends with no price shown.
		/// </summary>
		public override void Init(params object[] parms)
		{
			base.Init(parms);
			
			this.useType = (UseType)parms[0];
			this.priceType = eResourceType.None;
			this.price = 0;
			if (this.useType == UseType.Purchase)
			{
				PM_ShopItem shopItem = (PM_ShopItem)parms[1];
				this.dataId = shopItem.itemId;
				this.level = 1;
				this.priceType = shopItem.priceType;
				this.price = shopItem.price;
			}
			else
			{
				this.building = (Building)parms[1];
				this.dataId = this.building.dataId;
				// A purchased building starts at level 1; a placed building below 1 is treated as
				// level 1 so that level lookups stay in range.
				this.level = this.building.level;
				
				if(this.level < 1)		this.level = 1;
			}

			// The key is built from the mode name, e.g. Upgrade gives
			// "UI_BUILDING_MANAGEMENT_UPGRADE".
			titleLabel.text = Localization.GetText("UI_BUILDING_MANAGEMENT_" + useType.ToString().ToUpper());

			if (this.useType == UseType.Information) featureLabel.text = Localization.GetText("UI_UPGRADE_INFO");
			else if (this.useType == UseType.Upgrade) featureLabel.text = Localization.GetText("UI_UPGRADE");
			else featureButton.gameObject.SetActive(false);

			// Hidden while viewing another town or during any battle mode, regardless of the
			// mode-based choice above.
			if(TownMain.Instance.townMode == eTownMode.OtherTown || Battle.mode != eBattleMode.None)
				featureButton.gameObject.SetActive(false);
			
			BuildingData buildingData = DataManager.GetBuildingData(this.dataId);

			// Clamped to the defined level count so that GetDefine is always asked for an existing
			// level. nextLevelDef exists only in Upgrade mode, and it can be null when there is no
			// higher definition.
			int level = Mathf.Clamp(this.level, 1, buildingData.levelDefCount);
			BuildingData.LevelDef curLevelDef = buildingData.GetDefine(level);
			BuildingData.LevelDef nextLevelDef = (this.useType == UseType.Upgrade) ? buildingData.GetDefine(level + 1) : null;
			// The level the popup describes: the level after the upgrade when one is shown,
			// otherwise the current level. Stat values, time, EXP and the preview all use it.
			BuildingData.LevelDef bottomLevelDef = (nextLevelDef != null) ? nextLevelDef : curLevelDef;

			// When upgrading, the cost comes from the building data's resource type and the next
			// level's price, replacing the shop values.
			if (nextLevelDef != null)
			{
				this.priceType = buildingData.priceType;
				this.price = nextLevelDef.price;
			}
			
			nameLabel.text = Localization.GetTextFormat("UI_BUILDING_NAME", Localization.GetText(this.dataId), this.level);

			string lineFormat1	= "{0}";
			string lineFormat2	= "{0} : {1}";
			string lineFormat3	= "{0} {1}";
			string lineFormat4	= "{0} : {1} ~ {2}";
			
			if (this.useType == UseType.Purchase)
			{
				descLabels[0].text = string.Format(lineFormat1, Localization.GetText(this.dataId + "_Description"));
				descLabels[0].cachedGameObject.SetActive(true);
			}
			else
			{
				descLabels[0].cachedGameObject.SetActive(false);
			}

			// Each stat line shows the bottom-level value and, when upgrading, the change in
			// brackets. For example, hp 500 going to 650 shows "650" followed by the upgrade text
			// with "+150". A zero change adds no suffix.
			StringBuilder sb = new StringBuilder();

			sb.Append(string.Format(lineFormat2, Localization.GetText("UI_HITPOINT"), Localization.GetNumberText(bottomLevelDef.hp)));

			if (nextLevelDef != null)
			{
				 int hp = nextLevelDef.hp - curLevelDef.hp;
				 if (hp != 0)
				 {
					 sb.Append(Localization.GetTextFormat("UI_BUILDING_UPGRADE_DESC", Localization.GetNumberTextWithSign(hp)));
				 }
			}
			sb.AppendLine();

			// The live armor points and armor level are shown only for an existing building in
			// Information mode. Otherwise the maximum armor level is listed if either level
			// supports armor. Note that this line shows the current level's max, not the bottom
			// level's.
			if (this.useType == UseType.Information && this.building != null && building.armorLevel > 0)
			{
				sb.Append(string.Format(lineFormat2, Localization.GetText("UI_ARMOR_POINT"),
				                        string.Format("{0} ({1} : {2})",
				              Localization.GetNumberText(this.building.GetArmorPoint()),
				              Localization.GetText("UI_ARMOR_LEVEL"),
				              Localization.GetNumberText(building.armorLevel))));
				sb.AppendLine();
			}
			else if (curLevelDef.isArmor || nextLevelDef != null && nextLevelDef.isArmor)
			{
				sb.Append(string.Format(lineFormat2, Localization.GetText("UI_ARMOR_MAX_LEVEL"), curLevelDef.maxArmorLevel));
				
				if(nextLevelDef != null && nextLevelDef.isArmor)
				{
					int maxArmorLevel = nextLevelDef.maxArmorLevel - curLevelDef.maxArmorLevel;
					if (maxArmorLevel != 0)
					{
						sb.Append(Localization.GetTextFormat("UI_BUILDING_UPGRADE_DESC", Localization.GetNumberTextWithSign(maxArmorLevel)));
					}
				}
				
				sb.AppendLine();
			}

			if (buildingData.type == eBuildingType.Resource)
			{
				sb.Append(string.Format(lineFormat2, Localization.GetText("UI_STORAGECAPACITY"), Localization.GetNumberText(bottomLevelDef.storageCapacity)));
				
				if (nextLevelDef != null)
				{
					int storageCapacity = nextLevelDef.storageCapacity - curLevelDef.storageCapacity;
					if (storageCapacity != 0)
					{
						sb.Append(Localization.GetTextFormat("UI_BUILDING_UPGRADE_DESC", Localization.GetNumberTextWithSign(storageCapacity)));
					}
				}
				sb.AppendLine();
			}

			// Production rate is shown only for the "MakeGold" building, and it uses the format
			// without a colon.
			if (this.dataId == "MakeGold")
			{
				sb.Append(string.Format(lineFormat3, Localization.GetText("UI_PRODUCTIONRATE"), Localization.GetNumberText(bottomLevelDef.productionCapacity)));
				if (nextLevelDef != null)
				{
					int productionCapacity = nextLevelDef.productionCapacity - curLevelDef.productionCapacity;
					if (productionCapacity != 0)
					{
						sb.Append(Localization.GetTextFormat("UI_BUILDING_UPGRADE_DESC", Localization.GetNumberTextWithSign(productionCapacity)));
					}
				}
				sb.AppendLine();
			}

			if (buildingData.type == eBuildingType.Defense)
			{
				sb.Append(string.Format(lineFormat2, Localization.GetText("UI_ATTACK"), Localization.GetNumberText(bottomLevelDef.attackPower)));

				if (nextLevelDef != null)
				{
					int attackPower = nextLevelDef.attackPower - curLevelDef.attackPower;
					if (attackPower != 0)
					{
						sb.Append(Localization.GetTextFormat("UI_BUILDING_UPGRADE_DESC", Localization.GetNumberTextWithSign(attackPower)));
					}
				}
				sb.AppendLine();

				sb.Append(string.Format(lineFormat4, Localization.GetText("UI_ATTACK_RANGE"),
				                        Localization.GetNumberText(bottomLevelDef.attackRangeMin), 
				                        Localization.GetNumberText(bottomLevelDef.attackRangeMax)));

				if (nextLevelDef != null)
				{
					// The range change is shown when either end moves, e.g. min 0→0 and max 5→6
					// gives "+0 ~ +1".
					if (nextLevelDef.attackRangeMin - curLevelDef.attackRangeMin != 0 ||
						 nextLevelDef.attackRangeMax - curLevelDef.attackRangeMax != 0)
					{
						sb.Append(Localization.GetTextFormat("UI_BUILDING_UPGRADE_DESC",
						                                     string.Format("{0} ~ {1}",
						              Localization.GetNumberTextWithSign(nextLevelDef.attackRangeMin - curLevelDef.attackRangeMin),
						              Localization.GetNumberTextWithSign(nextLevelDef.attackRangeMax - curLevelDef.attackRangeMax))));
					}
				}
			}

			// repositionNow makes the table re-lay out its rows after the label heights change.
			this.descLabels[1].cachedGameObject.SetActive(true);
			this.descLabels[1].text = sb.ToString();
			this.descTable.repositionNow = true;

			this.descLabels[2].text = string.Empty;
			
			if (this.useType == UseType.Information)
			{
				if (this.useType == UseType.Information && this.building.defNext != null)
				{
					this.bottomTitleLabel.text = Localization.GetText("UI_UPGRADE_ENABLE_BUILDING");
				}

				this.descLabel.text = Localization.GetText(this.dataId + "_Description");
				this.priceButton.gameObject.SetActive(false);
			}
			else if(this.useType == UseType.Upgrade || this.useType == UseType.Purchase)
			{
				sb = new StringBuilder();
				sb.AppendLine(Localization.GetTextFormat("UI_PLAYER_EXP_GAIN", bottomLevelDef.rewardEXP));

				// The time key is built from the mode, e.g. "UI_BUILDING_UPGRADE_TIME" or
				// "UI_BUILDING_PURCHASE_TIME".
				sb.Append(Localization.GetTextFormat(string.Format("UI_BUILDING_{0}_TIME", this.useType.ToString().ToUpper()),
				                                           Localization.GetTimeText(bottomLevelDef.buildingTime, false)));

				this.descLabels[2].text = sb.ToString();

				this.descLabel.text = string.Empty;
				this.priceButton.gameObject.SetActive(true);

				if (this.useType == UseType.Upgrade)
				{
					this.bottomTitleLabel.text = Localization.GetTextFormat("UI_BUILDING_UPGRADE_CONFIRM", bottomLevelDef.level);
					// EventDelegate.Set replaces the feature button's existing handlers, so in
					// Upgrade mode the button calls OnClick_Upgrade.
					EventDelegate.Set(this.featureButton.onClick, OnClick_Upgrade);
				}
				else if(this.useType == UseType.Purchase)
				{
					this.bottomTitleLabel.text = Localization.GetText("UI_BUILDING_PURCHASE_CONFIRM");
					EventDelegate.Set(this.featureButton.onClick, OnClick_Purchase);
				}
			}

			// Only modes with a cost reach this block. A lack of resources just changes the title
			// text and the price colour. A build-count limit or a main hall level that is too low
			// disables the price button, and its title text overrides the lack-of-cost text.
			if (this.priceType != eResourceType.None)
			{
				this.priceIconSprite.spriteName = string.Format("icon_{0}", this.priceType.ToString().ToLower());
				this.priceLabel.text = Localization.GetNumberText(this.price);

				// The build-count limit applies only to purchases: e.g. 3 built with a maximum of
				// 3 blocks the purchase.
				bool moreBuiltCount = (this.useType == UseType.Purchase) ? 
					Ground.Instance.GetBuildingCount(this.dataId) >= Ground.Instance.GetBuildingCountMax(this.dataId) : false;

				bool mainHallLevel = bottomLevelDef.reqHallLevel > Ground.Instance.GetBuildingByDataId("MainHall", 0).level;

				bool isEnough = Avatar.Instance.IsEnoughResource(this.priceType, this.price, false);
				if(!isEnough || moreBuiltCount || mainHallLevel)
				{
					if(!isEnough)
					{
						this.bottomTitleLabel.text = Localization.GetText(string.Format("UI_BUILDING_{0}_LACK_COST", this.useType.ToString().ToUpper()));
						this.priceLabel.color = Const.UI_LABEL_COLOR_UNABLE;
					}

					if(moreBuiltCount || mainHallLevel)
					{
						this.priceButton.isEnabled = false;
						this.priceIconSprite.color = Color.gray;
						this.priceLabel.color = Color.gray;

						int reqMainHallLevel = -1;
						int builtMax = Ground.Instance.GetBuildingCountMax(this.dataId);

						// For a count limit, the required hall level is the one that allows
						// another copy. A result of -1 means no level does, and this leads to the
						// over-count message. When builtMax is 0 the "FIRST" variant of the key is
						// used, because none can be built yet.
						if (moreBuiltCount)
						{
							reqMainHallLevel = Ground.Instance.GetMainHallLevelForMoreBuild(this.dataId);
						}
						else
						{
							reqMainHallLevel = bottomLevelDef.reqHallLevel;
						}

						if (reqMainHallLevel > -1)
						{
							if(builtMax == 0)
								this.bottomTitleLabel.text = Localization.GetTextFormat(string.Format("UI_BUILDING_FIRST_{0}_HIGHER_MAINHALL", this.useType.ToString().ToUpper()), reqMainHallLevel);
							else
								this.bottomTitleLabel.text = Localization.GetTextFormat(string.Format("UI_BUILDING_{0}_HIGHER_MAINHALL", this.useType.ToString().ToUpper()), reqMainHallLevel);
						}
						else
						{
							this.bottomTitleLabel.text = Localization.GetTextFormat("UI_OVER_COUNT_MAX");
						}
					}
				}
			}
			else
			{
				this.priceIconSprite.name = string.Empty;
				this.priceLabel.text = string.Empty;
			}

			if (this.useType == UseType.Upgrade)
			{
				// Shown only when upgrading a MainHall whose level is below setLevel.
				setLevelButton.SetActive((dataId == "MainHall" && this.level < setLevel) ? true : false);
			}
			else
			{
				setLevelButton.SetActive(false);
			}

			// Preview camera and render settings; the building is rendered at bottomLevelDef.level
			// with the town owner's race.
			EntityPreviewConfig previewConfig = new EntityPreviewConfig();
			{
				previewConfig.position					= new Vector3(-100.0f, 0.0f);
				previewConfig.renderTextureSize			= 256;
				previewConfig.smoothing					= false;
				previewConfig.tilt						= 10.0f;
				previewConfig.distance					= 5.0f;
				previewConfig.rotation					= 180.0f;
				previewConfig.lookAtHeight				= 0.2f;
				previewConfig.autoRotateEntity			= true;
				previewConfig.relativeColliderBounds	= true;
				previewConfig.backgroundPrefabName		= "EntityPreview_BG_BuildingManagement";
			}

			Singleton<UIManager>.Instance.SetBuildingPreview(mPreviewObj, 
			                                              this.previewTexture, 
			                                              buildingData,
			                                              bottomLevelDef.level, 
			                                              TownMain.Owner.race,
			                                              previewConfig,
			                                              Singleton<UIManager>.Instance.OnPreviewBuilding);
		}

		/// <summary>
		/// At the maximum level, Information mode shows a message instead of switching. Otherwise
		/// it flips between Information and Upgrade.
		/// </summary>
		public void OnClick_Feature()
		{
			if (this.useType == UseType.Information && this.building.defNext == null)
			{
				SystemMessageUI.Show(Localization.GetText("UI_BUILDING_LEVEL_MAX"));
				return;
			}
			this.StartCoroutine(ChangeUseType(this.useType == UseType.Information ? UseType.Upgrade : UseType.Information));
		}

		/// <summary>
		/// Waits until the end of the frame, then re-runs Init with the new mode. Without a
		/// building, as in Purchase mode, nothing happens.
		/// </summary>
		private IEnumerator ChangeUseType(UseType changeUseType)
		{
			yield return Const.WAIT_FOR_END_OF_FRAME;
			
			if (this.building != null)
			{
				this.Init(changeUseType, this.building);
			}
		}

		public void OnClick_Upgrade()
		{
			if (Avatar.Instance.IsEnoughResource(this.priceType, this.price, true))
			{
				// If the upgrade takes time and no worker is free, the player is offered an
				// instant finish of the building with the least time left. Confirming finishes
				// that building, requests this upgrade and closes the popup. Cancelling leaves the
				// popup open.
				if (this.building.defNext.buildingTime > 0 && !CharacterManager.Instance.WorkerAvailable())
				{
					Building bd = Ground.Instance.GetMinTimeLeftBuilding();
					int instantPric = bd.GetUpgradeInstantPrice();
					PopupMessageBox.Show(string.Empty, string.Format(Localization.GetText("UI_OTHER_BUILDING_UPGRADE_INSTANT"), instantPric),eMessageBoxType.OK_CANCEL
					                     ,delegate {
						bd.UpgradeInstantRequest();
						UICommandBar.Hide();//모두 지웠으니까 커맨드도 감출ㅂ시다.
						building.UpgradeRequest();
						Close(true);
					});
					return;
				}
				// The result of UpgradeRequest is not checked; the popup closes whenever the
				// resource check passed.
				if(this.building.UpgradeRequest())
				{

				}
				this.Close(true);
			}
		}
		
		public void OnClick_Purchase()
		{
			if(Avatar.Instance.IsEnoughResource(this.priceType, this.price, true))
			{
				BuildingData buildingData = DataManager.GetBuildingData(this.dataId);
				BuildingData.LevelDef def = buildingData.GetDefine(this.level);

				// Same worker check as in upgrading, but a confirm re-enters OnClick_Purchase,
				// which runs the resource and worker checks again before placing the building.
				if (def.buildingTime > 0 && !CharacterManager.Instance.WorkerAvailable())
				{
					Building bd = Ground.Instance.GetMinTimeLeftBuilding();
					int instantPric = bd.GetUpgradeInstantPrice();
					PopupMessageBox.Show(string.Empty, string.Format(Localization.GetText("UI_OTHER_BUILDING_UPGRADE_INSTANT"), instantPric),eMessageBoxType.OK_CANCEL
					                     ,delegate {
						bd.UpgradeInstantRequest();
						OnClick_Purchase();
					});
					return;
				}

				if(TopFrameUI.current)
				{
					TopFrameUI.current.CloseAllMenu();
				}
				
				// The new building is created at the origin, then moved to a free tile and checked
				// for a valid footprint. It is handed to TownMain for selection together with the
				// price. The popup closes only if AddBuilding returned a building.
				Building building = Ground.Instance.AddBuilding(this.dataId, 0, 0, Avatar.Instance.race);

				if(building != null)
				{
					building.Move(Vector3.zero, true);
					Ground.Instance.MoveToVacantTilePos(building);
					building.CheckLandable();
					
					TownMain.Instance.SelectBuilding(building, this.priceType, this.price);
					
					this.Close(true);
				}
			}
		}
		
		/// <summary>
		/// Sends the level change only when setLevel is a defined level for the building; the popup
		/// closes in either case.
		/// </summary>
		public void OnClick_SetBuildingLevel()
		{
			if(setLevel > 0 && setLevel <= building.data.levelDefCount)
			{
				Singleton<Network>.Instance.SetBuildingLevelRequet(building.uid, setLevel);
			}
			
			this.Close(true);
		}
		
		/// <summary>
		/// Forwards to the town UI's gold button when that UI is open. OnClick_Gem does the same
		/// for gems.
		/// </summary>
		public void OnClick_Gold()
		{
			TownUI ui = Singleton<UIManager>.Instance.GetUI<TownUI>();

			if(ui)
			{
				ui.OnClick_GoldButton();
			}
		}
		
		public void OnClick_Gem()
		{
			TownUI ui = Singleton<UIManager>.Instance.GetUI<TownUI>();

			if(ui)
			{
				ui.OnClick_GemButton();
			}
		}
	}
}
