/*
 * Fills one arena opponent card: profile, win points, a recommendation or difficulty tag, and a
 * rendered preview of the opponent's first hero. The preview needs a GameObject that lives as long
 * as the card is enabled. OnEnable creates it, OnDisable destroys it, and Init hands it to
 * UIManager.SetHeroPreview with the texture.
 */
using UnityEngine;

namespace TalvoVia
{
    public class UIArenaOpponentSlot : MonoBehaviour
    {
        public UIPlayerProfile playerProfile;
        public UILabel rewardPointLabel;
        public UISprite recommendSprite;
        public GameObject recommendStarsObj;
        public UILabel recommendLabel;
        public UIButton challengeButton;
        public GameObject previewPanelObj;
        public UITexture previewTexture;
        public UISprite lockSprite;

        protected GameObject mPreviewObj;

        /// <summary>
        /// After OnDisable destroys the object the reference compares equal to null, so a new one
        /// is created on the next enable.
        /// </summary>
        private void OnEnable()
        {
            if (mPreviewObj == null)
            {
                mPreviewObj = new GameObject("Preview");
            }
        }

        private void OnDisable()
        {
            if (mPreviewObj)
            {
                DestroyImmediate(mPreviewObj);
            }
        }

        /// <summary>
        /// enable drives the challenge button, and the lock sprite is shown exactly when it is off.
        /// </summary>
        public void Init(PM_ArenaPlayer _PM_ArenaPlayer, int slotIdx, bool recommend, bool enable)
        {
            playerProfile.Init(_PM_ArenaPlayer, true);
            rewardPointLabel.text = Localization.GetTextFormat("UI_ARENA_WIN_POINT", _PM_ArenaPlayer.rewardArenaPoint);
            challengeButton.isEnabled = enable;
            lockSprite.gameObject.SetActive(!enable);

            recommendStarsObj.SetActive(recommend);

            if (recommend)
            {
                recommendLabel.text = Localization.GetText("UI_DAILY");
                recommendLabel.color = Color.yellow;
                recommendSprite.spriteName = "deco_flag3";
            }
            else
            {
                // Without a recommendation the slot index picks the difficulty: 0 is easy, 1
                // normal, and 2 or more hard, with the second line overriding the first from index
                // 2 up.
                recommendLabel.text = slotIdx > 0 ? Localization.GetText("UI_DIFFICULTY_NORMAL") : Localization.GetText("UI_DIFFICULTY_EASY");
                recommendLabel.text = slotIdx > 1 ? Localization.GetText("UI_DIFFICULTY_HARD") : recommendLabel.text;
                recommendLabel.color = Color.white;
                recommendSprite.spriteName = "deco_flag4";
            }

            if (previewPanelObj && previewTexture)
            {
                // Only the first hero is previewed. With no heroes both panel and texture are
                // hidden; with unknown hero data only the panel is.
                if (_PM_ArenaPlayer.heroes.Length > 0)
                {
                    previewTexture.cachedGameObject.SetActive(true);
                    HeroData heroData = DataManager.GetHeroData(_PM_ArenaPlayer.heroes[0].dataId);
                    if (heroData != null)
                    {
                        previewPanelObj.SetActive(true);
                        previewTexture.cachedGameObject.SetActive(true);
                        // The config position varies with the slot, x 100 for slot 0 and 140 for
                        // slot 2, so each card's preview is set up at its own position.
                        EntityPreviewConfig config = new EntityPreviewConfig()
                        {
                            position = new Vector3(20 * slotIdx + 100, 0),
                            renderTextureSize = 256,
                            tilt = 10,
                            distance = 12,
                            rotation = 180,
                            alignBottom = true,
                        };
                        Singleton<UIManager>.Instance.SetHeroPreview(mPreviewObj, previewTexture, heroData, _PM_ArenaPlayer.race, config, Singleton<UIManager>.Instance.OnPreviewHero);
                    }
                    else
                    {
                        previewPanelObj.SetActive(false);
                    }
                }
                else
                {
                    previewPanelObj.SetActive(false);
                    previewTexture.cachedGameObject.SetActive(false);
                }
            }
        }

    }
}
