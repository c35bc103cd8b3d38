/*
 * Shows a full-screen input blocker whose spinner appears after a one-second delay, and a
 * bad-signal indicator kept up by a counter so overlapping callers can each show and hide it.
 * Awake sets Instance for global access.
 */
using System.Collections;
using UnityEngine;

namespace TalvoVia
{
	public class NetworkingUI : UI
	{
		public static NetworkingUI Instance;

		public GameObject blockInputObj;
		public UISprite waitingSprite;
		public GameObject badSignalObj;

		private float mBadSignalStartTime;

		Coroutine mWaitingSpriteCoroutine;
		Coroutine mBadSignalCoroutine;

		int mBadSignalCounter;

		public float badSignalElapseTime
		{
			get
			{
				// Seconds since the indicator's start time, or 0 while it is hidden.
				return badSignalObj.activeInHierarchy ? Time.unscaledTime - mBadSignalStartTime : 0f;
			}
		}

		void Awake()
		{
			Instance = this;

			gameObject.SetActive(true);

			blockInputObj.SetActive(false);
			badSignalObj.SetActive(false);
		}

		public void BlockInput(bool show)
		{
			// Repeated calls with the current state do nothing, so the spinner delay is not
			// restarted.
			if (show == blockInputObj.activeInHierarchy)
			{
				return;
			}

			if (mWaitingSpriteCoroutine != null)
			{
				StopCoroutine(mWaitingSpriteCoroutine);
			}
			waitingSprite.cachedGameObject.SetActive(false);

			blockInputObj.SetActive(show);

			if (show)
			{
				mWaitingSpriteCoroutine = StartCoroutine(ShowWaitingSprite());
			}
		}

		IEnumerator ShowWaitingSprite()
		{
			// A scaled-time wait, so the delay follows Time.timeScale.
			yield return new WaitForSeconds(1f);
			waitingSprite.cachedGameObject.SetActive(true);
			mWaitingSpriteCoroutine = null;
		}

		public void BadSignal(bool show)
		{
			if (show)
			{
				++mBadSignalCounter;
			}
			else
			{
				// Clamped at zero so extra hide calls cannot push the count negative.
				mBadSignalCounter = Mathf.Max(mBadSignalCounter - 1, 0);
			}
			badSignalObj.SetActive(mBadSignalCounter > 0);
			// The start time is reset whenever the counter lands on 1.
			if (mBadSignalCounter == 1)
			{
				mBadSignalStartTime = Time.unscaledTime;
			}
		}
	}
}
