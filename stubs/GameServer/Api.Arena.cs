// The game server stand-in's arena and tomb raid: the arena's opponents (the other players), its daily challenges, the points
// won or lost and the tier rewards of the season; the tomb raid's entry, formation, steps, step boxes and settlement, and its
// relic shop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TalvoVia;
using TalvoVia.C2S;

namespace GameServer
{
	/// <summary> A player's arena: the day its counts are for, the offered opponents, the battle being fought, the tier rewards taken and the arena layout. </summary>
	public class ArenaState
	{
		public DateTime day;
		public int challenges;
		public int bought;
		public List<string> offered = new List<string> ();
		/// <summary> The opponent of the prepared battle and the points it is worth; null when no battle is prepared. </summary>
		public string opponent;
		public int rewardPoint;
		public List<bool> tierRewards = new List<bool> ();
		/// <summary> Building uid → its x, z in the arena zone; a building not here has not been laid out yet. </summary>
		public Dictionary<string, int[]> layout = new Dictionary<string, int[]> ();
	}

	partial class Api
	{
		const int ArenaChallengesPerDay = 5;
		const int ArenaChallengePrice = 150;
		const int ArenaBuysPerDay = 5;
		const int TombEntriesPerDay = 1;
		const int TombShopRenewals = 3;
		const int TombShopRenewalPrice = 20;
		const int TombShopRenewalSeconds = 7200;

		/// <summary> The tomb shop's goods: slot 0 an item, slot 1 gems, slot 2 a hero; each renewal draws one of each slot. </summary>
		static readonly (int slot, PM_SpecialShopItem item)[] TombGoods =
		{
			(0, new PM_SpecialShopItem { itemId = "ITEM_EXP_1", priceType = eResourceType.Relic, price = 15, value = 1 }),
			(0, new PM_SpecialShopItem { itemId = "ITEM_GOLDCHARGE_1", priceType = eResourceType.Relic, price = 10, value = 1 }),
			(0, new PM_SpecialShopItem { itemId = "ITEM_HEROTICKET_1", priceType = eResourceType.Relic, price = 25, value = 1 }),
			(1, new PM_SpecialShopItem { itemId = "ITEM_GEM_1", priceType = eResourceType.Relic, price = 8, value = 10 }),
			(1, new PM_SpecialShopItem { itemId = "ITEM_GEM_1", priceType = eResourceType.Relic, price = 20, value = 30 }),
			(2, new PM_SpecialShopItem { itemId = "ITEM_HERO_LUCIAKNIGHT", priceType = eResourceType.Relic, price = 40, value = 1 }),
			(2, new PM_SpecialShopItem { itemId = "ITEM_HERO_LUCIAARCHER", priceType = eResourceType.Relic, price = 40, value = 1 }),
			(2, new PM_SpecialShopItem { itemId = "ITEM_HERO_LUCIAPRIEST", priceType = eResourceType.Relic, price = 40, value = 1 }),
		};

		static readonly Random sArenaRandom = new Random ();

		void RegisterArena ()
		{
			On<ArenaOpponentListRequest, ArenaOpponentListResponse> (ArenaOpponentList);
			On<ArenaChallengeBuyRequest, ArenaChallengeBuyResponse> (ArenaChallengeBuy);
			On<ArenaBattlePrepareRequest, ArenaBattlePrepareResponse> (ArenaBattlePrepare);
			On<ArenaBattleStartRequest, ArenaBattleStartResponse> (ArenaBattleStart);
			On<ArenaBattleFinishRequest, ArenaBattleFinishResponse> (ArenaBattleFinish);
			On<ArenaSeasonIsRewardsRequest, ArenaSeasonIsRewardsResponse> ((c, r) => new ArenaSeasonIsRewardsResponse
			{
				result = peArenaBattleResult.OK, isRewards = TierRewards (c.account).ToArray (),
			});
			On<ArenaSeasonRewardRequest, ArenaSeasonRewardResponse> (ArenaSeasonReward);
			On<TombRaidDataRequest, TombRaidDataResponse> ((c, r) => new TombRaidDataResponse { result = true, ruinsLevel = TombRuinsLevel (c.account), tombRaid = Tomb (c) });
			On<TombRaidEnterRequest, TombRaidEnterResponse> (TombRaidEnter);
			On<TombRaidFormationSetRequest, TombRaidFormationSetResponse> (TombRaidFormationSet);
			On<TombRaidBattleFinishRequest, TombRaidBattleFinishResponse> (TombRaidBattleFinish);
			On<TombRaidStepRewardRequest, TombRaidStepRewardResponse> (TombRaidStepReward);
			On<TombRaidCalculateRequest, TombRaidCalculateResponse> (TombRaidCalculate);
			On<TombShopInfoRequest, TombShopInfoResponse> (TombShopInfo);
			On<TombShopItemPurchaseRequest, TombShopItemPurchaseResponse> (TombShopItemPurchase);
		}

		// ---------------------------------------------------------------- arena

		ArenaTierData[] ArenaTiers () { return Read<ArenaTierData[]> (Path.Combine ("arena", "ArenaTier.json")) ?? new ArenaTierData[0]; }

		/// <summary> The player's tier: the last of the table (ascending by point) whose point the arena points reach. </summary>
		ArenaTierData ArenaTier (int point) { return ArenaTiers ().LastOrDefault (t => point >= t.point); }

		/// <summary> The arena of the account, its daily counts started again on a new UTC day. </summary>
		static ArenaState Arena (Account account)
		{
			ArenaState arena = account.arena;
			if (arena.day != DateTime.UtcNow.Date)
			{
				arena.day = DateTime.UtcNow.Date;
				arena.challenges = ArenaChallengesPerDay;
				arena.bought = 0;
			}
			return arena;
		}

		List<bool> TierRewards (Account account)
		{
			List<bool> taken = account.arena.tierRewards;
			int count = ArenaTiers ().Length;
			while (taken.Count < count) taken.Add (false);
			return taken;
		}

		/// <summary> The arena team: the arena formation when it is active, else the town defence (as the client falls back). </summary>
		static PM_FormationInfo ArenaFormation (PM_Avatar avatar)
		{
			PM_FormationInfo f = null;
			if (avatar.bFormationActive != null && avatar.bFormationActive.TryGetValue (eFormationGroup.Arena, out bool active) && active)
				avatar.formations?.TryGetValue (eFormationGroup.Arena, out f);
			if (f == null) avatar.formations?.TryGetValue (eFormationGroup.TownDefense, out f);
			return f ?? new PM_FormationInfo ();
		}

		/// <summary> An opponent as the list shows it: its identity, arena points, the points a win over it gives and its team. </summary>
		static PM_ArenaPlayer ArenaPlayer (Account a, int myPoint)
		{
			PM_Avatar v = a.avatar;
			PM_FormationInfo formation = ArenaFormation (v);
			var team = new HashSet<string> (formation.Values.SelectMany (ids => ids).Where (id => !string.IsNullOrEmpty (id)));
			return new PM_ArenaPlayer
			{
				uid = v.uid, name = v.name, race = v.race, level = v.level, thumbnailId = v.thumbnailId,
				guildId = v.guildId, guildMark = v.guildMark, guildName = v.guildName, guildJoinState = v.guildJoinState,
				formation = formation, heroHallIds = v.heroHallIds ?? new List<string> (), score = a.arenaPoint,
				rewardArenaPoint = RewardPoint (myPoint, a.arenaPoint),
				heroes = a.heroes.Where (h => team.Contains (h.uid)).Select (h => new PM_HeroMini { uid = h.uid, dataId = h.dataId, level = h.level }).ToArray (),
			};
		}

		/// <summary> A win is worth 20 points, 1 more for each 10 points the opponent has above the player (1 less below), 5 to 50. </summary>
		static int RewardPoint (int mine, int theirs) { return Math.Max (5, Math.Min (50, 20 + (theirs - mine) / 10)); }

		/// <summary>
		/// The three other players nearest in arena points (with a team), or on a refresh, for the tier's refresh price in gold,
		/// three drawn from the six nearest. No arena hall: ARENA_HALL_NOT_FOUND.
		/// </summary>
		ArenaOpponentListResponse ArenaOpponentList (Call call, ArenaOpponentListRequest request)
		{
			Account account = call.account;
			PM_Avatar avatar = account.avatar;
			if (!account.buildings.Any (b => b.dataId == "ArenaHall" && b.level > 0))
				return new ArenaOpponentListResponse { result = peArenaBattleResult.ARENA_HALL_NOT_FOUND };
			ArenaState arena = Arena (account);
			int price = ArenaTier (account.arenaPoint)?.refreshPrice ?? 0;
			StandInPlayers ();
			List<Account> others = mState.accounts.Where (a => a != account && a.avatar != null && ArenaFormation (a.avatar).Count > 0)
				.OrderBy (a => Math.Abs (a.arenaPoint - account.arenaPoint)).ToList ();
			if (request.refresh)
			{
				if (avatar.gold < price) return new ArenaOpponentListResponse { result = peArenaBattleResult.NOT_ENOUGH_COST };
				avatar.gold -= price;
				arena.offered = others.Take (6).OrderBy (a => sArenaRandom.Next ()).Take (3).Select (a => a.avatar.uid).ToList ();
			}
			else if (arena.offered.Count == 0 || arena.offered.Any (uid => !others.Any (a => a.avatar.uid == uid)))
				arena.offered = others.Take (3).Select (a => a.avatar.uid).ToList ();
			call.changed = true;
			return new ArenaOpponentListResponse
			{
				result = peArenaBattleResult.OK, gold = avatar.gold, arenaPoint = account.arenaPoint, refreshPrice = price, remainChallengeCount = arena.challenges,
				opponents = arena.offered.Select (uid => ArenaPlayer (others.First (a => a.avatar.uid == uid), account.arenaPoint)).ToList (),
			};
		}

		/// <summary> One more challenge today for 150 gems, up to 5 bought a day. </summary>
		ArenaChallengeBuyResponse ArenaChallengeBuy (Call call, ArenaChallengeBuyRequest request)
		{
			PM_Avatar avatar = call.account.avatar;
			ArenaState arena = Arena (call.account);
			// The client shows "can't buy" for any result but OK and NOT_ENOUGH_COST.
			if (arena.bought >= ArenaBuysPerDay) return new ArenaChallengeBuyResponse { result = peArenaBattleResult.OPPONENT_NOT_EXISTS, gem = avatar.gem };
			if (avatar.gem < ArenaChallengePrice) return new ArenaChallengeBuyResponse { result = peArenaBattleResult.NOT_ENOUGH_COST, gem = avatar.gem };
			avatar.gem -= ArenaChallengePrice;
			arena.bought++;
			arena.challenges++;
			call.changed = true;
			return new ArenaChallengeBuyResponse { result = peArenaBattleResult.OK, gem = avatar.gem };
		}

		/// <summary>
		/// The arena zone of a player: its arena hall and its hero halls, at their arena layout or at -1 where never laid out
		/// (the client then places them from the arena zone template). A player without an arena hall gets a level 1 one.
		/// </summary>
		static List<PM_Building> ArenaZone (Account a)
		{
			List<string> halls = a.avatar.heroHallIds ?? new List<string> ();
			PM_Building arenaHall = a.buildings.FirstOrDefault (b => b.dataId == "ArenaHall") ?? new PM_Building { uid = a.avatar.uid + "_ArenaHall", dataId = "ArenaHall", level = 1 };
			var zone = new List<PM_Building> ();
			foreach (PM_Building b in new[] { arenaHall }.Concat (halls.Select (id => a.buildings.FirstOrDefault (b => b.uid == id)).Where (b => b != null)).Take (6))
			{
				bool laid = a.arena.layout.TryGetValue (b.uid, out int[] xz);
				zone.Add (new PM_Building { uid = b.uid, dataId = b.dataId, level = Math.Max (1, b.level), armorLevel = b.armorLevel, x = laid ? xz[0] : -1, z = laid ? xz[1] : -1 });
			}
			return zone;
		}

		/// <summary>
		/// Prepares the battle against an offered opponent: a challenge is used. None left: NOT_ENOUGH_COST with the buys left;
		/// an opponent not offered (any more): CACHE_EXPIRED.
		/// </summary>
		ArenaBattlePrepareResponse ArenaBattlePrepare (Call call, ArenaBattlePrepareRequest request)
		{
			Account account = call.account;
			ArenaState arena = Arena (account);
			Account opponent = arena.offered.Contains (request.uid) ? mState.accounts.FirstOrDefault (a => a.avatar != null && a.avatar.uid == request.uid) : null;
			if (opponent == null) return new ArenaBattlePrepareResponse { result = peArenaBattleResult.CACHE_EXPIRED };
			if (arena.challenges <= 0)
				return new ArenaBattlePrepareResponse { result = peArenaBattleResult.NOT_ENOUGH_COST, remainChallengeBuyCount = ArenaBuysPerDay - arena.bought };
			arena.challenges--;
			arena.opponent = opponent.avatar.uid;
			arena.rewardPoint = RewardPoint (account.arenaPoint, opponent.arenaPoint);
			call.changed = true;
			return new ArenaBattlePrepareResponse
			{
				result = peArenaBattleResult.OK, playerInfo = ArenaPlayer (opponent, account.arenaPoint), buildings = new[] { ArenaZone (account), ArenaZone (opponent) },
				heroes = opponent.heroes, rewardPoint = arena.rewardPoint, remainChallengeBuyCount = ArenaBuysPerDay - arena.bought,
			};
		}

		/// <summary> The battle starts; the player's arena layout keeps the positions sent. </summary>
		ArenaBattleStartResponse ArenaBattleStart (Call call, ArenaBattleStartRequest request)
		{
			ArenaState arena = call.account.arena;
			if (arena.opponent == null) return new ArenaBattleStartResponse { result = peArenaBattleResult.OPPONENT_NOT_EXISTS };
			foreach (PM_BuildingMini b in request.updateBuildings ?? new List<PM_BuildingMini> ())
				if (call.account.buildings.Any (x => x.uid == b.uid) || b.uid == call.account.avatar.uid + "_ArenaHall") arena.layout[b.uid] = new[] { b.x, b.z };
			call.changed = true;
			return new ArenaBattleStartResponse { result = peArenaBattleResult.OK };
		}

		/// <summary> A win adds the battle's points; anything else takes half of them away (not below 0). </summary>
		ArenaBattleFinishResponse ArenaBattleFinish (Call call, ArenaBattleFinishRequest request)
		{
			Account account = call.account;
			ArenaState arena = account.arena;
			if (arena.opponent == null) return new ArenaBattleFinishResponse { result = peArenaBattleResult.OPPONENT_NOT_EXISTS, arenaPoint = account.arenaPoint };
			int before = account.arenaPoint;
			account.arenaPoint = request.battleResult == eBattleResult.Win ? before + arena.rewardPoint : Math.Max (0, before - arena.rewardPoint / 2);
			arena.opponent = null;
			call.changed = true;
			return new ArenaBattleFinishResponse { result = peArenaBattleResult.OK, arenaPoint = account.arenaPoint, rewardPoint = account.arenaPoint - before };
		}

		/// <summary> A tier's reward, once a season, when the arena points reach the tier. </summary>
		ArenaSeasonRewardResponse ArenaSeasonReward (Call call, ArenaSeasonRewardRequest request)
		{
			Account account = call.account;
			ArenaTierData[] tiers = ArenaTiers ();
			List<bool> taken = TierRewards (account);
			if (request.rewardIdx < 0 || request.rewardIdx >= tiers.Length || taken[request.rewardIdx] || account.arenaPoint < tiers[request.rewardIdx].point)
				throw new PacketHandleException (PacketErrorType.Message, "UI_CANT_RECEIVE");
			taken[request.rewardIdx] = true;
			var response = new ArenaSeasonRewardResponse { getItems = new List<PM_Item> (), getHeroes = new List<PM_Hero> (), getResources = new Dictionary<eResourceType, int> () };
			Give (account, tiers[request.rewardIdx].rewardItemId, tiers[request.rewardIdx].rewardQuantity, response.getResources, response.getItems, response.getHeroes);
			PM_Avatar v = account.avatar;
			response.gold = v.gold; response.gem = v.gem; response.scroll = v.scroll; response.candy = v.candy;
			call.changed = true;
			return response;
		}

		ItemData ItemOf (string id) { return (Read<ItemData[]> (Path.Combine ("item", "Item.json")) ?? new ItemData[0]).FirstOrDefault (i => i.id == id); }

		/// <summary> Gives an item of the item table: a resource to the avatar, a hero (its stringValue) at level 1, or an item to the inventory. </summary>
		void Give (Account account, string itemId, int quantity, Dictionary<eResourceType, int> resources, List<PM_Item> items, List<PM_Hero> heroes)
		{
			ItemData item = ItemOf (itemId);
			if (item == null) return;
			PM_Avatar v = account.avatar;
			if (item.type == ItemType.Resource && Enum.TryParse (item.stringValue, out eResourceType type))
			{
				int amount = item.intValue * quantity;
				Credit (v, type, amount);
				resources[type] = (resources.TryGetValue (type, out int n) ? n : 0) + amount;
			}
			else if (item.type == ItemType.Hero)
			{
				for (int i = 0; i < quantity; i++)
				{
					var hero = new PM_Hero
					{
						uid = mState.NewId ("h"), dataId = item.stringValue, level = 1, createTime = DateTime.UtcNow,
						minion = new PM_Minion { level = 1, skillLevel = 1 }, activeSkill = new PM_ActiveSkill { level = 1 },
						passiveSkills = new PM_PassiveSkill[0], aidHeroes = new PM_AidHero[0],
					};
					account.heroes.Add (hero);
					heroes.Add (hero);
				}
			}
			else
			{
				PM_Item stack = account.items.FirstOrDefault (i => i.dataId == itemId);
				if (stack == null) account.items.Add (stack = new PM_Item { uid = mState.NewId ("i"), dataId = itemId });
				stack.quantity += quantity;
				// The client adds the quantity sent to its stack of that uid.
				items.Add (new PM_Item { uid = stack.uid, dataId = itemId, quantity = quantity });
			}
		}

		// ---------------------------------------------------------------- tomb raid

		TombRaidData[] TombStages () { return Read<TombRaidData[]> (Path.Combine ("battle", "TombRaid.json")) ?? new TombRaidData[0]; }

		static int TombRuinsLevel (Account account) { return account.buildings.Where (b => b.dataId == "Ruins").Select (b => b.level).DefaultIfEmpty (0).Max (); }

		/// <summary> The account's tomb raid; on a new UTC day a settled raid gets its entries and shop renewals again. </summary>
		PM_TombRaid Tomb (Call call)
		{
			Account account = call.account;
			PM_TombRaid t = account.tombRaid;
			DateTime now = DateTime.UtcNow;
			if (t == null)
				account.tombRaid = t = new PM_TombRaid
				{
					difficulty = 1, isCalculate = true, heroIds = new string[0], heroHpRates = new float[0], enemyHpRates = new float[0],
					formations = new Dictionary<int, string[]> (), isStepRewards = new bool[0], shopItems = new int[0], shopIsPurchases = new bool[0], shopRenewalTime = now,
				};
			if (account.tombDay != now.Date)
			{
				account.tombDay = now.Date;
				if (t.isCalculate) t.enterCount = TombEntriesPerDay;
				t.shopRenewalCount = 0;
				call.changed = true;
			}
			return t;
		}

		/// <summary> Enters a difficulty the Ruins level opens with the chosen heroes (locked until the settlement); an entry is used. </summary>
		TombRaidEnterResponse TombRaidEnter (Call call, TombRaidEnterRequest request)
		{
			Account account = call.account;
			PM_TombRaid t = Tomb (call);
			string[] ids = (request.heroIds ?? new string[0]).Where (id => !string.IsNullOrEmpty (id)).Distinct ().ToArray ();
			TombRaidData[] stages = TombStages ();
			if (!t.isCalculate || t.enterCount <= 0 || request.difficulty < 1 || request.difficulty > Math.Min (stages.Length, TombRuinsLevel (account))
				|| ids.Length == 0 || ids.Length > 15 || ids.Any (id => !account.heroes.Any (h => h.uid == id)))
				return new TombRaidEnterResponse { result = false, tombRaid = t };
			int steps = stages[request.difficulty - 1].stepDefs.Length;
			t.enterCount--;
			t.difficulty = request.difficulty;
			t.isCalculate = false;
			t.clearStep = 0;
			t.rageCount = 0f;
			t.heroIds = ids;
			t.heroHpRates = ids.Select (id => 1f).ToArray ();
			t.enemyHpRates = WholeEnemy (stages[request.difficulty - 1].stepDefs, 0);
			t.formations = new Dictionary<int, string[]> ();
			t.isStepRewards = new bool[steps];
			foreach (string id in ids) if (!account.lockHeroIds.Contains (id)) account.lockHeroIds.Add (id);
			call.changed = true;
			return new TombRaidEnterResponse { result = true, tombRaid = t };
		}

		/// <summary> Keeps the formations; each hero in them must be on the raid's team. </summary>
		TombRaidFormationSetResponse TombRaidFormationSet (Call call, TombRaidFormationSetRequest request)
		{
			PM_TombRaid t = Tomb (call);
			if (t.isCalculate || request.formations == null || request.formations.Values.SelectMany (f => f ?? new string[0]).Any (id => !string.IsNullOrEmpty (id) && !t.heroIds.Contains (id)))
				return new TombRaidFormationSetResponse { result = false };
			t.formations = request.formations;
			call.changed = true;
			return new TombRaidFormationSetResponse { result = true };
		}

		/// <summary>
		/// A step fought: the team's HP and the rage carry on. A win clears the step and gives its relic (the next step's enemy starts
		/// whole); a loss keeps the enemy's HP for the next try.
		/// </summary>
		TombRaidBattleFinishResponse TombRaidBattleFinish (Call call, TombRaidBattleFinishRequest request)
		{
			PM_TombRaid t = Tomb (call);
			TombRaidData.StepDef[] steps = TombStages ().ElementAtOrDefault (t.difficulty - 1)?.stepDefs ?? new TombRaidData.StepDef[0];
			if (t.isCalculate || t.clearStep >= steps.Length) return new TombRaidBattleFinishResponse { result = false, relic = call.account.avatar.relic };
			string[] ids = request.heroIds ?? new string[0];
			for (int i = 0; i < ids.Length && request.heroHpRates != null && i < request.heroHpRates.Length; i++)
			{
				int index = Array.IndexOf (t.heroIds, ids[i]);
				if (index >= 0) t.heroHpRates[index] = Math.Max (0f, Math.Min (1f, request.heroHpRates[i]));
			}
			t.rageCount = Math.Max (0f, Math.Min (10f, request.rageCount));
			if (request.battleResult == eBattleResult.Win)
			{
				call.account.avatar.relic += steps[t.clearStep].rewardRelic;
				t.clearStep++;
				t.enemyHpRates = WholeEnemy (steps, t.clearStep);
			}
			else t.enemyHpRates = request.enemyHpRates ?? new float[0];
			call.changed = true;
			return new TombRaidBattleFinishResponse { result = true, relic = call.account.avatar.relic };
		}

		/// <summary> The HP rates of a step's enemy heroes at its start (the client reads one for each): all whole. </summary>
		static float[] WholeEnemy (TombRaidData.StepDef[] steps, int step)
		{
			return step < steps.Length ? steps[step].heroes.Select (h => 1f).ToArray () : new float[0];
		}

		/// <summary> A cleared step's box, once: the step's rewardBox item. </summary>
		TombRaidStepRewardResponse TombRaidStepReward (Call call, TombRaidStepRewardRequest request)
		{
			Account account = call.account;
			PM_TombRaid t = Tomb (call);
			PM_Avatar v = account.avatar;
			TombRaidData.StepDef[] steps = TombStages ().ElementAtOrDefault (t.difficulty - 1)?.stepDefs ?? new TombRaidData.StepDef[0];
			if (request.difficulty != t.difficulty || request.step < 0 || request.step >= t.clearStep || request.step >= t.isStepRewards.Length || t.isStepRewards[request.step])
				return new TombRaidStepRewardResponse { result = false, isStepRewards = t.isStepRewards, gold = v.gold, gem = v.gem, scroll = v.scroll, candy = v.candy };
			t.isStepRewards[request.step] = true;
			var chest = new PM_ChestContents { result = eUseItemResult.OK, resources = new Dictionary<eResourceType, int> (), errorHeroIds = new string[0] };
			var items = new List<PM_Item> ();
			var heroes = new List<PM_Hero> ();
			Give (account, steps[request.step].rewardBox, 1, chest.resources, items, heroes);
			chest.items = items.ToArray ();
			chest.heroes = heroes.ToArray ();
			call.changed = true;
			return new TombRaidStepRewardResponse
			{
				result = true, isStepRewards = t.isStepRewards, chestDataId = steps[request.step].rewardBox, chestContents = new[] { chest },
				gold = v.gold, gem = v.gem, scroll = v.scroll, candy = v.candy,
			};
		}

		/// <summary>
		/// Settles the raid: each hero of the team gains the exp of every cleared step (levels from the hero levelling table, up to
		/// the grade's maximum), the heroes are unlocked and the shop opens with a new draw.
		/// </summary>
		TombRaidCalculateResponse TombRaidCalculate (Call call, TombRaidCalculateRequest request)
		{
			Account account = call.account;
			PM_TombRaid t = Tomb (call);
			if (t.isCalculate) return new TombRaidCalculateResponse { result = false, heroes = new List<PM_Hero> () };
			TombRaidData.StepDef[] steps = TombStages ().ElementAtOrDefault (t.difficulty - 1)?.stepDefs ?? new TombRaidData.StepDef[0];
			int exp = steps.Take (t.clearStep).Sum (s => s.rewardExp);
			HeroLevelingData[] leveling = Read<HeroLevelingData[]> (Path.Combine ("character", "HeroLeveling.json")) ?? new HeroLevelingData[0];
			HeroData[] heroData = Read<HeroData[]> (Path.Combine ("character", "Hero.json")) ?? new HeroData[0];
			HeroLevelMaxData levelMax = Read<HeroLevelMaxData> (Path.Combine ("character", "HeroLevelMax.json"));
			var gained = new List<PM_Hero> ();
			foreach (string id in t.heroIds)
			{
				PM_Hero h = account.heroes.FirstOrDefault (x => x.uid == id);
				if (h == null) continue;
				eHeroGrade grade = heroData.FirstOrDefault (d => d.id == h.dataId)?.grade ?? default (eHeroGrade);
				int max = levelMax != null && levelMax.dictionary.TryGetValue (grade, out int m) ? Math.Min (200, m + 5 * h.medal) : 1;
				h.expTotal += exp;
				h.expNextLevel += exp;
				while (h.level < max && leveling.Length > 0)
				{
					int next = leveling[Math.Max (0, Math.Min (h.level - 1, leveling.Length - 1))].expNextLevel;
					if (h.expNextLevel < next) break;
					h.expNextLevel -= next;
					h.level++;
				}
				if (h.level >= max) h.expNextLevel = 0;
				gained.Add (h);
				account.lockHeroIds.Remove (id);
			}
			t.isCalculate = true;
			DrawTombShop (t, DateTime.UtcNow);
			call.changed = true;
			return new TombRaidCalculateResponse
			{
				result = true, heroes = gained, isCalculate = true, shopRenewalTime = t.shopRenewalTime, shopRenewalCount = t.shopRenewalCount,
				shopItems = t.shopItems, shopIsPurchases = t.shopIsPurchases,
			};
		}

		/// <summary> A new draw of the shop: one of each slot's goods, none bought yet. </summary>
		static void DrawTombShop (PM_TombRaid t, DateTime now)
		{
			t.shopItems = TombGoods.Select ((g, i) => (g.slot, i)).GroupBy (g => g.slot).OrderBy (g => g.Key)
				.Select (g => g.ElementAt (sArenaRandom.Next (g.Count ())).i).ToArray ();
			t.shopIsPurchases = new bool[t.shopItems.Length];
			t.shopRenewalTime = now;
		}

		/// <summary>
		/// The shop: drawn again when two hours have passed since the last draw, or on a renewal (paid in gems, a few a day).
		/// No renewal left or too few gems: result false.
		/// </summary>
		TombShopInfoResponse TombShopInfo (Call call, TombShopInfoRequest request)
		{
			PM_TombRaid t = Tomb (call);
			PM_Avatar v = call.account.avatar;
			DateTime now = DateTime.UtcNow;
			if (request.isRenewal)
			{
				if (t.shopRenewalCount >= TombShopRenewals || v.gem < TombShopRenewalPrice) return new TombShopInfoResponse { result = false, gem = v.gem };
				v.gem -= TombShopRenewalPrice;
				t.shopRenewalCount++;
				DrawTombShop (t, now);
				call.changed = true;
			}
			else if (t.shopItems == null || t.shopItems.Length == 0 || (now - t.shopRenewalTime).TotalSeconds >= TombShopRenewalSeconds)
			{
				DrawTombShop (t, now);
				call.changed = true;
			}
			return new TombShopInfoResponse { result = true, gem = v.gem, shopInfo = TombShop (t) };
		}

		static PM_SpecialShopInfo TombShop (PM_TombRaid t)
		{
			return new PM_SpecialShopInfo
			{
				shopRenewalTime = t.shopRenewalTime, renewalRemainCount = TombShopRenewals - t.shopRenewalCount, renewalPrice = TombShopRenewalPrice,
				items = t.shopItems.Select ((g, i) =>
				{
					PM_SpecialShopItem s = TombGoods[g].item;
					return new PM_SpecialShopItem { itemId = s.itemId, priceType = s.priceType, price = s.price, value = s.value, shopIsPurchase = t.shopIsPurchases[i] };
				}).ToList (),
			};
		}

		/// <summary> Buys one of the shop's goods with relic, once a draw: too little relic NOT_ENOUGH_COST, a hero with no free slot NOT_ENOUGH_HERO_SLOT. </summary>
		TombShopItemPurchaseResponse TombShopItemPurchase (Call call, TombShopItemPurchaseRequest request)
		{
			Account account = call.account;
			PM_TombRaid t = Tomb (call);
			PM_Avatar v = account.avatar;
			var response = new TombShopItemPurchaseResponse
			{
				result = peShopItemPurchaseResult.DATA_ERROR, gem = v.gem, relic = v.relic,
				getItems = new List<PM_Item> (), getHeroes = new List<PM_Hero> (), getResources = new Dictionary<eResourceType, int> (),
			};
			if (request.itemIndex < 0 || request.itemIndex >= t.shopItems.Length || t.shopIsPurchases[request.itemIndex]) return response;
			PM_SpecialShopItem good = TombGoods[t.shopItems[request.itemIndex]].item;
			if (v.relic < good.price)
			{
				response.result = peShopItemPurchaseResult.NOT_ENOUGH_COST;
				return response;
			}
			if (ItemOf (good.itemId)?.type == ItemType.Hero && account.heroes.Count + good.value > v.heroSlotNum)
			{
				response.result = peShopItemPurchaseResult.NOT_ENOUGH_HERO_SLOT;
				return response;
			}
			v.relic -= good.price;
			t.shopIsPurchases[request.itemIndex] = true;
			Give (account, good.itemId, good.value, response.getResources, response.getItems, response.getHeroes);
			response.result = peShopItemPurchaseResult.OK;
			response.gem = v.gem;
			response.relic = v.relic;
			call.changed = true;
			return response;
		}
	}
}
