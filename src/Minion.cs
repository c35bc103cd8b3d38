/*
 * A unit that belongs to a hero and takes its level from the cache and its side and race from that
 * hero. The peace or battle mode picks which state machine it runs.
 */
using UnityEngine;

namespace TalvoVia{
	public class Minion : Unit {
		protected MinionData mData;
		public Hero hero;

		public MinionData data{
			get{
				return mData;
			}
			// Also sets characterData, so base Unit code reads the same data.
			set{
				mData = value;
				characterData = value;
			}
		}

		public void Init(Hero _hero, PM_Minion cache, eEntityFSM fsmState){
			hero = _hero;
			level = cache.level;
			side = _hero.side;
			race = _hero.race;			
			SetFSM(fsmState);
		}

		protected override string GetAssetBundleName(){
			return "character/minion/" + data.bundleName;
		}

		public override void SetFSM(eEntityFSM fsmState) {
			switch(fsmState) {
				case eEntityFSM.Peace:
					stateMachine = new MinionPeaceFSM();
					break;
				case eEntityFSM.Battle:
					stateMachine = new MinionBattleFSM();
					break;
				default:
					stateMachine = null;
					break;
			}			
			// Runs after stateMachine is assigned. Any mode other than Peace or Battle leaves the
			// machine null and skips the Idle state.
			base.SetFSM(fsmState);
			if(stateMachine != null) {
				SetState(eEntityState.Idle);
			}
		}

		public override int GetLevelMax() {
			return 50;
		}

		public override void SetPositionByTarget(TalvoVia.Entity target) {
			base.SetPositionByTarget(target);
			// When the target is a building, the yard position replaces the position set by the
			// base method.
			if(targetEntity is Building) {
				cachedTransform.localPosition = ((Building)targetEntity).GetYardPosition();
			}
		}
	}
}
