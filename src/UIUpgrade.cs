/*
 * Shows a building's upgrade countdown and progress bar in a widget that follows the building.
 * Init stores the building and its next-level build time, then restarts the timer and depth
 * coroutines. Timer refreshes both displays until the building leaves the upgrade state, then
 * hides the widget.
 */
using UnityEngine;
using System.Collections;

namespace TalvoVia
{
    public class UIUpgrade : TalvoVia.UITargetFollow
    {
        public UILabel timeLeftLabel;
        public UIProgressBar timeProgressBar;

        Building mBuilding;
        float mUpgradeTime;

        protected override void Init(Transform followTarget, params object[] parms)
        {
            base.Init(followTarget, new object[0]);
            mBuilding = (Building)parms[0];
            // 0 when there is no next level.
            mUpgradeTime = mBuilding.defNext != null ? mBuilding.defNext.buildingTime : 0;

            SetFollowPosY(mBuilding);
            StopAllCoroutines();
            StartCoroutine(Timer());
            StartCoroutine(UpdateDepth(mBuilding));

        }

        void OnDisable()
        {
            StopAllCoroutines();
        }

        private IEnumerator Timer()
        {
            // Progress is elapsed over total time; a total of 600 with 150 left gives 0.75.
            timeProgressBar.value = mBuilding.inUpgrade ? (mUpgradeTime - mBuilding.upgradeTimeLeft) / mUpgradeTime : 0;

            // 60000/100 is 600: longer builds refresh every second, and shorter ones wait
            // time/600, so a 300 build waits 0.5 s.
            WaitForSeconds waitForOneSecond = new WaitForSeconds(GetUpdateTime(60000/100));

            while (mBuilding.inUpgrade)
            {
                timeLeftLabel.text = Localization.GetTimeText(Mathf.CeilToInt(mBuilding.upgradeTimeLeft), true);

                timeProgressBar.value = (mUpgradeTime - mBuilding.upgradeTimeLeft) / mUpgradeTime;
                yield return waitForOneSecond;
            }

            Hide();
        }

        private float GetUpdateTime(float time)
        {
            if (mUpgradeTime > time)
            {
                return 1;
            }
            else
            {
                return (mUpgradeTime/time);
            }
        }
    }

}
