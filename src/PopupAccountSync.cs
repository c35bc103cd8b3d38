/*
 * Popup shown after a Cognito login to choose between loading a linked account and starting a new
 * game. Init reads the login response and identity provider from its parameters, sets the labels
 * and stores confirm and cancel actions in fields; the button handlers run the stored action and
 * then close the popup. Confirming opens a second message box whose OK saves the new identity and
 * restarts the game. Cancelling at either step removes the provider's login and shows the title
 * screen's login options again.
 */
using System;
using System.Collections.Generic;

using UnityEngine;


using TalvoVia;
using TalvoVia.C2L;

namespace TalvoVia
{
    public class PopupAccountSync : PopupUI
    {
        public UILabel nameLabel = null;
        public UILabel descLabel = null;
        public UILabel confrimButtonLabel = null;

        protected Action onConfirm = null;
        protected Action onCancel = null;

        public override void Init(params object[] parms)
        {
            base.Init(parms);


            // parms must hold the response at index 0 and the provider at index 1; the casts throw
            // if either is missing or of another type.
            CognitoLoginResponse response = (CognitoLoginResponse)parms[0];
            eIdentityProvider identityProvider = (eIdentityProvider)parms[1];



            // A null oldLogins list counts as not reloadable, the same as an empty one.
            if(response.oldLogins == null || response.oldLogins.Count == 0)
            {
                descLabel.text = Localization.GetText("UI_ACCOUNT_NOT_RELOADABLE");
            }
            else
            {
                descLabel.text = Localization.GetText("UI_ACCOUNT_RELOADABLE");
            }
            


            
            if (response.connectedAccount.isExists == true)
            {
                // A nonempty player name goes on its own line above the load text.
                if (string.IsNullOrEmpty(response.connectedAccount.playerName) == false)
                {
                    nameLabel.text = string.Format("{0}\n", response.connectedAccount.playerName);
                }
                nameLabel.text += Localization.GetText("UI_ACCOUNT_LOAD");

                confrimButtonLabel.text = Localization.GetText("UI_ACCOUNT_SYNC_LOAD");


                // The lambda captures response and identityProvider, so it still works after Init
                // returns; the message is built at click time from the description label's current
                // text.
                onConfirm = () => 
                {
                    ShowConfirmPopup(response.newIdentityId, identityProvider, string.Format("{0}\n{1}", Localization.GetText("UI_ACCOUNT_SYNC_CONFIRM_LOAD"), descLabel.text));
                };

            }
            else
            {
                nameLabel.text = Localization.GetText("UI_ACCOUNT_NEW_GAME");

                confrimButtonLabel.text = Localization.GetText("UI_ACCOUNT_SYNC_NEW");

                onConfirm = () =>
                {
                    ShowConfirmPopup(response.newIdentityId, identityProvider, string.Format("{0}\n{1}", Localization.GetText("UI_ACCOUNT_SYNC_CONFIRM_NEW"), descLabel.text));
                };
            }




            onCancel = () => 
            {
                Cancel(identityProvider);
            };
        }

        public void ShowConfirmPopup(string identityId, eIdentityProvider identityProvider, string message)
        {
            PopupMessageBox.ShowEx(
                Localization.GetText("UI_ACCOUNT_SYNC_CONFIRM_TITLE"),
                message,
                eMessageBoxType.OK_CANCEL,
                new PopupMessageBox.PopupMessageBoxCallback((eMessageBoxResult result) =>
                {
                    if (result == eMessageBoxResult.OK)
                    {
                        GameSetting.Instance.identityId = identityId;
                        // Replaces the whole login list with this single provider rather than
                        // adding to it.
                        GameSetting.Instance.logins = new List<eIdentityProvider>() { identityProvider };
                        GameSetting.Save();

                        // Settings are saved before the restart is triggered.
                        Singleton<Network>.Instance.OnGameRestart();
                    }
                    else
                    {
                        Cancel(identityProvider);
                    }
                })
            );
        }

        public void Cancel(eIdentityProvider identityProvider)
        {
            // Removes only this provider's login; other stored logins are kept.
            GameSetting.Instance.RemoveLogin(identityProvider);


            TitleScene titleScene = Singleton<GameMain>.Instance.GetElement<TitleScene>();
            // Login options are shown again only when a TitleScene element exists.
            if(titleScene != null)
            {
                titleScene.ShowLoginProviders(true);
            }
        }

        public void OnClick_Confirm()
        {
            if (onConfirm != null)
                onConfirm();


            // Closes after the action runs, so the confirmation box opened by onConfirm is already
            // showing when this popup closes.
            Close(true);
        }

        public void OnClick_Cancel()
        {
            if (onCancel != null)
                onCancel();


            Close(true);
        }
    }
}
