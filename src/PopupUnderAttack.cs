/*
 * Shows a countdown and enables an enter button when it reaches zero; the button closes the popup
 * and runs a delegate passed in by the caller.
 */
using System;
using System.Collections;
using UnityEngine;

namespace TalvoVia
{
    public class PopupUnderAttack : PopupUI
    {
        public UILabel timerLabel;
        public UIButton enterButton;

        public PopupUnderAttack()
        {
        }

        public override void Init(params object[] parms)
        {
            base.Init(parms);
            // 버튼은 아직 비활성화
            enterButton.isEnabled = false;

            // parms[0] must be a TimeSpan string and parms[1] an EventDelegate. On any exception
            // the message is logged and the button stays disabled.
            try
            {
                // 파라미터
                TimeSpan time = TimeSpan.Parse((String)parms[0]);

                StartCoroutine(Timer((float)time.TotalSeconds));

                // Set replaces any existing handlers, and the caller's delegate is then added
                // after the close handler.
                EventDelegate.Set(enterButton.onClick, OnClick_CloseButton);
                EventDelegate.Add(enterButton.onClick, (EventDelegate)parms[1]);
            }
            catch (System.Exception e)
            {
                Debug.Log(e.Message);
            }
        }

        private IEnumerator Timer(float totalSeconds)
        {
            int remainTime = Mathf.CeilToInt(totalSeconds);
            WaitForSeconds delay = new WaitForSeconds(1);
            // Counts down to 0 inclusive. For example, 2.3 seconds round up to 3, so 3, 2, 1 and 0
            // show a second apart and the button enables about four seconds in.
            while (remainTime > -1)
            {
                timerLabel.text = Localization.GetTextFormat("UI_UNDER_ATTACK_TIMER", Localization.GetTimeText(remainTime, false));
                --remainTime;
                yield return delay;
            }
            enterButton.isEnabled = true;
        }
    }
}
