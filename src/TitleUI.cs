using UnityEngine;

namespace TalvoVia
{
	public class TitleUI : SceneUI
	{
		public UILabel statusLabel;
		public UILabel identityIdLabel;
		public UILabel versionLabel;

		public UIProgressBar patchProgressBar;

		// Login
		public GameObject loginObj;
		public UITable providerTable;
		public UIButton facebookButton;
		public UIButton kakaoButton;
		public UIButton googleButton;
		public UIButton gameCenterButton;
		public UIButton guestButton;
		public UILabel patchServerLabel;
		public UILabel gameServerLabel;

		// GameStart
		public GameObject gameStartObj;

		public GameObject loadingObj;

		protected void Awake()
		{
			statusLabel.text = string.Empty;
			statusLabel.cachedGameObject.SetActive(true);

			patchProgressBar.gameObject.SetActive(false);

			loginObj.SetActive(false);

			ShowGameStartButton(false);
		}

		protected void Start()
		{
			versionLabel.text = Application.version;

#if DEBUG
			versionLabel.text += " debug";
#else
			versionLabel.text += " release";
#endif
		}

		public void SetStatusLabel(string text)
		{
			statusLabel.text = text;
			loadingObj.SetActive(!string.IsNullOrEmpty(text));
		}

		public void SetIdentityId(string identityId)
		{
			try
			{
				identityIdLabel.text = Localization.GetTextFormat("UI_IDENTITY_TITLE", identityId.Split(new char[] { ':' })[1].ToUpper());
			}
			catch
			{
				identityIdLabel.text = identityId;
			}
		}

		public void ShowLoginTable(EventDelegate facebookEvent, EventDelegate kakaoEvent, EventDelegate googleEvent, EventDelegate gameCenterEvent, EventDelegate guestEvent)
		{
			SetStatusLabel(string.Empty);

			loginObj.SetActive(true);

			if (facebookButton)
			{
				facebookButton.gameObject.SetActive(facebookEvent != null);
				EventDelegate.Set(facebookButton.onClick, facebookEvent);
			}

			if (kakaoButton)
			{
				kakaoButton.gameObject.SetActive(kakaoEvent != null);
				EventDelegate.Set(kakaoButton.onClick, kakaoEvent);
			}

			if (googleButton)
			{
				googleButton.gameObject.SetActive(googleEvent != null);
				EventDelegate.Set(googleButton.onClick, googleEvent);
			}

			if (gameCenterButton)
			{
				gameCenterButton.gameObject.SetActive(gameCenterEvent != null);
				EventDelegate.Set(gameCenterButton.onClick, gameCenterEvent);
			}

			if (guestButton)
			{
				guestButton.gameObject.SetActive(guestEvent != null);
				EventDelegate.Set(guestButton.onClick, guestEvent);
			}

			providerTable.repositionNow = true;
		}

		public void HideLoginTable()
		{
			loginObj.SetActive(false);
		}

		public void SetServerLabel(int type, string name)
		{
			if (type == 0)
			{
				patchServerLabel.text = string.Empty;
			}
			else if (type == 1)
			{
				gameServerLabel.text = string.Empty;
			}
		}

		public void ShowGameStartButton(bool show)
		{
			if (show)
			{
				SetStatusLabel(string.Empty);
			}
			gameStartObj.SetActive(show);
		}

		// NGUI
		public void OnClickPatchServerLabel()
		{
		}

		public void OnClickGameServerLabel()
		{
		}

		public void OnClickGameStartButton()
		{
			TitleScene titleScene = Singleton<GameMain>.Instance.GetElement<TitleScene>();

			if (titleScene != null)
				titleScene.GameServerLoginRequest();

			ShowGameStartButton(false);
		}
	}
}
