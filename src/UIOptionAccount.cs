/*
 * Shows which identity providers are linked to the account, and handles the result of linking one.
 * Awake wires each visible provider button to OnClickProvider. RefreshIdentityState recolours and
 * relabels the buttons from GameSetting.Instance.logins. OnIdentityProviderLogin takes each
 * provider's sign-in result and gathers the credentials in providerLoginRequest across calls. It
 * sends them to the server only once the saved login set is covered, and the reply then updates
 * GameSetting and the buttons. Unlinking goes through TurnOffAuthService, and BlockOptionPopup
 * releases the option popup when a reply or a failure arrives.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TalvoVia
{
    public class UIOptionAccount : MonoBehaviour
    {
        /// <summary>
        /// Serializable so the inspector can assign go for each provider; provider and connected
        /// are not serialized and are set in code by Awake and RefreshIdentityState.
        /// </summary>
        [System.Serializable]
        public class AuthServiceInfo
        {
            public GameObject go;

            public bool connected { get; set; }

            public eIdentityProvider provider { get; set; }

            /// <summary>
            /// The connected flag is stored every time, but the look only changes while go exists
            /// and is active: white with the connected text, or gray with the disconnected text.
            /// </summary>
            public void SetConnected(bool con)
            {
                connected = con;

                if (go && go.activeSelf)
                {
                    UISprite sprite = go.GetComponent<UISprite>();
                    if (sprite)
                    {
                        sprite.color = con ? Color.white : Color.gray;
                    }

                    UILabel label = go.GetComponentInChildren<UILabel>();
                    if (label)
                    {
                        label.text = con ? Localization.GetText("UI_CONNECTED") : Localization.GetText("UI_DISCONNECTED");
                    }
                }
            }
        }

        public AuthServiceInfo google;
        public AuthServiceInfo gameCenter;
        public AuthServiceInfo facebook;
        public AuthServiceInfo kakao;

        /// <summary>
        /// Set by Start so that OnEnable skips the refresh on the first enable, which Unity runs
        /// before Start.
        /// </summary>
        protected bool isStarted;

        /// <summary>
        /// Counts Google retries after a not-authorized reply; it is reset to 0 on a successful
        /// reply and caps retries at five.
        /// </summary>
        protected int googleErrorCount;

        /// <summary>
        /// Built up across OnIdentityProviderLogin calls and cleared after a final reply; it is
        /// kept on the retry path so RetryGoogleLogin can reuse the stored token.
        /// </summary>
        protected C2L.ProviderLoginRequest providerLoginRequest;
        /// <summary>
        /// Providers reported in the current round, in arrival order, with no duplicates; the first
        /// entry becomes newProvider in the request.
        /// </summary>
        protected List<eIdentityProvider> providerLoginList;

        protected void OnEnable()
        {
            // Skipped until Start has run, so later enables of the option page re-read the saved
            // logins.
            if (isStarted)
            {
                RefreshIdentityState();
            }
        }

        protected void Awake()
        {
            // Game Center is hidden before the wiring loop below runs, so its button gets no click
            // trigger.
            google.go.SetActive(true);
            gameCenter.go.SetActive(false);

            google.provider = eIdentityProvider.Google;
            gameCenter.provider = eIdentityProvider.GameCenter;
            facebook.provider = eIdentityProvider.Facebook;
            kakao.provider = eIdentityProvider.Kakao;

            // The array order matches listIndex, which the click closures use to find their entry.
            AuthServiceInfo[] list = new AuthServiceInfo[] { google, gameCenter, facebook, kakao };
            for (int i = 0; i < list.Length; i++)
            {
                GameObject button = list[i].go;
                // Missing or inactive buttons get no trigger.
                if (button == null || button.activeSelf == false)
                    continue;

                UIEventTrigger trigger = NGUITools.AddMissingComponent<UIEventTrigger>(button);
                if (trigger)
                {
                    // The loop variable is copied into listIndex so each closure keeps its own
                    // index rather than the final value of i.
                    int listIndex = i;
                    EventDelegate.Set(trigger.onClick, () =>
                    {
                        this.OnClickProvider(list[listIndex]);
                    });
                }
            }
        }

        protected void Start()
        {
            // The flag is set first so the OnEnable call below performs the initial refresh.
            isStarted = true;
            OnEnable();
        }

        public void RefreshIdentityState()
        {
            // A provider counts as connected exactly when it appears in the saved login list.
            List<eIdentityProvider> logins = GameSetting.Instance.logins;
            google.SetConnected(logins.Contains(eIdentityProvider.Google));
            gameCenter.SetConnected(logins.Contains(eIdentityProvider.GameCenter));
            facebook.SetConnected(logins.Contains(eIdentityProvider.Facebook));
            kakao.SetConnected(logins.Contains(eIdentityProvider.Kakao));
        }

        /// <summary>
        /// Maps a provider to its button entry; Kakao and any other value fall to default and yield
        /// null.
        /// </summary>
        protected AuthServiceInfo GetAuthService(eIdentityProvider provider)
        {
            switch (provider)
            {
                case eIdentityProvider.Google:
                    return google;

                case eIdentityProvider.GameCenter:
                    return gameCenter;

                case eIdentityProvider.Facebook:
                    return facebook;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Only a connected entry is acted on, and clicking a disconnected button does nothing
        /// here. Game Center stays linked and shows a message instead.
        /// </summary>
        public void OnClickProvider(AuthServiceInfo authService)
        {
            if (authService.connected)
            {
                if (authService.provider == eIdentityProvider.GameCenter)
                {
                    SystemMessageUI.Show(Localization.GetText("UI_GAME_CENTER_CANT_TURN_OFF"));
                    return;
                }

                TurnOffAuthService(authService);
            }
        }

        /// <summary>
        /// On success, param[0] is the provider token, and for Game Center param[0..4] are player
        /// id, public key URL, signature, salt and a long timestamp. On failure, param[0] is an
        /// error code string. A wrong cast throws and is caught below.
        /// </summary>
        protected void OnIdentityProviderLogin(AuthServiceInfo authService, bool forConnect, bool result, params object[] param)
        {
            if (result)
            {
                if (authService == kakao)
                {
                }
                else
                {
                    try
                    {
                        // Created lazily so credentials from several providers in one round go
                        // into one request.
                        if (providerLoginRequest == null)
                        {
                            providerLoginRequest = new C2L.ProviderLoginRequest();
                        }
                        if (providerLoginList == null)
                        {
                            providerLoginList = new List<eIdentityProvider>();
                        }
                        string providerName = Util.GetAuthProviderName(authService.provider);
                        Dictionary<string, string> logins = new Dictionary<string, string>() { { providerName, (string)param[0] } };
                        // Game Center sends its own signed auth record, while other providers put
                        // their token into the logins dictionary keyed by provider name; a repeat
                        // call for the same name overwrites the earlier token.
                        if (authService.provider == eIdentityProvider.GameCenter)
                        {
                            var auth = new C2L.GameCenterAuth();
                            auth.playerId = (string)param[0];
                            auth.bundleId = Application.bundleIdentifier;
                            auth.publicKeyUrl = (string)param[1];
                            auth.signature = (string)param[2];
                            auth.salt = (string)param[3];
                            auth.timestamp = (long)param[4];

                            providerLoginRequest.gameCenterAuth = auth;
                        }
                        else
                        {
                            if (providerLoginRequest.logins == null) { providerLoginRequest.logins = new Dictionary<string, string>(); }
                            providerLoginRequest.logins[providerName] = (string)param[0];
                        }

                        UnityEngine.Debug.LogFormat("Provider : {0}", authService.provider);

                        // The provider is saved to GameSetting once and persisted right away.
                        if (!GameSetting.Instance.logins.Contains(authService.provider))
                        {
                            GameSetting.Instance.logins.Add(authService.provider);
                            GameSetting.Save();
                        }
                        if (!providerLoginList.Contains(authService.provider))
                        {
                            providerLoginList.Add(authService.provider);
                        }

                        providerLoginRequest.identityId = GameSetting.Instance.identityId;
                        providerLoginRequest.applicationIdentifier = Application.bundleIdentifier;

                        // The request is sent when a guest account is being upgraded, or when
                        // every saved login has reported in this round. Example: saved logins
                        // {Google, Facebook} with only Google reported gives counts 2 and 1, so
                        // nothing is sent; once Facebook reports, both counts are 2 and the
                        // request goes out with newProvider Google.
                        if (GameSetting.Instance.logins.Contains(eIdentityProvider.Guest) ||
                            GameSetting.Instance.logins.Count == providerLoginList.Count)
                        {
                            providerLoginRequest.newProvider = providerLoginList[0];

                            Singleton<Network>.Instance.SendPacketAsync<C2L.ProviderLoginRequest, C2L.CognitoLoginResponse>(providerLoginRequest, (request, response) =>
                            {
                                // The option popup is released on every reply, whatever its
                                // result.
                                BlockOptionPopup(false);

                                if (response.result == C2L.peCognitoLoginResponse.COGNITO_OK)
                                {
                                    // The round's state is cleared so the next link starts a fresh
                                    // request.
                                    providerLoginRequest = null;
                                    providerLoginList = null;

                                    googleErrorCount = 0;

                                    // When the server reports an existing connected account,
                                    // PopupAccountSync takes over and the guest conversion and
                                    // refresh below are skipped.
                                    if (response.connectedAccount != null && response.connectedAccount.isExists)
                                    {
                                        PopupUI.CreateAsync<PopupAccountSync>(response, authService.provider);
                                        return;
                                    }

                                    // A guest account takes the new identity id from the server
                                    // and drops the Guest login.
                                    if (GameSetting.Instance.logins.Contains(eIdentityProvider.Guest))
                                    {
                                        GameSetting.Instance.identityId = response.newIdentityId;
                                        GameSetting.Instance.logins.Remove(eIdentityProvider.Guest);
                                        GameSetting.Save();
                                    }

                                    RefreshIdentityState();
                                }
                                else
                                {
                                    // A not-authorized Google reply is retried while fewer than
                                    // five retries have run; the request state is kept for
                                    // RetryGoogleLogin.
                                    if (response.result == C2L.peCognitoLoginResponse.COGNITO_NOT_AUTHORIZED &&
                                        authService.provider == eIdentityProvider.Google && googleErrorCount < 5)
                                    {
                                        StartCoroutine(RetryGoogleLogin());
                                        return;
                                    }

                                    providerLoginRequest = null;
                                    providerLoginList = null;

                                    // The failed provider is removed from the saved logins and the
                                    // buttons are refreshed before the error box appears.
                                    TurnOffAuthService(authService);

                                    if (response.result == C2L.peCognitoLoginResponse.COGNITO_ERROR)
                                    {
                                        // Confirming either error box loads the title scene; other
                                        // results map to a localization key built from the result
                                        // name.
                                        PopupMessageBox.Show(Localization.GetText("UI_ERROR"), Localization.GetTextFormat("UI_COGNITO_ERROR", response.error), eMessageBoxType.OK, Singleton<GameMain>.Instance.LoadTitleScene);
                                    }
                                    else
                                    {
                                        PopupMessageBox.Show(Localization.GetText("UI_ERROR"), Localization.GetText("UI_" + response.result.ToString()), eMessageBoxType.OK, Singleton<GameMain>.Instance.LoadTitleScene);
                                    }
                                }
                            }, PacketSendType.Default);
                        }
                        else
                        {
                            // While the set is not yet covered, the first saved login other than
                            // this provider is passed to OnClickProvider, if it maps to a button.
                            foreach (eIdentityProvider login in GameSetting.Instance.logins)
                            {
                                if (login != authService.provider)
                                {
                                    AuthServiceInfo authServiceInfo = GetAuthService(login);
                                    if (authServiceInfo != null)
                                    {
                                        OnClickProvider(authServiceInfo);
                                    }
                                    // The loop stops after the first differing login even when
                                    // GetAuthService returns null for it.
                                    break;
                                }
                            }
                        }
                    }
                    catch (System.Exception e)
                    {
                        // Any exception in this branch, including a bad param cast, is shown as a
                        // message and unblocks the popup.
                        SystemMessageUI.Show(e.Message);
                        BlockOptionPopup(false);
                    }
                }
            }
            else
            {
                // On failure the provider is dropped from the saved logins; a code of "cancel"
                // closes silently, and any other code is shown in an error box.
                BlockOptionPopup(false);
                GameSetting.Instance.RemoveLogin(authService.provider);

                string code = (string)param[0];
                if (code != "cancel")
                {
                    PopupMessageBox.Show(Localization.GetText("UI_ERROR"), code, eMessageBoxType.OK, null);
                }
            }
        }

        /// <summary>
        /// Waits two seconds, then replays the success path with the Google token stored in
        /// providerLoginRequest. The counter rises after the replay call, so it is 1 after the
        /// first retry and reaches 5 after at most five retries.
        /// </summary>
        private IEnumerator RetryGoogleLogin()
        {
            yield return new WaitForSeconds(2f);
            OnIdentityProviderLogin(google, true, true, providerLoginRequest.logins[Util.GetAuthProviderName(eIdentityProvider.Google)]);
            googleErrorCount++;
        }

        /// <summary>
        /// Turning off only edits the saved login list and redraws the buttons; no server call is
        /// made here.
        /// </summary>
        protected void TurnOffAuthService(AuthServiceInfo authService)
        {
            GameSetting.Instance.RemoveLogin(authService.provider);
            RefreshIdentityState();
        }

        protected void BlockOptionPopup(bool block)
        {
            // Does nothing when no PopupOption is currently open.
            PopupOption popupOption = Singleton<UIManager>.Instance.GetUI<PopupOption>();
            if (popupOption)
            {
                popupOption.Block(block);
            }
        }
    }
}
