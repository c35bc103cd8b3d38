// The game server stand-in's town: building construction (batched), moves (batched), upgrades (timed, instant, cancelled),
// armor, wall lines, production collection and hero revival; costs and times from the building data tables.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TalvoVia;
using TalvoVia.C2S;

namespace GameServer
{
	partial class Api
	{
		void RegisterTown ()
		{
			On<BuildingConstructRequest, BuildingConstructResponse> (BuildingConstruct);
			On<BuildingPosUpdateRequest, BuildingPosUpdateResponse> (BuildingPosUpdate);
			On<BuildingUpgradeRequest, BuildingUpgradeResponse> (BuildingUpgrade);
			On<BuildingUpgradeInstantRequest, BuildingUpgradeInstantResponse> (BuildingUpgradeInstant);
			On<BuildingUpgradeCancelRequest, BuildingUpgradeCancelResponse> (BuildingUpgradeCancel);
			On<BuildingArmorUpgradeRequest, BuildingArmorUpgradeResponse> (BuildingArmorUpgrade);
			On<WallLineUpgradeRequest, WallLineUpgradeResponse> (WallLineUpgrade);
			On<BuildingProductCollectRequest, BuildingProductCollectResponse> (BuildingProductCollect);
			On<HeroRevivalTimeUpdateRequest, HeroRevivalTimeUpdateResponse> (HeroRevivalTimeUpdate);
		}

		BuildingData TownData (string dataId)
		{
			return (Read<BuildingData[]> (Path.Combine ("building", "Building.json")) ?? new BuildingData[0]).FirstOrDefault (d => d.id == dataId);
		}

		/// <summary> The definition of a level (1-based), or null outside the table. </summary>
		static BuildingData.LevelDef TownLevel (BuildingData data, int level)
		{
			return data != null && level >= 1 && level <= data.levelDefs.Length ? data.levelDefs[level - 1] : null;
		}

		static int TownHallLevel (Account account)
		{
			return account.buildings.Where (b => b.dataId == "MainHall").Select (b => b.level).DefaultIfEmpty (0).Max ();
		}

		static int TownResource (PM_Avatar avatar, eResourceType type)
		{
			switch (type)
			{
			case eResourceType.Gold: return avatar.gold;
			case eResourceType.Gem: return avatar.gem;
			case eResourceType.Candy: return avatar.candy;
			case eResourceType.Scroll: return avatar.scroll;
			default: return 0;
			}
		}

		/// <summary> Adds (or takes, with a negative amount) a resource; gold stops at the client's ceiling of 22,000,000. </summary>
		static void TownGive (PM_Avatar avatar, eResourceType type, int amount)
		{
			switch (type)
			{
			case eResourceType.Gold: avatar.gold = Math.Min (avatar.gold + amount, 22000000); break;
			case eResourceType.Gem: avatar.gem += amount; break;
			case eResourceType.Candy: avatar.candy += amount; break;
			case eResourceType.Scroll: avatar.scroll += amount; break;
			}
		}

		/// <summary> Player experience as the client counts it: each level's row gives the experience that leaves it. </summary>
		void TownGainExp (PM_Avatar avatar, int exp)
		{
			PlayerData[] levels = Read<PlayerData[]> (Path.Combine ("player", "PlayerLevelInfo.json")) ?? new PlayerData[0];
			if (exp <= 0 || avatar.level >= levels.Length) return;
			avatar.expTotal += exp;
			avatar.expNextLevel += exp;
			while (avatar.level < levels.Length && avatar.expNextLevel >= levels[avatar.level - 1].exp)
			{
				avatar.expNextLevel -= levels[avatar.level - 1].exp;
				avatar.level++;
			}
		}

		/// <summary>
		/// Ends the upgrades whose time has run out by now: the building is a level up from the moment its time ran out, and the
		/// player gains the new level's experience, as the client does when its timer ends.
		/// </summary>
		void TownFinishUpgrades (Account account, DateTime now)
		{
			foreach (PM_Building b in account.buildings.Where (b => b.upgradeTimeLeft > 0).ToList ())
			{
				DateTime end = b.updateTime.AddSeconds (b.upgradeTimeLeft);
				if (end > now) continue;
				TownLevelUp (account, b, end);
			}
		}

		void TownLevelUp (Account account, PM_Building b, DateTime time)
		{
			b.level++;
			b.upgradeTimeLeft = 0;
			b.updateTime = time;
			TownGainExp (account.avatar, TownLevel (TownData (b.dataId), b.level)?.rewardEXP ?? 0);
		}

		/// <summary>
		/// A request that only a building out of upgrade can send (its next upgrade, armor, a collection) ends the upgrade this
		/// server still counts down: the client's clock got there first. The upgrade ends when it was due, or at the request.
		/// </summary>
		void TownSettle (Account account, PM_Building b, DateTime time)
		{
			if (b == null || b.upgradeTimeLeft <= 0) return;
			DateTime end = b.updateTime.AddSeconds (b.upgradeTimeLeft);
			TownLevelUp (account, b, end < time ? end : time);
		}

		/// <summary> The building of this account being asked about, its upgrades brought up to date; null if unknown. </summary>
		PM_Building TownBuilding (Call call, string uid)
		{
			TownFinishUpgrades (call.account, DateTime.UtcNow);
			call.changed = true;
			return call.account.buildings.FirstOrDefault (b => b.uid == uid);
		}

		/// <summary>
		/// Each placement of the batch, in order: paid at its first level's price, refused past the count the main hall allows
		/// or without the resource. A building with a build time starts at level 0 in upgrade.
		/// </summary>
		BuildingConstructResponse BuildingConstruct (Call call, BuildingConstructRequest request)
		{
			Account account = call.account;
			TownFinishUpgrades (account, DateTime.UtcNow);
			call.changed = true;
			BuildingData data = TownData (request.dataId);
			BuildingMaxCountData max = (Read<BuildingMaxCountData[]> (Path.Combine ("building", "BuildMaxCount.json")) ?? new BuildingMaxCountData[0])
				.FirstOrDefault (m => m.id == request.dataId);
			var response = new BuildingConstructResponse { items = new List<BuildingConstructResponse.Item> () };
			foreach (BuildingConstructRequest.Item item in request.items ?? new List<BuildingConstructRequest.Item> ())
			{
				var answer = new BuildingConstructResponse.Item { tid = item.tid, result = peBuildingResult.OK };
				response.items.Add (answer);
				BuildingData.LevelDef first = TownLevel (data, 1);
				int hall = TownHallLevel (account);
				int allowed = max != null && hall >= 1 && hall <= max.counts.Length ? max.counts[hall - 1] : 0;
				if (first == null || !data.shopEnable)
					answer.result = peBuildingResult.DATA_ERROR;
				else if (account.buildings.Count (b => b.dataId == data.id) >= allowed)
					answer.result = peBuildingResult.OVER_COUNT_MAX;
				else if (first.reqHallLevel > hall)
					answer.result = peBuildingResult.MAIN_HALL_LEVEL_LOW;
				else if (TownResource (account.avatar, data.priceType) < first.price)
					answer.result = peBuildingResult.NOT_ENOUGH_RESOURCE;
				if (answer.result != peBuildingResult.OK) continue;

				TownGive (account.avatar, data.priceType, -first.price);
				var building = new PM_Building
				{
					uid = mState.NewId ("b"), dataId = data.id, x = item.x, z = item.z, updateTime = item.dateTime,
					level = first.buildingTime > 0 ? 0 : 1, upgradeTimeLeft = first.buildingTime,
				};
				account.buildings.Add (building);
				if (building.level == 1) TownGainExp (account.avatar, first.rewardEXP);
				if (data.id == "HeroHall") account.avatar.heroHallIds.Add (building.uid);
				answer.uid = building.uid;
			}
			return response;
		}

		BuildingPosUpdateResponse BuildingPosUpdate (Call call, BuildingPosUpdateRequest request)
		{
			foreach (BuildingPosUpdateRequest.Item item in request.items ?? new List<BuildingPosUpdateRequest.Item> ())
			{
				PM_Building b = call.account.buildings.FirstOrDefault (x => x.uid == item.uid);
				if (b == null) continue;
				b.x = item.x;
				b.z = item.z;
			}
			call.changed = true;
			return new BuildingPosUpdateResponse { result = true };
		}

		/// <summary> The next level at its price, from the request's time; one with no build time is reached at once. </summary>
		BuildingUpgradeResponse BuildingUpgrade (Call call, BuildingUpgradeRequest request)
		{
			Account account = call.account;
			PM_Building b = TownBuilding (call, request.uid);
			TownSettle (account, b, request.dateTime);
			BuildingData data = b == null ? null : TownData (b.dataId);
			BuildingData.LevelDef next = b == null ? null : TownLevel (data, b.level + 1);
			var response = new BuildingUpgradeResponse { result = peBuildingResult.OK };
			if (next == null)
				response.result = peBuildingResult.DATA_ERROR;
			else if (b.level < 1)
				response.result = peBuildingResult.INVALID_STATUS;
			else if (b.dataId != "MainHall" && next.reqHallLevel > TownHallLevel (account))
				response.result = peBuildingResult.MAIN_HALL_LEVEL_LOW;
			else if (TownResource (account.avatar, data.priceType) < next.price)
				response.result = peBuildingResult.NOT_ENOUGH_RESOURCE;
			if (response.result == peBuildingResult.OK)
			{
				TownGive (account.avatar, data.priceType, -next.price);
				b.updateTime = request.dateTime;
				b.upgradeTimeLeft = next.buildingTime;
				if (next.buildingTime <= 0) TownLevelUp (account, b, request.dateTime);
				response.updateTime = b.updateTime;
			}
			response.gold = account.avatar.gold;
			response.gem = account.avatar.gem;
			return response;
		}

		/// <summary> Ends the upgrade now for the gems the client priced it at (its time left, free at 300 seconds or less). </summary>
		BuildingUpgradeInstantResponse BuildingUpgradeInstant (Call call, BuildingUpgradeInstantRequest request)
		{
			Account account = call.account;
			PM_Building b = TownBuilding (call, request.uid);
			var response = new BuildingUpgradeInstantResponse { result = peBuildingResult.OK };
			if (b == null || b.upgradeTimeLeft <= 0)
				response.result = peBuildingResult.INVALID_STATUS;
			else if (request.price < 0 || account.avatar.gem < request.price)
				response.result = peBuildingResult.NOT_ENOUGH_RESOURCE;
			else
			{
				TownGive (account.avatar, eResourceType.Gem, -request.price);
				TownLevelUp (account, b, request.dateTime);
			}
			response.gem = account.avatar.gem;
			return response;
		}

		/// <summary> Stops an upgrade (not a construction) and gives back half its price. </summary>
		BuildingUpgradeCancelResponse BuildingUpgradeCancel (Call call, BuildingUpgradeCancelRequest request)
		{
			Account account = call.account;
			PM_Building b = TownBuilding (call, request.uid);
			BuildingData data = b == null ? null : TownData (b.dataId);
			BuildingData.LevelDef next = b == null ? null : TownLevel (data, b.level + 1);
			var response = new BuildingUpgradeCancelResponse { result = peBuildingResult.OK };
			if (next == null || b.upgradeTimeLeft <= 0 || b.level < 1)
				response.result = peBuildingResult.INVALID_STATUS;
			else
			{
				TownGive (account.avatar, data.priceType, next.price / 2);
				b.upgradeTimeLeft = 0;
				b.updateTime = DateTime.UtcNow;
				response.updateTime = b.updateTime;
			}
			response.gold = account.avatar.gold;
			response.gem = account.avatar.gem;
			return response;
		}

		/// <summary> One armor level up for candy, at the armor table's price, up to the level's armor maximum. </summary>
		BuildingArmorUpgradeResponse BuildingArmorUpgrade (Call call, BuildingArmorUpgradeRequest request)
		{
			Account account = call.account;
			PM_Building b = TownBuilding (call, request.uid);
			TownSettle (account, b, DateTime.UtcNow);
			BuildingData.LevelDef def = b == null ? null : TownLevel (TownData (b.dataId), Math.Max (1, b.level));
			BuildingArmorData armor = b == null ? null
				: (Read<BuildingArmorData[]> (Path.Combine ("building", "BuildingArmor.json")) ?? new BuildingArmorData[0]).FirstOrDefault (a => a.id == b.dataId);
			BuildingArmorData.LevelDef next = armor?.GetDefine (b.armorLevel + 1);
			var response = new BuildingArmorUpgradeResponse { result = peBuildingResult.OK };
			if (def == null || next == null || !def.isArmor)
				response.result = peBuildingResult.DATA_ERROR;
			else if (b.armorLevel >= def.maxArmorLevel)
				response.result = peBuildingResult.INVALID_STATUS;
			else if (account.avatar.candy < next.armorPrice)
				response.result = peBuildingResult.NOT_ENOUGH_RESOURCE;
			else
			{
				TownGive (account.avatar, eResourceType.Candy, -next.armorPrice);
				b.armorLevel++;
			}
			response.candy = account.avatar.candy;
			return response;
		}

		/// <summary> The walls named, each a level up at once, for the sum of their next levels' prices (the client asks no main hall level). </summary>
		WallLineUpgradeResponse WallLineUpgrade (Call call, WallLineUpgradeRequest request)
		{
			Account account = call.account;
			TownFinishUpgrades (account, DateTime.UtcNow);
			call.changed = true;
			BuildingData data = TownData ("Wall");
			List<PM_Building> walls = account.buildings.Where (b => b.dataId == "Wall" && request.wallIds != null && request.wallIds.Contains (b.uid)).ToList ();
			foreach (PM_Building w in walls) TownSettle (account, w, request.dateTime);
			var response = new WallLineUpgradeResponse { result = peBuildingResult.OK };
			if (walls.Count == 0 || walls.Count != request.wallIds.Distinct ().Count () || walls.Any (w => TownLevel (data, w.level + 1) == null))
				response.result = peBuildingResult.INVALID_STATUS;
			else
			{
				int price = walls.Sum (w => TownLevel (data, w.level + 1).price);
				if (TownResource (account.avatar, data.priceType) < price)
					response.result = peBuildingResult.NOT_ENOUGH_RESOURCE;
				else
				{
					TownGive (account.avatar, data.priceType, -price);
					foreach (PM_Building w in walls) TownLevelUp (account, w, request.dateTime);
				}
			}
			response.gold = account.avatar.gold;
			response.gem = account.avatar.gem;
			return response;
		}

		/// <summary>
		/// Credits what the building made since its last collection (its rate a second, up to its storage), as much as the client
		/// asked for; production counts again from the request's time.
		/// </summary>
		BuildingProductCollectResponse BuildingProductCollect (Call call, BuildingProductCollectRequest request)
		{
			Account account = call.account;
			PM_Building b = TownBuilding (call, request.uid);
			TownSettle (account, b, request.dateTime);
			BuildingData data = b == null ? null : TownData (b.dataId);
			BuildingData.LevelDef def = b == null ? null : TownLevel (data, b.level);
			var response = new BuildingProductCollectResponse { result = peBuildingResult.OK };
			if (def == null || data.productType == eResourceType.None || data.productType != request.productType)
				response.result = peBuildingResult.DATA_ERROR;
			else
			{
				// A second of slack for the clocks of client and server.
				double made = def.productionRate * ((request.dateTime - b.updateTime).TotalSeconds + 1.0);
				int production = Math.Max (0, Math.Min (request.production, (int)Math.Min (made, def.storageCapacity)));
				TownGive (account.avatar, data.productType, production);
				b.updateTime = request.dateTime;
				response.updateTime = b.updateTime;
			}
			response.gold = account.avatar.gold;
			response.gem = account.avatar.gem;
			return response;
		}

		/// <summary>
		/// Heroes fallen in a battle come back after their level's revival time; an instant revival brings them back now for the
		/// gems the client priced it at. Each answer is the time the hero is up.
		/// </summary>
		HeroRevivalTimeUpdateResponse HeroRevivalTimeUpdate (Call call, HeroRevivalTimeUpdateRequest request)
		{
			Account account = call.account;
			DateTime now = DateTime.UtcNow;
			HeroLevelingData[] leveling = Read<HeroLevelingData[]> (Path.Combine ("character", "HeroLeveling.json")) ?? new HeroLevelingData[0];
			List<string> ids = request.heroIds ?? new List<string> ();
			if (request.isInstantRevive && account.avatar.gem < request.price)
				throw new PacketHandleException (PacketErrorType.Message, "UI_INSUFFICIENT_GEM");
			if (request.isInstantRevive) TownGive (account.avatar, eResourceType.Gem, -Math.Max (0, request.price));
			var times = new List<DateTime> ();
			foreach (string id in ids)
			{
				PM_Hero hero = account.heroes.FirstOrDefault (h => h.uid == id);
				int seconds = hero == null || leveling.Length == 0 ? 0 : leveling[Math.Max (0, Math.Min (hero.level - 1, leveling.Length - 1))].revivalTime;
				DateTime up = request.isInstantRevive ? now : now.AddSeconds (seconds);
				account.heroRevivalTimes[id] = up;
				times.Add (up);
			}
			call.changed = true;
			return new HeroRevivalTimeUpdateResponse { revivalTime = times, gem = account.avatar.gem };
		}
	}
}
