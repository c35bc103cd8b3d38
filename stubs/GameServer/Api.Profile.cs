// The game server stand-in's profile part: nickname, thumbnail, quests, rankings, visits to another town, the stand-in
// players made from the data, and the admin requests of the option popups.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using TalvoVia;
using TalvoVia.C2A;
using TalvoVia.C2S;

namespace GameServer
{
	partial class Api
	{
		/// <summary> The nickname rules sent to the client, which the server applies too. </summary>
		static readonly PM_NicknameConfig sNickname = new PM_NicknameConfig
		{
			lengthMin = 2, lengthMax = 12, regexSpecial = @"[^\p{L}\p{Nd}]", regex = @"^[\p{L}\p{Nd}]{2,12}$",
		};

		/// <summary> The task that counts for a quest group: the request that does it, when it succeeded in the way the quest asks. </summary>
		static readonly Dictionary<string, Func<string, string, bool>> sQuestTasks = new Dictionary<string, Func<string, string, bool>>
		{
			{ "QUEST_DAILY_CAMPAIGN", (name, data) => name == typeof (CampaignFinishRequest).FullName
				&& JsonConvert.DeserializeObject<CampaignFinishRequest> (data, PacketUtil.json_ops).result == eBattleResult.Win },
			{ "QUEST_DAILY_COLLECT", (name, data) => name == typeof (BuildingProductCollectRequest).FullName
				&& JsonConvert.DeserializeObject<BuildingProductCollectRequest> (data, PacketUtil.json_ops).productType == eResourceType.Gold },
		};

		void RegisterProfile ()
		{
			On<NicknameOptionRequest, NicknameOptionResponse> ((c, r) => new NicknameOptionResponse { config = sNickname, priceType = eResourceType.Gem, price = 0 });
			On<NicknameSetRequest, NicknameSetResponse> (NicknameSet);
			On<ProfileThumbnailRequest, ProfileThumbnailResponse> (ProfileThumbnail);
			On<QuestListRequest, QuestListResponse> ((c, r) => new QuestListResponse { questList = Quests (c) });
			On<QuestRewardRequest, QuestRewardResponse> (QuestReward);
			On<RankingListRequest, RankingListResponse> (RankingList);
			On<RankingDetailRequest, RankingDetailResponse> (RankingDetail);
			On<OtherTownRequest, OtherTownResponse> (OtherTown);
			On<SetBuildingLevelRequet, SetBuildingLevelResponse> (SetBuildingLevel);
			On<DevWallLineUpgradeRequest, DevWallLineUpgradeResponse> (DevWallLineUpgrade);
			On<AccountOverwriteRequest, AccountOverwriteResponse> (AccountOverwrite);
			On<PlayerResetRequest, PlayerResetResponse> (PlayerReset);
			On<HeroGetRequest, HeroGetResponse> (HeroGet);
		}

		// ---------------------------------------------------------------- profile

		/// <summary> The name must keep the rules and be no other player's (letter case aside); a change costs nothing. </summary>
		NicknameSetResponse NicknameSet (Call call, NicknameSetRequest request)
		{
			string name = request.nickname ?? string.Empty;
			peNicknameSetResult result = Regex.IsMatch (name, sNickname.regexSpecial) ? peNicknameSetResult.InvalidChar
				: !Regex.IsMatch (name, sNickname.regex) ? peNicknameSetResult.InvalidForm
				: mState.accounts.Any (a => a != call.account && a.avatar != null && string.Equals (a.avatar.name, name, StringComparison.OrdinalIgnoreCase)) ? peNicknameSetResult.Duplicated
				: peNicknameSetResult.Success;
			if (result == peNicknameSetResult.Success)
			{
				call.account.avatar.name = name;
				call.changed = true;
			}
			return new NicknameSetResponse { result = result };
		}

		/// <summary> The thumbnail is the dataId of one of the player's own heroes. </summary>
		ProfileThumbnailResponse ProfileThumbnail (Call call, ProfileThumbnailRequest request)
		{
			PM_Hero hero = request.ThumbnailHero == null ? null : call.account.heroes.FirstOrDefault (h => h.uid == request.ThumbnailHero.uid);
			if (hero == null) return new ProfileThumbnailResponse { result = false };
			call.account.avatar.thumbnailId = hero.dataId;
			call.changed = true;
			return new ProfileThumbnailResponse { result = true };
		}

		// ---------------------------------------------------------------- quests

		/// <summary>
		/// The player's quests, one a group of the quest table at its current step; the daily ones start again each UTC day.
		/// Counted tasks keep their count; the achievements read the town (the main hall's level, the number of walls).
		/// </summary>
		List<PM_Quest> Quests (Call call)
		{
			Account account = call.account;
			QuestGroupData[] groups = Read<QuestGroupData[]> (Path.Combine ("quest", "Quest.json")) ?? new QuestGroupData[0];
			bool newDay = account.questDay != DateTime.UtcNow.Date;
			foreach (QuestGroupData g in groups)
			{
				PM_Quest q = account.quests.FirstOrDefault (x => x.questGroupID == g.strQuestGroupID);
				if (q == null || (newDay && g.eQuestType == eQuestTypeCategory.Daily))
				{
					account.quests.Remove (q);
					account.quests.Add (q = new PM_Quest { questGroupID = g.strQuestGroupID, questType = (int)g.eQuestType, step = g.kQuestArr[0].iStep });
				}
				QuestGroupData.Quest step = g.kQuestArr.FirstOrDefault (s => s.iStep == q.step) ?? g.kQuestArr[0];
				q.iRequire = step.iRequire;
				if (g.strQuestGroupID == "QUEST_MAINHALL_LEVEL") q.iAcquire = account.buildings.Where (b => b.dataId == "MainHall").Select (b => b.level).DefaultIfEmpty ().Max ();
				if (g.strQuestGroupID == "QUEST_BUILD_WALL") q.iAcquire = account.buildings.Count (b => b.dataId == "Wall" && b.level > 0);
				q.iAcquire = Math.Min (q.iAcquire, q.iRequire);
			}
			account.questDay = DateTime.UtcNow.Date;
			call.changed = true;
			return account.quests;
		}

		/// <summary> Counts a request that did a quest's task (called by Handle after each answered request). </summary>
		void CountQuestTask (Call call, string name, string data)
		{
			if (call.account?.avatar == null || !sQuestTasks.Any (t => t.Value (name, data ?? "{}"))) return;
			foreach (PM_Quest q in Quests (call))
				if (sQuestTasks.TryGetValue (q.questGroupID, out var task) && task (name, data ?? "{}") && !q.bReceives)
					q.iAcquire = Math.Min (q.iAcquire + 1, q.iRequire);
		}

		/// <summary> The reward of a done step, once: its resources go to the avatar; a group with a next step moves on to it. </summary>
		QuestRewardResponse QuestReward (Call call, QuestRewardRequest request)
		{
			PM_Quest q = Quests (call).FirstOrDefault (x => x.questGroupID == request.questGroupID && x.step == request.step);
			QuestGroupData group = (Read<QuestGroupData[]> (Path.Combine ("quest", "Quest.json")) ?? new QuestGroupData[0]).FirstOrDefault (g => g.strQuestGroupID == request.questGroupID);
			QuestGroupData.Quest step = group?.kQuestArr.FirstOrDefault (s => s.iStep == request.step);
			if (q == null || step == null || q.bReceives || q.iAcquire < q.iRequire)
				return new QuestRewardResponse { result = false, getResources = new Dictionary<eResourceType, int> () };

			ItemData[] items = Read<ItemData[]> (Path.Combine ("item", "Item.json")) ?? new ItemData[0];
			var gained = new Dictionary<eResourceType, int> ();
			foreach (QuestGroupData.Quest.Reward reward in step.kRewardArr ?? new QuestGroupData.Quest.Reward[0])
			{
				ItemData item = items.FirstOrDefault (i => i.id == reward.strItemID);
				if (item == null || item.type != ItemType.Resource || !Enum.TryParse (item.stringValue, out eResourceType type)) continue;
				Credit (call.account.avatar, type, reward.iRewardAmount);
				gained[type] = (gained.TryGetValue (type, out int n) ? n : 0) + reward.iRewardAmount;
			}
			if (step.iNextStep != 0 && group.kQuestArr.Any (s => s.iStep == step.iNextStep))
			{
				q.step = step.iNextStep;
				q.iAcquire = 0;
				Quests (call);
			}
			else q.bReceives = true;
			call.changed = true;
			return new QuestRewardResponse { result = true, getResources = gained };
		}

		// ---------------------------------------------------------------- rankings and visits

		/// <summary> A player's ranking score: trophies for the raid ranking, arena points for the arena. </summary>
		static int Score (Account a, eRankingCategory category) { return category == eRankingCategory.Arena ? a.arenaPoint : a.avatar.trophy; }

		/// <summary> Every player the server knows (stand-ins included), best score first, with the asking player's own row. </summary>
		RankingListResponse RankingList (Call call, RankingListRequest request)
		{
			StandInPlayers ();
			List<Account> ranked = mState.accounts.Where (a => a.avatar != null).OrderByDescending (a => Score (a, request.category)).ThenBy (a => a.avatar.uid).ToList ();
			List<PM_RankingPlayer> players = ranked.Take (100).Select (a => Fill (new PM_RankingPlayer { score = Score (a, request.category) }, a)).ToList ();
			int score = Score (call.account, request.category);
			// The season runs to the next Monday, 00:00 UTC.
			DateTime today = DateTime.UtcNow.Date;
			int days = ((int)DayOfWeek.Monday - (int)today.DayOfWeek + 7) % 7;
			return new RankingListResponse
			{
				players = players, timeOffset = TimeSpan.Zero, seasonEndDate = today.AddDays (days == 0 ? 7 : days),
				// Ranked as the client ranks the list: by the number of better scores.
				avatar = new PM_RankingPlayer { rank = ranked.Count (a => Score (a, request.category) > score), score = score },
			};
		}

		/// <summary> A ranked player with the heroes of its defence (the arena's team in the arena ranking). </summary>
		RankingDetailResponse RankingDetail (Call call, RankingDetailRequest request)
		{
			Account a = mState.accounts.FirstOrDefault (x => x.avatar != null && x.avatar.uid == request.uid);
			if (a == null) return new RankingDetailResponse ();
			var player = Fill (new PM_ArenaPlayer { score = Score (a, request.category) }, a);
			if (request.category == eRankingCategory.Arena && a.avatar.formations != null && a.avatar.formations.TryGetValue (eFormationGroup.Arena, out PM_FormationInfo arena))
				player.formation = arena;
			player.heroes = a.heroes.Select (h => new PM_HeroMini { uid = h.uid, dataId = h.dataId, level = h.level }).ToArray ();
			return new RankingDetailResponse { player = player };
		}

		/// <summary> Another player's town, by uid or nickname, to look at. </summary>
		OtherTownResponse OtherTown (Call call, OtherTownRequest request)
		{
			StandInPlayers ();
			Account a = mState.accounts.FirstOrDefault (x => x.avatar != null && (!string.IsNullOrEmpty (request.uid) ? x.avatar.uid == request.uid
				: string.Equals (x.avatar.name, request.nickname, StringComparison.OrdinalIgnoreCase)));
			if (a == null) return new OtherTownResponse { result = peOtherTownResult.OPPONENT_NOT_EXISTS };
			PM_RaidPlayer player = Fill (new PM_RaidPlayer { trophy = a.avatar.trophy, magics = a.avatar.magics }, a);
			return new OtherTownResponse
			{
				result = peOtherTownResult.OK, player = player, buildings = a.buildings, heroes = a.heroes, formation = player.formation, hallIds = player.heroHallIds,
			};
		}

		/// <summary> A town player's shown fields, from an account: its identity and its town's defence. </summary>
		static T Fill<T> (T p, Account a) where T : PM_TownPlayer
		{
			PM_Avatar v = a.avatar;
			p.uid = v.uid; p.name = v.name; p.race = v.race; p.level = v.level; p.thumbnailId = v.thumbnailId;
			p.guildId = v.guildId; p.guildMark = v.guildMark; p.guildName = v.guildName; p.guildJoinState = v.guildJoinState;
			p.formation = v.formations != null && v.formations.TryGetValue (eFormationGroup.TownDefense, out PM_FormationInfo f) ? f : new PM_FormationInfo ();
			p.heroHallIds = v.heroHallIds ?? new List<string> ();
			return p;
		}

		/// <summary>
		/// The stand-in players, so that a single device has others to rank and visit: the bots of the Game of Throne table,
		/// each with its name (from the bot name texts), race, level, its preset town and heroes. Made once, kept in the state.
		/// </summary>
		public void StandInPlayers ()
		{
			Dictionary<string, string> names = Read<Dictionary<string, string>> (Path.Combine ("localize", "english", "BotName.json")) ?? new Dictionary<string, string> ();
			foreach (GameOfThroneData bot in Read<GameOfThroneData[]> (Path.Combine ("battle", "GameOfThrone.json")) ?? new GameOfThroneData[0])
			{
				if (mState.ByIdentity ("standin:" + bot.id) != null) continue;
				TownPresetData preset = Read<TownPresetData> (Path.Combine ("preset", bot.assetName + ".json"));
				var account = new Account { identityId = "standin:" + bot.id };
				MakeTown (account, preset?.buildings.Select (b => (b.id, b.level, b.armorLevel, b.x, b.z)) ?? new (string, int, int, int, int)[0],
					(bot.heroes ?? new string[0]).Select (id => Read<HeroPresetData[]> (Path.Combine ("character", "HeroPreset.json"))?.FirstOrDefault (p => p.id == id)).Where (p => p != null)
					.Select (p => (p.heroId, p.level, p.medal, p.minionLevel, 1, 1, p.minionCount)));
				account.avatar = new PM_Avatar
				{
					uid = mState.NewId ("p"), name = names.TryGetValue (bot.name, out string n) ? n : bot.name, race = bot.race, level = bot.level, heroSlotNum = 10,
					formations = new Dictionary<eFormationGroup, PM_FormationInfo> { { eFormationGroup.TownDefense, Defence (account) } },
					bFormationActive = new Dictionary<eFormationGroup, bool> { { eFormationGroup.TownDefense, true } },
					heroHallIds = account.buildings.Where (b => b.dataId == "HeroHall").Select (b => b.uid).ToList (), magics = new List<PM_Magic> (),
				};
				mState.accounts.Add (account);
				mState.Save ();
			}
		}

		/// <summary> Gives an account new buildings and heroes (dataId, level, medal, minion level, minion and active skill levels, minion count). </summary>
		void MakeTown (Account account, IEnumerable<(string id, int level, int armor, int x, int z)> buildings, IEnumerable<(string id, int level, int medal, int minion, int minionSkill, int activeSkill, int minionCount)> heroes)
		{
			DateTime now = DateTime.UtcNow;
			account.buildings = buildings.Select (b => new PM_Building { uid = mState.NewId ("b"), dataId = b.id, level = b.level, armorLevel = b.armor, x = b.x, z = b.z, updateTime = now }).ToList ();
			account.heroes = heroes.Select (h => new PM_Hero
			{
				uid = mState.NewId ("h"), dataId = h.id, level = h.level, medal = h.medal, createTime = now,
				minion = new PM_Minion { level = h.minion, count = h.minionCount, skillLevel = h.minionSkill },
				activeSkill = new PM_ActiveSkill { level = h.activeSkill }, passiveSkills = new PM_PassiveSkill[0], aidHeroes = new PM_AidHero[0],
			}).ToList ();
		}

		/// <summary> The town defence: a hero in each hero hall, in order. </summary>
		static PM_FormationInfo Defence (Account account)
		{
			var defence = new PM_FormationInfo ();
			int halls = account.buildings.Count (b => b.dataId == "HeroHall");
			for (int i = 0; i < Math.Min (halls, account.heroes.Count); i++) defence[i] = new[] { account.heroes[i].uid };
			return defence;
		}

		// ---------------------------------------------------------------- admin (the option popups' developer requests)

		SetBuildingLevelResponse SetBuildingLevel (Call call, SetBuildingLevelRequet request)
		{
			PM_Building b = call.account.buildings.FirstOrDefault (x => x.uid == request.uid);
			if (b == null) throw new PacketHandleException (PacketErrorType.Message, "UI_ERROR", "no building " + request.uid);
			b.level = request.level;
			b.updateTime = DateTime.UtcNow;
			call.changed = true;
			return new SetBuildingLevelResponse { result = eAdminResult.Success };
		}

		/// <summary> Each wall of the line one level up at once. </summary>
		DevWallLineUpgradeResponse DevWallLineUpgrade (Call call, DevWallLineUpgradeRequest request)
		{
			foreach (PM_Building b in call.account.buildings.Where (x => request.wallIds != null && request.wallIds.Contains (x.uid)))
			{
				b.level++;
				b.updateTime = request.dateTime == default ? DateTime.UtcNow : request.dateTime;
			}
			call.changed = true;
			return new DevWallLineUpgradeResponse { result = eAdminResult.Success };
		}

		/// <summary> The player takes the given level, race, hero slots, town and heroes (the client restarts after). </summary>
		AccountOverwriteResponse AccountOverwrite (Call call, AccountOverwriteRequest request)
		{
			PM_AccountOverwrite d = request.data;
			if (d == null || d.buildings == null) throw new PacketHandleException (PacketErrorType.Message, "UI_ERROR", "no data");
			Account account = call.account;
			MakeTown (account, d.buildings.Select (b => (b.dataId, b.level, b.armorLevel, b.x, b.z)),
				(d.heroes ?? new List<PM_AccountOverwrite.Hero> ()).Select (h => (h.dataId, h.level, h.medal, h.minionLevel, h.minionSkillLevel, h.activeSkillLevel, 0)));
			account.avatar.level = d.level;
			account.avatar.race = d.race;
			account.avatar.heroSlotNum = d.heroSlotNum;
			account.avatar.heroHallIds = account.buildings.Where (b => b.dataId == "HeroHall").Select (b => b.uid).ToList ();
			account.avatar.formations = new Dictionary<eFormationGroup, PM_FormationInfo> { { eFormationGroup.TownDefense, Defence (account) } };
			account.avatar.bFormationActive = new Dictionary<eFormationGroup, bool> { { eFormationGroup.TownDefense, true } };
			account.lockHeroIds.Clear ();
			call.changed = true;
			return new AccountOverwriteResponse ();
		}

		/// <summary> The identity starts again with no player (the session stays); its next login creates one. </summary>
		PlayerResetResponse PlayerReset (Call call, PlayerResetRequest request)
		{
			Account a = call.account;
			mState.accounts[mState.accounts.IndexOf (a)] = new Account { identityId = a.identityId, auth1 = a.auth1, auth2 = a.auth2 };
			call.changed = true;
			return new PlayerResetResponse { result = eAdminResult.Success };
		}

		/// <summary> Heroes of the hero table (the three races'): all those the player lacks, or one at random; each new at level 1. </summary>
		HeroGetResponse HeroGet (Call call, HeroGetRequest request)
		{
			HeroData[] all = (Read<HeroData[]> (Path.Combine ("character", "Hero.json")) ?? new HeroData[0]).Where (h => h.race > eRaceType.None && h.race < eRaceType.RaceTypeMax).ToArray ();
			IEnumerable<HeroData> chosen = request.type == eHeroGetRequestType.All ? all.Where (h => call.account.heroes.All (x => x.dataId != h.id))
				: all.Length == 0 ? new HeroData[0] : new[] { all[new Random ().Next (all.Length)] };
			DateTime now = DateTime.UtcNow;
			List<PM_Hero> heroes = chosen.Select (h => new PM_Hero
			{
				uid = mState.NewId ("h"), dataId = h.id, level = 1, createTime = now, minion = new PM_Minion { level = 1, skillLevel = 1 },
				activeSkill = new PM_ActiveSkill { level = 1 }, passiveSkills = new PM_PassiveSkill[0], aidHeroes = new PM_AidHero[0],
			}).ToList ();
			call.account.heroes.AddRange (heroes);
			call.changed = true;
			return new HeroGetResponse { result = eAdminResult.Success, heroes = heroes };
		}
	}
}
