/*
 * Drives the title screen startup: it checks connectivity, picks patch and game servers from a
 * bundled JSON list, downloads changed asset bundles, and loads localization and game data. It
 * then walks the account login chain. The chain runs from Google Play Games sign-in (or a guest
 * fallback) to an identity id saved in GameSetting, then a game server login, a player login and
 * finally a town info request, each started from the previous step's network callback. Most
 * failures show a message box whose OK reloads the title scene, which restarts the whole sequence.
 * mServerList, mIsPatchCompleted and the persisted GameSetting values are the state shared between
 * the steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

using UnityEngine;
using TalvoVia;
using TalvoVia.C2S;
using TalvoVia.C2L;

namespace TalvoVia
{
	public class TitleScene : Scene
	{
		/// <summary>
		/// Start replaces any existing TitleUI, so each title scene load works with one fresh
		/// instance.
		/// </summary>
		public TitleUI ui;

		/// <summary>
		/// Reused across provider logins, so entries added to its logins map and its game center
		/// block stay in place for later requests in the same scene.
		/// </summary>
		C2L.ProviderLoginRequest mProviderLoginRequest = new C2L.ProviderLoginRequest ();
		/// <summary>
		/// Number of bundles to download in this patch run; the progress bar and the "x of y"
		/// status read it, and it is set to -1 when a download gives up.
		/// </summary>
		int mPatchFileNum;
		/// <summary>
		/// Only PatchAssetBundle sets this; Start checks it to choose between loading data and
		/// showing the patch failure box.
		/// </summary>
		bool mIsPatchCompleted;
		ServerList mServerList;

		/// <summary>
		/// Counts Google retries after a not-authorized response; it is never reset within the
		/// scene, so at most five retries happen per title scene load.
		/// </summary>
		int googleErrorCount;

		IEnumerator Start ()
		{
			Singleton<GameMain>.Instance.PlayMusic (eMusicMode.Title, true);

			// A TitleUI left from a previous load is destroyed first, so reloading the title scene
			// does not stack two UIs.
			ui = Singleton<UIManager>.Instance.GetUI<TitleUI> ();
			if (ui != null)
			{
				Singleton<UIManager>.Instance.Destroy (ui);
			}

			ui = Singleton<UIManager>.Instance.Create<TitleUI> ("Prefabs/UI/TitleUI");

			// With no network the box's OK reloads the title scene, so the app keeps returning
			// here until connectivity comes back.
			if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				PopupMessageBox.Show (string.Empty, Localization.GetText ("UI_INTERNET_NOT_REACHABLE"), eMessageBoxType.OK
					, Singleton<GameMain>.Instance.LoadTitleScene);
				yield break;
			}

			// Must run before InitializeAssetBundle, which reads mServerList and the patch server
			// index chosen here.
			InitializeServerList ();

			ui.SetStatusLabel (Localization.GetText ("UI_PATCH_PREPARE"));

			yield return StartCoroutine (InitializeAssetBundle ());
			yield return StartCoroutine (PatchAssetBundle ());

			// Stays false if the bundle manager returns no patch info or a download fails five
			// times.
			if (mIsPatchCompleted)
			{
				yield return new WaitForSeconds (0.2f);

				// Runs only after a completed patch, so text and data loading follow any bundle
				// downloads.
				Localization.Load ();

				yield return StartCoroutine (Singleton<DataManager>.Instance.Load ());

				yield return new WaitForSeconds (0.2f);

				ui.SetStatusLabel (string.Empty);

				InitializeLogin ();
			}
			else
			{
				PopupMessageBox.Show (string.Empty, Localization.GetText ("UI_PATCH_FAILED"), eMessageBoxType.OK, Singleton<GameMain>.Instance.LoadTitleScene);
			}
		}

		/// <summary> 서버 리스트 초기화 및 서버 정보 설정 </summary>
		void InitializeServerList ()
		{
			TextAsset textAsset = Resources.Load<TextAsset> ("ServerList");
			if (textAsset != null)
			{
				// If the resource is missing, mServerList stays null, the block below is skipped
				// and Network is never given a server.
				mServerList = JsonConvert.DeserializeObject <ServerList> (textAsset.text);
			}

			if (mServerList != null)
			{
				// An index of -1 means none has been saved yet; an index past the list end, such
				// as 3 with two entries, is also replaced, and the new choice is persisted.
				if (GameSetting.Instance.patchServerIndex == -1 || GameSetting.Instance.patchServerIndex >= mServerList.patchServers.Count)
				{
					if (mServerList.patchServers.Count > 0)
					{
						GameSetting.Instance.patchServerIndex = 1; /* revision 1 == distribution */
						GameSetting.Save ();
					}
				}

				if (GameSetting.Instance.gameServerIndex == -1 || GameSetting.Instance.gameServerIndex >= mServerList.gameServers.Count)
				{
					if (mServerList.gameServers.Count > 0)
					{
						GameSetting.Instance.gameServerIndex = 1; /* revision 1 == distribution */
						GameSetting.Save ();
					}
				}

				// The chosen game server's uri goes to Network, and both names go to labels 0
				// (patch) and 1 (game).
				ServerConnectInfo patchServer = mServerList.patchServers[GameSetting.Instance.patchServerIndex];
				ServerConnectInfo gameServer = mServerList.gameServers[GameSetting.Instance.gameServerIndex];

				ui.SetServerLabel (0, patchServer.name);
				ui.SetServerLabel (1, gameServer.name);

				Network.Instance.InitServer (gameServer.uri);
			}
		}

		/// <summary> 로그인 프로세스 </summary>
		void InitializeLogin ()
		{
			// Without a saved identity id the player must sign in through the platform; otherwise
			// the saved id is used directly.
			if (string.IsNullOrEmpty (GameSetting.Instance.identityId))
			{
				ShowLoginProviders (true);
			}
			else
			{
				EnterToGame ();
			}
		}

		void EnterToGame ()
		{
			ui.SetIdentityId (GameSetting.Instance.identityId);

			// With autoLogin the game server login starts at once; otherwise the scene waits on
			// the start button.
			if (GameSetting.Instance.autoLogin)
			{
				GameServerLoginRequest ();
			}
			else
			{
				ui.ShowGameStartButton (true);
			}
		}

		public void ShowLoginProviders (bool show)
		{
			if (show)
			{
				// The sign-in result arrives in LoginCallBackGPGS.
				GPGS.H.LoginGPGS (LoginCallBackGPGS);
			}
			else
			{
				ui.HideLoginTable ();
			}
		}

		public void LoginCallBackGPGS (bool result) 
		{
			GPGS.H.bLogin = result;

			if(result == true)
			{
				/*
					과거 AWS에 저장되어있던 유저들의 AWS IdentityID을 잊어버려서
					Social.localUser.id 값을 이용해 생성해준다.
				*/

				string idStr = Social.localUser.id;
				// Pads the platform user id with 'a' up to 37 characters so every Substring below
				// stays in range; index 0 is skipped and characters past index 20 are never used.
				// For example, "g0123456789" becomes itself followed by 26 'a's.
				for(int i=idStr.Length; i<37; i++) 
				{
					idStr = idStr + "a";
				}

				string part1 = idStr.Substring (1, 7);
				string part2 = idStr.Substring (8, 4);
				string part3 = idStr.Substring (12, 4);
				string part4 = idStr.Substring (16, 4);
				string part5 = idStr.Substring (20, 1);

				// Continuing the example, the parts are "0123456", "789a", "aaaa", "aaaa" and "a",
				// giving the fixed prefix then "a0123456-789a-aaaa-aaaa-aaaaaaaaaaaa". The same
				// platform id always yields the same identity id.
				GameSetting.Instance.identityId = string.Format("ap-northeast-2:a{0}-{1}-{2}-{3}-{4}aaaaaaaaaaa", part1, part2, part3, part4, part5);
				GameSetting.Save ();

				GameServerLoginRequest ();
				Debug.Log(string.Format("LoginCallBackGPGS : Social.localUser.id: {0}", Social.localUser.id));
			}
			else
			{
				// After a failed sign-in the login table is shown with only the guest slot wired;
				// the other four slots are null.
				EventDelegate guestLoginEvent = new EventDelegate(() =>
					{
						IdentityProviderLogin (eIdentityProvider.Guest);
					});

				// 비정상적인 종료 방지.
				// Guest 로그인을 실행하고 LoginCallBackGPGS에서 result가 false인지 아닌지 파악해서 한번에 제어.
				ui.ShowLoginTable (null, null, null, null, guestLoginEvent);
				Debug.Log("LoginCallBackGPGS = FAIL, go GuestLogin");
			}
		}

		void IdentityProviderLogin (eIdentityProvider identityProvider)
		{
			// Hides the login table before any provider work starts.
			ShowLoginProviders (false);

			Debug.Log ("IdentityProviderLogin : " + identityProvider);
			ui.SetStatusLabel (Localization.GetText ("UI_PLATFORM_CONNECT"));

			// Only the guest provider is handled here; any other provider just hides the table and
			// sets the status text.
			if (identityProvider == eIdentityProvider.Guest)
			{
				// 기존 로그인 계정있으면 바로 로그인, 없으면 게스트 로그인
				if (string.IsNullOrEmpty (GameSetting.Instance.identityId))
				{
					GuestIdentityRequest ();
				}
				else
				{
					EnterToGame ();
				}
			}
		}

		/// <summary>
		/// Param carries provider data on success and an error message at index 0 on failure.
		/// </summary>
		void OnIdentityProviderLogin (eIdentityProvider identityProvider, bool result, params object [] param)
		{
			if (result)
			{
				// A successful Kakao result sends no request here.
				if (identityProvider != eIdentityProvider.Kakao)
				{
					// Game Center passes five values in order: player id, public key url,
					// signature, salt and a long timestamp; the casts throw if the order or types
					// differ.
					if (identityProvider == eIdentityProvider.GameCenter)
					{
						GameCenterAuth gameCenterAuth = new GameCenterAuth ();
						gameCenterAuth.playerId		= (string) param [0];
						gameCenterAuth.bundleId		= Application.bundleIdentifier;
						gameCenterAuth.publicKeyUrl = (string) param [1];
						gameCenterAuth.signature	= (string) param [2];
						gameCenterAuth.salt			= (string) param [3];
						gameCenterAuth.timestamp	= (long) param [4];
						mProviderLoginRequest.gameCenterAuth = gameCenterAuth;
					}
					else
					{
						if (mProviderLoginRequest.logins == null)
						{
							mProviderLoginRequest.logins = new Dictionary<string, string> ();
						}

						// Other providers add their token under the provider's auth name,
						// replacing any earlier token for the same name.
						string authProviderName = Util.GetAuthProviderName (identityProvider);
						mProviderLoginRequest.logins[authProviderName] = (string) param [0];
					}

					// Records the provider in the saved logins list only once, so duplicates are
					// never stored.
					if (!GameSetting.Instance.logins.Contains (identityProvider))
					{
						GameSetting.Instance.logins.Add (identityProvider);
						GameSetting.Save ();
					}
					
					ProviderLoginRequest (identityProvider);
				}
			}
			else
			{
				// A failed sign-in drops the provider from the saved logins before deciding where
				// to go next.
				GameSetting.Instance.RemoveLogin (identityProvider);

				string errorMessage = (string) param [0];
				if (errorMessage == "cancel")
				{
					// A cancel returns to provider sign-in for Facebook or when no identity is
					// saved; otherwise the existing identity carries on into the game.
					if (identityProvider == eIdentityProvider.Facebook || string.IsNullOrEmpty (GameSetting.Instance.identityId))
					{
						ShowLoginProviders (true);
					}
					else
					{
						EnterToGame ();
					}
				}
				else
				{
					PopupMessageBox.Show (Localization.GetText ("UI_ERROR"), errorMessage, eMessageBoxType.OK, null);
					Debug.LogErrorFormat ("[{0}Login] : {1}", identityProvider, errorMessage);
					ShowLoginProviders (true);
				}
			}
		}

		void ProviderLoginRequest (eIdentityProvider identityProvider)
		{
			// Sends the currently saved identity id, which may be empty, along with the bundle id
			// and any tokens collected in mProviderLoginRequest.
			mProviderLoginRequest.identityId = GameSetting.Instance.identityId;
			mProviderLoginRequest.applicationIdentifier = Application.bundleIdentifier;

			Network.Instance.SendPacketAsync<C2L.ProviderLoginRequest, C2L.CognitoLoginResponse> (mProviderLoginRequest, (request, response) =>
				{
					if (response.result == C2L.peCognitoLoginResponse.COGNITO_OK)
					{
						// When the device already has an identity and the server reports a
						// connected account that exists, the account sync popup handles it instead
						// of the saved id being overwritten.
						if (!string.IsNullOrEmpty (GameSetting.Instance.identityId) && response.connectedAccount != null && response.connectedAccount.isExists)
						{
							PopupUI.CreateAsync <PopupAccountSync> (response, identityProvider);
						}
						else
						{
							GameSetting.Instance.identityId = response.newIdentityId;
							GameSetting.Save ();
							EnterToGame ();
						}
					}
					else
					{
						///구글 로그인(코그니토) 오류라 판단: 구글로 로그인 요청시 Provider로그인 중 실패 사례 발생하여 2초 기다린 후 재시도. 단, 5회만.
						if (response.result == peCognitoLoginResponse.COGNITO_NOT_AUTHORIZED 
							&& identityProvider == eIdentityProvider.Google  
							&& googleErrorCount < 5)
						{
							// Each retry waits two seconds; googleErrorCount rises after each
							// resend, so the sixth not-authorized response falls through to the
							// error box.
							StartCoroutine (RetryGoogleLogin ());
							return;
						}

						GameSetting.Instance.RemoveLogin (identityProvider);
						if (response.result == peCognitoLoginResponse.COGNITO_ERROR)
						{
							PopupMessageBox.Show (Localization.GetText ("UI_ERROR"), Localization.GetTextFormat ("UI_COGNITO_ERROR", response.error), eMessageBoxType.OK, Singleton<GameMain>.Instance.LoadTitleScene);
						}
						else
						{
							// Other results use a text key built from the enum name; for example,
							// COGNITO_NOT_AUTHORIZED looks up "UI_COGNITO_NOT_AUTHORIZED".
							PopupMessageBox.Show (Localization.GetText ("UI_ERROR"), Localization.GetText ("UI_" + response.result.ToString ()), eMessageBoxType.OK, Singleton<GameMain>.Instance.LoadTitleScene);
						}
					}
				}, 
				PacketSendType.Default);
		}

		IEnumerator RetryGoogleLogin ()
		{
			yield return new WaitForSeconds (2.0f);
			ProviderLoginRequest (eIdentityProvider.Google);
			googleErrorCount++;
		}

		void GuestIdentityRequest ()
		{
			Debug.Log ("GuestIdentityRequest");

			ui.SetStatusLabel (Localization.GetText ("UI_COGNITO_IDENTITY"));

			GuestLoginRequest guestLoginRequest = new GuestLoginRequest ();
			guestLoginRequest.applicationIdentifier = Application.bundleIdentifier;

			Network.Instance.SendPacketAsync <GuestLoginRequest, CognitoLoginResponse> (guestLoginRequest, (request, response) =>
				{
					ui.SetStatusLabel (string.Empty);

					if (response.result == peCognitoLoginResponse.COGNITO_OK)
					{
						GameSetting.Instance.identityId = response.newIdentityId;
						// A fresh guest identity replaces the whole saved logins list with just
						// Guest.
						GameSetting.Instance.logins = new List <eIdentityProvider> () { eIdentityProvider.Guest };
						GameSetting.Save ();
									
						EnterToGame ();
					}
					else
					{
						GameSetting.Instance.RemoveLogin (eIdentityProvider.Guest);
						if (response.result == peCognitoLoginResponse.COGNITO_ERROR)
						{
							PopupMessageBox.Show (Localization.GetText ("UI_ERROR"), Localization.GetTextFormat ("UI_COGNITO_ERROR", response.error), eMessageBoxType.OK, Singleton<GameMain>.Instance.LoadTitleScene);
						}
						else
						{
							PopupMessageBox.Show (Localization.GetText ("UI_ERROR"), Localization.GetText ("UI_" + response.result.ToString ()), eMessageBoxType.OK, Singleton<GameMain>.Instance.LoadTitleScene);
						}
					}
				}, 
				PacketSendType.Default);
		}

		public void GameServerLoginRequest ()
		{
			// No identity id means no login can be made; the box's OK reloads the title scene.
			if (string.IsNullOrEmpty (GameSetting.Instance.identityId))
			{
				PopupMessageBox.Show (string.Empty, Localization.GetText ("UI_LOGIN_IDENTITY_EMPTY"), eMessageBoxType.OK, Singleton<GameMain>.Instance.LoadTitleScene);
				return;
			}

			// Exceptions thrown synchronously by LoginRequest are shown and logged; the server's
			// answer arrives later in GameServerLoginResponse.
			try
			{
				ui.SetStatusLabel (Localization.GetText ("UI_CONNECT_TO_SERVER"));

				Network.Instance.LoginRequest (GameSetting.Instance.identityId, GameServerLoginResponse);
			}
			catch (Exception e)
			{
				PopupMessageBox.Show (string.Empty, e.Message, eMessageBoxType.OK, Singleton<GameMain>.Instance.LoadTitleScene);
				Debug.LogError ("AutoLogin : " + e.Message);
			}
		}

		void GameServerLoginResponse (C2L.LoginResponse loginResponse)
		{
			ui.SetStatusLabel (string.Empty);

			if (loginResponse.result == C2L.peLoginResult.OK)
			{
				PlayerLoginRequest ();
			}
			else if(loginResponse.result == peLoginResult.NotExistIdentityId)
			{
				// An identity unknown to the game server gets a new guest identity, which then
				// flows back through EnterToGame.
				GuestIdentityRequest ();
			}
			else if (loginResponse.result == peLoginResult.NeedUpdate)
			{
				PopupMessageBox.Show (string.Empty,
					                 Localization.GetText ("UI_VERSION_NOT_MATCH"),
					                 eMessageBoxType.OK,
					                 Singleton<GameMain>.Instance.LoadTitleScene);

			}
			else
			{
				// Remaining results map to a key from the upper-cased enum name; a result named X
				// would give "UI_LOGIN_X".
				PopupMessageBox.Show (string.Empty,
					                Localization.GetText ("UI_LOGIN_" + loginResponse.result.ToString ().ToUpper ()),
					                eMessageBoxType.OK,
					                Singleton<GameMain>.Instance.LoadTitleScene);
			}
		}

		public void PlayerLoginRequest ()
		{
			ui.SetStatusLabel (Localization.GetText ("UI_PLAYER_LOGIN_REQUEST"));

			C2S.PlayerLoginRequest playerLoginRequest = new C2S.PlayerLoginRequest ();

			Network.Instance.SendPacketAsync <C2S.PlayerLoginRequest, C2S.PlayerLoginResponse> (playerLoginRequest, (playerRequest, playerResponse) =>
				{
					// Seconds by which the device UTC clock is ahead of the server time. For
					// example, device 12:00:05 against server 12:00:00 gives 5, and a slow device
					// clock gives a negative value.
					GameTime.timeGap = DateTime.UtcNow.Subtract (playerResponse.currentTime).TotalSeconds;
					
					switch (playerResponse.result)
					{
						case pePlayerLoginResult.OK:
						{
							Avatar.MakeFromPacket (playerResponse.avatarInfo);
							// If Avatar.Instance is still null after building from the packet, the
							// login is treated as failed and the box reloads the title scene.
							if (Avatar.Instance == null)
							{
								PopupMessageBox.Show (string.Empty,
								                    Localization.GetTextFormat ("UI_PLAYER_LOGIN_FAILED",
								                                              "error"),
								                    eMessageBoxType.OK,
								                    Singleton<GameMain>.Instance.LoadTitleScene);

								break;
							}
							
							MyTownInfoRequest ();
							break;
						}
						case pePlayerLoginResult.NEW:
						{
							ui.SetStatusLabel (Localization.GetText ("UI_TITLE_TO_PLAYER_CREATAION"));
							// A new player has no avatar yet, so the instance is cleared and the
							// game switches to player creation.
							Avatar.Instance = null;
							Singleton<GameMain>.Instance.SetMode (eGameMode.PlayerCreation);
							break;
						}
						case pePlayerLoginResult.UNDER_ATTACK:
						{
							// The popup gets the result value and a callback that repeats this
							// whole player login request.
							PopupUI.CreateAsync <PopupUnderAttack> (playerResponse.resultValue, new EventDelegate(PlayerLoginRequest));
							break;
						}
					}
				}, 
				PacketSendType.Default);
		}

		public void MyTownInfoRequest ()
		{
			ui.SetStatusLabel (Localization.GetText ("UI_TOWN_REQUEST"));
			Network.Instance.MyTownInfoRequest ();
		}

		/// <summary> 에셋번들 초기화 </summary>
		IEnumerator InitializeAssetBundle ()
		{
			Debug.Log ("[AssetBundle] Loading...");

			try
			{
				// If the list is null or the index is out of range, the exception is caught and a
				// box is shown, but initialization still continues below.
				ServerConnectInfo serverConnectInfo = mServerList.patchServers[GameSetting.Instance.patchServerIndex];
				AssetBundleManager.SetSourceAssetBundleURL (serverConnectInfo.uri);
			}
			catch (Exception e)
			{
				PopupMessageBox.Show (string.Empty, Localization.GetText ("UI_PATCH_SERVER_CONNECTION_FAILED"), eMessageBoxType.OK, null);
				Debug.LogErrorFormat ("[AssetBundle] Patch server info failed : {0}", e.Message);
			}

			// A null request means there is nothing to wait for.
			var request = AssetBundleManager.Initialize ();
			if (request != null)
				yield return StartCoroutine (request);

			Debug.Log ("[AssetBundle] Successfully loaded!");
		}

		/// <summary> 다운로드할 에셋번들 패치 </summary>
		IEnumerator PatchAssetBundle ()
		{
			Debug.Log ("[AssetBundle] Patch files...");

			Dictionary<string, Hash128> patchDictionary = AssetBundleManager.GetPatchInfo ();
			// Null patch info stops the run as a failure; an empty dictionary skips downloading
			// and counts as completed.
			if (patchDictionary == null)
			{
				mIsPatchCompleted = false;
				Debug.Log ("[AssetBundle] Patch failed!");
				yield break;
			}

			mPatchFileNum = patchDictionary.Count;
			if (mPatchFileNum != 0)
			{
				// On mobile data the download waits until the player confirms the box, checking
				// once per frame.
				if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
				{
					bool waitConfirm = true;
					PopupMessageBox.Show (string.Empty, Localization.GetText ("UI_PATCH_DOWNLOAD_VIA_CARRIER_NETWORK"), eMessageBoxType.OK
						, () => 
						{
							waitConfirm = false;
						});

					while (waitConfirm)
						yield return Const.WAIT_FOR_END_OF_FRAME;
				}

				mIsPatchCompleted = false;

				string patchText = Localization.GetText ("UI_PATCH_DOWNLOADING");

				ui.patchProgressBar.gameObject.SetActive (true);
				int patchIndex = 0;
				foreach (KeyValuePair<string, Hash128> pair in patchDictionary)
				{
					++patchIndex;
					// Each entry maps a bundle url to its hash; a bundle already cached with that
					// hash is loaded from the cache instead of downloaded.
					WWW download = WWW.LoadFromCacheOrDownload (pair.Key, pair.Value);

					Debug.Log ("PATCH DOWNLOAD : " + pair.Key);

					int retryCount = 0;
					// The loop also keeps running while an error is set, so a failed download is
					// retried rather than treated as done.
					while (!download.isDone || download.error != null)
					{  
						// Overall progress counts finished bundles plus the current one's
						// fraction: with 3 bundles and the second half done, (1 + 0.5) / 3 = 0.5.
						// The 0.01 floor keeps the bar from showing empty.
						ui.patchProgressBar.value = Mathf.Max (0.01f, (patchIndex - 1 + download.progress) / mPatchFileNum);
						ui.SetStatusLabel (string.Format (patchText, patchIndex, mPatchFileNum));

						if (download.error != null)
						{
							Debug.LogFormat ("Failed downloading bundle {0} : {1}, Retry : {2}", download.url, download.error, retryCount);
							retryCount++;

							if (retryCount < 5)
							{
								// The wait doubles with each failure: 2, 4, 8 and 16 seconds for
								// retries 1 to 4, and the fifth failure gives up.
								yield return new WaitForSeconds ((1 << retryCount));

								download = WWW.LoadFromCacheOrDownload (pair.Key, pair.Value);
							}
							else
							{
								ui.SetStatusLabel (string.Format ("{0} : {1}", download.url, download.error));
								// Leaving with mIsPatchCompleted still false makes Start show the
								// patch failure box.
								mPatchFileNum = -1;
								yield break;
							}
						}

						yield return Const.WAIT_FOR_END_OF_FRAME;
					}

					// Force refresh progress
					ui.patchProgressBar.value = 1.0f;
					ui.SetStatusLabel (string.Format (patchText, patchIndex, mPatchFileNum));

					// Dispose WWW
					download.Dispose ();
				}
			}

			// Also reached when nothing needed patching, which counts as a completed patch.
			ui.patchProgressBar.gameObject.SetActive (false);

			mIsPatchCompleted = true;
			Debug.Log ("[AssetBundle] Patch completed!");
		}

		public void ShowServerSelect (int type)
		{
			// The popup receives the selector type and the loaded server list.
			PopupServerSelect popup = PopupUI.Create <PopupServerSelect> ("Prefabs/UI/PopupServerSelect", type, mServerList);
			if (popup != null)
			{
				popup.onClosed = () =>
				{
					// The box's callback reloads the title scene, and the reload runs Start again,
					// which re-reads the saved server indexes.
					PopupMessageBox.Show (string.Empty, "서버를 변경하시겠습니까?", eMessageBoxType.OK_CANCEL, Singleton<GameMain>.Instance.LoadTitleScene);
				};
			}
		}
	}
}
