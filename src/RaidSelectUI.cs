/*
 * Shows the raid choice screen with the player's trophies and a gold raid cost of 100, colored as
 * unable when gold is below 100. Closing, the gold raid and the ranking battle each fade out and
 * destroy this UI: closing also reactivates TownUI, the gold raid waits for Network's request
 * callback first, and the ranking battle opens RaidOpponentSelectUI.
 */
using UnityEngine;
using C2S = TalvoVia.C2S;

namespace TalvoVia
{
    public class RaidSelectUI : UI
    {
        public UIButton closeButton;
        public UILabel trophyLabel;
        public UILabel goldRaidCostLabel;

        public override void Init(params object[] parms)
        {
            trophyLabel.text = Avatar.Instance.trophy.ToString();
            goldRaidCostLabel.text = Localization.GetNumberText(100);
            // Compares against the same 100 the label shows: 99 gold gives the unable color, 100
            // gives white.
            goldRaidCostLabel.color = Avatar.Instance.gold < 100 ? Const.UI_LABEL_COLOR_UNABLE : Color.white;
        }

        private void Destroy()
        {
            EventDelegate.Set(TweenAlpha.Begin(gameObject, 0.2f, 0f, 0f).onFinished, () =>
            {
                Singleton<UIManager>.Instance.Destroy(this);
            });
        }

        public void OnClick_Close()
        {
            Destroy();

            TownUI townUI = Singleton<UIManager>.Instance.GetUI<TownUI>();
            if (townUI != null)
            {
                townUI.gameObject.SetActive(true);
            }
        }

        public void OnClick_GoldRaid()
        {
            Singleton<Network>.Instance.RaidGoldBattleRequest(() =>
            {
                Destroy();
            });
        }

        public void OnClick_RankingBattle()
        {
            Destroy();
            Singleton<UIManager>.Instance.CreateAsync<RaidOpponentSelectUI>();
        }

        public void OnClick_RankingList()
        {

        }
    }
}
