namespace TalvoVia {
	#pragma warning disable 1591

	/// <summary>
	/// Explicit values fix the numbers, so they stay stable even if members are reordered.
	/// </summary>
	public enum eAccountGrade
	{
		Normal = 0,
		GameMaster = 1,
		Developer = 2,
	}

	public enum eActionCondition
	{
		None,
		Death,
	}

	public enum eActionConditionFailed
	{
		None,
		Pass,
		Break,
	}                                  

	public enum eActionConditionTarget
	{
		None,
		LastTargets,
	}

	public enum eApplicationPlatform
	{
		Unknown,
		Editor,
		Android,
		IOS,
		Windows,
	}

	/// <summary>
	/// A* graph node tags, the same numbers as the ASTAR_TAG constants.
	/// </summary>
	public enum eAstarTag
	{
		Unbuild			 = Const.ASTAR_TAG_BASIC_GROUND,
		Building		 = Const.ASTAR_TAG_BUILDING_YARD,
		BuildingCenter	 = Const.ASTAR_TAG_BUILDING_CENTER,
		Wall			 = Const.ASTAR_TAG_BUILDING_WALL,
		MainHallLeft	 = Const.ASTAR_TAG_MAINHALL_ENTERANCE,
		MainHall		 = Const.ASTAR_TAG_MAINHALL_YARD,
	}

	public enum eAttackRange
	{
		Melee,
		Ranged,
	}

	public enum eAttackRangeType
	{
		None			 = 0,
		/// <summary>
		/// All is an alias of None, both equal 0; a switch cannot have separate cases for both, and
		/// ToString on 0 may return either name.
		/// </summary>
		All				 = eAttackRangeType.None,
		/// <summary>
		/// Ground and Air are 1 and 2, not separate bits, so they cannot be combined as flags.
		/// </summary>
		Ground			 = 1,
		Air				 = 2,
		BothGroundAndAir = All,
	}

	public enum eAttackTarget
	{
		None,
		Building,
		Unit,
	}

	public enum eAttackType
	{
		Attack,
		Heal,
		MakePawn,
		Normal = Attack,
	}

	public enum eBakeMeshOperation
	{
		Add,
		Remove,
		Refresh,
	}

	/// <summary>
	/// None is 0, so a default or uninitialised mode reads as None.
	/// </summary>
	public enum eBattleMode
	{
		None,
		Campaign,
		Raid,
		Arena,
		Defence,
		TombRaid,
		Portal,
		GameOfThrone,
		/// <summary>
		/// Never set; no mode runs it.
		/// </summary>
		AutoPve,
		/// <summary>
		/// No battle: the town.
		/// </summary>
		Normal = None,
	}

	public enum eBattleResult
	{
		None,
		Win,
		Lose,
		Defeat = Lose,
		/// <summary>
		/// No result yet, e.g. the battle ended before it started.
		/// </summary>
		Pending = None,
	}

	public enum eBattleSide
	{
		None,
		Offense,
		Defense,
		Defence = Defense,
		Attack = Offense,
		/// <summary>
		/// The player's own side outside Defence mode.
		/// </summary>
		Left = Offense,
		Right = Defense,
	}

	public enum eBattleStatus
	{
		None,
		Ready,
		StartRequest,
		Wartime,
		Finish,
	}

	/// <summary>
	/// BuildingTypeMax follows the last real type and equals the count of members before it, usable
	/// as an array size.
	/// </summary>
	public enum eBuildingType
	{
		None,
		MainHall,
		Normal,		/// 기본 건설물
		Resource,	/// 자원 건설물
		Defense,	/// 방어 건설물
		Wall,		/// 벽 건설물
		/// <summary>
		/// Adding a type must go above this entry to keep the count correct.
		/// </summary>
		BuildingTypeMax
	}

	public enum eCampaignStageState
	{
		CHALLENGE_ABLE,
		CLEAR,
		LOCK,
		BOSS,
	}
	
	public enum eDefenseAttackType
	{
		None,
		Projectile,
		Laser,
		CannonParabolic,
		MortarParabolic,
	}

	public enum eDevOptionGroup
	{
		TextureRes,
		AntiAliasing,
		Shadow,
		ShadowRes,
		Profiling,
		Resolution,
		BuildingShaderQuality,
		WallLineUpgradeMode,
		DevButton,
		MapActiveMinimum,
		MeshBaking,
		OriginalModel,
		HideLoadingUI,
		/// <summary>
		/// Sentinel equal to the number of option groups; new groups go before it.
		/// </summary>
		DevOptionGroupMax,
	}
	
	public enum eEffectAttach
	{
		Position,
		Damage,
		Center,
		HeadUp,
		Back,
		Custom,
		/// <summary>
		/// Stays where it was played instead of following the entity.
		/// </summary>
		Ground,
	}

	public enum eEffectType
	{
		Attack,
		AttackFire,
		AttackHit,
		SiegeAttackHit,
		Die,
		Spawn,
		SkillCaster,
		SkillCasterLoop,
		SkillTarget,
		SkillApplyTarget,
		SkillShot,
		SkillArea,
		SkillBuff,
		SkillBuffRepeat,
		SkillPrepare,
		SkillFinish,
	}

	public enum eEntityFSM
	{
		None,
		Peace,
		Battle,
	}

	public enum eEntityState
	{
		None,
		Idle,
		Move,
		Work,
		Attack,
		Skill,
		Die,
		Rebirth,
		Spawn,
	}

	/// <summary>
	/// FormationGroupMax equals 4, the number of groups before it.
	/// </summary>
	public enum eFormationGroup
	{
		TownDefense,
		CampaignAndPlayerBattle,
		Arena,
		Raid,
		FormationGroupMax,
	}

	public enum eGameMode
	{
		None,
		Title,
		PlayerCreation,
		Town,
		Battle,
		PortalMap,
	}

	public enum eGenderType
	{
		None,
		Male,
		Female,
	}

	public enum eGuildCategory
	{
		JOIN,
		SEARCH,
		CREATE,
	}

	public enum eGuildJoinState
	{
		Out,
		Wait,
		Join,
	}

	public enum eGuildUpgrade
	{
		LEVEL_UP,
		SKILL,
	}

	/// <summary>
	/// None is 0, so Normal is 1 and Special is 5; HeroGradeMax is 6 and counts None too.
	/// </summary>
	public enum eHeroGrade
	{
		None,
		Normal,		/// 보통
		Elite,		/// 우수
		Rare,		/// 희귀
		Epic,		/// 영웅
		Special,	/// 전설
		HeroGradeMax,
		NORMAL_3 = Rare,
		EPIC = Epic,
	}

	/// <summary>
	/// HeroRoleMax is 6 and includes None in its count.
	/// </summary>
	public enum eHeroRole
	{
		None,
		Tanker,
		Dealer,
		Healer,
		Exp,
		Medal,
		HeroRoleMax,
	}

	public enum eHeroSortMode
	{
		RANK,
		LEVEL,
		EXP,
		/// <summary>
		/// Rank order is grade order.
		/// </summary>
		GRADE = RANK,
	}

	public enum eIdentityProvider
	{
		Unknown,
		Guest,
		Facebook,
		Kakao,
		Google,
		GameCenter,
	}

	/// <summary>
	/// Layer numbers, the same as the LAYER constants: Build is the selected building.
	/// </summary>
	public enum eLayer
	{
		Building	 = Const.LAYER_BUILDING,
		Build		 = Const.LAYER_BUILDING_SELECTED,
	}

	/// <summary>
	/// Raycast masks: TownBuilding hits the selected building, InfoBuilding any building's pick
	/// collider.
	/// </summary>
	public enum eLayers
	{
		TownBuilding = 1 << Const.LAYER_BUILDING_SELECTED,
		InfoBuilding = 1 << Const.LAYER_BUILDING_PICK,
	}

	public enum eMagicCategory
	{
		Magic_Cast,
		Magic_Upgrade,
	}

	public enum eMailCategory
	{
		Mail,
		AttackReport,
		DefenseRaidGoldReport,
		DefenseRaidRankingReport,
	}

	public enum eMessageBoxResult
	{
		OK,
		Cancel,
	}

	public enum eMessageBoxType
	{
		None,
		OK,
		OK_CANCEL,
	}

	public enum eMusicMode
	{
		None,
		Title,
		Town,
		Campaign,
		Raid,
		Arena,
		Portal,
		Defence,
		TombRaid,
		GameOfThrone,
	}

	public enum eNumberFormat
	{
		None,
		Value,
		ValueSlash,
		Time,
		Percent,
	}

	public enum ePathRequestType
	{
		None,
		EmptyGround,
		BuildingCenter,
		BuildingCenter2,
		BuildingYard,
		BuildingYard2,
		BuildingForward,
		EscapeToMainHall,
		BattleTarget,
	}

	public enum ePortalStatus
	{
		None,
		Battle,		// 전투중
	}

	public enum eQuestTypeCategory
	{
		Daily,
		Achievement,
		ALL,
	}

	/// <summary>
	/// RaceTypeMax is 4, counting None plus three races.
	/// </summary>
	public enum eRaceType
	{
		None,
		Lucia,
		Union,
		Abyss,
		RaceTypeMax,
		NONE = None,
	}

	public enum eRankType
	{
		None,
		Common,			/// 일반
		Elder,			/// 고위
		Master,			/// 정예
	}

	public enum eRankingCategory
	{
		RaidPlayer,
		RaidGuild,
		Arena,
		BattleRoyal,
	}

	/// <summary>
	/// RecordTypeMax is 3, the number of record types before it.
	/// </summary>
	public enum eRecordType
	{
		DeployHero,
		ActiveSkill,
		PlayerMagic,
		RecordTypeMax,
	}

	/// <summary>
	/// ResourceTypeMax is 10 and includes None, so a table sized by it has an unused slot at index
	/// 0.
	/// </summary>
	public enum eResourceType {
		None,
		Gem,
		Gold,
		Scroll,
		Candy,
		Trophy,
		Key,
		Money,
		Relic,
		Shield,
		ResourceTypeMax,
	}
	
	/// <summary>
	/// 유니티에서 정의되어 있는 클래스에 대한 수행 우선순위를 설정합니다.
	/// </summary>
	public enum eScriptExecutionOrder
	{
		/// <summary>
		/// Lower values run earlier in Unity's update order, so GameTime at -400 runs before every
		/// other listed script.
		/// </summary>
		GameTime =					-400,
		/// <summary>
		/// Gaps of 5 between values leave room to insert new scripts between existing ones without
		/// renumbering.
		/// </summary>
		ReplayManager =				 -50,
		CampainController =			 -45,
		Ground =					 -40,
		CharacterManager =			 -35,
		CharacterAIPath =			 -30,
		Unit =						 -25,
		Building =					 -20,
		AnimationEventTrigger =		 -15,
	}


	/// <summary>
	/// Only the first member is set to 0; the rest follow as 1, 2 and so on by position.
	/// </summary>
	public enum eShopCategory {
		Construct	= 0
		,	Hero
		,	Resource
	}

	public enum eShopConstructCategory {
		Defense	= 0
		,	Unit
		,	Resource
		,	Statue
		,	Deco
	}

	public enum eShopHeroCategory {
		Summons	= 0
		,	Hire
	}

	public enum eShopResourceCategory {
		Gem	= 0
		,	Gold
		,	Scroll
		,	Subscription
	}

	public enum eSkillAreaForm
	{
		None,
		Square,
		Square2,
		Circle,
		Triangle,
	}

	/// <summary>
	/// Values are implicit, so new functions must be appended before Dummy or stored numbers shift
	/// meaning.
	/// </summary>
	public enum eSkillFunction
	{
		None,
		AttackPower_P,
		AttackPower_N,
		AttackPower_Override_P,
		AttackPower_Normal_P,			/// X% 증가된 공격력으로 일반공격 효과 발생
		AttackPower_Skill_P,			/// X% 증가된 공격력으로 스킬공격 효과 발생
		AttackPower_Specific_P,			/// X% 증가된 공격력으로 특정 타입 효과 발생
		AttackPower_HeroCount_Diff_P,
		AttackDistance_P,
		AttackSpeed_P,
		AttackCountLimitReset,
		CriticalRate_N,
		CriticalDamage_P,
		HitRate_N,
		DodgeRate_N,
		MoveSpeed_P,
		HP_P,
		HP_N,
		HP_Override_P,
		Heal_ApplyRate_P,
		Heal_P,
		Heal_N,
		Heal_AttackPower_P,
		Damage_ApplyRate_P,
		DamageNormal_ApplyRate_P,
		Damage_P,
		Damage_N,
		Damage_HPMax_P,
		Skill_ApplyRate_P,
		Bloody,
		ReflectionNormalAttack,
		MakeDecoy,
		MakePawn,
		Provoke,
		Teleport,
		Invisible,
		Invincible,
		SiegeMode,
		RushForward,
		RushForwardBack,
		RushLookCurveForward,
		RushLookCurveForwardBack,
		Rebirth_P,
		Rebirth_N,
		Rebirth_Reservation_P,
		Rebirth_Reservation_N,
		MakePet,
		Faint,
		Fetter,
		Transform,
		Debuff_ApplayRate_P,
		Debuff_Clear,
		Debuff_Prevention,
		Debuff_Prevention_Provoke,
		Debuff_Prevention_Faint,
		Totem,
		Chain,
		LaserBurn,
		PawnMaker,
		Mark,
		Rage_P,
		Rage_N,
		ActiveSkill_Cooldown_P,
		ActiveSkill_Cooldown_N,
		ActiveSkill_Trigger,
		ActiveSkill_Silence,
		Charm,
		NeverDie,
		LimitDamage_P,
		Kill,
		KnockBack,
		Dummy,
		NONE = None,
	}

	public enum eSkillTarget
	{
		None,
		OwnerHero,
		CurrentTarget,
		Caster,
		CasterMelee,
		CasterRanged,
		CasterMinions,		// 시전자 일반병사 팀
		CasterDecoys,		// 시전자 허수아비 팀
		CasterPet,			// 시전자 펫 팀
		CasterPawns,
		MyHeroes,
		MyHeroesExceptCaster,
		MyGenuineHeroes,
		MyGenuineHeroesExceptCaster,
		MyDeadHeroes,
		MyMinions,			// 펫 제외한 일반병사+허수아비 팀
		MyAllMinions,		// 펫 포함한 일반병사+허수아비 팀
		MyUnits,
		MyPawns,
		MyBuildings,
		EnemyHeroes,
		EnemyGenuineHeroes,
		EnemyMinions,
		EnemyUnits,
		Enemy,
		EnemyExceptWall,
		EnemyHeroPriority,
		EnemyBuildings,
		EnemyWalls,
		EnemyArenaHall,
		CasterSelf = Caster,
	}

	public enum eSkillTargetFilter
	{
		None,
		BoundCollision,
		MinionWarrior,
		MinionArcher,
		MinionMage,
		MinionFly,
		PawnDarkLady,
		MainHall,
		HeroHall,
		MyHeroHall,
		Defense,
	}

	public enum eSkillTargetOrder
	{
		None,
		HPAsc,
		HPDesc,
		DistAsc,
		DistDesc,
		DeadTimeAsc,
		DeadTimeDesc,
	}

	public enum eSoundType {
		AttackFire,
		AttackStart,
		AttackHit,
		AttackLaser,
		ActiveSkill,
		SiegeModeAttackFire,
		SiegeModeAttackHit,
	}

	public enum eSpawnPosition {
		None,
		N,
		S,
		E,
		W,
		NE,
		NW,
		SE,
		SW,
		R,
	}

	public enum eTeamPart {
		Main,
		Aid,
	}

	/// <summary>
	/// TownIndexMax is 3, the number of town slots.
	/// </summary>
	public enum eTownIndex
	{
		MyTown1,
		MyTown2,
		MyTown3,
		TownIndexMax,
	}

	public enum eTownMode
	{
		MyTown,
		OtherTown,
		/// <summary>
		/// Never set; no town runs it.
		/// </summary>
		Attack,
		My = MyTown,
		Normal = MyTown,
	}

	/// <summary>
	/// 아이템 사용 결과
	/// </summary>
	public enum eUseItemResult
	{
		OK,
		NOT_ENOUGH_QUANTITY,        /// 수량부족, [메일함 예외]
		NOT_ENOUGH_HERO_SLOT,       /// 보유가능 영웅수 초과
		UNKNOWN_ITEM,
		ERROR,
	}

	public enum eWallCheckMethod
	{
		Pass,
		Obstacle_Melee,
		Obstacle_Ranged,
		ZeroVectorEndCheck = Obstacle_Melee,
		DestinationPointEndCheck = Obstacle_Ranged,
	}

	/// <summary>
	/// Command bar buttons; the button icon is chosen from this.
	/// </summary>
	public enum CommandItemType
	{
		Create,
		HeroAssignment,
		HeroAssignmentForArena,
		HeroRevive,
		CreateCancel,
		UpgradeCancel,
		Info,
		Upgrade,
		WallLineUpgrade,
		DevUpgrade,
		DevWallLineUpgrade,
		UpgradeFinish,
		Collect,
		WallLineSelect,
		WallLineRotate,
		ArmorUpgrade,
		Arena,
		Guild,
		Ruins,
		Magic,
	}

	/// <summary>
	/// Tabs of the hero info screen, in tab order; the tab count is the member count.
	/// </summary>
	public enum HeroInfoCategory
	{
		Info,
		Minion,
	}

	/// <summary>
	/// Item table type; stringValue and intValue are read according to it.
	/// </summary>
	public enum ItemType
	{
		Resource,
		Hero,
		HeroTicket,
		EXP,
		GoldCharge,
	}
}
