/*
 * Shows a floating number above an entity when production is collected, then hides itself. Init
 * takes the entity and an optional signed amount, and sets the follow height to the entity's
 * rendered height. It then replays a rise tween and a fade tween and schedules deactivation. The
 * tweens are created on the first Init and only reset afterwards, so a reused HUD object replays
 * the same animation.
 */
using UnityEngine;
using System.Collections;

namespace TalvoVia
{
    public class UIProductionCollectHUD : UITargetFollow
    {
        public UILabel label;
        public GameObject goTween;

        private TweenScale mTweenScale;
        private TweenPosition mTweenPosition;
        private TweenAlpha mTweenAlpha;

        protected override void Init(Transform followTarget, params object[] parms)
        {
            base.Init(followTarget, parms);

            var entity = (Entity)parms[0];
            var textStr = string.Empty;
            if(parms.Length > 1)
            {
                // The format gives a sign for positives: 25 shows "+25", -7 shows "-7" and 0 shows
                // "0". With no second parameter the label is blank.
                textStr = ((int)parms[1]).ToString("+#;-#;0");
            }

            // Following at the renderer's height keeps the text at the top of the entity.
            mFollowPosY = entity.cachedRenderer.bounds.size.y;
            label.text = textStr;

            if (mTweenPosition == null)
            {
                // The label child rises 15 units over 0.6 seconds after a 0.3 second delay, always
                // starting from zero.
                mTweenPosition = TweenPosition.Begin(goTween, 0.6f, new Vector3(0, 15));
                mTweenPosition.delay = 0.3f;
                mTweenPosition.from = Vector3.zero;
            }
            mTweenPosition.ResetToBeginning();
            mTweenPosition.PlayForward();

            if (mTweenAlpha == null)
            {
                mTweenAlpha = TweenAlpha.Begin(gameObject, 1, 1, 0);
                // The curve fades in by 20% of the second, holds full until 80%, then fades out,
                // so the text is invisible again at the end of the tween.
                mTweenAlpha.animationCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.2f, 1), new Keyframe(0.8f, 1), new Keyframe(1, 0));
                mTweenAlpha.from = 0;
            }
            mTweenAlpha.ResetToBeginning();
            mTweenAlpha.PlayForward();

            // Two seconds outlasts both tweens, which end at 0.9 and 1.0 seconds, so the object
            // hides only after it has faded out.
            StartCoroutine(SetDeactiveTimer(2));
        }

        IEnumerator SetDeactiveTimer(float time)
        {
            yield return new WaitForSeconds(time);
            this.gameObject.SetActive(false);
        }
    }
}
