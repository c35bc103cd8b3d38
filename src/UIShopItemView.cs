/*
 * Fills one shop slot from a PM_ShopItem. Init resets the optional widgets, then writes the name,
 * an icon or a rendered preview, the category's descriptions and purchase limits, and finally the
 * price with sale, affordability colour and free-charge state. Init compares the incoming item
 * with the one it last showed, and a repeated call with the same item leaves the current icon and
 * preview in place. OnDisable destroys the preview holder and forgets the item, so the next Init
 * after re-enabling rebuilds everything. Gold-charge items get a gem price computed from storage
 * capacity and current gold, written back onto the item before pricing. Free-charge items start a
 * coroutine that recounts the available free purchases every real-time second until the maximum is
 * reached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TalvoVia {
	/// <summary>
	/// 상점 아이템 모습.
	/// </summary>
	public class UIShopItemView : MonoBehaviour {
		public UILabel nameLabel;
		/// <summary>
		/// Description slots whose meaning depends on the category; Init blanks them all before any
		/// category fills them.
		/// </summary>
		public UILabel[] descLabels;
		public UISprite iconSprite;
		public UITexture iconBackTexture;
		public UITexture previewTexture;
		public UISprite previewFrameSprite;
		public UIButton purchaseButton;
		public UISprite priceIconSprite;
		public UILabel priceLabel;
		public GameObject eventObj;
		public UILabel eventLabel;
		public GameObject saleObj;
		/// <summary>
		/// Index 0 shows the struck-through original price with the discount percentage, index 1
		/// shows the discounted price.
		/// </summary>
		public UILabel[] salePriceLabels;
		/// <summary>
		/// Free-charge labels: index 0 is the free caption, 1 the remaining count, 2 the recharge
		/// countdown.
		/// </summary>
		public UILabel[] freePriceLabels;
		public GameObject heroGradeObj;
		public UITable heroGradeTable;
		/// <summary>
		/// Two grade boxes, paired by index with heroGradeLabels, showing the lower and upper grade
		/// of a hero draw.
		/// </summary>
		public UISprite[] heroGradeSprites;
		public UILabel[] heroGradeLabels;
		public UILabel heroNameLabel;
		public GameObject notAvailableObj;
		public UILabel notAvailableLabel;


		public PM_ShopItem shopItem { get; protected set; }
		/// <summary>
		/// Price after the sale fraction is applied, used for the affordability check.
		/// </summary>
		public int finalPrice { get; protected set; }
		/// <summary>
		/// Stays null except for free-charge items, where the coroutine keeps it at the number of
		/// free purchases currently available.
		/// </summary>
		public int? remainFreePurchaseCount { get; protected set; }
		
		/// <summary>
		/// Holder object that the building and hero preview setups receive; it lives only while
		/// this component is enabled.
		/// </summary>
		protected GameObject mPreviewObj;


		void OnEnable() {
			if (mPreviewObj == null) {
				// Recreated here because OnDisable destroys it.
				mPreviewObj = new GameObject("Preview");
			}
		}


		void OnDisable() {
			if (mPreviewObj) {
				DestroyImmediate(mPreviewObj);
			}
			// Forgetting the item makes the next Init rebuild the icon and preview instead of
			// keeping the destroyed preview.
			shopItem = null;
		}


		/// <summary>
		/// 초기화.
		/// </summary>
		public void Init(eShopCategory category, PM_ShopItem _PM_ShopItem, int index) {
			// True only when Init receives a non-null item equal to the one already shown, letting
			// a refresh skip rebuilding the icon and the 3D preview.
			bool keepThumbnail = (_PM_ShopItem != null && shopItem == _PM_ShopItem);
			shopItem = _PM_ShopItem;
			// Reset on every call; only the free-charge branch below sets it again.
			remainFreePurchaseCount = null;

			// Every optional widget starts hidden, and each branch below re-enables only what its
			// category uses.
			if (heroGradeObj) {
				heroGradeObj.SetActive(false);
			}
			if (heroNameLabel) {
				heroNameLabel.cachedGameObject.SetActive(false);
			}
			if (notAvailableObj) {
				notAvailableObj.SetActive(false);
			}
			if (eventObj) {
				eventObj.SetActive(false);
			}
			if (iconSprite && !keepThumbnail) {
				iconSprite.cachedGameObject.SetActive(false);
			}
			if (previewTexture && !keepThumbnail) {
				previewTexture.cachedGameObject.SetActive(false);
			}
			if (notAvailableLabel) {
				notAvailableLabel.text = string.Empty;
			}

			// 이름 출력.
			if (nameLabel) {
				nameLabel.text = Localization.GetText(_PM_ShopItem.id);
				// A lookup that comes back equal to the key is treated as untranslated, and the
				// item id is tried as the name key instead.
				if (nameLabel.text == _PM_ShopItem.id) {
					nameLabel.text = Localization.GetText(_PM_ShopItem.itemId);
				}
			}

			// 아이콘 출력.
			if (iconSprite && !keepThumbnail) {
				// Categories that show a rendered preview hide the sprite icon; the rest use the
				// item data's sprite.
				if (!HasThumbnailTexture(category, _PM_ShopItem.subCategory)) {
					ItemData itemData = DataManager.GetItemData(_PM_ShopItem.itemId);
					if (itemData != null) {
						iconSprite.cachedGameObject.SetActive(true);
						// The image sprite wins when set; otherwise the plain icon sprite is used.
						iconSprite.spriteName = string.IsNullOrEmpty(itemData.imgSpriteName) ? itemData.iconSpriteName : itemData.imgSpriteName;
						iconSprite.MakePixelPerfect();
					} else {
						iconSprite.cachedGameObject.SetActive(false);
					}
				} else {
					iconSprite.cachedGameObject.SetActive(false);
				}
			}

			// 다국어 설명 출력.
			if (descLabels != null) {
				for (int i = 0; i < descLabels.Length; i++) {
					descLabels[i].text = string.Empty;
				}
			}

			// 구매 버튼.
			if (purchaseButton) {
				// Gem-priced items get the btn_2s button sprite, all other price types btn_1s.
				purchaseButton.normalSprite = (_PM_ShopItem.priceType == eResourceType.Gem ? "btn_2s" : "btn_1s");
			}

			// 카테고리별.
			switch (category) {

				// 건축물.
				case eShopCategory.Construct:
					// 보유량 설명.
					if (descLabels.Length > 0) {
						// Shows how many of this building the ground holds against the allowed
						// maximum.
						descLabels[0].text = Localization.GetTextFormat("UI_MIN_PER_MAX", Ground.Instance.GetBuildingCount(_PM_ShopItem.itemId), Ground.Instance.GetBuildingCountMax(_PM_ShopItem.itemId));
					}

					BuildingData buildingData = DataManager.GetBuildingData(_PM_ShopItem.itemId);
					if (buildingData != null) {

						// 건축물 썸네일 출력.
						if (previewTexture && !keepThumbnail && HasThumbnailTexture(category, _PM_ShopItem.subCategory) && previewTexture) {
							previewTexture.cachedGameObject.SetActive(true);
							previewFrameSprite.spriteName = "frame_skill";
							// The preview position depends on the slot index, so slots get
							// separate spots: index 0 gives x = 100, index 3 gives x = 160.
							EntityPreviewConfig config = new EntityPreviewConfig {
								position = new Vector3((20f * index) + 100f, 0f),
								renderTextureSize = 300,
								smoothing = false,
								tilt = 10f,
								distance = 5f,
								rotation = 180f,
								lookAtHeight = 0.2f,
								autoRotateEntity = true,
								relativeColliderBounds = true,
								backgroundPrefabName = "EntityPreview_BG_Shop",
							};
							UIManager.Instance.SetBuildingPreview(mPreviewObj, previewTexture, buildingData, 1, Avatar.Instance.race, config, UIManager.Instance.OnPreviewBuilding);
						}

						// 건설에 필요한 시간 출력.
						BuildingData.LevelDef define = buildingData.GetDefine(1);
						// Shows the construction time taken from the level 1 definition.
						descLabels[1].text = Localization.GetTextFormat("UI_TEXT_HIGHLIGHT3", Localization.GetTimeText(define.buildingTime, false));

						// 구매 불가 출력.
						bool maxBuild = Ground.Instance.GetBuildingCount(_PM_ShopItem.itemId) >= Ground.Instance.GetBuildingCountMax(_PM_ShopItem.itemId);
						// Locked when the level 1 definition needs a main hall level above the
						// current main hall's level.
						bool lockHallLevel = (define.reqHallLevel > Ground.Instance.GetBuildingByDataId("MainHall", 0).level);
						if (maxBuild || lockHallLevel) {
							if (notAvailableObj) {
								notAvailableObj.SetActive(true);
							}
							if (notAvailableLabel) {
								notAvailableLabel.cachedGameObject.SetActive(true);

								if (maxBuild || lockHallLevel) {
									// A value of -1 means no main hall level is known to unlock
									// the purchase.
									int reqMainHallLevel = -1;
									int buildableCount = Ground.Instance.GetBuildingCountMax(_PM_ShopItem.itemId);
									if (maxBuild) {
										// At the build limit, the required level is the main hall
										// level that raises the limit; otherwise it is the
										// definition's own requirement.
										reqMainHallLevel = Ground.Instance.GetMainHallLevelForMoreBuild(_PM_ShopItem.itemId);
									} else {
										reqMainHallLevel = define.reqHallLevel;
									}
									if (reqMainHallLevel > -1) {
										// A maximum of zero means none can be built yet, so the
										// first-purchase message is used.
										if (buildableCount == 0) {
											notAvailableLabel.text = Localization.GetTextFormat("UI_BUILDING_FIRST_PURCHASE_HIGHER_MAINHALL", reqMainHallLevel);
										} else {
											notAvailableLabel.text = Localization.GetTextFormat("UI_BUILDING_PURCHASE_HIGHER_MAINHALL", reqMainHallLevel);
										}
									} else {
										// No main hall upgrade helps, so only the over-limit
										// message remains.
										notAvailableLabel.text = Localization.GetTextFormat("UI_OVER_COUNT_MAX");
									}
								}
							}
						}
					}
					break;

				// 용사.
				case eShopCategory.Hero:
					// Sub-category 1 is a single hero with its own preview; any other value is a
					// grade draw shown as two grade boxes.
					if (_PM_ShopItem.subCategory == 1) {
						HeroData heroData = DataManager.GetHeroData(_PM_ShopItem.itemId);
						if (heroData != null) {

							// 설명에 용사 이름 출력.
							if (nameLabel && heroNameLabel) {
								// With a dedicated hero name label present, the generic name is
								// blanked so the name is not shown twice.
								nameLabel.text = string.Empty;
							}
							if (heroNameLabel) {
								heroNameLabel.text = heroData.fullName;
								UIManager.SetHeroNameLabelColor(heroNameLabel, heroData);
								heroNameLabel.cachedGameObject.SetActive(true);
							}

							// 용사 썸네일 출력.
							if (previewTexture && !keepThumbnail && HasThumbnailTexture(category, _PM_ShopItem.subCategory) && previewTexture) {
								previewTexture.cachedGameObject.SetActive(true);
								UIManager.SetHeroFrameSprite(previewFrameSprite, heroData);

								// 용사 등급별 배경 이미지 이름.
								string backgroundPrefabName = "EntityPreview_BG_Shop";
								// Heroes of grade NORMAL_3 or above get the second shop
								// background.
								if (heroData.grade >= eHeroGrade.NORMAL_3) {
									backgroundPrefabName = "EntityPreview_BG_Shop_2";
								}

								// 유니티 에디터에서는 용사의 프리뷰를 출력하지 않음(Crash 현상 발생).
								if (Application.isEditor && GetComponentInParent<UIScrollView>() != null) {
									// Only in the editor and only inside a UIScrollView is the
									// static thumbnail used; every other case renders the live
									// preview.
									UIManager.Instance.SetUnitThumbnail(previewTexture, heroData);
								} else {
									EntityPreviewConfig config = new EntityPreviewConfig {
										position = new Vector3((20f * index) + 100f, 0f),
										renderTextureSize = 256,
										tilt = 10f,
										distance = 12f,
										rotation = 180f,
										alignBottom = true,
										backgroundPrefabName = backgroundPrefabName,
									};
									UIManager.Instance.SetHeroPreview(mPreviewObj, previewTexture, heroData, Avatar.Instance.race, config, UIManager.Instance.OnPreviewHero);
								}
							}
						}
					} else {
						// 설명에 등급 부여 연출 남김.
						if (heroGradeObj) {
							// stringValue is expected to hold two eHeroGrade names separated by a
							// comma; any other count leaves the grade object hidden.
							string[] models = _PM_ShopItem.stringValue.Split(',');
							if (models.Length == 2) {
								try {
									eHeroGrade[] grades = new eHeroGrade[2];
									// Enum.Parse throws on a name that is not an eHeroGrade
									// member, which the catch below turns into a hidden grade
									// display.
									grades[0] = (eHeroGrade)Enum.Parse(typeof(eHeroGrade), models[0]);
									grades[1] = (eHeroGrade)Enum.Parse(typeof(eHeroGrade), models[1]);

									heroGradeObj.SetActive(true);
									for (int i = 0; i < 2; i++) {
										heroGradeLabels[i].text = UIManager.GetHeroGradeText(grades[i]);
										heroGradeSprites[i].spriteName = UIManager.GetGradeBoxSpriteName(grades[i]);
									}
									// When both grades match, the second box is hidden and a
									// single grade is shown.
									heroGradeSprites[1].parent.gameObject.SetActive(grades[0] != grades[1]);
									// Asks the table to lay out again because a box's visibility
									// may have changed.
									heroGradeTable.repositionNow = true;
								} catch (Exception) {
									heroGradeObj.SetActive(false);
								}
							}
						}
					
						// 설명에 다국어 연출 남김.
						if (descLabels.Length > 2) {
							// The description key is the item id with "_DESC" appended.
							descLabels[2].text = Localization.GetText(_PM_ShopItem.id + "_DESC");
						}
					}
					break;
			}

			// 자원.
			if (category == eShopCategory.Resource && _PM_ShopItem.subCategory == 2) {
				ItemData resourceData = DataManager.GetItemData(_PM_ShopItem.itemId);
				if (resourceData != null) {
					int resourceValue = resourceData.intValue;
					if (_PM_ShopItem.bonus > 0f) {
						// bonus is a fraction of the base amount: base 1000 with bonus 0.1 gives a
						// bonus of 100.
						int bonusValue = (int)(resourceValue * _PM_ShopItem.bonus);
						resourceValue += bonusValue;

						// 설명 남김.
						if (descLabels.Length > 1) {
							descLabels[1].text = Localization.GetTextFormat("UI_GET_BONUS", bonusValue);
						}
					}

					// 기본 지급량 남김.
					if (descLabels.Length > 0) {
						// The base line always shows the unboosted amount from the item data.
						descLabels[0].text = Localization.GetTextFormat("UI_GET_BASE", resourceData.intValue);
					}
				}
			}

			// 골드 자원 충전.
			else if (category == eShopCategory.Resource && _PM_ShopItem.subCategory == 1) {
				ItemData resourceData = DataManager.GetItemData(_PM_ShopItem.itemId);
				if (resourceData != null) {
					int restValue = 0;
					// Values below 100 are a percentage of total gold capacity, values of 100 or
					// more a percentage of the free space.
					if (resourceData.intValue < 100) {
						restValue = Mathf.CeilToInt(Ground.Instance.GetCapacityTotal(eResourceType.Gold) * (resourceData.intValue * 0.01f));
						// If the free space (capacity minus current gold) cannot hold the whole
						// amount, it drops to 0: capacity 10000 with intValue 30 gives 3000, and
						// with 8000 gold held the free space is 2000, so 0.
						restValue = (Ground.Instance.GetCapacityTotal(eResourceType.Gold) - (int)Avatar.Instance.gold < restValue ? 0 : restValue);
					} else {
						// For example, intValue 100 with 2500 free space gives 2500.
						restValue = Mathf.CeilToInt((Ground.Instance.GetCapacityTotal(eResourceType.Gold) - (int)Avatar.Instance.gold) * (resourceData.intValue * 0.01f));
					}
					// Clamped at zero, then converted to a gem price that is written back onto the
					// item, so the price step below reads this computed value.
					restValue = Mathf.Max(0, restValue);

					// 설명 출력.
					if (descLabels.Length > 1) {
						// Both labels are written only when at least two slots exist.
						descLabels[0].text = string.Format("{0} {1}", Localization.GetNumberTextWithSign(restValue), Localization.GetText("UI_GOLD"));
						descLabels[1].text = Localization.GetText(_PM_ShopItem.id + "_DESC");
					}

					// 젬 변환.
					_PM_ShopItem.price = SharedUtil.GoldToGem(restValue);

					// 보유량이 가득차있다면 구매 불가 처리.
					if (restValue == 0) {
						if (notAvailableObj) {
							notAvailableObj.SetActive(true);
						}
						if (notAvailableLabel) {
							// A zero amount means storage cannot take the charge, so the slot is
							// marked unavailable.
							notAvailableLabel.text = Localization.GetText("UI_GOLD_CHARGE_MIN_VALUE");
						}
					}
				}
			}

			// 재화.
			if (priceIconSprite) {
				priceIconSprite.cachedGameObject.SetActive(true);
				// The sprite name is built from the price type's enum name, so Gem becomes
				// icon_gem.
				priceIconSprite.spriteName = string.Format("icon_{0}", _PM_ShopItem.priceType).ToLower();
			}

			// 가격 출력.
			int price = _PM_ShopItem.price;
			if (_PM_ShopItem.sale > 0f) {
				// sale is a fraction of the price: price 500 with sale 0.2 gives 500 - 100 = 400.
				price = _PM_ShopItem.price - (int)(_PM_ShopItem.price * _PM_ShopItem.sale);
			}
			finalPrice = price;

			// 가격 판단.
			bool enough = Avatar.Instance.IsEnoughResource(_PM_ShopItem.priceType, finalPrice, false);

			// 가격 출력.
			for (int i = 0; i < freePriceLabels.Length; i++) {
				// Free labels start hidden; only the free-charge coroutine shows them again.
				NGUITools.SetActive(freePriceLabels[i].cachedGameObject, false);
			}
			// A differing price means a discount is active.
			if (_PM_ShopItem.price != price) {
				string beforeText;
				string afterText;
				// Money prices are wrapped in the currency format text, other types show the bare
				// number.
				if (_PM_ShopItem.priceType == eResourceType.Money) {
					beforeText = Localization.GetTextFormat("UI_SHOP_PAY_MONEY", Localization.GetNumberText(_PM_ShopItem.price));
					afterText = Localization.GetTextFormat("UI_SHOP_PAY_MONEY", Localization.GetNumberText(price));
				} else {
					beforeText = Localization.GetNumberText(_PM_ShopItem.price);
					afterText = Localization.GetNumberText(price);
				}

				if (saleObj) {
					if (priceLabel) {
						priceLabel.cachedGameObject.SetActive(false);
					}
					saleObj.SetActive(true);
					// The discounted price turns to the unable colour when the player cannot
					// afford it.
					salePriceLabels[1].color = enough ? Color.white : Const.UI_LABEL_COLOR_UNABLE;

					Vector3 localPosition = salePriceLabels[0].cachedTransform.localPosition;
					if (_PM_ShopItem.priceType == eResourceType.Money) {
						if (priceIconSprite) {
							priceIconSprite.cachedGameObject.SetActive(false);
						}
						salePriceLabels[0].cachedTransform.localPosition = new Vector3(26f, localPosition.y);
					} else {
						salePriceLabels[0].cachedTransform.localPosition = new Vector3(26f, localPosition.y);
					}

					// NGUI [s] tags strike out the old price, and P0 shows the discount: 400 of
					// 500 prints 20 %. A zero original price shows 0 instead of dividing by zero.
					salePriceLabels[0].text = string.Format("[s]{0}[/s] ({1:P0})", beforeText, (_PM_ShopItem.price > 0 ? 1f - (float)price / _PM_ShopItem.price : 0f));
					salePriceLabels[1].text = afterText;
				} else {
					if (priceLabel) {
						priceLabel.text = afterText;
						priceLabel.color = enough ? Color.white : Const.UI_LABEL_COLOR_UNABLE;
					}
				}

			} else {
				if (priceLabel) {
					if (saleObj) {
						saleObj.SetActive(false);
					}
					// The plain label is used when there is no discount, so the sale group is
					// hidden.
					priceLabel.cachedGameObject.SetActive(true);
					priceLabel.color = enough ? Color.white : Const.UI_LABEL_COLOR_UNABLE;
					Vector3 localPosition = priceLabel.cachedTransform.localPosition;

					if (_PM_ShopItem.priceType == eResourceType.Money) {
						if (priceIconSprite) {
							priceIconSprite.cachedGameObject.SetActive(false);
						}
						priceLabel.cachedTransform.localPosition = new Vector3(0f, localPosition.y);
						priceLabel.text = Localization.GetTextFormat("UI_SHOP_PAY_MONEY", Localization.GetNumberText(_PM_ShopItem.price));
						// Outside Korean the stored price is shown as dollars and cents: 499
						// becomes $4.99.
						if (GameSetting.Instance.language != SystemLanguage.Korean) {
							string price_str = _PM_ShopItem.price.ToString();
							priceLabel.text = "$" + price_str.Insert(price_str.Length - 2, ".");
						}
					} else if (_PM_ShopItem.freeMax > 0 && _PM_ShopItem.freeChargeTime > 0) {
						if (priceIconSprite) {
							priceIconSprite.cachedGameObject.SetActive(false);
						}
						priceLabel.cachedTransform.localPosition = new Vector3(0f, localPosition.y);
						priceLabel.color = Color.white;

						ShopUI shopUI = UIManager.Instance.GetUI<ShopUI>();
						if (shopUI) {
							// Starts at the maximum until the coroutine computes the real count.
							remainFreePurchaseCount = _PM_ShopItem.freeMax;

							DateTime freePurchaseTime;
							// An item with no recorded purchase time leaves the default DateTime.
							shopUI.freePurchaseTimes.TryGetValue(_PM_ShopItem.id, out freePurchaseTime);

							// Stops any timer from an earlier Init, so each view runs one
							// countdown at a time.
							StopAllCoroutines();
							StartCoroutine(UpdateFreePurchaseTime(freePurchaseTime));
						}

					} else {
						priceLabel.text = Localization.GetNumberText(_PM_ShopItem.price);
						priceLabel.cachedTransform.localPosition = new Vector3(0f, localPosition.y);
					}
				}
			}
		}


		/// <summary>
		/// True for every construction item and for single-hero items, which are the cases that
		/// render a preview.
		/// </summary>
		bool HasThumbnailTexture(eShopCategory category, int subCategory) {
			if (category == eShopCategory.Construct) {
				return true;
			} else if (category == eShopCategory.Hero && subCategory == 1) {
				return true;
			}
			return false;
		}


		/// <summary>
		/// Each pass takes the time since the last free purchase: the count is floor(elapsed /
		/// chargeTime) capped at freeMax, and the countdown is chargeTime minus the remainder. With
		/// chargeTime 3600, elapsed 5000 and freeMax 3, the count is 1 with 2200 seconds left.
		/// </summary>
		IEnumerator UpdateFreePurchaseTime(DateTime freePurchaseTime) {
			// NGUI colour tags render the wrapped text in red.
			string unableFormat = "[ff5050]{0}[-]";

			// With free labels present they take over from the price label; indices 1 and 2 are
			// written below, so at least three entries are expected.
			if (freePriceLabels.Length > 0) {
				for (int i = 0; i < freePriceLabels.Length; i++) {
					NGUITools.SetActive(freePriceLabels[i].cachedGameObject, true);
				}
				
				freePriceLabels[0].text = Localization.GetText("UI_FREE_ITEM");
				if (priceLabel) {
					priceLabel.cachedGameObject.SetActive(false);
				}
			}

			if (priceLabel) {
				priceLabel.text = string.Empty;
			}

			do {
				float elapsedTime = GameTime.GetElapsedTime(freePurchaseTime);
				float chargeRemainTime = shopItem.freeChargeTime - (elapsedTime % shopItem.freeChargeTime);
				// Recomputed from elapsed time each pass rather than counted down, so the value
				// stays correct after pauses.
				remainFreePurchaseCount = Math.Min(shopItem.freeMax, Mathf.FloorToInt(elapsedTime / shopItem.freeChargeTime));

				// Once the count reaches freeMax the body is skipped without waiting, and the loop
				// ends.
				if (remainFreePurchaseCount < shopItem.freeMax) {
					if (freePriceLabels.Length > 0) {
						freePriceLabels[1].text = Localization.GetTextFormat("UI_FREE_ITEM_REMAIN_NUM", remainFreePurchaseCount);
						freePriceLabels[2].text = Localization.GetTimeText((int)chargeRemainTime, false);
						// With nothing free to claim, every free label is wrapped in the red tag.
						if (remainFreePurchaseCount < 1) {
							for (int i = 0; i < freePriceLabels.Length; i++) {
								freePriceLabels[i].text = string.Format(unableFormat, freePriceLabels[i].text);
							}
						}
					} else if (priceLabel) {
						string price = Localization.GetTextFormat("UI_FREE_ITEM_PRICE_LABEL", remainFreePurchaseCount);
						if (remainFreePurchaseCount < 1) {
							price = string.Format(unableFormat, price);
						}

						// While recharge time remains, the red countdown is shown; otherwise the
						// count text.
						if (chargeRemainTime > 0) {
							priceLabel.text = string.Format("[ff5050]{0}[-]", Localization.GetTimeText((int)chargeRemainTime, false));
						} else {
							priceLabel.text = price;
						}
					}

					// Real-time wait, so the countdown keeps ticking when Time.timeScale is
					// changed.
					yield return new WaitForSecondsRealtime(1f);
				}
			} while (remainFreePurchaseCount < shopItem.freeMax);

			// All free purchases have recharged: the price label returns with the full count and
			// the timer labels are hidden.
			if (priceLabel) {
				priceLabel.cachedGameObject.SetActive(true);
				priceLabel.text = Localization.GetTextFormat("UI_FREE_ITEM_PRICE_LABEL", remainFreePurchaseCount);
			}
			for (int i = 0; i < freePriceLabels.Length; i++) {
				NGUITools.SetActive(freePriceLabels[i].cachedGameObject, false);
			}
		}
	}
}
