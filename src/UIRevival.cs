/*
 * Shows a revival countdown that follows a dead hero and restores the hero once it revives. Init
 * takes the hero from the first parameter, stops any running coroutines and starts three.
 * SetRevival darkens and freezes the hero's model, or restores it. Timer refreshes the remaining
 * time once per real-time second, and UpdateDepth also starts from the hero. When Timer sees the
 * hero revived, it runs SetRevival again, this time through the revive branch, and hides the
 * widget.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace TalvoVia
{
public class UIRevival : UITargetFollow
{
    public UILabel timeLeftLabel;
    public UIProgressBar timeProgressBar;

    private Hero mHero;
    private float mRemainTime;

    protected override void Init(Transform followTarget, params object[] parms)
    {
        base.Init(followTarget);

        // parms[0] must be a Hero; the coroutines use mHero without null checks.
        mHero = (Hero)parms[0];
        mRemainTime = mHero != null ? mHero.info.GetRemainRevivalTime() : 0f;

        StopAllCoroutines();

        StartCoroutine(SetRevival());
        StartCoroutine(Timer());
        StartCoroutine(UpdateDepth(mHero));
    }

    void OnDisable()
    {
        StopAllCoroutines();
    }

    IEnumerator SetRevival()
    {
        bool isRevive = mHero.info.isRevive;

        // For a hero that is still dead and already has an entity, the first pass waits one end of
        // frame before applying the tint.
        if (mHero.goEntity && !isRevive)
        {
            yield return Const.WAIT_FOR_END_OF_FRAME;
        }

        // Polls each end of frame until the entity exists, then applies the state once. A dead
        // hero gets a disabled animator and a dark _Color property block; a revived hero gets a
        // null block, which clears the override.
        while (true)
        {
            if (mHero.goEntity)
            {
                if (mHero.cachedAnimator)
                {
                    mHero.cachedAnimator.enabled = isRevive;
                }

                MaterialPropertyBlock prop = null;

                if (!isRevive)
                {
                    prop = new MaterialPropertyBlock();
                    prop.SetColor(Shader.PropertyToID("_Color"), new Color(0.2f, 0.2f, 0.2f));
                }

                if(mHero.cachedRenderer)
                   mHero.cachedRenderer.SetPropertyBlock(prop);

                break;
            }

            yield return Const.WAIT_FOR_END_OF_FRAME;
        }

        SetFollowPosY(mHero);
		
        if (isRevive)
        {
            mHero.CreateMinions(eEntityFSM.Peace, mHero.cachedTransform.position);
            mHero.SetPositionByTarget(mHero.targetEntity);

            GameObject effect = EffectPool.Play("HeroRebirth", mHero.cachedTransform.position);

            if (effect)
            {
                EffectAttacher attacher = NGUITools.AddMissingComponent<EffectAttacher>(effect);

                if (attacher)
                {
                    attacher.Init(mHero.cachedTransform, true);
                }
            }            
        }
    }

    IEnumerator Timer()
    {
        float revivalTime = DataManager.GetHeroRevivalTime(mHero.info.level);
        // Progress is the elapsed fraction of the revival time, e.g. 60 s total with 45 s left
        // gives 0.25.
        timeProgressBar.value = mHero.info.isRevive ? 0f : (revivalTime - mRemainTime) / revivalTime;

        // A real-time wait keeps the countdown ticking even when Time.timeScale is zero or
        // changed.
        WaitForSecondsRealtime wait = new WaitForSecondsRealtime(1f);

        while (!mHero.info.isRevive)
        {
            mRemainTime = mHero.info.GetRemainRevivalTime();
            revivalTime = DataManager.GetHeroRevivalTime(mHero.info.level);

            // From one hour up the format is hh:mm:ss, e.g. 3725 gives 01:02:05; below an hour it
            // is mm:ss, e.g. 125 gives 02:05.
            if (mRemainTime >= 3600f)
            {
                timeLeftLabel.text = string.Format("{0:D2}:{1:D2}:{2:D2}", (int)(mRemainTime / 3600), (int)(mRemainTime % 3600) / 60, (int)(mRemainTime % 3600) % 60);
            }
            else
            {
                timeLeftLabel.text = string.Format("{0:D2}:{1:D2}", (int)(mRemainTime / 60), (int)(mRemainTime % 60));
            }

            timeProgressBar.value = (revivalTime - mRemainTime) / revivalTime;

            yield return wait;
        }

        StopCoroutine(SetRevival());
        StartCoroutine(SetRevival());

        Hide();
    }
}
}
