// The game server stand-in's heroes: new heroes, lock, level up by material heroes (exp, levels and medals from the data
// tables as the client counts them), active skill and minion level up, formations and hero slots.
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
		const int HeroSlotMax = 280, HeroSlotStep = 4, HeroSlotStepGems = 5;

		void RegisterHeroes ()
		{
			On<HeroLockUpRequest, HeroLockUpResponse> (HeroLockUp);
			On<HeroGainExpRequest, HeroGainExpResponse> (HeroGainExp);
			On<HeroSkillLevelUpRequest, HeroSkillLevelUpResponse> (HeroSkillLevelUp);
			On<MinionLevelUpRequest, MinionLevelUpResponse> (MinionLevelUp);
			On<HeroFormationSetRequest, HeroFormationResponse> (HeroFormationSet);
			On<HeroInventoryAddRequest, HeroInventoryAddResponse> (HeroInventoryAdd);
		}

		T[] Table<T> (string folder, string name) { return Read<T[]> (Path.Combine (folder, name + ".json")) ?? new T[0]; }

		HeroData HeroTable (string dataId) { return Table<HeroData> ("character", "Hero").FirstOrDefault (h => h.id == dataId); }

		/// <summary> The minion count of a level: the MinionCount entry of the highest level threshold not above it, as the client reads it. </summary>
		int MinionCount (HeroData data, int level)
		{
			MinionCountData counts = Table<MinionCountData> ("character", "MinionCount").FirstOrDefault (m => m.id == data?.minionCountId);
			return counts == null ? 0 : counts.dictionary.Where (p => p.Key <= level).OrderBy (p => p.Key).Select (p => p.Value).LastOrDefault ();
		}

		/// <summary> A new hero of the hero table: its active skill at level 1, its minion at the level given with the count of that level. </summary>
		PM_Hero NewHero (string dataId, int level, int medal, int minionLevel, DateTime now)
		{
			return new PM_Hero
			{
				uid = mState.NewId ("h"), dataId = dataId, level = level, medal = medal, createTime = now,
				minion = new PM_Minion { level = minionLevel, count = MinionCount (HeroTable (dataId), minionLevel), skillLevel = 1 },
				activeSkill = new PM_ActiveSkill { level = 1 }, passiveSkills = new PM_PassiveSkill[0], aidHeroes = new PM_AidHero[0],
			};
		}

		static PM_Hero OwnHero (Account account, string uid) { return uid == null ? null : account.heroes.FirstOrDefault (h => h.uid == uid); }

		static bool InAnyFormation (PM_Avatar avatar, string uid)
		{
			return avatar.formations != null && avatar.formations.Values.Any (f => f != null && f.Values.Any (ids => ids != null && ids.Contains (uid)));
		}

		HeroLockUpResponse HeroLockUp (Call call, HeroLockUpRequest request)
		{
			PM_Hero hero = OwnHero (call.account, request.uid);
			if (hero == null) return new HeroLockUpResponse ();
			hero.lockUp = request.lockUp;
			call.changed = true;
			return new HeroLockUpResponse { result = true };
		}

		/// <summary>
		/// Feeds the material heroes to a hero; they are consumed. Refused (result false) with no material, or a material that
		/// is the hero itself, unknown, named twice, locked, kept by the tomb raid or in a formation. Each material gives the
		/// exp of its grade (materialExp plus expRate of its total exp; exp and medal heroes their gainValue) and a copy of
		/// the hero or a medal hero one medal, up to the grade's medal count. Exp raises the level by the leveling table up to
		/// the grade's maximum level (5 more a medal, 200 at most); exp past the last level is lost.
		/// </summary>
		HeroGainExpResponse HeroGainExp (Call call, HeroGainExpRequest request)
		{
			Account account = call.account;
			PM_Hero hero = OwnHero (account, request.uid);
			List<string> ids = request.materialHeroIndexList ?? new List<string> ();
			List<PM_Hero> materials = ids.Select (id => OwnHero (account, id)).ToList ();
			var refused = new HeroGainExpResponse ();
			HeroData data = HeroTable (hero?.dataId);
			if (data == null || ids.Count == 0 || ids.Distinct ().Count () != ids.Count
				|| materials.Any (m => m == null || m == hero || m.lockUp || account.lockHeroIds.Contains (m.uid) || InAnyFormation (account.avatar, m.uid)))
				return refused;

			HeroGradeInfoData[] grades = Table<HeroGradeInfoData> ("character", "HeroGradeInfo");
			HeroGradeInfoData Grade (eHeroGrade g) { return grades.Length == 0 ? null : grades[Math.Clamp ((int)g - 1, 0, grades.Length - 1)]; }
			int exp = 0, medals = 0;
			foreach (PM_Hero m in materials)
			{
				HeroData md = HeroTable (m.dataId);
				if (md == null) return refused;
				HeroGradeInfoData mg = Grade (md.grade);
				exp += md.IsMaterialOnly () ? md.gainValue : Math.Max (0, (mg?.materialExp ?? 0) + (int)((mg?.expRate ?? 0f) * m.expTotal));
				if (m.dataId == hero.dataId || md.role == eHeroRole.Medal) medals++;
			}

			hero.medal = Math.Min (hero.medal + medals, Grade (data.grade)?.medalCount ?? 0);
			int maxLevel = 0;
			HeroLevelMaxData levelMax = Read<HeroLevelMaxData> (Path.Combine ("character", "HeroLevelMax.json"));
			if (levelMax != null && levelMax.dictionary.TryGetValue (data.grade, out maxLevel) && hero.medal > 0) maxLevel = Math.Min (maxLevel + 5 * hero.medal, 200);
			HeroLevelingData[] levels = Table<HeroLevelingData> ("character", "HeroLeveling");
			int have = hero.expNextLevel + exp;
			while (hero.level < maxLevel && hero.level < levels.Length)
			{
				int need = levels[hero.level - 1].expNextLevel;
				if (need == 0 || have < need) break;
				have -= need;
				hero.level++;
			}
			int kept = hero.level >= maxLevel || hero.level >= levels.Length || levels[hero.level - 1].expNextLevel == 0 ? 0 : have;
			hero.expTotal += exp - (have - kept);
			hero.expNextLevel = kept;

			account.heroes.RemoveAll (materials.Contains);
			call.changed = true;
			return new HeroGainExpResponse { result = true, hero = hero };
		}

		/// <summary> Raises the active skill a level for the scrolls its upgrade row costs; refused at the table's last level or short of scrolls. </summary>
		HeroSkillLevelUpResponse HeroSkillLevelUp (Call call, HeroSkillLevelUpRequest request)
		{
			PM_Avatar avatar = call.account.avatar;
			PM_Hero hero = OwnHero (call.account, request.uid);
			ActiveSkillUpgradeInfoData[] rows = Table<ActiveSkillUpgradeInfoData> ("skill", "ActiveSkillUpgradeInfo");
			var response = new HeroSkillLevelUpResponse { hero = hero, scroll = avatar.scroll };
			if (hero?.activeSkill == null || hero.activeSkill.level < 1 || hero.activeSkill.level >= rows.Length) return response;
			int cost = rows[hero.activeSkill.level - 1].cost;
			if (avatar.scroll < cost) return response;
			avatar.scroll -= cost;
			hero.activeSkill.level++;
			call.changed = true;
			return new HeroSkillLevelUpResponse { result = true, hero = hero, scroll = avatar.scroll };
		}

		/// <summary> Raises the minion a level for the candy of its leveling row, with the minion count of the new level; refused at the last level or short of candy. </summary>
		MinionLevelUpResponse MinionLevelUp (Call call, MinionLevelUpRequest request)
		{
			PM_Avatar avatar = call.account.avatar;
			PM_Hero hero = OwnHero (call.account, request.uid);
			MinionLevelingData[] rows = Table<MinionLevelingData> ("character", "MinionLeveling");
			var response = new MinionLevelUpResponse { hero = hero, candy = avatar.candy };
			if (hero?.minion == null || hero.minion.level >= rows.Length) return response;
			int price = rows[Math.Max (0, hero.minion.level - 1)].candyNextLevel;
			if (avatar.candy < price) return response;
			avatar.candy -= price;
			hero.minion.level++;
			hero.minion.count = MinionCount (HeroTable (hero.dataId), hero.minion.level);
			call.changed = true;
			return new MinionLevelUpResponse { result = true, hero = hero, candy = avatar.candy };
		}

		/// <summary> Keeps a group's formation and its active flag as sent, and answers them back. </summary>
		HeroFormationResponse HeroFormationSet (Call call, HeroFormationSetRequest request)
		{
			if (request.group < 0 || request.group >= eFormationGroup.FormationGroupMax || request.formation == null)
				throw new PacketHandleException (PacketErrorType.Message, "UI_ERROR", "formation group");
			PM_Avatar avatar = call.account.avatar;
			avatar.formations = avatar.formations ?? new Dictionary<eFormationGroup, PM_FormationInfo> ();
			avatar.bFormationActive = avatar.bFormationActive ?? new Dictionary<eFormationGroup, bool> ();
			avatar.formations[request.group] = request.formation.formations ?? new PM_FormationInfo ();
			avatar.bFormationActive[request.group] = request.formation.bFormationActive;
			call.changed = true;
			return new HeroFormationResponse
			{
				group = request.group,
				formation = new PM_Formation { formations = avatar.formations[request.group], bFormationActive = request.formation.bFormationActive },
			};
		}

		/// <summary> Adds indexCount steps of 4 hero slots for 5 gems a step, up to 280 slots; refused past that or short of gems. </summary>
		HeroInventoryAddResponse HeroInventoryAdd (Call call, HeroInventoryAddRequest request)
		{
			PM_Avatar avatar = call.account.avatar;
			int slots = avatar.heroSlotNum + request.indexCount * HeroSlotStep, cost = request.indexCount * HeroSlotStepGems;
			if (request.indexCount < 1 || slots > HeroSlotMax || avatar.gem < cost)
				return new HeroInventoryAddResponse { gem = avatar.gem, heroSlotNum = avatar.heroSlotNum };
			avatar.gem -= cost;
			avatar.heroSlotNum = slots;
			call.changed = true;
			return new HeroInventoryAddResponse { result = true, gem = avatar.gem, heroSlotNum = avatar.heroSlotNum };
		}
	}
}
