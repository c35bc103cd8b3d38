/*
 * Drives the portal map screen's overlay: it keeps the player profile in step with level changes
 * from Avatar, shows localized GPS status, switches between two mode widgets with short fades, and
 * handles the AR place view. Awake publishes the instance through Current and sets the starting
 * state, while OnEnable and OnDisable attach and detach the level handler so it fires only while
 * the UI is active. Resource and option buttons forward straight to Network or PopupUI. Starting a
 * battle goes through a hero slot check, then a PortalBattleRequest whose OK reply destroys this
 * UI and switches GameMain into portal battle mode.
 */
using DG.Tweening;
using System;
using UnityEngine;

namespace TalvoVia
{
    public class PortalMapUI : SceneUI
    {
        /// <summary>
        /// Set in Awake to the latest instance so other code can reach the map UI without holding a
        /// reference.
        /// </summary>
        public static PortalMapUI Current;

        /// <summary>
        /// Indexed by mode; Awake and FadeMode expect at least two entries, with index 0 visible at
        /// start.
        /// </summary>
        public UIWidget[] modeWidgets;

        public UIPlayerProfile uiProfile;
        public UILabel gemLabel;
        public GameObject statusObj;
        public UILabel statusLabel;
        public UILabel arPlaceNameLabel;
        public UILabel arDebugTextLabel;
        public GameObject arPlaceFarObj;
        public UITexture arPlacePhotoTexture;
        public UIButton arBattleStartButton;       

        private void OnEnable()
        {
            // The null check covers both the subscription and the gem label binding.
            if (Avatar.Instance != null)
            {
                // Paired with the unsubscribe in OnDisable so a disabled UI stops rebuilding the
                // profile on each level change.
                Avatar.Instance.onSetLevel += SetLevel;
                // Hands this screen's label to the avatar's gem value so its display is bound here
                // while the UI is enabled.
                Avatar.Instance.gem.uiLabel = gemLabel;
            }
        }

        private void OnDisable()
        {
            if (Avatar.Instance != null)
                Avatar.Instance.onSetLevel -= SetLevel;
        }

        private void Awake()
        {
            Current = this;
            
            statusObj.SetActive(false);
            // Mode 0 starts visible and mode 1 hidden; later switches between them go through
            // FadeMode.
            modeWidgets[0].cachedGameObject.SetActive(true);
            modeWidgets[1].cachedGameObject.SetActive(false);
        }

        public override void Init(params object[] parms)
        {
            // Only refreshes the profile; the parms are ignored.
            SetLevel();
        }		

        public void SetLevel()
        {
            // Casts the avatar to Player and rebuilds the profile widget; reached both from Init
            // and from the onSetLevel event.
            uiProfile.Init((Player)Avatar.Instance, true);
        }        

        public void SetStatusText(bool show, string text)
        {
            statusObj.SetActive(show);
            // Matches exact English status strings and maps each to a localization key; any other
            // text, including null, leaves the label empty, while the status object is still shown
            // or hidden per show.
            switch (text)
            {
                case "GPS is disabled":
                    statusLabel.text = Localization.GetText("UI_GPS_DISABLED");
                    break;
                case "GPS signal not found":
                    statusLabel.text = Localization.GetText("UI_GPS_SIGNAL_NOT_FOUND");
                    break;
                case "GPS signal is weak":
                    // Embeds the current horizontal accuracy from Unity's location service,
                    // truncated to an int, e.g. 12.7 becomes 12.
                    statusLabel.text = Localization.GetTextFormat("UI_GPS_SIGNAL_WEAK", (int)Input.location.lastData.horizontalAccuracy);
                    break;
                default:
                    statusLabel.text = string.Empty;
                    break;
            }
        }

        public void FadeMode(int index, bool fadeIn)
        {
            // Tweens alpha to 1 or 0 over 0.2 seconds; a fading-in widget is activated at tween
            // start so the fade is visible, and a fading-out one is deactivated only on completion
            // so it does not vanish mid-fade.
            modeWidgets[index].DOFade(fadeIn ? 1 : 0f, 0.2f)
                .OnStart(() =>
                {
                    if (fadeIn)
                        modeWidgets[index].cachedGameObject.SetActive(true);
                })
                .OnComplete(() =>
                {
                    if (!fadeIn)
                        modeWidgets[index].cachedGameObject.SetActive(false);
                });
        }

        public void ShowARPlaceFar(bool far)
        {
            arPlaceFarObj.SetActive(far);
            // The photo is hidden in both cases, and the battle button is shown only when the
            // place is not far.
            arPlacePhotoTexture.cachedGameObject.SetActive(false);
            arBattleStartButton.gameObject.SetActive(!far);

            // Destroys the photo texture at once rather than at frame end as Destroy would;
            // Unity's implicit bool check skips this when no texture is set.
            if (arPlacePhotoTexture.mainTexture)
                DestroyImmediate(arPlacePhotoTexture.mainTexture);
        }

        public void SetPlaceName(string text)
        {
            arPlaceNameLabel.text = "점령 장소 : " + text;
        }

        public void OnClick_GoldButton()
        {
            // Each resource button only sends a ResourceGetRequest for its type; this class does
            // nothing with the reply.
            Singleton<Network>.Instance.ResourceGetRequest(eResourceType.Gold);
        }

        public void OnClick_ScrollButton()
        {
            Singleton<Network>.Instance.ResourceGetRequest(eResourceType.Scroll);
        }

        public void OnClick_CandyButton()
        {
            Singleton<Network>.Instance.ResourceGetRequest(eResourceType.Candy);
        }

        public void OnClick_GemButton()
        {
            Singleton<Network>.Instance.ResourceGetRequest(eResourceType.Gem);
        }        

        public void OnClick_OptionButton()
        {
            PopupUI.CreateAsync<PopupOption>();           
        }

        public void OnClick_ARViewClose()
        {
            // Clears both AR labels before handing control to PortalMapMain so old place text is
            // not shown on the next open.
            arPlaceNameLabel.text = string.Empty;
            arDebugTextLabel.text = string.Empty;

            PortalMapMain.Instance.OnCloseARView();
        }

        public void OnClick_BattleStart()
        {
            // When IsEnoughHeroSlotNum(3) fails, the player must confirm: OK runs ChallengeRequest
            // and cancel does nothing. Otherwise the request goes out at once.
            if (!Inventory.IsEnoughHeroSlotNum(3))
            {                
                PopupMessageBox.Show(string.Empty, Localization.GetText("UI_LOW_HERO_SLOT_NUM_CONFIRM"), eMessageBoxType.OK_CANCEL, () =>
                {
                    ChallengeRequest();                    
                });
                return;
            }

            ChallengeRequest();                   
        }

        private void ChallengeRequest()
        {
            C2S.PortalBattleRequest req = new C2S.PortalBattleRequest();
            Singleton<Network>.Instance.SendPacketAsync<C2S.PortalBattleRequest, C2S.PortalBattleResponse>(req, (request, response) =>
            {
                // OK destroys this UI before switching GameMain to portal battle with the
                // response; NOT_ENOUGH_COST shows the insufficient gold text; any other result
                // becomes a key by prefixing UI_ to its upper-cased enum name, e.g. CACHE_EXPIRED
                // gives UI_CACHE_EXPIRED.
                switch (response.result)
                {
                    case C2S.peRaidBattleResult.OK:
                        {
                            Singleton<UIManager>.Instance.Destroy(this);
                            Singleton<GameMain>.Instance.SetMode(eGameMode.Battle, eBattleMode.Portal, response);
                        }
                        break;
                    case C2S.peRaidBattleResult.NOT_ENOUGH_COST:
                        SystemMessageUI.Show(Localization.GetText("UI_INSUFFICIENT_GOLD"));
                        break;
                    default:
                        SystemMessageUI.Show(Localization.GetText("UI_" + response.result.ToString().ToUpper()));
                        break;
                }
            }, PacketSendType.Default);
        }        

        public void OnClick_Exit()
        {
            // Leaves the map by switching the game mode to Town.
            Singleton<GameMain>.Instance.SetMode(eGameMode.Town);
        }       
    }
}
