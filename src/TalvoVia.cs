/*
 * Client-side state and helpers built from server packet models. Inventory keeps static lists of
 * heroes, items and mail, filled through each cache type's FromPacket copy, and limits the hero
 * list by a slot count. HeroCache adds revival timing and an ordering for hero lists that follows
 * the current sort mode, using DataManager lookups. Localization fills one shared string
 * dictionary, first from a synchronous Resources file and then from asynchronous asset bundle
 * texts, and formats durations and numbers from it. A small component sets a render queue on child
 * materials, and Player copies a player packet.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace TalvoVia
{
    public static class Inventory
    {
        /// <summary>
        /// AddHero and AddItem look up by uid before adding, so entries added through them stay
        /// unique per uid.
        /// </summary>
        public static List<HeroCache> heroCaches = new List<HeroCache>();
        public static List<ItemCache> itemCaches = new List<ItemCache>();
        public static List<MailCache> mailCaches = new List<MailCache>();
        /// <summary>
        /// Hero capacity checked by AddHero and IsEnoughHeroSlotNum. While it is still 0, every new
        /// hero is refused.
        /// </summary>
        public static int heroSlotNum;
        public static int mailPresentNum;

        //Alarm
        public static int IsMailAlarm;
        public static int IsQuestAlarm;

        /// <summary>
        /// Leaves mailCaches and the slot and alarm counters untouched.
        /// </summary>
        public static void Clear()
        {
            heroCaches.Clear();
            itemCaches.Clear();
        }

        /// <summary>
        /// A hero whose uid is already cached replaces that entry even when the slots are full;
        /// only a new uid is refused at capacity. With heroSlotNum 10 and 10 heroes, re-adding an
        /// existing uid returns true and a new one returns false.
        /// </summary>
        public static bool AddHero(HeroCache hero)
        {
            int index = heroCaches.FindIndex(h => h.uid == hero.uid);
            if (index != -1)
            {
                heroCaches[index] = hero;
            }
            else
            {
                if (heroCaches.Count >= heroSlotNum)
                {
                    return false;
                }
                heroCaches.Add(hero);
            }
            return true;
        }

        public static HeroCache GetHero(string uid)
        {
            HeroCache heroCache = heroCaches.Find(h => h.uid == uid);
            return heroCache;
        }

        /// <summary>
        /// First throws InvalidOperationException when no hero matches. The test is
        /// IsMaterialOnly() != exceptMaterialOnly, so true picks the first hero that isn't
        /// material-only and false picks the first one that is.
        /// </summary>
        public static HeroCache GetFirstHero(bool exceptMaterialOnly = true)
        {
            return heroCaches.First(cache => cache.IsMaterialOnly() != exceptMaterialOnly);
        }

        /// <summary>
        /// Adds to, or overwrites, the quantity of an item with the same uid. It returns that
        /// existing cache, or null when the item was new, because the freshly built ItemCache is
        /// appended but not returned.
        /// </summary>
        public static ItemCache AddItem(PM_Item _PM_Item, bool addQuantity = true)
        {
            ItemCache cache = itemCaches.Find(i => i.uid == _PM_Item.uid);
            if (cache != null)
            {
                if (addQuantity)
                {
                    cache.quantity += _PM_Item.quantity;
                }
                else
                {
                    cache.quantity = _PM_Item.quantity;
                }
            }
            else
            {
                itemCaches.Add(ItemCache.FromPacket(_PM_Item));
            }

            return cache;
        }

        /// <summary>
        /// The filtered result is a lazy query, so it reflects the list at each enumeration.
        /// Passing false returns the list itself, which callers can modify.
        /// </summary>
        public static IEnumerable<HeroCache> GetHeroes(bool exceptMaterialOnly = true)
        {
            if (exceptMaterialOnly)
            {
                return heroCaches.Where(cache => cache.IsMaterialOnly() == false);
            }
            else
            {
                return heroCaches;
            }
        }

        /// <summary>
        /// Compares free slots with the request: with 20 slots and 18 heroes, 2 fits and 3 does
        /// not.
        /// </summary>
        public static bool IsEnoughHeroSlotNum(int amount)
        {
            return heroSlotNum - heroCaches.Count >= amount;
        }

		public static void QuestRefresh(PM_Quest kPM_Quest)
		{
		}

		public static void QuestUpdate(string strQuestGroup, int iAddAcquire = 1) {
        }
    }

    public class HeroCache : PM_Hero, System.IComparable<HeroCache>
    {
        public bool isDecoy; //미끼 사용으로인해 팀배치후 퇴각된 시체
        public bool isRevive = true; //일단 살아남.
        /// <summary>
        /// Only read while isRevive is false.
        /// </summary>
        public DateTime revivalEndTime;

        public HeroCache()
            : base()
        {
        }
        /// <summary>
        /// Copies the packet's fields into a new cache. isDecoy, isRevive and revivalEndTime keep
        /// their defaults, so the hero starts revived.
        /// </summary>
        public static HeroCache FromPacket(PM_Hero _PM_Hero)
        {
            if (_PM_Hero == null)
            {
                return null;
            }
            return new HeroCache
            {
                uid = _PM_Hero.uid,
                dataId = _PM_Hero.dataId,
                level = _PM_Hero.level,
                expNextLevel = _PM_Hero.expNextLevel,
                expTotal = _PM_Hero.expTotal,
                medal = _PM_Hero.medal,
                lockUp = _PM_Hero.lockUp,
                minion = _PM_Hero.minion,
                activeSkill = _PM_Hero.activeSkill,
                passiveSkills = _PM_Hero.passiveSkills,
                createTime = _PM_Hero.createTime
            };
        }

        public string GetActiveSkillName()
        {
            return ActiveSkill.GetName(dataId);
        }

        public string GetActiveSkillDesc()
        {
            return ActiveSkill.GetDescription(dataId, activeSkill.level);
        }

        public string GetNextActiveSkillDesc()
        {
            return ActiveSkill.GetDescription(dataId, activeSkill.level + 1);
        }

        public string GetAidSkillName()
        {
            return AidSkill.GetName(dataId);
        }

        /// <summary>
        /// The aid skill level comes from the upgrade row for the active skill's level.
        /// GetNextAidSkillDesc reads the row one level higher.
        /// </summary>
        public string GetAidSkillDesc()
        {
            ActiveSkillUpgradeInfoData data = DataManager.GetHeroSkillUpgradeData(activeSkill.level);
            return AidSkill.GetDescription(dataId, data.aidSkillLevel);
        }

        public string GetNextAidSkillDesc()
        {
            ActiveSkillUpgradeInfoData data = DataManager.GetHeroSkillUpgradeData(activeSkill.level + 1);
            return AidSkill.GetDescription(dataId, data.aidSkillLevel);
        }

        /// <summary>
        /// A dataId missing from DataManager counts as not material-only.
        /// </summary>
        public bool IsMaterialOnly()
        {
            HeroData data = DataManager.GetHeroData(dataId);
            if (data != null)
            {
                return data.IsMaterialOnly();
            }
            return false;
        }

        /// <summary>
        /// Clamps a negative remainder to 0. Once the timer has run out it sets isRevive, so later
        /// calls return 0 without asking GameTime again.
        /// </summary>
        public float GetRemainRevivalTime()
        {
            float remain = 0;
            if (isRevive == false)
            {
                remain = GameTime.GetRemainTime(revivalEndTime);
                remain = remain > 0 ? remain : 0;
                isRevive = remain == 0;
            }
            return remain;
        }

        /// <summary>
        /// Rounds the remaining time up before pricing, so 12.3 seconds left is passed as 13.
        /// </summary>
        public int GetReviveInstantPrice()
        {
            float remain = GetRemainRevivalTime();
            return SharedUtil.TimeToGem((int)Math.Ceiling(remain));
        }

        /// <summary>
        /// Puts non-material heroes before material-only ones, and between two material-only heroes
        /// puts a Medal role first. After that it follows GameSetting.Instance.heroSortMode. Each
        /// comparison is written as other.CompareTo(this), which sorts descending, so a level 30
        /// hero comes before a level 25 one. Ties fall through active skill level, minion level,
        /// dataId, createTime and finally uid, all descending.
        /// </summary>
        public int CompareTo(HeroCache other)
        {
            // Hero Data
            HeroData[] heroData = new HeroData[] { DataManager.GetHeroData(this.dataId), DataManager.GetHeroData(other.dataId) };
            bool[] isMaterialOnly = new bool[] { heroData[0].IsMaterialOnly(), heroData[1].IsMaterialOnly() };

            // 소재전용이 뒤에
            if (isMaterialOnly[0] == false && isMaterialOnly[1] == true)
            {
                return -1;
            }
            else if (isMaterialOnly[0] == true && isMaterialOnly[1] == false)
            {
                return 1;
            }

            if (isMaterialOnly[0] == true && isMaterialOnly[1] == true)
            {
                // 소재전용이고 하나는 메달일때 메달이 앞에
                if (heroData[0].role != eHeroRole.Medal && heroData[1].role == eHeroRole.Medal)
                {
                    return 1;
                }
                else if (heroData[0].role == eHeroRole.Medal && heroData[1].role != eHeroRole.Medal)
                {
                    return -1;
                }
            }

            // A sort mode other than LEVEL, GRADE or EXP skips straight to the shared
            // tie-breakers.
            int tmp = 1;
            if (GameSetting.Instance.heroSortMode == eHeroSortMode.LEVEL)
            {
                tmp = other.level.CompareTo(this.level); //레벨이 같을때 희귀도에 따라 정렬된다.
                if (tmp != 0)
                {
                    return tmp;
                }
                tmp = heroData[1].grade.CompareTo(heroData[0].grade);
                if (tmp != 0)
                {
                    return tmp;
                }
            }
            else if (GameSetting.Instance.heroSortMode == eHeroSortMode.GRADE)
            {
                tmp = heroData[1].grade.CompareTo(heroData[0].grade);
                if (tmp != 0)
                {
                    return tmp;
                }
                tmp = other.level.CompareTo(this.level);
                if (tmp != 0)
                {
                    return tmp;
                }
            }
            else if (GameSetting.Instance.heroSortMode == eHeroSortMode.EXP)
            {
                // EXP mode ranks heroes by the material experience DataManager computes from each
                // hero's data and expTotal.
                int myActiveSkillExp = DataManager.GetHeroMaterialExp(heroData[0], expTotal);
                tmp = DataManager.GetHeroMaterialExp(heroData[1], other.expTotal).CompareTo(myActiveSkillExp);
                if (tmp != 0)
                {
                    return tmp;
                }
            }

            tmp = other.activeSkill.level.CompareTo(this.activeSkill.level);
            if (tmp != 0)
            {
                return tmp;
            }

            // Minion level only counts when both heroes have a minion; otherwise the comparison
            // moves on to the next key.
            if (other.minion != null && this.minion != null)
            {
                tmp = other.minion.level.CompareTo(this.minion.level);
                if (tmp != 0)
                {
                    return tmp;
                }
            }

            tmp = other.dataId.CompareTo(this.dataId);
            if (tmp != 0)
            {
                return tmp;
            }

            tmp = other.createTime.CompareTo(this.createTime);
            if (tmp != 0)
            {
                return tmp;
            }

            // uid is the last key, so two caches compare equal only when their uids match.
            tmp = other.uid.CompareTo(this.uid);
            return tmp;
        }
    }

    public class ItemCache
    {
        public string uid;
        /// <summary>
        /// Looked up from DataManager by the packet's dataId when the cache is built; AddItem later
        /// changes only quantity.
        /// </summary>
        public ItemData data;
        public int quantity;

        public ItemCache()
        {

        }
        public static ItemCache FromPacket(PM_Item _PM_Item)
        {
            if (_PM_Item == null)
            {
                return null;
            }
            return new ItemCache
            {
                uid = _PM_Item.uid,
                data = DataManager.GetItemData(_PM_Item.dataId),
                quantity = _PM_Item.quantity
            };
        }
    }

    public class MailCache : PM_Mail
    {

        public MailCache()
            : base()
        {
        }

        /// <summary>
        /// Copies the packet's fields into a new cache, or returns null for a null packet.
        /// </summary>
        public static MailCache FromPacket(PM_Mail _PM_Mail)
        {
            if (_PM_Mail == null)
            {
                return null;
            }
            return new MailCache
            {
                uid = _PM_Mail.uid,
                sendName = _PM_Mail.sendName,
                message = _PM_Mail.message,
                sendTime = _PM_Mail.sendTime,
                durationTime = _PM_Mail.durationTime,
                items = _PM_Mail.items, 
                isReceives = _PM_Mail.isReceives
            };
        }
    }

    public static class Localization
    {
        /// <summary>
        /// Keys must be unique. Init swaps in a fresh instance, while Load clears the existing one.
        /// </summary>
        public static Dictionary<string, string> dictionary = new Dictionary<string, string>();
        public static SystemLanguage[] supportedLanguages = new[] { SystemLanguage.Korean};
        
        /// <summary>
        /// Chooses Korean when the device language is Korean and English otherwise, then loads only
        /// the default UI text. On the first run it saves the setting, but only if some text was
        /// loaded.
        /// </summary>
        public static void Init()
        {
            Debug.Log("[Localization] Initializing...");

            dictionary = new Dictionary<string, string>();

            GameSetting.Instance.language = SystemLanguage.Afrikaans;
            if (Application.systemLanguage == SystemLanguage.Korean)
                GameSetting.Instance.language = SystemLanguage.Korean;
            else
                GameSetting.Instance.language = SystemLanguage.English;

            LoadDefaultText( GameSetting.Instance.language );

            if (dictionary.Count > 0 && Singleton<GameMain>.Instance.isFirstRun)
            {
                GameSetting.Save();
            }
        }

        public static void Load()
        {
            Debug.Log("[Localization] Loading...");

            // Clearing comes first because LoadDefaultText adds keys without catching duplicates,
            // so default text left by Init would make Add throw ArgumentException.
            dictionary.Clear();

            Load( GameSetting.Instance.language );

            Debug.Log("[Localization] Successfully loaded!");
        }

        /// <summary>
        /// Reads synchronously from Resources at a path such as Localize/DefaultUIText_English. A
        /// missing asset adds nothing.
        /// </summary>
        public static void LoadDefaultText( SystemLanguage language )
        {
            string resFileName = "DefaultUIText";
            string resPath = string.Format("Localize/{0}_{1}", resFileName, language);

            TextAsset defaultLanguageAsset = Resources.Load(resPath) as TextAsset;
            if (defaultLanguageAsset)
            {
				// Turns each pair of backslashes before n in the raw text into one, so JSON
				// parsing yields a real line break instead of a literal backslash and n.
				Dictionary< string, string > loadData = JsonConvert.DeserializeObject< Dictionary< string, string > >( defaultLanguageAsset.text.Replace( "\\\\n", "\\n" ) );
				foreach( KeyValuePair< string, string > item in loadData )
				{
					dictionary.Add( item.Key, item.Value );
				}
            }
        }

        /// <summary>
        /// Default text is present when this returns. The fifteen bundle assets arrive later
        /// through coroutine callbacks, so GetText can return bare ids until they finish.
        /// </summary>
        public static void Load( SystemLanguage language )
        {
            LoadDefaultText( language );

            string[] assetNames = new string[]{
                "UIText",
                "BuildingName",
                "BuildingDescription",
                "CharacterName",
                "CapterName",
                "MapName",
                "MapDescription",
                "SkillName",
                "SkillDescription",
                "ItemName",
                "ItemDescription",
                "ShopItemDescription",
                "BotName",
                "ArenaTier",
                "TipText"
            };

            foreach( string assetName in assetNames )
            {
                LoadAsset( language, assetName );
            }
        }

        /// <summary>
        /// The bundle id uses the lower-case language name, for example data/localize/korean. The
        /// coroutine runs on the AssetBundleManager singleton.
        /// </summary>
        private static void LoadAsset( SystemLanguage language, string assetName )
        {
            string AssetBundleId = string.Format("data/localize/{0}", language.ToString().ToLower());

            Singleton<AssetBundleManager>.Instance.StartCoroutine(
                AssetBundleManager.GetAssetAsync<TextAsset>(AssetBundleId, assetName, (TextAsset languageAsset) =>
                {
                    var loadData = JsonConvert.DeserializeObject<Dictionary<string, string>>(languageAsset.text);

                    foreach (var item in loadData)
                    {
                        // A duplicate key keeps the value loaded first and is only logged, so the
                        // order in which assets finish decides which text wins.
                        try
                        {
                            dictionary.Add(item.Key, item.Value);
                        }
                        catch (Exception)
                        {
                            Debug.LogError("Localizaion duplicated : " + item.Key);
                        }
                    }
                })
            );
        }

        /// <summary>
        /// Falls back to the id itself, so a missing entry shows its key rather than an empty
        /// string.
        /// </summary>
        public static string GetText(string id)
        {
            string text = "";
            if (dictionary.TryGetValue(id, out text))
            {
                return text;
            }

            return id;
        }

        /// <summary>
        /// When the id is missing, the id itself becomes the format string.
        /// </summary>
        public static string GetTextFormat(string id, params object[] args)
        {
            string text = GetText(id);
            return string.Format(text, args);
        }

        /// <summary>
        /// Splits seconds into days, hours, minutes and seconds and joins the non-zero parts with
        /// spaces; 90061 gives 1 day, 1 hour, 1 minute and 1 second. With stripSeconds, seconds are
        /// dropped once a day or hour part is shown, so 3725 keeps only 1 hour and 2 minutes, while
        /// 125 still shows 2 minutes and 5 seconds.
        /// </summary>
        public static string GetTimeText(int totalSeconds, bool stripSeconds = false)
        {
            int time = totalSeconds;

            int day = time / (3600 * 24);
            if (day > 0)
            {
                time -= day * 3600 * 24;
            }

            int hour = time / 3600;
            if (hour > 0)
            {
                time -= hour * 3600;
            }

            int minute = time / 60;
            if (minute > 0)
            {
                time -= minute * 60;
            }

            int sec = time;
            StringBuilder sb = new StringBuilder();
            if (day > 0)
            {
                sb.Append(GetTextFormat("UI_TIME_DAY", day));
            }

            if (hour > 0)
            {
                if (sb.Length > 0)
                {
                    sb.Append(" ");
                }

                sb.Append(GetTextFormat("UI_TIME_HOUR", hour));
            }

            if (minute > 0)
            {
                if (sb.Length > 0)
                {
                    sb.Append(" ");
                }

                sb.Append(GetTextFormat("UI_TIME_MINUTE", minute));
            }

            if (sec > 0)
            {
                if (stripSeconds == false || sb.Length == 0 || (day == 0 && hour == 0))
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(" ");
                    }

                    sb.Append(GetTextFormat("UI_TIME_SECOND", sec));
                }
            }

            // Zero or negative input leaves every part empty, so the zero-seconds text is used.
            if (sb.Length == 0)
            {
                sb.AppendFormat(GetTextFormat("UI_TIME_SECOND", 0));
            }

            return sb.ToString();
        }

        /// <summary>
        /// N0 adds group separators with no decimals in the current culture, so 1234567 gives
        /// 1,234,567 under English settings.
        /// </summary>
        public static string GetNumberText(int n)
        {
            return string.Format("{0:N0}", n);
        }

        /// <summary>
        /// Only positive numbers get a plus sign. Negatives keep the minus from formatting, and
        /// zero has no sign.
        /// </summary>
        public static string GetNumberTextWithSign(int n)
        {
            return string.Format("{0}{1:N0}", n > 0 ? "+" : string.Empty, n);
        }
    }

    /// <summary>
    /// ExecuteInEditMode makes Start run in the editor as well. Setting sharedMaterial changes the
    /// material asset itself, so every renderer using that material gets the queue. A value of -1
    /// tells Unity to use the shader's own queue.
    /// </summary>
    [ExecuteInEditMode]
    public class MaterialCustomRenderQueue : MonoBehaviour
    {
        public int renderQueue = -1;
        void Start()
        {
            // Prefab의 Simulation 중 Materail에 RenderQueue 설정
            Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
			foreach (Renderer r in renderers)
            {
                if (r && r.sharedMaterial)
                    r.sharedMaterial.renderQueue = renderQueue;
            }
        }
    }


    public class Player
    {
        public string uid;
        public string name;
        public eRaceType race;
        public string guildName;
        public eGuildJoinState guildJoinState;
        public int guildMark;
        public int level;
        public string thumbnailId;

        public Player()
        {
        }

        /// <summary>
        /// Copies the packet's fields. Any exception is logged and returns null, the same result as
        /// a null packet.
        /// </summary>
        public static Player FromPacket(PM_Player _PM_Player)
        {
            if (_PM_Player == null) return null;
            try
            {
                Player player = new Player();
                player.uid = _PM_Player.uid;
                player.name = _PM_Player.name;
                player.race = _PM_Player.race;
                player.level = _PM_Player.level;
                player.guildName = _PM_Player.guildName;
                player.guildJoinState = _PM_Player.guildJoinState;
                player.guildMark = _PM_Player.guildMark;
                player.thumbnailId = _PM_Player.thumbnailId;
                return player;
            }
            catch (System.Exception e)
            {
				Debug.LogError( e.Message );
				return null;
            }
        }
    }
}
