/*
 * Fills in the identity and version labels on the option info page and handles its buttons. The
 * buttons copy the identity id, log out, return to the title screen, or clear downloaded asset
 * bundles. Each leaving action sends a logout request, and only once the response arrives does it
 * change GameSetting and load the title scene.
 */
using UnityEngine;

namespace TalvoVia
{
    public class UIOptionInfo : MonoBehaviour
    {
        public UILabel identityIdLabel;
        public UILabel versionLabel;

        protected void OnEnable()
        {
            // The identity id is split on ':' and the second part is shown in upper case, so the
            // stored id needs at least one colon or the index throws.
            identityIdLabel.text = Localization.GetTextFormat("UI_IDENTITY_TITLE", GameSetting.Instance.identityId.Split(':')[1].ToUpper());
        }

        protected void Start()
        {
            // The version text is the application version with " release" appended, for example
            // "1.2.0 release".
            this.versionLabel.text = Application.version;
            this.versionLabel.text += " release";
        }

        public void OnClick_CopyIdentityId()
        {
            var identityId = GameSetting.Instance.identityId.Split(':')[1];
            // The clipboard is read back to confirm the copy; on a mismatch a fixed failure
            // message is shown.
            UniClipboard.SetText(identityId);
            if (UniClipboard.GetText() == identityId)
            {
                SystemMessageUI.Show(Localization.GetText("UI_COPY_CLIPBOARD_IDENTITY_ID"));
            }
            else
            {
                SystemMessageUI.Show("복사하지 못 했습니다.");
            }
        }

        public void OnClick_LogoutButton()
        {
            Singleton<Network>.Instance.SendPacketAsync<C2S.PlayerLogoutRequest, C2S.PlayerLogoutResponse>(new C2S.PlayerLogoutRequest(), (request, response) =>
            {
                // A linked account clears its identity id and every saved login and saves them, so
                // the next start has no account to log in with. A guest account keeps its identity
                // but turns off auto login.
                if (!GameSetting.Instance.logins.Contains(eIdentityProvider.Guest))
                {
                    GameSetting.Instance.identityId = string.Empty;

                    while (GameSetting.Instance.logins.Count > 0)
                    {
                        // Index 0 is removed repeatedly through RemoveLogin until the list is
                        // empty.
                        GameSetting.Instance.RemoveLogin(GameSetting.Instance.logins[0]);
                    }

                    GameSetting.Save();
                }
                else
                {
                    GameSetting.Instance.autoLogin = false;
                    GameSetting.Save();
                }

                Singleton<GameMain>.Instance.LoadTitleScene();
            }, PacketSendType.Default);
        }

        public void OnClick_GoTitle()
        {
            Singleton<Network>.Instance.SendPacketAsync<C2S.PlayerLogoutRequest, C2S.PlayerLogoutResponse>(new C2S.PlayerLogoutRequest(), (request, response) =>
            {
                // Unlike logout, the saved logins and identity are kept and only auto login is
                // turned off.
                GameSetting.Instance.autoLogin = false;
                GameSetting.Save();
                Singleton<GameMain>.Instance.LoadTitleScene();
            }, PacketSendType.Default);
        }

        public void OnClick_ResetPatch()
        {
            PopupMessageBox.Show(string.Empty, Localization.GetText("UI_RESET_PATCH_CONFIRM"), eMessageBoxType.OK_CANCEL,
                () =>
                {
                    // Loaded bundles are unloaded first, since Unity's Caching.CleanCache fails
                    // while cached bundles are in use.
                    AssetBundleManager.UnloadAssetBundleAll();

                    if (Caching.CleanCache())
                    {
                        // Only a successful cache clean logs out and returns to the title scene; a
                        // failure shows an error and stays on this page.
                        Singleton<Network>.Instance.SendPacketAsync<C2S.PlayerLogoutRequest, C2S.PlayerLogoutResponse>(new C2S.PlayerLogoutRequest(), (request, response) =>
                        {
                            Singleton<GameMain>.Instance.LoadTitleScene();
                        }, PacketSendType.Default);
                    }
                    else
                    {
                        SystemMessageUI.Show(Localization.GetText("UI_RESET_PATCH_ERROR"));
                    }
                }
            );
        }
    }
}
