/*
 * Runs the visuals of a hero summon. Awake hides the portal, the spark and every grade effect.
 * PlayEffect is run as a coroutine that grows the portal and keeps it up until about three seconds
 * pass or SetSkip(true) is called. PlayGradeEffect then shows the effect for the rolled grade.
 */
using System.Collections;
using UnityEngine;

namespace TalvoVia{
	public class HeroGachaEffectControl : MonoBehaviour {
		public ParticleSystem portalEffect;
		public ParticleSystem sparkEffect;
		public GameObject[] gradeEffects;
		public GameObject spawnObj;
		protected bool mSkip = false;
		
		void Awake() {
			portalEffect.gameObject.SetActive(false);
			sparkEffect.gameObject.SetActive(false);
			for(int i=0;i<gradeEffects.Length;i++) {
				gradeEffects[i].SetActive(false);
			}
			mSkip = false;
		}
		
		public IEnumerator PlayEffect(int index) {
			for(int i=0;i<gradeEffects.Length;i++) {
				gradeEffects[i].SetActive(false);
			}
			if(index == 0) {
				portalEffect.gameObject.SetActive(true);
				sparkEffect.gameObject.SetActive(true);
				portalEffect.transform.localScale = Vector3.zero;
				TweenScale.Begin(portalEffect.gameObject, 0.5f, new Vector3(4,4));
				float waitTime = 0;
				float time = 0.2f;
				// Checks the skip flag every 0.2 seconds, so the loop runs about 15 times before
				// the three-second cap. Only Awake clears mSkip, so after a skip later calls end
				// at once unless SetSkip(false) is called first.
				while(!mSkip) {
					waitTime += time;
					yield return new WaitForSeconds(time);
					if(waitTime >= 3) {
						break;
					}
				} 
				portalEffect.gameObject.SetActive(false);
				sparkEffect.gameObject.SetActive(false);
			}
		}

		public void PlayGradeEffect(eHeroGrade heroGrade) {
			// Grade value 1 maps to gradeEffects[0]. Turning the object off and on again replays
			// an effect that is already showing.
			int index = (int)heroGrade -1;
			gradeEffects[index].SetActive(false);
			gradeEffects[index].SetActive(true);
		}

		public void SetSkip(bool skip) {
			mSkip = skip;
		}
	}
}
