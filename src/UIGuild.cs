/*
 * Runs the guild creation panel. Awake asks the server for the nickname rules and stores them when
 * the reply arrives; until then OnClick_Create skips the name checks. The player picks a mark and
 * a join limit, and OnClick_Create checks the guild state, the name rules and the 500 gem cost
 * before sending the request. GuildCreateResponse either shows a summary or shows why the name was
 * refused. On OK in the summary, it copies the result into the avatar and re-inits the owning
 * GuildUI.
 */
namespace TalvoVia
{
    using UnityEngine;
    using System.Text.RegularExpressions;
    using TalvoVia.C2S;

    /**
     * @brief	    길드 UI
     */
    public class UIGuild : MonoBehaviour
    {
        /// <summary>
        /// Empty base, so subclasses can be initialised through a UIGuild reference.
        /// </summary>
        public virtual void Init()
        {
        }
    }

	public class UIGuildCreate : UIGuild
	{
		public GuildUI guildUI;				//!< 길드UI

		public UISprite guildMarkSprite;	//!< 길드 마크
		public UISprite guildBGSprite;		//!< 길드 마크 배경
		public UIInput guildNameInput;		//!< 길드 이름 인풋
		public UILabel statusLabel;			//!< 상태 라벨
		public UISprite checkSprite;        //!< 체크 스프라이트

		public UIToggle joinRoleToggle;		//!< 가입 방식
		public UIButton joinLimitLeftButton; //!< 가입 제한 왼쪽
		public UIButton joinLimitRightButton;//!< 가입 제한 오른쪽
		public UILabel joinLimitLabel;		//!< 가입 제한 라벨
        public UISprite joinLimitSprite;    //!< 가입 제한 icon_gold 스프라이트

        public UILabel gemLabel;			//!< 잼 라벨

		/// <summary>
		/// The tens digit picks the background and the ones digit picks the icon.
		/// </summary>
		protected int mGuildMark = 0;		//!< 길드 마크 번호

		/// <summary>
		/// Index into DataManager.guildJoinLimitData, kept between 0 and the last index by the
		/// arrow handlers.
		/// </summary>
		protected int joinLimitIdx = 0;		//!< 가입 조건 인덱스

		private PM_NicknameConfig mConfig;	//!< 닉네임 조건

		//-- Unity
		void Awake()
		{
			//닉네임 조건
			var request = new NicknameOptionRequest();

			// The reply arrives later, and mConfig stays null until then.
			Network.Instance.SendPacketAsync<NicknameOptionRequest, NicknameOptionResponse>(
				request,
				(req, response) =>
				{
					mConfig = response.config;
				},
				PacketSendType.Default);

			// The same 500 gem cost is used for the label colour in Init and for the resource
			// check in OnClick_Create.
			gemLabel.text = 500.ToString();
			
			joinLimitIdx = 0;
			mGuildMark = 0;
		}

		//-- Method

		public override void Init()
		{
			guildNameInput.defaultText = Localization.GetText("UI_NICKNAME_INPUT");
			checkSprite.gameObject.SetActive(false);

			// Redraws the mark and the join limit kept from earlier use, because only Awake resets
			// them to 0.
			SetGuildMark(mGuildMark);
			SetJoinLimit();

			gemLabel.color = Avatar.Instance.gem < 500 ? Color.red : Color.white;
		}

		public void SetGuildMark(int markNum)
		{
			mGuildMark = markNum;
			// Example: mark 23 gives guildemblem_icon3 on guildemblem_bg2.
			guildMarkSprite.spriteName = "guildemblem_icon" + mGuildMark % 10;
			guildBGSprite.spriteName = "guildemblem_bg" + mGuildMark / 10;
		}

		private void SetJoinLimit()
		{
			// 왼쪽
			joinLimitLeftButton.enabled = joinLimitIdx > 0;
			// Each arrow is disabled at its end of the range and shown with btn_3s instead of
			// btn_1s.
			var joinLimitLeftButtonImage = joinLimitLeftButton.GetComponent<UISprite>();
			joinLimitLeftButtonImage.spriteName = joinLimitLeftButton.enabled ? "btn_1s" : "btn_3s";

			// 오른쪽
			joinLimitRightButton.enabled = joinLimitIdx < DataManager.guildJoinLimitData.Length - 1;
			var joinLimitRightButtonImage = joinLimitRightButton.GetComponent<UISprite>();
			joinLimitRightButtonImage.spriteName = joinLimitRightButton.enabled ? "btn_1s" : "btn_3s";

			// 숫자
			int power = DataManager.guildJoinLimitData[joinLimitIdx].point;

			// A point value of 0 or less shows the localized nothing text and hides the gold icon.
			joinLimitLabel.text = power > 0 ? power.ToString() : Localization.GetText("UI_NOTHING");

            // 골드이미지 보이기
            joinLimitSprite.gameObject.SetActive(power > 0);
		}

		private void GuildCreateResponse(GuildCreateRequest request, GuildCreateResponse response)
		{
			// On success the summary is shown first. The avatar's guild data, the gem count and
			// the GuildUI refresh are applied only when the player presses OK.
			if (response.result == peNicknameSetResult.Done)
			{
				// The summary reads the toggle and the name input at reply time, not the values
				// that were sent.
				string joinRole = joinRoleToggle.value ? "UI_GUILD_JOIN_INSTANT" : "UI_GUILD_JOIN_APPROVAL";
				string message = Localization.GetText("UI_GUILD_CREATE_DONE") + "\n" +
					Localization.GetText("UI_GUILD_NAME") + " : " + guildNameInput.value + "\n" +
					Localization.GetText("UI_GUILD_JOIN_ROLE") + " : " + Localization.GetText(joinRole) + "\n" +
					Localization.GetText("UI_GUILD_JOIN_LIMIT") + " : " + DataManager.guildJoinLimitData[joinLimitIdx].point + "\n";

				PopupMessageBox.Show(Localization.GetText("UI_GUILD_CREATE"), message, eMessageBoxType.OK, () =>
				{
					Avatar.Instance.guildName = request.guildName;
					Avatar.Instance.guildJoinState = response.guildJoinState;
					Avatar.Instance.guildMark = response.guildMark;
					Avatar.Instance.gem.value = response.gem;
					guildUI.Init();
				});
			}

			else
			{
				// Any refusal marks the check sprite as failed. A result with no case here leaves
				// the status text unchanged.
				checkSprite.spriteName = "icon_cancle";
				switch (response.result)
				{
					case peNicknameSetResult.Duplicated:
						statusLabel.text = Localization.GetText("UI_NICKNAME_DUPLICATED");
						break;

					case peNicknameSetResult.InvalidChar:
						statusLabel.text = Localization.GetText("UI_NICKNAME_INVALID_CHARACTER");
						break;

					case peNicknameSetResult.InvalidWord:
						statusLabel.text = Localization.GetText("UI_NICKNAME_INVALID_WORD");
						break;

					case peNicknameSetResult.InvalidForm:
						// The length hint needs the rules; without them the status text is left as
						// it was.
						if (mConfig != null)
						{
							statusLabel.text = Localization.GetTextFormat("UI_NICKNAME_INVALID_FORM",
								mConfig.lengthMin, mConfig.lengthMax);
						}
						break;
				}
			}
		}

		public void OnClick_Create()
		{
			// A player whose join state is not Out is sent to the join category instead.
			if (Avatar.Instance.guildJoinState != eGuildJoinState.Out)
			{
				guildUI.SetCategory(eGuildCategory.JOIN);
				SystemMessageUI.Show(Localization.GetText("UI_CANT_GUILD_JOIN"));
				return;
			}

			checkSprite.gameObject.SetActive(true);

			string guildName = guildNameInput.value;

			bool isVaildData = true;

			if(mConfig != null)
			{
				// Special characters are checked first, so a name that fails both checks reports
				// only the character error.
				if (Regex.IsMatch(guildName, mConfig.regexSpecial))
				{
					statusLabel.text = Localization.GetText("UI_NICKNAME_INVALID_CHARACTER");
					isVaildData = false;
				}

				else if (!Regex.IsMatch(guildName, mConfig.regex))
				{
					statusLabel.text = Localization.GetTextFormat("UI_NICKNAME_INVALID_FORM",
						mConfig.lengthMin, mConfig.lengthMax);
					isVaildData = false;
				}
			} 

			if (!isVaildData)
			{
				checkSprite.spriteName = "icon_cancle";
				return;
			}

			// On a shortfall nothing is sent.
			if (!Avatar.Instance.IsEnoughResource(eResourceType.Gem, 500, true))
			{
				return;
			} 
			
			checkSprite.spriteName = "icon_check";
			statusLabel.text = string.Empty;

			GuildCreateRequest request = new GuildCreateRequest();
			request.guildName = guildName;
			request.mark = mGuildMark;
			request.joinRoleInstant = joinRoleToggle.value;
			// Sends the index into the join limit table, not its point value.
			request.joinLimitIndex = joinLimitIdx;
			Network.Instance.SendPacketAsync<GuildCreateRequest, GuildCreateResponse>(request, GuildCreateResponse, PacketSendType.Default);
		}
		
		public void OnClick_JoinLimit_Left()
		{
			// Does nothing at index 0, just as the right arrow does nothing at the last entry.
			if (joinLimitIdx > 0)
			{
				--joinLimitIdx;
				SetJoinLimit();
			}
		}

		public void OnClick_JoinLimit_Right()
		{
			if (joinLimitIdx < DataManager.guildJoinLimitData.Length - 1)
			{
				++joinLimitIdx;
				SetJoinLimit();
			}
		}
		
		public void OnClick_GuildMark()
		{
			// Opens the mark picker with the current mark.
			PopupUI.CreateAsync<PopupGuildMark>(mGuildMark);
		}

	}

}
