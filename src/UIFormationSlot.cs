/*
 * Shows one formation slot: its lock state, its number, the assigned main hero and its aid heroes.
 * Init reads the avatar's formation for the group and takes the first uid stored at this slot's
 * position as the main hero. It then passes that hero and the position to every aid view. Clicking
 * the slot opens the hero inventory popup for the group and position set by Init.
 */
namespace TalvoVia
{
    using UnityEngine;

    /**
	 * @brief	진형 슬롯
	 */

    public class UIFormationSlot : MonoBehaviour
    {
        public GameObject goLock;               //!< 슬롯 잠김
        public GameObject goAdd;				//!< 슬롯 비었음
        public UILabel titleLabel;              //!< 번호
        public UIHeroView heroView;			    //!< 영웅 뷰

        public UIAidHeroView[] aidHeroViews;    //!< 원조영웅
        public UISprite selectSprite;

        protected eFormationGroup mGroup;       //!< 진영 타입
        public int mPos = 0;					//!< 진영 inventory 위치

        public System.Action<UIFormationSlot> onHeroAssign;

        // 속성 ----------------------------------------------------------------

        public bool isLock { get { return goLock.activeSelf; } }

        // 메소드 --------------------------------------------------------------

        public void Init(eFormationGroup group, int pos)
        {
            // Lock runs first, so in the branches with no hero entry goAdd keeps the value that
            // Lock gave it.
            mGroup = group;
            mPos = pos;

            Lock(Avatar.Instance.IsLockHallIndex(pos));
            // Shown 1-based, so position 0 reads 1.
            titleLabel.text = (pos + 1).ToString();

            // 유저 정보의 진영 정보 가져오기
            PM_FormationInfo info = Avatar.Instance.GetFormation(group, false);
            if (info != null)
            {
                if (info.ContainsKey(pos))
                {
                    // Only the first uid in the list at this position is used for the main hero.
                    string heroUid = info[pos][0];

                    HeroCache heroCache = Inventory.GetHero(heroUid);
                    if (heroCache != null)
                    {
                        heroView.Init(heroCache);
                        goAdd.SetActive(false);
                    }
                    else
                    {
                        // A uid with no cached hero counts as empty and shows the add marker.
                        heroView.Init(null);
                        goAdd.SetActive(true);
                    }

                    // Aid view indices are passed as a + 1, so the first aid view gets 1.
                    for(int a = 0; a < aidHeroViews.Length; ++a)
                        aidHeroViews[a].Init(group, heroCache, pos, a + 1);
                }
                else
                {
                    heroView.Init(null);

                    for (int a = 0; a < aidHeroViews.Length; ++a)
                        aidHeroViews[a].Init(group, null, pos, a + 1);
                }
            }
            else
            {
                heroView.Init(null);
                for (int a = 0; a < aidHeroViews.Length; ++a)
                    aidHeroViews[a].Init(group, null, pos, a + 1);
            }
        }

        public void Lock(bool value)
        {
            // After this call the lock and add markers are always in opposite states.
            goLock.SetActive(value);
            goAdd.SetActive(!value);
        }

        // 콜백 ----------------------------------------------------------------

        //! 영웅 슬롯 클릭
        public void Onclick_HeroSlot()
        {
            // Uses mGroup and mPos from the last Init.
            PopupUI.CreateAsync<PopupHeroInventory>(mGroup, eTeamPart.Main, mPos);
        }
    }
}
