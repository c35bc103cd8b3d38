/*
 * Shows production progress as a row of stage objects. SetRate maps a rate from 0 to 1 onto one
 * stage, activates only that stage's object, slides it vertically within its slice, and starts a
 * delayed effect that follows it. Reset hides every stage and effect, cancels pending effect
 * coroutines and clears the remembered stage, so the next SetRate re-activates a stage. Reset runs
 * on Awake, on disable and whenever the stage changes.
 */
using UnityEngine;
using System.Collections;

namespace TalvoVia
{
    [ExecuteInEditMode]
    public class ProductionStorage : MonoBehaviour
    {
        /// <summary>
        /// 생산진행도 관리
        /// </summary>
        [System.Serializable]
        public class Progress
        {
            public GameObject obj;
            public string effectId;
            /// <summary>
            /// Runtime effect instance, set by PlayEffect so that Reset can hide it; as a property
            /// it is not serialized by Unity.
            /// </summary>
            public GameObject effect { get; set; }
        }
        public Progress[] progress;

        /// <summary>
        /// Stage index last activated by SetRate, or -1 when none; a stage is switched only when
        /// the new index differs from this.
        /// </summary>
        protected int mCurrentIndex = -1;

        private void Awake()
        {
            Reset();
        }

        private void OnDisable()
        {
            Reset();
        }

        private void Reset()
        {
            for (int i = 0; i < progress.Length; ++i)
            {
                progress[i].obj.SetActive(false);
                if (progress[i].effect)
                {
                    progress[i].effect.SetActive(false);
                }
            }

            StopAllCoroutines();
            mCurrentIndex = -1;
        }

        public void SetRate(float rate)
        {
            if (progress.Length < 1)
            {
                return;
            }

            int index = -1;

            if (rate >= 1f) // Last
            {
                index = progress.Length - 1;
                progress[index].obj.transform.localPosition = Vector3.zero;
            }
            else if (rate > 0f)
            {
                // r is the rate measured in slices of 1/Length. With 4 stages and rate 0.6: r =
                // 2.4, x = 2, index = 1, and y becomes -(2 - 2.4) * 0.5 = 0.2, rising from 0
                // toward 0.5 across the slice. A rate below one slice leaves index at -1 and
                // changes nothing.
                float r = rate / (1f / progress.Length);
                int x = Mathf.Min(Mathf.FloorToInt(r), progress.Length - 1);
                if (x > 0)
                {
                    index = x - 1;
                    GameObject p = progress[index].obj;
                    Vector3 localPos = p.transform.localPosition;
                    p.transform.localPosition = new Vector3(localPos.x, -(x - r) * 0.5f, localPos.z);
                }
            }
            if (index > -1 && index != mCurrentIndex)
            {
                Reset();

                Progress p = progress[index];
                p.obj.SetActive(true);

                // Chooses which stage's effectId to play, and this can differ from index. With 4
                // stages and rate 0.6, liveIndex is 2 while index is 1. At rate 0.8, liveIndex
                // lands on the last slot (3) and drops to 2. At rate 1, both are 3.
                float liveRate = rate / (1f / progress.Length);
                int liveIndex = Mathf.Min(Mathf.FloorToInt(liveRate), progress.Length - 1);
                if (liveIndex == progress.Length - 1 && rate < 1f)
                {
                    --liveIndex;
                }

                Progress p2 = progress[liveIndex];
                StartCoroutine(PlayEffect(p, p2.effectId));

                mCurrentIndex = index;
            }
        }

        private IEnumerator PlayEffect(Progress p, string effectId)
        {
            if (string.IsNullOrEmpty(effectId) == false)
            {
                if (EffectPool.GetPrefab(effectId) == null)
                {
                    // 만일 준비되어있지 않으면 준비함.
                    EffectPool.Preload(effectId, 1);
                    // Polls once per frame until the preloaded prefab is available.
                    while (EffectPool.GetPrefab(effectId) == null)
                    {
                        yield return Const.WAIT_FOR_END_OF_FRAME;
                    }
                }

                // The int overload excludes its upper bound, so the delay is a whole 0 to 5
                // seconds; a Reset during this wait stops the coroutine before anything plays.
                yield return new WaitForSeconds(Random.Range(0, 6));

                GameObject go = EffectPool.Play(effectId, transform.position);
                p.effect = go;

                if (go)
                {
                    EffectAttacher e = go.AddMissingComponent<EffectAttacher>();
                    if (e)
                    {
                        // Attaches the effect to the stage object so that it follows that object.
                        e.Init(p.obj.transform, true);
                    }
                }
            }
        }
    }
}
