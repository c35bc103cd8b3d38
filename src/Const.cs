using System.Collections.Generic;
using UnityEngine;

namespace TalvoVia
{
	/// <summary>
	/// Shared settings read by many scripts; changing a value here changes every caller at once,
	/// and const values are copied into callers at compile time.
	/// </summary>
	public static class Const
	{
		//상수
		public const string  SPACE    = " ";
		public const string  AWS_ACCOUNT_ID  = "YOUR_AWS_ACCOUNT_ID";  // aws 계정 ID

		// 레이어
		public const int LAYER_BUILDING        = 8;   // 건물
		public const int LAYER_PREVIEW         = 11;  // 프리뷰
		/// <summary>
		/// Layer numbers must match the layers set up in the Unity project; a layer mask built from
		/// these is 1 &lt;&lt; number, so 12 gives 4096.
		/// </summary>
		public const int LAYER_BUILDING_SELECTED = 12;  // 선택된 건물
        public const int LAYER_BUILDING_PICK     = 14;  // 건물 픽
		public const int LAYER_CHARACTER         = 13;   // 캐릭터
		public const int LAYER_PORTAL_PICK       = 16;  // 포탈 픽
		public const int LAYER_GACHA             = 18;  // 가챠
		public const int LAYER_MAP_GROUND        = 19;  // 맵 그라운드
		
		// Period
		public static WaitForEndOfFrame  WAIT_FOR_END_OF_FRAME = new WaitForEndOfFrame();
		public static WaitForFixedUpdate WAIT_FOR_FIXED_UPDATE = new WaitForFixedUpdate();
		/// <summary>
		/// Cap for one frame's delta so a long pause does not jump timers forward too far.
		/// </summary>
		public const float PERIOD_DELTA_MAX = 0.5f;   // 딜레이 변화 최대값

		// Render Queue
		public const int RENDERQUEUE_OFFSET_BUILDING_GRID     = 0;  // 픽킹그리드
		public const int RENDERQUEUE_OFFSET_BUILDING_AREA     = 0;  // 건설 가능 지역
		public const int RENDERQUEUE_OFFSET_GROUND            = 0;  // 맵 그라운드
		public const int RENDERQUEUE_OFFSET_PROTECTED_AREA    = 0;  // 보호지역
		public const int RENDERQUEUE_OFFSET_MAP               = 0;  // 던전맵


		// AStar tag num
		public const int ASTAR_TAG_BASIC_GROUND                = 0;   // 0 : 일반 지형 태그
		public const int ASTAR_TAG_BUILDING_YARD               = 1;   // 1 : 야영지 태그
		public const int ASTAR_TAG_BUILDING_YARD2              = 2;   // 2 : 병영 태그
		public const int ASTAR_TAG_BUILDING_CENTER             = 3;   // 3 : 중앙홀 태그
		public const int ASTAR_TAG_BUILDING_CENTER2            = 4;   // 4 : 중앙홀 병목 태그
		public const int ASTAR_TAG_BUILDING_WALL               = 5;   // 5 : 장벽 건물 태그
		public const int ASTAR_TAG_MAINHALL_ENTERANCE          = 6;   // 6 : 중앙홀 출입구 태그
		public const int ASTAR_TAG_MAINHALL_YARD               = 7;   // 7 : 중앙홀 예비특성화 영지 태그

		/// <summary>
		/// A* Pathfinding tag penalties add to path cost, so higher values make units avoid those
		/// nodes more; heroes have two separate penalties, 2000 and 500.
		/// </summary>
		public const int ASTAR_WALL_HP_PENALTY                 = 10;  // 장벽지형 어두운 정도
		public const int ASTAR_HERO_PATH_ADD_PENALTY           = 2000;// 영웅 길찾기 Add Penalty
		public const int ASTAR_HERO_PATH_ADD_PENALTY2          = 500; // 영웅 길찾기 Add Penalty
		public const int ASTAR_MINION_PATH_ADD_PENALTY         = 2000;// 미니언 길찾기 Add Penalty

		/// <summary>
		/// Search ranges are in A* integer units, where 1000 is one world unit, so 5000 is five
		/// units.
		/// </summary>
		public const int ASTAR_RANGE_MINION_SPAWN              = 5000; // 미니언 스폰 위치 거리   
		public const int ASTAR_RANGE_TELEPORT                  = 2000; // 텔레이드 위치 거리
		public const int ASTAR_RANGE_DECOY_SPAWN               = 500;  // 미끼 스폰 위치 거리
		public const int ASTAR_RANGE_FIND_DEFENSE_HERO         = 5000; // 방어시 sheild 상태 체크 거리
		/// <summary>
		/// Empty ground is searched in a ring between the min and max range; min must stay below
		/// max.
		/// </summary>
		public const int ASTAR_RANGE_EMPTY_GROUND_MIN          = 10000;// 빈 지형 찾기 영역 min
		public const int ASTAR_RANGE_EMPTY_GROUND_MAX          = 30000;// 빈 지형 찾기 영역 max
		public const int ASTAR_RANGE_FLEE                      = 5000; // 배회 길찾기 영역

		// Gauge Rate
		public const float GAUGE_WARNING_RATE = 0.4f;  // 위험상태 체력 게이지 40% 미만
		public const float GAUGE_DEAD_RATE    = 0.2f;  // 빈사상태(도주) 체력 게이지 20% 미만

		// packet send delay
		public const float BUILDING_POS_PACKET_SEND_PERIOD        = 5f;
		/// <summary>
		/// 180 seconds means a three minute check for automatic upgrade or research.
		/// </summary>
		public const float BUILDING_CONSTRUCT_PACKET_SEND_PERIOD  = 180f;   // 자동 업그레이드 또는 연구 체크 패킷 주기

		// battle
		public const float BATTLE_RAGE_CHARGE_TIME = 4.0f;   // 분노충전 단위 시간 (단위:초)
		public const int BATTLE_RAGE_COUNT_MAX     = 10;     // 분노충전 최대 점수 (단위:회)
		public const int BATTLE_FIND_TARGET_COUNT_MAX = 5;   // 타겟 찾기 카운트 (idle 상태에서 주변 타겟을 찾기 위한 카운팅)

		// 슬롯 금액 확인
		public const int LOW_HERO_SLOT_NUM_CONFIRM = 3;
		public const int NOT_HERO_SLOT_NUM_CONFIRM = 1;
		public const int MINION_LEVEL_MAX          = 50;   // 미니언 최대 레벨

		// UI
		public const int UI_DEPTH_POPUP_BACKPANEL = 300;

		// SFX
		public const string SOUND_NAME_GOLD_COLLECT     = "GoldCollect";
		public const string SOUND_NAME_UPGRADE_COMPLETE = "UpgradeComplete";
		public const string SOUND_NAME_CARD             = "Card";

		// animation & animator --------------------------------------
		public const string ANIMATION_NAME_ATTACK  = "Attack";		// Mecanim이 아닌 애니메이션 사용할 경우
		public const string ANIMATION_NAME_SKILL   = "Skill";
		public const string ANIMATION_NAME_SKILL_LOOP = "SkillLoop";
		
		public const string ANIMATION_NAME_LEVEL_UP = "LevelUp";
		public const string ANIMATION_NAME_SPAWN   = "Spawn";
		public const string ANIMATOR_PARAM_MOVE_SPEED    = "MoveSpeed";		// Mecanim으로 애니메이션 사용할 경우
		public const string ANIMATOR_PARAM_ATTACK_TRIGGER = "AttackTrigger";
		public const string ANIMATOR_PARAM_SKILL_TRIGGER  = "SkillTrigger";
		public const string ANIMATOR_PARAM_IDLE_TRIGGER   = "IdleTrigger";
		public const string ANIMATOR_PARAM_RESEARCH_TRIGGER  = "ResearchTrigger";
		public const string ANIMATOR_PARAM_REBIRTH_TRIGGER   = "RebirthTrigger";
		
		public const string ANIMATOR_PARAM_HOR_AIM_ANGLE  = "HorAimAngle";
		public const string ANIMATOR_PARAM_SKILL_LOOP = "SkillLoop";
		public const string ANIMATOR_PARAM_SIEGEMODE = "SiegeMode";

		/// <summary>
		/// Animator.StringToHash gives an int; the text must match the tag or full state path in
		/// the controller exactly, or no state will match the hash.
		/// </summary>
		public static int ANIMATOR_HASH_TAG_ATTACK = Animator.StringToHash("ATTACK");
		public static int ANIMATOR_HASH_TAG_SKILL  = Animator.StringToHash("SKILL");
		public static int ANIMATOR_HASH_TAG_SPAWN  = Animator.StringToHash("SPAWN");
		public static int ANIMATOR_HASH_TAG_IDLE   = Animator.StringToHash("IDLE");
		public static int ANIMATOR_HASH_TAG_DEATH  = Animator.StringToHash("DEATH");

		/// <summary>
		/// Full-path hashes include layer and sub-state machine names, so renaming a sub-state
		/// machine such as DEFAULT or BATTLE changes the hash and stops the match.
		/// </summary>
		public static int ANIMATOR_STATE_BUILDING_IDLE		  = Animator.StringToHash("Base Layer.DEFAULT.IDLE");
		public static int ANIMATOR_STATE_BUILDING_RESEARCH	  = Animator.StringToHash("Base Layer.DEFAULT.RESEARCH");
		public static int ANIMATOR_STATE_TOWN_LEVEL_UP		  = Animator.StringToHash("Base Layer.TOWN.LEVEL_UP");
		public static int ANIMATOR_STATE_DEFAULT_ATTACK		  = Animator.StringToHash("Base Layer.DEFAULT.ATTACK");
		public static int ANIMATOR_STATE_BATTLE_SPAWN		  = Animator.StringToHash("Base Layer.BATTLE.SPAWN");
		public static int ANIMATOR_STATE_BATTLE_IDLE		  = Animator.StringToHash("Base Layer.BATTLE.IDLE");
		public static int ANIMATOR_STATE_BATTLE_ATTACK		  = Animator.StringToHash("Base Layer.BATTLE.ATTACK");
		public static int ANIMATOR_STATE_BATTLE_STUN		  = Animator.StringToHash("Base Layer.BATTLE.STUN");
		public static int ANIMATOR_STATE_BATTLE_DEATH		  = Animator.StringToHash("Base Layer.BATTLE.DEATH");
		public static int ANIMATOR_STATE_SKILL   			  = Animator.StringToHash("Base Layer.BATTLE.SKILL.SKILL");
		public static int ANIMATOR_STATE_BATTLE_IDLE_SIEGEMODE		= Animator.StringToHash("Base Layer.BATTLE-SIEGEMODE.SIEGE_IDLE");
		public static int ANIMATOR_STATE_BATTLE_DEATH_SIEGEMODE		= Animator.StringToHash("Base Layer.BATTLE-SIEGEMODE.SIEGE_DEATH");
		public static int ANIMATOR_STATE_BATTLE_STUN_SIEGEMODE		= Animator.StringToHash("Base Layer.BATTLE-SIEGEMODE.SIEGE_STUN");
		public static int ANIMATOR_STATE_SKILL_LOOP			  = Animator.StringToHash("Base Layer.BATTLE.SKILL.SKILL_LOOP");

		// effect
		public const int EFFECT_PRELOAD_OBJECT_MAX      = 5; // 이펙트 프리로드 최대수

		public const string EFFECT_ID_SAVEGOLD_LOOT_S   = "SaveGold_Loot1";
		public const string EFFECT_ID_SAVEGOLD_LOOT_L   = "SaveGold_Loot2";
		public const string EFFECT_ID_MAKEGOLD_TAKE_S   = "MakeGold_Take1";
		public const string EFFECT_ID_MAKEGOLD_TAKE_L   = "MakeGold_Take2";
		public const string EFFECT_ID_HEROHALL_SIGN     = "HeroHall_Sign";      // 영웅소집
		public const string EFFECT_ID_BUILDING_UPGRADE  = "BuildingUpgradeComplete";
		public const string EFFECT_ID_DESTROY_AREA1     = "DestroyArea1";
		public const string EFFECT_ID_DAMAGED1          = "Damaged1";
		public const string EFFECT_ID_BUILDING_ARMOR    = "BuildingArmor";
		public const string EFFECT_ID_DEPLOY_HERO       = "DropHero";
		public const string EFFECT_ID_DEPLOY_MINION     = "DropMinion";
		public const string EFFECT_ID_HERO_REBIRTH      = "HeroRebirth";
		public const string EFFECT_ID_HERO_PORTAL       = "HeroPortal";
		public const string EFFECT_ID_RUINS_RESEARCH    = "Ruins_Research";
		public const string EFFECT_DUMMY_DAMAGE         = "FX_DAM";

		/// <summary>
		/// Indexed by hero type; an index past 2 throws IndexOutOfRangeException, so a new type
		/// needs a new entry here.
		/// </summary>
		public static float[] POS_Y_HERO_IN_HALL	= new float[]	// 영웅 소집 창 내에서 영웅의 y 위치값 (타입별)
		{
			0.30f, 0.51f, 0.31f,
		};

		// camera
		public const int   HERO_HALL_NUM_MAX                  = 5;    // 영웅소집 카메라 갯수
		/// <summary>
		/// Field of view in degrees; follow mode is twice as wide as normal mode.
		/// </summary>
		public const float CAMERA_FOV_NORMAL_MODE			  = 30;
		public const float CAMERA_FOV_FOLLOW_MODE			  = 60;

		// colors
		public static Color COLOR_GAUGE_SAFE       = new Color(0.3f, 0.8f, 0.3f);
		public static Color COLOR_GAUGE_WARNING    = new Color(0.86f, 0.76f, 0.35f);
		public static Color COLOR_GAUGE_DEAD       = new Color(0.57f, 0.07f, 0.07f);
		public static Color COLOR_GAUGE_ENEMY_NORMAL = new Color(0.63f, 0.06f, 0.63f);
		public static Color COLOR_NAME_ENEMY       = new Color(0.9f, 0.75f, 1);
		public static Color COLOR_NAME_MINE        = new Color(1, 1, 1);
		public static Color COLOR_BUFF_BENEFIT     = new Color(0, 1, 0);
		public static Color COLOR_BUFF_HARM        = new Color(1, 0, 0);

		// building ---------------------------------
		// tag
		public const string BUILDING_ATTACH_TAG = "Attach";  // 건물에 부착되는 오브젝트들의 공통 태그

		// level
		public const int BUILDING_UPGRADE_LEVEL_MAX = 999;    // 건물 레벨 최대

		// 영웅슬롯
		public const int HERO_SLOT_NUM_MAX     = 280; //영웅 슬롯 최대
		/// <summary>
		/// Slots grow 4 at a time up to 280, which is 70 purchases at a price of 5 each.
		/// </summary>
		public const int HERO_SLOT_NUM_ADD     = 4;  // 영웅슬롯 추가 카운트
		public const int HERO_SLOT_ADD_PRICE   = 5; //영웅슬롯 추가 비용

		// hero
		public const int HERO_LEVEL_UP_NUM_MAX = 50; // 영웅 레벨 최대

		// mail
		public const int MAIL_PAGE_NUM         = 30; // 메일 페이지당 수

		// guild
		public const int GUILD_SEARCH_DELAY_TIME           = 3; // 길드 이름 검색 Delay Time
		public const int GUILD_RECOMMEND_DELAY_TIME        = 10; // 길드 추천 서버 Delay Time
		public const int GUILD_SEARCH_PAGE_NUM             = 5; // length guild search
		public const int GUILD_MARK_ICON_NUM_MAX           = 5; // max slot guild mark icon
		public const int GUILD_MARK_BG_NUM_MAX             = 5; // max slot guild mark bg

		// battle
		public const float UNIT_HIT_RATE_MIN = 0.4f; // 최소 명중률
		public const float UNIT_DODGE_RATE_MAX = 0.4f; // 최대 회피율
		public const int DEFENCE_WAVE_WAIT_TIME = 5; // 다음 웨이브 까지 대기시간
		/// <summary>
		/// 9999 marks a buff that never runs out rather than a real duration.
		/// </summary>
		public const int BUFF_INFINITY_DURATION = 9999; // 무한 지속 버프
		/// <summary>
		/// Damage ceiling of 99,999,999, which fits in an int (max 2,147,483,647).
		/// </summary>
		public const int DAMAGE_LIMIT = 99999999; // 데미지 최대치

		// skill
		public const string SKILL_TYPE_AID   = "Aid";     // 지원가능한 스킬 타입명
		public const string SKILL_TYPE_MAGIC = "Magic";   // 마법 스킬 타입명

		// protected area
		public static Vector3 SELECT_BUILDING_COLLIDER_BOX_ADD1 = new Vector3(1.5f, 1.5f, 0); // 건물선택 : 콜라이더 축척 추가 벡터 종류1
		public static Vector3 SELECT_BUILDING_COLLIDER_BOX_ADD2 = new Vector3(1.5f, 0, 1.5f); // 건물선택 : 콜라이더 축척 추가 벡터 종류2
		/// <summary>
		/// Alpha is 0 in both protected area colours, so they show as fully transparent when used
		/// as they are.
		/// </summary>
		public static Color PROTECED_AREA_COLOR_DEFALUT        = new Color(1.0f, 1.0f, 1.0f, 0f);
		public static Color PROTECED_AREA_COLOR_ENEMY     	   = new Color(0.4f, 0f, 0f, 0f);
		public static float PROTECED_AREA_SHOW_TIME_DEFALUT    = 2f; // 보호지역을 유지시간 기본
		public static float PROTECED_AREA_SHOW_TIME_ENEMY      = 5f; // 보호지역을 유지시간 적일때

		// village
		public const int VILLAGER_NUM_MAX					   = 5;	// 최대 용병촌 유저수

		// ui
		public static Color UI_LABEL_COLOR_UNABLE              = NGUIText.ParseColor("ff5050", 0);
	}


}    
