/*
 * Shows an opponent's ranking profile, points and main heroes in a popup with one configurable
 * action button. Init takes the category, the player, an optional label key and an optional click
 * delegate. It fills the ranking profile, shows the arena profile only for the Arena category and
 * lays out five hero slots from the player's formation.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;


using TalvoVia;
using TalvoVia.C2S;

namespace TalvoVia
{
    public class PopupArenaOpponentDetail : PopupUI
    {
        public UIRankingProfile rankingProfile;
        public UIArenaProfile arenaProfile;

        public UIGrid heroGrid;
        public UIHeroView heroSlot;

        public UIButton featureButton;
        public UILabel featureLabel;

        public UILabel pointTitleLabel;

        public override void Init(params object[] parms)
        {
            base.Init(parms);

            eRankingCategory category = (eRankingCategory)parms[0];
            // The player is read with as and then used without a null check, so parms[1] must be a
            // PM_ArenaPlayer.
            PM_ArenaPlayer player = parms[1] as PM_ArenaPlayer;

            if(parms.Length > 2)
            {
                featureLabel.text = Localization.GetText((string)parms[2]);
                
            }

            if(parms.Length > 3)
            {
                // Set replaces the button's existing click delegates with the supplied one; the
                // close handler is added after it, so the button runs the custom action and then
                // closes the popup.
                EventDelegate.Set(featureButton.onClick, (EventDelegate)parms[3]);
                
            }

            EventDelegate.Add(featureButton.onClick, () => {

                Close(true);
            });

            

            rankingProfile.Init(category, (PM_RankPlayer)player, true);

            if(category == eRankingCategory.Arena)
            {
                arenaProfile.gameObject.SetActive(true);
                arenaProfile.Init(player.score, false);

                pointTitleLabel.text = Localization.GetText("UI_HAVE_ARENA_POINT");
            }
            else
            {
                arenaProfile.gameObject.SetActive(false);

                pointTitleLabel.text = Localization.GetText("UI_HAVE_RANK_POINT");
            }




            //hero slots
            List<Transform> childs = heroGrid.GetChildList();
            List<PM_HeroMini> formationheroList = Formation.GetFormationMainHero(player.heroes.ToList(), player.formation);

            // Always fills five slots. Existing grid children are reused and heroSlot is cloned
            // when there are fewer than five; positions past the formation's main heroes get null.
            for (int i = 0; i < 5; ++i)
            {
                GameObject slotObject = null;
                if (i >= childs.Count)
                {
                    slotObject = NGUITools.AddChild(heroGrid.gameObject, heroSlot.gameObject);
                }
                else
                {
                    slotObject = childs[i].gameObject;
                }

                UIHeroView slot = slotObject.GetComponent<UIHeroView>();
                slot.Init(i < formationheroList.Count ? formationheroList[i] : null);
            }

            // Asks the grid to lay out its children again on its next update.
            heroGrid.repositionNow = true;
        }
    }
}
