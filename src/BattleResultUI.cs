/*
 * Builds the end-of-battle screen: it shows or hides its panels by battle mode and by win or loss,
 * fills them from the server's finish response, and routes the result buttons back to town, into a
 * retry or the next stage, or into the mode's menu. One of the two SetResult overloads fills the
 * panels: one for raid-style finishes, one for the throne duel. On a campaign or defence win,
 * SetResult also sends a clear-reward request, and the matching response handler fills the star
 * rewards later. Start runs alongside this and plays the sound, star and progress animations, then
 * lists either the deployed heroes or, in Defence, the enemy tally. When chests were won, the
 * button set stays hidden until ShowRewards has revealed each chest, stored its contents and
 * called SetResultButton.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TalvoVia.C2S;
using UnityEngine;
using DG.Tweening;

using Ease = DG.Tweening.Ease;

using DestMath;
using DarkTonic.MasterAudio;

namespace TalvoVia
{
    public class BattleResultUI : UI
    {
        /// <summary>
        /// One loot row: the object is shown or hidden as a whole and the label carries the signed
        /// amount; SetResult uses index 0 for gold, 1 for trophies and 2 for candy.
        /// </summary>
        [Serializable]
        public class LootResource
        {
            public GameObject gameObject;
            public UILabel label;
        }
        
        public UILabel prograssLabel;

        public UISprite[] starSprites;

        public GameObject wingObj;

        public UIButton townReturnButton;
        public UIButton nextRaidButton;
        public UIButton quickMenuButton;
        public UIButton showRewardButton;
        public UIButton retryButton;
        public UIButton nextDungeonButton;

        public UILabel changeCostLabel;
        public UILabel quickMenuLabel;

        /// <summary>
        /// Read by fixed index 0 to 2 in SetResult, so the inspector array needs at least three
        /// entries in that order.
        /// </summary>
        public LootResource[] lootResources;
        
        public UITable lootResourceTable;
        public UITable buttonTable;
        public UIGrid heroGrid;
        /// <summary>
        /// Acts both as the first hero slot and as the template cloned for the other heroes in
        /// SetHeroes.
        /// </summary>
        public UIBattleResultHeroSlot heroSlot;

        public GameObject defenceEnemyListObj;
        public UIScrollView defenceEnemyScrollView;
        public UIScrollBar defenceEnemyScrollBar;
        public UITable defenceEnemyTable;

        /// <summary>
        /// Template cloned once per alive or dead group in SetDefenceEnemyList.
        /// </summary>
        public GameObject defenceEnemySlot;

        public GameObject clearRewardsObj;
        public UITable rewardItemTable;
        public GameObject rewardItemObj;
        
        // 전리품UI
        public GameObject lootingObj;

        // 성장UI
        public GameObject growUpObj;

        // 왕좌의결투UI
        public GameObject throneObj;

        /// <summary>
        /// Holds the five chest slots built in SetResult; ShowRewards looks up slot i by child
        /// index to match chest i.
        /// </summary>
        public UIGrid itemGrid;
        /// <summary>
        /// rewardObj and lockRewardObj are templates cloned into itemGrid for open and locked chest
        /// slots.
        /// </summary>
        public GameObject rewardObj;
        public GameObject lockRewardObj;
        /// <summary>
        /// Effect templates, instantiated under a revealed reward; ShowRewards picks the index from
        /// hero grade, and items use index 0.
        /// </summary>
        public GameObject[] rewardEffects;

        public UILabel throneMessageLabel;
        public UITable damageTable;
        public UILabel totalDamageLabel;
        public UILabel damageLabel;
        public UITable rankingTable;
        public UILabel prevRankingLabel;
        public UILabel currentRankingLabel;
        
        public UILabel challengeRewardLabel;

        public UILabel stageLabel;

        public GameObject winEffect;
        
        /// <summary>
        /// Read by SetResultButton: when set, the next-raid button and its gold cost appear and the
        /// quick-menu button is hidden.
        /// </summary>
        [HideInInspector] public bool visibleNextRaidButton;

        /// <summary>
        /// Kept so ShowRewards, which can run later from a button click, can still reach the chest
        /// contents and final currency totals.
        /// </summary>
        RaidFinishResponse mFinishResponse;
        
        /// <summary>
        /// The town RTS camera is switched off while this screen is enabled and back on when it is
        /// disabled.
        /// </summary>
        void OnEnable()
        {
            Util.SetTownRtsCamera(false);
        }

        void OnDisable()
        {
            Util.SetTownRtsCamera(true);
        }

        /// <summary>
        /// Hides the templates and effects up front; clones made from them later are switched on
        /// explicitly.
        /// </summary>
        void Awake()
        {
            heroSlot.gameObject.SetActive(false);
            winEffect.SetActive(false);
            
            for(int i = 0, count = rewardEffects.Length; i < count; ++i)
                rewardEffects[i].SetActive(false);
        }
        
        /// <summary>
        /// With no battle result yet there is nothing to show, so the screen hides itself.
        /// </summary>
        public override void Init(params object[] parms)
        {
            if (Battle.Instance.result == eBattleResult.None)
                gameObject.SetActive(false);
        }

        /// <summary>
        /// Entry point for a finished raid, campaign or defence battle; it must be called before
        /// ShowRewards can run, because ShowRewards reads the stored response.
        /// </summary>
        public void SetResult(RaidFinishResponse response)
        {
            mFinishResponse = response;

            bool battleWin = (Battle.Instance.result == eBattleResult.Win);
            wingObj.SetActive(battleWin);
            winEffect.SetActive(battleWin);

            // Campaign: modeParams[1] holds the campaign id, which is mapped to a chapter and
            // stage index for the title.
            if (Battle.mode == eBattleMode.Campaign)
            {
                stageLabel.gameObject.SetActive(true);

                string campaignId = (string)GameMain.Instance.modeParams[1];
                int stageCampaignDataIndex = DataManager.GetCampaignDataIndex(campaignId);
                int capterIndex = DataManager.campaignData[stageCampaignDataIndex].capterIndex;
                int stageIndex = DataManager.campaignData[stageCampaignDataIndex].stageIndex;

                int stageCount = CampaignUI.GetStageCount(capterIndex);
                // The last stage of a chapter reads "BOSS", others read chapter-stage counted from
                // 1; for example capterIndex 1, stageIndex 2 in a 5-stage chapter gives "2-3 ",
                // while stageIndex 4 gives "BOSS ".
                stageLabel.text = (stageIndex + 1 == stageCount) ? "BOSS " : Localization.GetTextFormat("{0}-{1} ", capterIndex + 1, stageIndex + 1);
                stageLabel.text += Localization.GetText(campaignId);

                if (battleWin)
                {
                    // A win sends the star count just earned; the reply goes to
                    // OnCampaignClearRewardResponse, which compares it to the previous best.
                    CampaignClearRewardRequest request = new CampaignClearRewardRequest();
                    request.stageDataIdx = stageCampaignDataIndex;
                    request.curStar = Battle.Instance.GetStarNum();

                    Network.Instance.SendPacketAsync<CampaignClearRewardRequest, CampaignClearRewardResponse>(request, OnCampaignClearRewardResponse);
                }
            }
            else if (Battle.mode == eBattleMode.Defence)
            {
                stageLabel.gameObject.SetActive(true);

                // Defence: modeParams[2] holds the defence stage index, used both for the title
                // and for the clear-reward request.
                int defenceStageIdx = (int)GameMain.Instance.modeParams[2];
                string campaignId = DataManager.GetDefenceData(defenceStageIdx).id;
                stageLabel.text = Localization.GetText(campaignId);

                if (battleWin)
                {
                    DefenceClearRewardRequest request = new DefenceClearRewardRequest();
                    request.stageIdx = defenceStageIdx;
                    request.curStar = Battle.Instance.GetStarNum();

                    Network.Instance.SendPacketAsync<DefenceClearRewardRequest, DefenceClearRewardResponse>(request, OnDefenceClearRewardResponse);
                }
            }

            // Labels the quick-menu button with the mode's own menu name; modes without one get
            // the generic quick menu text.
            if (quickMenuLabel)
            {
                switch (Battle.mode)
                {
                    case eBattleMode.Campaign: quickMenuLabel.text = Localization.GetText("UI_OPEN_CAMPAIGN_MENU"); break;
                    case eBattleMode.Raid: quickMenuLabel.text = Localization.GetText("UI_OPEN_RAID_MENU"); break;
                    case eBattleMode.Defence: quickMenuLabel.text = Localization.GetText("UI_OPEN_DEFENCE_MENU"); break;
                    default: quickMenuLabel.text = Localization.GetText("UI_OPEN_QUICK_MENU"); break;
                }
            }

            // All stars start hidden; Start reveals and animates as many as the battle earned.
            foreach (var star in starSprites)
                star.cachedGameObject.SetActive(false);

            // On a win, all four result panels are hidden first, and then only the one the mode
            // needs is switched on.
            if (battleWin)
            {
                {
                    lootingObj.SetActive(false);
                    growUpObj.SetActive(false);
                    throneObj.SetActive(false);
                    clearRewardsObj.SetActive(false);

                    // A defence win shows the clear-reward panel, which
                    // OnDefenceClearRewardResponse fills when the server replies, and brings up
                    // the buttons at once.
                    if (Battle.mode == eBattleMode.Defence)
                    {
                        clearRewardsObj.SetActive(true);

                        stageLabel.gameObject.SetActive(true);

                        int defenceStageIdx = (int)GameMain.Instance.modeParams[2];
                        string campaignId = DataManager.GetDefenceData(defenceStageIdx).id;
                        stageLabel.text = Localization.GetText(campaignId);

                        SetResultButton();
                    }
                    else
                    {
                        lootingObj.SetActive(true);

                        // An empty array replaces null so the slot loop, the Length check and
                        // ShowRewards can all read it.
                        if (response.chestContents == null)
                            response.chestContents = new PM_ChestContents[0];

                        // Always five chest slots: one open placeholder per chest received, and
                        // the remaining slots locked with the requirement that unlocks them; with
                        // 2 chests, slots 0 and 1 are open, slot 2 asks for three stars and slots
                        // 3 and 4 ask for a treaty.
                        string[] requireMessage = { "UI_REQUIRE_STAR1", "UI_REQUIRE_STAR2", "UI_REQUIRE_STAR3", "UI_REQUIRE_TREATY", "UI_REQUIRE_TREATY" };
                        for (int i = 0; i < 5; ++i)
                        {
                            // The open slots show the chest's icon and a "show reward" caption
                            // until ShowRewards replaces them with the real contents.
                            ItemData itemData = DataManager.GetItemData(response.chestDataId);

                            if (i < response.chestContents.Length)
                            {
                                GameObject go = NGUITools.AddChild(itemGrid.gameObject, rewardObj);
                                UIItemView view = go.GetComponent<UIItemView>();

                                if (view != null)
                                {
                                    if (itemData != null)
                                        view.iconSprite.spriteName = itemData.iconSpriteName;

                                    view.nameLabel.text = Localization.GetText("UI_SHOW_REWARD");
                                }
                            }
                            else
                            {
                                GameObject go = NGUITools.AddChild(itemGrid.gameObject, lockRewardObj);
                                UILabel label = go.GetComponentInChildren<UILabel>();
                                if (label)
                                    label.text = Localization.GetText(requireMessage[i]);

                                // Slots 3 and 4 are the treaty slots; all of their child objects
                                // are switched on.
                                if (i > 2) // Treaty
                                {
                                    for (int ci = 0; ci < go.transform.childCount; ++ci)
                                        go.transform.GetChild(ci).gameObject.SetActive(true);
                                }
                            }
                        }

                        // The templates were only used for cloning and are hidden again so they do
                        // not show in the grid.
                        rewardObj.SetActive(false);
                        lockRewardObj.SetActive(false);

                        // With chests, only the show-reward button is visible, and the normal
                        // buttons appear once ShowRewards finishes; with none, ShowRewards runs at
                        // once to apply currencies and show the buttons.
                        if (response.chestContents.Length > 0)
                        {
                            showRewardButton.gameObject.SetActive(true);

                            townReturnButton.gameObject.SetActive(false);
                            nextRaidButton.gameObject.SetActive(false);
                            quickMenuButton.gameObject.SetActive(false);
                            retryButton.gameObject.SetActive(false);
                            nextDungeonButton.gameObject.SetActive(false);

                            buttonTable.repositionNow = true;
                        }
                        else
                        {
                            StartCoroutine(ShowRewards());
                        }

                        // Gold and candy rows show only for positive amounts, and the trophy row
                        // shows for any non-zero change; a negative trophy value turns red,
                        // otherwise green.
                        lootResources[0].gameObject.SetActive(response.lootGold > 0);
                        lootResources[0].label.text = Localization.GetNumberTextWithSign(response.lootGold);
                        lootResources[1].gameObject.SetActive(response.rewardTrophy != 0);
                        response.rewardTrophy = battleWin ? response.rewardTrophy : -response.rewardTrophy;
                        lootResources[1].label.text = Localization.GetNumberTextWithSign(response.rewardTrophy);
                        lootResources[1].label.color = response.rewardTrophy < 0 ? Color.red : Color.green;
                        lootResources[2].gameObject.SetActive(response.rewardCandy > 0);
                        lootResources[2].label.text = Localization.GetNumberTextWithSign(response.rewardCandy);

                        lootResourceTable.repositionNow = true;
                    }
                }
            }
            else
            {
                // A loss shows the growth panel instead of loot, and the result buttons come up
                // straight away.
                if (Battle.mode == eBattleMode.Defence)
                { 
                    stageLabel.gameObject.SetActive(true);

                    int defenceStageIdx = (int)GameMain.Instance.modeParams[2];
                    string campaignId = DataManager.GetDefenceData(defenceStageIdx).id;
                    stageLabel.text = Localization.GetText(campaignId);
                }

                lootingObj.SetActive(false);
                growUpObj.SetActive(true);
                clearRewardsObj.SetActive(false);
                
                SetResultButton();
            }
        }

        /// <summary>
        /// Entry point for the throne duel, filling the throne panel with damage and ranking
        /// changes instead of loot.
        /// </summary>
        public void SetResult(GameOfThroneBattleFinishResponse response)
        {
            bool battleWin = (Battle.Instance.result == eBattleResult.Win);
            wingObj.SetActive(battleWin);
            winEffect.SetActive(battleWin);

            if (quickMenuLabel)
            {
                switch (Battle.mode)
                {
                    case eBattleMode.GameOfThrone: quickMenuLabel.text = Localization.GetText("UI_OPEN_GAME_OF_THRONE_MENU"); break;
                    default: quickMenuLabel.text = Localization.GetText("UI_OPEN_QUICK_MENU"); break;
                }
            }

            foreach (var star in starSprites)
                star.cachedGameObject.SetActive(false);
            
            lootingObj.SetActive(false);
            growUpObj.SetActive(false);
            throneObj.SetActive(true);
            clearRewardsObj.SetActive(false);

            throneMessageLabel.text = Localization.GetText(response.messageId);
            challengeRewardLabel.text = Localization.GetNumberTextWithSign(response.challengeReward);

            // "#,##0" adds group separators, so 1234567 shows as "1,234,567"; a damage of 2500
            // shows as "(+2,500)".
            totalDamageLabel.text = response.totalDamage.ToString("#,##0");
            damageLabel.text = response.damage.ToString("(+#,##0)");

            // Rankings arrive zero-based, with a negative value meaning unranked, so 0 is shown as
            // rank 1.
            prevRankingLabel.text = response.prevRanking < 0 ? Localization.GetText("UI_NOT_RANKING") :
                Localization.GetTextFormat("UI_RANK_NUM", response.prevRanking + 1);

            string rankingString = response.currentRanking < 0 ? Localization.GetText("UI_NOT_RANKING") :
                Localization.GetTextFormat("UI_RANK_NUM", response.currentRanking + 1);
            currentRankingLabel.text = Localization.GetTextFormat("UI_CHANGED_VALUE", rankingString);

            // Colour of the new ranking: white if unchanged, green when first entering the
            // ranking, red when the number grew (a worse place), green when it shrank; for
            // example, prev 4 and current 2 turn green.
            if (response.currentRanking == response.prevRanking)
                currentRankingLabel.color = Color.white;
            else if (response.prevRanking < 0)
                currentRankingLabel.color = NGUIText.ParseColor("7EFF00FF");
            else
                currentRankingLabel.color = NGUIText.ParseColor(response.currentRanking > response.prevRanking ? "FF5050FF" : "7EFF00FF");

            damageTable.repositionNow = true;
            rankingTable.repositionNow = true;

            SetResultButton();
        }

        /// <summary>
        /// Runs as a coroutine, so the sound loads in its own coroutine while the star and progress
        /// animations start after a 0.2 second pause.
        /// </summary>
        IEnumerator Start()
        {
            // The result sound prefab is loaded from an asset bundle, and the win or lose cue
            // plays only once that load calls back.
            StartCoroutine(AssetBundleManager.GetAssetAsync<GameObject>(@"sound/ui/battle/result", "UI_BattleResult", (prefab) =>
            {
                Instantiate(prefab);

                MasterAudio.PlaySound(Battle.Instance.result == eBattleResult.Win ? "BattleWin" : "BattleLose");
            }));
            
            yield return new WaitForSeconds(0.2f);

            int starNum = Battle.Instance.GetStarNum();
            
            // Stars beyond the sprite array are skipped, and each star pops from near zero to full
            // size with a 0.5 second stagger; three stars start at 0, 0.5 and 1.0 seconds.
            for (int i = 0; i < starNum; ++i)
            {
                if (i < starSprites.Length)
                {
                    var trs = starSprites[i].cachedTransform;
                    trs.gameObject.SetActive(true);
                    trs.localScale = new Vector3(0.01f, 0.01f, 0.01f);
                    trs.DOScale(1f, 0.5f).SetDelay(i * 0.5f).SetEase(Ease.OutBack);
                }
            }

            float destroyRate = 0f;
            // Counts the progress label up from 0 to the battle's destroy rate over starNum * 0.5
            // seconds, so with 3 stars it finishes at 1.5 seconds, as the last star finishes; with
            // no stars the duration is zero.
            DOTween.To(() => destroyRate, (rate) => 
            {
                destroyRate = rate;
                prograssLabel.text = Localization.GetTextFormat("UI_BATTLE_TOTAL_DAMAGE", destroyRate);
            }, Battle.Instance.destroyRate.currentValue, starNum * 0.5f);

            // Defence battles list the enemy tally, and every other mode lists the player's
            // deployed heroes.
            if (Battle.mode != eBattleMode.Defence)
                SetHeroes();
            else
                SetDefenceEnemyList();
        }

        /// <summary>
        /// Chooses the final button set; it is called from SetResult on a loss or a defence win,
        /// from the throne result, and at the end of ShowRewards.
        /// </summary>
        void SetResultButton()
        {
            showRewardButton.gameObject.SetActive(false);

            townReturnButton.gameObject.SetActive(true);
            nextRaidButton.gameObject.SetActive(visibleNextRaidButton);
            // Quick menu is hidden in Portal and Campaign, which use other buttons, and whenever
            // the next-raid button takes its place.
            quickMenuButton.gameObject.SetActive((Battle.mode != eBattleMode.Portal) && (Battle.mode != eBattleMode.Campaign) && !visibleNextRaidButton);
            retryButton.gameObject.SetActive(Battle.mode == eBattleMode.Campaign);
            nextDungeonButton.gameObject.SetActive(Battle.mode == eBattleMode.Campaign);
            // Next dungeon is visible in every campaign result but clickable only after a win,
            // with sprite "btn_2" when enabled and "btn_3" when not.
            nextDungeonButton.enabled = (Battle.Instance.result == eBattleResult.Win);
            nextDungeonButton.normalSprite = Battle.Instance.result == eBattleResult.Win ? "btn_2" : "btn_3";
          
            if (visibleNextRaidButton)
            {
                // The next-raid cost is fixed at 100 gold, and the label takes the unable colour
                // when the player holds less.
                changeCostLabel.text = Localization.GetNumberText(100);
                changeCostLabel.color = (int)Avatar.Instance.gold < 100 ? Const.UI_LABEL_COLOR_UNABLE : Color.white;
            }

            buttonTable.repositionNow = true;
        }

        void SetHeroes()
        {
            defenceEnemyListObj.SetActive(false);
            heroSlot.gameObject.SetActive(true);

            // Only offense-side heroes that were deployed are listed.
            var heroList = CharacterManager.Instance.heroes.Where(h => h.originalSide == eBattleSide.Offense && h.isDeployed);

            int heroNum = heroList.Count();

            // Index 0 goes into heroSlot itself, so clones are made from index 1 on; three heroes
            // give two clones plus the original slot.
            for (int i = 1; i < heroNum; ++i)
            {
                GameObject go = NGUITools.AddChild(heroGrid.gameObject, heroSlot.gameObject);
                UIBattleResultHeroSlot heroView = go.GetComponent<UIBattleResultHeroSlot>();

                heroView.Init(heroList.ElementAt(i));
            }

            if (heroNum > 0)
                heroSlot.Init(heroList.ElementAt(0));
            else
                heroSlot.gameObject.SetActive(false);

            // Every slot starts transparent and fades in over 0.25 seconds, each delayed 0.1
            // seconds more than the last; the fourth slot starts at 0.3 seconds.
            List<Transform> childs = heroGrid.GetChildList();
            for (int i = 0; i < childs.Count; ++i)
            {
                UIRect uiRect = childs[i].GetComponent<UIRect>();
                uiRect.alpha = 0f;

                TweenAlpha tw = TweenAlpha.Begin(childs[i].gameObject, 0.25f, 1f, 0f);
                tw.delay = 0.1f * i;
            }

            heroGrid.repositionNow = true;
        }

        /// <summary>
        /// Tallies the offense side of a defence battle by data id into alive and dead counts, then
        /// builds one slot per non-zero count.
        /// </summary>
        void SetDefenceEnemyList()
        {
            heroGrid.gameObject.SetActive(false);
            defenceEnemyListObj.SetActive(true);

            defenceEnemySlot.SetActive(true);

            // Per data id, x counts alive units and y counts dead ones.
            Dictionary<string, Int2> deadCntDic = new Dictionary<string, Int2>();

            var offenseHeroes = CharacterManager.Instance.heroes.Where(h => (h.originalSide == eBattleSide.Offense && !h.info.isDecoy));
            int offenseTroopNum = offenseHeroes.Count();
            for (int i = 0; i < offenseTroopNum; ++i)
            {
                Hero hero = offenseHeroes.ElementAt(i);

                Int2 aliveDieCnt = Int2.zero;
                Int2 tempDieCnt = Int2.zero;
                // A "Dummy" hero stands for a group of minions: its minions are counted instead,
                // and all of them are filed under the first minion's data id.
                if (hero.dataId == "Dummy")
                {
                    for (int di = 0; di < hero.minions.Length; ++di)
                    {
                        if (hero.minions[di].isDead)
                            tempDieCnt.y++;
                        else
                            tempDieCnt.x++;
                    }

                    if (hero.minions.Length > 0)
                    {
                        // The first sighting of an id adds its pair, and later ones add onto the
                        // stored pair; two Dummy heroes with 3 minions of one id and 1 dead each
                        // end at 4 alive and 2 dead.
                        if (!deadCntDic.TryGetValue(hero.minions[0].dataId, out aliveDieCnt))
                            deadCntDic.Add(hero.minions[0].dataId, tempDieCnt);
                        else
                            deadCntDic[hero.minions[0].dataId] = aliveDieCnt + tempDieCnt;
                    }
                }
                else
                {
                    if (hero.isDead)
                        tempDieCnt.y++;
                    else
                        tempDieCnt.x++;

                    if (!deadCntDic.TryGetValue(hero.dataId, out aliveDieCnt))
                        deadCntDic.Add(hero.dataId, tempDieCnt);
                    else
                        deadCntDic[hero.dataId] = aliveDieCnt + tempDieCnt;
                }
            }

            // Grayscale shader for dead units; when it is not found, dead slots keep the normal
            // look.
            var diedShader = Shader.Find("Unlit/Transparent Colored (GrayScale)");

            var dataIdList = deadCntDic.Keys.ToList();
            int dataIdNum = dataIdList.Count;
            for (int i = 0; i < dataIdNum; ++i)
            {
                string dataId = dataIdList[i];

                Int2 deadCnt = deadCntDic[dataId];
                int alive = deadCnt.x;
                int died = deadCnt.y;

                // An id can yield two slots: one with the alive count and one with the dead count.
                if (alive > 0)
                {
                    GameObject aliveHero = NGUITools.AddChild(defenceEnemyTable.gameObject, defenceEnemySlot);
                    UIHeroView aliveHeroView = aliveHero.GetComponent<UIHeroView>();

                    // An id is resolved as hero data first, then as minion data; if neither
                    // matches, continue moves to the next id, so that id's dead slot is not built
                    // either.
                    HeroData heroData = DataManager.GetHeroData(dataId);
                    if (heroData != null)
                        aliveHeroView.Init(heroData, alive, heroData);
                    else
                    {
                        MinionData minionData = DataManager.GetMinionData(dataId);
                        if (minionData != null)
                            aliveHeroView.Init(minionData, alive);
                        else
                            continue;
                    }

                    // Clears the shader so alive slots draw with the texture's default shader.
                    aliveHeroView.thumbnailTexture.shader = null;
                }

                if (died > 0)
                {
                    GameObject diedHero = NGUITools.AddChild(defenceEnemyTable.gameObject, defenceEnemySlot);
                    UIHeroView diedHeroView = diedHero.GetComponent<UIHeroView>();

                    HeroData heroData = DataManager.GetHeroData(dataId);
                    if (heroData != null)
                        diedHeroView.Init(heroData, died, heroData);
                    else
                    {
                        MinionData minionData = DataManager.GetMinionData(dataId);
                        if (minionData != null)
                            diedHeroView.Init(minionData, died);
                        else
                            continue;
                    }

                    if (diedShader != null)
                    {
                        diedHeroView.heroBgSprite.spriteName = "hg_hero0";
                        diedHeroView.frameSprite.spriteName = "frame_hero0";
                        diedHeroView.thumbnailTexture.shader = diedShader;
                    }
                }
            }

            // The first child in table order is hidden, and EnemyListEffect starts from index 1 to
            // match.
            List<Transform> childs = defenceEnemyTable.GetChildList();
            if (childs.Count > 0)
                childs[0].gameObject.SetActive(false);

            // The fade coroutine is started before Reposition and ResetPosition, but the fades
            // themselves run over later frames.
            StartCoroutine(EnemyListEffect(childs));

            defenceEnemyTable.Reposition();
            defenceEnemyScrollView.ResetPosition();
        }

        /// <summary>
        /// Fades the enemy slots in one at a time and scrolls the list down each time a full row of
        /// 13 has appeared.
        /// </summary>
        IEnumerator EnemyListEffect(List<Transform> childs)
        {
            for (int i = 1; i < childs.Count; i++)
            {
                UIRect uiRect = childs[i].GetComponent<UIRect>();
                uiRect.alpha = 0f;
            }

            defenceEnemyScrollBar.value = 0f;

            int columns = 13;
            // factor is the scroll share of one full row; 27 slots give 27/13, truncated to 2, so
            // factor is 0.5 and the bar moves to 0.5 at slot 13 and to 1.0 at slot 26.
            float factor = 1f / (int)((float)childs.Count / columns);
            float duration = 0.25f;
            float delay = 0.1f;

            for (int i = 1; i < childs.Count; i++)
            {
                TweenAlpha.Begin(childs[i].gameObject, duration, 1f, 0f);

                yield return new WaitForSeconds(delay);

                // After each 13th slot, the fade is allowed to finish, then the scrollbar tweens
                // to the new row before the next slot fades in.
                if (i % columns == 0)
                {
                    yield return new WaitForSeconds(duration);

                    float value = (float)i / columns * factor;
                    float scrollRate = defenceEnemyScrollBar.value;
                    DOTween.To(() => scrollRate, (rate) =>
                    {
                        scrollRate = rate;
                        defenceEnemyScrollBar.value = scrollRate;
                    }, value, delay + duration);

                    yield return new WaitForSeconds(delay + duration);
                }
            }
        }

        /// <summary>
        /// Reveals each chest in order, 0.3 seconds apart, adds its contents to the inventory,
        /// shows any failures in one message, then applies currencies and brings up the result
        /// buttons.
        /// </summary>
        IEnumerator ShowRewards()
        {
            List<Transform> childs = itemGrid.GetChildList();
            StringBuilder errorMessage = null;
            for (int i = 0, count = mFinishResponse.chestContents.Length; i < count; ++i)
            {
                PM_ChestContents chest = mFinishResponse.chestContents[i];
                
                // Slot i of itemGrid is matched to chest i; a slot may carry a hero view, an item
                // view or both.
                var heroView = childs[i].GetComponent<UIHeroView>();
                var itemView = childs[i].GetComponent<UIItemView>();

                if (chest != null)
                {
                    itemView.nameLabel.text = string.Empty;

                    if (chest.result == eUseItemResult.OK)
                    {
                        // A chest holding heroes shows its first hero and an effect chosen by
                        // grade: grade 1 or lower uses effect 0, grade 2 uses 1, and grade 4 or
                        // higher uses 3.
                        if (chest.heroes.Length > 0)
                        {
                            if (heroView != null)
                            {
                                HeroData heroData = DataManager.GetHeroData(chest.heroes[0].dataId);
                                if (heroData != null)
                                {
                                    if (itemView != null)
                                        itemView.iconSprite.cachedGameObject.SetActive(false);

                                    heroView.Init(heroData, 1);

                                    int effectIndex = Mathf.Clamp((int)heroData.grade - 1, 0, 3);
                                    GameObject effect = Instantiate(rewardEffects[effectIndex], heroView.transform, false);
                                    effect.SetActive(true);

                                    yield return new WaitForSeconds(0.3f);
                                }
                            }
                        }
                        else
                        {
                            // Non-hero chests hide the hero thumbnail and show the first item, or
                            // else the first resource and its amount.
                            if (heroView != null)
                                heroView.thumbnailTexture.cachedGameObject.SetActive(false);

                            if (itemView != null)
                            {
                                if (chest.items.Length > 0)
                                {
                                    ItemData itemData = DataManager.GetItemData(chest.items[0].dataId);
                                    if (itemData != null)
                                    {
                                        itemView.Init(itemData, chest.items[0].quantity);
                                    }
                                }
                                else if (chest.resources.Count > 0)
                                {
                                    itemView.Init(chest.resources.Keys.First(), chest.resources.Values.First());
                                }

                                GameObject effect = Instantiate(rewardEffects[0], itemView.transform, false);
                                effect.SetActive(true);

                                yield return new WaitForSeconds(0.3f);
                            }
                        }
                    }
                    else
                    {
                        // A failed chest shows its first blocked hero greyed out, and its error
                        // text is collected for the single message shown after the loop.
                        if (chest.errorHeroIds.Length > 0 && heroView != null)
                        {
                            HeroData heroData = DataManager.GetHeroData(chest.errorHeroIds[0]);
                            if (heroData != null)
                            {
                                if (itemView != null)
                                    itemView.iconSprite.cachedGameObject.SetActive(false);

                                heroView.Init(heroData, 1);
                                heroView.thumbnailTexture.color = Color.gray;
                            }
                        }

                        if (errorMessage == null)
                            errorMessage = new StringBuilder();
                        else
                            errorMessage.AppendLine();
                        // The error text key is "UI_" followed by the result's enum name, and each
                        // later failure is put on a new line.
                        errorMessage.Append(Localization.GetText("UI_" + chest.result));

                        yield return new WaitForSeconds(0.3f);
                    }
                }

                // Contents are added to the inventory for every non-null chest, whatever its
                // result, using whatever item and hero lists it carries.
                if (chest != null)
                {
                    foreach (PM_Item item in chest.items)
                        Inventory.AddItem(item);

                    foreach (PM_Hero hero in chest.heroes)
                        Inventory.AddHero(HeroCache.FromPacket(hero));
                }
            }

            if (errorMessage != null)
                SystemMessageUI.Show(errorMessage.ToString());

            // Outside Campaign the currency totals come from the finish response; in Campaign they
            // are set by OnCampaignClearRewardResponse.
            if (Battle.mode != eBattleMode.Campaign)
            {
                Avatar.Instance.gold.value = mFinishResponse.gold;
                Avatar.Instance.candy.value = mFinishResponse.candy;
                Avatar.Instance.scroll.value = mFinishResponse.scroll;
                Avatar.Instance.gem.value = mFinishResponse.gem;
            }

            SetResultButton();

            buttonTable.repositionNow = true;
        }

        /// <summary>
        /// Handles the campaign clear-reward reply: the reward popup opens only when this run beat
        /// the stored star count, and the currency totals are set from the reply either way.
        /// </summary>
        void OnCampaignClearRewardResponse(CampaignClearRewardRequest request, CampaignClearRewardResponse response)
        {
            int prevStarNum = response.prevStar;
            int curStarNum = request.curStar;

            string header = Localization.GetText("UI_CLEAR_REWARD");
            if (curStarNum > prevStarNum)
                PopupUI.CreateAsync<PopupRewardItemBox>(header, request.stageDataIdx, prevStarNum, curStarNum);
            
            Avatar.Instance.gold.value = response.gold;
            Avatar.Instance.candy.value = response.candy;
            Avatar.Instance.scroll.value = response.scroll;
            Avatar.Instance.gem.value = response.gem;
        }

        /// <summary>
        /// Fills the defence reward table from the stage's data, reusing existing rows and cloning
        /// rewardItemObj for any extra ones, then hides leftover rows; each row gets both star
        /// counts.
        /// </summary>
        void OnDefenceClearRewardResponse(DefenceClearRewardRequest request, DefenceClearRewardResponse response)
        {
            int prevStarNum = response.prevStar;
            int curStarNum = request.curStar;
            int defenceStageIdx = request.stageIdx;

            List<Transform> childs = rewardItemTable.GetChildList();
            int rewardItemNum = DataManager.defenceData[defenceStageIdx].rewardItemIds.Length;
            for (int i = 0; i < rewardItemNum; ++i)
            {
                GameObject go;

                if (i >= childs.Count)
                    go = NGUITools.AddChild(rewardItemTable.gameObject, rewardItemObj);
                else
                    go = childs[i].gameObject;

                // rewardQuantities is read with the same index as rewardItemIds.
                int quantity = DataManager.defenceData[defenceStageIdx].rewardQuantities[i];
                ItemData itemData = DataManager.GetItemData(DataManager.defenceData[defenceStageIdx].rewardItemIds[i]);

                UIRewardItemView rewardItemView = go.GetComponent<UIRewardItemView>();
                rewardItemView.Init(i, itemData, quantity, prevStarNum, curStarNum);
            }

            // Rows beyond this stage's reward count are hidden rather than destroyed, so they can
            // be reused later.
            for (int i = rewardItemNum; i < childs.Count; i++)
                childs[i].gameObject.SetActive(false);

            rewardItemTable.Reposition();
        }

        #region OnClick Events

        /// <summary>
        /// Leaves to town; the screen is destroyed and the mode switched only inside the Leave
        /// callback.
        /// </summary>
        public void OnClick_ReturnButton()
        {
            if (Battle.mode == eBattleMode.Portal)
            {
                TownMain.Instance.Leave(() =>
                {
                    UIManager.Instance.Destroy(this);
                    GameMain.Instance.SetMode(eGameMode.Town);
                });
            }
            else
            {
                TownMain.Instance.Leave(() =>
                {
                    UIManager.Instance.Destroy(this);
                    GameMain.Instance.SetMode(eGameMode.Town);
                });
            }
        }

        public void OnClick_NextRaid()
        {
            // Requests the next gold raid with no callback.
            Network.Instance.RaidGoldBattleRequest(null);
        }

        /// <summary>
        /// Opens the current mode's menu; any mode not listed does nothing.
        /// </summary>
        public void OnClick_QuickMenu()
        {
            switch (Battle.mode)
            {
                case eBattleMode.Campaign: TopFrameUI.Create<CampaignUI>(); break;
                case eBattleMode.Raid: TopFrameUI.Create<RaidOpponentSelectUI>(); break;
                case eBattleMode.Defence: TopFrameUI.Create<DefenceUI>(); break;
                case eBattleMode.GameOfThrone: TopFrameUI.Create<GameOfThroneUI>(); break;
            }
        }

        /// <summary>
        /// The button is disabled first so a second click cannot start ShowRewards again.
        /// </summary>
        public void OnClick_ShowReward()
        {
            showRewardButton.isEnabled = false;
            StartCoroutine(ShowRewards());
        }

        /// <summary>
        /// Restarts the same campaign stage, which modeParams[1] must name; a negative lookup index
        /// falls back to entry 0.
        /// </summary>
        public void OnClick_RetryButton()
        {
            if(GameMain.Instance.modeParams[1] == null)
            {
                SystemMessageUI.Show(Localization.GetText("UI_ERROR"));
                return;
            }

            int campaignIndex = DataManager.GetCampaignDataIndex((string)GameMain.Instance.modeParams[1]);
            campaignIndex = Mathf.Max(campaignIndex, 0);
            string nextCampaignId = DataManager.campaignData[campaignIndex].id;

            // The player's current key count must reach the stage's campaignKey cost, or the retry
            // stops with a message.
            if (Avatar.Instance.GetCurrentKey() < DataManager.campaignData[campaignIndex].campaignKey)
            {
                SystemMessageUI.Show(Localization.GetText("UI_INSUFFICIENT_CAMPAIGN_KEY"));
                return;
            }

            // With fewer than 3 free hero slots a confirm box appears, and the battle starts only
            // from its callback.
            if (!Inventory.IsEnoughHeroSlotNum(3))
            {
                // 보유 영웅 슬롯이 원정에 보낼 수 있는 최대 영웅보다 작을 때 경고 메세지 출력
                PopupMessageBox.Show(string.Empty, Localization.GetText("UI_LOW_HERO_SLOT_NUM_CONFIRM"), eMessageBoxType.OK_CANCEL, () =>
                {
                    GameMain.Instance.SetMode(eGameMode.Battle, eBattleMode.Campaign, nextCampaignId);
                });
            }
            else
            {
                GameMain.Instance.SetMode(eGameMode.Battle, eBattleMode.Campaign, nextCampaignId);
            }
        }

        /// <summary>
        /// Moves on to the campaign entry after the current one; the index is clamped to the data
        /// range, so on the last entry it replays that entry.
        /// </summary>
        public void OnClick_NextDungeonButton()
        {
            if (GameMain.Instance.modeParams[1] == null)
            {
                SystemMessageUI.Show(Localization.GetText("UI_ERROR"));
                return;
            }

            int campaignIndex = DataManager.GetCampaignDataIndex((string)GameMain.Instance.modeParams[1]);
            campaignIndex = Mathf.Clamp(campaignIndex + 1, 0, DataManager.campaignData.Length - 1);
            string nextCampaignId = DataManager.campaignData[campaignIndex].id;

            // The same key check and hero-slot confirm as in retry are applied to the next stage.
            if (Avatar.Instance.GetCurrentKey() < DataManager.campaignData[campaignIndex].campaignKey)
            {
                SystemMessageUI.Show(Localization.GetText("UI_INSUFFICIENT_CAMPAIGN_KEY"));
                return;
            }

            if (!Inventory.IsEnoughHeroSlotNum(3))
            {
                // 보유 영웅 슬롯이 원정에 보낼 수 있는 최대 영웅보다 작을 때 경고 메세지 출력
                PopupMessageBox.Show(string.Empty, Localization.GetText("UI_LOW_HERO_SLOT_NUM_CONFIRM"), eMessageBoxType.OK_CANCEL, () =>
                {
                    GameMain.Instance.SetMode(eGameMode.Battle, eBattleMode.Campaign, nextCampaignId);
                });
            }
            else
            {
                GameMain.Instance.SetMode(eGameMode.Battle, eBattleMode.Campaign, nextCampaignId);
            }
        }

        #endregion
    }
}
