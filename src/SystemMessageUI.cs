/*
 * Shows a brief floating message. Show reuses the open instance or creates one, and Init restarts
 * the animation each time, so a new message replaces the old one.
 */
using UnityEngine;
using DG.Tweening;

namespace TalvoVia
{
	public class SystemMessageUI : UI
	{
		public UILabel textLabel;

		Tweener mFadeTweener;

		public static void Show(string message)
		{
			SystemMessageUI ui = Singleton<UIManager>.Instance.GetUI<SystemMessageUI>();
			if (ui == null)
			{
				Singleton<UIManager>.Instance.CreateAsync<SystemMessageUI>(null, message);
			}
			else
			{
				ui.Init(message);
			}
		}

		public override void Init(params System.Object[] parms)
		{
			gameObject.SetActive(true);

			DOTween.Kill(textLabel.cachedTransform);
			// Running tweens are killed first so an earlier message's fade cannot hide this one.
			if (mFadeTweener != null)
			{
				mFadeTweener.Kill(false);
			}

			textLabel.cachedGameObject.SetActive(true);
			textLabel.text = (string)parms[0];
			// Puts the label at 70% of screen height, from where it rises 20 units over one
			// second.
			Vector3 localPos = transform.InverseTransformPoint(UICamera.first.cachedCamera.ViewportToWorldPoint(new Vector3(1.0f, 0.7f, 1.0f)));
			textLabel.cachedTransform.localPosition = new Vector3(0.0f, localPos.y, 0.0f);
			textLabel.cachedTransform.DOLocalMoveY(textLabel.cachedTransform.localPosition.y + 20.0f, 1.0f);
			textLabel.alpha = 0.0f;
			// Fades in over 0.3 s, holds for 3 s, fades out over 0.3 s, then hides the whole UI.
			mFadeTweener = textLabel.DOFade(1.0f, 0.3f).OnComplete(
				() =>
				{
					mFadeTweener = textLabel.DOFade(0.0f, 0.3f).SetDelay(3.0f).OnComplete(
						() =>
						{
							// UI hide
							gameObject.SetActive(false);
						}
					);
				}
			);
		}
	}
}
