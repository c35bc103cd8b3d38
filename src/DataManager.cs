/*
 * Loads the game's static tables from asset bundles as JSON and offers lookup helpers over them.
 * Load is a coroutine that runs each LoadData call in turn and waits for it to finish before the
 * next one starts. Each LoadData fetches a TextAsset through AssetBundleManager, deserializes it
 * with Newtonsoft.Json, and hands the result to a callback that stores it in a static property.
 * The static getters read those properties, so they expect Load to have completed. The quest
 * methods write progress from packets directly into the loaded quest entries, so any later reader
 * sees the changed values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;

namespace TalvoVia
{
	public class DataManager : Singleton<DataManager>
	{
		public static BuildingData[]              buildingData              { get; private set; }
		public static BuildingMaxCountData[]      buildingMaxCountData      { get; private set; }
		public static BuildingArmorData[]         buildingArmorData         { get; private set; }
		public static BuilderData[]               builderData               { get; private set; }
		public static HeroData[]                  heroData                  { get; private set; }
		public static MinionData[]                minionData                { get; private set; }
		public static MinionCountData[]           minionCountData           { get; private set; }
		public static MinionLevelingData[]        minionLevelingData        { get; private set; }
		public static HeroPresetData[]            heroPresetData            { get; private set; }
		public static HeroLevelMaxData            heroLevelMaxData          { get; private set; }
		public static HeroLevelingData[]          heroLevelingData          { get; private set; }
		public static HeroGradeInfoData[]         heroGradeInfoData         { get; private set; }
		public static ActiveSkillData[]           activeSkillData           { get; private set; }
		public static SkillFunctionData[]         skillFunctionData         { get; private set; }
		public static ActiveSkillUpgradeInfoData[] activeSkillUpgradeInfoData { get; private set; }
		public static CampaignData[]              campaignData              { get; private set; }
		public static DefenceData[]               defenceData               { get; private set; }
		public static TombRaidData[]			  tombRaidData				 { get; private set; }
		public static GameOfThroneData[]		  gameOfThroneData			 { get; private set; }
		public static EffectData[]                effectData                { get; private set; }
		public static PlayerData[]                playerData                { get; private set; }
		public static RacePropertyData[]          racePropertyData          { get; private set; }
		public static MagicData[]                 magicData                 { get; private set; }
		public static ItemData[]                  itemData                 { get; private set; }
        public static ArenaTierData[]             arenaTierData             { get; private set; }
        public static ArenaZoneTempleteData[]     arenaZoneTempleteData     { get; private set; }
        public static GuildLevelData[]			  guildLevelData		    { get; private set; }
        public static GuildDonateGoldData[]		  guildDonateGoldData	    { get; private set; }
        public static GuildJoinLimitData[]		  guildJoinLimitData	    { get; private set; }
		public static GuildRankRatioData[]  	  guildRankRatioData        { get; private set; }
		public static QuestGroupData[]			  questData					{ get; private set; }

		/// <summary>
		/// Every step yields on StartCoroutine, so the tables load one after another in the order
		/// written here, not in parallel.
		/// </summary>
		public IEnumerator Load()
		{
			Debug.Log("[DataManager] Loading...");

			// Building
			yield return StartCoroutine(LoadData<BuildingData>("data/building", "Building", data => { buildingData = data; }));
			yield return StartCoroutine(LoadData<BuildingMaxCountData>("data/building", "BuildMaxCount", data => { buildingMaxCountData = data; }));
			yield return StartCoroutine(LoadData<BuildingArmorData>("data/building", "BuildingArmor", data => { buildingArmorData = data; }));

			// Character
			yield return StartCoroutine(LoadData<BuilderData>("data/character", "Builder", data => { builderData = data; }));
			yield return StartCoroutine(LoadData<HeroData>("data/character", "Hero", data => { heroData = data; }));
			yield return StartCoroutine(LoadData<MinionData>("data/character", "Minion", data => { minionData = data; }));
			yield return StartCoroutine(LoadData<MinionCountData>("data/character", "MinionCount", data => { minionCountData = data; }));
			yield return StartCoroutine(LoadData<MinionLevelingData>("data/character", "MinionLeveling", data => { minionLevelingData = data; }));
			yield return StartCoroutine(LoadData<HeroPresetData>("data/character", "HeroPreset", data => { heroPresetData = data; }));
			// heroLevelMaxData holds a single object rather than an array, so this call binds to
			// the Action<T> overload of LoadData.
			yield return StartCoroutine(LoadData<HeroLevelMaxData>("data/character", "HeroLevelMax", data => { heroLevelMaxData = data; }));
			yield return StartCoroutine(LoadData<HeroLevelingData>("data/character", "HeroLeveling", data => { heroLevelingData = data; }));
			yield return StartCoroutine(LoadData<HeroGradeInfoData>("data/character", "HeroGradeInfo", data => { heroGradeInfoData = data; }));

			// Skill
			yield return StartCoroutine(LoadData<ActiveSkillData>("data/skill", "ActiveSkill", data => { activeSkillData = data; }));
			yield return StartCoroutine(LoadData<SkillFunctionData>("data/skill", "SkillFunction", data => { skillFunctionData = data; }));
			yield return StartCoroutine(LoadData<ActiveSkillUpgradeInfoData>("data/skill", "ActiveSkillUpgradeInfo", data => { activeSkillUpgradeInfoData = data; }));

			// Battle
			yield return StartCoroutine(LoadData<CampaignData>("data/battle", "Campaign", data => { campaignData = data; }));
			yield return StartCoroutine(LoadData<DefenceData>("data/battle", "Defence", data => { defenceData = data; }));
			yield return StartCoroutine(LoadData<TombRaidData>("data/battle", "TombRaid", data => { tombRaidData = data; }));
			yield return StartCoroutine(LoadData<GameOfThroneData>("data/battle", "GameOfThrone", data => { gameOfThroneData = data; }));

            // 시스템 
            yield return StartCoroutine(LoadData<EffectData>("data/system", "EffectList", data => { effectData = data; }));

			// Player
			yield return StartCoroutine(LoadData<PlayerData>("data/player", "PlayerLevelInfo", data => { playerData = data; }));
			yield return StartCoroutine(LoadData<RacePropertyData>("data/player", "RaceProperty", data => { racePropertyData = data; }));
			yield return StartCoroutine(LoadData<MagicData>("data/player", "MagicInfo", data => { magicData = data; }));

			// Item
			yield return StartCoroutine(LoadData<ItemData>("data/item", "Item", data => { itemData = data; }));

            // PVP
            yield return StartCoroutine(LoadData<ArenaTierData>("data/arena", "ArenaTier", data => { arenaTierData = data; }));
            yield return StartCoroutine(LoadData<ArenaZoneTempleteData>("data/arena", "ArenaZoneTemplete", data => { arenaZoneTempleteData = data; }));

            yield return StartCoroutine(LoadData<GuildLevelData>("data/guild", "GuildLevel", data => { guildLevelData = data; }));
            yield return StartCoroutine(LoadData<GuildDonateGoldData>("data/guild", "GuildDonateGold", data => { guildDonateGoldData = data; }));
            yield return StartCoroutine(LoadData<GuildJoinLimitData>("data/guild", "GuildJoinLimit", data => { guildJoinLimitData = data; }));
			yield return StartCoroutine(LoadData<GuildRankRatioData>("data/guild", "GuildRankRatio", data => { guildRankRatioData = data; }));
            //quest
			yield return StartCoroutine(LoadData<QuestGroupData>("data/quest", "Quest", data => { questData = data; }));


            // Parse errors are caught inside LoadData, so this line is reached even when some
            // table failed to load; that table keeps its previous value.
            Debug.Log("[DataManager] Successfully loaded!");
		}

		/// <summary>
		/// Array overload: the text must hold a JSON array of T. A deserialization error, or an
		/// exception thrown by the callback, is caught and shown in a popup with the exception
		/// message, and the callback's assignment is skipped.
		/// </summary>
		IEnumerator LoadData<T>(string assetBundleName, string assetName, Action<T[]> callback) where T : Data
		{
			yield return StartCoroutine(AssetBundleManager.GetAssetAsync<TextAsset>(assetBundleName, assetName, textAsset =>
			{
				try	{
					callback(JsonConvert.DeserializeObject<T[]>(textAsset.text));
				}
				catch (Exception ex) {
					PopupMessageBox.Show("데이터 로드 에러", ex.Message, eMessageBoxType.OK);
				}
			}));
		}

		/// <summary>
		/// Single-object overload for tables stored as one JSON object. Error handling is the same
		/// as in the array overload.
		/// </summary>
		IEnumerator LoadData<T>(string assetBundleName, string assetName, Action<T> callback) where T : Data
		{
			yield return StartCoroutine(AssetBundleManager.GetAssetAsync<TextAsset>(assetBundleName, assetName, textAsset =>
			{
				try {
					callback(JsonConvert.DeserializeObject<T>(textAsset.text));
				}
				catch (Exception ex) {
					PopupMessageBox.Show("데이터 로드 에러", ex.Message, eMessageBoxType.OK);
				}
			}));
		}

		// Building
		public static BuildingData GetBuildingData(string id)
		{
			// Linear search that returns the first row with a matching id, or null when none
			// matches. LINQ throws if the table was never loaded.
			return buildingData.FirstOrDefault(data => data.id == id);
		}

		public static BuildingMaxCountData GetBuildingMaxCountData(string id)
		{
			return buildingMaxCountData.FirstOrDefault(data => data.id == id);
		}

		public static BuildingArmorData GetBuildingArmorData(string id)
		{
			return buildingArmorData.FirstOrDefault(data => data.id == id);
		}

		// Character
		public static BuilderData GetBuilderData(string id)
		{
			return builderData.FirstOrDefault(data => data.id == id);
		}

		public static HeroData GetHeroData(string id)
		{
			return heroData.FirstOrDefault(data => data.id == id);
		}

		public static MinionData GetMinionData(string id)
		{
			return minionData.FirstOrDefault(data => data.id == id);
		}

		public static int GetMinionCount(string id, int level)
		{
			// The first table row with this id decides the result; an unknown id returns 0.
			var data = minionCountData.FirstOrDefault(dataObj => dataObj.id == id);
			if (data != null) {
				// Walks the entries in reverse enumeration order and returns the value of the
				// first entry whose key is not above level. With entries {1:2, 5:3, 10:4}, level 7
				// skips 10 and returns 3. A level below every key returns 0.
				foreach (var dataItem in data.dictionary.Reverse()) {
					if (level >= dataItem.Key) {
						return dataItem.Value;
					}
				}
			}

			return 0;
		}
		//영웅 현재 레벨 맥스값 계산
		public static int GetHeroCurrentMaxLevel(eHeroGrade grade, int medal = 0)
		{
			int result = 1;
			//최대레벨
			if (heroLevelMaxData.dictionary.TryGetValue(grade, out result))
			{
				//메달
				if (medal > 0 && medal <= GetHeroMedalCount(grade))
				{
					// Each medal adds 5 levels to the grade's base maximum, capped at 200. For
					// example, base 60 with 3 medals gives 75. Medal counts of 0 or less, or above
					// the grade's medalCount, leave the base value unchanged.
					result += (5 * medal);
					result = result > 200 ? 200 : result;
				}
			}
			return result;
		}

		public static HeroPresetData GetHeroPresetData(string id)
		{
			return heroPresetData.FirstOrDefault(data => data.id == id);
		}

		public static ActiveSkillData GetActiveSkillData(string id)
		{
			return activeSkillData.FirstOrDefault(data => data.id == id);
		}

		public static SkillFunctionData GetSkillFuncData(eSkillFunction funcType)
		{
			// Matches by the enum value held in id, not by a string.
			return skillFunctionData.FirstOrDefault(data => data.id == funcType);
		}

		public static CampaignData GetCampaignData(string id)
		{
			return campaignData.FirstOrDefault(data => data.id == id);
		}

		public static DefenceData GetDefenceData(int stageIndex)
		{
			// Matches the stageIndex field, not the position in the array.
			return defenceData.FirstOrDefault(data => data.stageIndex == stageIndex);
		}

		public static int GetCampaignDataIndex(string id)
		{
			// Returns the array position of the row, or -1 if no row has this id.
			for (int i = 0; i < campaignData.Length; i++) {
				if (campaignData[i].id == id) {
					return i;
				}
			}
			return -1;
		}

		public static EffectData GetEffectData(string id)
		{
			return effectData.FirstOrDefault(data => data.id == id);
		}

		public static int GetHeroMaterialExp(HeroData heroData, long expTotal)
		{
			// Exp and Medal role heroes give a fixed amount from their own gainValue and ignore
			// expTotal.
			if (heroData.role == eHeroRole.Exp || heroData.role == eHeroRole.Medal) {
				return heroData.gainValue;
			}

			// Grades are 1-based. Grades of 0 or below are clamped to the first row, but there is
			// no upper clamp, so the grade must be within the length of heroGradeInfoData.
			int idx = Mathf.Max(0, ((int)heroData.grade - 1));
			// The result is the flat materialExp plus a share of the material's accumulated exp,
			// truncated to int. For example, materialExp 100, expRate 0.1 and expTotal 2500 give
			// 350.
			int expValue = heroGradeInfoData[idx].materialExp + ((int)(heroGradeInfoData[idx].expRate * expTotal));
			return Mathf.Max(0, expValue);
		}

		public static ItemData GetItemData(string id)
		{
			return itemData.FirstOrDefault(data => data.id == id);
		}

        // pvp
        public static int GetArenaTier(int point)
        {
			// Rows are expected in ascending point order. The result is the index of the last tier
			// whose threshold is not above point. With thresholds {0,100,300}, point 150 stops at
			// i=2 and returns 1. Points below the first threshold return 0.
			for (int i = 0; i < arenaTierData.Length; i++ ) {
				if (arenaTierData[i].point > point) {
					return Mathf.Max(i - 1, 0);
				}
			}

			// The point is at or above every threshold, so the top tier is returned; an empty
			// table gives 0.
			return Mathf.Max(arenaTierData.Length - 1, 0);
        }
        public static int GetArenaTierPoint(int tier)
        {
			// Acts as a bounds-checked index: any tier outside 0..Length-1 returns 0.
			for (int i = 0; i < arenaTierData.Length; i++) {
				if (i == tier) {
					return arenaTierData[i].point;
				}
			}

			return 0;
        }

		public static ArenaTierData GetArenaTierData(int point)
		{
			// Same threshold search as GetArenaTier, but it returns the row instead of the index.
			// An empty table returns null.
			for (int i = 0; i < arenaTierData.Length; i++) {
				if (arenaTierData[i].point > point) {
					return arenaTierData[Mathf.Max(i - 1, 0)];
				}
			}

			return arenaTierData.Length > 0 ? arenaTierData[arenaTierData.Length - 1] : null;
		}

        // world
		public static RacePropertyData GetRacePropertyData(eRaceType race)
		{
			// The enum's name string must equal the id text in the table.
			return racePropertyData.FirstOrDefault(data => data.id == race.ToString());
		}

		// character
		public static MinionLevelingData GetMinionLevelingData(int level)
		{
			// Levels are 1-based and clamped into the table, so level 0 or below gives the first
			// row and any level past the end gives the last row.
			int findIndex = Mathf.Clamp(level-1, 0, minionLevelingData.Length-1);
			return minionLevelingData[findIndex];
		}

		public static int GetMinionLevelMax()
		{
			// There is one row per level, so the row count is the maximum minion level.
			return minionLevelingData.Length;
		}

		public static int GetHeroMedalCount(eHeroGrade heroGrade)
		{
			// Grades are 1-based and clamped into the table like the level lookups.
			int findIndex = Mathf.Clamp((int)heroGrade - 1, 0, heroGradeInfoData.Length - 1);
			return heroGradeInfoData[findIndex].medalCount;
		}

		public static int GetHeroExpNextLevel(int level)
		{
			// Same 1-based, clamped row lookup as GetMinionLevelingData.
			int findIndex = Mathf.Clamp(level - 1, 0, heroLevelingData.Length - 1);
			return heroLevelingData[findIndex].expNextLevel;
		}

		public static int GetHeroRevivalTime(int level)
		{
			int findIndex = Mathf.Clamp(level - 1, 0, heroLevelingData.Length - 1);
			return heroLevelingData[findIndex].revivalTime;
		}

		public static float GetHeroAddValue(int level)
		{
			int findIndex = Mathf.Clamp(level - 1, 0, heroLevelingData.Length - 1);
			return heroLevelingData[findIndex].aidValue;
		}

		/// <summary>
		/// The skill level selects a row with 1-based clamping. Row i describes skill level i+1.
		/// </summary>
		public static ActiveSkillUpgradeInfoData GetHeroSkillUpgradeData(int skillLevel)
		{
			int findIndex = Mathf.Clamp(skillLevel - 1, 0, activeSkillUpgradeInfoData.Length - 1);
			return activeSkillUpgradeInfoData[findIndex];
		}

		public static int GetNextAidSkillLevelUp(int aSkillLevel, int aidSkillLevel)
		{
			int nextAidSkilLevel = aidSkillLevel;
			// The scan starts at row aSkillLevel, which is the row for the next skill level. It
			// returns the first skill level whose aidSkillLevel differs from the current one. With
			// aid levels [1,1,2,2,3], aSkillLevel 1 and aidSkillLevel 1, it returns 3. If no later
			// row differs, it returns 0.
			for (int i = aSkillLevel; i < activeSkillUpgradeInfoData.Length; i++) {
				if (nextAidSkilLevel != activeSkillUpgradeInfoData[i].aidSkillLevel) {
					return i + 1;
				}
			}

			return 0;
		}

		// magic
		public static MagicData GetMagicData(string id)
		{
			return magicData.FirstOrDefault(data => data.id == id);
		}

		public static int GetMagicIndex(string id)
		{
			// Returns the array position of the magic row, or -1 if no row has this id.
			for (int i = 0; i < magicData.Length; i++) {
				if (magicData[i].id == id) {
					return i;
				}
			}
			return -1;
		}

		//quest
		public static QuestGroupData GetQuestGroupType(string id)
		{
			// Matches the group by strQuestGroupID, so it returns the whole group, not a single
			// quest.
			return questData.FirstOrDefault(data => data.strQuestGroupID == id);
		}


		public void SetQuestTableSortFormPacket(PM_Quest kPM_Quest)
		{
			// Only the first group whose id matches the packet's group is updated.
			QuestGroupData kQuestGroupData = questData.FirstOrDefault(data => data.strQuestGroupID == kPM_Quest.questGroupID);
			if (kQuestGroupData != null)
			{
				for (int i = 0; i < kQuestGroupData.kQuestArr.Length; i++)
				{
                    // Each entry's step is compared with the packet's current step. The matching
                    // step takes progress and receive state straight from the packet.
                    if (kQuestGroupData.kQuestArr[i].iStep == kPM_Quest.step)
                    {
                        kQuestGroupData.kQuestArr[i].iAcquire = kPM_Quest.iAcquire;
                        kQuestGroupData.kQuestArr[i].iRequire = kPM_Quest.iRequire;
                        kQuestGroupData.kQuestArr[i].bReceives = kPM_Quest.bReceives;                        
                    }
					else if (kPM_Quest.step > kQuestGroupData.kQuestArr[i].iStep)
                    {
                        //예전 퀘스트 인지
                        kQuestGroupData.kQuestArr[i].bReceives = true;
                        // Earlier steps are treated as finished: they are marked received and
                        // their acquired count is set to the required count.
                        kQuestGroupData.kQuestArr[i].iAcquire = kQuestGroupData.kQuestArr[i].iRequire;
                    }
					else if (kPM_Quest.step < kQuestGroupData.kQuestArr[i].iStep)
                    {
                        //이후 퀘스트 인지
                        kQuestGroupData.kQuestArr[i].bReceives = false;
                        // Later steps are reset to not received with no progress. For example, a
                        // packet at step 3 completes steps 1 and 2, copies into step 3, and clears
                        // steps 4 and up.
                        kQuestGroupData.kQuestArr[i].iAcquire = 0;
                    }
				}
				// Returning here keeps the warning below for packets whose group id matches
				// nothing.
				return;
			}
			Debug.LogWarning("not math QuestData");

		}

		/// <summary>
		/// Needs no packet. In every group, it writes bReceives false and iAcquire 0 to each
		/// kQuestArr entry and leaves iStep and iRequire as loaded.
		/// </summary>
		public void SetQuestSortFormPacket()
		{
            //모든 퀘스트데이터 
			for (int i = 0; i < questData.Length; i++ )
			{
				QuestGroupData kQuestGroupData = questData[i];
				for (int j = 0; j < kQuestGroupData.kQuestArr.Length; j++ )
				{
					QuestGroupData.Quest kQuest = kQuestGroupData.kQuestArr[j];
					kQuest.bReceives = false;
					kQuest.iAcquire = 0;
				}
				
			}


		}

	}

	public static class Extentions
	{
		/// <summary>
		/// Lazy partial Fisher–Yates shuffle over positions, so each element is yielded exactly
		/// once in random order. The source is counted once and then read by ElementAt on every
		/// step.
		/// </summary>
		public static IEnumerable<T> AsRandom<T>(this IEnumerable<T> list)
		{
			int listCount = list.Count();
			int[] indexes = Enumerable.Range(0, listCount).ToArray();
			for (int i = 0; i < listCount; i++)
			{
				// The int overload of Random.Range excludes its maximum, so position falls in [i,
				// listCount).
				int position = UnityEngine.Random.Range(i, listCount);
				yield return list.ElementAt(indexes[position]);
				// The yielded index is overwritten by the one at i, so indexes not yet yielded
				// stay in the range still to be drawn. For 3 items, drawing position 2 first
				// leaves [0,1,0] for the next draws.
				indexes[position] = indexes[i];
			}
		}
	}
}
