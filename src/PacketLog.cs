using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace TalvoVia
{
    // =======================================================================================================
    // LogCore
    // 
    // =======================================================================================================
    public class LogCore
    {
        public string name;
        public string logData;
        
        public LogCore() { }
    }

    // =======================================================================================================
    // BaseLog
    // 
    // =======================================================================================================
    public abstract class BaseLog
    {
        // 유저가 보낸 Request에 대한 UID (Guid 형태)
        public string uid;

        // 아이템을 지급/소모 한 유저의 UID (Guid 형태)
        public string userId;

        // 아이템을 지급/소모 한 유저의 이름
        public string name;

        // 이벤트 발생 시간 (UTC)
        public DateTime dateTime;
    }

    // =======================================================================================================
    // UserBehaviourLog
    // 
    // =======================================================================================================
    public class UserBehaviourLog : BaseLog
    {
        // 캐릭터 이름
        public string CharaName;

        // 유저 경험치 레벨
        public int CharaLevel;

        // 주성 건물 레벨
        public int CenterLevel;

        // 유저의 행동 타입
        public string BehaviourLogType;

        // 유저의 행동 ID
        public string Behaviour;
    }

    // =======================================================================================================
    // UserItemLog 
    // 
    // =======================================================================================================
    public class UserItemLog : BaseLog
    {
        public int gem;

        public int gold;

        public int scroll;

        public int candy;

        public int relic;

        // 아이템 구매 재화 Type - Gem, Candy, Scroll
        public string itemPriceType;

        // 아이템 구매 가격
        public int itemPrice;

        // 아이템 획득 경로 - Shop, Quest, Mail, BattleItem, Battle, ArenaReward 등등
        public string itemGetType;

        // 아이템 구매 ID
        public string itemId;

        // 아이템을 지급/소모 한 유저의 UID (Guid 형태) | BaseLog
        // 아이템을 지급/소모 한 유저의 이름 | BaseLog
        // 이벤트 발생 시간 (UTC) | BaseLog

        // 지급 받거나 소모한 각종 영웅들 - Key = Hero Data Id, Value = Level
        public List<KeyValuePair<string, int>> hero = new List<KeyValuePair<string, int>>();
    }

    // =======================================================================================================
    // UserBattleLog
    // 
    // =======================================================================================================
    public class UserBattleLog : BaseLog
    {
        // 게임 전투 형태 - 캠페인 싱글, 캠페인 파티, PVP - Raid, PVP - Arena 등등..
        public string battleType;

        // 전투 결과 - Lose, Victory, Defeat, Draw
        public string result;

        // 달성 별 갯수
        public int battleStarNum;

        // 유저의 UID (Guid 형태) | BaseLog
        // 유저 이름 | BaseLog
        // 이벤트 발생 시간 (UTC) | BaseLog
    }

    // =======================================================================================================
    // UserLogFactory
    // 
    // =======================================================================================================
    public class UserLogFactory
    {
        /// <summary>
        /// Stamps the log with the current UTC time at creation, so dateTime reflects when the log
        /// was made rather than when it was sent.
        /// </summary>
        public T MakeLog<T>(string pUid, string pUserId, string pUserName) where T : BaseLog, new()
        {
            T return_log = new T { uid = pUid, userId = pUserId, name = pUserName, dateTime = DateTime.UtcNow };

            return return_log;
        }

        public LogCore BuildLogCore<T>(T lc) where T : BaseLog
        {
            // Uses the static type T for the name, so a subclass passed as its base type is
            // labelled with the base name.
            return new LogCore { name = typeof(T).FullName, logData = JsonConvert.SerializeObject(lc, Formatting.None, PacketUtil.json_ops) };
        }

        public LogCore BuildLogCore<T>(List<T> lc) where T : BaseLog
        {
            // A list batch gets the full name of the List type as its name, so the receiver can
            // tell it apart from a single log.
            return new LogCore { name = typeof(List<T>).FullName, logData = JsonConvert.SerializeObject(lc, Formatting.None, PacketUtil.json_ops) };
        }
    }
}
