/*
 * Declares result codes for game server requests such as arena and raid battles, buildings, guild
 * joins, nicknames, shop purchases and player login. In every enum the first member, value zero,
 * is the success case, so a zero-initialised result reads as success.
 */
namespace TalvoVia.C2S
{
	public enum peArenaBattleResult {
		OK,
		ARENA_HALL_NOT_FOUND,
		OPPONENT_NOT_EXISTS,
		NOT_ENOUGH_COST,
		CACHE_EXPIRED,
		ARENA_END_SEASON,
		SUCCESS = OK,
	}
	
	public enum peBuildingResult {
		OK,
		DATA_ERROR,
		NOT_ENOUGH_RESOURCE,
		OVER_COUNT_MAX,
		BUILDER_BUSY,
		INVALID_STATUS,
		MAIN_HALL_LEVEL_LOW
	}
	
	public enum peGuildJoinResult {
		OK,					// 가입 성공
		JOIN_WAIT,			// 가입 대기중
		REJOIN_WAIT,		// 가입 후 탈퇴한 경우 재가입 대기시간이 남은 경우
		UNGRATIFIED_TROPHY,	// 트로피 기준 미충족
		MEMBER_OVER,		// 인원 초과
		SUCCESS = OK,
	}
	
	public enum peNicknameSetResult {
		Success,
		Duplicated,
		InvalidChar,
		InvalidWord,
		InvalidForm,
		NotEnoughCost,
		/// <summary>
		/// Done and None both alias Success, so all three equal 0 and a switch can list only one of
		/// them.
		/// </summary>
		Done = Success,
		None = Success,
	}
	
	public enum peOtherTownResult {
		OK,
		OPPONENT_NOT_EXISTS,
	}
	
	public enum pePlayerCreateResult {
		OK,
	}
	
	public enum pePlayerLoginResult {
		OK,
		NEW,
		UNDER_ATTACK,
	}
	
	public enum peRaidBattleResult {
		OK,
		OPPONENT_NOT_EXISTS,
		NOT_ENOUGH_COST,
		CACHE_EXPIRED,
	}
	
	public enum peRaidReplayResult {
		OK,
		RAID_NOT_FOUND,
		REPLAY_UNAVAILABLE,
	}
	
	public enum peShopItemPurchaseResult {
		OK,
		DATA_ERROR,
		NOT_ENOUGH_COST,
		NOT_ENOUGH_HERO_SLOT,
		NO_FREE_PURCHASE,
		ERROR,
		SUCCESS = OK,
	}
}
