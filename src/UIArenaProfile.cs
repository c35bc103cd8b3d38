/*
 * Shows the arena tier, gauge and points, and can animate a gain. Init with win false draws the
 * given points at once. With win true it starts the gauge at 0, and LateUpdate raises currentPoint
 * each frame until it reaches arenaPoint. Whenever the count passes the next tier's point, it
 * moves up a tier and restarts from 0.
 */
using UnityEngine;

namespace TalvoVia
{
    public class UIArenaProfile : MonoBehaviour
    {
        public UISprite tierSprite;
        public UILabel tierLabel;
        public UIProgressBar tierGaugeProgressBar;
        public UILabel tierGaugeLabel;
        public UILabel pointLabel;

        private float currentPoint = 0.0f;
        private int arenaPoint = 0;
        private int arenaTier = 0;
        private int nextPoint = 0;

        /// <summary>
        /// Each frame adds half of nextPoint per second, so a tier's gauge fills in about two
        /// seconds, for example 500 a second when nextPoint is 1000. At the last tier in
        /// arenaTierData the animation jumps straight to the target.
        /// </summary>
        private void LateUpdate()
        {
            if (currentPoint < arenaPoint)
            {
                if(currentPoint >= nextPoint)
                {
                    if (arenaTier >= DataManager.arenaTierData.Length - 1)
                    {
                        currentPoint = arenaPoint;
                        SetData(arenaPoint);
                        return;
                    }
                    
                    ++arenaTier;
                    nextPoint = DataManager.GetArenaTierPoint(arenaTier + 1);
                    currentPoint = 0;
                }

                SetData((int)currentPoint);
                currentPoint += (nextPoint * 0.5f) * Time.deltaTime;
                
                if (currentPoint >= arenaPoint)
                {
                    currentPoint = arenaPoint;
                    SetData(arenaPoint);
                }
            }
        }

        public void Init(int point, bool win = false)
        {
            currentPoint = 0.0f;
            // With win, the animation target is point and the starting tier comes from the
            // avatar's stored arena points. Without it the target is 0, so LateUpdate does
            // nothing.
            arenaPoint = win ? point : 0;
            int tmpPoint = win ? Avatar.Instance.arenaPoint : point;
            arenaTier = DataManager.GetArenaTier(tmpPoint);
            nextPoint = DataManager.GetArenaTierPoint(arenaTier + 1);

            SetData(win ? 0 : point);
            
            if (pointLabel)
            {
                pointLabel.text = Localization.GetNumberText(point);
            }
        }

        private void SetData(int point)
        {
            // The gauge is point over the next tier's point, so 250 of 1000 is 0.25; a nextPoint
            // of 0 gives 0 instead of dividing.
            float tierGauge = nextPoint > 0 ? (float)point / (float)nextPoint : 0.0f;

            if (tierLabel)
            {
                tierLabel.text = Localization.GetText(string.Format("ARENA_TIER_{0}", arenaTier));
            }
            
            if (tierGaugeLabel)
            {
                tierGaugeLabel.text = Localization.GetTextFormat("UI_MIN_PER_MAX_PERCENT", point, nextPoint, tierGauge);
            }

            if (tierGaugeProgressBar)
            {
                tierGaugeProgressBar.value = tierGauge;
            }
        }

        /// <summary>
        /// Empties the tier label, the gauge and the point label; the gauge label keeps its text.
        /// </summary>
        public void Clear()
        {
            if (tierLabel)
            {
                tierLabel.text = string.Empty;
            }

            if (tierGaugeProgressBar)
            {
                tierGaugeProgressBar.value = 0;
            }

            if (pointLabel)
            {
                pointLabel.text = string.Empty;
            }
        }
    }
}
