/*
 * Builds a hero list for choosing the profile thumbnail and sends the choice to the server. Init
 * reduces the inventory's heroes to one entry per dataId and passes them to uiHeroList. The
 * callbacks set in Awake decide which slot is marked as in use, how the slots are sorted and what
 * a click does. A click resolves the hero by uid and sends a thumbnail request. The response
 * handler stores the new dataId on Avatar, refreshes any open profile views and closes the popup.
 */
using UnityEngine;

namespace TalvoVia
{
    // 별도로 만들기보단 여기서 히어로 리스트 만들기
    public class PopupThumbnailSelect : PopupUI
    {
        public UIHeroList       uiHeroList;
        protected UIHeroView    mClickHeroView ;
        
        /// <summary>
        /// Heroes shown in the list, at most one per dataId. It is filled in Init and is not
        /// cleared there, so a later Init keeps earlier entries.
        /// </summary>
        private System.Collections.Generic.List<HeroCache> thumbnailHeroes;
        public PopupThumbnailSelect()
        {
            thumbnailHeroes = new System.Collections.Generic.List<HeroCache>();
        }

        protected override void Awake()
        {
            base.Awake();

            // The callbacks are set in Awake, so they are in place before Init calls
            // uiHeroList.Init.
            uiHeroList.checkUsedFunc = CheckSelectHero;
            uiHeroList.onClickSlot = OnClick_HeroSlot;
            uiHeroList.sortComparison = HeroListSortComparison;
        }

        public override void Init(params object[] parms)
        {
            base.Init(parms);

            var heroesFilter = Inventory.GetHeroes(true);                   // 썸네일 리스트에 필요한 파라미터만 데이터에서 얻기

			// heroId starts with the dataIds already listed, so a dataId seen before is skipped
			// and the first hero met for each dataId wins. For example, if heroesFilter holds two
			// heroes with the same dataId at levels 5 and then 9, only the level 5 one is added.
			var heroId = new System.Collections.Generic.List<string>();
            foreach (var listed in thumbnailHeroes) heroId.Add(listed.dataId);
            foreach(var hero in heroesFilter)
            {
                // The inner loop only confirms that the hero's dataId exists in
                // DataManager.heroData, and heroes missing from it are left out. Every branch of a
                // match breaks out after at most one add.
                foreach(var heroData in DataManager.heroData)           // 받아온 캐릭터의 코드와 필터에 있는 캐릭터의 코드를 헤더부터 비교하여 하나씩만 리스트에 추가(썸네일 이미지가 없어 가장 높은 레벨만 리스트에 추가)
                {
                    if (heroData.id == hero.dataId)
                    {
                        if(thumbnailHeroes.Count < 1)
                        {
                            thumbnailHeroes.Add(hero);
                            heroId.Add(hero.dataId);
                            break;
                        }
                        else
                        {
                            if(!thumbnailHeroes.Contains(hero) && !heroId.Contains(heroData.id))
                            {
                                thumbnailHeroes.Add(hero);
                                heroId.Add(hero.dataId);
                                break;
                            }
                            else
                            {
                                // 이미 리스트에 있는 캐릭터는 추가하지 않음
                                break;
                            }
                        }
                    }
                    else
                    {
                        // 캐릭터의 코드가 같지 않은 경우
                        continue;
                    }
                }                
            }

            uiHeroList.Init(thumbnailHeroes);
        }

        private void OnClick_HeroSlot(UIHeroView heroView)
        {
            // When the uid no longer resolves in the inventory, no request is sent.
            HeroCache hero = Inventory.GetHero(heroView.uid);

            if ( hero != null)
            {
                ProfileThumbnailRequest(hero);
            }
        }

        private bool CheckSelectHero(string uid)
        {
            // True only when the hero's dataId equals Avatar's thumbnailId, so every hero sharing
            // that dataId counts as selected. An unknown uid gives false.
            HeroCache hero = Inventory.GetHero(uid);
            bool result = false;

            if(hero != null)
            {
                if(hero.dataId == Avatar.Instance.thumbnailId)
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Puts the currently selected thumbnail hero ahead of the others. When both heroes are
        /// selected they compare by level ascending, and otherwise HeroCache's own CompareTo
        /// decides. For example, if a is selected and b is not, the result is -1 and a comes first.
        /// </summary>
        private int HeroListSortComparison(HeroCache a, HeroCache b)
        {
            var aCompare = CheckSelectHero(a.uid);
            var bCompare = CheckSelectHero(b.uid);
            bool isEqual = aCompare && bCompare;

            if (aCompare || bCompare)
            {
                if (isEqual)
                {
                    return a.level.CompareTo(b.level);
                }
                else if (aCompare)
                {
                    return -1;
                }
                else
                {
                    return 1;
                }
            }

            return a.CompareTo(b);
        }

        /// <summary>
        /// 프로필(썸네일) 설정 | C2:ProfileThumbnailRequest - S2:ProfileThumbnailResponse
        /// </summary>
        public bool ProfileThumbnailRequest(HeroCache hero)
        {
            C2S.ProfileThumbnailRequest request = new C2S.ProfileThumbnailRequest();
            request.ThumbnailHero = HeroCache.FromPacket(hero);                              // 커맨드 라인 변경에 따라 파라미터를 HeroCache => HeroPacket 으로 변경

            // The send is asynchronous and the method returns true at once; the outcome only
            // arrives in OnProfileThumbnailResponse.
            Singleton<Network>.Instance.SendPacketAsync<C2S.ProfileThumbnailRequest, C2S.ProfileThumbnailResponse>(request, OnProfileThumbnailResponse, PacketSendType.Default);
            return true;
        }

        private void OnProfileThumbnailResponse(C2S.ProfileThumbnailRequest request, C2S.ProfileThumbnailResponse response)
        {
            // On failure a message is shown, the popup stays open and thumbnailId is unchanged.
            if (response.result == false)
            {
                SystemMessageUI.Show(Localization.GetText("썸네일 설정에 실패 했습니다~~"));
                return;
            }

            // 그리고 생성한 히어로의 dataId 로 설정
            Avatar.Instance.thumbnailId = request.ThumbnailHero.dataId;
            
            // 기본 배경 설정
            TownUI townUI = Singleton<UIManager>.Instance.GetUI<TownUI>();
            // Each profile view is refreshed only when UIManager currently finds that UI.
            // thumbnailId is set before this, so their Init reads the new value.
            if (townUI != null)
            {
                townUI.playerProfile.Init(Avatar.Instance, true);                     // 설정된 캐릭터 코드를 배경에 반영
            }

            PopupProfile prorfilUI = Singleton<UIManager>.Instance.GetUI<PopupProfile>();
            if (prorfilUI != null)
            {
                prorfilUI.profile.Init(Avatar.Instance, true);                         // 설정된 캐릭터 코드를 배경에 반영
            }

            // The popup closes only after a successful response.
            Close();
        }
    }
}
