// An invisible hero left behind by a Totem, LaserBurn or PawnMaker skill: it casts the skill's sub-skill from its spot until the buff runs out.
using System.Collections.Generic;
using UnityEngine;

namespace TalvoVia
{
	public class ActiveSkillHost : Hero
	{
		static int mSerial;

		Buff mBuff;
		bool mEnding;

		/// <summary>
		/// The host stands in for the caster (side, race, data, level); its skill is the buff
		/// skill's sub-skill "{skill id}_{stringValue or function}_0". It casts once now and again
		/// every repeatTerm.
		/// </summary>
		public void Init(Buff buff)
		{
			mBuff = buff;
			Hero caster = buff.skill.owner;

			ownerHero = caster;
			race = caster.race;
			side = caster.side;
			info = new HeroCache
			{
				uid = string.Format("{0}_{1}_{2}", caster.uid, buff.function, mSerial++),
				dataId = caster.dataId,
				level = caster.level,
				medal = caster.info != null ? caster.info.medal : 0,
			};
			data = caster.data;
			minions = new Minion[0];
			decoys = new List<Hero>();
			pawns = new List<Hero>();
			mHPMax = 1;
			mHP = 1;

			aiPath.canSearch = false;
			aiPath.canMove = false;

			string subId = string.Format("{0}_{1}_0", buff.skill.id, string.IsNullOrEmpty(buff.stringValue) ? buff.function.ToString() : buff.stringValue);
			ActiveSkill skill = buff.skill is AidSkill ? new AidSkill() : new ActiveSkill();
			skill.showLabel = false;
			if (!skill.Init(subId, buff.skill.level, this, buff.skill.heroId))
			{
				Debug.LogErrorFormat("ActiveSkillHost skill not found : {0}", subId);
				mBuff = null;
				Destroy(gameObject);
				return;
			}
			skill.PreloadEffects();
			activeSkill = skill;

			GameObject effect = buff.skill.PlayEffect(eEffectType.SkillBuff, buff.actionIndex, buff.funcIndex, this, true);
			if (effect)
				buff.effect = effect.transform;

			CharacterManager.Instance.hosts.Add(this);
			Cast();
		}

		void Cast()
		{
			if (!activeSkill.isInvoking)
				CharacterManager.Instance.StartCoroutine(activeSkill.Invoke(null, 1f, null));
		}

		void FixedUpdate()
		{
			if (mBuff == null)
				return;

			if (!mEnding)
			{
				mEnding = ownerHero == null || (Battle.Instance != null && Battle.Instance.status == eBattleStatus.Finish);
				if (!mEnding && mBuff.UpdateRepeatTime())
					Cast();
				if (!mEnding)
					mEnding = !mBuff.UpdateDuration();
			}

			// A cast still running refers to the host, so it goes only after the cast.
			if (mEnding && !activeSkill.isInvoking)
			{
				if (mBuff.effect != null)
					mBuff.effect.gameObject.SetActive(false);
				mBuff = null;
				Destroy(gameObject);
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (CharacterManager.Instance != null)
				CharacterManager.Instance.hosts.Remove(this);
		}
	}
}
