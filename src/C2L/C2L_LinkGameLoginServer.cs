using System.Collections.Generic;

namespace TalvoVia.C2L
{
    /// <summary>
    /// Derives from CognitoLoginRequest, so identityId and applicationIdentifier are sent as well.
    /// </summary>
    public class ProviderLoginRequest : CognitoLoginRequest
    {
        /// <summary>
        /// Provider name mapped to its login token.
        /// </summary>
        public Dictionary<string, string> logins;
        public GameCenterAuth gameCenterAuth;

        /// <summary>
        /// Only meaningful for the Google and iOS OpenID Connect providers.
        /// </summary>
        public eIdentityProvider newProvider;   // 로그인 할 OpenID Connect로 Google 및 IOS 로그인 공급자의 경우에만 유효합니다.
    }

    public class KakaoLoginRequest : CognitoLoginRequest
    {
        public string tokenType;    // 토큰 유형
        public string accessToken;  // 발급받은 access token
    }

    public class GuestLoginRequest : CognitoLoginRequest { }

    public class CognitoLoginRequest
    {
        public string identityId;
        public string applicationIdentifier;
    }

    public class CognitoLoginResponse
    {
        public peCognitoLoginResponse result;
        public string error;

        /// <summary>
        /// Null when first login is possible; otherwise the login links already held by the
        /// identity.
        /// </summary>
        public List<string> oldLogins;                 // 최초 로그인이 가능하면 null. 최초 로그인이 불가능하면 기존 로그인 관계 목록.
        public string newIdentityId;                   // 새로운 Identity Id

        /// <summary>
        /// Valid only when the tracking system is in use.
        /// </summary>
        public ConnectedAccountResponse connectedAccount;   // 아이템 및 계정 정보. 트랙킹 시스템이 적용되어 있을때만 유효.
    }
}
