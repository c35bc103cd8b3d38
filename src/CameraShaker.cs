/*
 * Shakes the camera through Util.ShakeCamera with the component's duration and strength, after an
 * optional delay. It plays once on Start and again each time the object is re-enabled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace TalvoVia
{
    public class CameraShaker : MonoBehaviour
    {
        public float duration = 1f;

        public float strength = 0.4f;

        public float delay;

        protected bool isStarted;

        protected void OnEnable()
        {
            // Unity calls OnEnable before the first Start, so the isStarted flag keeps the first
            // enable from playing twice.
            if (isStarted)
                StartCoroutine(Play());
        }

        protected void Start()
        {
            isStarted = true;

            StartCoroutine(Play());
        }

        protected IEnumerator Play()
        {
            if (delay > 0f)
            {
                yield return new WaitForSeconds(delay);
            }

            Util.ShakeCamera(duration, strength);
        }
    }
}
