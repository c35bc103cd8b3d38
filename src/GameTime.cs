/*
 * Gives the game a clock shifted by timeGap, the number of seconds subtracted from the device's
 * UTC time, and keeps per-frame values: Update folds time spent out of focus into one frame's
 * delta, and FixedUpdate stores the fixed-step time.
 */
using UnityEngine;

namespace TalvoVia
{
    [ScriptExecutionOrder(eScriptExecutionOrder.GameTime)]
    public class GameTime : MonoBehaviour
    {
        #region static

        public static System.DateTime Now
        {
            get
            {
                return UtcNow.ToLocalTime();
            }
        }

        public static System.DateTime UtcNow
        {
            get
            {
                return System.DateTime.UtcNow.AddSeconds(-timeGap);
            }
        }

        public static float deltaWithFocusOutTime;
        public static float focusOutTime;
        public static double timeGap;

        public static float fixedDeltaTime = 0.04f;    // 25fps

        public static float fixedTime;

        #endregion

        void Update()
        {
            // focusOutTime is cleared after use, so the time spent away is added to one frame
            // only.
            deltaWithFocusOutTime = Time.deltaTime + focusOutTime;
            focusOutTime = 0;
        }

        void FixedUpdate()
        {
            fixedTime = Util.RoundTwoDigits(Time.fixedTime);
        }

        /// <summary>
        /// Both helpers measure against the shifted clock. With timeGap 30, an event 100 device
        /// seconds ago reads as 70 seconds elapsed.
        /// </summary>
        public static float GetElapsedTime(System.DateTime criteriaTime)
        {
            var elapsedTime = (float)(System.DateTime.UtcNow.Subtract(criteriaTime).TotalSeconds - timeGap);
            return elapsedTime;
        }

        public static float GetRemainTime(System.DateTime completeTime)
        {
            var remainTime = (float)(completeTime.Subtract(System.DateTime.UtcNow).TotalSeconds + timeGap);
            return remainTime;
        }
    }
}
