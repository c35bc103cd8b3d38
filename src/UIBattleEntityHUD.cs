/*
 * HUD that follows a battle entity, showing its HP gauge and a buff grid. Init binds it to an
 * entity, colors the gauge by side, and registers buffGrid in the entity's buffGrids so
 * RefreshBuffUI can fill it. The grid is removed again when the HUD is disabled or bound to
 * another entity. Show fades it in, and with auto-hide on, LateUpdate fades it out five seconds
 * later.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TalvoVia
{
	public class UIBattleEntityHUD : UITargetFollow
	{
		public UIPanel panel;

		public UIEntityHP entityHP;

		public UIGrid buffGrid;

		public UISprite guageBarSprite;

		protected float mShowStartTime;

		protected bool mAutoHide;

		protected bool mHideTweenerStarted;

		protected Entity mEntity;

		public UIBattleEntityHUD()
		{
		}

		protected virtual void OnDisable()
		{
			if (this.mEntity)
			{
				if (this.mEntity.buffGrids != null)
				{
					this.mEntity.buffGrids.Remove(this.buffGrid);
				}
				this.mEntity = null;
				return;
			}
		}

		/// <summary>
		/// parms[0] must be the Entity; an optional bool in parms[1] sets auto-hide, which defaults
		/// to on. Calling again with the same entity only shows the HUD again.
		/// </summary>
		protected override void Init(Transform followTarget, params object[] parms)
		{
			Entity entity = (Entity)parms[0];
			if (parms.Length > 1)
			{
				this.mAutoHide = (bool)parms[1];
			}
			else
			{
				this.mAutoHide = true;
			}
			if (this.mEntity != entity)
			{
				if (this.mEntity && this.mEntity.buffGrids != null)
				{
					this.mEntity.buffGrids.Remove(this.buffGrid);
				}
				base.Init(followTarget, parms);
				this.mEntity = entity;
				this.SetFollowPosY(this.mEntity);
				this.entityHP.Init(entity);
				// The reference side is Attack in Defence mode and Defense otherwise; units not on
				// it get the ally gauge, and non-unit entities get the ally gauge only in Defence
				// mode.
				eBattleSide eBattleSide = (Battle.mode != eBattleMode.Defence) ? eBattleSide.Defense : eBattleSide.Attack;
				if (entity is Unit)
				{
					if (((Unit)entity).side != eBattleSide)
					{
						this.guageBarSprite.spriteName = "guage_hp_ally";
					}
					else
					{
						this.guageBarSprite.spriteName = "guage_hp_enemy";
					}
				}
				else if (eBattleSide != eBattleSide.Defense)
				{
					this.guageBarSprite.spriteName = "guage_hp_ally";
				}
				else
				{
					this.guageBarSprite.spriteName = "guage_hp_enemy";
				}
				if (this.mEntity.buffGrids == null)
				{
					this.mEntity.buffGrids = new List<UIGrid>();
				}
				if (!this.mEntity.buffGrids.Contains(this.buffGrid))
				{
					this.mEntity.buffGrids.Add(this.buffGrid);
				}
				this.mEntity.RefreshBuffUI();
				base.StopAllCoroutines();
				base.StartCoroutine(this.UpdateDepth(entity));
			}
			else
			{
				this.Show();
			}
		}

		public override void Show()
		{
			base.gameObject.SetActive(true);
			this.mShowStartTime = Time.time;
			this.mHideTweenerStarted = false;
			TweenAlpha tweenAlpha = TweenAlpha.Begin(base.gameObject, 0.2f, 1f, 0f);
			// Clearing onFinished drops a Hide callback queued by an earlier fade-out, so a HUD
			// shown again is not hidden when that tween would have ended.
			tweenAlpha.onFinished.Clear();
		}

		protected override void LateUpdate()
		{
			base.LateUpdate();
			// mHideTweenerStarted keeps the fade-out from restarting on every frame after the
			// five-second mark.
			if (this.mAutoHide && Time.time - this.mShowStartTime > 5f && !this.mHideTweenerStarted)
			{
				this.mHideTweenerStarted = true;
				EventDelegate.Set(TweenAlpha.Begin(base.gameObject, 0.2f, 0f, 0f).onFinished, new EventDelegate.Callback(this.Hide));
			}
		}

		protected void OnHPBarChanged()
		{
			// Color bands: below 0.2 dead, below 0.4 warning, else safe; 0.3 gives warning.
			if (this.entityHP.progressBar.value < 0.2f)
			{
                this.entityHP.progressBar.foregroundWidget.color = Const.COLOR_GAUGE_DEAD;
			}
			else if (this.entityHP.progressBar.value < 0.4f)
			{
                this.entityHP.progressBar.foregroundWidget.color = Const.COLOR_GAUGE_WARNING;
			}
			else
			{
                this.entityHP.progressBar.foregroundWidget.color = Const.COLOR_GAUGE_SAFE;
			}
		}

		public void RefreshPosY()
		{
			this.SetFollowPosY(this.mEntity);
		}
	}
}
