/*
 * Holds the logged-in player's state as one static Avatar built from a server packet: level and
 * experience, animated resource counters, campaign keys, the shield timer, hero formations and
 * hero halls. MakeFromPacket must run first, since the other members read fields it fills;
 * DoUpdate then advances the resource counters when called. Resource checks and changes go through
 * IsEnoughResource and UpdateResource, and gold is also clamped against town capacity and
 * refreshes TownMain. Formations map each group to slots keyed by main position; index 0 of a
 * slot's array is the main hero and higher indexes are aid heroes, and the Set, Leave and Is
 * methods all share that layout.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

namespace TalvoVia
{
	public class Avatar : Player
	{
		/// <summary>
		/// Replaced on every MakeFromPacket call, so references to an earlier Avatar keep stale
		/// data and lose any callbacks hooked onto it.
		/// </summary>
		public static Avatar Instance;
		/// <summary>
		/// Experience gathered within the current level, not the total; GainExp subtracts each
		/// level's requirement from it as levels are passed.
		/// </summary>
		public int			expNextLevel;
		public long 		expTotal;
		public NumberUtil	gold;
		public NumberUtil	scroll;
		public NumberUtil	candy;
		public NumberUtil	gem;
		public NumberUtil	trophy;
		public NumberUtil	relic;
		public int			heroSlotNum;
		/// <summary>
		/// Per group, a PM_FormationInfo keyed by main position whose string array holds hero uids:
		/// index 0 is the main seat, 1 and up are aid seats, and null marks an empty seat.
		/// </summary>
		public Dictionary<eFormationGroup, PM_FormationInfo>	formations;
		public Dictionary<eFormationGroup, bool>				bFormationActive;
		/// <summary>
		/// Building ids of hero halls; a hall's position in this list is the index used by the hall
		/// lookup and lock methods below.
		/// </summary>
		public List<string>		heroHallIds;
		public List<string>		lockHeroIds;
		public int			arenaPoint;
		public int			key;
		/// <summary>
		/// Together with key, this is the base for GetCurrentKey's time-based recharge; key is the
		/// count stored at that time.
		/// </summary>
		public DateTime		keyUsedTime;
		public int			shield;
		/// <summary>
		/// shield is read as a duration in seconds, counted from this start time by
		/// GetRemainShieldTime.
		/// </summary>
		public DateTime		shieldStartTime;
		public System.Action	onUpdateRemainShieldTime;
		public eTownIndex 	activeTownIndex;
		public List<PM_Building>	buildingCaches;
		public System.Action	onSetLevel;
		public System.Action	onSetGold;
		public int			capacityTotal;
		public List<PM_Magic>	magics;
		
		public Avatar():base()
		{
			
		}

		/// <summary>
		/// Copies packet values into a fresh Instance. The list and dictionary fields are shared by
		/// reference with the packet rather than copied. Fields the packet does not carry, such as
		/// lockHeroIds, arenaPoint and the onSetLevel and onSetGold callbacks, start at their
		/// defaults. Network.IsLoggedIn is set only after all fields are in place.
		/// </summary>
		public static void MakeFromPacket(PM_Avatar _PM_Avatar)
		{
			Instance = new Avatar();
			Instance.uid 				= _PM_Avatar.uid;
			Instance.name 				= _PM_Avatar.name;
			Instance.race 				= _PM_Avatar.race;
			Instance.level 				= _PM_Avatar.level;
			Instance.expNextLevel 		= _PM_Avatar.expNextLevel;
			Instance.expTotal 			= _PM_Avatar.expTotal;
			// Each counter is bounded to 0 through 22,000,000, the same cap UpdateResource applies
			// to gold.
			Instance.gold 				= new NumberUtil(_PM_Avatar.gold, 					eNumberFormat.Value, 0.0f, 22000000.0f);	
			// Refreshes the town's capacity once a gold change finishes, if a town is loaded.
			Instance.gold.onFinished = () => {
				if(TownMain.Instance != null) {
					TownMain.Instance.RefreshCapacity();
				}
			};
			Instance.scroll 			= new NumberUtil(_PM_Avatar.scroll, 				eNumberFormat.Value, 0.0f, 22000000.0f);	
			Instance.candy 				= new NumberUtil(_PM_Avatar.candy, 					eNumberFormat.Value, 0.0f, 22000000.0f);	
			Instance.gem 				= new NumberUtil(_PM_Avatar.gem, 					eNumberFormat.Value, 0.0f, 22000000.0f);	
			Instance.trophy 			= new NumberUtil(_PM_Avatar.trophy, 				eNumberFormat.Value, 0.0f, 22000000.0f);	
			Instance.relic 				= new NumberUtil(_PM_Avatar.relic, 					eNumberFormat.Value, 0.0f, 22000000.0f);	
			Instance.heroSlotNum 		= _PM_Avatar.heroSlotNum;
			Instance.formations 		= _PM_Avatar.formations;
			Instance.bFormationActive 	= _PM_Avatar.bFormationActive;
			Instance.heroHallIds 		= _PM_Avatar.heroHallIds;
			Instance.key 				= _PM_Avatar.key;
			Instance.keyUsedTime 		= _PM_Avatar.keyUsedTime;
			Instance.shield 			= _PM_Avatar.shield;
			Instance.shieldStartTime 	= _PM_Avatar.shieldStartTime;
			Instance.guildName 			= _PM_Avatar.guildName;
			Instance.guildJoinState 	= _PM_Avatar.guildJoinState;
			Instance.guildMark 			= _PM_Avatar.guildMark;
			Instance.thumbnailId 		= _PM_Avatar.thumbnailId;
			Instance.magics 			= _PM_Avatar.magics;

			Inventory.heroSlotNum = Instance.heroSlotNum;
			Network.IsLoggedIn = true;
		}
		
		/// <summary>
		/// Advances every resource counter one step. onSetGold fires on each call while gold is
		/// still changing, not once per change.
		/// </summary>
		public void DoUpdate()
		{
			gold.Update();
			scroll.Update();
			candy.Update();
			gem.Update();
			trophy.Update();
			relic.Update();
			if(gold.inChange && onSetGold != null) {
				onSetGold();
			}
		}

		/// <summary>
		/// Example: at level 1 with expNextLevel 80, a gain of 50 makes 130. If playerData[0].exp
		/// is 100, that level is passed and 30 is left; if playerData[1].exp is 200, the loop stops
		/// at level 2. Running off the end of the loop leaves lv at the table length, the maximum
		/// level. A level change sends a campaign key reset request. onSetLevel fires even when the
		/// level stays the same.
		/// </summary>
		public void GainExp(int gainExp)
		{
			if(gainExp == 0 || gainExp < 0)
				return;

			if(level == DataManager.playerData.Length)
				return;

			int lv = DataManager.playerData.Length;
			expNextLevel += gainExp;
			for(int i = level; i < DataManager.playerData.Length; ++i) {
				// playerData[i - 1] holds the requirement for moving from level i to level i + 1.
				int nextExp = DataManager.playerData[i - 1].exp;
				if(expNextLevel < nextExp) {
					lv = i;
					break;
				}
				else {
					expNextLevel -= nextExp;
				}
			}

			bool levelUp = level != lv;
			if(levelUp) {
				level = lv;
				Singleton<Network>.Instance.CampaignKeyResetRequest();
			}
			
			if(onSetLevel != null) {
				onSetLevel();
			}
		}
		/// <summary>
		/// Money always passes, and resource types not listed fail. When the amount is short and
		/// showErrMsg is set, gem, gold and scroll offer to open the shop on its Resource category
		/// with index 0, 1 or 2; every other type shows a plain system message. The text key is
		/// "UI_INSUFFICIENT_" plus the upper-cased enum name, for example UI_INSUFFICIENT_GOLD.
		/// </summary>
		public bool IsEnoughResource(eResourceType resourceType, int amount, bool showErrMsg = true)
		{
			bool ret = false;
			switch(resourceType) {
				case eResourceType.Gem:		ret = (int)gem >= amount;		break;
				case eResourceType.Gold:	ret = (int)gold >= amount;		break;
				case eResourceType.Scroll:	ret = (int)scroll >= amount;	break;
				case eResourceType.Candy:	ret = (int)candy >= amount;		break;
				case eResourceType.Trophy:	ret = (int)trophy >= amount;	break;
				case eResourceType.Relic:	ret = (int)relic >= amount;		break;
				// Keys use the recharged count, not the stored key field.
				case eResourceType.Key:		ret = GetCurrentKey() >= amount;	break;
				case eResourceType.Money:	ret = true;						break;
			}

			if(ret == true || showErrMsg == false) {
				return ret;
			}

			if(resourceType == eResourceType.Gem || resourceType == eResourceType.Gold || resourceType == eResourceType.Scroll) {
				PopupMessageBox.Show(string.Empty, string.Format("{0} {1}", Localization.GetText("UI_INSUFFICIENT_" + resourceType.ToString().ToUpper()), Localization.GetText("UI_SHOP_OPEN_CONFIRM")),	eMessageBoxType.OK_CANCEL, ()=>{
					eShopCategory shopcategory = eShopCategory.Resource;
					int resourceIndex = 0;
					switch(resourceType) {
						case eResourceType.Gem:		resourceIndex = 0;		break;
						case eResourceType.Gold:	resourceIndex = 1;		break;
						case eResourceType.Scroll:	resourceIndex = 2;		break;
					}
					TopFrameUI.Create<ShopUI>(shopcategory, resourceIndex);
				});
			}
			else {
				SystemMessageUI.Show(Localization.GetText("UI_INSUFFICIENT_" + resourceType.ToString().ToUpper()));
			}
			return ret;
		}
		/// <summary>
		/// Only gold is clamped here. With isGoldOver false it is first capped at the ground's gold
		/// capacity, and it is then always capped at 22,000,000. Example: 21,999,000 plus 5,000
		/// gives 22,004,000, which is stored as 22,000,000. Key and Money are ignored, and a
		/// negative resAmount subtracts.
		/// </summary>
		public void UpdateResource(eResourceType resType, int resAmount, bool isGoldOver = true)
		{
			switch(resType) {
				case eResourceType.Gem:
					gem.value += resAmount;
					break;
				case eResourceType.Gold:
					// The locals gold and capacityTotal shadow the fields; this.gold is the
					// counter.
					int gold = (int)this.gold + resAmount;
					if(!isGoldOver) {
						int capacityTotal = Ground.Instance.GetCapacityTotal(eResourceType.Gold);
						gold = Mathf.Min(gold, capacityTotal);
					}
					this.gold.value = Mathf.Min(gold, 22000000);
					if(TownMain.Instance != null) {
						TownMain.Instance.RefreshCapacity();
					}
					break;
				case eResourceType.Scroll:
					scroll.value += resAmount;
					break;
				case eResourceType.Candy:
					candy.value += resAmount;
					break;
				case eResourceType.Trophy:
					trophy.value += resAmount;
					break;
				case eResourceType.Relic:
					relic.value += resAmount;
					break;
			}
		}
	
		/// <summary>
		/// Derives the usable key count without changing key: one key is added per 360 seconds
		/// since keyUsedTime, capped at the level's maxCampaignKey. Example: key 3, cap 10 and
		/// 1,000 s elapsed give 1000 / 360 = 2 keys, so 5. A stored count already at or above the
		/// cap is returned as is.
		/// </summary>
		public int GetCurrentKey()
		{
			int _key = key;
			int totalCampaignKey = DataManager.playerData[level - 1].maxCampaignKey;
			float sec = (float)GameTime.GetElapsedTime(keyUsedTime);
			int rechargeKey = 0;
			if(_key < totalCampaignKey) {
				rechargeKey = (int)(sec / 360.0f);
				_key += rechargeKey;
				_key = (_key > totalCampaignKey) ? totalCampaignKey : _key;
			}

			return _key;
		}

		/// <summary>
		/// Returns the seconds left on the shield, or 0 when shield is 0 or less. Once time runs
		/// out the result is negative, and a cancel request is sent on every call while shield
		/// stays above zero.
		/// </summary>
		public float GetRemainShieldTime()
		{
			float remainShieldTime = 0.0f;
			if(shield > 0) {
				remainShieldTime = shield - GameTime.GetElapsedTime(shieldStartTime);
				if(remainShieldTime < 0.0f) {
					Singleton<Network>.Instance.ShieldCancelRequest();
				}
			}
			return remainShieldTime;
		}

		/// <summary>
		/// When checkActive is set and the group is not active, the TownDefense formation is
		/// returned instead. A missing entry is created empty and stored, so the result is never
		/// null.
		/// </summary>
		public PM_FormationInfo GetFormation(eFormationGroup group, bool checkActive = true)
		{
			bool bActive = IsFormationActivated(group);
			eFormationGroup tempGroup = (bActive || !checkActive) ? group : eFormationGroup.TownDefense;
			PM_FormationInfo formationInfo;
			if(!formations.TryGetValue(tempGroup, out formationInfo)) {
				formationInfo = new PM_FormationInfo();
				formations.Add(tempGroup, formationInfo);
			}
			return formationInfo;
		}

		public string[] GetFormationMainHeroIds(eFormationGroup group, bool checkActive = true)
		{
			PM_FormationInfo formationInfo = GetFormation(group, checkActive);
			if(formationInfo != null) {
				// Takes index 0 of each slot in the dictionary's enumeration order, so empty main
				// seats appear as null.
				return formationInfo.Values.Select(f => f[0]).ToArray();
			}

			return new string[0];
		}

		/// <summary>
		/// Unlike GetFormation, this neither falls back to TownDefense nor creates entries; an
		/// unknown group or position gives an empty array.
		/// </summary>
		public string[] GetFormationHeroIds(eFormationGroup group, int mainPos)
		{
			PM_FormationInfo formationInfo;
			string[] result;
			if(formations.TryGetValue(group, out formationInfo) && formationInfo.TryGetValue(mainPos, out result)) {
				return result;
			}

			return new string[0];
		}

		public string GetFormationHeroId(eFormationGroup group, int mainPos, int index = 0)
		{
			string[] formationHeroIds = GetFormationHeroIds(group, mainPos);
			if(index < formationHeroIds.Length) {
				return formationHeroIds[index];
			}
			return null;
		}

		/// <summary>
		/// Returns null for an index past the end of heroHallIds.
		/// </summary>
		public string GetFormationHeroHallId(int index)
		{
			if(index < heroHallIds.Count) {
				return heroHallIds[index];
			}
			return null;
		}

		public int GetFormationHeroHallIndex(string uid)
		{
			// FindIndex yields -1 when the uid is not a hall id.
			return heroHallIds.FindIndex(s => s == uid);
		}

		/// <summary>
		/// Sets only index 0 and keeps any aid heroes in the slot. A missing group or position, or
		/// an empty array, becomes a new one-element array.
		/// </summary>
		public void SetFormationMainHero(eFormationGroup group, int mainPos, string uid)
		{
			PM_FormationInfo formationInfo;
			if(!formations.TryGetValue(group, out formationInfo)) {
				formationInfo = new PM_FormationInfo();
				formations.Add(group, formationInfo);
			}
			string[] heroArray;
			if(formationInfo.TryGetValue(mainPos, out heroArray)) {
				if(heroArray == null || heroArray.Length == 0) {
					formationInfo[mainPos] = new string[] { uid };
				}
				else {
					// Writes into the existing array, so anything else holding that array sees the
					// change.
					formationInfo[mainPos][0] = uid;
				}
			}
			else {
				formationInfo.Add(mainPos, new string[] { uid });
			}
		}

		/// <summary>
		/// Grows the slot array to aidPos + 1 when needed, copying the old seats and leaving gaps
		/// null. Example: ["A"] with aidPos 2 and uid "B" becomes ["A", null, "B"]. A new position
		/// gets null at index 0, so it has an aid hero but no main hero.
		/// </summary>
		public void SetFormationAidHero(eFormationGroup group, int mainPos, int aidPos, string uid)
		{
			PM_FormationInfo formationInfo;
			if(!formations.TryGetValue(group, out formationInfo)) {
				formationInfo = new PM_FormationInfo();
				formations.Add(group, formationInfo);
			}
			string[] heroArray;
			if(formationInfo.TryGetValue(mainPos, out heroArray)) {
				if(aidPos < formationInfo[mainPos].Length) {
					formationInfo[mainPos][aidPos] = uid;
				}
				else {
					string[] oldArray = formationInfo[mainPos];
					heroArray = new string[aidPos + 1];
					for(int i = 0; i < heroArray.Length; i++) {
						if(i < oldArray.Length) {
							heroArray[i] = oldArray[i];
						}
						else {
                            if(i == aidPos) {
                                heroArray[i] = uid;
                            }
                            else {
                                heroArray[i] = null;
                            }
                        }
					}
					formationInfo[mainPos] = heroArray;
				}
			}
			else {
				heroArray = new string[aidPos + 1];
				for(int i = 0; i < heroArray.Length; i++) {
					if(i == aidPos) {
						heroArray[i] = uid;
					}
					else {
						heroArray[i] = null;
					}
				}
				formationInfo.Add(mainPos, heroArray);
			}
		}

		public void SetFormationActivate(eFormationGroup group, bool active)
		{
			// The indexer adds the group if it is not yet present.
			bFormationActive[group] = active;
		}

		/// <summary> 유닛 배치에서 영웅을 제거 </summary>
		public void LeaveFormation(eFormationGroup group, string uid)
		{
			// Stops after the first seat found holding the uid. Clearing a main seat also clears
			// every aid seat of that position. Array lengths and dictionary keys stay, leaving
			// null seats.
			PM_FormationInfo formation;
			if(formations.TryGetValue(group, out formation)) {
				foreach(KeyValuePair<int, string[]> info in formation) {
					for(int i = 0; i < info.Value.Length; i++) {
						if(info.Value[i] == uid) {
							info.Value[i] = null;
							if(i == 0) {
								for(int j = 1; j < info.Value.Length; j++) {
									info.Value[j] = null;
								}
							}
							return;
						}
					}
				}
			}
		}

		/// <summary> 유닛 배치의 모든 영웅을 제거 </summary>
		public void ClearFormation(eFormationGroup group)
		{
			PM_FormationInfo formation;
			if(formations.TryGetValue(group, out formation)) {
				// Removes all positions but keeps the group's entry in formations.
				formation.Clear();
			}
		}

		public bool IsFormationActivated(eFormationGroup group)
		{
			bool bActivate = false;
			// Returns false when bFormationActive is null or lacks the group, since TryGetValue
			// leaves the out value false.
			if(bFormationActive != null && bFormationActive.TryGetValue(group, out bActivate)) {
				
			}

			return bActivate;
		}

		/// <summary> 어떤 배치에 포함된 여부 반환 </summary>
		public bool IsAnyFormationMember(string uid)
		{
			PM_FormationInfo formation;
			// Scans the groups whose enum values are 0 through 3.
			for(int i = 0; i < 4; i++) {
				if(formations.TryGetValue((eFormationGroup)i, out formation)) {
					foreach(KeyValuePair<int, string[]> info in formation) {
						for(int j = 0; j < info.Value.Length; j++) {
							if(info.Value[j] == uid) return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary> 어떤 배치에 메인 포지션에 포함된 여부 반환 </summary>
		public bool IsAnyFormationMainMember(string uid)
		{
			PM_FormationInfo formation;
			for(int i = 0; i < 4; i++) {
				if(formations.TryGetValue((eFormationGroup)i, out formation)) {
					foreach(KeyValuePair<int, string[]> info in formation) {
						// Main membership looks only at index 0, while IsAnyFormationAidMember
						// starts at index 1.
						if(info.Value.Length > 0 && info.Value[0] == uid) return true;
					}
				}
			}
			return false;
		}

		/// <summary> 어떤 배치에 보조 포지션에 포함된 여부 반환 </summary>
		public bool IsAnyFormationAidMember(string uid)
		{
			PM_FormationInfo formation;
			for(int i = 0; i < 4; i++) {
				if(formations.TryGetValue((eFormationGroup)i, out formation)) {
					foreach(KeyValuePair<int, string[]> info in formation) {
						for(int j = 1; j < info.Value.Length; j++) {
							if(info.Value[j] == uid) return true;
						}
					}
				}
			}
			return false;
		}

		public bool IsFormationMember(eFormationGroup group, string uid)
		{
			PM_FormationInfo formation;
			if(formations.TryGetValue(group, out formation)) {
				foreach(KeyValuePair<int, string[]> info in formation) {
					for(int i = 0; i < info.Value.Length; i++) {
						if(info.Value[i] == uid) return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// True when the position exists and its index-0 seat holds a non-empty id.
		/// </summary>
		public bool IsFormationMainMember(eFormationGroup group, int mainPos)
		{
			PM_FormationInfo formation;
			if(formations.TryGetValue(group, out formation)) {
				if(formation.ContainsKey(mainPos)) {
					return !string.IsNullOrEmpty(formation[mainPos][0]);
				}
			}

			return false;
		}

		/// <summary>
		/// Checks one exact seat; an index past the end of the array gives false.
		/// </summary>
		public bool IsFormationMember(eFormationGroup group, int mainPos, int index, string heroId)
		{
			PM_FormationInfo formation;
			if(formations.TryGetValue(group, out formation)) {
				if(formation.ContainsKey(mainPos)) {
					if(index < formation[mainPos].Length && formation[mainPos][index] == heroId) {
						return true;
					}
				}
			}
			return false;
		}

		public bool IsFormationMainMember(eFormationGroup group, int mainPos, string uid)
		{
			return IsFormationMember(group, mainPos, 0, uid);
		}

		public bool IsFormationAidMember(eFormationGroup group, string uid)
		{
			PM_FormationInfo formation;
			if(formations.TryGetValue(group, out formation)) {
				foreach(KeyValuePair<int, string[]> info in formation) {
					for(int i = 1; i < info.Value.Length; i++) {
						if(info.Value[i] == uid) return true;
					}
				}
			}
			return false;
		}

		public bool IsFormationAidMember(eFormationGroup group, int mainPos, string uid)
		{
			PM_FormationInfo formation;
			if(formations.TryGetValue(group, out formation)) {
				if(formation.ContainsKey(mainPos)) {
					for(int i = 1; i < formation[mainPos].Length; i++) {
						if(formation[mainPos][i] == uid) return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Compares by dataId, so any hero in a main seat that shares the target's dataId counts,
		/// including the target itself. An unknown uid gives false, and seat ids that Inventory
		/// cannot resolve are skipped.
		/// </summary>
		public bool IsFormationMainHeroDataId(eFormationGroup group, string uid)
		{
            var targetHero = Inventory.GetHero(uid);
            if (targetHero == null)
                return false;

            PM_FormationInfo formation;
            if (formations.TryGetValue(group, out formation)) {
                foreach (var slotInfo in formation) {
                    if (slotInfo.Value.Length > 0) {
                        var hero = Inventory.GetHero(slotInfo.Value[0]);
                        if (hero == null)
                            continue;

                        if (hero.dataId == targetHero.dataId) {
                            return true;
                        }
                    }
                }
            }
			
            return false;
		}

		/// <summary>
		/// Looks only at the aid seats of one position and skips the seat holding uid itself, so
		/// true means a different hero with the same dataId sits there.
		/// </summary>
		public bool IsFormationAidHeroDataId(eFormationGroup group, int mainPos, string uid)
		{
            var targetHero = Inventory.GetHero(uid);
            if (targetHero == null)
                return false;

            PM_FormationInfo formation;
			if(formations.TryGetValue(group, out formation)) {
				if(formation.ContainsKey(mainPos)) {
                    for (int i = 1; i < formation[mainPos].Length; i++) {
                        if (formation[mainPos][i] == uid)
                            continue;

                        var hero = Inventory.GetHero(formation[mainPos][i]);
                        if (hero == null)
                            continue;

                        if (hero.dataId == targetHero.dataId) {
                            return true;
                        }
                    }
                }
			}
			return false;
        }

        /// <summary>
        /// Returns the uid of the first main hero in the group with this dataId, or null.
        /// </summary>
        public string GetFormationUsedMainHeroId(eFormationGroup group, string dataId)
        {
            PM_FormationInfo formation;
            if (formations.TryGetValue(group, out formation)) {
                foreach (var slotInfo in formation) {
                    if (slotInfo.Value.Length > 0) {
                        var hero = Inventory.GetHero(slotInfo.Value[0]);
                        if (hero == null)
                            continue;

                        if (hero.dataId == dataId) {
                            return hero.uid;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same lookup as above, but over the aid seats of one position.
        /// </summary>
        public string GetFormationUsedAidHeroId(eFormationGroup group, int mainPos, string dataId)
        {
            PM_FormationInfo formation;
            if (formations.TryGetValue(group, out formation)) {
                if (formation.ContainsKey(mainPos)) {
                    for (int i = 1; i < formation[mainPos].Length; i++) {
                        if (formation[mainPos][i] == uid)
                            continue;

                        var hero = Inventory.GetHero(formation[mainPos][i]);
                        if (hero == null)
                            continue;

                        if (hero.dataId == dataId) {
                            return hero.uid;
                        }
                    }
                }
            }

            return null;
        }

		/// <summary>
		/// A null or empty lock list means no hero is locked.
		/// </summary>
		public bool IsLockHero(string heroId)
		{
			if(lockHeroIds != null && lockHeroIds.Count > 0) {
				return lockHeroIds.Exists(id => id == heroId);
			}
			return false;
		}

		/// <summary>
		/// An index is unlocked only when it is within heroHallIds and its building exists at a
		/// level above 0; an out-of-range index counts as locked.
		/// </summary>
		public bool IsLockHallIndex(int index)
		{
			if(index < heroHallIds.Count) {
				Building building = Ground.Instance.GetBuilding(heroHallIds[index]);
				if(building != null && building.level > 0) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Counts halls whose building exists at any level, unlike IsLockHallIndex, which also
		/// needs a level above 0.
		/// </summary>
		public int ActHallCount()
		{
			int hallCount = 0;
			for(int i = 0; i < heroHallIds.Count; i++) {
				Building building = Ground.Instance.GetBuilding(heroHallIds[i]);
				if(building != null ) {
					++hallCount;
				}
			}

			return hallCount;
		}

		/// <summary>
		/// The ones digit picks the icon, and the tens and higher digits pick the background.
		/// Example: 37 gives "guildemblem_icon7" or "guildemblem_bg3".
		/// </summary>
		public string GetGuildMark(int markNum, bool bMain)
		{
			string spName = string.Empty;
			if(bMain) { // 각인
				spName = "guildemblem_icon" + (markNum % 10);
			}
			else { // 배경
				spName = "guildemblem_bg" + (markNum / 10);
			}
			return spName;
		}
	}
}
