/*
 * Shows and hides the loading overlay. Show is a coroutine that resets the labels and starts the
 * progress tween. Unless set to label-only or turned off in settings, it picks a background
 * texture and tip by battle mode and waits until that texture has loaded and faded out. EndLoading
 * fills the bar, pauses, then calls Hide, which unloads the background texture.
 */
using UnityEngine;
using System.Collections;
using TalvoVia;

namespace TalvoVia
{
	public class LoadingUI : UI
	{
		public enum ShowType
		{
			Show,
			ShowLabelOnly,
		}

		public GameObject blindObj;
		public UITexture blindTexture;	
		public UILabel progressLabel;
		public UISprite uiProgress;
		public UILabel tipLabel;
		public UILabel statusLabel;

		public virtual IEnumerator Show(ShowType showType = ShowType.Show)
		{
			// An overlay that is already visible is left as is, so the tween is not restarted.
			if (gameObject.activeSelf) yield break;

			gameObject.SetActive(true);

			if (progressLabel)
				progressLabel.text = string.Empty;
			if (uiProgress)
			{
				uiProgress.gameObject.SetActive(true);
				uiProgress.width = 0;
				// Grows the bar from 0 to 800 px over five seconds; EndLoading later pushes it to
				// 1000.
				TweenWidth.Begin(uiProgress, 5f, 800);
			}

			if (statusLabel)
				statusLabel.text = string.Empty;

			if (showType == ShowType.ShowLabelOnly)
			{
				blindObj.SetActive(false);
				yield break;
			}

			if (GameSetting.Instance.hideLoadingUI == false)
			{
				blindObj.SetActive(true);

				string tipText = string.Empty;
				string textureName = string.Empty;

				// 캠페인/레이드 전용 UI / Tip
				switch (Battle.mode)
				{
					case eBattleMode.Campaign:
						textureName = string.Format("Loading_0{0}", 1);
						// Random.Range with ints excludes the upper bound, so tips 1 to 3 are
						// picked. The default branch picks textures 3 to 6 and a tip from mode
						// value 3 or 4.
						tipText = string.Format("Tip_{0}_0{1}", Battle.mode, Random.Range(1, 4));
						break;
					case eBattleMode.Raid:
						textureName = string.Format("Loading_0{0}", 2);
						tipText = string.Format("Tip_{0}_0{1}", Battle.mode, Random.Range(1, 4));
						break;
					default:
						textureName = string.Format("Loading_0{0}", Random.Range(3, 7));
						tipText = string.Format("Tip_{0}_0{1}", (eBattleMode)Random.Range(3, 5), Random.Range(1, 4));
						break;
				}

				if (tipLabel)
					tipLabel.text = Localization.GetText(tipText);

				bool wait = true;
				blindTexture.alpha = 1f;

				TweenAlpha tweenAlpha = null;

				Singleton<UIManager>.Instance.SetBackgroundTexture(blindTexture, "ui/texture", textureName, () =>
				{
					wait = false;

					tweenAlpha = TweenAlpha.Begin(blindTexture.gameObject, 0.2f, 1f, 0f);
				});

				// tweenAlpha is set only in the load callback. Because wait is checked first,
				// enabled is read only after that callback has run.
				while (wait || tweenAlpha.enabled)
				{
					yield return Const.WAIT_FOR_END_OF_FRAME;
				}
			}
		}

		public virtual void Hide()
		{
			if (progressLabel)	progressLabel.text = string.Empty;
			if (statusLabel) statusLabel.text = string.Empty;

			gameObject.SetActive(false);

			// The background is loaded per Show, so it is released here to free its memory.
			if (blindTexture.mainTexture != null)
			{
				Resources.UnloadAsset(blindTexture.mainTexture);
				blindTexture.mainTexture = null;
			}
		}

		public void SetStatusLabel(string text)
		{
			if(statusLabel != null)
				this.statusLabel.text = text;
		}

		public IEnumerator EndLoading()
		{
			if (uiProgress)
			{
				TweenWidth.Begin(uiProgress, 0.1f, 1000);

				// Gives the player a half-second look at the full bar before the overlay hides.
				yield return new WaitForSeconds(0.5f);
			}

			Hide();
		}
	}
}
