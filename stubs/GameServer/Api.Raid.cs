// The game server stand-in's raids: the gold raid and the ranking raid against another player's town (or a town made from
// the race's preset when no other player can be raided), their finish with loot and trophies, the reports of both sides
// and the replays of the recorded actions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using TalvoVia;
using TalvoVia.C2S;

namespace GameServer
{
	/// <summary> A raid from its start to its finish: the battle as the attacker was given it, and once over, its time. </summary>
	public class Raid
	{
		public bool ranking;
		public int lootableGold;
		public int rewardTrophy;
		public int lossTrophy;
		public int rewardCandy;
		/// <summary> The defender's town and heroes, the attacker and its heroes, and after the finish the recorded actions. </summary>
		public RaidReplayResponse battle;
		/// <summary> When its war began (the attacker's first update), null before. </summary>
		public DateTime? warStart;
		/// <summary> When it finished (ISO), as its reports give it. </summary>
		public string raidTime;
	}

	public partial class Api
	{
		/// <summary> The gold a gold raid costs and the gems a new ranking opponent list costs, as the client checks them. </summary>
		const int GoldRaidCost = 100;
		const int OpponentRefreshCost = 10;
		/// <summary> Ranking raids a day, as the client shows the count left (of 99). </summary>
		const int RankingChallengesADay = 99;
		const int RankingOpponentCount = 5;
		/// <summary> The share of a defender's gold that a gold raid can take, in percent. </summary>
		const int LootablePercent = 20;
		/// <summary> The levels above or below the attacker's that a gold raid's opponent may have. </summary>
		const int RaidLevelRange = 2;
		/// <summary> Reports and replays kept a player. </summary>
		const int RaidsKept = 30;
		/// <summary> A raid's war time in seconds, as the client's battle counts it. </summary>
		const int RaidWarSeconds = 180;

		static readonly Random sRandom = new Random ();

		void RegisterRaid ()
		{
			On<RaidGoldBattleRequest, RaidGoldBattleResponse> (RaidGoldBattle);
			On<ShieldCancelRequest, ShieldCancelResponse> (ShieldCancel);
			On<RaidUpdateRequest, RaidUpdateResponse> ((c, r) =>
			{
				if (c.account.raid != null) c.account.raid.warStart ??= DateTime.UtcNow;
				c.changed = c.account.raid != null;
				return new RaidUpdateResponse ();
			});
			On<RaidFinishRequest, RaidFinishResponse> (RaidFinish);
			On<RaidRankingBattleOpponentListRequest, RaidRankingBattleOpponentListResponse> (RankingOpponentList);
			On<RaidRankingBattleOpponentRequest, RaidRankingBattleOpponentResponse> (RankingOpponent);
			On<RaidRankingBattleRequest, RaidRankingBattleResponse> (RankingBattle);
			On<RaidReportListRequest, RaidReportListResponse> (RaidReportList);
			On<RaidReplayRequest, RaidReplayResponse> (RaidReplay);
		}

		// ---------------------------------------------------------------- gold raid

		/// <summary>
		/// Pays the raid and finds a town to raid: another player of about the same level without a shield (another than the one
		/// just offered, when there is one), else a town made from a race's preset.
		/// </summary>
		RaidGoldBattleResponse RaidGoldBattle (Call call, RaidGoldBattleRequest request)
		{
			Account me = call.account;
			if (me.avatar.gold < GoldRaidCost)
				return new RaidGoldBattleResponse { result = peRaidBattleResult.NOT_ENOUGH_COST, gold = me.avatar.gold };

			string previous = me.raid?.battle.playerInfo.uid;
			DateTime now = DateTime.UtcNow;
			List<Account> players = mState.accounts.Where (a => a != me && a.avatar != null && Math.Abs (a.avatar.level - me.avatar.level) <= RaidLevelRange
				&& !(a.avatar.shield > 0 && a.avatar.shieldStartTime.AddSeconds (a.avatar.shield) > now)).ToList ();
			Account target = players.Where (a => a.avatar.uid != previous).OrderBy (a => sRandom.Next ()).FirstOrDefault () ?? players.FirstOrDefault ();
			RaidReplayResponse battle = target != null ? TownOf (target) : PresetTown (PresetRaces ().Where (r => previous == null || !previous.StartsWith (BotPrefix (r)))
				.OrderBy (r => sRandom.Next ()).First (), me.avatar.trophy);

			me.avatar.gold -= GoldRaidCost;
			var raid = new Raid { battle = battle, lootableGold = battle.storageGold * LootablePercent / 100 };
			Begin (me, raid);
			call.changed = true;
			return new RaidGoldBattleResponse
			{
				result = peRaidBattleResult.OK, playerInfo = battle.playerInfo, heroes = battle.heroes, buildings = battle.buildings,
				storageGold = battle.storageGold, lootableGold = raid.lootableGold, gold = me.avatar.gold,
			};
		}

		ShieldCancelResponse ShieldCancel (Call call, ShieldCancelRequest request)
		{
			call.account.avatar.shield = 0;
			call.account.avatar.shieldStartTime = DateTime.UtcNow;
			call.changed = true;
			return new ShieldCancelResponse { result = true };
		}

		// ---------------------------------------------------------------- ranking raid

		/// <summary> The opponents last offered, or (on a paid refresh, or the first time) new ones of about the player's trophies. </summary>
		RaidRankingBattleOpponentListResponse RankingOpponentList (Call call, RaidRankingBattleOpponentListRequest request)
		{
			Account me = call.account;
			if (request.refresh)
			{
				if (me.avatar.gem < OpponentRefreshCost)
					return new RaidRankingBattleOpponentListResponse { result = peRaidBattleResult.NOT_ENOUGH_COST, gem = me.avatar.gem };
				me.avatar.gem -= OpponentRefreshCost;
			}
			if (request.refresh || me.rankingOpponents.Count == 0)
			{
				int trophy = me.avatar.trophy;
				me.rankingOpponents = mState.accounts.Where (a => a != me && a.avatar != null)
					.OrderBy (a => Math.Abs (a.avatar.trophy - trophy)).Take (RankingOpponentCount * 2).OrderBy (a => sRandom.Next ())
					.Take (RankingOpponentCount).Select (a => TownOf (a).playerInfo).ToList ();
				while (me.rankingOpponents.Count < RankingOpponentCount)
				{
					eRaceType[] races = PresetRaces ();
					me.rankingOpponents.Add (PresetTown (races[sRandom.Next (races.Length)], Math.Max (0, trophy + sRandom.Next (-30, 31))).playerInfo);
				}
				me.rankingOpponents = me.rankingOpponents.OrderByDescending (o => o.trophy).ToList ();
				call.changed = true;
			}
			return new RaidRankingBattleOpponentListResponse
			{
				result = peRaidBattleResult.OK, gem = me.avatar.gem, myRank = Rank (me.avatar.trophy, me), opponents = me.rankingOpponents.ToArray (),
			};
		}

		/// <summary> An offered opponent's rank, heroes and stakes. </summary>
		RaidRankingBattleOpponentResponse RankingOpponent (Call call, RaidRankingBattleOpponentRequest request)
		{
			Account me = call.account;
			PM_RaidPlayer opponent = me.rankingOpponents.FirstOrDefault (o => o.uid == request.uid);
			if (opponent == null)
				throw new PacketHandleException (PacketErrorType.Message, "UI_RAID_CACHE_EXPIRED");
			RaidReplayResponse town = OpponentTown (opponent);
			Raid stakes = Stakes (me.avatar, opponent);
			return new RaidRankingBattleOpponentResponse
			{
				rank = Rank (opponent.trophy, null), heroes = town.heroes.Select (Mini).ToArray (), rewardTrophy = stakes.rewardTrophy,
				rewardCandy = stakes.rewardCandy, remainChallengeCount = ChallengesLeft (me),
			};
		}

		/// <summary> Starts a ranking raid on an offered opponent, while the day's challenges last. </summary>
		RaidRankingBattleResponse RankingBattle (Call call, RaidRankingBattleRequest request)
		{
			Account me = call.account;
			PM_RaidPlayer opponent = me.rankingOpponents.FirstOrDefault (o => o.uid == request.uid);
			if (opponent == null)
				return new RaidRankingBattleResponse { result = peRaidBattleResult.CACHE_EXPIRED };
			if (ChallengesLeft (me) <= 0)
				return new RaidRankingBattleResponse { result = peRaidBattleResult.NOT_ENOUGH_COST };

			RaidReplayResponse battle = OpponentTown (opponent);
			Raid raid = Stakes (me.avatar, opponent);
			raid.ranking = true;
			raid.battle = battle;
			Begin (me, raid);
			me.rankingChallenges++;
			call.changed = true;
			return new RaidRankingBattleResponse
			{
				result = peRaidBattleResult.OK, playerInfo = battle.playerInfo, heroes = battle.heroes, buildings = battle.buildings,
				storageGold = battle.storageGold, rewardTrophy = raid.rewardTrophy, lossTrophy = raid.lossTrophy, rewardCandy = raid.rewardCandy,
			};
		}

		/// <summary> Trophies won or lost against that opponent (more against a stronger one) and the candy won. </summary>
		static Raid Stakes (PM_Avatar me, PM_RaidPlayer opponent)
		{
			int difference = (opponent.trophy - me.trophy) / 10;
			return new Raid
			{
				rewardTrophy = Math.Clamp (30 + difference, 5, 60), lossTrophy = Math.Clamp (20 - difference, 5, 40),
				rewardCandy = 10 * Math.Max (1, opponent.level),
			};
		}

		int ChallengesLeft (Account me)
		{
			if (me.rankingDay != DateTime.UtcNow.Date)
			{
				me.rankingDay = DateTime.UtcNow.Date;
				me.rankingChallenges = 0;
			}
			return Math.Max (0, RankingChallengesADay - me.rankingChallenges);
		}

		/// <summary> The zero-based rank of that trophy count among the players (the player itself left out). </summary>
		int Rank (int trophy, Account me)
		{
			return mState.accounts.Count (a => a != me && a.avatar != null && a.avatar.trophy > trophy);
		}

		// ---------------------------------------------------------------- finish, reports and replays

		/// <summary>
		/// The raid starts: the attacker and the heroes of the formation it fights with (as the client takes it: the battle
		/// formation when it is active, else the town defence) are kept with it for the replay.
		/// </summary>
		void Begin (Account me, Raid raid)
		{
			PM_Avatar avatar = me.avatar;
			eFormationGroup group = avatar.bFormationActive != null && avatar.bFormationActive.TryGetValue (eFormationGroup.CampaignAndPlayerBattle, out bool active) && active
				? eFormationGroup.CampaignAndPlayerBattle : eFormationGroup.TownDefense;
			PM_FormationInfo formation = avatar.formations != null && avatar.formations.TryGetValue (group, out PM_FormationInfo f) && f != null ? f : new PM_FormationInfo ();
			var uids = new HashSet<string> (formation.Values.Where (v => v != null).SelectMany (v => v));
			raid.battle.attacker = RaidPlayer (avatar, formation);
			raid.battle.attackerHeroes = Clone (me.heroes.Where (h => uids.Contains (h.uid)).ToList ());
			me.raid = raid;
		}

		/// <summary>
		/// Ends the raid being fought. A won or lost raid moves gold (a gold raid: the share of the lootable gold whose gold
		/// buildings fell) or trophies and candy (a ranking raid), and is reported to both players with its recorded actions.
		/// </summary>
		RaidFinishResponse RaidFinish (Call call, RaidFinishRequest request)
		{
			Account me = call.account;
			Raid raid = me.raid;
			if (raid == null)
				throw new PacketHandleException (PacketErrorType.Message, "UI_RAID_NOT_FOUND");
			me.raid = null;
			call.changed = true;

			var response = new RaidFinishResponse ();
			if (request.result == eBattleResult.Win || request.result == eBattleResult.Lose)
			{
				bool win = request.result == eBattleResult.Win;
				Account defender = mState.accounts.FirstOrDefault (a => a.avatar != null && a.avatar.uid == raid.battle.playerInfo.uid);
				var report = new PM_RaidReport { result = request.result, star = request.star, destroyRate = request.destroyRate };
				if (raid.ranking)
				{
					int trophy = win ? raid.rewardTrophy : Math.Min (raid.lossTrophy, me.avatar.trophy);
					me.avatar.trophy += win ? trophy : -trophy;
					if (defender != null) defender.avatar.trophy = Math.Max (0, defender.avatar.trophy + (win ? -trophy : trophy));
					response.rewardTrophy = trophy;
					response.rewardCandy = win ? raid.rewardCandy : 0;
					me.avatar.candy += response.rewardCandy;
					report.lootTrophy = trophy;
					report.lootCandy = response.rewardCandy;
				}
				else
				{
					int loot = LootedGold (raid, request);
					if (defender != null)
					{
						loot = Math.Min (loot, defender.avatar.gold);
						defender.avatar.gold -= loot;
					}
					me.avatar.gold += loot;
					response.lootGold = loot;
					report.lootGold = loot;
				}

				raid.raidTime = DateTime.UtcNow.ToString ("o");
				raid.battle.replayData = request.replayData;
				raid.battle.attacker.magics = request.magics;
				raid.battle.attacker.trophy = me.avatar.trophy;
				report.raidTime = raid.raidTime;
				report.attackerHeroes = raid.battle.attackerHeroes.Select (Mini).ToList ();
				report.attackerFormation = raid.battle.attacker.formation;

				PM_RaidReport attack = Clone (report);
				attack.player = raid.battle.playerInfo;
				Keep (me.attackReports, attack);
				Keep (me.raids, raid);
				if (defender != null)
				{
					PM_RaidReport defence = Clone (report);
					defence.player = raid.battle.attacker;
					Keep (defender.raidReports, defence);
				}
			}
			response.gold = me.avatar.gold;
			response.candy = me.avatar.candy;
			response.scroll = me.avatar.scroll;
			response.gem = me.avatar.gem;
			response.trophy = me.avatar.trophy;
			return response;
		}

		/// <summary> The lootable gold times the share of the gold buildings' hit points lost (as the client counts it in battle). </summary>
		int LootedGold (Raid raid, RaidFinishRequest request)
		{
			BuildingData[] data = Read<BuildingData[]> (Path.Combine ("building", "Building.json")) ?? new BuildingData[0];
			long total = raid.battle.buildings.Where (b => b.dataId == "MakeGold" || b.dataId == "SaveGold").Sum (b =>
				(long)(data.FirstOrDefault (d => d.id == b.dataId)?.levelDefs.FirstOrDefault (l => l.level == b.level)?.hp ?? 0));
			if (total <= 0) return 0;
			long left = Math.Max (0, request.reaminGoldStroageHpTotal) + (request.goldMineHps ?? new Dictionary<string, int> ()).Values.Sum (hp => (long)Math.Max (0, hp));
			return (int)(raid.lootableGold * (1.0 - Math.Min (left, total) / (double)total));
		}

		/// <summary> Reports newest first, ten a page after the report whose time is lastKey; lastKey "{}" when no more follow. </summary>
		RaidReportListResponse RaidReportList (Call call, RaidReportListRequest request)
		{
			Account me = call.account;
			IEnumerable<PM_RaidReport> reports;
			switch (request.category)
			{
			case eMailCategory.AttackReport: reports = me.attackReports; break;
			case eMailCategory.DefenseRaidGoldReport: reports = me.raidReports.Where (r => !r.lootTrophy.HasValue); break;
			case eMailCategory.DefenseRaidRankingReport: reports = me.raidReports.Where (r => r.lootTrophy.HasValue); break;
			default: reports = new PM_RaidReport[0]; break;
			}
			List<PM_RaidReport> newest = reports.Reverse ().ToList ();
			int start = string.IsNullOrEmpty (request.lastKey) ? 0 : newest.FindIndex (r => r.raidTime == request.lastKey) + 1;
			List<PM_RaidReport> page = newest.Skip (start).Take (10).ToList ();
			return new RaidReportListResponse { reports = page, lastKey = start + page.Count < newest.Count ? page.Last ().raidTime : "{}" };
		}

		/// <summary> The raid made by that attacker at that time, as it was fought, with its recorded actions. </summary>
		RaidReplayResponse RaidReplay (Call call, RaidReplayRequest request)
		{
			Account attacker = mState.accounts.FirstOrDefault (a => a.avatar != null && a.avatar.uid == request.uid);
			Raid raid = attacker?.raids.FirstOrDefault (r => r.raidTime == request.raidTime);
			if (raid == null)
				return new RaidReplayResponse { result = peRaidReplayResult.RAID_NOT_FOUND };
			if (raid.battle.replayData == null)
				return new RaidReplayResponse { result = peRaidReplayResult.REPLAY_UNAVAILABLE };
			RaidReplayResponse replay = Clone (raid.battle);
			replay.result = peRaidReplayResult.OK;
			return replay;
		}

		static void Keep<T> (List<T> list, T item)
		{
			list.Add (item);
			if (list.Count > RaidsKept) list.RemoveRange (0, list.Count - RaidsKept);
		}

		// ---------------------------------------------------------------- towns

		/// <summary> A player's town as it is now, defended by its town defence formation; its gold is the stored gold. </summary>
		RaidReplayResponse TownOf (Account account)
		{
			PM_Avatar avatar = account.avatar;
			PM_FormationInfo defence = avatar.formations != null && avatar.formations.TryGetValue (eFormationGroup.TownDefense, out PM_FormationInfo f) && f != null
				? f : new PM_FormationInfo ();
			return new RaidReplayResponse
			{
				playerInfo = RaidPlayer (avatar, defence), heroes = Clone (account.heroes), buildings = Clone (account.buildings), storageGold = avatar.gold,
			};
		}

		/// <summary> The town of an offered ranking opponent: the player's own, or the preset town it was made from. </summary>
		RaidReplayResponse OpponentTown (PM_RaidPlayer opponent)
		{
			Account account = mState.accounts.FirstOrDefault (a => a.avatar != null && a.avatar.uid == opponent.uid);
			if (account != null) return TownOf (account);
			RaidReplayResponse town = PresetTown (opponent.race, opponent.trophy, opponent.uid);
			town.playerInfo = Clone (opponent);
			return town;
		}

		static string BotPrefix (eRaceType race) { return "bot-" + race + "-"; }

		eRaceType[] PresetRaces ()
		{
			return new[] { eRaceType.Lucia, eRaceType.Union, eRaceType.Abyss }.Where (r => File.Exists (Path.Combine (mDataDir, "preset", "Town_" + r + ".json"))).ToArray ();
		}

		/// <summary>
		/// A town made from the race's starting preset (data/preset/Town_RACE): its buildings, its heroes (from the hero presets)
		/// each in a hero hall, and full gold storage. The same uid makes the same town.
		/// </summary>
		RaidReplayResponse PresetTown (eRaceType race, int trophy, string uid = null)
		{
			TownPresetData preset = Read<TownPresetData> (Path.Combine ("preset", "Town_" + race + ".json"));
			HeroPresetData[] heroPresets = Read<HeroPresetData[]> (Path.Combine ("character", "HeroPreset.json")) ?? new HeroPresetData[0];
			BuildingData[] buildingData = Read<BuildingData[]> (Path.Combine ("building", "Building.json")) ?? new BuildingData[0];
			uid = uid ?? BotPrefix (race) + mState.NewId ("");
			DateTime now = DateTime.UtcNow;

			var buildings = preset.buildings.Select ((b, i) => new PM_Building
			{
				uid = uid + "-b" + i, dataId = b.id, level = b.level, armorLevel = b.armorLevel, x = b.x, z = b.z, updateTime = now,
			}).ToList ();
			var heroes = preset.heros.Select ((h, i) =>
			{
				HeroPresetData p = heroPresets.FirstOrDefault (x => x.heroId == h.id && x.level == h.level);
				PM_Hero hero = NewHero (h.id, h.level);
				hero.uid = uid + "-h" + i;
				hero.medal = p?.medal ?? 0;
				hero.minion = new PM_Minion { level = p?.minionLevel ?? 1, count = p?.minionCount ?? 0, skillLevel = 1 };
				return hero;
			}).ToList ();
			List<string> halls = buildings.Where (b => b.dataId == "HeroHall").Select (b => b.uid).ToList ();
			var defence = new PM_FormationInfo ();
			for (int i = 0; i < Math.Min (halls.Count, heroes.Count); i++)
				defence[i] = new[] { heroes[i].uid };
			int gold = buildings.Sum (b =>
			{
				BuildingData d = buildingData.FirstOrDefault (x => x.id == b.dataId);
				return d != null && d.storageType == eResourceType.Gold ? d.levelDefs.FirstOrDefault (l => l.level == b.level)?.storageCapacity ?? 0 : 0;
			});
			return new RaidReplayResponse
			{
				playerInfo = new PM_RaidPlayer
				{
					uid = uid, name = race + " raiders", race = race, level = 1, trophy = trophy, formation = defence, heroHallIds = halls,
					magics = new List<PM_Magic> (),
				},
				heroes = heroes, buildings = buildings, storageGold = gold,
			};
		}

		static PM_RaidPlayer RaidPlayer (PM_Avatar avatar, PM_FormationInfo formation)
		{
			return new PM_RaidPlayer
			{
				uid = avatar.uid, name = avatar.name, race = avatar.race, level = avatar.level, guildId = avatar.guildId, guildMark = avatar.guildMark,
				guildName = avatar.guildName, guildJoinState = avatar.guildJoinState, thumbnailId = avatar.thumbnailId, trophy = avatar.trophy,
				formation = Clone (formation), heroHallIds = avatar.heroHallIds == null ? new List<string> () : new List<string> (avatar.heroHallIds),
				magics = Clone (avatar.magics ?? new List<PM_Magic> ()),
			};
		}

		static PM_HeroMini Mini (PM_HeroMini hero) { return new PM_HeroMini { uid = hero.uid, dataId = hero.dataId, level = hero.level }; }

		/// <summary> A deep copy, so a kept battle or report doesn't change with the player's later state. </summary>
		static T Clone<T> (T value)
		{
			return JsonConvert.DeserializeObject<T> (JsonConvert.SerializeObject (value, PacketUtil.json_ops), PacketUtil.json_ops);
		}
	}
}
