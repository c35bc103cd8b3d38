/*
 * Declares result codes for identity checks and login steps; in each enum the first member, value
 * zero, is the success case.
 */
namespace TalvoVia.C2L {
	public enum eIdentityCheckResult {
		OK,
		NOT_EXISTS,
		ERROR
	}
	
	public enum peCognitoLoginResponse {
		OK,
		COGNITO_INVALID_TOKEN,
		COGNITO_EXTERNAL_SERVICE_ERROR,
		COGNITO_NOT_AUTHORIZED,
		COGNITO_NOT_FOUND,
		COGNITO_CONFLICT,
		COGNITO_ERROR,
		/// <summary>
		/// Alias for OK with the same value, 0, so a switch cannot list both as separate cases.
		/// </summary>
		COGNITO_OK = OK,
	}


	public enum peLoginResult {
		Success,
		Blocked,
		WaitWithDrawal,
		Maintenance,
		NeedUpdate,
		NoAvailableGameServer,
		UserLimit,
		SessionExpired,
		NotExistIdentityId,
		NotExistBetakey,
		BetakeyExpired,
		BetakeyNoCount,
		IdentityIdVerifyFailed,
		ConnectionFailed,
		OK = Success,
	}
}
