/*
 * Loads and displays another player's town from data passed through GameMain.modeParams, with
 * input limited to pressing and picking buildings. Start reads the player, trophy count,
 * buildings, heroes, formation and hero hall ids from slots 1 to 6 and builds the owner from the
 * player packet. It requests the profile UI asynchronously, then loads the background, buildings
 * and heroes in that order before spawning workers and villagers and setting isLoadingCompleted.
 * No drag handlers are overridden, so drag events reach the empty base methods.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace TalvoVia
{
    public class OtherTownController : TownController
    {
        /// <summary>
        /// Stays null until the CreateAsync callback runs, which is why Finish tests it.
        /// </summary>
        OtherTownUI mTownUI;

        private IEnumerator Start()
        {
            // Cleared until the last line of Start, so pollers wait for the whole sequence.
            isLoadingCompleted = false;

            // Each cast assumes its slot holds the listed type; a mismatch throws
            // InvalidCastException and Start stops before isLoadingCompleted is set.
            PM_Player player = (PM_Player)Singleton<GameMain>.Instance.modeParams[1];
            int trophy = (int)Singleton<GameMain>.Instance.modeParams[2];
            List<PM_Building> buildings = (List<PM_Building>)Singleton<GameMain>.Instance.modeParams[3];
            List<PM_Hero> heroes = (List<PM_Hero>)Singleton<GameMain>.Instance.modeParams[4];
            PM_FormationInfo formation = (PM_FormationInfo)Singleton<GameMain>.Instance.modeParams[5];
            List<string> heroHallIds = (List<string>)Singleton<GameMain>.Instance.modeParams[6];
            // The owner must be set before LoadBuildings, which reads TownMain.Owner.race.
            TownMain.Owner = Player.FromPacket(player);

            Singleton<UIManager>.Instance.CreateAsync<OtherTownUI>((ui, parms) =>
            {
                mTownUI = ui;

                // The profile is filled in from the same packet and trophy count read above.
                mTownUI.InitProfile(player, trophy);
            });

            // 배경 로드
            yield return StartCoroutine(LoadBackground("map/town/" + player.race));

            // 건물 로드
            yield return StartCoroutine(LoadBuildings(TownMain.Owner.race, buildings));

            // 영웅 로드
            yield return StartCoroutine(LoadHeroes(TownMain.Owner.race, heroes, formation, heroHallIds, eEntityFSM.Peace, eBattleSide.None, true));

            // 건물 레벨 1 이상인 경우만 
            // 건물 수와 상관없이 건축기사 캠프 수만큼만 생성
            int HutCount = Ground.Instance.GetBuildingCount("BuilderCamp");
            CharacterManager.Instance.CreateWorker(HutCount);
            CharacterManager.Instance.CreateVillager();

            // 건설 중인 건물의 일꾼을 배치한다.
            Ground.Instance.SetWorkingBuildingWorker();

            // 보호 구역 표시
            Ground.Instance.SetProtectedAreaColor(Const.PROTECED_AREA_COLOR_DEFALUT);
            Ground.Instance.SetProtectedArea();

            // 건물들 Is Attack 이라면, Peace 상태로 변경
            foreach (Building b in Ground.Instance.Buildings)
            {
                if (b.hasAnimator)
                {
                    b.SetFSM(eEntityFSM.Peace);
                }
            }

            // The third argument is a random float between 10 and 30 inclusive.
            Singleton<GameMain>.Instance.PlayMusic(eMusicMode.Town, true, Random.Range(10.0f, 30.0f));

            // 출전 중인 도둑의 타겟팅 UI를 닫는다.
            UITargetFollow.HideAll();

            isLoadingCompleted = true;
        }

        public override IEnumerator Finish()
        {
            if (mTownUI != null)
            {
                mTownUI.Fade(false, 0.2f); // ui 메뉴 fade out

                mTownUI.enabled = false;

                yield return new WaitForSeconds(0.2f);

                Singleton<UIManager>.Instance.Destroy(mTownUI);
            }
        }

        /// <summary>
        /// Camera control is re-enabled right after OnBuildingMoveStart, which locks it when a
        /// building is hit, so the camera stays movable in this town.
        /// </summary>
        public override void OnPressStart()
        {
            OnBuildingMoveStart();
            TownMain.Instance.EnableCameraControl(true);
        }

        public override void OnPress(float pressTime)
        {
            OnBuildingPress(pressTime);
        }

        public override void OnPressEnd()
        {
            // Releases that ended a drag skip the move-end handling.
            if (!TownMain.Instance.isDragging)
            {
                OnBuildingMoveEnd();
            }
        }

        /// <summary>
        /// Overrides the base value of false, so buildings here can be picked.
        /// </summary>
        public override bool IsPickable()
        {
            return true;
        }
    }
}
