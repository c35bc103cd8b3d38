/*
 * Collects a new nickname, checks it against rules sent by the server, and submits it. Init asks
 * the server for the nickname config and stores it when the answer arrives; until then Submit
 * skips the local checks and relies on the server's verdict. On success the avatar's name is
 * updated, the popup closes and onFinish runs. On failure the reason is written to the status
 * label.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace TalvoVia
{
    public class PopupNickname : PopupUI
    {
        public UIInput nicknameInput;
        public UILabel statusLabel;
        public UILabel subTitleLabel;
        public UIButton submitButton;

        private PM_NicknameConfig mConfig;
        /// <summary>
        /// Created only when Init receives a parameter, and then holds that single delegate.
        /// </summary>
        public List<EventDelegate> onFinish;

        public override void Init(params object[] parms)
        {
            nicknameInput.defaultText = Localization.GetText("UI_NICKNAME_INPUT");

            C2S.NicknameOptionRequest request = new C2S.NicknameOptionRequest();
            Network.Instance.SendPacketAsync<C2S.NicknameOptionRequest, C2S.NicknameOptionResponse>(request,
             delegate(C2S.NicknameOptionRequest r, C2S.NicknameOptionResponse response)
             {
                 OnResponse_NicknameOption(r, response);
             });

            if (parms.Length > 0)
            {
                onFinish = new List<EventDelegate>();
                // The as cast yields null when the first parameter is not an EventDelegate.
                onFinish.Add(parms[0] as EventDelegate);
            }

            if (GameSetting.Instance.language == SystemLanguage.Korean)
            {
                subTitleLabel.text = "새로운 이름으로 군주명을 설정합니다.";
            }
            else
            {
                subTitleLabel.text = "Please enter a new King name.";
            }
        }

        private void OnResponse_NicknameOption(C2S.NicknameOptionRequest request, C2S.NicknameOptionResponse response)
        {
            mConfig = response.config;
        }

        public void OnClick_Submit()
        {
            string nickname = nicknameInput.value;
            if (mConfig != null)
            {
                // Any match of regexSpecial rejects the name. It must also fully satisfy regex,
                // whose failure message quotes the configured minimum and maximum length.
                if (Regex.IsMatch(nickname, mConfig.regexSpecial))
                {
                    statusLabel.text = Localization.GetText("UI_NICKNAME_INVALID_CHARACTER");
                    return;
                }

                if (!Regex.IsMatch(nickname, mConfig.regex))
                {
                    statusLabel.text = Localization.GetTextFormat("UI_NICKNAME_INVALID_FORM", mConfig.lengthMin, mConfig.lengthMax);
                    return;
                }
            }

            // Clears the previous error before sending, so a stale message is not shown while the
            // request is pending.
            statusLabel.text = string.Empty;
            C2S.NicknameSetRequest request = new C2S.NicknameSetRequest();
            request.nickname = nickname;
            Network.Instance.SendPacketAsync<C2S.NicknameSetRequest, C2S.NicknameSetResponse>(request,
                delegate(C2S.NicknameSetRequest r, C2S.NicknameSetResponse response)
                {
                    OnResponse_NicknameSet(r, response);
                });
        }

        private void OnResponse_NicknameSet(C2S.NicknameSetRequest request, C2S.NicknameSetResponse response)
        {
            if (response.result == C2S.peNicknameSetResult.None)
            {
                // The new name is taken from the request that was sent.
                Avatar.Instance.name = request.nickname;
                Close();
                EventDelegate.Execute(onFinish);
            }
            else
            {
                switch (response.result)
                {
                    case C2S.peNicknameSetResult.Duplicated:
                        statusLabel.text = Localization.GetText("UI_NICKNAME_DUPLICATED");
                        break;
                    case C2S.peNicknameSetResult.InvalidChar:
                        statusLabel.text = Localization.GetText("UI_NICKNAME_INVALID_CHARACTER");
                        break;
                    case C2S.peNicknameSetResult.InvalidWord:
                        statusLabel.text = Localization.GetText("UI_NICKNAME_INVALID_WORD");
                        break;
                    case C2S.peNicknameSetResult.InvalidForm:
                        // Without a config the form error adds no text, and the label stays empty
                        // because Submit cleared it.
                        if (mConfig != null)
                        {
                            statusLabel.text = Localization.GetTextFormat("UI_NICKNAME_INVALID_FORM", mConfig.lengthMin, mConfig.lengthMax);
                        }
                        break;
                }
            }
        }
    }
}
