/*
 * Shows one throne slot. While the throne is active, it shows the holder's profile and 3D preview,
 * the title, a live hold-time label with the current buff tier, and a challenge button. While the
 * throne is inactive, it shows a countdown to the season end instead. Init stores the throne state
 * and branches on mThroneInfo.isActive. The holder is either the player in the server info or the
 * defender defined in GameOfThroneData for this index. Each timer is a coroutine that Init
 * restarts. When a timer finishes it invokes onResetSlot, so the owner can refresh the slot. The
 * preview object lives from OnEnable to OnDisable, and OnClick_Challenge checks the challenge
 * count, asks for confirmation, and then sends the battle request.
 */
using System.Collections;
using UnityEngine;
using TalvoVia.C2S;

namespace TalvoVia
{
    public class UIThroneSlot : MonoBehaviour
    {
        public UIPlayerProfile playerProfile;

        public UILabel throneLabel;

        public UILabel retainTimeLabel;

        public UILabel buffLabel;

        public UILabel throneValueLabel;
        
        public UISprite throneSprite;

        public UIButton challengeButton;

        public UITable levelTable;
        public UITable guildNameTable;
        
        public UISprite languageTitleSprite;

        public GameObject[] fxTitleObj;

        public GameObject infoObj;

        public GameObject waitObj;

        public UILabel waitTimeLabel;

        public System.Action onResetSlot;

        public GameObject previewPanelObj = null;

        public UITexture previewTexture = null;

        protected GameObject mPreviewObj;

        /// <summary>
        /// Destroys the preview object and stops both timers, so onResetSlot is not raised while
        /// the slot is disabled.
        /// </summary>
        private void OnDisable()
        {
            if (mPreviewObj)
                Object.DestroyImmediate(mPreviewObj);

            StopAllCoroutines();
        }

        /// <summary>
        /// Index into DataManager.gameOfThroneData; it also selects the 1-based sprite names, the
        /// title effect and the preview x offset.
        /// </summary>
        private int mThroneIndex;

        /// <summary>
        /// Reference value that the hold timer compares against the remaining season time.
        /// </summary>
        private int mRetainTime;

        private int mCallengeCount;

        private PM_ThroneInfo mThroneInfo;


        /// <summary>
        /// The language atlas is assigned before Init sets the title sprite name, so the name
        /// resolves in the right atlas.
        /// </summary>
        private void Awake()
        {
            languageTitleSprite.atlas = UIManager.Instance.GetLanguageAtlas();
        }

        private void OnEnable()
        {
            // After OnDisable destroys it, the Unity null check reports true, so each re-enable
            // creates a fresh preview holder.
            if(mPreviewObj == null)
            {
                mPreviewObj = new GameObject("Preview");
            }
        }

        public void Init(int throneIndex, int retainTime, int challengeCount, PM_ThroneInfo throneInfo)
        {
            mThroneIndex = throneIndex;

            mRetainTime = retainTime;
            
            mCallengeCount = challengeCount;

            mThroneInfo = throneInfo;

            if(throneSprite)
            {
                // Sprite names are 1-based, so throne index 0 uses deco_thrones1 and
                // text_thrones1.
                throneSprite.spriteName = string.Format("deco_thrones{0}", mThroneIndex + 1);
            }

            if (languageTitleSprite)
            {
                languageTitleSprite.spriteName = string.Format("text_thrones{0}", mThroneIndex + 1);
                languageTitleSprite.MakePixelPerfect();

                UISpriteAnimation anim = languageTitleSprite.GetComponent<UISpriteAnimation>();
                // Only the first throne's title animates; the others keep a still sprite.
                if (anim)
                    anim.enabled = (mThroneIndex == 0) ? true : false;
            }
            
            bool active = mThroneInfo.isActive;

            infoObj.SetActive(active);

            waitObj.SetActive(!active);
            
            if(mThroneInfo.isActive)
            {
                GameOfThroneData data = DataManager.gameOfThroneData[mThroneIndex];
                if(data != null)
                {
                    HeroData heroData = null;

                    if(playerProfile)
                    {
                        if (mThroneInfo.player != null)
                        {
                            playerProfile.Init(mThroneInfo.player, true);

                            // When the player's thumbnail id has no hero data, the preview falls
                            // back to a fixed hero chosen by the player's race.
                            heroData = DataManager.GetHeroData(mThroneInfo.player.thumbnailId);
                            if(heroData == null)
                            {
                                string heroId = string.Empty;
                                switch (mThroneInfo.player.race)
                                {
                                    case eRaceType.Lucia:
                                        heroId = "Valkyrie";
                                        break;
        
                                    case eRaceType.Union:
                                        heroId = "Immortal";
                                        break;
        
                                    case eRaceType.Abyss:
                                        heroId = "RedWitch";
                                        break;
                                }

                                heroData = DataManager.GetHeroData(heroId);
                            }
                        }
                        else
                        {
                            string playerName	= Localization.GetText( data.name );
                            string guildName	= Localization.GetText( data.guildName );
                            // heroData is still null at this point; the profile is filled again
                            // below, with the first preset's hero or with null when the data lists
                            // no heroes.
                            playerProfile.Init(data.level, data.race, playerName, guildName, heroData);
                            if (data.heroes.Length > 0)
                            {
                                HeroPresetData presetData = DataManager.GetHeroPresetData(data.heroes[0]);
                                heroData = DataManager.GetHeroData(presetData.heroId);
                                
                                playerProfile.Init(data.level, data.race, playerName, guildName, heroData);
                            }
                            else
                            {
                                playerProfile.Init(data.level, data.race, playerName, guildName, null);
                            }
                        }

                        // Re-lays out the tables after the profile changes their label widths.
                        levelTable.repositionNow            = true;
                        guildNameTable.repositionNow        = true;
                    }
                    
                    if (previewPanelObj && previewTexture)
                    {
                        if (heroData != null)
                        {
                            previewTexture.cachedGameObject.SetActive(true);
                            previewPanelObj.SetActive(true);
                            previewTexture.cachedGameObject.SetActive(true);

                            EntityPreviewConfig config = new EntityPreviewConfig();

                            // Gives each throne its own preview x: index 0 sits at 100, index 1 at
                            // 120, index 2 at 140.
                            config.position = new Vector3(20f * mThroneIndex + 100f, 0f);
                            config.renderTextureSize = 1024;
                            config.tilt = 10f;
                            config.distance = 32;
                            config.rotation = 180f;
                            config.alignBottom = true;

                            // The preview is rendered into previewTexture through mPreviewObj,
                            // which OnEnable created.
                            UIManager.Instance.SetHeroPreview(mPreviewObj, previewTexture, heroData, heroData.race, config, UIManager.Instance.OnPreviewHero);
                        }
                        else
                        {
                            previewPanelObj.SetActive(false);
                            previewTexture.cachedGameObject.SetActive(false);
                        }
                    }

                    if(throneLabel)
                    {
                        throneLabel.text = Localization.GetText(data.id);    
                    }
                    
                    if (retainTimeLabel)
                    {
                        // Stops any earlier timer first, so repeated Init calls leave only one
                        // coroutine writing the labels.
                        StopAllCoroutines();
                        StartCoroutine(SetTimer(data));
                    }

                    if (challengeButton)
                    {
                        // Hides the challenge button when the holder is the local avatar; a
                        // data-defined holder has no player, so the button stays visible.
                        bool bMySelf = mThroneInfo.player != null && mThroneInfo.player.uid == Avatar.Instance.uid;
                        challengeButton.gameObject.SetActive(!bMySelf);
                    }

                    for (int i = 0; i < fxTitleObj.Length; i++)
                    {
                        // Only the effect whose position matches the throne index is shown.
                        fxTitleObj[i].SetActive(mThroneIndex == i ? true : false);
                    }
                }
            }
            else
            {
                // The wait countdown restarts the same way as the hold timer, after the running
                // one is stopped.
                if (waitTimeLabel)
                {
                    StopAllCoroutines();
                    StartCoroutine(SetWaitTimer());
                }

                for (int i = 0; i < fxTitleObj.Length; i++)
                {
                    fxTitleObj[i].SetActive(false);
                }
            }
        }

        /// <summary>
        /// Every second, computes the hold time as mRetainTime minus the seconds left in the
        /// season, clamped at zero. It writes that time as days, hours and minutes, then picks the
        /// buff tier from data.throneDefs. For example, with mRetainTime 90000 and 1000 seconds
        /// left, the hold time is 89000: above 86400, so the label shows 1 day, 0 hours, 43
        /// minutes.
        /// </summary>
        private IEnumerator SetTimer(GameOfThroneData data)
        {
            var wait = new WaitForSeconds(1f);
            while (true)
            {
                float remainTime    = GameTime.GetRemainTime(mThroneInfo.seasonEndTime);
                int retainTime      = (int)(mRetainTime - remainTime);

                retainTime = Mathf.Max(0, retainTime);

                string day      = Localization.GetTextFormat("UI_TIME_DAY" , retainTime / 86400);
                string hour     = Localization.GetTextFormat("UI_TIME_HOUR" , (retainTime % 86400) / 3600);
                string minute   = Localization.GetTextFormat("UI_TIME_MINUTE" , (retainTime % 3600) / 60);
                string retaining = Localization.GetText("UI_RETAINING");
                // Thresholds are strict, so exactly 86400 seconds uses the hours form and exactly
                // 3600 uses the minutes form.
                if (retainTime > 86400)
                {
                    retainTimeLabel.text = Localization.GetTextFormat( string.Format("{0} {1} {2} {3}", day, hour, minute, retaining) );
                }
                else if (retainTime > 3600)
                {
                    retainTimeLabel.text = Localization.GetTextFormat( string.Format("{0} {1} {2}", hour, minute, retaining) );
                }
                else
                {
                    retainTimeLabel.text = Localization.GetTextFormat( string.Format("{0} {1}", minute, retaining) );
                }
                
                int index = data.throneDefs.Length - 1;
                // Picks the last tier whose retainTime is not above the current hold time. If none
                // is above it, the last tier is used.
                for (int i = 0; i < data.throneDefs.Length; ++i)
                {
                    if (retainTime < data.throneDefs[i].retainTime)
                    {
                        index = i - 1;
                        break;
                    }
                }

                // Example with tier retainTimes 0, 3600 and 86400 and a hold time of 5000: the
                // loop stops at i = 2 and picks tier 1. A hold time below the first tier gives -1,
                // which this clamps to tier 0.
                index = Mathf.Max(0, index);

                if (buffLabel)
                {
                    string format = (data.throneDefs[index].buffHPBuildings < 0) ? "-{0:P0}" : "+{0:P0}";
                    buffLabel.text = string.Format(format, data.throneDefs[index].buffHPBuildings);
                }

                if (throneValueLabel)
                {
                    throneValueLabel.text = Localization.GetNumberText(data.throneDefs[index].throneValue);
                }
                
                // The hold time can only pass mRetainTime when the remaining season time has gone
                // below zero, so the loop ends after the season end and onResetSlot fires.
                if (retainTime > mRetainTime)
                {
                    break;
                }

                yield return wait;
            }
            
            if (onResetSlot != null)
            {
                onResetSlot();
            }
        }
        
        /// <summary>
        /// Counts down to seasonEndTime once per second, clamping at zero, in hh:mm:ss from one
        /// hour up and in mm:ss below that. For example, 3725 seconds shows 01:02:05 and 125
        /// seconds shows 02:05. The label is written once at zero before the loop ends and
        /// onResetSlot is raised.
        /// </summary>
        private IEnumerator SetWaitTimer()
        {
            var wait = new WaitForSeconds(1f);
            while (true)
            {
                float remainTime = Mathf.Max(0f, GameTime.GetRemainTime(mThroneInfo.seasonEndTime));

                string time;
                if (remainTime >= 3600)
                {
                    time = string.Format("{0:D2}:{1:D2}:{2:D2}",
                                         (int)(remainTime / 3600),
                                         (int)((int)remainTime % 3600) / 60,
                                         (int)((int)remainTime % 3600) % 60);
                }
                else
                {
                    time = string.Format("{0:D2}:{1:D2}",
                                         (int)(remainTime / 60),
                                         (int)(remainTime % 60));
                }

                waitTimeLabel.text = Localization.GetTextFormat("UI_WAIT_TIME", time);

                if (remainTime <= 0f)
                {
                    break;
                }

                yield return wait;
            }

            if (onResetSlot != null)
            {
                onResetSlot();
            }
        }

        /// <summary>
        /// Sends the battle request for this throne. Only a response with result true closes the
        /// menu and leaves town, and the response is passed on to the battle mode.
        /// </summary>
        private void BattleStart()
        {
            var request = new TalvoVia.C2S.GameOfThroneBattleRequest();
            request.throneIndex = mThroneIndex;
            Network.Instance.SendPacketAsync<TalvoVia.C2S.GameOfThroneBattleRequest, TalvoVia.C2S.GameOfThroneBattleResponse>
            (
                request
                , ( TalvoVia.C2S.GameOfThroneBattleRequest req, TalvoVia.C2S.GameOfThroneBattleResponse response)
                        => {
                            if (response.result == true)
                            {
                                TopFrameUI.current.CloseCurrentMenu();

                                TownMain.Instance.Leave(delegate()
                                {
                                    // 전투 씬으로 데이터전달.
                                    GameMain.Instance.SetMode(eGameMode.Battle, eBattleMode.GameOfThrone, mThroneIndex, response );
                                });
                            }
                        }
            );
        }

        public void OnClick_Challenge()
        {
            // Blocks the challenge when no attempts remain; this method does not change the stored
            // count.
            if (mCallengeCount <= 0)
            {
                SystemMessageUI.Show(Localization.GetText("UI_CANT_CHALLENGE"));
                return;
            }

            GameOfThroneData data = DataManager.gameOfThroneData[mThroneIndex];
            string title	= string.Empty;
			string content	= Localization.GetTextFormat( "UI_STAGE_CHALLENGE", Localization.GetText(data.id) );
			PopupMessageBox.Show( title, content, eMessageBoxType.OK_CANCEL, delegate()
			{
                BattleStart();
			} );
        }

        public void OnClick_Ranking()
        {
            // Opens the ranking popup for this throne's index.
            PopupUI.CreateAsync<PopupThroneRanking>(mThroneIndex);
        }
    }
}
