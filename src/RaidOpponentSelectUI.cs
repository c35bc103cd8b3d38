/*
 * Runs the raid ranking opponent screen: the player's own panel (playerInfos[0]) shown beside
 * either the opponent list or one opponent's detail panel (playerInfos[1]), which replace each
 * other. Init requests the list, each list slot's click requests that opponent's details, and the
 * detail reply binds the challenge button to that opponent's uid. A challenge checks that the
 * formation has heroes, offers gem revival for heroes not revived, checks hero slots, then sends
 * RaidRankingBattleRequest; OK leaves town and enters raid battle mode. Enabling hides the town
 * camera and refreshes the player's own info, and disabling shows the camera again.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using C2S = TalvoVia.C2S;

namespace TalvoVia
{
    public class RaidOpponentSelectUI : UI
    {
        /// <summary>
        /// Serializable so the inspector can fill both panels; heroSlot is the template cloned when
        /// a hero grid has fewer than five children.
        /// </summary>
        [System.Serializable]
        public class PlayerInfo
        {
            public GameObject gameObject;
            public UIPlayerProfile profile;
            public UILabel rankLabel;
            public UILabel trophyLabel;
            public UIGrid heroGrid;
            public UIHeroView heroSlot;
        }

        public PlayerInfo[] playerInfos;

        public GameObject listObj;
        public UIGrid listGrid;
        public GameObject listSlot;
        public UILabel listRefreshCostLabel;

        public UILabel rewardTrophyLabel;
        public UILabel rewardCandyLabel;
        public UIButton challengeButton;
        public UILabel remainChallengeCountLabel;

        private void Awake()
        {
            // Starts in list view with the opponent panel hidden; Init repeats this so reopening
            // gives the same state.
            playerInfos[1].gameObject.SetActive(false);
            listObj.SetActive(true);
        }

        private void OnEnable()
        {
            Util.ShowTownCamera(false);
            RefreshMyInfo();
        }

        private void OnDisable()
        {
            Util.ShowTownCamera(true);
        }

        private void Destroy()
        {
            // Fades the whole UI to alpha 0 over 0.2 seconds and asks UIManager to destroy it only
            // once that tween finishes.
            EventDelegate.Set(TweenAlpha.Begin(gameObject, 0.2f, 0f, 0f).onFinished, () =>
            {
                Singleton<UIManager>.Instance.Destroy(this);
            });
        }

        public override void Init(params object[] parms)
        {
            base.Init(parms);

            TopFrameUI.current.SetTitleText(Localization.GetText("UI_RAID_RANK_TITLE"));
            TopFrameUI.current.SetActiveResources(true, true, false, true, true);

            // Shows the refresh cost of 10, the same amount OnClick_OpListRefresh checks against
            // the gem balance.
            listRefreshCostLabel.text = Localization.GetNumberText(10);

            playerInfos[1].gameObject.SetActive(false);
            listObj.SetActive(true);
            // The template slot stays hidden until a successful list reply turns it back on.
            listSlot.SetActive(false);
            // false asks for the current list; only the gem-gated refresh button sends true.
            OpponentListRequest(false);
        }

        private void RefreshMyInfo()
        {
            playerInfos[0].profile.Init((Player)Avatar.Instance, true);
            playerInfos[0].trophyLabel.text = Localization.GetNumberText(Avatar.Instance.trophy);

            string[] formation = Avatar.Instance.GetFormationMainHeroIds(eFormationGroup.CampaignAndPlayerBattle);
            List<Transform> slotList = playerInfos[0].heroGrid.GetChildList();

            int j = 0;
            // Always fills five hero slots, cloning heroSlot when the grid has too few; j stays
            // equal to i, so a formation of 3 ids fills slots 0 to 2 and gives slots 3 and 4 a
            // null hero.
            for (int i = 0; i < 5; i++)
            {
                GameObject go;

                if (i >= slotList.Count)
                {
                    go = NGUITools.AddChild(playerInfos[0].heroGrid.gameObject, playerInfos[0].heroSlot.gameObject);
                }
                else
                {
                    go = slotList[i].gameObject;
                }

                UIHeroView view = go.GetComponent<UIHeroView>();
                if (j < formation.Length)
                {
                    view.Init(Inventory.GetHero(formation[i]));
                    j++;
                }
                else
                    view.Init(null);

            }

            playerInfos[0].heroGrid.repositionNow = true;
        }

        private void OpponentListRequest(bool refresh)
        {
            C2S.RaidRankingBattleOpponentListRequest req = new C2S.RaidRankingBattleOpponentListRequest();
            req.refresh = refresh;
            Singleton<Network>.Instance.SendPacketAsync<C2S.RaidRankingBattleOpponentListRequest, C2S.RaidRankingBattleOpponentListResponse>(req, (request, response) =>
            {
                if (response.result == C2S.peRaidBattleResult.OK)
                {
                    // myRank is zero-based and is shown plus one, so rank 0 appears as 1.
                    playerInfos[0].rankLabel.text = Localization.GetTextFormat("UI_RANK_NUMBER", response.myRank + 1);
                    // The reply carries the gem balance, which replaces the local value, e.g.
                    // after a paid refresh.
                    Avatar.Instance.gem.value = response.gem;

                    List<Transform> slotList = listGrid.GetChildList();

                    listSlot.SetActive(true);
                    int i = 0;
                    // Reuses grid children per opponent and clones listSlot for the rest; i
                    // carries on into the next loop so every leftover child past the opponent
                    // count is hidden.
                    for (; i < response.opponents.Length; i++)
                    {
                        GameObject go;
                        if (i >= slotList.Count)
                        {
                            go = NGUITools.AddChild(listGrid.gameObject, listSlot);
                        }
                        else
                        {
                            go = slotList[i].gameObject;
                        }

                        // Reset before the grid repositions, so reused and new slots are laid out
                        // from the same origin.
                        go.transform.localPosition = Vector3.zero;
                        SetRaidOpponentListElement(i, go, response.opponents[i]);
                    }
                    for (; i < slotList.Count; i++)
                    {
                        slotList[i].gameObject.SetActive(false);
                    }
                    listGrid.repositionNow = true;
                }
                else
                {
                    // A failed result becomes a key by prefixing UI_ to its upper-cased enum name.
                    SystemMessageUI.Show(Localization.GetText("UI_" + response.result.ToString().ToUpper()));
                }
            }, PacketSendType.Default);
        }

        private void OpponentInfoRequest(PM_RaidPlayer opponent)
        {
            C2S.RaidRankingBattleOpponentRequest req = new C2S.RaidRankingBattleOpponentRequest();
            req.uid = opponent.uid;
            req.trophy = opponent.trophy;
            Singleton<Network>.Instance.SendPacketAsync<C2S.RaidRankingBattleOpponentRequest, C2S.RaidRankingBattleOpponentResponse>(req, (request, response) =>
            {
                // Swaps the list for the opponent panel only once the details arrive.
                playerInfos[1].gameObject.SetActive(true);
                listObj.SetActive(false);

                // Also zero-based: rank 4 is shown as 5.
                playerInfos[1].rankLabel.text = Localization.GetTextFormat("UI_RANK_NUMBER", response.rank + 1);
                playerInfos[1].profile.Init((PM_Player)opponent, true);
                playerInfos[1].trophyLabel.text = Localization.GetNumberText(opponent.trophy);

                List<Transform> slotList = playerInfos[1].heroGrid.GetChildList();

                // Orders the returned heroes by the opponent's formation; the five slots take the
                // first five and the rest get null.
                List<PM_HeroMini> heroes = Formation.GetFormationMainHero(response.heroes.ToList(), opponent.formation);
                for (int i = 0; i < 5; i++)
                {
                    GameObject go = null;
                    if (i >= slotList.Count)
                    {
                        go = NGUITools.AddChild(playerInfos[1].heroGrid.gameObject, playerInfos[1].heroSlot.gameObject);
                    }
                    else
                    {
                        go = slotList[i].gameObject;
                    }

                    UIHeroView view = go.GetComponent<UIHeroView>();
                    view.Init(i < heroes.Count ? heroes[i] : null);
                }

                playerInfos[1].heroGrid.repositionNow = true;

                // The +#;-#;0 format signs non-zero values: 5 shows +5, -3 shows -3 and 0 shows 0.
                rewardTrophyLabel.text = response.rewardTrophy.ToString("+#;-#;0");
                rewardCandyLabel.text = response.rewardCandy.ToString("+#;-#;0");

                // 99 is passed as the second value of the UI_MIN_PER_MAX format; with 0 remaining
                // the label takes the unable color.
                remainChallengeCountLabel.text = Localization.GetText("UI_TODAY_CHALLENGE") + Localization.GetTextFormat("UI_MIN_PER_MAX", response.remainChallengeCount, 99);
                remainChallengeCountLabel.color = response.remainChallengeCount == 0 ? Const.UI_LABEL_COLOR_UNABLE : Color.white;

                // EventDelegate.Set replaces any earlier handler, so the button targets the
                // opponent whose details were loaded last.
                EventDelegate.Set(challengeButton.onClick, () =>
                {
                    OnClick_Challenge(opponent.uid);
                });
            }, PacketSendType.Default);
        }

        private void SetRaidOpponentListElement(int index, GameObject go, PM_RaidPlayer opponent)
        {
            go.SetActive(true);

            UIRect rt = go.GetComponent<UIRect>();
            // Each slot starts transparent and fades in over 0.2 seconds, delayed 0.1 seconds per
            // index, so slot 3 starts after 0.3 seconds.
            rt.alpha = 0f;
            TweenAlpha ta = TweenAlpha.Begin(go, 0.2f, 1f, 0f);
            ta.delay = 0.1f * index;

            UIPlayerProfile profile = go.GetComponent<UIPlayerProfile>();
            profile.Init((PM_Player)opponent, opponent.trophy, true);

            UIButton button = go.GetComponentInChildren<UIButton>();
            // Set replaces the handler from a slot's earlier use, so a reused slot opens only its
            // current opponent.
            EventDelegate.Set(button.onClick, () =>
            {
                OnClick_OpListSlot(opponent);
            });
        }

        public void OnClick_Close()
        {
            Destroy();

            // Closing fades this UI out and reactivates TownUI if UIManager still has one.
            TownUI townUI = Singleton<UIManager>.Instance.GetUI<TownUI>();
            if (townUI != null)
            {
                townUI.gameObject.SetActive(true);
            }
        }

        public void OnClick_TeamSetting()
        {
            TopFrameUI.Create<HeroFormationUI>(eFormationGroup.CampaignAndPlayerBattle);
        }

        public void OnClick_Gem()
        {
            // Gem purchase goes through TownUI's gem button handler; nothing happens when there is
            // no TownUI.
            TownUI townUI = Singleton<UIManager>.Instance.GetUI<TownUI>();
            if (townUI)
            {
                townUI.OnClick_GemButton();
            }
        }

        public void OnClick_OpInfoClose()
        {
            playerInfos[1].gameObject.SetActive(false);
            listObj.SetActive(true);
        }

        public void OnClick_OpListRefresh()
        {
            // Refresh is blocked without 10 gems; no gems are deducted in this class.
            if (!Avatar.Instance.IsEnoughResource(eResourceType.Gem, 10))
            {
                return;
            }

            OpponentListRequest(true);
        }

        public void OnClick_OpListSlot(PM_RaidPlayer opponent)
        {
            OpponentInfoRequest(opponent);
        }

        public void OnClick_Ranking()
        {
            TopFrameUI.Create<RankingUI>();
        }

        public void OnClick_Challenge(string uid)
        {
            // With no heroes in the formation, shows a message and opens formation setup instead
            // of challenging.
            if (Avatar.Instance.GetFormationMainHeroIds(eFormationGroup.CampaignAndPlayerBattle).Length == 0)
            {
                SystemMessageUI.Show(Localization.GetText("UI_BATTLE_HERO_FORMATION_ZERO"));
                OnClick_TeamSetting();
                return;
            }

            string[] heroIds = Avatar.Instance.GetFormationMainHeroIds(eFormationGroup.CampaignAndPlayerBattle);

            int price = 0;
            List<string> revivalHeroIds = new List<string>();

            // price sums GetReviveInstantPrice over each formation hero found in Inventory, ids
            // with no hero are skipped, and heroes whose isRevive is false go into revivalHeroIds.
            foreach (var heroId in heroIds)
            {
                HeroCache hero = Inventory.GetHero(heroId);
                if (hero != null)
                {
                    price += hero.GetReviveInstantPrice();
                    if (!hero.isRevive)
                        revivalHeroIds.Add(heroId);
                }
            }

            // On OK, the revival request is sent only if gems cover price, and otherwise nothing
            // follows; on cancel, the challenge stops only when revivalHeroIds is as long as the
            // formation, so with 2 of 3 needing revival it still goes on. Every path that
            // continues reaches HeroSlotCheck.
            if (revivalHeroIds.Count > 0)
            {
                var message = Localization.GetTextFormat("UI_REVIVAL_HERO_COUNT", revivalHeroIds.Count) + Localization.GetTextFormat("UI_INSTANT_REVIVAL", price);
                PopupMessageBox.ShowEx(string.Empty, message, eMessageBoxType.OK_CANCEL, (result) =>
                {
                    if (result == eMessageBoxResult.OK)
                    {
                        if (!Avatar.Instance.IsEnoughResource(eResourceType.Gem, price))
                            return;

                        Singleton<Network>.Instance.HeroRevivalTimeUpdateRequest(revivalHeroIds, true, price);
                    }
                    else
                    {
                        if (revivalHeroIds.Count == heroIds.Length)
                        {
                            SystemMessageUI.Show(Localization.GetText("UI_REVIVAL_HERO_ALL"));
                            return;
                        }
                    }

                    HeroSlotCheck(uid);
                });
            }
            else
            {
                HeroSlotCheck(uid);
            }
        }

        private void HeroSlotCheck(string uid)
        {
            // When IsEnoughHeroSlotNum(3) fails, the challenge is sent only after the player
            // confirms the popup.
            if (!Inventory.IsEnoughHeroSlotNum(3))
            {
                PopupMessageBox.Show(string.Empty, Localization.GetText("UI_LOW_HERO_SLOT_NUM_CONFIRM"), eMessageBoxType.OK_CANCEL, () =>
                {
                    ChallengeRequest(uid);
                });
            }
            else
                ChallengeRequest(uid);
        }

        private void ChallengeRequest(string uid)
        {
            C2S.RaidRankingBattleRequest req = new C2S.RaidRankingBattleRequest();
            req.uid = uid;
            Singleton<Network>.Instance.SendPacketAsync<C2S.RaidRankingBattleRequest, C2S.RaidRankingBattleResponse>(req, (request, response) =>
            {
                switch (response.result)
                {
                    case C2S.peRaidBattleResult.OK:
                        // On OK the rank battle counts toward quest progress, the menu closes, and
                        // the battle mode is set only after TownMain finishes leaving.
                        Inventory.QuestUpdate("playRankBattle", 1);
                        TopFrameUI.current.CloseCurrentMenu();
                        TownMain.Instance.Leave(() =>
                        {
                            Singleton<GameMain>.Instance.SetMode(eGameMode.Battle, eBattleMode.Raid, response);
                        });
                        break;
                    case C2S.peRaidBattleResult.NOT_ENOUGH_COST:
                        SystemMessageUI.Show(Localization.GetText("UI_CANT_CHALLENGE"));
                        break;
                    // An expired cache shows its message and reloads the opponent list with
                    // refresh set to false.
                    case C2S.peRaidBattleResult.CACHE_EXPIRED:
                        SystemMessageUI.Show(Localization.GetText("UI_RAID_CACHE_EXPIRED"));
                        OpponentListRequest(false);
                        break;
                    default:
                        SystemMessageUI.Show(Localization.GetText("UI_" + response.result.ToString().ToUpper()));
                        break;
                }
            }, PacketSendType.Default);
        }
    }
}
