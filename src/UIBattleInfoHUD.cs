/*
 * Floating combat text that follows an entity and fades out by itself. Init takes the entity, an
 * optional LabelType (Skill by default) and an optional string formatted into the localized text,
 * then styles the label from the matching LabelSetting. Scale, position and alpha tweens are
 * created on first use and rewound on each later Init, so one object can be reused. A coroutine
 * deactivates it once the alpha tween's duration has passed.
 */
using System;
using System.Collections;
using UnityEngine;

namespace TalvoVia
{
	public class UIBattleInfoHUD : UITargetFollow
	{
		public enum LabelType
		{
			NormalAttack,
			NormalDamaged,
			CriticalAttack,
			CriticalDamaged,
			Skill,
			Dodge,
			Heal
		}

		[Serializable]
		public class LabelSetting
		{
			public string localization;

			public Vector2 positionOffset;

			public int size = 26;

			public Color colorTop = Color.gray;

			public Color colorBottom = Color.white;

			public UILabel.Effect effect = UILabel.Effect.Outline;

			public bool scaleShakeTween = true;

			public bool positionUpTween = true;

            public LabelSetting()
			{
			}
		}

		public UIPanel panel;

		public Transform randomPositionTransform;

		public UILabel label;

		public GameObject goTween;

		public UIBattleInfoHUD.LabelSetting normalAttackSetting;

		public UIBattleInfoHUD.LabelSetting normalDamagedSetting;

		public UIBattleInfoHUD.LabelSetting criticalAttackSetting;

		public UIBattleInfoHUD.LabelSetting criticalDamagedSetting;

		public UIBattleInfoHUD.LabelSetting skillSetting;

		public UIBattleInfoHUD.LabelSetting dodgeSetting;

		public UIBattleInfoHUD.LabelSetting healSetting;

		private TweenScale mTweenScale;

		private TweenPosition mTweenPosition;

		private TweenAlpha mTweenAlpha;

		public UIBattleInfoHUD()
		{
		}

		protected override void Init(Transform followTarget, params object[] parms)
		{
			base.Init(followTarget, parms);
			Entity entity = (Entity)parms[0];
			UIBattleInfoHUD.LabelType labelType = UIBattleInfoHUD.LabelType.Skill;
			if (parms.Length > 1)
			{
				labelType = (UIBattleInfoHUD.LabelType)parms[1];
			}
			string arg;
			if (parms.Length > 2)
			{
				arg = (string)parms[2];
			}
			else
			{
				arg = string.Empty;
			}
			this.SetFollowPosY(entity);
			UIBattleInfoHUD.LabelSetting labelSetting = this.GetLabelSetting(labelType);
			// The setting's offset gets random jitter of up to 20 horizontally and 10 vertically,
			// spreading repeated numbers on the same entity.
			this.randomPositionTransform.localPosition = labelSetting.positionOffset + new Vector2(UnityEngine.Random.Range(-20f, 20f), UnityEngine.Random.Range(-10f, 10f));
			this.label.fontSize = labelSetting.size;
			this.label.applyGradient = true;
			this.label.gradientTop = labelSetting.colorTop;
			this.label.gradientBottom = labelSetting.colorBottom;
			this.label.effectStyle = labelSetting.effect;
			this.label.text = Localization.GetTextFormat(labelSetting.localization, new object[]
			{
				arg
			});
			if (labelSetting.scaleShakeTween)
			{
				// Scale eases in from 1.3 to 1 over 0.5s; when a setting turns it off, a tween
				// left from an earlier use is disabled.
				if (this.mTweenScale == null)
				{
					this.mTweenScale = TweenScale.Begin(this.goTween, 0.5f, Vector3.one);
					this.mTweenScale.method = UITweener.Method.EaseIn;
					this.mTweenScale.from = Vector3.one * 1.3f;
				}
				this.mTweenScale.ResetToBeginning();
				this.mTweenScale.PlayForward();
			}
			else if (this.mTweenScale != null && this.mTweenScale.enabled)
			{
				this.mTweenScale.enabled = false;
			}
			if (labelSetting.positionUpTween)
			{
				// The text rises 10 units over 0.5s after a 0.15s delay.
				if (this.mTweenPosition == null)
				{
					this.mTweenPosition = TweenPosition.Begin(this.goTween, 0.5f, new Vector3(0f, 10f));
					this.mTweenPosition.delay = 0.15f;
					this.mTweenPosition.from = Vector3.zero;
				}
				this.mTweenPosition.ResetToBeginning();
				this.mTweenPosition.PlayForward();
			}
			else if (this.mTweenPosition != null && this.mTweenPosition.enabled)
			{
				this.mTweenPosition.enabled = false;
			}
			bool flag = false;
			// Critical and skill text lasts 1s, every other type 0.6s.
			switch (labelType)
			{
			case UIBattleInfoHUD.LabelType.CriticalAttack:
			case UIBattleInfoHUD.LabelType.CriticalDamaged:
			case UIBattleInfoHUD.LabelType.Skill:
				flag = true;
				break;
			}
			if (this.mTweenAlpha == null)
			{
				this.mTweenAlpha = TweenAlpha.Begin(base.gameObject, 1f, 1f, 0f);
				// Curve keys are fractions of the duration: fade in over the first 20%, hold, fade
				// out over the last 20%. At 0.6s that is 0.12s in and fading from 0.48s.
				this.mTweenAlpha.animationCurve = new AnimationCurve(new Keyframe[]
				{
					new Keyframe(0f, 0f),
					new Keyframe(0.2f, 1f),
					new Keyframe(0.8f, 1f),
					new Keyframe(1f, 0f)
				});
				this.mTweenAlpha.from = 0f;
			}
			this.mTweenAlpha.duration = ((!flag) ? 0.6f : 1f);
			this.mTweenAlpha.ResetToBeginning();
			this.mTweenAlpha.PlayForward();
			// Deactivation is timed to the alpha duration, so the object turns off just as it
			// reaches zero alpha.
			base.StartCoroutine(this.SetDeactiveTimer(this.mTweenAlpha.duration));
		}

		private UIBattleInfoHUD.LabelSetting GetLabelSetting(UIBattleInfoHUD.LabelType type)
		{
			switch (type)
			{
			case UIBattleInfoHUD.LabelType.NormalAttack:
				return this.normalAttackSetting;
			case UIBattleInfoHUD.LabelType.NormalDamaged:
				return this.normalDamagedSetting;
			case UIBattleInfoHUD.LabelType.CriticalAttack:
				return this.criticalAttackSetting;
			case UIBattleInfoHUD.LabelType.CriticalDamaged:
				return this.criticalDamagedSetting;
			case UIBattleInfoHUD.LabelType.Skill:
				return this.skillSetting;
			case UIBattleInfoHUD.LabelType.Dodge:
				return this.dodgeSetting;
			case UIBattleInfoHUD.LabelType.Heal:
				return this.healSetting;
			// Types without their own case fall back to the skill style.
			default:
				return this.skillSetting;
			}
		}

		private IEnumerator SetDeactiveTimer(float time)
		{
			yield return new WaitForSeconds(time);
			base.gameObject.SetActive(false);
			yield break;
		}
	}
}
